/*
 * Checks email addresses and outgoing messages before sending. An address is valid only if it
 * passes a fast regular expression and then MimeKit's MailboxAddress parser. ValidateMessage
 * raises a business error through Throw.Biz at the first failed check. TryValidateMessage runs the
 * same checks in the same order through ValidateMessageCore and returns the localized text of that
 * first failure instead. The check order is To, Cc, Bcc, ReplyTo, subject, each attachment, then
 * total attachment size. Any new rule has to be added to both paths, or the throwing and
 * non-throwing results will disagree.
 */
using System.Text.RegularExpressions;
using SyleZo.Core.Exceptions;
using MimeKit;

namespace SyleZo.Core.Email;

/// <summary>
/// 邮件验证器
/// </summary>
/// <remarks>
/// 提供邮箱地址、邮件消息的验证功能，支持严格验证（使用 MimeKit）和宽松验证（正则表达式）。
/// </remarks>
public static class EmailValidator
{
    /// <summary>
    /// 邮箱地址正则表达式
    /// </summary>
    private static readonly Regex EmailRegex = new(
        @"^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// 验证邮箱地址格式
    /// </summary>
    /// <param name="address">邮箱地址</param>
    /// <returns>是否有效</returns>
    public static bool IsValidEmailAddress(string address)
    {
        // Null, empty and whitespace-only input is rejected here, so the regex and MimeKit never
        // see it.
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }

        // 先使用正则快速验证
        if (!EmailRegex.IsMatch(address))
        {
            return false;
        }

        // 使用 MimeKit 进行更严格的验证
        try
        {
            // The regex admits some strings that MimeKit still refuses. Any exception from the
            // parser is turned into false, so callers get a plain yes or no.
            return MailboxAddress.TryParse(address, out _);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 验证邮箱地址格式（抛出异常）
    /// </summary>
    /// <param name="address">邮箱地址</param>
    /// <exception cref="BizException">邮箱地址格式错误</exception>
    public static void ValidateEmailAddress(string address)
    {
        if (!IsValidEmailAddress(address))
        {
            // A null address is reported as the text "null", so the error message still has a
            // value in that slot.
            Throw.Biz(EmailErrorCode.InvalidEmailAddress, address ?? "null");
        }
    }

    /// <summary>
    /// 验证邮件消息
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="maxAttachmentSizeBytes">最大附件大小（字节），默认 0 表示不限制</param>
    /// <exception cref="BizException">邮件消息验证失败</exception>
    public static void ValidateMessage(EmailMessage message, int maxAttachmentSizeBytes = 0)
    {
        ValidateMessage(message, maxAttachmentSizeBytes, 0);
    }

    /// <summary>
    /// 验证邮件消息（支持总大小限制）
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="maxAttachmentSizeBytes">单个附件最大大小（字节），0 表示不限制</param>
    /// <param name="maxTotalSizeBytes">附件总大小限制（字节），0 表示不限制</param>
    /// <exception cref="BizException">邮件消息验证失败</exception>
    /// <remarks>
    /// 当 maxTotalSizeBytes 大于 0 时，会检查：
    /// 所有附件的总大小是否超过限制。
    /// </remarks>
    public static void ValidateMessage(EmailMessage message, int maxAttachmentSizeBytes, int maxTotalSizeBytes)
    {
        // 验证收件人
        if (message.To == null || message.To.Count == 0)
        {
            // The first check that fails ends validation, so later problems in the same message
            // are not reported until this one is corrected.
            Throw.Biz(EmailErrorCode.RecipientsEmpty);
        }

        // 验证主邮件的每个收件人地址
        foreach (EmailAddress to in message.To)
        {
            // Unlike Cc, Bcc and ReplyTo below, a blank To address is not skipped:
            // IsValidEmailAddress returns false for it, so it fails as an invalid address.
            if (!IsValidEmailAddress(to.Address))
            {
                Throw.Biz(EmailErrorCode.InvalidEmailAddress, to.Address ?? "null");
            }
        }

        // 验证抄送地址
        foreach (EmailAddress cc in message.Cc)
        {
            // Blank Cc entries are ignored; only non-blank ones must be well formed.
            if (!string.IsNullOrWhiteSpace(cc.Address) && !IsValidEmailAddress(cc.Address))
            {
                Throw.Biz(EmailErrorCode.InvalidEmailAddress, cc.Address);
            }
        }

        // 验证密送地址
        foreach (EmailAddress bcc in message.Bcc)
        {
            // Bcc follows the same rule as Cc: blank entries pass, non-blank ones must be valid.
            if (!string.IsNullOrWhiteSpace(bcc.Address) && !IsValidEmailAddress(bcc.Address))
            {
                Throw.Biz(EmailErrorCode.InvalidEmailAddress, bcc.Address);
            }
        }

        // 验证回复地址
        if (message.ReplyTo != null && !string.IsNullOrWhiteSpace(message.ReplyTo.Address))
        {
            // ReplyTo is optional, and it is checked only when it is present and non-blank.
            if (!IsValidEmailAddress(message.ReplyTo.Address))
            {
                Throw.Biz(EmailErrorCode.InvalidEmailAddress, message.ReplyTo.Address);
            }
        }

        // 验证主题
        if (string.IsNullOrWhiteSpace(message.Subject))
        {
            Throw.Biz(EmailErrorCode.SubjectEmpty);
        }

        // 验证附件及计算总大小
        long totalSize = 0;
        // Each attachment's name and content are checked before its size, so an empty attachment
        // reports AttachmentEmpty rather than a size error.
        foreach (EmailAttachment attachment in message.Attachments)
        {
            ValidateAttachment(attachment);

            // The sum is kept as a long, so adding many int lengths cannot overflow even when each
            // one is near int.MaxValue.
            int contentSize = attachment.Content?.Length ?? 0;
            totalSize += contentSize;

            // A limit of 0 or less turns this check off. An attachment exactly at the limit
            // passes, because only a size greater than the limit fails.
            if (maxAttachmentSizeBytes > 0 && contentSize > maxAttachmentSizeBytes)
            {
                Throw.Biz(EmailErrorCode.AttachmentTooLarge, attachment.FileName, contentSize, maxAttachmentSizeBytes);
            }
        }

        // 验证总大小限制（所有附件）
        if (maxTotalSizeBytes > 0 && totalSize > maxTotalSizeBytes)
        {
            // Example: with a per-file limit of 1,000,000 and a total limit of 1,500,000, three
            // attachments of 600,000 bytes each pass one by one, but their total of 1,800,000
            // fails here.
            Throw.Biz(EmailErrorCode.TotalSizeTooLarge, totalSize, maxTotalSizeBytes);
        }
    }

    /// <summary>
    /// 验证附件
    /// </summary>
    /// <param name="attachment">附件</param>
    /// <exception cref="BizException">附件验证失败</exception>
    public static void ValidateAttachment(EmailAttachment attachment)
    {
        if (string.IsNullOrWhiteSpace(attachment.FileName))
        {
            Throw.Biz(EmailErrorCode.AttachmentFilenameEmpty);
        }

        if (attachment.Content == null || attachment.Content.Length == 0)
        {
            Throw.Biz(EmailErrorCode.AttachmentEmpty, attachment.FileName);
        }
    }

    /// <summary>
    /// 尝试验证邮件消息
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="errorMessage">错误消息</param>
    /// <param name="maxAttachmentSizeBytes">最大附件大小（字节），默认 0 表示不限制</param>
    /// <returns>是否有效</returns>
    public static bool TryValidateMessage(EmailMessage message, out string errorMessage, int maxAttachmentSizeBytes = 0)
    {
        return TryValidateMessage(message, out errorMessage, maxAttachmentSizeBytes, 0);
    }

    /// <summary>
    /// 尝试验证邮件消息（支持总大小限制）
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="errorMessage">错误消息</param>
    /// <param name="maxAttachmentSizeBytes">单个附件最大大小（字节），0 表示不限制</param>
    /// <param name="maxTotalSizeBytes">附件总大小限制（字节），0 表示不限制</param>
    /// <returns>是否有效</returns>
    public static bool TryValidateMessage(EmailMessage message, out string errorMessage, int maxAttachmentSizeBytes, int maxTotalSizeBytes)
    {
        // A null result means every check passed; any other value is the localized message of the
        // first check that failed.
        errorMessage = ValidateMessageCore(message, maxAttachmentSizeBytes, maxTotalSizeBytes);
        return errorMessage == null;
    }

    /// <summary>
    /// 验证邮件消息核心逻辑（返回错误消息，null 表示验证通过）
    /// </summary>
    /// <remarks>
    /// 内部辅助方法，用于提取本地化后的错误消息，供 TryValidateMessage 使用。
    /// 与 ValidateMessage 不同，此方法返回本地化错误消息而非抛出内部枚举的异常。
    /// </remarks>
    private static string? ValidateMessageCore(EmailMessage message, int maxAttachmentSizeBytes, int maxTotalSizeBytes)
    {
        // 验证收件人
        if (message.To == null || message.To.Count == 0)
        {
            // Each return below matches a Throw.Biz call in ValidateMessage, using the same error
            // code and arguments but calling GetMessage instead of throwing.
            return EmailErrorCode.RecipientsEmpty.GetMessage();
        }

        // 验证主邮件的每个收件人地址
        foreach (EmailAddress to in message.To)
        {
            if (!IsValidEmailAddress(to.Address))
            {
                return EmailErrorCode.InvalidEmailAddress.GetMessage(to.Address ?? "null");
            }
        }

        // 验证抄送地址
        foreach (EmailAddress cc in message.Cc)
        {
            if (!string.IsNullOrWhiteSpace(cc.Address) && !IsValidEmailAddress(cc.Address))
            {
                return EmailErrorCode.InvalidEmailAddress.GetMessage(cc.Address);
            }
        }

        // 验证密送地址
        foreach (EmailAddress bcc in message.Bcc)
        {
            if (!string.IsNullOrWhiteSpace(bcc.Address) && !IsValidEmailAddress(bcc.Address))
            {
                return EmailErrorCode.InvalidEmailAddress.GetMessage(bcc.Address);
            }
        }

        // 验证回复地址
        if (message.ReplyTo != null && !string.IsNullOrWhiteSpace(message.ReplyTo.Address))
        {
            if (!IsValidEmailAddress(message.ReplyTo.Address))
            {
                return EmailErrorCode.InvalidEmailAddress.GetMessage(message.ReplyTo.Address);
            }
        }

        // 验证主题
        if (string.IsNullOrWhiteSpace(message.Subject))
        {
            return EmailErrorCode.SubjectEmpty.GetMessage();
        }

        // 验证附件及计算总大小
        long totalSize = 0;
        foreach (EmailAttachment attachment in message.Attachments)
        {
            // The attachment's own checks come first, in the same order as ValidateAttachment,
            // before its size is added to the total.
            string? attachmentError = ValidateAttachmentCore(attachment);
            if (attachmentError != null)
            {
                return attachmentError;
            }

            int contentSize = attachment.Content?.Length ?? 0;
            totalSize += contentSize;

            if (maxAttachmentSizeBytes > 0 && contentSize > maxAttachmentSizeBytes)
            {
                return EmailErrorCode.AttachmentTooLarge.GetMessage(attachment.FileName, contentSize, maxAttachmentSizeBytes);
            }
        }

        // 验证总大小限制
        if (maxTotalSizeBytes > 0 && totalSize > maxTotalSizeBytes)
        {
            return EmailErrorCode.TotalSizeTooLarge.GetMessage(totalSize, maxTotalSizeBytes);
        }

        return null; // 验证通过
    }

    /// <summary>
    /// 验证附件（返回错误消息或 null）
    /// </summary>
    private static string? ValidateAttachmentCore(EmailAttachment attachment)
    {
        if (string.IsNullOrWhiteSpace(attachment.FileName))
        {
            return EmailErrorCode.AttachmentFilenameEmpty.GetMessage();
        }

        if (attachment.Content == null || attachment.Content.Length == 0)
        {
            return EmailErrorCode.AttachmentEmpty.GetMessage(attachment.FileName);
        }

        return null;
    }

    /// <summary>
    /// 过滤无效的邮箱地址
    /// </summary>
    /// <param name="addresses">邮箱地址列表</param>
    /// <returns>有效的邮箱地址列表</returns>
    public static IEnumerable<EmailAddress> FilterValidAddresses(IEnumerable<EmailAddress> addresses)
    {
        // Where is lazy, so addresses are checked only when the result is enumerated, and again
        // each time it is enumerated. Input order is kept, and blank addresses are dropped.
        return addresses.Where(a => IsValidEmailAddress(a.Address));
    }
}
