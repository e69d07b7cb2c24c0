/*
 * Sends email over SMTP with MailKit, opening a new connection for each message. SendAsync checks
 * that the service is enabled, that the SMTP settings are valid and that the message passes
 * validation. It then holds a per-instance semaphore while ExecuteSendAsync connects,
 * authenticates, builds the MIME message and sends it, so at most one send runs at a time on an
 * instance. Exceptions and cancellation are returned as failed results rather than thrown. Batch
 * sending runs the messages in order through the same SendAsync and records failures by index.
 */
using SyleZo.Core.Logging;
using SyleZo.Core.Resilience;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.Options;
using MimeKit;

namespace SyleZo.Core.Email;

/// <summary>
/// MailKit 邮件发送实现
/// </summary>
public partial class MailKitEmailSender : IEmailSender, IDisposable
{
    private readonly SmtpOptions _options;
    private readonly IResilienceExecutor? _resilienceExecutor;
    /// <summary>
    /// Created with an initial and maximum count of one, so it serializes ExecuteSendAsync calls on
    /// this instance; Dispose releases it.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;
    private bool _disposed;

    /// <summary>
    /// 批量发送的内部实现
    /// </summary>
    /// <param name="messages">邮件消息集合</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>批量发送结果</returns>
    public Task<BatchEmailSendResult> SendBatchInnerAsync(
        IEnumerable<EmailMessage> messages,
        CancellationToken cancellationToken = default)
    {
        // Materialised once so the enumerable is read a single time and the indices recorded in
        // failures stay stable.
        var messageList = messages.ToList();
        return SendBatchSequentialAsync(messageList, cancellationToken);
    }

    /// <summary>
    /// 顺序批量发送
    /// </summary>
    private async Task<BatchEmailSendResult> SendBatchSequentialAsync(
        List<EmailMessage> messages,
        CancellationToken ct)
    {
        var successCount = 0;
        var failures = new List<BatchEmailFailure>();

        for (var i = 0; i < messages.Count; i++)
        {
            // Stopping on cancellation leaves the remaining messages out of both counts: with 5
            // messages and cancellation after 2 successful sends, the result is built from a total
            // of 5, 2 successes and no failures.
            if (ct.IsCancellationRequested)
            {
                break;
            }

            try
            {
                var result = await SendAsync(messages[i], ct);
                if (result.Success)
                {
                    successCount++;
                }
                else
                {
                    // The first To address identifies the failed message; "unknown" is used when
                    // the list is empty or its first address is null.
                    var recipient = messages[i].To.FirstOrDefault()?.Address ?? "unknown";
                    failures.Add(BatchEmailFailure.Create(i, recipient, result.ErrorMessage, result.ErrorCode));
                }
            }
            catch (Exception ex)
            {
                var recipient = messages[i].To.FirstOrDefault()?.Address ?? "unknown";
                failures.Add(BatchEmailFailure.Create(i, recipient, ex.Message));
            }
        }

        return BatchEmailSendResult.Create(messages.Count, successCount, failures);
    }

    /// <summary>
    /// 邮件发送器构造函数
    /// </summary>
    /// <param name="options">SMTP 配置选项（包含 SSL/TLS 配置）</param>
    /// <param name="resilienceExecutor">弹性执行器（可选）</param>
    public MailKitEmailSender(
        IOptions<SmtpOptions> options,
        IResilienceExecutor? resilienceExecutor = null)
    {
        _options = options.Value;
        _resilienceExecutor = resilienceExecutor;
        _semaphore = new SemaphoreSlim(1, 1);
    }

