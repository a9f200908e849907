/*
 * Push message body that NotificationService serializes to camelCase JSON for each device.
 */
namespace Lanlelia.Identity.Services.NotificationService.Models
{
    public class PushModel
    {
        public string Subject { get; set; }
        public string Content { get; set; }
        public string Link { get; set; }
    }
}
