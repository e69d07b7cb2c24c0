using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SyleZo.Core.Configuration.Extensions;

/// <summary>
/// 可配置选项注册扩展
/// </summary>
public static class ConfigurableOptionsExtensions
{
    /// <summary>
    /// 注册选项：给定配置时绑定到以类型名去掉 "Options" 后缀命名的节点（如 SmtpOptions → "Smtp"），
    /// 并在绑定及所有 Configure 委托之后执行 PostConfigure；未给定配置时仅注册默认值
    /// </summary>
    /// <typeparam name="TOptions">选项类型</typeparam>
    /// <param name="services">服务集合</param>
    /// <param name="configuration">配置（可选）</param>
    /// <returns>服务集合</returns>
    public static IServiceCollection AddConfigurableOptions<TOptions>(
        this IServiceCollection services,
        IConfiguration? configuration = null)
        where TOptions : class, IConfigurableOptions
    {
        var builder = services.AddOptions<TOptions>();
        if (configuration == null)
        {
            return services;
        }

        var name = typeof(TOptions).Name;
        var sectionName = name.EndsWith("Options", StringComparison.Ordinal) ? name[..^"Options".Length] : name;
        builder.Bind(configuration.GetSection(sectionName));

        // PostConfigure 总在所有 Configure 委托之后执行
        builder.PostConfigure(options =>
        {
            if (options is IConfigurableOptions<TOptions> configurable)
            {
                configurable.PostConfigure(options, configuration);
            }
        });

        return services;
    }
}
