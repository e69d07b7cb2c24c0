using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using SyleZo.Core.Email;

namespace SyleZo.Core.Tests;

public class EmailSenderTests
{
    private static IConfiguration Config(params (string Key, string? Value)[] values) =>
        new ConfigurationBuilder().AddInMemoryCollection(values.Select(v => new KeyValuePair<string, string?>(v.Key, v.Value))).Build();

    [Fact]
    public async Task NullSender_ReportsEverythingSent()
    {
        var sender = new ServiceCollection().AddNullEmailSender().AddMailKitEmailSender()
            .BuildServiceProvider().GetRequiredService<IEmailSender>();

        Assert.IsType<NullEmailSender>(sender);
        Assert.True((await sender.SendAsync(new EmailMessage(), EmailPriority.High)).Success);
        var batch = await sender.SendBatchAsync([new EmailMessage(), EmailMessage.Create("bad", "", "")]);
        Assert.Equal((2, 2, 0), (batch.TotalCount, batch.SuccessCount, batch.FailedCount));
    }

    [Fact]
    public async Task NullSender_SimulatedDelayIsCancellable()
    {
        var sender = new NullEmailSender(new NullEmailSenderOptions { SimulateDelay = true, SimulatedDelayMs = 10_000 });
        using var cts = new CancellationTokenSource(100);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => sender.SendAsync(new EmailMessage(), cts.Token));
        var batch = await sender.SendBatchAsync([EmailMessage.Create("a@example.com", "s", "b"), new EmailMessage()], cts.Token);
        Assert.Equal((2, 0, 0), (batch.TotalCount, batch.SuccessCount, batch.FailedCount));
    }

    [Fact]
    public async Task HealthCheck_ReportsSettingsWithoutCredentials()
    {
        var configuration = Config(("Smtp:Host", "smtp.example.com"), ("Smtp:Port", "587"), ("Smtp:EnableSsl", "true"),
            ("Smtp:UserName", "user"), ("Smtp:Password", "secret"), ("Smtp:MaxSendPerMinute", "60"));
        var services = new ServiceCollection().AddLogging().AddMailKitEmailSender(configuration);
        services.AddHealthChecks().AddEmailHealthCheck();

        var report = await services.BuildServiceProvider().GetRequiredService<HealthCheckService>().CheckHealthAsync();

        var entry = report.Entries["email"];
        Assert.Equal(HealthStatus.Healthy, entry.Status);
        Assert.Equal("smtp.example.com", entry.Data["host"]);
        Assert.Equal(587, entry.Data["port"]);
        Assert.Equal(true, entry.Data["enableSsl"]);
        Assert.Equal(false, entry.Data["enableRetry"]);
        Assert.Equal(60, entry.Data["maxSendPerMinute"]);
        Assert.DoesNotContain("secret", entry.Data.Values.Select(v => v.ToString()));
        Assert.DoesNotContain("user", entry.Data.Values.Select(v => v.ToString()));
    }

    [Theory]
    [InlineData("false", "smtp.example.com", "邮件服务未启用")]
    [InlineData("true", "", "SMTP 主机未配置")]
    public async Task HealthCheck_UnhealthyWhenDisabledOrWithoutHost(string enabled, string host, string description)
    {
        var configuration = Config(("Smtp:Enabled", enabled), ("Smtp:Host", host));
        var check = new EmailHealthCheck(new ServiceCollection().AddMailKitEmailSender(configuration)
            .BuildServiceProvider().GetRequiredService<IOptions<SmtpOptions>>());

        var result = await check.CheckHealthAsync(new HealthCheckContext());

        Assert.Equal(HealthStatus.Unhealthy, result.Status);
        Assert.Equal(description, result.Description);
    }

    [Fact]
    public void SmtpOptions_PostConfigureCorrectsValuesAndTakesPasswordSecret()
    {
        var configuration = Config(("Smtp:Host", "h"), ("Smtp:Password", "bound"), ("Smtp__Password", "secret"),
            ("Smtp:TimeoutSeconds", "0"), ("Smtp:ConnectTimeoutSeconds", "-1"), ("Smtp:RetryCount", "-2"),
            ("Smtp:RetryIntervalMs", "0"));
        var options = new ServiceCollection().AddMailKitEmailSender(configuration, o => o.Port = 70000)
            .BuildServiceProvider().GetRequiredService<IOptions<SmtpOptions>>().Value;

        Assert.Equal(("h", "secret", 25), (options.Host, options.Password, options.Port));
        Assert.Equal((30, 30), (options.TimeoutSeconds, options.ConnectTimeoutSeconds));
        Assert.Equal((3, 0), (options.RetryCount, options.RetryIntervalMs));

        var bound = new ServiceCollection().AddMailKitEmailSender(Config(("Smtp:Password", "bound"), ("Smtp:Port", "2525")))
            .BuildServiceProvider().GetRequiredService<IOptions<SmtpOptions>>().Value;
        Assert.Equal(("bound", 2525), (bound.Password, bound.Port));
    }
}
