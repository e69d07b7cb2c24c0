/*
 * Maps SmtpOptions to a health result: disabled settings or settings that fail IsValid are
 * Unhealthy; otherwise the result is Healthy with host, port, SSL, retry and rate-limit values
 * attached as data.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;

namespace SyleZo.Core.Email;

/// <summary>
/// 邮件服务健康检查
/// 检查 SMTP 配置是否有效，但不实际发送邮件（避免对外部服务造成负担）
/// </summary>
public class EmailHealthCheck(IOptions<SmtpOptions> options) : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken cancellationToken = default)
    {
        var smtp = options.Value;

        if (!smtp.Enabled)
        {
            return Task.FromResult(HealthCheckResult.Unhealthy("邮件服务未启用"));
        }

        // A blank host gets its own message; any other IsValid failure reports the current Host
        // and Port, so the offending values show in the result.
        if (!smtp.IsValid())
        {
            return Task.FromResult(HealthCheckResult.Unhealthy(
                string.IsNullOrWhiteSpace(smtp.Host) ? "SMTP 主机未配置" : $"SMTP 配置无效: Host={smtp.Host}, Port={smtp.Port}"));
        }

        return Task.FromResult(HealthCheckResult.Healthy("邮件服务配置正常", new Dictionary<string, object>
        {
            ["host"] = smtp.Host,
            ["port"] = smtp.Port,
            ["enableSsl"] = smtp.EnableSsl,
            ["enableRetry"] = smtp.EnableRetry,
            ["maxSendPerMinute"] = smtp.MaxSendPerMinute
        }));
    }
}
