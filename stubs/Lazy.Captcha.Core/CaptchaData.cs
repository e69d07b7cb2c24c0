// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
namespace Lazy.Captcha.Core;

/// <summary>
/// 一次生成的验证码：标识、代码与 PNG 图片（Base64）
/// </summary>
public sealed record CaptchaData(string Id, string Code, string Base64);
