// Stand-in SMTP server for trying and testing the SMTP sender, not a mail server: it accepts every
// message on 127.0.0.1, prints its sender, recipients and subject and saves it as an .eml file.
using System.Buffers;
using System.Net;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace SmtpSink;

/// <summary>
/// 本机 SMTP 接收端：给定用户名和密码时要求 AUTH（PLAIN、LOGIN，无 TLS），只接受这组凭据
/// </summary>
public sealed class SmtpSinkServer(int port, string outputDirectory, string? userName = null, string? password = null)
    : MessageStore, IUserAuthenticator
{
    /// <summary>
    /// 运行服务器，直到取消
    /// </summary>
    public Task RunAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(outputDirectory);
        var requireAuth = userName != null;
        var options = new SmtpServerOptionsBuilder()
            .ServerName("localhost")
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port))
                .AllowUnsecureAuthentication(requireAuth)
                .AuthenticationRequired(requireAuth))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add((IMessageStore)this);
        if (requireAuth)
        {
            services.Add((IUserAuthenticator)this);
        }

        return new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task<bool> AuthenticateAsync(ISessionContext context, string user, string pass, CancellationToken cancellationToken)
    {
        return Task.FromResult(user == userName && pass == password);
    }

    /// <inheritdoc />
    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
        ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var message = await MimeMessage.LoadAsync(new MemoryStream(buffer.ToArray()), cancellationToken);
        var from = $"{transaction.From.User}@{transaction.From.Host}";
        var to = string.Join(", ", transaction.To.Select(m => $"{m.User}@{m.Host}"));

        // 像投递代理一样记下信封地址（密送收件人只出现在信封中）
        message.Headers.Insert(0, "X-Envelope-To", to);
        message.Headers.Insert(0, "X-Envelope-From", from);
        var path = Path.Combine(outputDirectory, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
        await message.WriteToAsync(path, cancellationToken);

        Console.WriteLine($"Received from {from} to {to}: {message.Subject} -> {path}");
        return SmtpResponse.Ok;
    }
}
