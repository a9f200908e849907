/*
 * Handles vendor sign-in, password change, password-reset requests and registration against the
 * bidding database. Each lookup finds a vendor by code, and every lookup except the one in
 * registration looks only among active vendors. Successful lookups return an ApplicationUser copy
 * of the vendor's code, long name, LastChanged and reset flag. Passwords pass through
 * Encryption.HashPassword before storage. Resetting takes two calls: CreateResetPasswordRequest
 * stores a hashed token with a 30-minute expiry and emails the raw token in a link, and
 * ResetPassword later accepts that raw token. Changing or resetting a password updates
 * LastChanged, which the cookie validation compares against.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Services.IdentityService.Models;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.Configuration.Services.ConfigService.Models;
using Lanlelia.ExternalService.EmailService;
using Lanlelia.Identity.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.IdentityService
{
    public class BiddingIdentityService : IBiddingIdentityService
    {
        private readonly BiddingDbContext _context;
        /// <summary>
        /// _configSer supplies the reset email subject, body template and base URL, and
        /// _emailConfigSer supplies the sender settings that are passed to the email service.
        /// </summary>
        private readonly IConfigService<BiddingResetPasswordEmailTemplate> _configSer;
        private readonly IConfigService<BiddingEmailConfig> _emailConfigSer;
        private readonly IEmailService _emailSer;
        private readonly IHttpContextAccessor _httpContextAccessor;
        public BiddingIdentityService(BiddingDbContext context, IConfigService<BiddingResetPasswordEmailTemplate> configSer, IConfigService<BiddingEmailConfig> emailConfigSer, IHttpContextAccessor httpContextAccessor, IEmailService emailSer)
        {
            _context = context;
            _configSer = configSer;
            _emailConfigSer = emailConfigSer;
            _emailSer = emailSer;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Returns null both for an unknown or inactive code and for a wrong password, so callers
        /// cannot tell these cases apart.
        /// </summary>
        public async Task<ApplicationUser> LoginAsync(string code, string password)
        {
            var v = await _context.Vendors.FirstOrDefaultAsync(u => u.Code == code && u.IsActive);
            if (v == null)
            {
                return null;
            }
            if (!Encryption.VerifyPassword(password, v.Password))
            {
                return null;
            }
            // This comparison runs only after VerifyPassword has accepted the password.
            // LastChanged is left unchanged, so cookies issued before the rehash stay valid.
            if (v.Password == Encryption.Md5Hash(password))
            {
                // A password stored as MD5 before salted hashes is stored again in the salted form.
                v.Password = Encryption.HashPassword(password);
                await _context.SaveChangesAsync();
            }
            return new ApplicationUser { Code = v.Code, FullName = v.LongTextName, LastChanged = v.LastChanged, IsResetPassword = v.IsResetPassword };
        }

        /// <summary>
        /// Returns null when the vendor is missing or inactive, when oldPassword does not verify,
        /// or when the save writes no rows.
        /// </summary>
        public async Task<ApplicationUser> ChangePasswordAsync(string code, string oldPassword, string newPassword)
        {
            var vendor = await _context.Vendors.FirstOrDefaultAsync(u => u.Code == code && u.IsActive);
            if (vendor == null)
            {
                return null;
            }
            if (!Encryption.VerifyPassword(oldPassword, vendor.Password))
            {
                return null;
            }
            vendor.Password = Encryption.HashPassword(newPassword);
            // Setting LastChanged makes CustomCookieAuthenticationEvents reject cookies issued
            // before this change.
            vendor.LastChanged = DateTime.Now;
            vendor.IsResetPassword = false;
            _context.Update(vendor);
            if (await _context.SaveChangesAsync() > 0)
            {
                return new ApplicationUser { Code = vendor.Code, FullName = vendor.LongTextName, LastChanged = vendor.LastChanged, IsResetPassword = vendor.IsResetPassword };
            }
            return null;
        }

        /// <summary>
        /// Only reads, and an inactive vendor gives null just as an unknown code does.
        /// </summary>
        public async Task<ApplicationUser> GetUserByCode(string code)
        {
            var v = await _context.Vendors.FirstOrDefaultAsync(u => u.Code == code && u.IsActive);
            if (v == null)
            {
                return null;
            }
            return new ApplicationUser { Code = v.Code, FullName = v.LongTextName, LastChanged = v.LastChanged, IsResetPassword = v.IsResetPassword };
        }

        /// <summary>
        /// Plain string replacement: every {FullName} and {Link} placeholder in the template is
        /// replaced, and all other text is kept.
        /// </summary>
        private string GetResetPasswordEmailContent(BiddingResetPasswordEmailTemplate template, string fullName, string link)
        {
            return template.Content.Replace("{FullName}", fullName).Replace("{Link}", link);
        }

        /// <summary>
        /// For an unknown or inactive code it does nothing and throws nothing, so the caller sees
        /// the same outcome either way.
        /// </summary>
        public async Task CreateResetPasswordRequest(string code)
        {
            var vendor = await _context.Vendors.FirstOrDefaultAsync(u => u.Code == code && u.IsActive);
            if (vendor != null)
            {
                // Only the MD5 of the token is stored. The raw GUID goes out in the link, and
                // ResetPassword hashes what it receives to find the match.
                var token = Guid.NewGuid().ToString();
                vendor.ResetPasswordToken = Encryption.Md5Hash(token);
                // The expiry uses local time, matching the DateTime.Now check in ResetPassword.
                // For example, a request made at 10:00 is accepted until 10:30.
                vendor.ResetPasswordExpiredTime = DateTime.Now.AddMinutes(30);
                _context.Vendors.Update(vendor);
                // The token is saved before the template is read and the email is sent, so a later
                // failure in either step leaves the token stored and usable.
                await _context.SaveChangesAsync();

                var emailTemplate = await _configSer.GetConfig();
                var subject = emailTemplate.Subject;
                // If BaseUrl ends with a slash, the link contains a doubled slash.
                var link = $"{emailTemplate.BaseUrl}/reset-password/{token}";
                var content = GetResetPasswordEmailContent(emailTemplate, vendor.LongTextName, link);

                // Every Email-type address row of the vendor becomes a recipient. A vendor with no
                // such row gives an empty list.
                var toList = await _context.Addresses.Where(x => x.AddressType == (int)RegisterAddressType.Email && x.VendorCode == vendor.Code).ToListAsync();
                var to = toList.Select(x => x.Data).ToList();
                var emailConfig = await _emailConfigSer.GetConfig();
                // When no email configuration exists, the token is still stored but no message is
                // sent.
                if (emailConfig != null)
                {
                    await _emailSer.SendEmailAsync(emailConfig, to, subject, content);
                }
            }
        }

        public async Task<bool> ResetPassword(string token, string newPassword)
        {
            // The incoming token is hashed the same way CreateResetPasswordRequest hashed it. A
            // token past its expiry time, or one belonging to an inactive vendor, finds no match.
            var v = await _context.Vendors.FirstOrDefaultAsync(u => u.IsActive && u.ResetPasswordToken == Encryption.Md5Hash(token) && u.ResetPasswordExpiredTime >= DateTime.Now);
            if (v == null)
            {
                return false;
            }
            v.Password = Encryption.HashPassword(newPassword);
            v.LastChanged = DateTime.Now;
            // Clearing the token and moving the expiry to now make the same link fail on a second
            // use.
            v.ResetPasswordToken = string.Empty;
            v.ResetPasswordExpiredTime = DateTime.Now;
            _context.Vendors.Update(v);
            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// The check for an existing code covers all vendors, active or not, and runs before the
        /// transaction opens.
        /// </summary>
        public async Task<RegisterVendorResult> Register(RegisterVendorModel model)
        {
            var result = new RegisterVendorResult();
            var existsVendor = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == model.Code);
            if (existsVendor != null)
            {
                result.Success = false;
                result.Message = "Mã số thuế này đã đăng ký trên hệ thống!";
                return result;
            }
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                // New vendors start inactive, so LoginAsync and the reset flow do not find them
                // until IsActive becomes true.
                var vendor = new Data.Models.Vendor
                {
                    Code = model.Code,
                    IsActive = false,
                    IsResetPassword = false,
                    LastChanged = DateTime.Now,
                    LongTextName = model.LongTextName,
                    Password = Encryption.HashPassword(model.Password),
                    ShortTextName = model.ShortTextName
                };
                _context.Vendors.Add(vendor);

                // One row is added for each contact kind, all keyed by the vendor code. The Email
                // row is the one CreateResetPasswordRequest later sends mail to.
                var addresses = new List<Data.Models.Address>
                {
                    new Data.Models.Address
                    {
                        VendorCode = vendor.Code,
                        AddressType = (int)RegisterAddressType.Address,
                        Data = model.Address
                    },
                    new Data.Models.Address
                    {
                        VendorCode = vendor.Code,
                        AddressType = (int)RegisterAddressType.Email,
                        Data = model.Email
                    },
                    new Data.Models.Address
                    {
                        VendorCode = vendor.Code,
                        AddressType = (int)RegisterAddressType.Phone,
                        Data = model.Phone
                    }
                };
                _context.Addresses.AddRange(addresses);

                // Ids that are not among the stored categories are dropped without notice. For
                // example, with stored ids 1, 2 and 3 and a request of [2, 5], only category 2 is
                // linked.
                var categories = await _context.Categories.ToListAsync();
                var vendorCategories = new List<Data.Models.VendorCategory>();
                foreach (var cate in model.Categories)
                {
                    if (categories.Select(x => x.Id).Contains(cate))
                    {
                        vendorCategories.Add(new Data.Models.VendorCategory { VendorCode = vendor.Code, CategoryId = cate });
                    }
                }
                _context.VendorCategories.AddRange(vendorCategories);
                // Vendor, addresses and categories are written in one save, and the commit runs
                // only if that save succeeds.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
                result.Success = true;
            }
            catch
            {
                // Any exception, including one from the save, rolls back the transaction and
                // returns the generic failure message without the exception details.
                await transaction.RollbackAsync();
                result.Success = false;
                result.Message = "Đã có lỗi xảy ra! Vui lòng thử lại sau.";
            }
            return result;
        }
    }
}
