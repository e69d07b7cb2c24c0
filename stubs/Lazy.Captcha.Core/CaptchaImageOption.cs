// Stand-in for Lazy.Captcha.Core (not served by any registry here): only what SyleZo.Core calls.
namespace Lazy.Captcha.Core;

/// <summary>
/// 验证码图片选项
/// </summary>
public class CaptchaImageOption
{
    /// <summary>
    /// 图片宽度
    /// </summary>
    public int Width { get; set; } = 130;

    /// <summary>
    /// 图片高度
    /// </summary>
    public int Height { get; set; } = 48;

    /// <summary>
    /// 干扰线数量
    /// </summary>
    public int InterferenceLineCount { get; set; } = 3;
}
