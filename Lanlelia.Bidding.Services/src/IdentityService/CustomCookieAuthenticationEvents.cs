/*
 * Hooks into cookie authentication so that a signed-in vendor's cookie stays valid only while its
 * LastChanged claim matches the vendor's stored LastChanged. The vendor is looked up by the
 * ClaimTypes.Name claim, used as its code. Requests that are unauthenticated or forbidden get bare
 * 401 and 403 status codes instead of redirects.
 */
using Lanlelia.Bidding.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.IdentityService
{
    public class CustomCookieAuthenticationEvents : CookieAuthenticationEvents
    {
        private readonly BiddingDbContext _context;
        public CustomCookieAuthenticationEvents(BiddingDbContext context)
        {
            _context = context;
        }
        /// <summary>
        /// Rejects the principal and signs it out when the claim is missing, when the vendor no
        /// longer exists, or when the string form of the stored LastChanged differs from the claim.
        /// A password change or reset updates LastChanged, so it ends every older session.
        /// </summary>
        public override async Task ValidatePrincipal(CookieValidatePrincipalContext context)
        {
            var principal = context.Principal;
            //Look for the LastChanged claim.
            var lastChanged = (from c in principal.Claims
                               where c.Type == "LastChanged"
                               select c.Value).FirstOrDefault();

            var code = (from c in principal.Claims
                        where c.Type == ClaimTypes.Name
                        select c.Value).FirstOrDefault();

            var v = _context.Vendors.FirstOrDefault(x => x.Code == code);
            if (string.IsNullOrEmpty(lastChanged) || v == null || lastChanged != v.LastChanged.ToString())
            {
                context.RejectPrincipal();
                await context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            }
        }

        public override Task RedirectToAccessDenied(RedirectContext<CookieAuthenticationOptions> context)
        {
            // Only the status code is set, so callers receive a 403 rather than a redirect.
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.FromResult(0);
        }

        public override Task RedirectToLogin(RedirectContext<CookieAuthenticationOptions> context)
        {
            // As with access denied, callers receive a 401 instead of a redirect to a login page.
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return Task.FromResult(0);
        }
    }
}
