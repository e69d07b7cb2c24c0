// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
namespace Lazy.Captcha.Core.Generator;

/// <summary>
/// 验证码字符类型
/// </summary>
public enum CaptchaType
{
    /// <summary>
    /// 字母与数字
    /// </summary>
    DEFAULT,

    /// <summary>
    /// 纯数字
    /// </summary>
    NUMBER
}
