/*
 * Uploads a local file to a remote backup service in pieces, and reports logs and disk space to
 * the same service. The file is cut into 4 MiB pieces with an MD5 for each. A pre-upload call
 * returns an upload id, the pieces are posted in parallel batches with per-piece retries, and a
 * merge call with the total size and the MD5 list finishes the upload. Every request uses the
 * access token held in _zalsafenOption, which login replaces and writes to zalsafen.json, and
 * which the options monitor can also replace at runtime. Piece and merge requests go through the
 * "mubiao" client to a caller-supplied host, and the other requests go through the "zalsafen"
 * client.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;

namespace IxnoLio.Backup.Core;

public class ZalsafenPanService : IZalsafenPanService
{
    /// <summary>
    /// A client is created for each request. The "zalsafen" requests use relative paths such as
    /// /account/api/auth/login, so they depend on that named client having a base address. The
    /// "mubiao" requests build absolute URLs from the host.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    #region URI常量

    /// <summary>
    /// 上传分片
    /// </summary>
    private const string UploadPartUri = "/backup/filepart";

    /// <summary>
    /// 合并文件
    /// </summary>
    private const string CreateUri = "/backup/mergetfile";

    #endregion
    /// <summary>
    /// 分片大小(4*1024*1024)
    /// </summary>
    private const int SplitSize = 4 * 1024 * 1024;

    /// <summary>
    /// This field is only ever replaced as a whole object: by the OnChange callback and by
    /// UpdateZalsafenOption. Each request reads AccessToken from it when it is sent, both for the
    /// bearer header and for the UserId claim, so a swap takes effect on the next request.
    /// </summary>
    private ZalsafenOption _zalsafenOption;

   
    /// <summary>
    /// Takes the current option snapshot and subscribes to changes, so later updates to the bound
    /// configuration replace the field.
    /// </summary>
    public ZalsafenPanService(IHttpClientFactory httpClientFactory, IOptionsMonitor<ZalsafenOption> zalsafenOption)
    {
        _httpClientFactory = httpClientFactory;
        _zalsafenOption = zalsafenOption.CurrentValue;
        zalsafenOption.OnChange(settings =>
        {
            _zalsafenOption = settings;
            Console.WriteLine(DateTime.Now.ToString() + " --友信账号配置 " + _zalsafenOption.ToJson());
        });
    }

    /// <summary>
    /// 配置账号
    /// </summary>
    /// <param name="loginName"></param>
    /// <param name="loginPwd"></param>
    /// <returns></returns>
    public async Task UpdateZalsafenOption(string loginName, string loginPwd)
    {
        // Logs in with the given account and password plus fixed codeId and verCode values.
        // Whether tokens are stored depends on the reply's code field, not only on the HTTP
        // status.
        Dictionary<string, string> loginParams = new Dictionary<string, string>();
        loginParams.Add("account", loginName);
        loginParams.Add("password", loginPwd);
        loginParams.Add("codeId", "1001");
        loginParams.Add("verCode", "1111");
        var httpClient = _httpClientFactory.CreateClient("zalsafen");
        HttpContent content = new StringContent(loginParams.ToJson());
        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/account/api/auth/login")
        {
            Content = content
        };

        // This call has no try/catch, so a network failure or timeout throws to the caller, unlike
        // the log and space methods, which catch.
        var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(true);
        // A non-success HTTP status leaves the current option and zalsafen.json unchanged.
        if (response.IsSuccessStatusCode)
        {
            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(true);
            // A body that does not parse, or any code other than 200, counts as a failed login.
            var loginResponse = responseBody.ToObject<ZalsafenLoginRespone>();
            if (loginResponse != null && loginResponse.code == 200)
            {
                _zalsafenOption = new ZalsafenOption() { RefreshToken = loginResponse.result.refreshToken, AccessToken = loginResponse.result.accessToken, IsUse = 1 };
            }
            else
            {
                // On failure the option is replaced by one with default token values and IsUse 0.
                // That is also written to zalsafen.json, so a wrong password overwrites the stored
                // tokens.
                _zalsafenOption = new ZalsafenOption() { IsUse = 0};
            }
            // Saving after either branch keeps the file in step with the in-memory option.
            await SaveZalsafenOption(_zalsafenOption);
        }
    }

    /// <summary>
    /// 保存账户信息
    /// </summary>
    /// <param name="option"></param>
    private async Task SaveZalsafenOption(ZalsafenOption option)
    {
        // Only the three token fields under ZalsafenOption are rewritten. Every other setting in
        // zalsafen.json is kept as it was.
        JsonNode jsonObj = JsonNode.Parse(await File.ReadAllTextAsync("zalsafen.json"));
        if (jsonObj != null)
        {
            // Assumes the file already has a ZalsafenOption object, and writes each value into it
            // in place of the earlier one.
            jsonObj["ZalsafenOption"]["AccessToken"] = option.AccessToken;
            jsonObj["ZalsafenOption"]["RefreshToken"] = option.RefreshToken;
            jsonObj["ZalsafenOption"]["IsUse"] = option.IsUse;

            var json = jsonObj.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true, // 美化输出
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            });
            await File.WriteAllTextAsync("zalsafen.json", json);
        }
    }

    /// <summary>
    /// Runs the whole upload in order: split, pre-upload for an upload id, batched piece upload,
    /// retries, then merge. An early failure returns isSuccess false and size 0, echoing logId,
    /// host, pwd and remotePath. Only the merge step can return success. pwd is not sent in any
    /// request here; it is only copied into the result.
    /// </summary>
    public async Task<UploadResult> UploadFile(long logId, string host, string filePath, string remotePath, string pwd)
    {
        Console.WriteLine("1、文件分片 " + DateTime.Now.ToString() + " -- " + filePath + " -- " + remotePath);

        #region 分片

        // The whole file ends up in memory, because each piece keeps its bytes for the upload and
        // for any retry.
        List<SplitFileItem> fileList = GetSplitFile(filePath);
        // Example: a 10 MiB file gives pieces of 4, 4 and 2 MiB. size is then "10485760", and
        // block_list is three 32-character MD5 strings joined by commas in piece order.
        var size = fileList.Sum(x => x.Length).ToString();
        var block_list = string.Join(",", fileList.Select(x => x.Md5).ToList());
        #endregion

        #region 预上传请求

        var uploadid = "";
        // The server gets the total size and the MD5 list before any piece is sent. The same two
        // strings are sent again at merge.
        var uploadPreRep = await PreCreateUpload(remotePath, size, block_list);
       
        if (uploadPreRep.code==200)
        {
            uploadid = uploadPreRep.result??"";
        }
        else
        {
            // A failed pre-upload stops before any piece is sent. PreCreateUpload already turns
            // HTTP errors and unparsable bodies into code 500 with a message.
            return new UploadResult() { isSuccess = false, message = uploadPreRep.message??"预上传错误", logId = logId, 
                        host = host, pwd = pwd, isbaidu = 0, size = 0, path = remotePath, id = uploadid };
        }
        Console.WriteLine("2、预上传，获取到上传编号" + DateTime.Now.ToString() + " -- " + uploadid);
        #endregion
        Console.WriteLine("3、获取上传域名 " + DateTime.Now.ToString() + " -- " + host);

        // Holds the sequence numbers of pieces that failed in the batched pass, for the retry loop
        // below.
        List<int> fail = new List<int>();
        #region 正常上传

        var page = fileList.Count;

        for (int p = 0; p < page; p++)
        {
            var tasks = new List<Task<UploadPartItemResponse>>();
            // Each pass takes the next ten pieces and starts them together, so at most ten uploads
            // run at once. For 25 pieces, passes 0, 1 and 2 send 10, 10 and 5, and later passes
            // get an empty slice and do nothing.
            var dataList = fileList.Skip(p * 10).Take(10).ToList();//获取每页的数据
            for (int i = 0; i < dataList.Count; i++)
            {
                var tmp = dataList[i];
                ////上传文件
                tasks.Add(UploadFilePart(host, tmp.FileBytes, remotePath, uploadid, tmp.Seq));
            }

            // WhenAll waits for the whole batch before the next one starts. UploadFilePart turns
            // request errors into results with isSucc false, so they are recorded here instead of
            // stopping the batch.
            var rep = await Task.WhenAll(tasks);
           
            foreach (var item in rep)
            {
                if (item.isSucc == false)
                {
                    fail.Add(item.seq);
                }
            }
        }

        #endregion

        #region 失败文件重新上传
        // Counts repeat failures per piece. Retries are sequential: the loop takes from the front
        // of the queue and puts failures back at the end.
        var dictFail = new Dictionary<int, int>();
        while (fail.Count > 0)
        {
            // fileList is indexed by sequence number. This works because Seq equals the piece's
            // position in the list: numbering starts at 0, and only a trailing empty read is
            // dropped.
            var one = await UploadFilePart(host, fileList[fail[0]].FileBytes, remotePath, uploadid, fail[0]);
            fail.RemoveAt(0);
            if (one.isSucc == false)
            {


                // Trace for a piece that keeps failing. The first retry adds it with 0. Retries
                // two to eleven re-queue it and raise the count to 10. The twelfth failed retry
                // ends the whole upload with that piece's message, and no merge is tried.
                if (dictFail.ContainsKey(one.seq))
                {
                    if (dictFail[one.seq] < 10)
                    {
                        fail.Add(one.seq);
                    }
                    else
                    {
                        return new UploadResult() { isSuccess = false, message = one.message, logId = logId,
                            host = host, pwd = pwd, isbaidu = 0, size = 0, path = remotePath, id = uploadid };
                    }

                    dictFail[one.seq]++;
                }
                else
                {
                    dictFail.Add(one.seq, 0);
                    fail.Add(one.seq);
                }
            }
        }

        #endregion
        Console.WriteLine("5、合并文件开始 " + DateTime.Now.ToString() + " -- " + host);

        // Reached only when every piece has finally succeeded. The merge result becomes this
        // method's result.
        return  await MergeFile(logId, host, remotePath, size, block_list, uploadid, pwd);
    }

    #region 私有处理
    /// <summary>
    /// 获取md5值
    /// </summary>
    private string GetByteMd5(byte[] bytes)
    {
        // Produces the MD5 as lowercase hex without dashes: 32 characters for the 16-byte hash.
        // This is the format put into block_list.
        using (var md5 = MD5.Create())
        {
            var hash = md5.ComputeHash(bytes);
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }

    /// <summary>
    /// 文件分块
    /// </summary>
    private List<SplitFileItem> GetSplitFile(string filePath)
    {
        // Pieces are SplitSize, 4,194,304 bytes, except the last. A file up to that size is read
        // whole as one piece with Seq 0. An empty file also becomes one zero-length piece.
        List<SplitFileItem> result = new List<SplitFileItem>();
        FileInfo fileInfo = new FileInfo(filePath);
        if (fileInfo.Length <= SplitSize)
        {
            var item = new SplitFileItem();
            item.FileBytes = File.ReadAllBytes(filePath);
            item.Length = fileInfo.Length;
            item.Md5 = GetByteMd5(item.FileBytes);
            item.Seq = 0;
            result.Add(item);
        }
        else
        {
            using (System.IO.FileStream fileStream = File.OpenRead(filePath))
            {
                using (System.IO.BinaryReader fileReader = new System.IO.BinaryReader(fileStream))
                {
                    bool isFinish = false;
                    int seq = 0;
                    //读到文件末尾退出
                    while (!isFinish)
                    {
                        SplitFileItem item = new SplitFileItem();
                        //只返回指定的字节流数，所以后面需要通过索引转为真实的分块数据
                        byte[] tmpBuffer = fileReader.ReadBytes(SplitSize);
                        //获取文件分块的md5
                        string md5 = GetByteMd5(tmpBuffer);
                        item.FileBytes = tmpBuffer;
                        item.Md5 = md5;
                        item.Length = tmpBuffer.Length;
                        item.Seq = seq;
                        // A short read means end of file. If the length is an exact multiple, such
                        // as 8 MiB, two full pieces are read, then a zero-length read ends the
                        // loop and the check below leaves it out.
                        isFinish = tmpBuffer.Length != SplitSize;
                        if (tmpBuffer.Length > 0)
                        {
                            result.Add(item);
                        }

                        seq++;
                    }
                fileReader.Close();
                fileStream.Close();
                }
            }
        }
        return result;
    }
    #region 上传准备步骤

    /// <summary>
    /// 获取上传域名
    /// </summary>
    /// <returns></returns>
    private async Task<string> GetUploadHostUrl(string remotePath, string uploadid)
    {
        if (string.IsNullOrEmpty(uploadid))
            return "";

        var httpClient = _httpClientFactory.CreateClient("zalsafen");
        // 发送 GET 请求
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"/backup/api/backup/host?userId={JwtPayloadParser.GetClaimValue<long>(_zalsafenOption.AccessToken, "UserId")}");
        httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
          "Bearer", _zalsafenOption.AccessToken);

        var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return responseString;
        }
        return "";
    }

    /// <summary>
    /// 预创建接口
    /// </summary>
    /// <param name="remotePath"></param>
    /// <param name="size"></param>
    /// <param name="block_list"></param>
    /// <returns></returns>
    private async Task<ZalsafenApiResult<string>> PreCreateUpload(string remotePath, string size,  string block_list)
    {
        var httpClient = _httpClientFactory.CreateClient("zalsafen");
        // 发送 GET 请求
        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, $"/backup/v1/api/backup/perupload?remotePath={Uri.EscapeDataString(remotePath)}&size={size}&fileMd5={block_list}");
        httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
          "Bearer", _zalsafenOption.AccessToken);

        var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var preCreate = responseString.ToObject<ZalsafenApiResult<string>>();
            // An unparsable body and a failed HTTP status both become code 500. They differ only
            // in result "0" or "1" and in the message, and UploadFile checks only code.
            if(preCreate==null)
            {
                preCreate = new ZalsafenApiResult<string>();
                preCreate.code = 500;
                preCreate.result = "0";
                preCreate.message = "preid is null";
            }
            return preCreate;
        }
        return new ZalsafenApiResult<string>() { code = 500, result = "1", message= response.StatusCode.ToString() };
    }

    #endregion

    #region 正常上传步骤

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="host"></param>
    /// <param name="bytes"></param>
    /// <param name="remotePath"></param>
    /// <param name="uploadid"></param>
    /// <param name="partseq"></param>
    /// <returns></returns>
    private async Task<UploadPartItemResponse> UploadFilePart(string host, byte[] bytes, string remotePath, string uploadid, int partseq = 0)
    {
        Console.WriteLine($"4、上传分片文件 {DateTime.Now.ToString()} -- {host} --seq={partseq}");

        // The URL is absolute and built from host, so the piece goes straight to the upload host
        // rather than to the "zalsafen" base address.
        var httpClient = _httpClientFactory.CreateClient("mubiao");

        using var formData = new MultipartFormDataContent();
        //添加文件
        var fileContent = new ByteArrayContent(bytes);
        // Each piece is one multipart field named file, carrying the remote file's name. Its
        // position goes in the query as partseq.
        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
        {
            Name = "file",
            FileName = Path.GetFileName(remotePath)
        };
        formData.Add(fileContent, "file");

       

        // 发送Post请求
        var userId = JwtPayloadParser.GetClaimValue<long>(_zalsafenOption.AccessToken, "UserId");
        // On piece requests the user is identified only in the query string; no Authorization
        // header is set.
        var fullUrl = $"{host}{UploadPartUri}?method=upload&userId={userId}&access_token={_zalsafenOption.AccessToken}&path={Uri.EscapeDataString(remotePath)}&uploadId={uploadid}&partseq={partseq}";

        var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, fullUrl);
        httpRequestMessage.Content = formData;
        try
        {
            var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                byte[] responseBytes = await response.Content.ReadAsByteArrayAsync();
                string hostResponse = System.Text.Encoding.UTF8.GetString(responseBytes);

                Console.WriteLine(hostResponse);
                var partResponse = hostResponse.ToObject<PartItemResponse>();
                // A body that does not parse counts as a failure for this partseq.
                if (partResponse == null) partResponse = new PartItemResponse() { isSucc = false, md5 = "", seq = partseq };
                // Success depends only on the returned md5 being longer than 10 characters. It is
                // not compared with the local piece's MD5.
                if (partResponse.md5.Length > 10)
                {
                    partResponse.isSucc = true;
                }
                else
                {
                    partResponse.isSucc = false;
                }
                Console.WriteLine($"{DateTime.Now.ToString()} -- 返回值 -- {hostResponse} -- 分片：{partseq}");
                
                // Here seq is whatever the reply carried, and partseq only when parsing failed.
                // The retry loop in UploadFile indexes pieces by this value.
                return new UploadPartItemResponse()
                {
                    isSucc = partResponse.isSucc,
                    message = (partResponse.isSucc ? "分片上传成功" : "分片上传失败"),
                    md5 = partResponse.md5,
                    seq = partResponse.seq
                };
            }
            else
            {
                Console.WriteLine(response.StatusCode.ToString());
                return new UploadPartItemResponse() { isSucc = false, md5 = "", seq=partseq, message = response.StatusCode.ToString()};

            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"{DateTime.Now.ToString()} -- 返回值 -- {ex.Message} -- 分片：{partseq}");
            // Network errors and timeouts end here as a failed piece with the exception message,
            // so the caller can retry it.
            return new UploadPartItemResponse() { isSucc = false, md5 = "", seq = partseq, message = ex.Message};
        }
    }
    #endregion

        /// <summary>
        /// Asks the upload host to join the pieces. It sends the same size and MD5 list used at
        /// pre-upload, the upload id, and the UserId claim from the current token. Any exception
        /// becomes a failed result carrying its message.
        /// </summary>
        private async Task<UploadResult> MergeFile(long logId, string host, string remotePath, string size, string block_list, string uploadid, string pwd)
        {
            try
            {
                Console.WriteLine("6、友信合并文件开始");
                var httpClient = _httpClientFactory.CreateClient("mubiao");
                // 获取Claim的值
                var userId = JwtPayloadParser.GetClaimValue<long>(_zalsafenOption.AccessToken, "UserId");
                Console.WriteLine("7、友信合并文件解析用户 " + userId.ToString());
                // 组装请求参数
                var param = new Dictionary<string, string>
                {
                    { "remotePath", remotePath },
                    { "size", size },
                    { "userId", userId.ToString() },
                    { "fileMd5", block_list??"" },
                    { "uploadId", uploadid }
                };

                Console.WriteLine("7、友信合并文件组装请求 " + param.ToJson());

                HttpContent content = new StringContent(param.ToJson());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // Posted to host plus CreateUri with no Authorization header; the user is named
                // only in the body.
                var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, host + CreateUri)
                {
                    Content = content
                };
                var msg = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);


                if (msg.IsSuccessStatusCode)
                {
                    var res = await msg.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Console.WriteLine("8、友信合并文件返回值 " + res);
                    var createResponse = res.ToObject<ZalsafenCreatFileResponse>();
                    // errno 0 is the only success. The reply's size, path and fs_id become the
                    // result's size, path and id.
                    if (createResponse != null && createResponse.errno == 0)
                    {
                        return new UploadResult()
                        {
                            size = createResponse.size,
                            path = createResponse.path,
                            id = createResponse.fs_id,
                            host = host,
                            pwd = pwd,
                            isbaidu = 0,
                            logId = logId,
                            isSuccess = true,
                            message = "上传完成"
                        };
                    }
                }
                // Reached for a non-success status, and also for a success status whose body does
                // not parse or has a non-zero errno. In that case the message is the status text,
                // such as OK.
                return new UploadResult()
                {
                    size = 0,
                    path = "0",
                    id = "0",
                    host = host,
                    pwd = pwd,
                    isbaidu = 0,
                    logId = logId,
                    isSuccess = false,
                    message= msg.StatusCode.ToString()
                };
            }
            catch (Exception ex)
            { return new UploadResult()
                {
                    size = 0,
                    path = "0",
                    id = "0",
                    host = host,
                    pwd = pwd,
                    isbaidu = 0,
                    logId = logId,
                    isSuccess = false,
                    message = ex.Message
                }; }
        }

    #endregion


    /// <summary>
    /// 写日志
    /// </summary>
    public async Task<string> WriteUploadLogs(UploadLogs logs)
    {
        // Returns the reply body, the status name or the exception message, each as a plain
        // string. No exception leaves this method.
        try
        {
            var httpClient = _httpClientFactory.CreateClient("zalsafen");

            HttpContent content = new StringContent(logs.ToJson());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/backup/api/logs/update")
            {
                Content = content
            };
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
               "Bearer", _zalsafenOption.AccessToken);


            var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine(DateTime.Now.ToString() +" 写日志 ：" +  responseBody);

                return responseBody;

            }
            else
            {
                Console.WriteLine(DateTime.Now.ToString() + " 写日志 ：" + response.StatusCode.ToString());
                return response.StatusCode.ToString();
            }
        }
        catch(Exception ex)
        {
            Console.WriteLine(DateTime.Now.ToString() +" 写日志异常 ：" + ex.ToString());
            return  ex.Message;
        }
    }

    /// <summary>
    /// 写日志
    /// </summary>
    public async Task<long> PreWriteLogs(UploadLogs logs)
    {
        // The reply body is read as the new log's id. A failed status or any exception returns 0.
        try
        {
            var httpClient = _httpClientFactory.CreateClient("zalsafen");

            HttpContent content = new StringContent(logs.ToJson());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/backup/api/logs/preupload")
            {
                Content = content
            };

            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
               "Bearer", _zalsafenOption.AccessToken);


            var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine(DateTime.Now.ToString() + " 开始上传 id号：" + responseBody);

                return responseBody.ToInt64();

            }
            else
            {
                Console.WriteLine(DateTime.Now.ToString() + " 开始上传 异常:" + response.StatusCode.ToString());
                return 0;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(DateTime.Now.ToString() + " 开始上传 异常:" + ex.Message);
            return 0;
        }
    }


    /// <summary>
    /// 更新剩余容量 应用类型 1安装 2压缩
    /// </summary>
    public async Task<string> UpdateSpace(int type)
    {
        try
        {
            // If reading the UserId claim throws, the catch returns "error" before any request is
            // made.
            var userId = JwtPayloadParser.GetClaimValue<long>(_zalsafenOption.AccessToken, "UserId");
            // 获取当前程序所在的驱动器名称
            var driveName = Path.GetPathRoot(AppContext.BaseDirectory); // 返回类似 "C:\" 的字符串

            Console.WriteLine("每隔半小时上报 " + driveName);
            // Falls back to C: when the base directory has no root. Sizes are in bytes. Example: a
            // 500,000,000,000-byte drive with 120,000,000,000 available reports usedSpace
            // 380,000,000,000.
            var driveInfo = new DriveInfo(driveName??"C:");
            long total = driveInfo.TotalSize;
            long used = total - driveInfo.AvailableFreeSpace;

            var httpClient = _httpClientFactory.CreateClient("zalsafen");

            // machineName joins the machine name and the value from Utils.GetPrimaryMacAddress
            // with an underscore. All values are sent as strings.
            HttpContent content = new StringContent(new Dictionary<string, string>()
            {
                {"userId",userId.ToString()},
                {"machineName", $"{Environment.MachineName}_{Utils.GetPrimaryMacAddress()}"},
                {"softType",type.ToString()},
                {"totalSpace",  total.ToString() },
                {"usedSpace",  used.ToString() }
            }.ToJson());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, "/backup/v1/api/space/insert")
            {
                Content = content
            };
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(
               "Bearer", _zalsafenOption.AccessToken);


            var response = await httpClient.SendAsync(httpRequestMessage).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine(DateTime.Now.ToString() + " 每隔半小时上报：" + responseBody);

                return responseBody;

            }
            else
            {
                Console.WriteLine(DateTime.Now.ToString() + " 每隔半小时上报 异常:" + response.StatusCode.ToString());
                return response.StatusCode.ToString();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(DateTime.Now.ToString() + " 每隔半小时上报 异常:" + ex.Message);
            return "error";
        }

    }
}

/// <summary>
/// Log record sent as JSON both to the preupload endpoint, which returns an id, and to the update
/// endpoint. The same shape is used for both calls.
/// </summary>
public class UploadLogs
{
    /// <summary>
    /// 自增ID主键
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// 用户ID
    /// </summary>
    
    public long UserId { get; set; }
    /// <summary>
    /// 文件类型 1文件 2数据库
    /// </summary>
    public int FileType { get; set; }
    /// <summary>
    /// 文件大小
    /// </summary>
    public long FileSize { get; set; }
    /// <summary>
    /// 保存天数 1-7
    /// </summary>
    public int HoldDay { get; set; } = 7;
    /// <summary>
    /// An int flag. The upload results built in this service always set isbaidu to 0.
    /// </summary>
    public int IsBaidu { get; set; }

    /// <summary>
    /// 文件路径
    /// </summary>
    public string FileUri { get; set; } = "";
    /// <summary>
    /// 文件名称
    /// </summary>
    public string FileName { get; set; } = "";
    /// <summary>
    /// Sent with the rest of the record; nothing in this service fills it.
    /// </summary>
    public string FilePwd { get; set; } = "";
    /// <summary>
    /// 文件id
    /// </summary>
    public string FileId { get; set; } = "";
    /// <summary>
    /// 上传域名
    /// </summary>
    public string HostUri { get; set; } = "";
    /// <summary>
    /// 备份状态 SUCCESS成功 ERROR失败
    /// </summary>
    public string BackupStatus { get; set; } = "";
    /// <summary>
    /// Defaults to local time when the object is created, not when it is sent.
    /// </summary>
    public DateTime StartTime { get; set; } = DateTime.Now;
}

/// <summary>
/// The merge reply read by MergeFile. errno 0 marks success, and fs_id becomes the upload result's
/// id.
/// </summary>
public class ZalsafenCreatFileResponse
{
    public int errno { get; set; }
    public long size { get; set; }
    public string fs_id { get; set; } = "";
    public string path { get; set; } = "";
}
