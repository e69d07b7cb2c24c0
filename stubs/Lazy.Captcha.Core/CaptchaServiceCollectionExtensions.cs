// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
using Lazy.Captcha.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// 验证码生成器注册扩展
/// </summary>
public static class CaptchaServiceCollectionExtensions
{
    /// <summary>
    /// 注册验证码生成器并应用选项
    /// </summary>
    public static IServiceCollection AddCaptcha(this IServiceCollection services, IConfiguration configuration, Action<CaptchaOptions> optionsAction)
    {
        services.Configure(optionsAction);
        services.TryAddSingleton<ICaptcha, ImageCaptcha>();
        return services;
    }
}
