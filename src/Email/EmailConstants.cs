namespace SyleZo.Core.Email;

/// <summary>
/// 邮件模块常量定义
/// </summary>
public static class EmailConstants
{
    /// <summary>
    /// 默认附件大小上限（10 MB）
    /// </summary>
    public const int DefaultMaxAttachmentSizeBytes = 10 * 1024 * 1024;

    /// <summary>
    /// 默认发送超时（30 秒）
    /// </summary>
    public const int DefaultTimeoutSeconds = 30;

    /// <summary>
    /// 默认连接超时（30 秒）
    /// </summary>
    public const int DefaultConnectTimeoutSeconds = 30;

    /// <summary>
    /// 默认重试次数
    /// </summary>
    public const int DefaultRetryCount = 3;

    /// <summary>
    /// 默认重试间隔（1000 毫秒）
    /// </summary>
    public const int DefaultRetryIntervalMs = 1000;
}
