/*
 * Plain data classes for the backup code: the result of a backup, the option classes bound from
 * configuration, and request and response shapes for pan uploads. Option classes share scheduling
 * and retention fields through BackupOption. Response classes inherit either errno or error_code
 * from one of two small base classes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxnoLio.Backup.Core;

public class BackupResult
{
    public string FileUrl { get; set; } = "";
    public string FilePwd { get; set; } = "";
    /// <summary>
    /// Both are computed from FileUrl on each read: for /data/backup/a.zip, FileDir is /data/backup
    /// and FileName is a.zip.
    /// </summary>
    public string FileDir { get => Path.GetDirectoryName(FileUrl); }
    public string FileName { get => Path.GetFileName(FileUrl); }
}

/// <summary>
/// 服务器对接的信息
/// </summary>
public class BackupOption
{
    /// <summary>
    /// 1开启
    /// </summary>
    public int IsUse { get; set; }
    public string BackupCron { get; set; } = "";
    /// <summary>
    /// Number of days after a file's creation time before DeleteDirectoryHistoryFile or
    /// DeleteDatabaseHistoryFile removes it.
    /// </summary>
    public int HoldDays { get; set; } = 7;
    public string Ip { get; set; } = "127.0.0.1";
}

/// <summary>
/// 文件夹备份配置
/// </summary>

public class BackupDirectoryOption : BackupOption
{
    /// <summary>
    /// Folder paths; this starts empty, so a section without the key yields no folders.
    /// </summary>
    public List<string> Directory { get; set; } = new List<string>();
}

/// <summary>
/// 数据库备份配置
/// </summary>
public class BackupDatabaseOption : BackupOption
{
    public string SqlServer { get; set; } = "";
    public string SqlName { get; set; } = "";
    public string SqlPwd { get; set; } = "";
}

public class YxAccount
{
    public int IsLogin { get; set; }
    public string LoginName { get; set; } = "";
    public string Password { get; set; } = "";
}


public class ZalsafenOption
{
    /// <summary>
    /// 1开启
    /// </summary>
    public int IsUse { get; set; }

    public string RefreshToken { get; set; } = "";
    public string AccessToken { get; set; } = "";

    /// <summary>
    /// 允许的服务器IP
    /// </summary>
    public List<string> BackupHost { get; set; } = new List<string>();
}

public class BaiduOption
{
    /// <summary>
    /// 1开启
    /// </summary>
    public int IsUse { get; set; }
    public string RefreshToken { get; set; } = "";
    public string AccessToken { get; set; } = "";
    public int ExpiresIn { get; set; }
}

/// <summary>
/// One chunk of a split file: its bytes, length, MD5 text and sequence number.
/// </summary>
public class SplitFileItem
{
    public long Length { get; set; }
    public string Md5 { get; set; } = "";
    public int Seq { get; set; }
    public  byte[] FileBytes { get; set; } = new byte[] { };
}
public class BaiduResponse: BaiduErrnoBase
{
    public string uploadid { get; set; } = "";
}

public class BaiduUrlResponse : BaiduErrorCodeBase
{
    public List<UrlItem> servers { get; set; } = new List<UrlItem>();
}

public class UrlItem
{
    public string server { get; set; } = "";
}
public class PartItemResponse
{
    public bool isSucc { get; set; }
    public int seq { get; set; }
    public string md5 { get; set; } = "";
}
public class UploadPartItemResponse : PartItemResponse
{
    public string message { get; set; } = "";
}
public class BaiduErrorCodeBase
{
    public int error_code { get; set; }
}
public class BaiduErrnoBase
{
    /// <summary>
    /// Starts at -1, so a response without an errno field does not read as 0.
    /// </summary>
    public int errno { get; set; } = -1;
}
public class BaiduQuota : BaiduErrnoBase
{
    /// <summary>
    /// 总空间大小
    /// </summary>
    public Int64 total { get; set; }

    public bool expire { get; set; }

    /// <summary>
    /// 已使用大小
    /// </summary>
    public Int64 used { get; set; }

    public Int64 free { get; set; }
}

public class BaiduUserInfo : BaiduErrnoBase
{
    public int vip_type { get; set; }
    public Int64 uk { get; set; }
    public string avatar_url { get; set; } = "";
    public string baidu_name { get; set; } = "";
    public string netdisk_name { get; set; } = "";
}

public class BaiduToken
{
    public int expires_in { get; set; }
    public string refresh_token { get; set; } = "";
    public string access_token { get; set; } = "";
}
