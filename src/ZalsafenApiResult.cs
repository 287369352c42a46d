/*
 * Shapes the gateway's JSON answers as a code, a typed result and a message; the sign-in answer
 * carries an access and a refresh token.
 */
namespace IxnoLio.Backup.Core;

/// <summary>
/// 网关接口返回值
/// </summary>
public class ZalsafenApiResult<T>
{
    public int code { get; set; }
    public T? result { get; set; }
    public string? message { get; set; }
}

/// <summary>
/// 登录返回值
/// </summary>
public class ZalsafenLoginRespone : ZalsafenApiResult<ZalsafenLoginToken>
{
}

public class ZalsafenLoginToken
{
    public string accessToken { get; set; } = "";
    public string refreshToken { get; set; } = "";
}
