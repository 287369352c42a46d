/*
 * Checks that JwtPayloadParser reads claims without verifying the signature, and that the JSON
 * helpers cut, parse and format values as their converters promise.
 */
using System.Buffers.Text;
using System.Text;

namespace IxnoLio.Backup.Core.Tests;

public class JsonJwtTests
{
    /// <summary>
    /// Builds a token whose third segment is fixed and is no real signature.
    /// </summary>
    static string Jwt(string payload) =>
        $"{Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8)}.{Base64Url.EncodeToString(Encoding.UTF8.GetBytes(payload))}.c2ln";

    [Fact]
    public void Jwt_claims_are_read_without_the_signature()
    {
        var token = Jwt("""{"UserId":"1001","role":["admin","backup"]}""");

        Assert.Equal(1001L, JwtPayloadParser.GetClaimValue<long>(token, "UserId"));
        Assert.Equal(new List<string> { "admin", "backup" }, JwtPayloadParser.ParsePayload(token)["role"]);
        // A missing claim gives the type's default: 0 for long and null for string.
        Assert.Equal(0L, JwtPayloadParser.GetClaimValue<long>(token, "missing"));
        Assert.Null(JwtPayloadParser.GetClaimValue<string>(token, "missing"));
    }

    class Sample
    {
        public long Size { get; set; }
        public DateTime StartTime { get; set; }
    }

    [Fact]
    public void Json_numbers_are_cut_to_long_longs_written_as_strings_and_dates_formatted()
    {
        Assert.Equal(12, """{"Size":12.9}""".ToObject<Sample>()!.Size);
        Assert.Equal(42, """{"Size":"42"}""".ToObject<Sample>()!.Size);
        Assert.Equal(new DateTime(2026, 12, 14, 8, 5, 9), """{"StartTime":"2026-12-14 08:05:09"}""".ToObject<Sample>()!.StartTime);
        Assert.Null("not json".ToObject<Sample>());

        // 9007199254740993 is 2^53 + 1, which a double cannot hold exactly, so only a string keeps
        // every digit.
        var json = new Sample { Size = 9007199254740993, StartTime = new DateTime(2026, 1, 2, 3, 4, 5) }.ToJson();

        Assert.Equal("""{"Size":"9007199254740993","StartTime":"2026-01-02 03:04:05"}""", json);
    }
}
