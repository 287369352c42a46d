/*
 * Provides the shared zip and retention helpers behind the folder and database backups. A single
 * file is zipped by streaming it through a ZipOutputStream, and a folder tree is zipped through
 * one ZipFile batch update; either can take a password. Separately, files in a folder are deleted
 * once their creation time is older than the configured HoldDays. Both option objects are read at
 * construction and replaced whenever the options monitor reports a change, so each sweep uses the
 * latest HoldDays.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace IxnoLio.Backup.Core;

public class BackupBaseService : IBackupService
{

    /// <summary>
    /// Replaced by the OnChange callbacks below, which is why these fields are not readonly.
    /// </summary>
    BackupDirectoryOption _backupDirectoryOption;
    BackupDatabaseOption _backupDatabaseOption;

    public BackupBaseService(IOptionsMonitor<BackupDirectoryOption> directory, IOptionsMonitor<BackupDatabaseOption> database)
    {
        _backupDirectoryOption = directory.CurrentValue;
        _backupDatabaseOption = database.CurrentValue;

        // The service is registered as a singleton, so without these subscriptions it would keep
        // the values it saw at startup.
        directory.OnChange(settings =>
        {
            _backupDirectoryOption = settings;
        });

        database.OnChange(settings =>
        {
            _backupDatabaseOption = settings;
        });
    }

    /// <summary>
    /// 删除过期文件
    /// </summary>
    /// <param name="path"></param>
    public void DeleteDirectoryHistoryFile(string path)
    {
        // Only the top level of path is scanned, and subfolders are left alone. With HoldDays 7, a
        // file created eight days ago has CreationTime plus 7 days in the past and is deleted,
        // while one created six days ago is kept; with HoldDays 0 every file created before now is
        // deleted.
        string[] zipFile = Directory.GetFiles(path);
        foreach (string file in zipFile)
        {
            FileInfo info = new FileInfo(file);
            if (info.CreationTime.AddDays(_backupDirectoryOption.HoldDays) < DateTime.Now)
            {
                info.Delete();
            }
        }
    }

    /// <summary>
    /// Same sweep as above, but it uses the database option's HoldDays, so folder and database
    /// backups can be kept for different numbers of days.
    /// </summary>
    public void DeleteDatabaseHistoryFile(string path)
    {
        string[] zipFile = Directory.GetFiles(path);
        foreach (string file in zipFile)
        {
            FileInfo info = new FileInfo(file);
            if (info.CreationTime.AddDays(_backupDatabaseOption.HoldDays) < DateTime.Now)
            {
                info.Delete();
            }
        }
    }

    /// <summary>
    /// 压缩文件
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="zipFilePath"></param>
    /// <returns></returns>
    public string CompressFile(string filePath, string zipFilePath, string pwd = "")
    {
        using (ZipOutputStream zipStream = new ZipOutputStream(System.IO.File.Create(zipFilePath)))
        {
            // Mid-range on SharpZipLib's 0 to 9 scale.
            zipStream.SetLevel(5); // 设置压缩级别
            // A null or empty pwd produces an archive without a password.
            if (!string.IsNullOrEmpty(pwd))
            {
                zipStream.Password = pwd;
            }

            byte[] buffer = new byte[4096];
            using (FileStream fileStream = System.IO.File.OpenRead(filePath))
            {
                // The entry holds only the file name, so the archive has no folder structure.
                ZipEntry entry = new ZipEntry(Path.GetFileName(filePath));
                zipStream.PutNextEntry(entry);

                int bytesRead;
                // The last pass reads 0 bytes and writes nothing, which ends the loop; a
                // 10,000-byte file is read as 4096, 4096 and 1808 bytes, then that empty read.
                do
                {
                    bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    zipStream.Write(buffer, 0, bytesRead);
                } while (bytesRead > 0);
            }

            // Finish writes the zip's closing directory; the using block would dispose the stream
            // again afterwards.
            zipStream.Finish();
            zipStream.Close();
            return zipFilePath;
        }
    }

    /// <summary>
    /// 压缩文件夹
    /// </summary>
    /// <param name="folderPath"></param>
    /// <param name="zipPath"></param>
    /// <returns></returns>
    public string CompressDirectory(string folderPath, string zipPath, string pwd = "")
    {
        if (!System.IO.Directory.Exists(folderPath))
        {
            throw new Exception($"文件夹：{folderPath} 不存在");
        }

        // The archive's parent folder is created if missing, so zipPath may point into a folder
        // that does not exist yet.
        var filePath = Path.GetDirectoryName(zipPath);
        if (!System.IO.Directory.Exists(filePath))
        {
            System.IO.Directory.CreateDirectory(filePath);
        }

        using (ZipFile zip = ZipFile.Create(zipPath))
        {
            // Every entry path starts with the source folder's own name, so zipping a folder named
            // logs gives entries under logs.
            var folderName = Path.GetFileName(folderPath);
            if (!string.IsNullOrEmpty(pwd))
            {
                zip.Password = pwd;
            }

            // All Add calls are queued between BeginUpdate and CommitUpdate and written to the
            // archive only when CommitUpdate runs.
            zip.BeginUpdate();
            AddDirectoryToZip(zip, folderPath, folderName);
            zip.CommitUpdate();
        }

        return zipPath;
    }

    /// <summary>
    /// Adds this folder's files, then recurses into each subfolder; folderName holds the on-disk
    /// path and zipDirEntry the matching path inside the archive. Empty folders add no entry.
    /// </summary>
    private void AddDirectoryToZip(ZipFile zip, string folderName, string zipDirEntry)
    {
        string[] files = System.IO.Directory.GetFiles(folderName);
        foreach (string file in files)
        {
            var fileName = Path.Combine(zipDirEntry, Path.GetFileName(file));
            zip.Add(file, fileName);
        }

        string[] dirs = System.IO.Directory.GetDirectories(folderName);
        foreach (string dir in dirs)
        {
            string dirName = Path.Combine(zipDirEntry, Path.GetFileName(dir));
            AddDirectoryToZip(zip, dir, dirName);
        }
    }
}
