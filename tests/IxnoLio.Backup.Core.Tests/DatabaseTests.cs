using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace IxnoLio.Backup.Core.Tests;

public class DatabaseTests
{
    [Fact]
    public void AddSqlSugars_connects_with_the_yx_backup_connection_string()
    {
        var services = new ServiceCollection();
        // The cast makes the registration's service type IConfiguration rather than
        // IConfigurationRoot.
        services.AddSingleton(Library.Configuration() as Microsoft.Extensions.Configuration.IConfiguration);
        services.AddSqlSugars();

        var client = services.BuildServiceProvider().GetRequiredService<ISqlSugarClient>();

        Assert.Contains("master", client.DbMaintenance.GetDataBaseList());
    }

    [Fact]
    public void AddBackupSqlSugars_follows_a_reload_and_falls_back_when_the_switch_fails()
    {
        Library.Sql("CREATE USER IF NOT EXISTS 'backup_limited'@'%' IDENTIFIED BY 'Limited_2026'; GRANT SELECT ON master.* TO 'backup_limited'@'%'");
        var configuration = Library.Configuration();
        var service = Library.Services(configuration).GetRequiredService<IBackupDatabaseService>();
        Assert.Contains("mysql", service.GetUserDatabase());

        configuration["BackupDatabaseOption:SqlName"] = "backup_limited";
        configuration["BackupDatabaseOption:SqlPwd"] = "Limited_2026";
        configuration.Reload();
        // The limited login can reach only master and information_schema, and user database
        // listings leave master out.
        Assert.Equal(["information_schema"], service.GetUserDatabase());

        configuration["BackupDatabaseOption:SqlPwd"] = "wrong";
        configuration.Reload();
        // A login that fails leaves the service on one that still sees mysql, not on the limited
        // one.
        Assert.Contains("mysql", service.GetUserDatabase());
    }

    [Fact]
    public void User_databases_leave_out_the_system_ones_and_back_up_into_a_zipped_bak()
    {
        // Eight hex digits of a new Guid keep the name unique per run, and finally drops the
        // database even when an assertion fails.
        var name = "backup_test_" + Guid.NewGuid().ToString("N")[..8];
        Library.Sql($"CREATE DATABASE {name}; CREATE TABLE {name}.orders (id INT PRIMARY KEY, item VARCHAR(50)); " +
                    $"INSERT INTO {name}.orders VALUES (1, 'first-order'), (2, 'second-order')");
        try
        {
            var configuration = Library.Configuration();
            // Set before the provider is built, so no Reload is needed.
            configuration["BackupDatabaseOption:HoldDays"] = "0";
            var service = Library.Services(configuration).GetRequiredService<IBackupDatabaseService>();
            var staleBak = AppContext.BaseDirectory + "backup/database/bak/stale.bak";
            Directory.CreateDirectory(Path.GetDirectoryName(staleBak)!);
            File.WriteAllText(staleBak, "old dump");

            var databases = service.GetUserDatabase();
            Assert.Contains(name, databases);
            Assert.DoesNotContain("master", databases);

            var result = service.BackupDatabase(name);

            Assert.Equal(20, result.FilePwd.Length);
            Assert.Equal(Path.GetFullPath(AppContext.BaseDirectory + "backup/database"), Path.GetFullPath(result.FileDir));
            Assert.True(File.Exists(AppContext.BaseDirectory + $"backup/database/bak/{Path.GetFileNameWithoutExtension(result.FileName)}.bak"));
            // With HoldDays 0 the backup also removes older dumps in the bak folder.
            Assert.False(File.Exists(staleBak));
            var dump = Library.ReadZip(result.FileUrl, result.FilePwd).Single();
            Assert.EndsWith(".bak", dump.Key);
            // The dump holds the inserted rows as text.
            Assert.Contains("first-order", dump.Value);
            Assert.Contains("second-order", dump.Value);
        }
        finally
        {
            Library.Sql($"DROP DATABASE {name}");
        }
    }
}
