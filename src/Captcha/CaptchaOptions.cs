using SyleZo.Core.Configuration;

namespace SyleZo.Core.Captcha;

/// <summary>
/// 验证码配置选项（SDK 默认值）
/// </summary>
public class CaptchaOptions : IConfigurableOptions, IConfigurableOptions<CaptchaOptions>
{
    /// <summary>
    /// 配置节点名称
    /// </summary>
    public const string SectionName = "Captcha";

    /// <inheritdoc />
    Type? IConfigurableOptions<CaptchaOptions>.ValidatorType => null;

    /// <summary>
    /// 验证码类型（Lazy.Captcha.Core 的 CaptchaType 名称，忽略大小写）
    /// </summary>
    public string Type { get; set; } = "DEFAULT";

    /// <summary>
    /// 验证码字符长度
    /// </summary>
    public int CodeLength { get; set; } = 4;

    /// <summary>
    /// 图片宽度
    /// </summary>
    public int Width { get; set; } = 130;

    /// <summary>
    /// 图片高度
    /// </summary>
    public int Height { get; set; } = 48;

    /// <summary>
    /// 验证码过期时间（秒）
    /// </summary>
    public int ExpirySeconds { get; set; } = 60;

    /// <summary>
    /// 缓存 Key 前缀
    /// </summary>
    public string StorageKeyPrefix { get; set; } = "captcha";

    /// <summary>
    /// 验证时忽略大小写
    /// </summary>
    public bool IgnoreCase { get; set; } = true;

    /// <summary>
    /// 噪点数量
    /// </summary>
    public int Noise { get; set; } = 3;
}
