using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace IxnoLio.Backup.Core;

/// <summary>
/// Reads the claims without checking the signature or the expiry.
/// </summary>
public class JwtPayloadParser
{

    /// <summary>
    /// 解析jwt Toen
    /// </summary>
    public static Dictionary<string, object> ParsePayload(string jwtToken)
    {
        var handler = new JwtSecurityTokenHandler();
        var token = handler.ReadJwtToken(jwtToken);

        return token.Claims
            .GroupBy(c => c.Type)
            .ToDictionary(
                g => g.Key,
                g => g.Count() > 1
                    ? (object)g.Select(c => c.Value).ToList()
                    : g.First().Value
            );
    }

    /// <summary>
    /// 获取jwt对应的值
    /// </summary>
    public static T? GetClaimValue<T>(string jwtToken, string claimType)
    {
        var claims = ParsePayload(jwtToken);
        if (claims.TryGetValue(claimType, out var value))
        {
            // A claim repeated in the token is a List<string>: asked for as that type it comes back
            // whole, while Convert.ChangeType throws for any other type.
            return (T)Convert.ChangeType(value, typeof(T));
        }
        return default;
    }


}
