using Microsoft.Extensions.Caching.Memory;

namespace SyleZo.Core.Caching;

/// <summary>
/// 基于 IMemoryCache 的进程内缓存
/// </summary>
/// <example>
/// <code>
/// services.AddMemoryCache().AddSingleton&lt;ICache, MemoryCacheStore&gt;();
/// </code>
/// </example>
public sealed class MemoryCacheStore(IMemoryCache memoryCache) : ICache
{
    /// <inheritdoc />
    public Task SetAsync<T>(string key, T value, TimeSpan expiry, CancellationToken cancellationToken = default)
    {
        memoryCache.Set(key, value, expiry);
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<T?> GetAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(memoryCache.TryGetValue(key, out T? value) ? value : default);
    }

    /// <inheritdoc />
    public Task RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        memoryCache.Remove(key);
        return Task.CompletedTask;
    }
}
