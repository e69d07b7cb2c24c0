namespace SyleZo.Core.Email;

/// <summary>
/// 邮件发送接口
/// </summary>
public interface IEmailSender
{
    /// <summary>
    /// 发送邮件
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>邮件发送结果</returns>
    Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// 发送邮件（带优先级）
    /// </summary>
    /// <param name="message">邮件消息</param>
    /// <param name="priority">邮件优先级</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>邮件发送结果</returns>
    Task<EmailSendResult> SendAsync(EmailMessage message, EmailPriority priority, CancellationToken cancellationToken = default);

    /// <summary>
    /// 批量发送邮件
    /// </summary>
    /// <param name="messages">邮件消息列表</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>批量发送结果</returns>
    Task<BatchEmailSendResult> SendBatchAsync(IEnumerable<EmailMessage> messages, CancellationToken cancellationToken = default);
}

/// <summary>
/// 邮件模板提供者接口（用于按模板发送邮件）
/// </summary>
public interface IEmailTemplateProvider
{
    /// <summary>
    /// 获取模板
    /// </summary>
    /// <param name="templateId">模板 ID</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>邮件模板</returns>
    Task<EmailTemplate> GetTemplateAsync(string templateId, CancellationToken cancellationToken = default);

    /// <summary>
    /// 检查模板是否存在
    /// </summary>
    /// <param name="templateId">模板 ID</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>模板是否存在</returns>
    Task<bool> ExistsAsync(string templateId, CancellationToken cancellationToken = default);
}