    /// <inheritdoc />
    public Task<EmailSendResult> SendAsync(
        EmailMessage message,
        EmailPriority priority,
        CancellationToken cancellationToken = default)
    {
        // The priority is written onto the caller's message object before sending, so it stays
        // changed afterwards.
        message.Priority = priority;
        return SendAsync(message, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<EmailSendResult> SendAsync(
        EmailMessage message,
        CancellationToken cancellationToken = default)
    {
        var context = new EmailSendContext { Message = message, StartTime = DateTime.UtcNow };

        try
        {
            // These checks return failures before the semaphore is taken, so a disabled or
            // misconfigured sender never waits behind another send.
            if (!_options.Enabled)
            {
                Log.Warning("[Email] 邮件服务未启用，跳过发送: Subject={Subject}", message.Subject);
                return EmailSendResult.Failed(EmailErrorCode.EmailServiceDisabled);
            }

            if (!_options.IsValid())
            {
                Log.Error("[Email] SMTP 配置无效: Host={Host}, Port={Port}",
                    _options.Host, _options.Port);
                return EmailSendResult.Failed(EmailErrorCode.SmtpHostNotConfigured);
            }

            // The configured attachment size limit is passed to the validator; on failure its
            // error becomes the returned result.
            if (!EmailValidator.TryValidateMessage(message, out var validationError, _options.MaxAttachmentSizeBytes))
            {
                Log.Warning("[Email] 邮件验证失败: Error={Error}", validationError);
                return EmailSendResult.Failed(validationError!);
            }

            var recipients = string.Join(",", message.To.Select(t => t.Address ?? ""));
            Log.Debug("[Email] 开始发送: To={To}, Subject={Subject}", recipients, message.Subject);

            // The wait honours the token; if it is cancelled here, the exception goes to the catch
            // below as SendFailed, and Release is not reached because the semaphore was never
            // acquired.
            await _semaphore.WaitAsync(cancellationToken);
            try
            {
                return await ExecuteSendAsync(message, cancellationToken);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        catch (Exception ex)
        {
            // Any exception from connecting, authenticating, parsing addresses or sending,
            // including OperationCanceledException, becomes a SendFailed result that carries the
            // exception.
            Log.Error("[Email] 发送异常: {Message}", ex.Message);
            return EmailSendResult.Failed(EmailErrorCode.SendFailed, ex, ex.Message);
        }
        finally
        {
            context.EndTime = DateTime.UtcNow;
        }
    }

    /// <inheritdoc />
    public Task<BatchEmailSendResult> SendBatchAsync(
        IEnumerable<EmailMessage> messages,
        CancellationToken cancellationToken = default)
    {
        return SendBatchInnerAsync(messages, cancellationToken);
    }

    private async Task<EmailSendResult> ExecuteSendAsync(
        EmailMessage message,
        CancellationToken ct)
    {
        using var client = new SmtpClient();

        // EnableSsl selects TLS from the start of the connection; otherwise the client upgrades
        // with STARTTLS only when the server offers it and continues unencrypted when it does not.
        var secureSocketOptions = _options.EnableSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable;

        await client.ConnectAsync(_options.Host, _options.Port, secureSocketOptions, ct);

        // Authentication is skipped when no user name is configured, so servers that accept
        // unauthenticated connections can be used.
        if (!string.IsNullOrEmpty(_options.UserName))
        {
            await client.AuthenticateAsync(_options.UserName, _options.Password, ct);
        }

        var mimeMessage = BuildMimeMessage(message);

        var response = await client.SendAsync(mimeMessage, ct);
        // Passing true sends QUIT before closing; the using declaration disposes the client even
        // if an earlier step throws.
        await client.DisconnectAsync(true, ct);

        Log.Information("[Email] 发送成功: To={To}, Subject={Subject}, Response={Response}",
            string.Join(",", message.To.Select(t => t.Address)), message.Subject, response);

        return EmailSendResult.Ok(response);
    }

    private MimeMessage BuildMimeMessage(EmailMessage message)
    {
        var mimeMessage = new MimeMessage();

        // With no explicit sender the configured FromAddress is used, then the user name; if all
        // are null the empty string is parsed.
        var fromAddress = message.From?.Address ?? _options.FromAddress ?? _options.UserName ?? "";
        // MailboxAddress.Parse throws on text it cannot parse; the exception reaches the catch in
        // SendAsync and becomes a SendFailed result.
        mimeMessage.From.Add(MailboxAddress.Parse(fromAddress));

        foreach (var to in message.To)
        {
            mimeMessage.To.Add(MailboxAddress.Parse(to.Address ?? ""));
        }

        if (message.Cc != null)
        {
            foreach (var cc in message.Cc)
            {
                mimeMessage.Cc.Add(MailboxAddress.Parse(cc.Address ?? ""));
            }
        }

        if (message.Bcc != null)
        {
            foreach (var bcc in message.Bcc)
            {
                mimeMessage.Bcc.Add(MailboxAddress.Parse(bcc.Address ?? ""));
            }
        }

        if (message.ReplyTo != null)
        {
            mimeMessage.ReplyTo.Add(MailboxAddress.Parse(message.ReplyTo.Address ?? ""));
        }

        mimeMessage.Subject = message.Subject ?? "";
        // Urgent maps to the highest X-Priority; Normal and any value not listed map to Normal.
        mimeMessage.XPriority = message.Priority switch
        {
            EmailPriority.Low => XMessagePriority.Low,
            EmailPriority.High => XMessagePriority.High,
            EmailPriority.Urgent => XMessagePriority.Highest,
            _ => XMessagePriority.Normal
        };

        var builder = new BodyBuilder();
        // Only one body part is set: HTML when IsHtml is true, otherwise plain text.
        if (message.IsHtml)
        {
            builder.HtmlBody = message.Body;
        }
        else
        {
            builder.TextBody = message.Body;
        }

        if (message.Attachments != null)
        {
            foreach (var attachment in message.Attachments)
            {
                // ContentType.Parse reads the attachment's declared MIME type string, and the
                // content is attached as given.
                builder.Attachments.Add(attachment.FileName, attachment.Content, ContentType.Parse(attachment.ContentType));
            }
        }

        mimeMessage.Body = builder.ToMessageBody();

        return mimeMessage;
    }

    public void Dispose()
    {
        // The flag makes repeated Dispose calls harmless; only the semaphore is released here.
        if (_disposed) return;
        _disposed = true;
        _semaphore.Dispose();
    }
}
