// Stand-in SMTP server for trying and testing the SMTP sender, not a mail server.
// Usage: SmtpSink [port=2525] [folder=mail] [userName password]
using SmtpSink;

var port = args.Length > 0 ? int.Parse(args[0]) : 2525;
var folder = args.Length > 1 ? args[1] : "mail";
var (userName, password) = args.Length > 3 ? (args[2], args[3]) : (null, null);

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
Console.WriteLine($"SMTP sink on 127.0.0.1:{port}, saving to {Path.GetFullPath(folder)}{(userName != null ? $", AUTH as {userName}" : "")}");
try
{
    await new SmtpSinkServer(port, folder, userName, password).RunAsync(stop.Token);
}
catch (OperationCanceledException)
{
}
