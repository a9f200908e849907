/*
 * Keeps moderator assignments as (UserNumber, Role) rows in the bidding database, while names and
 * user existence come from the separate IUserService. GetModerators joins the two sources in
 * memory. Check tests whether the current request's user holds a given role. Create and Remove
 * first confirm that the user number exists in the user service, then add or delete the exact
 * pair. A user may hold several roles, one row each.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.ModeratorService.Models;
using Lanlelia.Identity.Service.UserService;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
namespace Lanlelia.Bidding.Services.ModeratorService
{
    public class BiddingModeratorService : IBiddingModeratorService
    {
        private readonly BiddingDbContext _context;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUserService _userSer;
        public BiddingModeratorService(BiddingDbContext context, IHttpContextAccessor httpContextAccessor, IUserService userSer)
        {
            _context = context;
            _userSer = userSer;
            _httpContextAccessor = httpContextAccessor;
        }
        public async Task<IEnumerable<BiddingModeratorModel>> GetModerators()
        {
            var result = new List<BiddingModeratorModel>();
            var moderators = await _context.Moderators.ToListAsync();
            // The whole user list is loaded once, and each moderator is then matched against it in
            // memory.
            var users = await _userSer.GetAllUser(true);
            foreach (var moderator in moderators)
            {
                var user = users.FirstOrDefault(x => x.Number == moderator.UserNumber);
                result.Add(new BiddingModeratorModel
                {
                    UserNumber = moderator.UserNumber,
                    FullName = user == null ? "" : user.FullName,
                    Role = moderator.Role
                });
            }
            return result.ToList();
        }
        public async Task<bool> Check(string role)
        {
            // The Name claim is taken to be the user number. Without a Name claim, FirstOrDefault
            // yields null and reading Value throws.
            var userNumber = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Name).Value;
            return await _context.Moderators.AnyAsync(x => x.UserNumber == userNumber && x.Role == role);
        }
        public async Task<bool> Create(string userNumber, string role)
        {
            // The full user list is fetched, then filtered here, on every call.
            var user = (await _userSer.GetAllUser(false)).FirstOrDefault(x => x.Number == userNumber);
            if(user == null)
            {
                return false;
            }
            // This refuses a second identical (user, role) pair. The same user with a different
            // role is allowed.
            var exist = await _context.Moderators.FirstOrDefaultAsync(x => x.UserNumber == userNumber && x.Role == role);
            if(exist != null)
            {
                return false;
            }
            _context.Moderators.Add(new BiddingModerator { UserNumber = userNumber, Role = role });
            await _context.SaveChangesAsync();
            // The count returned by SaveChangesAsync is not inspected; true means the save
            // completed without throwing.
            return true;
        }
        public async Task<bool> Remove(string userNumber, string role)
        {
            var user = (await _userSer.GetAllUser(false)).FirstOrDefault(x => x.Number == userNumber);
            if (user == null)
            {
                return false;
            }
            // Returns false both for an unknown user and for a pair that does not exist, so
            // callers cannot tell the two apart.
            var exist = await _context.Moderators.FirstOrDefaultAsync(x => x.UserNumber == userNumber && x.Role == role);
            if(exist == null)
            {
                return false;
            }
            _context.Moderators.Remove(exist);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
