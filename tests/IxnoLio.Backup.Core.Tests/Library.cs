/*
 * Builds what the test classes share: an in-memory configuration, a provider wired like the
 * example program, unique temp folders, a zip reader that takes a password, and a runner for raw
 * SQL. Tests run one at a time, because they share the MySQL server, PanServer, and the baidu.json
 * and zalsafen.json files in the working folder.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxnoLio.Backup.Core.Tests;

/// <summary>
/// Joins the library as a host program does: an IConfiguration in the services, then the Add… methods.
/// </summary>
public static class Library
{
    public const string PanServer = "http://127.0.0.1:5080";
    public const string Login = "Server=127.0.0.1;User ID=yx_backup;Password=Backup_2026";

    /// <summary>
    /// Builds a new root on each call, so a test may change and Reload its own copy without
    /// touching others.
    /// </summary>
    public static IConfigurationRoot Configuration() => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["ConnectionStrings:yx_backup"] = Login + ";Database=master",
        ["BackupDirectoryOption:HoldDays"] = "7",
        ["BackupDatabaseOption:HoldDays"] = "7",
        ["BackupDatabaseOption:SqlServer"] = "127.0.0.1",
        ["BackupDatabaseOption:SqlName"] = "yx_backup",
        ["BackupDatabaseOption:SqlPwd"] = "Backup_2026",
    }).Build();

    public static ServiceProvider Services(IConfigurationRoot? configuration = null, Action<IServiceCollection>? more = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration ?? Configuration());
        services.AddBackupService();
        services.AddBackupDirectoryService();
        services.AddBackupDatabaseService();
        services.AddBackupSqlSugars();
        services.AddBaiduPanService();
        services.AddZalsafenPanService();
        PanRoute.AddTo(services, PanServer);
        // Runs after every library registration, so a test can add to it, for example a message
        // handler on a named HttpClient.
        more?.Invoke(services);
        return services.BuildServiceProvider();
    }

    public static string TempFolder()
    {
        // Folders are never removed after a run.
        var folder = Path.Combine(Path.GetTempPath(), "backup-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Every entry of the archive with its text, read with the password.
    /// </summary>
    public static Dictionary<string, string> ReadZip(string zipPath, string pwd)
    {
        using var zip = new ZipFile(zipPath) { Password = pwd };
        return zip.Cast<ZipEntry>().Where(x => x.IsFile).ToDictionary(
            x => x.Name, x => new StreamReader(zip.GetInputStream(x)).ReadToEnd());
    }

    public static void Sql(string sql)
    {
        using var connection = new MySqlConnection(Login);
        connection.Open();
        // Several statements separated by semicolons run in this one call.
        new MySqlCommand(sql, connection).ExecuteNonQuery();
    }
}
