using SyleZo.Core.Exceptions;
using System.ComponentModel.DataAnnotations;

namespace SyleZo.Core.Email;

/// <summary>
/// 邮件错误码
/// </summary>
public enum EmailErrorCode
{
    /// <summary>
    /// SMTP 主机未配置
    /// </summary>
    [ErrorCodeItemMetadata("SMTP 主机未配置", ErrorCode = "SMTP_HOST_NOT_CONFIGURED", StatusCode = 500)]
    SmtpHostNotConfigured = 10001,

    /// <summary>
    /// 发件人地址未指定
    /// </summary>
    [ErrorCodeItemMetadata("发件人地址未指定", ErrorCode = "SENDER_NOT_SPECIFIED", StatusCode = 400)]
    SenderNotSpecified = 10002,

    /// <summary>
    /// 收件人地址不能为空
    /// </summary>
    [ErrorCodeItemMetadata("收件人地址不能为空", ErrorCode = "RECIPIENTS_EMPTY", StatusCode = 400)]
    RecipientsEmpty = 10003,

    /// <summary>
    /// 邮件地址格式无效: {0}
    /// </summary>
    [ErrorCodeItemMetadata("邮件地址格式无效: {0}", ErrorCode = "INVALID_EMAIL_ADDRESS", StatusCode = 400)]
    InvalidEmailAddress = 10004,

    /// <summary>
    /// 邮件主题不能为空
    /// </summary>
    [ErrorCodeItemMetadata("邮件主题不能为空", ErrorCode = "SUBJECT_EMPTY", StatusCode = 400)]
    SubjectEmpty = 10005,

    /// <summary>
    /// 附件内容不能为空: {0}
    /// </summary>
    [ErrorCodeItemMetadata("附件内容不能为空: {0}", ErrorCode = "ATTACHMENT_EMPTY", StatusCode = 400)]
    AttachmentEmpty = 10006,

    /// <summary>
    /// 附件文件名不能为空
    /// </summary>
    [ErrorCodeItemMetadata("附件文件名不能为空", ErrorCode = "ATTACHMENT_FILENAME_EMPTY", StatusCode = 400)]
    AttachmentFilenameEmpty = 10007,

    /// <summary>
    /// 邮件发送失败: {0}
    /// </summary>
    [ErrorCodeItemMetadata("邮件发送失败: {0}", ErrorCode = "SEND_FAILED", StatusCode = 500)]
    SendFailed = 10008,

    /// <summary>
    /// SMTP 连接超时
    /// </summary>
    [ErrorCodeItemMetadata("SMTP 连接超时", ErrorCode = "SMTP_TIMEOUT", StatusCode = 504)]
    SmtpTimeout = 10009,

    /// <summary>
    /// SMTP 认证失败
    /// </summary>
    [ErrorCodeItemMetadata("SMTP 认证失败", ErrorCode = "SMTP_AUTH_FAILED", StatusCode = 401)]
    SmtpAuthFailed = 10010,

    /// <summary>
    /// 邮件服务未启用
    /// </summary>
    [ErrorCodeItemMetadata("邮件服务未启用", ErrorCode = "EMAIL_SERVICE_DISABLED", StatusCode = 503)]
    EmailServiceDisabled = 10011,

    /// <summary>
    /// 附件 '{0}' 大小超出限制: {1} 字节，最大允许: {2} 字节
    /// </summary>
    [ErrorCodeItemMetadata("附件 '{0}' 大小超出限制: {1} 字节，最大允许: {2} 字节", ErrorCode = "ATTACHMENT_TOO_LARGE", StatusCode = 400)]
    AttachmentTooLarge = 10012,

    /// <summary>
    /// 邮件模板不存在: {0}
    /// </summary>
    [ErrorCodeItemMetadata("邮件模板不存在: {0}", ErrorCode = "TEMPLATE_NOT_FOUND", StatusCode = 404)]
    TemplateNotFound = 10013,

    /// <summary>
    /// 邮件模板提供者未注册
    /// </summary>
    [ErrorCodeItemMetadata("邮件模板提供者未注册", ErrorCode = "TEMPLATE_PROVIDER_NOT_REGISTERED", StatusCode = 500)]
    TemplateProviderNotRegistered = 10014,

    /// <summary>
    /// 邮件总大小超出限制: {0} 字节，最大允许: {1} 字节
    /// </summary>
    [ErrorCodeItemMetadata("邮件总大小超出限制: {0} 字节，最大允许: {1} 字节", ErrorCode = "TOTAL_SIZE_TOO_LARGE", StatusCode = 400)]
    TotalSizeTooLarge = 10015,

    /// <summary>
    /// 邮件模板解析失败: {0}
    /// </summary>
    [ErrorCodeItemMetadata("邮件模板解析失败: {0}", ErrorCode = "TEMPLATE_PARSE_ERROR", StatusCode = 500)]
    TemplateParseError = 10016,

    /// <summary>
    /// 触发发送限流保护，请稍后重试
    /// </summary>
    [ErrorCodeItemMetadata("触发发送限流保护，请稍后重试", ErrorCode = "RATE_LIMIT_EXCEEDED", StatusCode = 429)]
    RateLimitExceeded = 10017,

    /// <summary>
    /// SMTP 连接池资源耗尽，请稍后重试
    /// </summary>
    [ErrorCodeItemMetadata("SMTP 连接池资源耗尽，请稍后重试", ErrorCode = "CONNECTION_POOL_EXHAUSTED", StatusCode = 503)]
    ConnectionPoolExhausted = 10018,

    /// <summary>
    /// 模板变量缺失: {0}
    /// </summary>
    [ErrorCodeItemMetadata("模板变量缺失: {0}", ErrorCode = "TEMPLATE_VARIABLE_MISSING", StatusCode = 400)]
    TemplateVariableMissing = 10019,

    /// <summary>
    /// 获取 SMTP 连接超时
    /// </summary>
    [ErrorCodeItemMetadata("获取 SMTP 连接超时", ErrorCode = "CONNECTION_ACQUIRE_TIMEOUT", StatusCode = 504)]
    ConnectionAcquireTimeout = 10020,

    /// <summary>
    /// 邮件发送被取消
    /// </summary>
    [ErrorCodeItemMetadata("邮件发送被取消", ErrorCode = "SEND_CANCELLED", StatusCode = 499)]
    SendCancelled = 10021,
}

/// <summary>
/// 邮件优先级
/// </summary>
public enum EmailPriority
{
    /// <summary>
    /// 低优先级
    /// </summary>
    Low = 0,

    /// <summary>
    /// 正常优先级
    /// </summary>
    Normal = 1,

    /// <summary>
    /// 高优先级
    /// </summary>
    High = 2,

    /// <summary>
    /// 紧急优先级
    /// </summary>
    Urgent = 3
}

/// <summary>
/// 邮件队列状态
/// </summary>
public enum EmailQueueStatus
{
    /// <summary>
    /// 待发送
    /// </summary>
    Pending = 0,

    /// <summary>
    /// 发送中
    /// </summary>
    Processing = 1,

    /// <summary>
    /// 发送成功
    /// </summary>
    Sent = 2,

    /// <summary>
    /// 发送失败
    /// </summary>
    Failed = 3,

    /// <summary>
    /// 已取消
    /// </summary>
    Cancelled = 4
}
