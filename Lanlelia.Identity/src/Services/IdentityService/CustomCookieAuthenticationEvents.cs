/*
 * Hooks into cookie authentication to revalidate each session against the database on every
 * request, and to answer unauthenticated or forbidden requests with bare status codes instead of
 * redirects.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.IdentityService
{
    public class CustomCookieAuthenticationEvents : CookieAuthenticationEvents
    {
        private readonly IdentityDbContext _context;
        public CustomCookieAuthenticationEvents(IdentityDbContext context)
        {
            _context = context;
        }
        public async override Task ValidatePrincipal(CookieValidatePrincipalContext context)
        {
            var userPrincipal = context.Principal;
            // LastChanged is compared as a string with user.LastChanged.ToString(), so the claim
            // must be written in that same format, and any later change to the user's LastChanged
            // makes the cookie fail.
            var lastChanged = userPrincipal.Claims.FirstOrDefault(x => x.Type == "LastChanged").Value;
            var number = userPrincipal.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Name).Value;
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            // A missing user, an empty claim or a mismatch rejects the principal and also signs
            // the cookie out.
            if (String.IsNullOrEmpty(lastChanged) || user == null || lastChanged != user.LastChanged.ToString())
            {
                context.RejectPrincipal();
                await context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            }
        }
        public override Task RedirectToAccessDenied(RedirectContext<CookieAuthenticationOptions> context)
        {
            // Only the status is set, with no redirect page, which suits API callers.
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        }

        public override Task RedirectToLogin(RedirectContext<CookieAuthenticationOptions> context)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return Task.CompletedTask;
        }
    }
}
