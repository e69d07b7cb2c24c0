/*
 * Implements the email sender contract without contacting any server. Each message is logged at
 * debug level and reported as sent, optionally after a delay. Batch sending passes each message
 * through SendAsync in order and builds the same kind of batch result a real sender returns, so
 * callers can exercise their result handling.
 */
using SyleZo.Core.Logging;

namespace SyleZo.Core.Email;

/// <summary>
/// 空邮件发送选项
/// </summary>
public class NullEmailSenderOptions
{
    /// <summary>
    /// 是否启用模拟延迟（用于测试）
    /// </summary>
    public bool SimulateDelay { get; set; }

    /// <summary>
    /// 模拟延迟时间（毫秒）
    /// </summary>
    public int SimulatedDelayMs { get; set; } = 100;
}

/// <summary>
/// 空邮件发送器（用于测试和开发环境）
/// 当邮件服务未启用时使用此实现，不会实际发送邮件
/// </summary>
public class NullEmailSender : IEmailSender
{
    private readonly NullEmailSenderOptions _options;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="options">空邮件发送选项</param>
    public NullEmailSender(NullEmailSenderOptions? options = null)
    {
        // A null argument gives the defaults: no delay, with 100 ms used if the delay is later
        // switched on.
        _options = options ?? new NullEmailSenderOptions();
    }

    /// <inheritdoc />
    public Task<EmailSendResult> SendAsync(
        EmailMessage message,
        EmailPriority priority,
        CancellationToken cancellationToken = default)
    {
        message.Priority = priority;
        return SendAsync(message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<EmailSendResult> SendAsync(
        EmailMessage message,
        CancellationToken cancellationToken = default)
    {
        // A null or empty To list logs "none"; blank addresses are left out of the joined list.
        var recipients = message.To?.Count > 0 ? string.Join(",", message.To.Where(t => !string.IsNullOrWhiteSpace(t.Address)).Select(t => t.Address)) : "none";
        Log.Debug("[Email] NullEmailSender 跳过发送: To={To}, Subject={Subject}",
            recipients, message.Subject);

        // Both conditions are needed, so a zero or negative delay skips waiting even when
        // simulation is switched on.
        if (_options.SimulateDelay && _options.SimulatedDelayMs > 0)
        {
            // Cancellation during the delay throws here rather than returning a failed result.
            await Task.Delay(_options.SimulatedDelayMs, cancellationToken);
        }

        return EmailSendResult.Ok();
    }

    /// <inheritdoc />
    public async Task<BatchEmailSendResult> SendBatchAsync(
        IEnumerable<EmailMessage> messages,
        CancellationToken cancellationToken = default)
    {
        var messageList = messages.ToList();
        Log.Debug("[Email] NullEmailSender 跳过批量发送: Count={Count}", messageList.Count);

        var successCount = 0;
        var failures = new List<BatchEmailFailure>();

        for (var i = 0; i < messageList.Count; i++)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            try
            {
                // A cancelled delay lands in the catch below, so that message is recorded as a
                // failure at its index and the loop then stops at the next cancellation check.
                var result = await SendAsync(messageList[i], cancellationToken);
                if (result.Success)
                {
                    successCount++;
                }
                else
                {
                    var recipient = messageList[i].To.FirstOrDefault()?.Address ?? "unknown";
                    failures.Add(BatchEmailFailure.Create(i, recipient, result.ErrorMessage, result.ErrorCode));
                }
            }
            catch (Exception ex)
            {
                var recipient = messageList[i].To.FirstOrDefault()?.Address ?? "unknown";
                failures.Add(BatchEmailFailure.Create(i, recipient, ex.Message));
            }
        }

        // The total is the full list count, so messages skipped after cancellation appear in
        // neither the success count nor the failures.
        return BatchEmailSendResult.Create(messageList.Count, successCount, failures);
    }
}
