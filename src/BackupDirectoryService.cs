/*
 * Backs up one folder: it ensures the zip's target folder exists, prunes old archives there by the
 * directory HoldDays, then compresses the source folder with a password from
 * Utils.GetRandomPwd(20). It returns the zip path along with that password.
 */
using System;
using System.IO;

namespace IxnoLio.Backup.Core;

/// <summary>
/// 备份文件夹服务(凭据加密在这里完成，确保密码一致)
/// </summary>
public class BackupDirectoryService : IBackupDirectoryService
{
    readonly IBackupService _backupBase;

    public BackupDirectoryService(IBackupService backupBase)
    {
        _backupBase = backupBase;
    }


    public BackupResult BackupDirectory(string folderPath, string zipPath)
    {
        if (!System.IO.Directory.Exists(folderPath))
        {
            throw new Exception($"文件夹：{folderPath} 不存在");
        }

        var filePath = Path.GetDirectoryName(zipPath);
        if (!System.IO.Directory.Exists(filePath))
        {
            System.IO.Directory.CreateDirectory(filePath);
        }

        // Pruning runs before compressing, so the new archive is never removed by this call.
        _backupBase.DeleteDirectoryHistoryFile(filePath);
        string pwd = Utils.GetRandomPwd(20);
        string zipFilePath = _backupBase.CompressDirectory(folderPath, zipPath, pwd);
        return new BackupResult()
        {
            FileUrl = zipFilePath,
            FilePwd = pwd
        };
    }
}
