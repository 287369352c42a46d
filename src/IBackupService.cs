namespace IxnoLio.Backup.Core;

/// <summary>
/// 备份
/// </summary>
public interface IBackupService
{
    /// <summary>
    /// 删除文件
    /// </summary>
    /// <param name="path"></param>
    void DeleteDirectoryHistoryFile(string path);
    /// <summary>
    /// 删除数据库
    /// </summary>
    /// <param name="path"></param>
    void DeleteDatabaseHistoryFile(string path);

    /// <summary>
    /// 压缩单个文件
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="zipFilePath"></param>
    /// <param name="pwd"></param>
    /// <returns></returns>
    string CompressFile(string filePath, string zipFilePath, string pwd = "");
    /// <summary>
    /// 压缩文件
    /// </summary>
    /// <param name="folderPath"></param>
    /// <param name="zipPath"></param>
    /// <param name="pwd"></param>
    /// <returns></returns>
    string CompressDirectory(string folderPath, string zipPath, string pwd = "");
}
