/*
 * Adds MustChangePasswordMiddleware to the pipeline; it must come after authentication so that
 * context.User is already populated.
 */
using Microsoft.AspNetCore.Builder;

namespace Lanlelia.Identity.Services
{
    public static class MustChangePasswordMiddlewareExtensions
    {
        public static IApplicationBuilder UseMustChangePassword(this IApplicationBuilder builder)
        {
            return builder.UseMiddleware<MustChangePasswordMiddleware>();
        }
    }
}
