/*
 * Password-free copy of a user returned by IdentityService, with LastChanged and IsResetPassword
 * for session and forced-change handling.
 */
using System;

namespace Lanlelia.Identity.Services.IdentityService.Models
{
    public class ApplicationUser
    {
        public string Number { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public DateTime LastChanged { get; set; }
        public bool IsResetPassword { get; set; }
    }
}
