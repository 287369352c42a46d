/*
 * Runs one full backup pass through the library's services. Configuration comes from baidu.json
 * and zalsafen.json, and the gateway sign-in and Baidu token renewal run first, then the Baidu
 * account and quota are printed. Each configured folder is zipped and each user database is backed
 * up into one list. For every archive, a gateway upload log is opened, the archive is uploaded to
 * the first gateway host, the log is completed with that result, and a second upload goes to Baidu
 * under /apps/backup. A space report closes the run.
 */
using IxnoLio.Backup.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

// 以输出目录为工作目录：库在这里读写 baidu.json 和 zalsafen.json
Directory.SetCurrentDirectory(AppContext.BaseDirectory);
var builder = Host.CreateApplicationBuilder(args);
// Both files must exist, since optional is false; reloadOnChange lets values written back to them
// replace the loaded ones.
builder.Configuration.AddJsonFile("baidu.json", false, true).AddJsonFile("zalsafen.json", false, true);
builder.Services.AddBackupService();
builder.Services.AddBackupDirectoryService();
builder.Services.AddBackupSqlSugars();
builder.Services.AddBackupDatabaseService();
builder.Services.AddBaiduPanService();
builder.Services.AddZalsafenPanService();
PanRoute.AddTo(builder.Services, builder.Configuration["PanServer"]!);
using var host = builder.Build();
var provider = host.Services;
var config = builder.Configuration;

var zalsafen = provider.GetRequiredService<IZalsafenPanService>();
var baidu = (BaiduPanService)provider.GetRequiredService<IBaiduPanService>();
var account = config.GetSection("YxAccount").Get<YxAccount>()!;
await zalsafen.UpdateZalsafenOption(account.LoginName, account.Password);
await baidu.UpdateBaiduOption(new BaiduOption { RefreshToken = config["BaiduRefreshToken"]! });
// 重新加载会用文件中的值替换内存中的令牌，等两个文件重新加载完
await Task.Delay(TimeSpan.FromSeconds(1));
Console.WriteLine($"百度账号：{(await baidu.GetUserInfo()).ToJson()}");
Console.WriteLine($"百度空间：{(await baidu.GetQuota()).ToJson()}");

// 备份文件夹和数据库，FileType 1文件 2数据库
var archives = new List<(int FileType, BackupResult Result)>();
var directoryService = provider.GetRequiredService<IBackupDirectoryService>();
foreach (var folder in provider.GetRequiredService<IOptions<BackupDirectoryOption>>().Value.Directory)
{
    // A folder path that ends in a separator has an empty file name, so its zip is named only with
    // an underscore and the fourteen-digit local time.
    var zipPath = $"{AppContext.BaseDirectory}backup/directory/{Path.GetFileName(folder)}_{DateTime.Now:yyyyMMddHHmmss}.zip";
    archives.Add((1, directoryService.BackupDirectory(folder, zipPath)));
}
var databaseService = provider.GetRequiredService<IBackupDatabaseService>();
foreach (var name in databaseService.GetUserDatabase())
{
    archives.Add((2, databaseService.BackupDatabase(name)));
}

// Every archive goes to the first listed host only; an empty list throws here.
var backupHost = config.GetSection("ZalsafenOption:BackupHost").Get<List<string>>()![0];
foreach (var (fileType, archive) in archives)
{
    Console.WriteLine($"备份：{archive.ToJson()}");
    var logId = await zalsafen.PreWriteLogs(new UploadLogs
    {
        FileType = fileType, FileName = archive.FileName, FilePwd = archive.FilePwd, HostUri = backupHost, BackupStatus = "UPLOADING"
    });
    var uploaded = await zalsafen.UploadFile(logId, backupHost, archive.FileUrl, "/backup/" + archive.FileName, archive.FilePwd);
    Console.WriteLine($"上传：{uploaded.ToJson()}");
    Console.WriteLine($"日志：{await zalsafen.WriteUploadLogs(new UploadLogs
    {
        Id = logId, FileType = fileType, FileSize = uploaded.size, FileName = archive.FileName, FilePwd = archive.FilePwd,
        FileUri = uploaded.path, FileId = uploaded.id, HostUri = backupHost, BackupStatus = uploaded.isSuccess ? "SUCCESS" : "ERROR"
    })}");
    // The Baidu upload reuses the gateway log id, but its result is only printed, never written to
    // the log.
    Console.WriteLine($"百度上传：{(await baidu.UploadFile(logId, archive.FileUrl, "/apps/backup/" + archive.FileName, archive.FilePwd)).ToJson()}");
}
Console.WriteLine($"上报空间：{await zalsafen.UpdateSpace(1)}");
