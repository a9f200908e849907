/*
 * Grants and revokes staff roles and lists them; Check reads the signed-in user from the current
 * request in the accessor, so a request must be set first.
 */
using Lanlelia.Bidding.Services.ModeratorService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.ModeratorService
{
    public interface IBiddingModeratorService
    {
        Task<IEnumerable<BiddingModeratorModel>> GetModerators();
        Task<bool> Check(string role);
        Task<bool> Create(string userNumber, string role);
        Task<bool> Remove(string userNumber, string role);
    }
}
