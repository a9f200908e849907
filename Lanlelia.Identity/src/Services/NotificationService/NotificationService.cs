/*
 * Delivers messages to users identified by Number, either as web push notifications to every
 * device stored for them or as one HTML email addressed to all of them. Push uses the VAPID key
 * pair held in this class with the WebPush library, and email uses SMTP settings loaded through
 * IConfigService<EmailConfig> with MailKit. Both paths log delivery errors instead of throwing, so
 * callers such as IdentityService carry on even when nothing was sent.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MailKit.Net.Smtp;
using MimeKit;
using MimeKit.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.Configuration.Services.ConfigService.Models;
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Services.NotificationService.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebPush;
using System;

namespace Lanlelia.Identity.Services.NotificationService
{
    public class NotificationService : INotificationService
    {
        private readonly IdentityDbContext _context;
        private readonly IConfigService<EmailConfig> _emailConf;
        private readonly ILogger<NotificationService> _logger;
        /// <summary>
        /// VAPID key pair sent with every push so that push services can identify the sender.
        /// </summary>
        private readonly string publicKey = "<vapid-public-key>";
        private readonly string privateKey = "<vapid-private-key>";

        public NotificationService(IdentityDbContext context, ILogger<NotificationService> logger, IConfigService<EmailConfig> emailConf)
        {
            _context = context;
            _logger = logger;
            _emailConf = emailConf;
        }

        public async Task PushNotificationAsync(IEnumerable<string> userNumbers, string subject, string content, string link)
        {
            // Contains becomes a SQL IN over the given numbers; a number with no stored device
            // adds nothing, and an empty result sends nothing.
            var devices = await _context.Devices.Where(d => userNumbers.Contains(d.UserNumber)).ToListAsync();
            if (devices.Count > 0)
            {
                // The payload is built once and serialized with camelCase names, giving the keys
                // subject, content and link.
                string payload = JsonConvert.SerializeObject(new PushModel()
                {
                    Subject = subject,
                    Content = content,
                    Link = link
                }, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });
                foreach (var device in devices)
                {
                    PushSubscription pushSubscription = new PushSubscription(device.Endpoint, device.P256dh, device.Auth);
                    VapidDetails vapidDetails = new VapidDetails("mailto:example@example.com", publicKey, privateKey);
                    using var webPushClient = new WebPushClient();

                    try
                    {
                        // Each device has its own try, so a failing subscription is logged and the
                        // remaining devices are still sent to.
                        webPushClient.SendNotification(pushSubscription, payload, vapidDetails);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error on send notification");
                    }
                }
            }
        }

        public async Task SendEmailAsync(IEnumerable<string> userNumbers, string subject, string content)
        {
            // Without stored email config nothing is sent and only an error is logged.
            var emailConfig = await _emailConf.GetConfig();
            if(emailConfig != null)
            {
                var userReceiveEmails = await _context.Users.Where(x => userNumbers.Contains(x.Number)).ToListAsync();
                var emailMessage = new MimeMessage();
                emailMessage.From.Add(new MailboxAddress(emailConfig.From, emailConfig.UserName));
                // Addresses come from the matched users' Email with an empty display name, a
                // number with no user is dropped, and all recipients share one message.
                emailMessage.To.AddRange(userReceiveEmails.Select(e => new MailboxAddress(string.Empty, e.Email)));
                emailMessage.Subject = subject;
                emailMessage.Body = new TextPart(TextFormat.Html)
                {
                    Text = content
                };

                using (var client = new SmtpClient())
                {
                    try
                    {
                        // The third argument asks for SSL from the start of the connection.
                        await client.ConnectAsync(emailConfig.SmtpServer, emailConfig.Port, true);
                        // Removing XOAUTH2 keeps MailKit from choosing OAuth, so the user name and
                        // password below are used.
                        client.AuthenticationMechanisms.Remove("XOAUTH2");
                        client.Authenticate(emailConfig.UserName, emailConfig.Password);
                        await client.SendAsync(emailMessage);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error on send email");
                    }
                    finally
                    {
                        // Disconnect runs in finally, so it also runs after a failed connect or
                        // send.
                        await client.DisconnectAsync(true);
                        client.Dispose();
                    }
                }
            }
            else
            {
                _logger.LogError("Email config is not set");
            }
        }
    }
}
