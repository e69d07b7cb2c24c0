using SyleZo.Core.Configuration;

namespace SyleZo.Core.Email;

/// <summary>
/// SMTP 邮件配置选项（配置节点 "Smtp"）
/// </summary>
public partial class SmtpOptions : IConfigurableOptions<SmtpOptions>
{
    /// <inheritdoc />
    Type? IConfigurableOptions<SmtpOptions>.ValidatorType => null;

    /// <summary>
    /// 是否启用邮件服务
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// SMTP 主机
    /// </summary>
    public string Host { get; set; } = string.Empty;

    /// <summary>
    /// SMTP 端口
    /// </summary>
    public int Port { get; set; } = 25;

    /// <summary>
    /// 是否使用 SSL（连接即加密）
    /// </summary>
    public bool EnableSsl { get; set; }

    /// <summary>
    /// 登录用户名（为空时不认证）
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// 登录密码
    /// </summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// 默认发件人地址（邮件未指定 From 时使用，为空时使用用户名）
    /// </summary>
    public string? FromAddress { get; set; }

    /// <summary>
    /// 发送超时（秒）
    /// </summary>
    public int TimeoutSeconds { get; set; } = EmailConstants.DefaultTimeoutSeconds;

    /// <summary>
    /// 连接超时（秒）
    /// </summary>
    public int ConnectTimeoutSeconds { get; set; } = EmailConstants.DefaultConnectTimeoutSeconds;

    /// <summary>
    /// 是否启用重试
    /// </summary>
    public bool EnableRetry { get; set; }

    /// <summary>
    /// 重试次数
    /// </summary>
    public int RetryCount { get; set; } = EmailConstants.DefaultRetryCount;

    /// <summary>
    /// 重试间隔（毫秒）
    /// </summary>
    public int RetryIntervalMs { get; set; } = EmailConstants.DefaultRetryIntervalMs;

    /// <summary>
    /// 每分钟最大发送数（0 表示不限制）
    /// </summary>
    public int MaxSendPerMinute { get; set; }

    /// <summary>
    /// 单个附件大小上限（字节）
    /// </summary>
    public int MaxAttachmentSizeBytes { get; set; } = EmailConstants.DefaultMaxAttachmentSizeBytes;
}
