namespace IxnoLio.Backup.Core;

/// <summary>
/// 备份目录
/// </summary>
public interface IBackupDirectoryService
{
    /// <summary>
    /// 备份目录
    /// </summary>
    /// <param name="folderPath"></param>
    /// <param name="zipPath"></param>
    /// <returns></returns>
    BackupResult BackupDirectory(string folderPath, string zipPath);
}
