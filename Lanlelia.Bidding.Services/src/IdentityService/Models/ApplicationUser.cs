/*
 * Carries the vendor fields that BiddingIdentityService returns after login, lookup or password
 * change. FullName holds the vendor's long name.
 */
using System;

namespace Lanlelia.Bidding.Services.IdentityService.Models
{
    public class ApplicationUser
    {
        public string Code { get; set; }
        public string FullName { get; set; }
        public DateTime LastChanged { get; set; }
        public bool IsResetPassword { get; set; }
    }
}
