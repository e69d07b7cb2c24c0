// Stand-in for Lazy.Captcha.Core (not served by any registry here): draws the code with SkiaSharp.
using System.Security.Cryptography;
using Lazy.Captcha.Core.Generator;
using Microsoft.Extensions.Options;
using SkiaSharp;

namespace Lazy.Captcha.Core;

/// <summary>
/// 以 SkiaSharp 绘制 PNG 的验证码生成器
/// </summary>
public sealed class ImageCaptcha(IOptions<CaptchaOptions> options) : ICaptcha
{
    private const string Digits = "0123456789";
    private const string LettersAndDigits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <inheritdoc />
    public CaptchaData Generate(string captchaId)
    {
        var opts = options.Value;
        var chars = opts.CaptchaType == CaptchaType.NUMBER ? Digits : LettersAndDigits;
        var code = RandomNumberGenerator.GetString(chars, opts.CodeLength);
        return new CaptchaData(captchaId, code, Convert.ToBase64String(Draw(code, opts.ImageOption)));
    }

    private static byte[] Draw(string code, CaptchaImageOption image)
    {
        using var bitmap = new SKBitmap(image.Width, image.Height);
        using var canvas = new SKCanvas(bitmap);
        canvas.Clear(SKColors.White);

        using var font = new SKFont(SKTypeface.Default, image.Height * 0.7f);
        using var textPaint = new SKPaint { IsAntialias = true, Color = SKColors.DarkBlue };
        var step = (float)image.Width / (code.Length + 1);
        for (var i = 0; i < code.Length; i++)
        {
            canvas.DrawText(code[i].ToString(), step * (i + 0.6f), image.Height * 0.75f, font, textPaint);
        }

        using var linePaint = new SKPaint { IsAntialias = true, StrokeWidth = 1.5f };
        for (var i = 0; i < image.InterferenceLineCount; i++)
        {
            linePaint.Color = new SKColor((byte)Random.Shared.Next(256), (byte)Random.Shared.Next(256), (byte)Random.Shared.Next(256));
            canvas.DrawLine(Random.Shared.Next(image.Width), Random.Shared.Next(image.Height),
                Random.Shared.Next(image.Width), Random.Shared.Next(image.Height), linePaint);
        }

        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
