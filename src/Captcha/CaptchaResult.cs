namespace SyleZo.Core.Captcha;

/// <summary>
/// 验证码生成结果
/// </summary>
/// <param name="Id">验证码唯一标识（用于后续校验请求）</param>
/// <param name="Base64">Base64 编码的图片内容（可直接嵌入前端 &lt;img src="data:image/png;base64,..." /&gt;）</param>
/// <param name="ExpirySeconds">过期时间（秒）</param>
public sealed record CaptchaResult(string Id, string Base64, int ExpirySeconds)
{
    /// <summary>
    /// 返回可用于 &lt;img&gt; 标签的完整 data URI
    /// </summary>
    public string ToDataUri() => $"data:image/png;base64,{Base64}";
}
