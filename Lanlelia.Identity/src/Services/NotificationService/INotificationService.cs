/*
 * Contract for messaging a set of users, named by their numbers, either by email or by push
 * notification, which also carries a link.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.NotificationService
{
    public interface INotificationService
    {
        Task SendEmailAsync(IEnumerable<string> userNumbers, string subject, string content);
        Task PushNotificationAsync(IEnumerable<string> userNumbers, string subject, string content, string link);
    }
}
