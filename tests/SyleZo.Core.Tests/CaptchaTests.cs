using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using SyleZo.Core.Caching;
using SyleZo.Core.Captcha;

namespace SyleZo.Core.Tests;

public class CaptchaTests
{
    private static ServiceProvider Build(IConfiguration? configuration = null, Action<CaptchaOptions>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddMemoryCache().AddSingleton<ICache, MemoryCacheStore>();
        services.AddSyleZoCaptcha(configuration, configure);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task Generate_DrawsConfiguredPngAndCachesCode()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Captcha:Type"] = "number",
            ["Captcha:CodeLength"] = "5",
            ["Captcha:Width"] = "200",
            ["Captcha:Height"] = "60",
            ["Captcha:Noise"] = "6",
            ["Captcha:StorageKeyPrefix"] = "cap"
        }).Build();
        using var provider = Build(configuration);

        var result = await provider.GetRequiredService<ICaptchaService>().GenerateAsync("id1", 90);

        Assert.Equal("id1", result.Id);
        Assert.Equal(90, result.ExpirySeconds);
        Assert.StartsWith("data:image/png;base64,", result.ToDataUri());
        using var image = SKBitmap.Decode(Convert.FromBase64String(result.Base64));
        Assert.Equal((200, 60), (image.Width, image.Height));
        var code = await provider.GetRequiredService<ICache>().GetAsync<string>("cap:id1");
        Assert.Matches("^[0-9]{5}$", code);
    }

    [Fact]
    public async Task Generate_WithConfigureDelegate_UsesDefaultsAndLettersWithDigits()
    {
        using var provider = Build(configure: o => o.CodeLength = 40);

        var result = await provider.GetRequiredService<ICaptchaService>().GenerateAsync("id2");

        Assert.Equal(60, result.ExpirySeconds);
        using var image = SKBitmap.Decode(Convert.FromBase64String(result.Base64));
        Assert.Equal((130, 48), (image.Width, image.Height));
        Assert.Matches("^[A-Za-z0-9]{40}$", await provider.GetRequiredService<ICache>().GetAsync<string>("captcha:id2"));
    }

    [Fact]
    public async Task Verify_AcceptsDrawnCodeOnce()
    {
        using var provider = Build();
        var captcha = provider.GetRequiredService<ICaptchaService>();
        await captcha.GenerateAsync("id3");
        var code = await provider.GetRequiredService<ICache>().GetAsync<string>("captcha:id3");

        Assert.True(await captcha.VerifyAsync("id3", code!));
        Assert.False(await captcha.VerifyAsync("id3", code!));
    }

    [Fact]
    public async Task Verify_Rules()
    {
        using var provider = Build();
        var captcha = provider.GetRequiredService<ICaptchaService>();
        var cache = provider.GetRequiredService<ICache>();
        await cache.SetAsync("captcha:k", "AbC9", TimeSpan.FromMinutes(1));

        Assert.False(await captcha.VerifyAsync("k", "AbC8"));
        Assert.False(await captcha.VerifyAsync("k", "AbC9"));
        Assert.False(await captcha.VerifyAsync("unknown", "AbC9"));
        await cache.SetAsync("captcha:k", "AbC9", TimeSpan.FromMinutes(1));
        Assert.True(await captcha.VerifyAsync("k", "abc9", destroyOnSuccess: false));
        Assert.True(await captcha.VerifyAsync("k", "ABC9"));
        Assert.False(await captcha.VerifyAsync("k", "AbC9"));
        await Assert.ThrowsAnyAsync<ArgumentException>(() => captcha.VerifyAsync(" ", "x"));
        await Assert.ThrowsAnyAsync<ArgumentException>(() => captcha.VerifyAsync("k", ""));
        await Assert.ThrowsAnyAsync<ArgumentException>(() => captcha.GenerateAsync(""));
    }

    [Fact]
    public async Task Verify_IsCaseSensitiveWhenIgnoreCaseIsOff()
    {
        using var provider = Build(configure: o => o.IgnoreCase = false);
        var captcha = provider.GetRequiredService<ICaptchaService>();
        var cache = provider.GetRequiredService<ICache>();
        await cache.SetAsync("captcha:k", "AbC9", TimeSpan.FromMinutes(1));

        Assert.False(await captcha.VerifyAsync("k", "abc9"));
        await cache.SetAsync("captcha:k", "AbC9", TimeSpan.FromMinutes(1));
        Assert.True(await captcha.VerifyAsync("k", "AbC9"));
    }

    [Fact]
    public async Task Verify_FailsAfterExpiry()
    {
        using var provider = Build();
        var captcha = provider.GetRequiredService<ICaptchaService>();
        await captcha.GenerateAsync("e", expirySeconds: 1);
        var code = await provider.GetRequiredService<ICache>().GetAsync<string>("captcha:e");

        await Task.Delay(1200);

        Assert.False(await captcha.VerifyAsync("e", code!));
    }
}
