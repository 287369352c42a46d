/*
 * Checks the backup services as a host program wires them. Each interface must resolve to its
 * class. File and folder zips must open only with their password and keep the folder name as the
 * entry root. History cleanup must follow reloaded HoldDays, and folder backups must get a new
 * password each time.
 */
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace IxnoLio.Backup.Core.Tests;

public class BackupTests
{
    [Fact]
    public void Every_service_resolves_from_the_configured_collection()
    {
        using var provider = Library.Services();
        Assert.IsType<BackupBaseService>(provider.GetRequiredService<IBackupService>());
        Assert.IsType<BackupDirectoryService>(provider.GetRequiredService<IBackupDirectoryService>());
        Assert.IsType<BackupMsSqlService>(provider.GetRequiredService<IBackupDatabaseService>());
        Assert.IsType<BaiduPanService>(provider.GetRequiredService<IBaiduPanService>());
        Assert.IsType<ZalsafenPanService>(provider.GetRequiredService<IZalsafenPanService>());
        // The database layer is registered as a SqlSugarScope behind ISqlSugarClient.
        Assert.IsType<SqlSugarScope>(provider.GetRequiredService<ISqlSugarClient>());
    }

    [Fact]
    public void CompressFile_opens_with_its_password_only()
    {
        var folder = Library.TempFolder();
        File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
        var backup = Library.Services().GetRequiredService<IBackupService>();

        var zip = backup.CompressFile(Path.Combine(folder, "a.txt"), Path.Combine(folder, "a.zip"), "secret");

        Assert.Equal("alpha", Library.ReadZip(zip, "secret")["a.txt"]);
        // Any exception type passes, since only the refusal of a wrong password matters.
        Assert.ThrowsAny<Exception>(() => Library.ReadZip(zip, "wrong"));
    }

    [Fact]
    public void CompressDirectory_holds_every_subfolder_under_the_folder_name()
    {
        var folder = Library.TempFolder();
        var source = Path.Combine(folder, "docs");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
        File.WriteAllText(Path.Combine(source, "top.txt"), "top");
        File.WriteAllText(Path.Combine(source, "sub", "deeper", "low.txt"), "low");
        var backup = Library.Services().GetRequiredService<IBackupService>();

        var zip = backup.CompressDirectory(source, Path.Combine(folder, "out", "docs.zip"), "secret");

        var entries = Library.ReadZip(zip, "secret");
        // ReadZip keeps only file entries, so folder entries, if written, do not count.
        Assert.Equal(2, entries.Count);
        Assert.Equal("top", entries["docs/top.txt"]);
        Assert.Equal("low", entries["docs/sub/deeper/low.txt"]);
        Assert.ThrowsAny<Exception>(() => Library.ReadZip(zip, "wrong"));
        // A source folder that does not exist throws; the password argument can be left out.
        Assert.ThrowsAny<Exception>(() => backup.CompressDirectory(Path.Combine(folder, "missing"), Path.Combine(folder, "m.zip")));
    }

    [Fact]
    public void History_cleanup_removes_top_level_files_past_HoldDays_after_a_reload()
    {
        var configuration = Library.Configuration();
        var backup = Library.Services(configuration).GetRequiredService<IBackupService>();
        var directories = Library.TempFolder();
        var databases = Library.TempFolder();
        foreach (var folder in new[] { directories, databases })
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "old.zip"), "x");
            File.WriteAllText(Path.Combine(folder, "sub", "kept.zip"), "x");
        }

        // With HoldDays 7 the freshly written files are too new to be removed.
        backup.DeleteDirectoryHistoryFile(directories);
        backup.DeleteDatabaseHistoryFile(databases);
        Assert.True(File.Exists(Path.Combine(directories, "old.zip")));
        Assert.True(File.Exists(Path.Combine(databases, "old.zip")));

        // Setting a key writes into the in-memory provider, whose values survive Reload; Reload
        // only fires the change token, so the service sees 0 only if its options follow changes.
        configuration["BackupDirectoryOption:HoldDays"] = "0";
        configuration.Reload();
        backup.DeleteDirectoryHistoryFile(directories);
        backup.DeleteDatabaseHistoryFile(databases);
        Assert.False(File.Exists(Path.Combine(directories, "old.zip")));
        // Only the directory option changed, so the database folder keeps its file.
        Assert.True(File.Exists(Path.Combine(databases, "old.zip")));

        configuration["BackupDatabaseOption:HoldDays"] = "0";
        configuration.Reload();
        backup.DeleteDatabaseHistoryFile(databases);
        Assert.False(File.Exists(Path.Combine(databases, "old.zip")));
        // Files in subfolders stay even at HoldDays 0, because cleanup looks at top-level files
        // only.
        Assert.True(File.Exists(Path.Combine(directories, "sub", "kept.zip")));
        Assert.True(File.Exists(Path.Combine(databases, "sub", "kept.zip")));
    }

    [Fact]
    public void BackupDirectory_zips_the_folder_with_a_fresh_password()
    {
        var folder = Library.TempFolder();
        var source = Path.Combine(folder, "site");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "index.html"), "<html/>");
        var service = Library.Services().GetRequiredService<IBackupDirectoryService>();

        var first = service.BackupDirectory(source, Path.Combine(folder, "zips", "site1.zip"));
        var second = service.BackupDirectory(source, Path.Combine(folder, "zips", "site2.zip"));

        // Each call draws a new 20-character password, so two runs on the same folder differ.
        Assert.Equal(20, first.FilePwd.Length);
        Assert.NotEqual(first.FilePwd, second.FilePwd);
        Assert.Equal("site1.zip", first.FileName);
        // The entry keeps the source folder's name as its root, as CompressDirectory does.
        Assert.Equal("<html/>", Library.ReadZip(first.FileUrl, first.FilePwd)["site/index.html"]);
    }
}
