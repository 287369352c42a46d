/*
 * Drives the Baidu and gateway services end to end against the PanServer at Library.PanServer,
 * which must already be running, and checks results against the files it stores under Data.
 * Intercept lets a test count requests, or answer some itself, on the named HttpClient a service
 * uses, so failures can be forced without changing the server. Token and sign-in results are read
 * back from baidu.json and zalsafen.json in the working folder.
 */
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;

namespace IxnoLio.Backup.Core.Tests;

/// <summary>
/// Against the PanServer stand-in that stubs/up starts, reached through PanRoute.
/// </summary>
public class PanTests
{
    /// <summary>
    /// Goes five levels up from the test output folder, then into the server's data folder where
    /// merged uploads land.
    /// </summary>
    static readonly string Data = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/PanServer/data"));
    const string BaiduRefreshToken = "baidu-refresh-token";

    /// <summary>
    /// Answers a request itself where the function gives an answer, else passes it on.
    /// </summary>
    class Intercept(Func<HttpRequestMessage, HttpResponseMessage?> answer) : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            answer(request) ?? await base.SendAsync(request, cancellationToken);
    }

    static ServiceProvider Services(string client = "", Func<HttpRequestMessage, HttpResponseMessage?>? answer = null) =>
        Library.Services(more: services =>
        {
            // Only the named client gets the handler; with no answer, the library's own
            // registrations stay as they are.
            if (answer != null) services.AddHttpClient(client).AddHttpMessageHandler(() => new Intercept(answer));
        });

    static async Task<IZalsafenPanService> SignedIn(ServiceProvider provider)
    {
        var service = provider.GetRequiredService<IZalsafenPanService>();
        // Uses the gateway account that PanServer accepts.
        await service.UpdateZalsafenOption("backup", "Backup_2026");
        return service;
    }

    static string NewFile(int size)
    {
        var path = Path.Combine(Library.TempFolder(), "archive.zip");
        File.WriteAllBytes(path, Enumerable.Range(0, size).Select(x => (byte)Random.Shared.Next(256)).ToArray());
        return path;
    }

    /// <summary>
    /// Reads the section that the service saved to a file in the working folder.
    /// </summary>
    static JsonNode Saved(string file, string section) => JsonNode.Parse(File.ReadAllText(file))![section]!;

    [Fact]
    public async Task Baidu_token_renewal_is_saved_and_a_refusal_turns_it_off()
    {
        var service = Services().GetRequiredService<IBaiduPanService>();

        await service.UpdateBaiduOption(new BaiduOption { RefreshToken = BaiduRefreshToken });
        var saved = Saved("baidu.json", "BaiduOption");
        Assert.Equal(1, (int)saved["IsUse"]!);
        // The token is 32 characters long, because the server hex-encodes 16 random bytes.
        Assert.Equal(32, saved["AccessToken"]!.ToString().Length);
        Assert.NotEqual(BaiduRefreshToken, saved["RefreshToken"]!.ToString());

        // A refresh token the server does not know turns the option off and clears the access
        // token.
        await service.UpdateBaiduOption(new BaiduOption { RefreshToken = "refused" });
        saved = Saved("baidu.json", "BaiduOption");
        Assert.Equal(0, (int)saved["IsUse"]!);
        Assert.Equal("", saved["AccessToken"]!.ToString());
    }

    [Fact]
    public async Task Baidu_upload_sends_4MB_parts_merges_them_and_counts_them_in_the_quota()
    {
        var parts = 0;
        var service = (BaiduPanService)Services("baidu", request =>
        {
            // Returning null lets every request through while counting the part uploads.
            if (request.RequestUri!.AbsolutePath.EndsWith("superfile2")) Interlocked.Increment(ref parts);
            return null;
        }).GetRequiredService<IBaiduPanService>();
        await service.UpdateBaiduOption(new BaiduOption { RefreshToken = BaiduRefreshToken });
        var user = await service.GetUserInfo();
        Assert.Equal("backup_user", user.baidu_name);
        Assert.Equal(2010001, user.uk);
        var before = await service.GetQuota();
        // 9 MiB plus 123 bytes in 4 MiB parts makes parts of 4 MiB, 4 MiB and 1 MiB plus 123
        // bytes, so there are three superfile2 calls.
        var file = NewFile(9 * 1024 * 1024 + 123);
        var remote = $"/apps/backup/{Guid.NewGuid():N}.zip";

        var result = await service.UploadFile(7, file, remote, "pwd");

        Assert.True(result.isSuccess, result.message);
        Assert.Equal(3, parts);
        // isbaidu is 1 for this service and 0 for the gateway one below.
        Assert.Equal((7L, 1, remote, new FileInfo(file).Length), (result.logId, result.isbaidu, result.path, result.size));
        Assert.True(long.Parse(result.id) > 0);
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Data, "baidu", "2010001", remote.TrimStart('/'))));
        var after = await service.GetQuota();
        // The server counts quota from the files it holds, so used grows by exactly the uploaded
        // size; tests run one at a time, so nothing else adds to it.
        Assert.Equal(before.used + result.size, after.used);
        Assert.Equal(after.total - after.used, after.free);
    }

    [Fact]
    public async Task Baidu_merge_that_the_server_refuses_is_a_failed_upload()
    {
        // Part uploads are answered here and never reach the server, so the merge finds no parts
        // and is refused.
        var service = Services("baidu", request => request.RequestUri!.AbsolutePath.EndsWith("superfile2")
            ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("""{"md5":"00000000000000000000000000000000","seq":0}""") }
            : null).GetRequiredService<IBaiduPanService>();
        await service.UpdateBaiduOption(new BaiduOption { RefreshToken = BaiduRefreshToken });

        var result = await service.UploadFile(1, NewFile(1000), "/apps/backup/never.zip", "pwd");

        Assert.False(result.isSuccess);
        Assert.Equal(0, result.size);
    }

    [Fact]
    public async Task Gateway_sign_in_is_saved_and_a_wrong_password_turns_it_off()
    {
        var service = Services().GetRequiredService<IZalsafenPanService>();

        await service.UpdateZalsafenOption("backup", "Backup_2026");
        var saved = Saved("zalsafen.json", "ZalsafenOption");
        Assert.Equal(1, (int)saved["IsUse"]!);
        Assert.Equal(1001L, JwtPayloadParser.GetClaimValue<long>(saved["AccessToken"]!.ToString(), "UserId"));

        await service.UpdateZalsafenOption("backup", "wrong");
        saved = Saved("zalsafen.json", "ZalsafenOption");
        Assert.Equal(0, (int)saved["IsUse"]!);
        Assert.Equal("", saved["AccessToken"]!.ToString());
    }

    [Fact]
    public async Task Gateway_upload_sends_a_failed_part_again_and_the_host_stores_the_file()
    {
        var failed = 0;
        // Only the first part request fails, because Exchange returns 0 once and 1 afterwards, so
        // the service has to send that part again.
        var service = await SignedIn(Services("mubiao", request =>
            request.RequestUri!.AbsolutePath.EndsWith("filepart") && Interlocked.Exchange(ref failed, 1) == 0
                ? new HttpResponseMessage(HttpStatusCode.InternalServerError)
                : null));
        var file = NewFile(5 * 1024 * 1024);
        var remote = $"/backup/{Guid.NewGuid():N}.zip";

        var result = await service.UploadFile(3, Library.PanServer, file, remote, "pwd");

        Assert.True(result.isSuccess, result.message);
        // failed shows the forced failure happened; the stored file below shows the part still
        // arrived.
        Assert.Equal(1, failed);
        Assert.Equal((3L, 0, remote, new FileInfo(file).Length, Library.PanServer), (result.logId, result.isbaidu, result.path, result.size, result.host));
        Assert.True(long.Parse(result.id) > 0);
        // 1001 is the user id in the gateway's token, and it names the server's folder.
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(Data, "zalsafen", "1001", remote.TrimStart('/'))));
    }

    [Fact]
    public async Task Upload_log_opened_then_completed_holds_the_result()
    {
        var service = await SignedIn(Services());

        var id = await service.PreWriteLogs(new UploadLogs { FileType = 1, FileName = "site.zip", BackupStatus = "UPLOADING" });
        var answer = await service.WriteUploadLogs(new UploadLogs { Id = id, FileName = "site.zip", FileId = "77", BackupStatus = "SUCCESS" });

        Assert.True(id > 0);
        var log = JsonNode.Parse(answer)!;
        Assert.Equal((id.ToString(), "SUCCESS", "77"), (log["Id"]!.ToString(), log["BackupStatus"]!.ToString(), log["FileId"]!.ToString()));
        // For an id the server does not hold, the answer is the text NotFound rather than a log.
        Assert.Equal("NotFound", await service.WriteUploadLogs(new UploadLogs { Id = long.MaxValue }));
    }

    [Fact]
    public async Task Space_report_holds_the_machine_and_its_disk()
    {
        var service = await SignedIn(Services());

        var report = JsonNode.Parse(await service.UpdateSpace(2))!;

        // The server stores the report as sent, so these fields are the service's own values.
        Assert.StartsWith(Environment.MachineName + "_", report["machineName"]!.ToString());
        Assert.Equal("1001", report["userId"]!.ToString());
        Assert.True(long.Parse(report["totalSpace"]!.ToString()) >= long.Parse(report["usedSpace"]!.ToString()));
        Assert.True(long.Parse(report["usedSpace"]!.ToString()) > 0);
    }
}
