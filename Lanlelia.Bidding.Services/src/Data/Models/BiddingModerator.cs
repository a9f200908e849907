/*
 * Grants a staff user number a role; the pair is the key.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class BiddingModerator
    {
        public string UserNumber { get; set; }
        public string Role { get; set; }
    }
}
