/*
 * Blocks signed-in users who are flagged for a forced password change from every /api endpoint
 * except the change-password one, answering 423 Locked and ending the pipeline.
 */
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services
{
    public class MustChangePasswordMiddleware
    {
        private readonly RequestDelegate _next;

        public MustChangePasswordMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        //when user sign in check if user sign in is reset password
        //allow access just only url change password
        public async Task InvokeAsync(HttpContext context)
        {
            if(context.User.Identity.IsAuthenticated)
            {
                if (context.Request.Path.StartsWithSegments(new PathString("/api")) && context.Request.Path != new PathString("/api/account/changePassword"))
                {
                    // The claim must hold "True", the form that true.ToString() gives; any other
                    // value, a missing claim or a path outside /api lets the request through.
                    if(context.User.FindFirst("IsResetPassword")?.Value == true.ToString())
                    {
                        context.Response.StatusCode = StatusCodes.Status423Locked;
                        return;
                    }
                }
            }

            await _next(context).ConfigureAwait(true);
        }
    }
}
