/*
 * Reads JSON date strings with DateTime.Parse, using the current time's text when the string is
 * null, and writes dates as text in yyyy-MM-dd HH:mm:ss form.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxnoLio.Backup.Core;
/// <summary>
/// Date 
/// </summary>
public class DateTimeConverter : JsonConverter<DateTime>
{

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var date = reader.GetString() ?? DateTime.Now.ToString();
        return DateTime.Parse(date);
    }
    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString("yyyy-MM-dd HH:mm:ss")); // 自定义格式
    }
}
