/*
 * Backs up SQL Server databases through the shared SqlSugar client. User databases are listed by
 * removing the four system databases from the server's list. A backup writes a timestamped .bak
 * file and zips it with a generated password. Before each backup, old .bak and .zip files are
 * pruned by the database HoldDays.
 */
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxnoLio.Backup.Core;

/// <summary>
/// 备份数据库服务(凭据加密在这里完成，确保密码一致)
/// </summary>
public class BackupMsSqlService : IBackupDatabaseService
{
    private readonly ISqlSugarClient _client;
    readonly IBackupService _backupBase;

    public BackupMsSqlService(IBackupService backupBase, ISqlSugarClient client)
    {
        _backupBase = backupBase;
        _client = client;
    }

    /// <summary>
    /// 获取去除 系统库
    /// </summary>
    /// <returns></returns>
    public List<string> GetUserDatabase()
    {
        try
        {
            // Any failure, such as an unreachable server, is logged and gives an empty list
            // instead of throwing, so callers then back up nothing.
            List<string> dataBaseList = _client.DbMaintenance.GetDataBaseList();
            dataBaseList.Remove("master");
            dataBaseList.Remove("model");
            dataBaseList.Remove("msdb");
            dataBaseList.Remove("tempdb");
            Console.WriteLine($"1、获取用户数据库 {DateTime.Now.ToString()} {dataBaseList.ToJson(false, false)}");
            return dataBaseList;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"1、获取用户数据库 {DateTime.Now.ToString()} {ex.Message}");
            return new List<string>();
        }
    }

    public BackupResult BackupDatabase(string name)
    {
        // Raw .bak files go to the bak subfolder while zips sit one level up; both folders are
        // cleaned by the same HoldDays.
        var filePath = AppContext.BaseDirectory + "backup/database/bak";
        if (!System.IO.Directory.Exists(filePath))
        {
            System.IO.Directory.CreateDirectory(filePath);
        }

        Console.WriteLine($"2、删除历史数据 {DateTime.Now.ToString()}");
        _backupBase.DeleteDatabaseHistoryFile(AppContext.BaseDirectory + "backup/database");
        _backupBase.DeleteDatabaseHistoryFile(filePath);
        // The timestamp has one-second resolution, so two backups of one database in the same
        // second get the same name.
        var fileName = $"{name}_{DateTime.Now.ToString("yyyyMMddHHmmss")}";
        // SQL Server writes the .bak itself, so the path is resolved on the database server's file
        // system.
        _client.DbMaintenance.BackupDataBase(name, $"{filePath}/{fileName}.bak");
        Console.WriteLine($"3、备份数据库 {DateTime.Now.ToString()} {filePath}/{fileName}.bak");
        var pwd = Utils.GetRandomPwd(20);
        // The .bak stays on disk after zipping and is removed by a later sweep once it is older
        // than HoldDays.
        var zipFile = _backupBase.CompressFile($"{filePath}/{fileName}.bak", AppContext.BaseDirectory + $"backup/database/{fileName}.zip", pwd);
        Console.WriteLine($"4、压缩数据库 {DateTime.Now.ToString()} {zipFile}");
        return new BackupResult()
        {
            FilePwd = pwd,
            FileUrl = zipFile
        };
    }
}
