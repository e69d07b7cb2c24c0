/*
 * Registers the captcha services. SDK options are bound from the Captcha configuration, or from
 * nothing when no configuration is given, and can then be adjusted in code. A bridge copies them
 * into the Lazy.Captcha.Core options when those options are first resolved. Because the bridge
 * reads the SDK options only at that point, every configuration of the SDK options registered in
 * the container shows up in the generated captchas. An ICaptchaService implementation is added
 * only when none is registered yet.
 */
using SyleZo.Core.Configuration.Extensions;
using Lazy.Captcha.Core.Generator;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;

namespace SyleZo.Core.Captcha;

/// <summary>
/// 验证码服务注册扩展
/// </summary>
public static class CaptchaExtensions
{
    /// <summary>
    /// 注册验证码服务
    /// </summary>
    /// <param name="services">服务集合</param>
    /// <param name="configuration">配置（可选，用于从配置文件加载设置）</param>
    /// <param name="configure">配置选项（可选，用于在代码中配置）</param>
    /// <returns>服务集合</returns>
    public static IServiceCollection AddSyleZoCaptcha(
        this IServiceCollection services,
        IConfiguration? configuration = null,
        Action<CaptchaOptions>? configure = null)
    {
        if (configuration != null)
        {
            services.AddConfigurableOptions<CaptchaOptions>(configuration);
        }
        else
        {
            services.AddConfigurableOptions<CaptchaOptions>();
        }

        // Options configure actions run in registration order, so this code action runs after
        // anything registered above for the SDK options.
        if (configure != null)
        {
            services.Configure(configure);
        }

        // Lazy.Captcha.Core always receives a configuration object; without one an empty
        // configuration is built, so its values come from the bridge rather than from a file.
        IConfiguration cfg = configuration ?? new ConfigurationBuilder().Build();
        services.AddCaptcha(cfg, _ => { });

        // 将验证码配置在选项解析时桥接到 Lazy.Captcha.Core
        services.AddSingleton<IConfigureOptions<Lazy.Captcha.Core.CaptchaOptions>, CaptchaOptionsBridge>();

        // TryAdd keeps any ICaptchaService registered earlier, so an application can replace
        // CaptchaService by registering its own first.
        services.TryAddScoped<ICaptchaService, CaptchaService>();

        Logging.Log.Information("[Captcha] 验证码服务已注册（配置在选项解析时从 Captcha 节点同步到 Lazy.Captcha.Core）");

        return services;
    }

    /// <summary>
    /// 将配置中的验证码类型名称解析为 Lazy.Captcha.Core 的 CaptchaType（无法识别时使用默认类型）
    /// </summary>
    private static CaptchaType ParseCaptchaType(string type)
    {
        // Unrecognised names fall back to DEFAULT: "default" matches whatever its case, while a
        // misspelled name quietly yields DEFAULT.
        return Enum.TryParse<CaptchaType>(type, ignoreCase: true, out var captchaType)
            ? captchaType
            : CaptchaType.DEFAULT;
    }

    /// <summary>
    /// 延迟绑定：从 SDK 的 CaptchaOptions 同步到 Lazy.Captcha.Core.CaptchaOptions
    /// </summary>
    private sealed class CaptchaOptionsBridge : IConfigureOptions<Lazy.Captcha.Core.CaptchaOptions>
    {
        private readonly IOptions<CaptchaOptions> _sdkOptions;

        public CaptchaOptionsBridge(IOptions<CaptchaOptions> sdkOptions) => _sdkOptions = sdkOptions;

        public void Configure(Lazy.Captcha.Core.CaptchaOptions options)
        {
            // Type, length, expiry, case handling and the image size and noise are copied; the
            // storage key prefix stays with the SDK, which caches the code itself.
            var sdk = _sdkOptions.Value;
            options.CaptchaType = ParseCaptchaType(sdk.Type);
            options.CodeLength = sdk.CodeLength;
            options.ExpirySeconds = sdk.ExpirySeconds;
            options.IgnoreCase = sdk.IgnoreCase;
            options.ImageOption.Width = sdk.Width;
            options.ImageOption.Height = sdk.Height;
            options.ImageOption.InterferenceLineCount = sdk.Noise;
        }
    }
}
