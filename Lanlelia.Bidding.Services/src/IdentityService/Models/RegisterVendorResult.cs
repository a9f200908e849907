/*
 * Outcome of Register, where Message is set only when Success is false.
 */
namespace Lanlelia.Bidding.Services.IdentityService.Models
{
    public class RegisterVendorResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
