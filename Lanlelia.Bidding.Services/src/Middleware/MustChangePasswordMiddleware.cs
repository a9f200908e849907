/*
 * Answers authenticated requests under /api with HTTP 423 Locked while the user's IsResetPassword
 * claim reads "True", leaving only the change-password path reachable. All other requests go on to
 * the next middleware. Register it with UseMustChangePassword after authentication; otherwise User
 * is not yet populated and every request passes.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;
namespace Lanlelia.Bidding.Services.Middleware
{
    public class MustChangePasswordMiddleware
    {
        private readonly RequestDelegate _next;
        public MustChangePasswordMiddleware(RequestDelegate next)
        {
            _next = next;
        }
        public async Task InvokeAsync(HttpContext context)
        {
            // StartsWithSegments matches whole segments, so "/apix" is not caught. Both path
            // checks ignore case.
            if (context.User.Identity.IsAuthenticated &&
                context.Request.Path.StartsWithSegments(new PathString("/api")) &&
                context.Request.Path != new PathString("/api/account/changePassword"))
            {
                // A missing claim gives null and lets the request through. The value must equal
                // bool.ToString() exactly, which is "True".
                if(context.User.FindFirst("IsResetPassword")?.Value == true.ToString())
                {
                    context.Response.StatusCode = StatusCodes.Status423Locked;
                    // Returning without calling _next ends the pipeline here with an empty body.
                    return;
                }
            }
            await _next(context).ConfigureAwait(true);
        }
    }
    public static class MustChangePasswordMiddlewareExtensions
    {
        public static IApplicationBuilder UseMustChangePassword(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<MustChangePasswordMiddleware>();
        }
    }
}
