namespace IxnoLio.Backup.Core;

/// <summary>
/// This is the upload contract for the Baidu pan. Unlike the Zalsafen one, it takes no host.
/// </summary>
public interface IBaiduPanService
{
    /// <summary>
    /// 更新百度设置
    /// </summary>
    /// <param name="option"></param>
    /// <returns></returns>
    Task UpdateBaiduOption(BaiduOption option);

    /// <summary>
    /// 上传文件
    /// </summary>
    /// <param name="logId"></param>
    /// <param name="filePath"></param>
    /// <param name="remotePath"></param>
    /// <param name="pwd"></param>
    /// <returns></returns>
    Task<UploadResult> UploadFile(long logId, string filePath, string remotePath, string pwd);
}
