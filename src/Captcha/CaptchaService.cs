/*
 * Issues image captchas and later checks the typed answer, keeping only the answer code in ICache
 * under a prefixed key with a time-to-live. GenerateAsync gets an image and code from the captcha
 * library, stores the code under "{StorageKeyPrefix}:{captchaId}" and returns the image with the
 * TTL it used. VerifyAsync reads the same key, treats a missing or empty entry as expired,
 * compares using the configured case rule, and removes the entry on a mismatch and, by default, on
 * success. A captchaId must therefore go through GenerateAsync before VerifyAsync.
 */
using Lazy.Captcha.Core;
using Microsoft.Extensions.Options;
using SyleZo.Core.Caching;
using SyleZo.Core.Logging;

namespace SyleZo.Core.Captcha;

/// <summary>
/// 验证码服务实现（Lazy.Captcha + ICache）
/// </summary>
internal sealed class CaptchaService : ICaptchaService
{
    private readonly ICaptcha _captcha;
    private readonly ICache _cache;
    private readonly CaptchaOptions _options;

    public CaptchaService(ICaptcha captcha, ICache cache, IOptions<CaptchaOptions> options)
    {
        _captcha = captcha ?? throw new ArgumentNullException(nameof(captcha));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
    }

    /// <inheritdoc />
    public async Task<CaptchaResult> GenerateAsync(
        string captchaId,
        int? expirySeconds = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(captchaId);

        // An explicit expirySeconds wins over the option with no range check, so null with an
        // option of 300 gives a 300 second TTL.
        var ttl = expirySeconds ?? _options.ExpirySeconds;

        var data = _captcha.Generate(captchaId);
        var cacheKey = GetCacheKey(captchaId);

        // Only the code text is cached; the image goes back to the caller and is never stored.
        await _cache.SetAsync(cacheKey, data.Code,
            TimeSpan.FromSeconds(ttl),
            cancellationToken);

        Log.Debug("[Captcha] 生成验证码: Id={CaptchaId}, TTL={Ttl}s",
            captchaId, ttl);

        // The returned Id is the one on the generated data, while the cache entry is keyed by the
        // captchaId argument.
        return new CaptchaResult(data.Id, data.Base64, ttl);
    }

    /// <inheritdoc />
    public async Task<bool> VerifyAsync(
        string captchaId,
        string code,
        bool destroyOnSuccess = true,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(captchaId);
        ArgumentException.ThrowIfNullOrWhiteSpace(code);

        var cacheKey = GetCacheKey(captchaId);
        // A null and an empty cached value both count as a missing or expired captcha.
        var cachedCode = await _cache.GetAsync<string?>(cacheKey, cancellationToken);

        if (string.IsNullOrEmpty(cachedCode))
        {
            Log.Debug("[Captcha] 校验失败：验证码不存在或已过期, Id={CaptchaId}",
                captchaId);
            return false;
        }

        // With IgnoreCase, a cached "aB3k" matches the input "AB3K"; without it, only the exact
        // casing matches.
        var isMatch = _options.IgnoreCase
            ? string.Equals(cachedCode, code, StringComparison.OrdinalIgnoreCase)
            : string.Equals(cachedCode, code, StringComparison.Ordinal);

        // A mismatch removes the entry, so each drawn code allows a single guess and a new captcha
        // must be generated.
        if (!isMatch)
        {
            await _cache.RemoveAsync(cacheKey, cancellationToken);
            Log.Debug("[Captcha] 校验失败：验证码不匹配, Id={CaptchaId}",
                captchaId);
            return false;
        }

        // Keeping the entry lets the same code pass again until its TTL runs out.
        if (destroyOnSuccess)
        {
            await _cache.RemoveAsync(cacheKey, cancellationToken);
            Log.Debug("[Captcha] 验证码校验通过并已销毁: Id={CaptchaId}",
                captchaId);
        }
        else
        {
            Log.Debug("[Captcha] 验证码校验通过（未销毁）: Id={CaptchaId}",
                captchaId);
        }

        return true;
    }

    /// <summary>
    /// For example, a prefix "captcha" and an id "abc" give the key "captcha:abc".
    /// </summary>
    private string GetCacheKey(string captchaId)
    {
        return $"{_options.StorageKeyPrefix}:{captchaId}";
    }
}
