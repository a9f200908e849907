/*
 * Administers user records through IdentityDbContext: adding, listing, locking, unlocking,
 * password-resetting and deleting users, each found by its Number. Add, lock, unlock and reset
 * stamp LastChanged, which CustomCookieAuthenticationEvents compares with the cookie's claim, so
 * cookies issued before the change stop validating, and a deleted user fails that check too. The
 * bool-returning writes report success only when SaveChangesAsync writes at least one row, and an
 * unknown or already used number gives false without throwing. CheckAdmin reads the current
 * request's user through IHttpContextAccessor.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Service.UserService
{
    public class UserService : IUserService
    {
        private readonly IdentityDbContext _context;
        private readonly IHttpContextAccessor _httpContextAccessor;
        public UserService(IdentityDbContext context, IHttpContextAccessor httpContextAccessor)
        {
            _context = context;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<bool> AddUser(User user)
        {
            // Number acts as the unique key: if a user with this Number already exists, the method
            // returns false and writes nothing.
            if (_context.Users.FirstOrDefault(x => x.Number == user.Number) != null)
            {
                return false;
            }
            user.LastChanged = System.DateTime.Now;
            // Any password on the incoming user is overwritten, so every new account starts with
            // the same fixed password, stored hashed.
            user.Password = Encryption.HashPassword("CHANGE_ME_DEFAULT_PASSWORD");
            _context.Users.Add(user);
            // SaveChangesAsync returns the count of written rows, so zero means nothing was
            // stored.
            if (await _context.SaveChangesAsync() > 0)
            {
                return true;
            }
            return false;
        }

        public bool CheckAdmin()
        {
            // Admin means the signed-in user's Name claim, which holds the user Number, equals
            // "0"; this relies on the request carrying a Name claim.
            if(_httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Name).Value == "0")
            {
                return true;
            }
            return false;
        }

        public async Task<bool> DeleteUser(string number)
        {
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            if (user == null)
            {
                return false;
            }
            // The user's push devices point at the user, so they go with it.
            _context.Devices.RemoveRange(_context.Devices.Where(x => x.UserNumber == number));
            _context.Users.Remove(user);
            if (await _context.SaveChangesAsync() > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<IEnumerable<User>> GetAllUser(bool filter = true)
        {
            // With filter set, only users with CanEdit are returned; both branches order by
            // Number.
            if (filter)
            {
                return await _context.Users.Where(x => x.CanEdit).OrderBy(x => x.Number).ToListAsync();
            }
            return await _context.Users.OrderBy(x => x.Number).ToListAsync();
        }

        public async Task<bool> LockUser(string number)
        {
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            if (user == null)
            {
                return false;
            }
            // A locked user fails the IsActive test in IdentityService, so they can no longer log
            // in, change or reset a password, and the LastChanged bump invalidates their current
            // cookies.
            user.IsActive = false;
            user.LastChanged = System.DateTime.Now;
            _context.Users.Update(user);
            if (await _context.SaveChangesAsync() > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<string> ResetUser(string number)
        {
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            if (user == null)
            {
                return string.Empty;
            }

            // The plaintext password is returned for the caller to pass on; an empty string means
            // an unknown number or a save that wrote nothing.
            var newPassword = "CHANGE_ME_DEFAULT_PASSWORD";
            user.Password = Encryption.HashPassword(newPassword);
            // IsResetPassword marks the account for a forced change, which
            // IdentityService.ChangePasswordAsync clears.
            user.IsResetPassword = true;
            user.LastChanged = System.DateTime.Now;
            _context.Users.Update(user);
            if (await _context.SaveChangesAsync() > 0)
            {
                return newPassword;
            }
            return string.Empty;
        }

        public async Task<bool> UnLockUser(string number)
        {
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            if (user == null)
            {
                return false;
            }
            user.IsActive = true;
            user.LastChanged = System.DateTime.Now;
            _context.Users.Update(user);
            if (await _context.SaveChangesAsync() > 0)
            {
                return true;
            }
            return false;
        }
    }
}
