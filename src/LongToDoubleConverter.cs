using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxnoLio.Backup.Core;

/// <summary>
/// Whole numbers are read exactly; other numbers are read as double and cut to long, so decimals
/// are dropped, e.g. 12.9 becomes 12; numeric strings are parsed as well.
/// </summary>
public class LongToDoubleConverter : JsonConverter<long>
{
    public override long Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return reader.TryGetInt64(out var value) ? value : (long)reader.GetDouble();
        }
        else if (reader.TokenType == JsonTokenType.String)
        {
            return long.Parse(reader.GetString() ?? "0");
        }

        return reader.GetInt64();
    }
    /// <summary>
    /// Writes the value as a JSON string, e.g. 123 becomes "123", so clients that parse numbers as
    /// doubles keep large values exact.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options)
    {
        writer.WriteStringValue(value.ToString());
    }
}
