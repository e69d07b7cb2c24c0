// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
using Lazy.Captcha.Core.Generator;

namespace Lazy.Captcha.Core;

/// <summary>
/// 验证码生成选项
/// </summary>
public class CaptchaOptions
{
    /// <summary>
    /// 验证码字符类型
    /// </summary>
    public CaptchaType CaptchaType { get; set; } = CaptchaType.DEFAULT;

    /// <summary>
    /// 验证码字符长度
    /// </summary>
    public int CodeLength { get; set; } = 4;

    /// <summary>
    /// 过期时间（秒）
    /// </summary>
    public int ExpirySeconds { get; set; } = 60;

    /// <summary>
    /// 校验时忽略大小写
    /// </summary>
    public bool IgnoreCase { get; set; } = true;

    /// <summary>
    /// 图片选项
    /// </summary>
    public CaptchaImageOption ImageOption { get; set; } = new();
}
