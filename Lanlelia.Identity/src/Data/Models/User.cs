/*
 * User entity keyed by the Number string, holding a password value, contact details and account
 * flags. New instances start with IsResetPassword, CanEdit and IsActive all true.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Lanlelia.Identity.Data.Models
{
    public class User
    {
        [Key]
        public string Number { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public DateTime LastChanged { get; set; }
	    public bool IsResetPassword { get; set; } = true;
        public bool CanEdit { get; set; } = true;
        public string ResetPasswordToken { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so a user with no reset request holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ResetPasswordExpiredTime { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
