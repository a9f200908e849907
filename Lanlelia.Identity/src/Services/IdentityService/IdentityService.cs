/*
 * Handles self-service account operations: login, password change, user lookup and the emailed
 * reset-password flow, each limited to users with IsActive set. Passwords are checked through
 * Encryption.VerifyPassword, and results come back as ApplicationUser, so the stored hash never
 * leaves the service. A reset takes two calls. CreateResetPasswordRequest stores an MD5 of a
 * random token with a 30-minute expiry and emails a link carrying the raw token. ResetPassword
 * then hashes the presented token the same way to find the user. Password changes and resets stamp
 * LastChanged, which makes older session cookies fail validation.
 */
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Helper;
using Lanlelia.Identity.Services.IdentityService.Models;
using Lanlelia.Identity.Services.NotificationService;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.Configuration.Services.ConfigService.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.IdentityService
{
    public class IdentityService : IIdentityService
    {
        private readonly IdentityDbContext _context;
        private readonly INotificationService _notiSer;
        private readonly IConfigService<ResetPasswordEmailTemplate> _configSer;
        private readonly IHttpContextAccessor _httpContextAccessor;
        public IdentityService(IdentityDbContext context, INotificationService notiSer, IConfigService<ResetPasswordEmailTemplate> configSer, IHttpContextAccessor httpContextAccessor)
        {
            _context = context;
            _notiSer = notiSer;
            _configSer = configSer;
            _httpContextAccessor = httpContextAccessor;
        }
        public async Task<ApplicationUser> LoginAsync(string number, string password)
        {
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Number == number && u.IsActive);
            if (user == null)
            {
                return null;
            }

            // Verification comes before the MD5 comparison below, so only a correct password can
            // trigger the rehash.
            if (!Encryption.VerifyPassword(password, user.Password))
            {
                return null;
            }

            if (user.Password == Encryption.Md5Hash(password))
            {
                // A password stored as MD5 before salted hashes is stored again in the salted form.
                user.Password = Encryption.HashPassword(password);
                // The user was loaded with tracking, so setting Password is enough for
                // SaveChangesAsync to write it.
                await _context.SaveChangesAsync();
            }

            return new ApplicationUser
            {
                Number = user.Number,
                FullName = user.FullName,
                Email = user.Email,
                LastChanged = user.LastChanged,
                IsResetPassword = user.IsResetPassword
            };
        }

        public async Task<ApplicationUser> ChangePasswordAsync(string number, string oldPassword, string newPassword)
        {
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Number == number && u.IsActive);
            if (user == null)
            {
                return null;
            }

            if (!Encryption.VerifyPassword(oldPassword, user.Password))
            {
                return null;
            }

            user.Password = Encryption.HashPassword(newPassword);
            user.LastChanged = DateTime.Now;
            // Clearing IsResetPassword ends the forced-change state set by UserService.ResetUser.
            user.IsResetPassword = false;
            _context.Update(user);

            // A save that writes no row returns null, the same result as a wrong old password.
            if (await _context.SaveChangesAsync() > 0)
            {
                return new ApplicationUser
                {
                    Number = user.Number,
                    FullName = user.FullName,
                    Email = user.Email,
                    LastChanged = user.LastChanged,
                    IsResetPassword = user.IsResetPassword
                };
            }

            return null;
        }

        public async Task<ApplicationUser> GetUserByNumber(string number)
        {
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Number == number && u.IsActive);
            if (user == null)
            {
                return null;
            }

            return new ApplicationUser
            {
                Number = number,
                FullName = user.FullName,
                Email = user.Email,
                LastChanged = user.LastChanged,
                IsResetPassword = user.IsResetPassword
            };
        }

        private string GetResetPasswordEmailContent(ResetPasswordEmailTemplate template, string fullName, string link)
        {
            // Placeholders are replaced literally: the content "Hi {FullName}, open {Link}" with
            // "An" and "x/reset-password/abc" becomes "Hi An, open x/reset-password/abc", and a
            // template without a placeholder just omits that value.
            var result = template.Content.Replace("{FullName}", fullName);
            result = result.Replace("{Link}", link);
            return result;
        }

        public async Task CreateResetPasswordRequest(string number)
        {
            var user = await _context.Users.FirstOrDefaultAsync(u => u.Number == number && u.IsActive);
            // An unknown or inactive number does nothing and gives the caller no sign of it.
            if (user != null)
            {
                var token = Guid.NewGuid().ToString();
                // Only the MD5 of the token is stored, so the raw token exists only in the emailed
                // link; a new request overwrites any earlier token.
                user.ResetPasswordToken = Encryption.Md5Hash(token);
                user.ResetPasswordExpiredTime = System.DateTime.Now.AddMinutes(30);
                _context.Users.Update(user);
                await _context.SaveChangesAsync();

                var configEmail = await _configSer.GetConfig();
                var subject = "Thông báo đặt lại mật khẩu";
                var link = $"{configEmail.BaseUrl}/reset-password/{token}";
                var content = GetResetPasswordEmailContent(configEmail, user.FullName, link);
                // SendEmailAsync looks up recipients by user Number, so the list holds the number,
                // not an address.
                var receivers = new List<string>
                {
                    user.Number
                };
                await _notiSer.SendEmailAsync(receivers, subject, content);
            }
        }

        public async Task<bool> ResetPassword(string token, string newPassword)
        {
            // Matches an active user whose stored token equals the MD5 of the presented token and
            // whose expiry has not passed.
            var user = await _context.Users.FirstOrDefaultAsync(u => u.IsActive && u.ResetPasswordToken == Encryption.Md5Hash(token) && u.ResetPasswordExpiredTime >= System.DateTime.Now);
            if (user == null)
            {
                return false;
            }

            user.Password = Encryption.HashPassword(newPassword);
            user.LastChanged = DateTime.Now;
            // Clearing the token and setting its expiry to now makes the same link unusable a
            // second time.
            user.ResetPasswordToken = string.Empty;
            user.ResetPasswordExpiredTime = DateTime.Now;
            _context.Users.Update(user);
            await _context.SaveChangesAsync();
            return true;
        }

    }
}
