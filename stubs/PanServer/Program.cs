// Stand-in for Baidu's open platform and pan, and for the backup gateway with its upload host,
// which these machines cannot reach. It issues and checks tokens, keeps each upload's parts,
// merges them after checking each part's MD5, the total size and what the pre-upload declared
// into its data folder, counts the quota from what it holds, and keeps upload logs and space
// reports. Token renewal and sign-in accept only the accounts in appsettings.json.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var config = app.Configuration;
var data = Path.Combine(app.Environment.ContentRootPath, config["DataFolder"] ?? "data");
var baidu = config.GetSection("Baidu");
var gateway = config.GetSection("Gateway");
var baiduFolder = Path.Combine("baidu", baidu["Uk"]!);
var refreshTokens = new ConcurrentDictionary<string, bool> { [baidu["RefreshToken"]!] = true };
var baiduTokens = new ConcurrentDictionary<string, bool>();
var gatewayTokens = new ConcurrentDictionary<string, string>();
var uploads = new ConcurrentDictionary<string, Upload>();
var logs = new ConcurrentDictionary<long, JsonObject>();
var spaces = new ConcurrentDictionary<string, JsonObject>();
var signingKey = RandomNumberGenerator.GetBytes(32);
long lastId = 0;

string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
string Md5(byte[] bytes) => Convert.ToHexStringLower(MD5.HashData(bytes));
bool BaiduToken(HttpRequest request) => baiduTokens.ContainsKey(request.Query["access_token"].ToString());
string? GatewayUser(HttpRequest request) =>
    gatewayTokens.GetValueOrDefault(request.Headers.Authorization.ToString().Replace("Bearer ", ""));
string Declared(string path, long size, string[] md5s) => $"{path}|{size}|{string.Join(",", md5s)}";
// Opens an upload that remembers the path, size and part MD5s that its pre-upload declared.
string NewUpload(string folder, string declared)
{
    var id = NewToken();
    uploads[id] = new Upload(folder, declared);
    return id;
}

// Keeps one part of an upload and answers its MD5; an unknown upload gets an empty MD5.
async Task<string> KeepPart(HttpRequest request, string uploadId, int seq)
{
    if (!uploads.TryGetValue(uploadId, out var upload)) return "";
    var form = await request.ReadFormAsync();
    using var stream = new MemoryStream();
    await form.Files["file"]!.CopyToAsync(stream);
    upload.Parts[seq] = stream.ToArray();
    return Md5(upload.Parts[seq]);
}

// Writes the parts in seq order under the account's folder; null when it merged, else why not.
string? Merge(string uploadId, string folder, string path, long size, string[] md5s)
{
    if (!uploads.TryGetValue(uploadId, out var upload) || upload.Folder != folder) return "unknown upload";
    for (int seq = 0; seq < md5s.Length; seq++)
    {
        if (!upload.Parts.TryGetValue(seq, out var part)) return $"part {seq} missing";
        if (Md5(part) != md5s[seq]) return $"part {seq} md5 mismatch";
    }
    if (md5s.Length == 0 || upload.Parts.Count != md5s.Length) return "part list mismatch";
    if (upload.Parts.Values.Sum(x => (long)x.Length) != size) return "size mismatch";
    if (upload.Declared != Declared(path, size, md5s)) return "not what the pre-upload declared";
    var target = Path.Combine(data, folder, path.TrimStart('/'));
    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
    using (var file = File.Create(target))
    {
        for (int seq = 0; seq < md5s.Length; seq++) file.Write(upload.Parts[seq]);
    }
    uploads.TryRemove(uploadId, out _);
    Console.WriteLine($"stored {target} ({size} bytes)");
    return null;
}

// Baidu's open platform and pan.
app.MapGet("/oauth/2.0/token", (HttpRequest request) =>
{
    if (!refreshTokens.ContainsKey(request.Query["refresh_token"].ToString()))
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    // Baidu's token endpoint also takes grant_type, client_id and client_secret, and an access
    // token there lapses after expires_in seconds; this stub checks only the refresh token, and
    // the tokens it issues stay valid until it restarts.
    var token = new { expires_in = 2592000, refresh_token = NewToken(), access_token = NewToken() };
    refreshTokens[token.refresh_token] = true;
    baiduTokens[token.access_token] = true;
    return Results.Json(token);
});
app.MapGet("/rest/2.0/xpan/nas", (HttpRequest request) => BaiduToken(request)
    ? Results.Json(new
    {
        errno = 0, baidu_name = baidu["BaiduName"], netdisk_name = baidu["NetdiskName"], avatar_url = "",
        vip_type = baidu.GetValue<int>("VipType"), uk = baidu.GetValue<long>("Uk")
    })
    : Results.Json(new { errno = -6 }));
