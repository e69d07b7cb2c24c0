/*
 * Models an outgoing mail: subject, body, three recipient lists, optional sender and reply-to
 * overrides, attachments and tags. The Add and Set methods append or assign, then return the same
 * instance, so calls can chain after Create. Create starts a message with a single To recipient.
 * GetAllRecipientAddresses flattens the three lists into plain address strings.
 */
namespace SyleZo.Core.Email;

/// <summary>
/// 邮件消息
/// </summary>
public class EmailMessage
{
    /// <summary>
    /// 邮件唯一标识
    /// </summary>
    public long? Id { get; set; }

    /// <summary>
    /// 邮件分类
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    /// 发件人（覆盖 SmtpOptions.FromAddress）
    /// </summary>
    public EmailAddress? From { get; set; }

    /// <summary>
    /// 邮件正文
    /// </summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// 邮件优先级
    /// </summary>
    public EmailPriority Priority { get; set; } = EmailPriority.Normal;

    /// <summary>
    /// 回复地址（收件方回复时使用的地址，与 From 分离）
    /// </summary>
    public EmailAddress? ReplyTo { get; set; }

    /// <summary>
    /// 消息标签（用于分类和检索，如 "welcome", "reset-password", "notification"）
    /// </summary>
    public List<string> Tags { get; set; } = [];

    /// <summary>
    /// 收件人
    /// </summary>
    public List<EmailAddress> To { get; set; } = [];

    /// <summary>
    /// 抄送
    /// </summary>
    public List<EmailAddress> Cc { get; set; } = [];

    /// <summary>
    /// 密送
    /// </summary>
    public List<EmailAddress> Bcc { get; set; } = [];

    /// <summary>
    /// 邮件主题
    /// </summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>
    /// 是否为 HTML
    /// </summary>
    public bool IsHtml { get; set; } = true;

    /// <summary>
    /// 附件
    /// </summary>
    public List<EmailAttachment> Attachments { get; set; } = [];

    public EmailMessage()
    {
    }

    public EmailMessage(string subject, string body, bool isHtml = true)
    {
        Subject = subject;
        Body = body;
        IsHtml = isHtml;
    }

    /// <summary>
    /// The single address is wrapped without a display name and without validation.
    /// </summary>
    public static EmailMessage Create(
        string to,
        string subject,
        string body,
        bool isHtml = true)
    {
        return new EmailMessage(subject, body, isHtml)
        {
            To = [new EmailAddress(to)]
        };
    }

    /// <summary>
    /// None of the builder methods validate or de-duplicate, so adding the same address twice
    /// yields two entries.
    /// </summary>
    public EmailMessage AddTo(string address, string name = null)
    {
        To.Add(new EmailAddress(address, name));
        return this;
    }

    public EmailMessage AddCc(string address, string name = null)
    {
        Cc.Add(new EmailAddress(address, name));
        return this;
    }

    public EmailMessage AddBcc(string address, string name = null)
    {
        Bcc.Add(new EmailAddress(address, name));
        return this;
    }

    /// <summary>
    /// Replaces any earlier reply-to rather than adding a second one.
    /// </summary>
    public EmailMessage SetReplyTo(string address, string name = null)
    {
        ReplyTo = new EmailAddress(address, name);
        return this;
    }

    /// <summary>
    /// The content type defaults to octet-stream here; there is no extension lookup as in
    /// EmailAttachment.FromFileAsync.
    /// </summary>
    public EmailMessage AddAttachment(
        string fileName,
        byte[] content,
        string contentType = "application/octet-stream")
    {
        Attachments.Add(new EmailAttachment(fileName, content, contentType));
        return this;
    }

    /// <summary>
    /// 获取邮件的所有收件人地址（To + Cc + Bcc）
    /// </summary>
    public IEnumerable<string> GetAllRecipientAddresses()
    {
        // Order is To, then Cc, then Bcc; blank addresses are dropped but duplicates across lists
        // are kept, so a@x in both To and Cc yields a@x twice. The query is lazy and reflects the
        // lists as they are when enumerated.
        return To.Concat(Cc).Concat(Bcc)
            .Where(a => !string.IsNullOrWhiteSpace(a.Address))
            .Select(a => a.Address);
    }
}
