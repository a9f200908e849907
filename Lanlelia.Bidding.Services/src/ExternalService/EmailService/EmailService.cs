using Lanlelia.Configuration.Services.ConfigService.Models;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.ExternalService.EmailService
{
    /// <summary>
    /// Sends an HTML mail over SSL with the account's login. The callers send after their rows are
    /// committed, so a failed send is logged rather than thrown. With hideRecipients the
    /// recipients go in Bcc and do not see one another.
    /// </summary>
    public class EmailService : IEmailService
    {
        private readonly ILogger<EmailService> _logger;
        public EmailService(ILogger<EmailService> logger)
        {
            _logger = logger;
        }

        public async Task SendEmailAsync(EmailConfig config, IEnumerable<string> recipients, string subject, string content, bool hideRecipients = false)
        {
            var emailMessage = new MimeMessage();
            emailMessage.From.Add(new MailboxAddress(config.From, config.UserName));
            (hideRecipients ? emailMessage.Bcc : emailMessage.To).AddRange(recipients.Select(x => new MailboxAddress(string.Empty, x)));
            emailMessage.Subject = subject;
            emailMessage.Body = new TextPart(TextFormat.Html) { Text = content };

            using var client = new SmtpClient();
            try
            {
                await client.ConnectAsync(config.SmtpServer, config.Port, true);
                client.AuthenticationMechanisms.Remove("XOAUTH2");
                await client.AuthenticateAsync(config.UserName, config.Password);
                await client.SendAsync(emailMessage);
                await client.DisconnectAsync(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error on send email");
            }
        }
    }
}
