/*
 * A supplier account keyed by Code, with a password hash, names and state. Register stores it with
 * IsActive false until Approve. LastChanged and IsResetPassword go into the sign-in cookie's
 * claims.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Lanlelia.Bidding.Data.Models
{
    public class Vendor
    {
        [Key]
        public string Code { get; set; }
        public string Password { get; set; }
        public string LongTextName { get; set; }
        public string ShortTextName { get; set; }
        public bool IsActive { get; set; }
        public bool IsResetPassword { get; set; }
        public DateTime LastChanged { get; set; }
        public string ResetPasswordToken { get; set; }
        public DateTime ResetPasswordExpiredTime { get; set; }
    }
}
