namespace IxnoLio.Backup.Core;

public interface IZalsafenPanService
{
    /// <summary>
    /// 配置账号
    /// </summary>
    /// <param name="loginName"></param>
    /// <param name="loginPwd"></param>
    /// <returns></returns>
    Task UpdateZalsafenOption(string loginName, string loginPwd);

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="logId"></param>
    /// <param name="host"></param>
    /// <param name="filePath"></param>
    /// <param name="remotePath"></param>
    /// <param name="pwd"></param>
    /// <returns></returns>
    Task<UploadResult> UploadFile(long logId, string host, string filePath, string remotePath, string pwd);

    /// <summary>
    /// 写日志
    /// </summary>
    Task<long> PreWriteLogs(UploadLogs logs);
    /// <summary>
    /// 写日志
    /// </summary>
    Task<string> WriteUploadLogs(UploadLogs logs);
    /// <summary>
    /// The type is sent as softType: 1 for install, 2 for compress, as documented on the
    /// implementation.
    /// </summary>
    Task<string> UpdateSpace(int type);
}
