/*
 * Uploads local files to Baidu Netdisk through its open API, reads account info and quota, and
 * keeps the access token in the current BaiduOption. UploadFile runs a fixed sequence.
 * GetSplitFile cuts the file into 4 MB parts with MD5s, and PreCreateUpload registers the path,
 * size and MD5 list to get an uploadid. GetUploadHostUrl then picks an upload server for that
 * uploadid, UploadFilePart sends each part with retries, and MergeFile asks the server to build
 * the file from the parts. Each step reports failure through a code or a flag, and UploadFile
 * stops at the first step that fails. UpdateBaiduOption swaps a refresh token for new tokens and
 * writes them to baidu.json.
 */
using Microsoft.Extensions.Options;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace IxnoLio.Backup.Core
{
    /// <summary>
    /// 百度网盘相关
    /// </summary>
    public class BaiduPanService : IBaiduPanService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        const string UploadPartUri = "/rest/2.0/pcs/superfile2";
        const string PreCreateUri = "/rest/2.0/xpan/file";
        const string CreateUri = "/rest/2.0/xpan/file";
        /// <summary>
        /// GetSplitFile cuts at this size, so part n covers bytes from n times 4 MB up to the next
        /// 4 MB; e.g. a 10 MB file gives parts of 4, 4 and 2 MB with seq 0, 1 and 2.
        /// </summary>
        const int SplitSize = 4 * 1024 * 1024;//上传分片大小固定为 4MB
        /// <summary>
        /// Every request reads AccessToken from here. Both configuration reloads and
        /// UpdateBaiduOption replace it, and whichever runs last wins.
        /// </summary>
        private BaiduOption _baiduOption;

        public BaiduPanService(IHttpClientFactory httpClientFactory, IOptionsMonitor<BaiduOption> baiduOption)
        {
            _httpClientFactory = httpClientFactory;
            this._baiduOption = baiduOption.CurrentValue;
            // Keeps _baiduOption in step with configuration reloads after construction; the
            // callback only swaps the reference and logs the new IsUse value.
            baiduOption.OnChange(settings =>
            {
                this._baiduOption = settings;
                Console.WriteLine(DateTime.Now.ToString() + " --百度配置 IsUse=" + _baiduOption.IsUse);
            });
        }

        /// <summary>
        /// Exchanges option.RefreshToken for a new token set at the OAuth endpoint, then both
        /// replaces _baiduOption and persists it. Only RefreshToken is read from the argument. A
        /// non-success HTTP status instead disables the service with IsUse 0.
        /// </summary>
        public async Task UpdateBaiduOption(BaiduOption option)
        {
            var httpclient = _httpClientFactory.CreateClient("baidu");
            var httpResponse = await httpclient.GetAsync($"https://openapi.baidu.com/oauth/2.0/token?grant_type=refresh_token&refresh_token={option.RefreshToken}&client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET").ConfigureAwait(false);

            if (httpResponse.IsSuccessStatusCode)
            {
                var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                // An unparsable body still takes the success branch and yields a default
                // BaiduToken, whose fields are then saved as the new tokens.
                var btoken = content.ToObject<BaiduToken>() ?? new BaiduToken();


                // Only the three token fields and IsUse are set on the new object, and these are
                // the same four keys SaveBaiduOption writes to the file.
                _baiduOption = new BaiduOption()
                {
                    ExpiresIn = btoken.expires_in,
                    RefreshToken = btoken.refresh_token,
                    AccessToken = btoken.access_token,
                    IsUse = 1
                };
                await SaveBaiduOption(_baiduOption);
            }
            else
            {
                // Failure replaces the tokens with BaiduOption defaults in memory and on disk, so
                // later requests carry no refreshed token until a later refresh succeeds.
                _baiduOption = new BaiduOption()
                {
                    IsUse = 0
                };
                await SaveBaiduOption(_baiduOption);
            }

        }

        /// <summary>
        /// Rewrites baidu.json in the working directory in place. It reads the whole file, sets
        /// four keys under the BaiduOption object and keeps every other key. The file must exist
        /// and hold a BaiduOption object; otherwise reading or indexing throws, and the exception
        /// reaches the caller of UpdateBaiduOption.
        /// </summary>
        private async Task SaveBaiduOption(BaiduOption option)
        {

            var json = await File.ReadAllTextAsync("baidu.json");
            var jsonObj = JsonNode.Parse(json);
            if (jsonObj != null)
            {
                jsonObj["BaiduOption"]["AccessToken"] = option.AccessToken;
                jsonObj["BaiduOption"]["RefreshToken"] = option.RefreshToken;
                jsonObj["BaiduOption"]["ExpiresIn"] = option.ExpiresIn;
                jsonObj["BaiduOption"]["IsUse"] = option.IsUse;
                await File.WriteAllTextAsync("baidu.json", jsonObj.ToJsonString(new JsonSerializerOptions
                {
                    WriteIndented = true,  // 确保格式化输出
                    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                }));
            }
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        public async Task<UploadResult> UploadFile(long logId, string filePath, string remotePath, string pwd)
        {
            // All parts are held in memory at once, so memory use grows with the file size; the
            // total size and MD5 list below are both derived from this list.
            var fileList = GetSplitFile(filePath);
            // Total bytes as text; e.g. parts of 4194304, 4194304 and 2097152 bytes give
            // "10485760". Precreate and create both receive this same value.
            var sizeTotal = fileList.Sum(x => x.Length).ToString();
            // Builds the quoted, comma-separated MD5 list without brackets; e.g. parts with hashes
            // m1 and m2 give "m1","m2". PreCreateUpload and MergeFile wrap it in [ ] to form a
            // JSON array, and both receive the same list.
            var block_list = "\"" + (string.Join("\",\"", fileList.Select(x => x.Md5).ToList())) + "\"";


            //预上传，获取uploadid
            var preExec = await PreCreateUpload(remotePath, sizeTotal, block_list);
            // Failures before any part is sent return a timestamp as id and fixed host text, since
            // no uploadid or server is known yet.
            if (preExec.code != 200)
            {
                return new UploadResult()
                {
                    isSuccess = false,
                    message = preExec.message ?? "预上传编号错误",
                    logId = logId,
                    host = "baidu host",
                    pwd = pwd,
                    isbaidu = 0,
                    size = 0,
                    path = remotePath,
                    id = DateTime.Now.ToString("yyyyMMddHHmmssfff")
                };
            }
            // This uploadid ties precreate, every part upload and the final create together.
            var uploadid = preExec.result ?? "";


            //获取上传域名
            var hostExec = await GetUploadHostUrl(remotePath, uploadid);
            if (hostExec.code != 200)
            {
                return new UploadResult()
                {
                    isSuccess = false,
                    message = hostExec.message ?? "获取百度域名错误",
                    logId = logId,
                    host = "baidu host",
                    pwd = pwd,
                    isbaidu = 0,
                    size = 0,
                    path = remotePath,
                    id = DateTime.Now.ToString("yyyyMMddHHmmssfff")
                };
            }
            var host = hostExec.result ?? "";


            //分片上传
            var fail = new List<int>();

            var page = fileList.Count;
            for (int p = 0; p < page; p++)
            {
                var tasks = new List<Task<UploadPartItemResponse>>();
                // Parts go out in groups of ten taken with Skip/Take. All uploads in a group run
                // concurrently, and each group is awaited before the next starts, so at most ten
                // part requests are in flight.
                var pageList = fileList.Skip(p * 10).Take(10).ToList();
                for (int i = 0; i < pageList.Count; i++)
                {
                    var x = pageList[i];
                    tasks.Add(UploadFilePart(host, x.FileBytes, remotePath, uploadid, x.Seq));
                }
                // Failures are recorded by the seq each result carries, not by the result's
                // position in the group.
                var results = await Task.WhenAll(tasks);
                foreach (var item in results)
                {
                    if (!item.isSucc)
                    {
                        fail.Add(item.seq);
                    }
                }
            }
            // Counts repeat failures per seq. The first failed retry stores 0 and requeues the
            // part. Each later failure requeues while the count is below 10, then adds one. A
            // failure with the count at 10 ends the upload, so a part is sent at most 13 times:
            // once in the concurrent pass and up to 12 retries.
            var dictFail = new Dictionary<int, int>();
            // Retries run one after another, taking from the front of the queue and appending
            // failures at the back, so the other failed parts get a turn before a part is tried
            // again.
            while (fail.Count > 0)
            {
                // The seq doubles as the index into fileList. This holds because GetSplitFile
                // numbers parts 0, 1, 2 in list order and drops only an empty final read.
                var resp = await UploadFilePart(host, fileList[fail[0]].FileBytes, remotePath, uploadid, fail[0]);
                fail.RemoveAt(0);
                if (!resp.isSucc)
                {
                    if (dictFail.ContainsKey(resp.seq))
                    {
                        if (dictFail[resp.seq] < 10)
                        {
                            fail.Add(resp.seq);
                        }
                        else
                        {
                            // A part that keeps failing aborts the whole upload without calling
                            // create; the result carries the last error message, and the uploadid
                            // serves as its id.
                            return new UploadResult()
                            {
                                isSuccess = false,
                                message = resp.message,
                                logId = logId,
                                host = host,
                                pwd = pwd,
                                isbaidu = 0,
                                size = 0,
                                path = remotePath,
                                id = uploadid
                            };
                        }
                        dictFail[resp.seq]++;
                    }
                    else
                    {
                        dictFail.Add(resp.seq, 0);
                        fail.Add(resp.seq);
                    }
                }
            }

            //合并文件
            return await MergeFile(logId, remotePath, sizeTotal, block_list, uploadid, host, pwd);

        }

        /// <summary>
        /// 获取百度账户信息
        /// </summary>
        public async Task<BaiduUserInfo> GetUserInfo()
        {
            // Calls the uinfo method with the current access token. An HTTP failure, an unparsable
            // body or a nonzero errno all yield an empty BaiduUserInfo, so callers can only tell
            // an error apart by its blank fields.
            var httpclient = _httpClientFactory.CreateClient("baidu");
            var httpResponse = await httpclient.GetAsync($"https://pan.baidu.com/rest/2.0/xpan/nas?method=uinfo&access_token={_baiduOption.AccessToken}").ConfigureAwait(false);

            if (httpResponse.IsSuccessStatusCode)
            {
                var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                var uinfo = content.ToObject<BaiduUserInfo>();
                if (uinfo != null && uinfo.errno == 0)
                {
                    return uinfo;
                }
                else
                {
                    return new BaiduUserInfo();
                }
            }
            else
            {
                return new BaiduUserInfo();
            }
        }
        /// <summary>
        /// 获取账户空间
        /// </summary>
        public async Task<BaiduQuota> GetQuota()
        {
            // Follows the same pattern as GetUserInfo: a quota is returned only when the HTTP call
            // succeeds and errno is 0, otherwise a new empty BaiduQuota.
            var httpclient = _httpClientFactory.CreateClient("baidu");

            var httpResponse = await httpclient.GetAsync($"https://pan.baidu.com/api/quota?access_token={_baiduOption.AccessToken}").ConfigureAwait(false);

            if (httpResponse.IsSuccessStatusCode)
            {
                var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                var quota = content.ToObject<BaiduQuota>();
                if (quota != null && quota.errno == 0)
                {
                    return quota;
                }
                else
                {
                    return new BaiduQuota();
                }
            }
            else
            {
                return new BaiduQuota();
            }
        }



        #region 文件分片上传
        /// <summary>
        /// 获取字节数组md5值
        /// </summary>
        private string GetByteMd5(byte[] bytes)
        {
            // Gives lowercase hex with no separators, 32 characters for the 16-byte hash; this is
            // the form that goes into block_list and is compared in no other way here.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 获取文件切片
        /// </summary>
        private List<SplitFileItem> GetSplitFile(string filePath)
        {
            var slist = new List<SplitFileItem>();
            var fileInfo = new FileInfo(filePath);
            // Files up to 4 MB are read in one call as a single part with seq 0; an empty file
            // also lands here and gives one part of length 0.
            if (fileInfo.Length <= SplitSize)
            {
                var fitem = new SplitFileItem();
                fitem.FileBytes = File.ReadAllBytes(filePath);
                fitem.Length = fileInfo.Length;
                fitem.Md5 = GetByteMd5(fitem.FileBytes);
                fitem.Seq = 0;
                slist.Add(fitem);
            }
            else
            {
                // Larger files are read sequentially in 4 MB chunks, each hashed on its own.
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (var binaryReader = new BinaryReader(fileStream))
                    {
                        var lastPage = false;
                        int i = 0;
                        while (!lastPage)
                        {
                            var fitem = new SplitFileItem();
                            // ReadBytes returns fewer than SplitSize bytes only at the end of the
                            // stream, so a short chunk marks the last part.
                            byte[] buffer = binaryReader.ReadBytes(SplitSize);
                            var md5 = GetByteMd5(buffer);
                            fitem.FileBytes = buffer;
                            fitem.Md5 = md5;
                            fitem.Length = buffer.Length;
                            fitem.Seq = i;
                            lastPage = buffer.Length != SplitSize;
                            // When the length is an exact multiple of 4 MB, the final read returns
                            // 0 bytes and that chunk is dropped. No part follows it, so seq still
                            // equals the list index; e.g. an 8 MB file gives seqs 0 and 1, and the
                            // third read is empty.
                            if (buffer.Length != 0)
                            {
                                slist.Add(fitem);
                            }
                            i++;
                        }
                        binaryReader.Close();
                        fileStream.Close();
                    }
                }
            }
            return slist;
        }


        /// <summary>
        /// 获取网盘上传域名
        /// </summary>
        private async Task<ZalsafenApiResult<string>> GetUploadHostUrl(string remotePath, string uploadid)
        {
            try
            {
                // An empty uploadid, for instance when precreate returned none, fails here without
                // sending a request.
                if (string.IsNullOrEmpty(uploadid))
                {
                    return new ZalsafenApiResult<string>()
                    {
                        code = 500,
                        result = "",
                        message = "uploadid is null"
                    };
                }
                var httpclient = _httpClientFactory.CreateClient("baidu");
                // The locateupload method is asked for upload servers for this path and uploadid;
                // the path is URL-escaped because it can contain slashes and non-ASCII characters.
                var httpResponse = await httpclient.GetAsync($"https://d.pcs.baidu.com/rest/2.0/pcs/file?method=locateupload&appid=YOUR_APP_ID&access_token={_baiduOption.AccessToken}&path={Uri.EscapeDataString(remotePath)}&uploadid={uploadid}&upload_version=2.0").ConfigureAwait(false);

                if (httpResponse.IsSuccessStatusCode)
                {
                    var content = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var resp = content.ToObject<BaiduUrlResponse>();
                    if (resp != null && resp.error_code == 0)
                    {
                        // Only the first listed server is used, and UploadFilePart puts it
                        // directly in front of UploadPartUri.
                        return new ZalsafenApiResult<string>()
                        {
                            code = 200,
                            result = resp.servers[0].server,
                            message = "获取域名成功"
                        };
                    }
                    else
                    {
                        return new ZalsafenApiResult<string>()
                        {
                            code = 500,
                            result = "",
                            message = "获取域名失败，实体转换失败"
                        };
                    }
                }
                else
                {
                    return new ZalsafenApiResult<string>()
                    {
                        code = 500,
                        result = "",
                        message = "获取域名失败，httpcode=" + httpResponse.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from an empty or missing servers list, becomes a
                // code 500 result instead of propagating.
                return new ZalsafenApiResult<string>()
                {
                    code = 500,
                    result = "",
                    message = "获取域名异常：" + ex.Message
                };
            }
        }

        /// <summary>
        /// 预上传文件获取uploadid
        /// </summary>
        private async Task<ZalsafenApiResult<string>> PreCreateUpload(string remotePath, string size, string block_list)
        {
            try
            {
                var httpclient = _httpClientFactory.CreateClient("baidu");

                //        rtype 文件命名策略。默认0:不重命名，返回冲突 1：只要 path 路径（包括文件名）冲突，进行重命名 ，2：当 path 冲突且 block_list 不同时，进行重命名 ，3：当云端存在同名文件时，对该文件进行覆盖
                //path 必须和 uploadid 中包含的路径一致。
                var postData = new Dictionary<string, string>(){
                        {"path",remotePath},
                        {"size",size},
                        {"isdir","0"},
                        {"block_list","["+block_list+"]"},
                        {"autoinit","1"},
                        {"rtype","3"}
                    };
                // Precreate parameters go in a form body, while method and access_token go in the
                // query. block_list lists the part MD5s in seq order.
                var content = new FormUrlEncodedContent(postData);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, "https://pan.baidu.com" + PreCreateUri + "?method=precreate&access_token=" + _baiduOption.AccessToken);
                httpRequest.Content = content;
                var httpResponse = await httpclient.SendAsync(httpRequest).ConfigureAwait(false);


                if (httpResponse.IsSuccessStatusCode)
                {
                    var responseBody = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var preCreate = responseBody.ToObject<BaiduResponse>();
                    // A body that parses but has a nonzero errno gets the same message as one that
                    // fails to parse.
                    if (preCreate != null && preCreate.errno == 0)
                    {
                        return new ZalsafenApiResult<string>()
                        {
                            code = 200,
                            result = preCreate.uploadid,
                            message = "获取预上传编号成功"
                        };
                    }
                    else
                    {
                        return new ZalsafenApiResult<string>()
                        {
                            code = 500,
                            result = "",
                            message = "实体转换失败"
                        };
                    }
                }
                else
                {
                    return new ZalsafenApiResult<string>()
                    {
                        code = 500,
                        result = "",
                        message = "获取预上传编号httpcode:" + httpResponse.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // Unlike the other steps, this one writes the full exception with stack trace to
                // the console.
                Console.WriteLine(ex.ToString());
                return new ZalsafenApiResult<string>()
                {
                    code = 500,
                    result = "",
                    message = "获取预上传编号 异常:" + ex.Message
                };
            }
        }
        /// <summary>
        /// 上传文件每个分片(4m)
        /// </summary>
        private async Task<UploadPartItemResponse> UploadFilePart(string host, byte[] bytes, string remotePath, string uploadid, int partseq = 0)
        {
            try
            {
                // Each part is a separate request. Since this method runs both concurrently and in
                // the retry loop, it changes no shared state and only reads _baiduOption.
                var httpclient = _httpClientFactory.CreateClient("baidu");

                using (var formData = new MultipartFormDataContent())
                {

                    var fileContent = new ByteArrayContent(bytes);
                    // The part travels as a multipart field named file, with the remote file name
                    // as its file name and the raw part bytes as content.
                    fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "file",
                        FileName = Path.GetFileName(remotePath)

                    };
                    formData.Add(fileContent, "file");

                    // host comes from GetUploadHostUrl; path and uploadid are the same values used
                    // in precreate and create, and partseq places this part.
                    var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, $"{host}" + UploadPartUri + $"?method=upload&access_token={_baiduOption.AccessToken}&type=tempfile&path={Uri.EscapeDataString(remotePath)}&uploadid={uploadid}&partseq={partseq}");
                    httpRequestMessage.Content = formData;
                    var httpResponse = await httpclient.SendAsync(httpRequestMessage).ConfigureAwait(false);

                    if (httpResponse.IsSuccessStatusCode)
                    {

                        byte[] responseBytes = await httpResponse.Content.ReadAsByteArrayAsync();
                        string contents = System.Text.Encoding.UTF8.GetString(responseBytes);


                        // If parsing yields null, a fallback with an empty md5 and the requested
                        // seq is built, and the check below marks it as failed.
                        var partResponse = contents.ToObject<PartItemResponse>();
                        if (partResponse == null)
                        {
                            partResponse = new PartItemResponse()
                            {
                                isSucc = false,
                                md5 = "",
                                seq = partseq
                            };
                        }
                        // A part counts as uploaded only when the server echoes an md5 longer than
                        // 10 characters; the isSucc value from the parsed body is overwritten
                        // either way.
                        if (partResponse.md5.Length > 10)
                        {
                            partResponse.isSucc = true;
                        }
                        else
                        {
                            partResponse.isSucc = false;
                        }
                        Console.WriteLine($"{DateTime.Now.ToString()}" + " -- 返回值 -- " + contents + " -- 分片：" + partseq.ToString());
                        // seq comes from the parsed response, or from partseq for the fallback,
                        // and UploadFile keys its retries on this value.
                        return new UploadPartItemResponse()
                        {
                            isSucc = partResponse.isSucc,
                            md5 = partResponse.md5,
                            seq = partResponse.seq,
                            message = $"分片：{partseq} 上传成功"
                        };
                    }
                    else
                    {
                        Console.WriteLine(httpResponse.StatusCode.ToString());
                        return new UploadPartItemResponse()
                        {
                            isSucc = false,
                            md5 = "",
                            seq = partseq,
                            message = $"分片：{partseq} 上传失败 HttpCode:" + httpResponse.StatusCode.ToString()
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{DateTime.Now.ToString()}" + " -- 返回值 -- " + ex.Message + " -- 分片：" + partseq.ToString());
                return new UploadPartItemResponse()
                {
                    isSucc = false,
                    md5 = "",
                    seq = partseq,
                    message = $"分片：{partseq} 上传失败；异常：" + ex.Message
                };
            }
        }
        /// <summary>
        /// 合并百度云盘文件
        /// </summary>
        private async Task<UploadResult> MergeFile(long logId, string remotePath, string size, string block_list, string uploadid, string host, string pwd)
        {
            try
            {
                var httpclient = _httpClientFactory.CreateClient("baidu");


                // The create call repeats precreate's path, size, block_list and rtype and adds
                // the uploadid, so it matches the precreate that issued that uploadid.
                var postData = new Dictionary<string, string>(){
                        {"path",remotePath},
                        {"size",size},
                        {"isdir","0"},
                        {"block_list","["+block_list+"]"},
                        {"uploadid",uploadid},
                        {"rtype","3"}
                    };
                var content = new FormUrlEncodedContent(postData);
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, "https://pan.baidu.com" + CreateUri + "?method=create&access_token=" + _baiduOption.AccessToken);
                httpRequest.Content = content;
                var msg = await httpclient.SendAsync(httpRequest).ConfigureAwait(false);



                if (msg.IsSuccessStatusCode)
                {
                    var responseBody = await msg.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Console.WriteLine($"{DateTime.Now} 百度合并文件返回： {responseBody}");
                    var createResponse = responseBody.ToObject<BaidCreatFileResponse>();
                    // Success needs a 2xx status, a parsed body and errno 0. The result then takes
                    // size, path and fs_id from the server, and isSuccess keeps its default of
                    // true.
                    if (createResponse != null)
                    {
                        if (createResponse.errno == 0)
                        {
                            Console.WriteLine($"{DateTime.Now} 百度合并文件返回2： {createResponse.ToJson()}");
                            return new UploadResult()
                            {
                                size = createResponse.size,
                                path = createResponse.path,
                                id = createResponse.fs_id.ToString(),
                                host = host,
                                pwd = pwd,
                                isbaidu = 1,
                                logId = logId,
                                message = "上传完成"
                            };
                        }
                    }
                }

                // Reached for a non-2xx status, an unparsable body or a nonzero errno; path and id
                // are set to "0".
                return new UploadResult()
                {
                    size = 0,
                    path = "0",
                    id = "0",
                    host = host,
                    pwd = pwd,
                    isbaidu = 1,
                    logId = logId,
                    isSuccess = false,
                    message = "合并文件失败;httpCode=" + msg.StatusCode.ToString()
                };
            }
            catch (Exception ex)
            {
                // Exceptions such as a network failure are turned into a failed result, so
                // UploadFile never throws from this step.
                return new UploadResult()
                {
                    size = 0,
                    path = "0",
                    id = "0",
                    host = host,
                    pwd = pwd,
                    isbaidu = 1,
                    logId = logId,
                    isSuccess = false,
                    message = "百度云盘：合并文件异常=" + ex.Message
                };
            }
        }

        #endregion

    }


    /// <summary>
    /// Outcome of UploadFile. isSuccess defaults to true, so only failure paths set it. On success,
    /// id is the server's fs_id as text; on failure paths it is a timestamp or the uploadid.
    /// </summary>
    public class UploadResult
    {
        public long logId { get; set; } = 0;
        public string id { get; set; } = "";
        public long size { get; set; } = 0;
        public int isbaidu { get; set; } = 0;
        public string path { get; set; } = "";
        public string host { get; set; } = "";
        public string pwd { get; set; } = "";
        public bool isSuccess { get; set; } = true;
        public string message { get; set; } = "";
        public UploadResult()
        {
        }
    }

    /// <summary>
    /// 百度网盘创建文件返回值
    /// </summary>
    public class BaidCreatFileResponse
    {
        /// <summary>
        /// Fields of the create response that MergeFile reads; errno 0 is the only value treated as
        /// success.
        /// </summary>
        public int errno { get; set; } = 0;
        public long fs_id { get; set; } = 0;
        public long size { get; set; } = 0;
        public string path { get; set; } = "";

    }
}
