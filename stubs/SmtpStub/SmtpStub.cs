// A stand-in for the mail server (an SMTP server over SSL with a login) that EmailService and
// NotificationService send through. It is not the real mail server: it hands the protocol on to the
// SmtpServer package, listens on localhost with implicit TLS, accepts any user name and password,
// and writes each message it receives, whole, as an .eml file into a folder. Each envelope
// recipient is written first as a Delivered-To header, as a mail server does on delivery, so that
// Bcc recipients can be read back too.
// Start: dotnet run --project stubs/SmtpStub -- [port, default 2465] [folder, default mail]
// The certificate comes from certs/ beside the program, made by make-cert.sh.
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlelia.Stubs.SmtpStub
{
    public static class SmtpStub
    {
        public static Task Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 2465;
            var folder = args.Length > 1 ? args[1] : "mail";
            Console.WriteLine($"SMTP stand-in on localhost:{port}, writing mail to {Path.GetFullPath(folder)}");
            return StartAsync(port, folder, CancellationToken.None);
        }

        public static Task StartAsync(int port, string folder, CancellationToken cancellationToken)
        {
            var certs = Path.Combine(AppContext.BaseDirectory, "certs");
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certs, "localhost.crt"), Path.Combine(certs, "localhost.key"));
            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).IsSecure(true).Certificate(certificate).AuthenticationRequired())
                .Build();
            var services = new ServiceProvider();
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            services.Add(new FolderMessageStore(folder));
            return new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
        }

        private class FolderMessageStore : MessageStore
        {
            private readonly string _folder;
            public FolderMessageStore(string folder)
            {
                _folder = folder;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                Directory.CreateDirectory(_folder);
                var path = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
                await using (var file = File.Create(path + ".part"))
                {
                    var delivered = string.Concat(transaction.To.Select(to => $"Delivered-To: {to.User}@{to.Host}\r\n"));
                    await file.WriteAsync(Encoding.ASCII.GetBytes(delivered), cancellationToken);
                    foreach (var segment in buffer)
                    {
                        await file.WriteAsync(segment, cancellationToken);
                    }
                }
                // Renamed when whole, so that a reader never sees half a message.
                File.Move(path + ".part", path + ".eml");
                return SmtpResponse.Ok;
            }
        }
    }
}
