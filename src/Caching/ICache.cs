namespace SyleZo.Core.Caching;

/// <summary>
/// 缓存接口
/// </summary>
public interface ICache
{
    /// <summary>
    /// 写入缓存，在过期时间后失效
    /// </summary>
    Task SetAsync<T>(string key, T value, TimeSpan expiry, CancellationToken cancellationToken = default);

    /// <summary>
    /// 读取缓存，不存在或已过期时返回 default
    /// </summary>
    Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// 移除缓存
    /// </summary>
    Task RemoveAsync(string key, CancellationToken cancellationToken = default);
}
