namespace SyleZo.Core.Captcha;

/// <summary>
/// 验证码服务接口
/// <para>
/// 默认实现为基于 Lazy.Captcha 的图片验证码，生成验证码图片和对应代码，
/// 并通过 ICache 缓存验证码代码用于后续校验。
/// </para>
/// </summary>
/// <example>
/// <code>
/// // 生成验证码
/// var result = await _captchaService.GenerateAsync(captchaId);
/// // result.Base64 → 嵌入 &lt;img src="data:image/png;base64,xxx" /&gt;
///
/// // 前端提交时校验
/// var isValid = await _captchaService.VerifyAsync(captchaId, userInput);
/// </code>
/// </example>
public interface ICaptchaService
{
    /// <summary>
    /// 生成验证码图片
    /// </summary>
    /// <param name="captchaId">验证码标识（每次请求需不同，避免冲突）</param>
    /// <param name="expirySeconds">过期时间（秒），null 使用配置默认值</param>
    /// <param name="cancellationToken">取消标记</param>
    /// <returns>验证码生成结果（含 Base64 图片和过期时间）</returns>
    Task<CaptchaResult> GenerateAsync(
        string captchaId,
        int? expirySeconds = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 校验验证码
    /// </summary>
    /// <param name="captchaId">验证码标识（与生成时传入的一致）</param>
    /// <param name="code">用户输入的验证码文本</param>
    /// <param name="destroyOnSuccess">校验成功后是否销毁（防止重复使用），默认 true</param>
    /// <param name="cancellationToken">取消标记</param>
    /// <returns>true = 校验成功，false = 验证码不存在或不匹配</returns>
    Task<bool> VerifyAsync(
        string captchaId,
        string code,
        bool destroyOnSuccess = true,
        CancellationToken cancellationToken = default);
}