app.MapGet("/api/quota", (HttpRequest request) =>
{
    if (!BaiduToken(request)) return Results.Json(new { errno = -6 });
    var folder = new DirectoryInfo(Path.Combine(data, baiduFolder));
    // Baidu reports usage for the whole account; here used counts only the files under this
    // account's data folder.
    var used = folder.Exists ? folder.EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length) : 0;
    var total = baidu.GetValue<long>("Total");
    return Results.Json(new { errno = 0, total, used, free = total - used, expire = false });
});
app.MapPost("/rest/2.0/xpan/file", async (HttpRequest request) =>
{
    if (!BaiduToken(request)) return Results.Json(new { errno = -6 });
    var form = await request.ReadFormAsync();
    var path = form["path"].ToString();
    var size = long.Parse(form["size"].ToString());
    var md5s = JsonSerializer.Deserialize<string[]>(form["block_list"].ToString()) ?? [];
    if (request.Query["method"] == "precreate")
        return Results.Json(new { errno = 0, uploadid = NewUpload(baiduFolder, Declared(path, size, md5s)) });
    var error = Merge(form["uploadid"].ToString(), baiduFolder, path, size, md5s);
    return error == null
        ? Results.Json(new { errno = 0, fs_id = Interlocked.Increment(ref lastId), size, path })
        : Results.Json(new { errno = 10, errmsg = error });
});
app.MapGet("/rest/2.0/pcs/file", (HttpRequest request) => BaiduToken(request) && uploads.ContainsKey(request.Query["uploadid"].ToString())
    ? Results.Json(new { error_code = 0, servers = new[] { new { server = $"{request.Scheme}://{request.Host}" } } })
    : Results.Json(new { error_code = 31299 }));
app.MapPost("/rest/2.0/pcs/superfile2", async (HttpRequest request) =>
{
    var seq = int.Parse(request.Query["partseq"].ToString());
    var md5 = BaiduToken(request) ? await KeepPart(request, request.Query["uploadid"].ToString(), seq) : "";
    return Results.Json(new { md5, seq });
});

// The backup gateway and its upload host.
app.MapPost("/account/api/auth/login", async (HttpRequest request) =>
{
    var login = await JsonNode.ParseAsync(request.Body);
    if (login?["account"]?.ToString() != gateway["Account"] || login?["password"]?.ToString() != gateway["Password"])
        return Results.Json(new { code = 401, message = "账号或密码错误" });
    var header = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8);
    var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new { UserId = gateway["UserId"], jti = NewToken() }));
    var signature = Base64Url.EncodeToString(HMACSHA256.HashData(signingKey, Encoding.ASCII.GetBytes($"{header}.{payload}")));
    var accessToken = $"{header}.{payload}.{signature}";
    gatewayTokens[accessToken] = gateway["UserId"]!;
    return Results.Json(new { code = 200, result = new { accessToken, refreshToken = NewToken() } });
});
app.MapGet("/backup/v1/api/backup/perupload", (HttpRequest request) => GatewayUser(request) is { } user
    ? Results.Json(new { code = 200, message = "ok", result = NewUpload(Path.Combine("zalsafen", user), Declared(
        request.Query["remotePath"].ToString(), long.TryParse(request.Query["size"], out var size) ? size : -1,
        request.Query["fileMd5"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries))) })
    : Results.Unauthorized());
app.MapPost("/backup/filepart", async (HttpRequest request) =>
{
    var seq = int.Parse(request.Query["partseq"].ToString());
    var md5 = gatewayTokens.ContainsKey(request.Query["access_token"].ToString())
        ? await KeepPart(request, request.Query["uploadId"].ToString(), seq) : "";
    return Results.Json(new { isSucc = md5 != "", seq, md5 });
});
app.MapPost("/backup/mergetfile", async (HttpRequest request) =>
{
    var merge = (await JsonNode.ParseAsync(request.Body))!;
    var path = merge["remotePath"]!.ToString();
    var size = long.Parse(merge["size"]!.ToString());
    var error = Merge(merge["uploadId"]!.ToString(), Path.Combine("zalsafen", merge["userId"]!.ToString()), path, size,
        merge["fileMd5"]!.ToString().Split(',', StringSplitOptions.RemoveEmptyEntries));
    return error == null
        ? Results.Json(new { errno = 0, size, fs_id = Interlocked.Increment(ref lastId).ToString(), path })
        : Results.Json(new { errno = 10, errmsg = error });
});
app.MapPost("/backup/api/logs/preupload", async (HttpRequest request) =>
{
    if (GatewayUser(request) == null) return Results.Unauthorized();
    var log = (await JsonNode.ParseAsync(request.Body))!.AsObject();
    var id = Interlocked.Increment(ref lastId);
    log["Id"] = id;
    logs[id] = log;
    Console.WriteLine($"log {id} opened: {log.ToJsonString()}");
    return Results.Text(id.ToString());
});
app.MapPost("/backup/api/logs/update", async (HttpRequest request) =>
{
    if (GatewayUser(request) == null) return Results.Unauthorized();
    var update = (await JsonNode.ParseAsync(request.Body))!.AsObject();
    if (!long.TryParse(update["Id"]?.ToString(), out var id) || !logs.TryGetValue(id, out var log)) return Results.NotFound();
    foreach (var (name, value) in update)
    {
        if (name != "Id") log[name] = value?.DeepClone();
    }
    Console.WriteLine($"log {id} updated: {log.ToJsonString()}");
    return Results.Text(log.ToJsonString(), "application/json");
});
app.MapPost("/backup/v1/api/space/insert", async (HttpRequest request) =>
{
    if (GatewayUser(request) == null) return Results.Unauthorized();
    var report = (await JsonNode.ParseAsync(request.Body))!.AsObject();
    spaces[report["machineName"]?.ToString() ?? ""] = report;
    Console.WriteLine($"space report: {report.ToJsonString()}");
    return Results.Text(report.ToJsonString(), "application/json");
});

app.Run();

record Upload(string Folder, string Declared)
{
    public ConcurrentDictionary<int, byte[]> Parts { get; } = new();
}
