/*
 * Moderator row for display: user number, role, resolved full name.
 */
namespace Lanlelia.Bidding.Services.ModeratorService.Models
{
    public class BiddingModeratorModel
    {
        public string UserNumber { get; set; }
        public string FullName { get; set; }
        public string Role { get; set; }
    }
}
