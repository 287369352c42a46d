/*
 * Extension methods that register the backup services in a dependency-injection container. Most
 * bind their option class to the configuration section of the same name, add the default or a
 * named HttpClient, and register the service as a singleton. Two methods register the SqlSugar
 * client: one uses the yx_backup connection string, and the other builds a master-catalog
 * connection from BackupDatabaseOption and follows option changes at runtime. Several methods
 * build a temporary provider only to read IConfiguration, so IConfiguration must already be
 * registered when they run.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SqlSugar;
using System;
using System.Net.Http;

namespace IxnoLio.Backup.Core;

public static class BackupExtensions
{
    /// <summary>
    /// 注册数据库
    /// </summary>
    /// <param name="services"></param>
    /// <param name="type"></param>
    public static void AddSqlSugars(this IServiceCollection services, DbType type = DbType.MySql)
    {
        // If IConfiguration is not registered, configuration is null and so is the connection
        // string.
        var configuration = services.BuildServiceProvider().GetService<IConfiguration>();
        var connectionString = configuration?.GetConnectionString("yx_backup");
        SqlSugarScope client = new SqlSugarScope(new ConnectionConfig()
        {
            DbType = type,
            ConnectionString = connectionString,
            IsAutoCloseConnection = true,
        });
        // One client instance is shared by every consumer.
        services.AddSingleton<ISqlSugarClient>(client);
    }

    public static void AddBackupSqlSugars(this IServiceCollection services, DbType type = DbType.MySql)
    {
        // The factory runs on first resolution, so the options are read then, not when this method
        // is called.
        services.AddSingleton<ISqlSugarClient>(provider =>
        {

            var backupDatabaseOption = provider.GetRequiredService<IOptionsMonitor<BackupDatabaseOption>>();
            // Connects to the server's master catalog rather than to any one database.
            var conn = $"Data Source={backupDatabaseOption.CurrentValue.SqlServer};Initial Catalog=master;User ID={backupDatabaseOption.CurrentValue.SqlName};Password={backupDatabaseOption.CurrentValue.SqlPwd};Connection Timeout=60;Encrypt=True;TrustServerCertificate=True;";
            Console.WriteLine($"注入数据库={backupDatabaseOption.CurrentValue.SqlServer}");
            var scope = new SqlSugarScope(new ConnectionConfig()
            {
                DbType = type,
                ConnectionString = conn,
                IsAutoCloseConnection = true
            });

            // On a settings change the scope moves to the new server and is tested with select 1.
            // If either step throws, it returns to conn, the string built at first resolution, not
            // to whatever server it used just before.
            backupDatabaseOption.OnChange(opt =>
            {
                try
                {
                    var newConn = $"Data Source={opt.SqlServer};Initial Catalog=master;User ID={opt.SqlName};Password={opt.SqlPwd};Connection Timeout=60;Encrypt=True;TrustServerCertificate=True;";
                    Console.WriteLine($"切换数据库={opt.SqlServer}");
                    scope.ChangeDatabase(newConn);
                    scope.Ado.ExecuteCommand("select 1");
                    Console.WriteLine($"切换数据库成功");
                }
                catch (Exception ex)
                {
                    scope.ChangeDatabase(conn);
                    Console.WriteLine($"切换数据库失败：{ex.ToString()}");
                }
            });
            return scope;
        });
    }

    /// <summary>
    /// 备份
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddBackupService(this IServiceCollection services)
    {
        services.AddHttpClient();
        // Registered as a singleton, which holds its option values live through OnChange.
        services.AddSingleton<IBackupService, BackupBaseService>();
        return services;
    }


    /// <summary>
    /// 备份数据库
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddBackupDatabaseService(this IServiceCollection services)
    {
        var provider = services.BuildServiceProvider();
        var config = provider.GetService<IConfiguration>();
        // BackupMsSqlService, registered below, also needs an ISqlSugarClient from AddSqlSugars or
        // AddBackupSqlSugars.
        services.Configure<BackupDatabaseOption>(config.GetSection("BackupDatabaseOption"));

        services.AddSingleton<IBackupDatabaseService, BackupMsSqlService>();
        return services;
    }

    /// <summary>
    /// 备份文件夹
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddBackupDirectoryService(this IServiceCollection services)
    {
        var provider = services.BuildServiceProvider();
        var config = provider.GetService<IConfiguration>();
        services.Configure<BackupDirectoryOption>(config.GetSection("BackupDirectoryOption"));
        // Registers the default HttpClient factory; AddBackupService does the same.
        services.AddHttpClient();

        services.AddSingleton<IBackupDirectoryService, BackupDirectoryService>();
        return services;
    }

    /// <summary>
    /// 百度网盘
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddBaiduPanService(this IServiceCollection services)
    {
        var provider = services.BuildServiceProvider();
        var config = provider.GetService<IConfiguration>();
        services.Configure<BaiduOption>(config.GetSection("BaiduOption"));

        // Registers a named client "baidu" with no further setup.
        services.AddHttpClient("baidu");
        services.AddSingleton<IBaiduPanService, BaiduPanService>();
        return services;
    }

    /// <summary>
    /// 网盘服务
    /// </summary>
    /// <param name="services"></param>
    /// <returns></returns>
    public static IServiceCollection AddZalsafenPanService(this IServiceCollection services)
    {
        var provider = services.BuildServiceProvider();
        var config = provider.GetService<IConfiguration>();
        services.Configure<ZalsafenOption>(config.GetSection("ZalsafenOption"));
        // YxAccount is bound here alongside the pan options.
        services.Configure<YxAccount>(config.GetSection("YxAccount"));

        services.AddHttpClient("mubiao");
        // Requests sent through this named client use a fixed base address and carry a clientId
        // header.
        services.AddHttpClient("zalsafen", client =>
        {
            client.BaseAddress = new Uri("http://gateway.backup-service.example");
            client.DefaultRequestHeaders.Add("clientId", "ApiClient");
        });
        services.AddSingleton<IZalsafenPanService, ZalsafenPanService>();
        return services;
    }
}
