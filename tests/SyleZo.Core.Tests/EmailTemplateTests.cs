using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using SyleZo.Core.Email;

namespace SyleZo.Core.Tests;

public sealed class EmailTemplateTests : IDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("templates").FullName;

    public void Dispose() => Directory.Delete(_directory, true);

    private IEmailTemplateProvider Provider(bool hotReload) =>
        new ServiceCollection().AddFileEmailTemplateProvider(_directory, hotReload)
            .BuildServiceProvider().GetRequiredService<IEmailTemplateProvider>();

    private void Write(string id, string subject) => File.WriteAllText(Path.Combine(_directory, id + ".json"),
        $$"""{"subject": "{{subject}}", "BODY": "<p>Dear {name}, you owe {amount:F2}</p>", "fromAddress": "noreply@example.com", "FromName": "Shop", "cc": ["cc@example.com", " "], "bcc": ["bcc@example.com"]}""");

    [Fact]
    public async Task FileTemplate_LoadsAndCreatesRenderedMessage()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Write("welcome", "Welcome {name}");
        var provider = Provider(false);

        Assert.True(await provider.ExistsAsync("welcome"));
        var template = await provider.GetTemplateAsync("welcome");
        var message = template.CreateMessage("to@example.com", new() { ["name"] = "Ann", ["amount"] = 3.5m });

        Assert.Equal("welcome", template.Id);
        Assert.Equal("Welcome Ann", message.Subject);
        Assert.Equal("<p>Dear Ann, you owe 3.50</p>", message.Body);
        Assert.True(message.IsHtml);
        Assert.Equal("\"Shop\" <noreply@example.com>", message.From!.ToString());
        Assert.Equal(["cc@example.com"], message.Cc.Select(a => a.Address));
        Assert.Equal(["bcc@example.com"], message.Bcc.Select(a => a.Address));
        Assert.Equal(["to@example.com"], message.To.Select(a => a.Address));
    }

    [Fact]
    public async Task FileTemplate_MissingFileAndCache()
    {
        var provider = Provider(false);
        Assert.False(await provider.ExistsAsync("none"));
        Assert.Null(await provider.GetTemplateAsync("none"));

        Write("cached", "First");
        Assert.Equal("First", (await provider.GetTemplateAsync("cached")).Subject);
        Write("cached", "Second");
        Assert.Equal("First", (await provider.GetTemplateAsync("cached")).Subject);
    }

    [Fact]
    public async Task FileTemplate_HotReloadPicksUpEdit()
    {
        Write("live", "First");
        var provider = Provider(true);
        Assert.Equal("First", (await provider.GetTemplateAsync("live")).Subject);

        Write("live", "Second");
        var subject = "";
        for (var i = 0; i < 50 && subject != "Second"; i++)
        {
            await Task.Delay(100);
            subject = (await provider.GetTemplateAsync("live")).Subject;
        }

        Assert.Equal("Second", subject);

        // A second edit within the debounce interval, after a reload in between, is picked up too.
        await Task.Delay(300);
        Write("live", "Third");
        await Task.Delay(30);
        await provider.GetTemplateAsync("live");
        Write("live", "Fourth");
        for (var i = 0; i < 20 && subject != "Fourth"; i++)
        {
            await Task.Delay(100);
            subject = (await provider.GetTemplateAsync("live")).Subject;
        }

        Assert.Equal("Fourth", subject);
    }

    [Fact]
    public void Template_VariablesAndValidation()
    {
        var template = new EmailTemplate
        {
            Subject = "Hi {user.name}",
            Body = "{user.name} {total:N2} {code}",
            FromAddress = "bad",
            Cc = ["ok@example.com", "nope"],
            Bcc = ["also bad"]
        };

        Assert.Equal(["code", "total", "user.name"], template.ExtractVariables().Order());
        Assert.Equal(["code", "total"], template.ValidateVariables(new() { ["user"] = null }).Order());
        Assert.True(template.TryValidateVariables(new() { ["user"] = 1, ["total"] = 2, ["code"] = 3 }, out var missing));
        Assert.Empty(missing);

        var result = template.Validate();
        Assert.False(result.IsValid);
        Assert.Equal(["模板 ID 不能为空", "发件人地址格式无效: bad", "抄送地址格式无效: nope", "密送地址格式无效: also bad"], result.Errors);
    }
}
