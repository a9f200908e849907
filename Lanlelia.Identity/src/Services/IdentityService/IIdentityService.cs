/*
 * Contract for sign-in and password handling keyed by user Number, returning ApplicationUser
 * rather than the stored User entity. ResetPassword takes a token instead of a number, matching
 * User's ResetPasswordToken column.
 */
using Lanlelia.Identity.Services.IdentityService.Models;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.IdentityService
{
    public interface IIdentityService
    {
        Task<ApplicationUser> LoginAsync(string number, string password);
        Task<ApplicationUser> ChangePasswordAsync(string number, string oldPassword, string newPassword);
        Task<ApplicationUser> GetUserByNumber(string number);
        Task CreateResetPasswordRequest(string number);
        Task<bool> ResetPassword(string token, string newPassword);

    }
}
