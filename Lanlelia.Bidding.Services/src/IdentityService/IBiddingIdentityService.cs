/*
 * Supplier identity by vendor code: sign-in, password change and reset, lookup and registration.
 * AccountController reads a null from LoginAsync or ChangePasswordAsync as a refusal, and the
 * tests get null from GetUserByCode until the vendor is approved.
 */
using Lanlelia.Bidding.Services.IdentityService.Models;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.IdentityService
{
    public interface IBiddingIdentityService
    {
        Task<ApplicationUser> LoginAsync(string code, string password);
        Task<ApplicationUser> ChangePasswordAsync(string code, string oldPassword, string newPassword);
        Task<ApplicationUser> GetUserByCode(string code);
        Task CreateResetPasswordRequest(string code);
        Task<bool> ResetPassword(string token, string newPassword);
        Task<RegisterVendorResult> Register(RegisterVendorModel model);
    }
}
