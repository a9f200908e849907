/*
 * Runs the services that send mail and reads what they sent through _api.MailTo, checking
 * recipients, subjects and bodies along with the stored side effects. Reset tests pull the token
 * out of the mailed link and feed it back to ResetPassword. The package test builds one valid
 * CreatePackageModel and varies one field at a time to reach each rejection. Tests whose services
 * read the current request call _api.Request first.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.IdentityService;
using Lanlelia.Bidding.Services.PackageService;
using Lanlelia.Bidding.Services.PackageService.Models;
using Lanlelia.Bidding.Services.VendorService;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Service.UserService;
using Lanlelia.Identity.Services.IdentityService;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Lanlelia.Tests
{
    /// <summary>
    /// The jobs that send mail, read back from the SMTP stand-in's folder.
    /// </summary>
    public class MailTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;
        public MailTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>
        /// Takes the 36-character token after the reset-password path in the HTML body; with no
        /// match the group value is an empty string.
        /// </summary>
        private static string Token(MimeKit.MimeMessage mail) => Regex.Match(mail.HtmlBody, "https://ebidding.example/reset-password/([0-9a-f-]{36})").Groups[1].Value;

        [Fact]
        public async Task VendorResetMailsALinkWhoseTokenSetsANewPasswordOnce()
        {
            // Two addresses are given so the test can check the mail goes to both, found here
            // through the second.
            _api.AddVendor("rs1", true, "rs1@vendor.example", "rs1b@vendor.example");
            _api.Request();
            var identity = _api.Get<IBiddingIdentityService>();

            await identity.CreateResetPasswordRequest("rs1");

            var mail = Assert.Single(_api.MailTo("rs1b@vendor.example"));
            Assert.Equal("Đặt lại mật khẩu tài khoản nhà cung cấp", mail.Subject);
            Assert.Equal(new[] { "rs1@vendor.example", "rs1b@vendor.example" }, mail.To.Mailboxes.Select(x => x.Address));
            Assert.Contains("Long rs1", mail.HtmlBody);
            // The token sets the new password and the old one stops working; the same token used
            // again, or an unknown one, returns false.
            Assert.True(await identity.ResetPassword(Token(mail), "moi"));
            Assert.NotNull(await identity.LoginAsync("rs1", "moi"));
            Assert.Null(await identity.LoginAsync("rs1", "pw-rs1"));
            Assert.False(await identity.ResetPassword(Token(mail), "lan-nua"));
            Assert.False(await identity.ResetPassword(Guid.NewGuid().ToString(), "lan-nua"));
        }

        [Fact]
        public async Task CreatePackageStoresTheTenderAndInvitesTheVendorsHidden()
        {
            _api.AddVendor("iv1", true, "iv1@vendor.example");
            _api.AddVendor("iv2", true, "iv2@vendor.example");
            _api.AddVendor("iv3");
            var category = _api.AddCategory("Điện", "iv1", "iv2");
            var context = _api.Get<BiddingDbContext>();
            context.Materials.Add(new Material { Code = "cap" });
            await context.SaveChangesAsync();
            // With its defaults the model is valid: an existing material, the category holding iv1
            // and iv2, and those two vendors; each parameter swaps in one bad value.
            CreatePackageModel Model(string code, string material = "cap", int categoryId = 0, string vendor = "iv2") => new CreatePackageModel
            {
                Code = code, Name = "Cáp điện", Begin = DateTime.Now, End = DateTime.Now.AddDays(7),
                Items = new List<CreateItemModel> { new CreateItemModel { No = 1, MaterialCode = material, Quantity = 3 } },
                Categories = new List<int> { categoryId == 0 ? category.Id : categoryId },
                Vendors = new List<string> { "iv1", vendor },
                Files = new List<IFormFile> { new FormFile(new MemoryStream(new byte[] { 7 }), 0, 1, "Files", "ho-so.pdf") }
            };
            _api.Request();

            Assert.True((await _api.Get<IPackageService>().CreatePackage(Model("pk1"), "u1")).Success);

            context = _api.Get<BiddingDbContext>();
            Assert.Equal(("u1", "cap", 1), (context.Packages.Find("pk1").CreatedBy, context.Items.Single(x => x.PackageCode == "pk1").MaterialCode, context.PackageCategories.Count(x => x.PackageCode == "pk1")));
            Assert.Equal(new[] { "iv1", "iv2" }, context.PackageVendors.Where(x => x.PackageCode == "pk1").Select(x => x.VendorCode).OrderBy(x => x));
            Assert.Equal("ho-so.pdf", context.Attachments.Single(x => x.PackageCode == "pk1").FileName);
            Assert.True(File.Exists(Path.Combine(_api.Folder, "e-bidding", "attachments", "pk1", "ho-so.pdf")));
            var mail = Assert.Single(_api.MailTo("iv1@vendor.example"));
            // Both vendors get the one message, seen by its shared MessageId, with an empty To
            // list so neither sees the other's address.
            Assert.Equal(mail.MessageId, Assert.Single(_api.MailTo("iv2@vendor.example")).MessageId);
            Assert.Empty(mail.To);
            Assert.Contains("pk1", mail.Subject);
            // Repeating the code pk1 is refused with the message checked here.
            Assert.Equal("Mã gói thầu đã tồn tại trên hệ thống!", (await _api.Get<IPackageService>().CreatePackage(Model("pk1"), "u1")).Message);
            // pk2 names a material that does not exist, pk3 a category id that does not exist, and
            // pk4 adds iv3, which is not in the package's category; each gets its own message and
            // stores no package.
            foreach (var (model, message) in new[] {
                (Model("pk2", material: "none"), "Không tìm thấy mã vật tư/dịch vụ trên hệ thống!"),
                (Model("pk3", categoryId: 9999), "Không tìm thấy loại gói thầu trên hệ thống!"),
                (Model("pk4", vendor: "iv3"), "Không tìm thấy nhà cung cấp hợp lệ trên hệ thống!") })
            {
                Assert.Equal(message, (await _api.Get<IPackageService>().CreatePackage(model, "u1")).Message);
                Assert.Null(_api.Get<BiddingDbContext>().Packages.Find(model.Code));
            }
            // With no request to read after the commit, the stored tender is still reported stored.
            _api.Get<IHttpContextAccessor>().HttpContext = null;
            Assert.True((await _api.Get<IPackageService>().CreatePackage(Model("pk5"), "u1")).Success);
        }

        [Fact]
        public async Task ApprovalActivatesAPendingVendorAndMailsIt()
        {
            _api.AddVendor("ap1", false, "ap1@vendor.example");
            _api.AddVendor("ap2");
            var vendors = _api.Get<IVendorService>();

            // Only a known vendor that is still inactive is approved: ap1 turns active and is
            // mailed, while ap1 again, the already active ap2 and an unknown code return false.
            Assert.True(await vendors.Approve("ap1"));

            Assert.True(_api.Get<BiddingDbContext>().Vendors.Find("ap1").IsActive);
            var mail = Assert.Single(_api.MailTo("ap1@vendor.example"));
            Assert.Equal("ap1@vendor.example", mail.To.Mailboxes.Single().Address);
            Assert.Contains("ap1", mail.HtmlBody);
            Assert.False(await vendors.Approve("ap1"));
            Assert.False(await vendors.Approve("ap2"));
            Assert.False(await vendors.Approve("unknown"));
        }

        [Fact]
        public async Task StaffResetMailsTheUsersEmailALinkThatSetsANewPassword()
        {
            await _api.Get<IUserService>().AddUser(new User { Number = "st1", FullName = "Lê Văn Kho", Email = "st1@company.example" });
            _api.Request();
            var identity = _api.Get<IIdentityService>();

            // The link goes to the user's own Email, and the body carries their full name.
            await identity.CreateResetPasswordRequest("st1");

            var mail = Assert.Single(_api.MailTo("st1@company.example"));
            Assert.Contains("Lê Văn Kho", mail.HtmlBody);
            Assert.True(await identity.ResetPassword(Token(mail), "moi"));
            Assert.Equal("st1", (await identity.LoginAsync("st1", "moi")).Number);
        }
    }
}
