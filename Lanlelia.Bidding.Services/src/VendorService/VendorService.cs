/*
 * Manages vendor registrations through the shared EF Core context. It lists vendors by active flag
 * and builds a detail view that joins addresses and resolves category names. Approve and Reject
 * act only on inactive, pending vendors. Approve activates and saves the vendor, then mails its
 * e-mail-type addresses if an e-mail config exists. Reject deletes the vendor, its addresses and
 * its category links in one save.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.IdentityService.Models;
using Lanlelia.Bidding.Services.VendorService.Models;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.Configuration.Services.ConfigService.Models;
using Lanlelia.ExternalService.EmailService;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.VendorService
{
    public class VendorService : IVendorService
    {
        /// <summary>
        /// Each public method that writes saves its own changes, so no caller needs to call
        /// SaveChanges afterwards.
        /// </summary>
        private readonly BiddingDbContext _context;
        private readonly IConfigService<BiddingEmailConfig> _emailConfigSer;
        private readonly IEmailService _emailSer;
        public VendorService(BiddingDbContext context, IConfigService<BiddingEmailConfig> emailConfigSer, IEmailService emailSer)
        {
            _context = context;
            _emailConfigSer = emailConfigSer;
            _emailSer = emailSer;
        }

        public async Task<bool> Approve(string code)
        {
            // The !IsActive filter means an unknown code or an already approved vendor both return
            // false, and no mail goes out a second time.
            Vendor vendor = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == code && !x.IsActive);
            if (vendor == null)
            {
                return false;
            }
            vendor.IsActive = true;
            _context.Vendors.Update(vendor);
            // The activation is committed before any mail work, so it stays in place even if
            // fetching the config or sending fails.
            await _context.SaveChangesAsync();
            // Only the e-mail addresses are used as recipients; an empty list still reaches the
            // send call.
            List<Address> emails = await _context.Addresses.Where(x => x.AddressType == (int)RegisterAddressType.Email && x.VendorCode == vendor.Code).ToListAsync();
            string subject = "Thông báo phê duyệt tài khoản";
            // The HTML body carries vendor.Code as the login name; the password is not included.
            string content = @"<p><strong>Chúc mừng tài khoản của bạn đã được phê duyệt. Bạn có thể tham gia các gói thầu của Lanlelia</strong></p>" +
                               "<p>Tài khoản đăng nhập: " + vendor.Code + "</p>" +
                                "<p>Mật khẩu: [Sử dụng mật khẩu khi đăng ký tài khoản]</p>"
                                + "<p><i>Lưu ý: Không cung cấp mật khẩu đăng nhập cho bất kỳ ai."
                                + "Các thành viên Lanlelia sẽ không bao giờ yêu cầu bạn cung cấp tên đăng nhập hay mật khẩu.</i></p>";
            var config = await _emailConfigSer.GetConfig();
            // With no config, no mail is sent, yet the method still returns true because the
            // activation is already saved.
            if (config != null)
            {
                await _emailSer.SendEmailAsync(config, emails.Select(x => x.Data).ToList(), subject, content, false);
            }
            return true;
        }

        public async Task<VendorDetailModel> GetVendorDetail(string code)
        {
            // There is no IsActive filter here, so both pending and approved vendors can be
            // viewed.
            Vendor vendor = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == code);
            if (vendor == null)
            {
                return null;
            }
            List<Address> addresses = await _context.Addresses.Where(x => x.VendorCode == vendor.Code).ToListAsync();
            List<VendorCategory> vendorCategories = await _context.VendorCategories.Where(x => x.VendorCode == vendor.Code).ToListAsync();
            // All categories are loaded once and matched in memory, instead of one query per
            // category link.
            List<Category> categories = await _context.Categories.ToListAsync();
            return new VendorDetailModel()
            {
                Code = vendor.Code,
                ShortTextName = vendor.ShortTextName,
                LongTextName = vendor.LongTextName,
                IsActive = vendor.IsActive,
                Addresses = addresses.Select(a =>
                {
                    return new AddressModel()
                    {
                        Id = a.Id,
                        AddressType = a.AddressType,
                        Data = a.Data
                    };
                }).ToList(),
                Categories = vendorCategories.Select(v => categories.FirstOrDefault(x => x.Id == v.CategoryId)?.Name).ToList()
            };
        }

        /// <summary>
        /// Defaults to active vendors; passing false lists pending registrations that are awaiting
        /// Approve or Reject.
        /// </summary>
        public async Task<IEnumerable<VendorModel>> GetVendors(bool isActive = true)
        {
            List<Vendor> vendors = await _context.Vendors.Where(x => x.IsActive == isActive).ToListAsync();
            List<VendorModel> result = new List<VendorModel>();
            foreach (var vendor in vendors)
            {
                result.Add(new VendorModel()
                {
                    Code = vendor.Code,
                    LongTextName = vendor.LongTextName
                });
            }
            return result;
        }

        public async Task<bool> Reject(string code)
        {
            // Uses the same pending-only filter as Approve, so an approved vendor cannot be
            // deleted through this method and false comes back.
            Vendor vendor = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == code && !x.IsActive);
            if (vendor == null)
            {
                return false;
            }
            // The related rows are loaded first so that all three removals commit together in the
            // single SaveChangesAsync call below.
            List<Address> addresses = await _context.Addresses.Where(x => x.VendorCode == vendor.Code).ToListAsync();
            List<VendorCategory> vendorCategories = await _context.VendorCategories.Where(x => x.VendorCode == vendor.Code).ToListAsync();
            _context.Vendors.Remove(vendor);
            _context.Addresses.RemoveRange(addresses);
            _context.VendorCategories.RemoveRange(vendorCategories);
            await _context.SaveChangesAsync();
            return true;
        }
    }
}
