namespace IxnoLio.Backup.Core;

/// <summary>
/// 备份数据库
/// </summary>
public interface IBackupDatabaseService
{
    /// <summary>
    /// 获取用户数据库
    /// </summary>
    /// <returns></returns>
    List<string> GetUserDatabase();
    /// <summary>
    /// 备份数据库
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    BackupResult BackupDatabase(string name);
}
