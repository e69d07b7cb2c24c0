/*
 * Registers the email pieces with dependency injection: SmtpOptions bound from configuration, an
 * IEmailSender implementation, a file-based template provider and a health check that only reads
 * configuration. Every sender and provider registration uses a TryAdd call, so whichever one is
 * registered first stays and later calls leave it unchanged. For example, AddNullEmailSender
 * called after AddMailKitEmailSender does not replace the MailKit sender.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using SyleZo.Core.Configuration.Extensions;

namespace SyleZo.Core.Email;

public static class EmailExtensions
{
    /// <summary>
    /// With configuration null, no SmtpOptions binding happens here and only the transient sender
    /// is registered.
    /// </summary>
    public static IServiceCollection AddMailKitEmailSender(
        this IServiceCollection services,
        IConfiguration? configuration = null)
    {
        if (configuration != null)
        {
            services.AddConfigurableOptions<SmtpOptions>(configuration);
            Logging.Log.Debug("[Email] SMTP 配置已注册");
        }

        services.TryAddTransient<IEmailSender, MailKitEmailSender>();
        Logging.Log.Debug("[Email] MailKit 邮件发送器已注册");

        return services;
    }

    /// <summary>
    /// The configure delegate is added after the configuration binding call; a null delegate is
    /// skipped, leaving only the binding.
    /// </summary>
    public static IServiceCollection AddMailKitEmailSender(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<SmtpOptions> configure)
    {
        services.AddConfigurableOptions<SmtpOptions>(configuration);
        if (configure != null)
        {
            services.Configure(configure);
            Logging.Log.Debug("[Email] SMTP 自定义配置已应用");
        }
        
        services.TryAddTransient<IEmailSender, MailKitEmailSender>();
        Logging.Log.Debug("[Email] MailKit 邮件发送器已注册");

        return services;
    }

    public static IServiceCollection AddNullEmailSender(this IServiceCollection services)
    {
        services.TryAddTransient<IEmailSender, NullEmailSender>();
        Logging.Log.Debug("[Email] NullEmailSender 已注册（开发/测试模式）");
        return services;
    }

    /// <summary>
    /// 注册文件系统邮件模板提供者（不启用热重载）
    /// </summary>
    public static IServiceCollection AddFileEmailTemplateProvider(
        this IServiceCollection services,
        string templateDirectory)
    {
        // The factory runs on first resolution and its instance is then shared as a singleton; the
        // directory string is passed through unchecked.
        services.TryAddSingleton<IEmailTemplateProvider>(_ => new FileEmailTemplateProvider(templateDirectory, false));
        Logging.Log.Debug("[Email] 文件系统模板提供者已注册: Directory={Directory}", templateDirectory);
        return services;
    }

    /// <summary>
    /// 注册文件系统邮件模板提供者
    /// </summary>
    public static IServiceCollection AddFileEmailTemplateProvider(
        this IServiceCollection services,
        string templateDirectory,
        bool enableHotReload)
    {
        services.TryAddSingleton<IEmailTemplateProvider>(_ => 
            new FileEmailTemplateProvider(templateDirectory, enableHotReload));
        Logging.Log.Debug("[Email] 文件系统模板提供者已注册: Directory={Directory}, EnableHotReload={EnableHotReload}",
            templateDirectory, enableHotReload);
        return services;
    }

    /// <summary>
    /// 添加邮件服务健康检查
    /// </summary>
    /// <param name="builder">健康检查构建器</param>
    /// <param name="name">健康检查名称</param>
    /// <param name="failureStatus">失败时的健康状态</param>
    /// <param name="tags">健康检查标签</param>
    /// <returns>健康检查构建器</returns>
    public static IHealthChecksBuilder AddEmailHealthCheck(
        this IHealthChecksBuilder builder,
        string name = "email",
        HealthStatus? failureStatus = null,
        IEnumerable<string>? tags = null)
    {
        // A null tags argument becomes an empty collection before it reaches AddCheck, and
        // failureStatus stays null when it is not given.
        return builder.AddCheck<EmailHealthCheck>(
            name,
            failureStatus,
            tags ?? []);
    }
}
