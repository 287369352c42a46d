/*
 * Serializes and parses JSON with one shared option set that carries the long and date converters,
 * and turns every failure into a default: null from ToObject and 0 from ToInt64.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxnoLio.Backup.Core;

/// <summary>
/// JSON 序列化扩展(long 写为字符串，日期为 yyyy-MM-dd HH:mm:ss)
/// </summary>
public static class JsonExtensions
{
    static JsonSerializerOptions CreateOptions(bool writeIndented, bool ignoreNull) => new JsonSerializerOptions
    {
        WriteIndented = writeIndented,
        DefaultIgnoreCondition = ignoreNull ? JsonIgnoreCondition.WhenWritingNull : JsonIgnoreCondition.Never,
        PropertyNameCaseInsensitive = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new LongToDoubleConverter(), new DateTimeConverter() }
    };

    /// <summary>
    /// Reused whenever both flags are off, so the common call builds no new options object.
    /// </summary>
    static readonly JsonSerializerOptions DefaultOptions = CreateOptions(false, false);

    public static string ToJson(this object obj, bool writeIndented = false, bool ignoreNull = false)
    {
        var options = writeIndented || ignoreNull ? CreateOptions(writeIndented, ignoreNull) : DefaultOptions;
        // Serializing by the runtime type writes members of derived classes too; a null obj throws
        // here.
        return JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    /// <summary>
    /// 文本不能转换为 T 时返回 null
    /// </summary>
    public static T? ToObject<T>(this string json) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(json, DefaultOptions);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// 不能转换时返回 0
    /// </summary>
    public static long ToInt64(this string value)
    {
        // A decimal such as 12.5, a value beyond the long range, or null all give 0.
        return long.TryParse(value, out var result) ? result : 0;
    }
}
