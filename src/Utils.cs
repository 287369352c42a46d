/*
 * Gives random passwords and the machine's first active non-loopback MAC address.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace IxnoLio.Backup.Core;

public static class Utils
{
    /// <summary>
    /// Leaves out I, O, l, o, 0 and 1, so a password has no look-alike characters.
    /// </summary>
    const string PwdChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";

    /// <summary>
    /// 生成随机密码(加密随机数)
    /// </summary>
    public static string GetRandomPwd(int length)
    {
        return RandomNumberGenerator.GetString(PwdChars, length);
    }

    /// <summary>
    /// 第一块已启用的非回环网卡的MAC地址
    /// </summary>
    public static string GetPrimaryMacAddress()
    {
        // Empty when no interface qualifies.
        return NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            ?.GetPhysicalAddress().ToString() ?? "";
    }
}
