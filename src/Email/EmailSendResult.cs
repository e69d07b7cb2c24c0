using SyleZo.Core.Exceptions;

namespace SyleZo.Core.Email;

/// <summary>
/// 邮件发送结果
/// </summary>
public class EmailSendResult
{
    /// <summary>
    /// 是否发送成功
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// 错误码
    /// </summary>
    public EmailErrorCode? ErrorCode { get; set; }

    /// <summary>
    /// 异常
    /// </summary>
    public Exception? Exception { get; set; }

    /// <summary>
    /// 消息 ID（用于追踪和取消）
    /// </summary>
    public string? MessageId { get; set; }

    /// <summary>
    /// 创建成功结果
    /// </summary>
    public static EmailSendResult Ok(string? messageId = null) =>
        new() { Success = true, MessageId = messageId };

    /// <summary>
    /// 创建错误结果（基于文本）
    /// </summary>
    public static EmailSendResult Failed(string error, EmailErrorCode? errorCode = null, Exception? ex = null) =>
        new() { Success = false, ErrorMessage = error, ErrorCode = errorCode, Exception = ex };

    /// <summary>
    /// 创建错误结果（基于 ErrorCode）
    /// </summary>
    public static EmailSendResult Failed(EmailErrorCode errorCode, params object[] args)
    {
        // The message text comes from the error code, and args fill its placeholders.
        var message = errorCode.GetMessage(args);
        return new EmailSendResult { Success = false, ErrorMessage = message, ErrorCode = errorCode };
    }

    /// <summary>
    /// 创建错误结果（基于 ErrorCode + 异常）
    /// </summary>
    public static EmailSendResult Failed(EmailErrorCode errorCode, Exception ex, params object[] args)
    {
        var message = errorCode.GetMessage(args);
        return new EmailSendResult { Success = false, ErrorMessage = message, ErrorCode = errorCode, Exception = ex };
    }

    /// <summary>
    /// 隐式转换为 bool（向后兼容）
    /// </summary>
    public static implicit operator bool(EmailSendResult result) => result.Success;
}

/// <summary>
/// 批量邮件发送结果
/// </summary>
public class BatchEmailSendResult
{
    /// <summary>
    /// 总数
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// 成功数
    /// </summary>
    public int SuccessCount { get; set; }

    /// <summary>
    /// 失败数
    /// </summary>
    public int FailedCount { get; set; }

    /// <summary>
    /// 是否全部成功
    /// </summary>
    public bool IsAllSuccess => FailedCount == 0;

    /// <summary>
    /// 是否全部失败
    /// </summary>
    public bool IsAllFailed => SuccessCount == 0;

    /// <summary>
    /// 失败详情
    /// </summary>
    public List<BatchEmailFailure> Failures { get; set; } = [];

    /// <summary>
    /// 创建全部成功的结果
    /// </summary>
    public static BatchEmailSendResult Ok(int totalCount) =>
        new() { TotalCount = totalCount, SuccessCount = totalCount, FailedCount = 0 };

    /// <summary>
    /// 创建结果
    /// </summary>
    public static BatchEmailSendResult Create(int totalCount, int successCount, List<BatchEmailFailure>? failures = null) =>
        new()
        {
            TotalCount = totalCount,
            SuccessCount = successCount,
            FailedCount = (failures ?? []).Count,
            Failures = failures ?? []
        };

    /// <summary>
    /// 隐式转换为 bool（全部成功时返回 true）
    /// </summary>
    public static implicit operator bool(BatchEmailSendResult result) => result.IsAllSuccess;
}

/// <summary>
/// 批量邮件发送失败详情
/// </summary>
public class BatchEmailFailure
{
    /// <summary>
    /// 索引
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// 收件人
    /// </summary>
    public string Recipient { get; set; } = null!;

    /// <summary>
    /// 错误信息
    /// </summary>
    public string ErrorMessage { get; set; } = null!;

    /// <summary>
    /// 错误码
    /// </summary>
    public EmailErrorCode? ErrorCode { get; set; }

    /// <summary>
    /// 创建批量失败项
    /// </summary>
    public static BatchEmailFailure Create(int index, string recipient, string errorMessage, EmailErrorCode? errorCode = null) =>
        new()
        {
            Index = index,
            Recipient = recipient,
            ErrorMessage = errorMessage,
            ErrorCode = errorCode
        };
}
