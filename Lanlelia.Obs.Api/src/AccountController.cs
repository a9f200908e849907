/*
 * Signs a supplier in and changes their password. Both actions ask the identity service, and on
 * success they write a fresh cookie through SignInAsync carrying the vendor code, LastChanged and
 * IsResetPassword. Every action except login needs a signed-in user, so changePassword can take
 * the vendor code from the current cookie.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Lanlelia.Bidding.Services.IdentityService;
using Lanlelia.Bidding.Services.IdentityService.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Lanlelia.Obs.Api.Controllers
{
    /// <summary>
    /// Signs suppliers in with a cookie whose claims the cookie events and the must-change-password
    /// middleware read: Name is the vendor code.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class AccountController : ControllerBase
    {
        private readonly IBiddingIdentityService _identitySer;

        public AccountController(IBiddingIdentityService identitySer)
        {
            _identitySer = identitySer;
        }

        /// <summary>
        /// Open to callers without a cookie, since signing in is what makes one; the code and
        /// password arrive as form fields.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("login")]
        public async Task<ActionResult<ApplicationUser>> Login([FromForm] string code, [FromForm] string password)
        {
            var user = await _identitySer.LoginAsync(code, password);
            // A null user is the service's refusal; no cookie is written and the caller gets 400.
            if (user == null)
            {
                return BadRequest();
            }
            await SignInAsync(user);
            return user;
        }

        /// <summary>
        /// Signs in again with the new values, since the old cookie's LastChanged no longer matches.
        /// </summary>
        [HttpPost("changePassword")]
        public async Task<ActionResult> ChangePassword([FromForm] string oldPassword, [FromForm] string newPassword)
        {
            // Cookies written by SignInAsync below always carry a Name claim holding the vendor
            // code.
            var ident = User.Claims.FirstOrDefault(x => x.Type == ClaimTypes.Name)
                .Value;
            var user = await _identitySer.ChangePasswordAsync(ident, oldPassword, newPassword);
            if (user == null)
            {
                return BadRequest();
            }
            await SignInAsync(user);
            return Ok();
        }

        /// <summary>
        /// The claims are stored as text from ToString, so IsResetPassword becomes "True" or
        /// "False" and LastChanged is written in the server's current culture; readers of the
        /// claims must compare them in that form.
        /// </summary>
        private Task SignInAsync(ApplicationUser user)
        {
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, user.Code),
                new Claim("LastChanged", user.LastChanged.ToString()),
                new Claim("IsResetPassword", user.IsResetPassword.ToString())
            };
            // Giving the identity an authentication type is what makes IsAuthenticated true for
            // the principal.
            var identity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
            return HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity));
        }
    }
}
