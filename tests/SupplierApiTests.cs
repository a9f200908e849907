/*
 * Drives the vendor-facing API over HTTP: login, the invited-package list and detail, quotations,
 * the profile and password changes. SignIn returns a client that stores the auth cookie, and
 * AddPackage seeds an open package with one buyer item in a new category holding the invited
 * vendors, returning the item so tests can quote against its Id. Passwords follow the pattern pw-
 * plus the vendor code, which both helpers and tests rely on. The cookie tests check that a
 * password change ends older sessions and that a reset password blocks the API with 423 until it
 * is changed.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.PackageService;
using Lanlelia.Bidding.Services.PackageService.Models;
using Lanlelia.Bidding.Services.VendorService.Models;
using Lanlelia.Identity.Helper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Lanlelia.Tests
{
    /// <summary>
    /// The signed-in endpoints, through a client that keeps cookies as a browser does.
    /// </summary>
    public class SupplierApiTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;
        public SupplierApiTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>
        /// Pairs the strings in order as name, value; an odd count leaves a last chunk of one
        /// element and x[1] throws.
        /// </summary>
        private static FormUrlEncodedContent Form(params string[] nameValues) =>
            new FormUrlEncodedContent(nameValues.Chunk(2).Select(x => KeyValuePair.Create(x[0], x[1])));

        private async Task<HttpClient> SignIn(string code)
        {
            // WebApplicationFactory clients keep cookies by default, so the returned client stays
            // signed in.
            var client = _api.CreateClient();
            var response = await client.PostAsync("/api/account/login", Form("code", code, "password", "pw-" + code));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return client;
        }

        /// <summary>
        /// A package open now, with one buyer item of a new material in a new category, inviting
        /// the vendors.
        /// </summary>
        private async Task<Item> AddPackage(string code, params string[] vendors)
        {
            // The category name and material code are built from the package code, so packages
            // seeded by different tests don't collide on the shared database.
            var category = _api.AddCategory("Loại " + code, vendors);
            var context = _api.Get<BiddingDbContext>();
            context.Materials.Add(new Material { Code = "m-" + code, Description = "Xi măng", Unit = "tấn", OptionUnit = "bao" });
            // Begin a day ago and End a day ahead, so the package is open and lists with status 1.
            context.Packages.Add(new Package { Code = code, Name = "Gói " + code, Begin = DateTime.Now.AddDays(-1), End = DateTime.Now.AddDays(1) });
            var item = new Item { PackageCode = code, MaterialCode = "m-" + code, No = 1, Quantity = 10, OptionQuantity = 200 };
            context.Items.Add(item);
            context.PackageCategories.Add(new PackageCategory { PackageCode = code, CategoryId = category.Id });
            context.PackageVendors.AddRange(vendors.Select(x => new PackageVendor { PackageCode = code, VendorCode = x }));
            await context.SaveChangesAsync();
            // The Id is filled in by SaveChangesAsync and is what quotations refer to.
            return item;
        }

        [Fact]
        public async Task LoginSignsInOnlyApprovedVendorsWithTheirPassword()
        {
            _api.AddVendor("l1");
            _api.AddVendor("l2", active: false);
            var client = _api.CreateClient();

            var response = await client.PostAsync("/api/account/login", Form("code", "l1", "password", "pw-l1"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The stored password must differ from a plain MD5 of the sign-in password.
            Assert.NotEqual(Encryption.Md5Hash("pw-l1"), _api.Get<BiddingDbContext>().Vendors.Find("l1").Password);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Cookies="));
            Assert.Equal("l1", (await response.Content.ReadFromJsonAsync<Bidding.Services.IdentityService.Models.ApplicationUser>()).Code);
            // Wrong password, unknown code and an inactive vendor each get 400.
            foreach (var (code, password) in new[] { ("l1", "wrong"), ("nobody", "pw-nobody"), ("l2", "pw-l2") })
                Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/account/login", Form("code", code, "password", password))).StatusCode);
        }

        [Fact]
        public async Task MyPackagesListsOnlyInvitedPackagesOfTheSignedInVendor()
        {
            _api.AddVendor("mv1");
            await AddPackage("mine", "mv1");
            await AddPackage("other");

            var packages = await (await SignIn("mv1")).GetFromJsonAsync<List<PackageModel>>("/api/packages/GetMyPackages");

            Assert.Equal(new[] { "mine" }, packages.Select(x => x.Code));
            Assert.Equal(1, packages[0].Status);
            // Without a signed-in cookie the endpoint answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().GetAsync("/api/packages/GetMyPackages")).StatusCode);
        }

        [Fact]
        public async Task PackageDetailJoinsItemsCategoriesVendorsAndBuyerFiles()
        {
            _api.AddVendor("dv1");
            _api.AddVendor("dv2");
            var item = await AddPackage("detail", "dv1", "dv2");
            var context = _api.Get<BiddingDbContext>();
            // A priced row of dv2 that points at the buyer item through No; the test expects it to
            // mark dv2 as submitted without appearing in Items, which holds only the buyer item.
            context.Items.Add(new Item { PackageCode = "detail", MaterialCode = "m-detail", No = item.Id, VendorCode = "dv2", Price = 5 });
            // Only the attachment without a VendorCode is expected in the detail; the vendor's
            // file stays out.
            context.Attachments.AddRange(new Attachment { PackageCode = "detail", FileName = "ho-so.pdf", Path = "x" },
                new Attachment { PackageCode = "detail", VendorCode = "dv2", FileName = "bao-gia.pdf", Path = "y" });
            await context.SaveChangesAsync();
            var client = await SignIn("dv1");

            var package = await client.GetFromJsonAsync<PackageModel>("/api/packages/GetPackageDetail/detail");

            var listed = Assert.Single(package.Items);
            Assert.Equal((item.Id, "m-detail", "Xi măng", "tấn", "bao", 10.0), (listed.Id, listed.Code, listed.Description, listed.Unit, listed.OptionUnit, listed.Quantity));
            Assert.Equal("Loại detail", Assert.Single(package.Categories).Name);
            Assert.Equal(new[] { ("dv1", false), ("dv2", true) }, package.Vendors.OrderBy(x => x.Code).Select(x => (x.Code, x.Submitted)));
            Assert.Equal("ho-so.pdf", Assert.Single(package.Attachments).FileName);
            Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/packages/GetPackageDetail/unknown")).StatusCode);
        }

        /// <summary>
        /// Field names follow form binding for Items[0].ItemId and Items[0].Price of the quotation
        /// model, with a three-byte file under Files.
        /// </summary>
        private static MultipartFormDataContent Quotation(int itemId) => new MultipartFormDataContent
        {
            { new StringContent(itemId.ToString()), "Items[0].ItemId" },
            { new StringContent("1500"), "Items[0].Price" },
            { new ByteArrayContent(new byte[] { 1, 2, 3 }), "Files", "bao-gia.pdf" }
        };

        [Fact]
        public async Task CreateQuotationStoresOneQuotationOfAnInvitedVendor()
        {
            _api.AddVendor("qv1");
            _api.AddVendor("qv2");
            var item = await AddPackage("quote", "qv1");
            var client = await SignIn("qv1");

            // An item id that is not in the package is refused with 400 and stores nothing, so the
            // next call is still the vendor's first quotation.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/packages/CreateQuotation/quote", Quotation(item.Id + 1000))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/packages/CreateQuotation/quote", Quotation(item.Id))).StatusCode);

            // Quotation files go one folder deeper than package files, under the vendor's code.
            Assert.True(File.Exists(Path.Combine(_api.Folder, "e-bidding", "attachments", "quote", "qv1", "bao-gia.pdf")));
            var again = await client.PostAsync("/api/packages/CreateQuotation/quote", Quotation(item.Id));
            Assert.Equal((HttpStatusCode.BadRequest, "Đã có chào giá trên hệ thống!"), (again.StatusCode, await again.Content.ReadAsStringAsync()));
            // qv2 exists but was not invited to the package, so its quotation is refused with its
            // own message.
            var notInvited = await (await SignIn("qv2")).PostAsync("/api/packages/CreateQuotation/quote", Quotation(item.Id));
            Assert.Equal("Nhà cung cấp không trong danh sách mời thầu!", await notInvited.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task QuotationShowsTheVendorsPricedItemsAndFiles()
        {
            _api.AddVendor("gv1");
            var item = await AddPackage("priced", "gv1");
            var client = await SignIn("gv1");
            Assert.False((await client.GetFromJsonAsync<QuotationModel>("/api/packages/GetQuotation/priced")).Submitted);
            var file = new FormFile(new MemoryStream(new byte[] { 1 }), 0, 1, "Files", "gia.xlsx");
            var model = new CreateQuotationModel { Items = new List<CreateQuotationItemModel> { new CreateQuotationItemModel { ItemId = item.Id, Price = 99 } }, Files = new List<IFormFile> { file } };
            // The quotation is made through the service directly, with vendor gv1 as the third
            // argument, then read back over HTTP.
            Assert.True((await _api.Get<IPackageService>().CreateQuotation(model, "priced", "gv1")).Success);

            var quotation = await client.GetFromJsonAsync<QuotationModel>("/api/packages/GetQuotation/priced");

            Assert.True(quotation.Submitted);
            Assert.Equal((item.Id, 99.0), (Assert.Single(quotation.Items).ItemId, quotation.Items[0].Price));
            Assert.Equal("gia.xlsx", Assert.Single(quotation.Attachments).FileName);
        }

        [Fact]
        public async Task ProfileIsTheSignedInVendorsOwn()
        {
            _api.AddVendor("pv1", true, "pv1@vendor.example");
            await AddPackage("profile", "pv1");

            var profile = await (await SignIn("pv1")).GetFromJsonAsync<VendorDetailModel>("/api/vendors");

            Assert.Equal(("pv1", "Long pv1", true), (profile.Code, profile.LongTextName, profile.IsActive));
            Assert.Equal("pv1@vendor.example", Assert.Single(profile.Addresses).Data);
            // The profile's categories come from the category AddPackage created with pv1 in it.
            Assert.Equal(new[] { "Loại profile" }, profile.Categories);
        }

        [Fact]
        public async Task ChangingThePasswordRefusesTheOlderCookie()
        {
            _api.AddVendor("cp1");
            var client = await SignIn("cp1");
            // HandleCookies off lets this client send one fixed cookie taken from a second login
            // made before the password change.
            var oldCookie = _api.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false });
            // Only the name=value part of the first Set-Cookie is kept for the Cookie header.
            oldCookie.DefaultRequestHeaders.Add("Cookie", (await client.PostAsync("/api/account/login", Form("code", "cp1", "password", "pw-cp1"))).Headers.GetValues("Set-Cookie").First().Split(';')[0]);

            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/api/account/changePassword", Form("oldPassword", "wrong", "newPassword", "new"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/account/changePassword", Form("oldPassword", "pw-cp1", "newPassword", "new"))).StatusCode);

            // The cookie issued before the change is now refused, while client, which took cookies
            // from its own responses, still gets through.
            Assert.Equal(HttpStatusCode.Unauthorized, (await oldCookie.GetAsync("/api/vendors")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/vendors")).StatusCode);
        }

        [Fact]
        public async Task AResetPasswordLocksTheApiUntilItIsChanged()
        {
            _api.AddVendor("rp1");
            var context = _api.Get<BiddingDbContext>();
            // Setting IsResetPassword straight in the database makes the sign-in below a reset
            // session.
            context.Vendors.Find("rp1").IsResetPassword = true;
            await context.SaveChangesAsync();
            var client = await SignIn("rp1");

            // Other endpoints answer 423 until the password is changed; changing it lifts the lock
            // for the same client.
            Assert.Equal((HttpStatusCode)423, (await client.GetAsync("/api/packages/GetMyPackages")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/account/changePassword", Form("oldPassword", "pw-rp1", "newPassword", "new"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/packages/GetMyPackages")).StatusCode);
        }
    }
}
