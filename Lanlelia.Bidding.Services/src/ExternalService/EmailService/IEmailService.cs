/*
 * Sends a mail through the account in config; a BiddingEmailConfig can be passed as well, since it
 * derives from EmailConfig.
 */
using Lanlelia.Configuration.Services.ConfigService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.ExternalService.EmailService
{
    public interface IEmailService
    {
        Task SendEmailAsync(EmailConfig config, IEnumerable<string> recipients, string subject, string content, bool hideRecipients = false);
    }
}
