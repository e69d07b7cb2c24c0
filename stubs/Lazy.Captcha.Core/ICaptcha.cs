// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
namespace Lazy.Captcha.Core;

/// <summary>
/// 验证码生成器
/// </summary>
public interface ICaptcha
{
    /// <summary>
    /// 生成新的验证码及其图片
    /// </summary>
    CaptchaData Generate(string captchaId);
}
