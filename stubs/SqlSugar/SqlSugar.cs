// Stand-in for the SqlSugar package, which no registry here serves: only the members that
// IxnoLio.Backup.Core calls, doing the work through MySqlConnector against MariaDB.
using System.Data.Common;
using System.Diagnostics;
using MySqlConnector;

namespace SqlSugar;

public enum DbType
{
    MySql
}

public class ConnectionConfig
{
    public DbType DbType { get; set; }
    public string? ConnectionString { get; set; }
    public bool IsAutoCloseConnection { get; set; }
}

public interface ISqlSugarClient
{
    DbMaintenance DbMaintenance { get; }
}

public class SqlSugarScope : ISqlSugarClient
{
    public SqlSugarScope(ConnectionConfig config)
    {
        Config = config;
        Ado = new AdoProvider(this);
        DbMaintenance = new DbMaintenance(this);
    }

    internal ConnectionConfig Config { get; }

    public AdoProvider Ado { get; }

    public DbMaintenance DbMaintenance { get; }

    /// <summary>
    /// The given connection string is used from now on.
    /// </summary>
    public void ChangeDatabase(string connectionString)
    {
        Config.ConnectionString = connectionString;
    }

    /// <summary>
    /// Keeps the keys MySqlConnector knows (Data Source, Initial Catalog, User ID, ...) and drops
    /// the others, such as SQL Server's Encrypt and TrustServerCertificate.
    /// </summary>
    internal MySqlConnectionStringBuilder Builder()
    {
        var given = new DbConnectionStringBuilder { ConnectionString = Config.ConnectionString ?? "" };
        var builder = new MySqlConnectionStringBuilder();
        foreach (string key in given.Keys)
        {
            try
            {
                builder[key] = given[key];
            }
            catch (ArgumentException)
            {
                // a key MySqlConnector does not know
            }
        }
        return builder;
    }

    internal MySqlConnection Open()
    {
        var connection = new MySqlConnection(Builder().ConnectionString);
        connection.Open();
        return connection;
    }
}

public class AdoProvider
{
    readonly SqlSugarScope _scope;

    internal AdoProvider(SqlSugarScope scope)
    {
        _scope = scope;
    }

    public int ExecuteCommand(string sql)
    {
        using var connection = _scope.Open();
        using var command = new MySqlCommand(sql, connection);
        return command.ExecuteNonQuery();
    }
}

public class DbMaintenance
{
    readonly SqlSugarScope _scope;

    internal DbMaintenance(SqlSugarScope scope)
    {
        _scope = scope;
    }

    public List<string> GetDataBaseList()
    {
        using var connection = _scope.Open();
        using var command = new MySqlCommand("SHOW DATABASES", connection);
        using var reader = command.ExecuteReader();
        var list = new List<string>();
        while (reader.Read())
        {
            list.Add(reader.GetString(0));
        }
        return list;
    }

    /// <summary>
    /// Dumps the whole database into fullFileName with mariadb-dump; throws when the dump fails.
    /// </summary>
    public bool BackupDataBase(string databaseName, string fullFileName)
    {
        var builder = _scope.Builder();
        var start = new ProcessStartInfo("mariadb-dump")
        {
            RedirectStandardError = true,
            ArgumentList =
            {
                $"--host={builder.Server}", $"--port={builder.Port}", $"--user={builder.UserID}",
                "--single-transaction", $"--result-file={fullFileName}", "--databases", databaseName
            }
        };
        start.Environment["MYSQL_PWD"] = builder.Password;
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new Exception($"mariadb-dump {databaseName}: {error}");
        }
        return true;
    }
}
