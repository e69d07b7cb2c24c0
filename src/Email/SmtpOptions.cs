/*
 * Completes the SMTP settings after binding: PostConfigure replaces the password with the
 * "Smtp__Password" configuration value when one is set, resets out-of-range numbers to defaults
 * with a warning, then logs the resulting settings, leaving out the password. It edits the options
 * instance it is passed, while IsValid checks the current instance and requires only a non-blank
 * Host and a positive Port.
 */
using SyleZo.Core.Configuration;
using SyleZo.Core.Common;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using SyleZo.Core.Logging;

namespace SyleZo.Core.Email;

/// <summary>
/// SMTP 邮件配置选项
/// </summary>
public partial class SmtpOptions : IConfigurableOptions
{
    /// <inheritdoc />
    public void PostConfigure(SmtpOptions options, IConfiguration configuration)
    {
        // A missing or empty value leaves the bound password unchanged.
        var secret = configuration["Smtp__Password"];
        if (!string.IsNullOrEmpty(secret))
        {
            options.Password = secret;
        }

        // A port of 0 or 70000 becomes 25, while 1 and 65535 are kept.
        if (options.Port <= 0 || options.Port > 65535)
        {
            Log.Warning("[SmtpOptions] 端口配置无效 {Port}，已重置为默认端口 25", options.Port);
            options.Port = 25;
        }

        // Zero or negative timeouts become 30 seconds.
        if (options.TimeoutSeconds < 1)
        {
            Log.Warning("[SmtpOptions] 发送超时配置无效 {Timeout}，已重置为默认值 30 秒", options.TimeoutSeconds);
            options.TimeoutSeconds = EmailConstants.DefaultTimeoutSeconds;
        }

        if (options.ConnectTimeoutSeconds < 1)
        {
            Log.Warning("[SmtpOptions] 连接超时配置无效 {Timeout}，已重置为默认值 30 秒", options.ConnectTimeoutSeconds);
            options.ConnectTimeoutSeconds = EmailConstants.DefaultConnectTimeoutSeconds;
        }

        // Only negative values are reset, so a retry count or retry interval of zero is kept as
        // configured.
        if (options.RetryCount < 0)
        {
            Log.Warning("[SmtpOptions] 重试次数配置无效 {RetryCount}，已重置为默认值 3", options.RetryCount);
            options.RetryCount = EmailConstants.DefaultRetryCount;
        }

        if (options.RetryIntervalMs < 0)
        {
            Log.Warning("[SmtpOptions] 重试间隔配置无效 {Interval}，已重置为默认值 1000ms", options.RetryIntervalMs);
            options.RetryIntervalMs = EmailConstants.DefaultRetryIntervalMs;
        }

        Log.Debug("[SmtpOptions] 配置已加载: Host={Host}, Port={Port}, EnableSsl={EnableSsl}, Enabled={Enabled}, TimeoutSeconds={TimeoutSeconds}, ConnectTimeoutSeconds={ConnectTimeoutSeconds}, EnableRetry={EnableRetry}, RetryCount={RetryCount}, MaxSendPerMinute={MaxSendPerMinute}, MaxAttachmentSizeBytes={MaxAttachmentSizeBytes}",
            options.Host,
            options.Port,
            options.EnableSsl,
            options.Enabled,
            options.TimeoutSeconds,
            options.ConnectTimeoutSeconds,
            options.EnableRetry,
            options.RetryCount,
            options.MaxSendPerMinute,
            options.MaxAttachmentSizeBytes);
    }

    /// <inheritdoc />
    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(Host) && Port > 0;
    }
}
