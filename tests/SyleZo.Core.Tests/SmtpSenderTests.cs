/*
 * Integration tests that run the sender from AddMailKitEmailSender against a local SMTP sink
 * server. The sink writes each accepted message as a .eml file into a temporary folder, and
 * Received reads those files back to check headers and bodies. xUnit builds a new class instance
 * per test, so each test gets its own port, folder and server, and Dispose tears them down.
 * Failures are checked through the returned result objects rather than through exceptions.
 */
using System.Net;
using System.Net.Sockets;
using MailKit.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using SmtpSink;
using SyleZo.Core.Email;

namespace SyleZo.Core.Tests;

public sealed class SmtpSenderTests : IDisposable
{
    /// <summary>
    /// The folder also holds the attachment source file in the first test. Received filters on
    /// *.eml, so that file is not counted as mail.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("sink").FullName;
    private readonly CancellationTokenSource _stop = new();
    private readonly int _port = FreePort();

    public SmtpSenderTests()
    {
        // The server is started without awaiting it and is stopped through _stop. The credentials
        // here must match the defaults in Sender, or authentication fails.
        _ = new SmtpSinkServer(_port, _folder, "mailer", "pa55").RunAsync(_stop.Token);
    }

    public void Dispose()
    {
        _stop.Cancel();
        // Removes the folder recursively, including every written .eml file.
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Binding to port 0 makes the OS pick an unused port, which is then released. The port is not
    /// reserved afterwards. The refused-connection test relies on a second such port having no
    /// listener.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Overrides are applied after the defaults, so a matching key replaces the default value.
    /// </summary>
    private IEmailSender Sender(params (string Key, string? Value)[] overrides)
    {
        var values = new Dictionary<string, string?>
        {
            ["Smtp:Host"] = "127.0.0.1", ["Smtp:Port"] = _port.ToString(), ["Smtp:UserName"] = "mailer",
            ["Smtp:Password"] = "pa55", ["Smtp:FromAddress"] = "noreply@example.com"
        };
        foreach (var (key, value) in overrides)
        {
            values[key] = value;
        }

        // A real service container is built, so each test also exercises how the registration
        // binds the Smtp configuration section.
        return new ServiceCollection().AddMailKitEmailSender(new ConfigurationBuilder().AddInMemoryCollection(values).Build())
            .BuildServiceProvider().GetRequiredService<IEmailSender>();
    }

    /// <summary>
    /// Sorting file names keeps the result order stable.
    /// </summary>
    private MimeMessage[] Received() => Directory.GetFiles(_folder, "*.eml").Order().Select(f => MimeMessage.Load(f)).ToArray();

    [Fact]
    public async Task Send_DeliversAllPartsToServer()
    {
        var file = Path.Combine(_folder, "report.pdf");
        await File.WriteAllBytesAsync(file, [1, 2, 3]);
        var message = EmailMessage.Create("to@example.com", "Report", "<b>Hello</b>")
            .AddCc("cc@example.com").AddBcc("bcc@example.com").SetReplyTo("reply@example.com");
        message.From = new EmailAddress("boss@example.com");
        message.Attachments.Add(await EmailAttachment.FromFileAsync(file));

        // High priority is expected to appear as the X-Priority header.
        var result = await Sender().SendAsync(message, EmailPriority.High);

        Assert.True(result.Success, result.ErrorMessage);
        var mail = Assert.Single(Received());
        Assert.Equal("boss@example.com", mail.From.Mailboxes.Single().Address);
        Assert.Equal("to@example.com", mail.To.Mailboxes.Single().Address);
        Assert.Equal("cc@example.com", mail.Cc.Mailboxes.Single().Address);
        // The Bcc header is stripped from the delivered message. The sink's X-Envelope-To header
        // shows the bcc recipient was still sent in the envelope.
        Assert.Empty(mail.Bcc);
        Assert.Contains("bcc@example.com", mail.Headers["X-Envelope-To"]);
        Assert.Equal("reply@example.com", mail.ReplyTo.Mailboxes.Single().Address);
        Assert.Equal("Report", mail.Subject);
        Assert.Equal(XMessagePriority.High, mail.XPriority);
        Assert.Equal("<b>Hello</b>", mail.HtmlBody);
        var attachment = Assert.IsType<MimePart>(Assert.Single(mail.Attachments));
        Assert.Equal(("report.pdf", "application/pdf"), (attachment.FileName, attachment.ContentType.MimeType));
    }

    [Fact]
    public async Task Send_WithoutFromUsesConfiguredFromAddressAndPlainText()
    {
        // No From is set, so the configured FromAddress must be used, and isHtml false must give a
        // text body only.
        var result = await Sender().SendAsync(EmailMessage.Create("to@example.com", "Plain", "text", isHtml: false));

        Assert.True(result.Success, result.ErrorMessage);
        var mail = Assert.Single(Received());
        Assert.Equal("noreply@example.com", mail.From.Mailboxes.Single().Address);
        // Trim allows for a trailing line break added in transit.
        Assert.Equal("text", mail.TextBody.Trim());
        Assert.Null(mail.HtmlBody);
    }

    [Fact]
    public async Task Send_FailuresGiveFailedResults()
    {
        var message = EmailMessage.Create("to@example.com", "s", "b");

        // The MailKit AuthenticationException is captured in the result under SendFailed, not
        // thrown.
        var wrongPassword = await Sender(("Smtp:Password", "wrong")).SendAsync(message);
        Assert.Equal(EmailErrorCode.SendFailed, wrongPassword.ErrorCode);
        Assert.IsType<AuthenticationException>(wrongPassword.Exception);
        Assert.StartsWith("邮件发送失败: ", wrongPassword.ErrorMessage);

        // Nothing listens on a fresh free port, so the connection fails. IsAssignableFrom also
        // accepts SocketException subclasses.
        var refused = await Sender(("Smtp:Port", FreePort().ToString())).SendAsync(message);
        Assert.Equal(EmailErrorCode.SendFailed, refused.ErrorCode);
        Assert.IsAssignableFrom<SocketException>(refused.Exception);

        // Enabled=false short-circuits with its own code before any connection.
        var disabled = await Sender(("Smtp:Enabled", "false")).SendAsync(message);
        Assert.Equal((EmailErrorCode.EmailServiceDisabled, "邮件服务未启用"), (disabled.ErrorCode!.Value, disabled.ErrorMessage));

        var noHost = await Sender(("Smtp:Host", "")).SendAsync(message);
        Assert.Equal(EmailErrorCode.SmtpHostNotConfigured, noHost.ErrorCode);

        // A validation failure comes back as a failed result with the validator's text.
        var invalid = await Sender().SendAsync(EmailMessage.Create("to@example.com", "", "b"));
        Assert.Equal((false, "邮件主题不能为空"), (invalid.Success, invalid.ErrorMessage));
        // None of the five attempts reached the sink.
        Assert.Empty(Received());
    }

    [Fact]
    public async Task SendBatch_ReportsEachFailure()
    {
        // The batch keeps going past the invalid middle message.
        var result = await Sender().SendBatchAsync(
        [
            EmailMessage.Create("a@example.com", "1", "b"),
            EmailMessage.Create("bad", "2", "b"),
            EmailMessage.Create("c@example.com", "3", "b")
        ]);

        Assert.Equal((3, 2, 1), (result.TotalCount, result.SuccessCount, result.FailedCount));
        var failure = Assert.Single(result.Failures);
        // Index is the zero-based position in the batch, and Recipient is the To address.
        Assert.Equal((1, "bad", "邮件地址格式无效: bad"), (failure.Index, failure.Recipient, failure.ErrorMessage));
        // Subjects are sorted, so the check does not depend on delivery order.
        Assert.Equal(["1", "3"], Received().Select(m => m.Subject).Order());
    }
}
