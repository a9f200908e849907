using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using System;
using System.Linq;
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
            var lastChanged = userPrincipal.Claims.FirstOrDefault(x => x.Type == "LastChanged").Value;
            var number = userPrincipal.Claims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name").Value;
            var user = _context.Users.FirstOrDefault(x => x.Number == number);
            if (String.IsNullOrEmpty(lastChanged) || user == null || lastChanged != user.LastChanged.ToString())
            {
                context.RejectPrincipal();
                await context.HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);
            }
        }
        public override Task RedirectToAccessDenied(RedirectContext<CookieAuthenticationOptions> context)
        {
            context.Response.StatusCode = 403;
            return Task.CompletedTask;
        }

        public override Task RedirectToLogin(RedirectContext<CookieAuthenticationOptions> context)
        {
            context.Response.StatusCode = 401;
            return Task.CompletedTask;
        }
    }
}
