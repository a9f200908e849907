/*
 * Calls each Bidding service directly from the API's own container against a real temporary SQLite
 * database: addresses, attachments, categories, registration, Excel material import, moderators
 * and the back-office vendor calls. The class shares one ApiFactory, and so one database, so each
 * test keeps its rows apart with its own codes such as ad1, att, cu1 or bo2. Services and contexts
 * come from fresh scopes, so reads through Db show what a service saved rather than an entity it
 * still tracks.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.AddressService;
using Lanlelia.Bidding.Services.AddressService.Models;
using Lanlelia.Bidding.Services.BiddingAttachmentService;
using Lanlelia.Bidding.Services.CategoryService;
using Lanlelia.Bidding.Services.IdentityService;
using Lanlelia.Bidding.Services.IdentityService.Models;
using Lanlelia.Bidding.Services.MaterialService;
using Lanlelia.Bidding.Services.ModeratorService;
using Lanlelia.Bidding.Services.VendorService;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Service.UserService;
using Microsoft.AspNetCore.Http;
using OfficeOpenXml;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Lanlelia.Tests
{
    /// <summary>
    /// The Bidding services' calls that no endpoint makes, on services from the API's container.
    /// </summary>
    public class BiddingServiceTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;
        public BiddingServiceTests(ApiFactory api)
        {
            _api = api;
        }

        /// <summary>
        /// A new context on every read, so assertions see rows in the database, not tracked
        /// objects.
        /// </summary>
        private BiddingDbContext Db => _api.Get<BiddingDbContext>();

        [Fact]
        public async Task AddressesOfATypeAreAddedAndRemovedButNeverTheLast()
        {
            // ad1 starts with one email; ad2 is inactive, to show that an inactive vendor cannot
            // add addresses.
            _api.AddVendor("ad1", true, "ad1@vendor.example");
            _api.AddVendor("ad2", false);
            var addresses = _api.Get<IAddressService>();
            CreateAddressModel Model(int type) => new CreateAddressModel { AddressType = type, Data = "data " + type };

            // Types 1, 2 and 3 are each accepted for an active vendor.
            foreach (var type in new[] { 1, 2, 3 })
                Assert.Equal("", await addresses.CreateAddress("ad1", Model(type)));

            // Refused cases: type 0 and type 4 fall outside the three types, "unknown" has no
            // vendor row, and ad2 is inactive.
            foreach (var (code, type) in new[] { ("ad1", 0), ("ad1", 4), ("unknown", 1), ("ad2", 1) })
                Assert.NotEqual("", await addresses.CreateAddress(code, Model(type)));
            var own = Db.Addresses.Where(x => x.VendorCode == "ad1").ToList();
            // The seeded email plus one address of each new type gives 1, 2, 2, 3.
            Assert.Equal(new[] { 1, 2, 2, 3 }, own.Select(x => x.AddressType).OrderBy(x => x));
            _api.AddVendor("ad3", true, "ad3@vendor.example");
            // own[0] belongs to ad1, so removing it in ad3's name is refused.
            Assert.Equal("Thông tin địa chỉ không chính xác!", await addresses.RemoveAddress("ad3", own[0].Id));
            // ad1 has a single type-1 row, so removing it would leave none of that type, and the
            // call is refused.
            Assert.Equal("Không thể xóa địa chỉ/email/số điện thoại cuối cùng!", await addresses.RemoveAddress("ad1", own.Single(x => x.AddressType == 1).Id));
            // Type 2 has two rows, so one of them can go, and four rows become three.
            Assert.Equal("", await addresses.RemoveAddress("ad1", own.First(x => x.AddressType == 2).Id));
            Assert.Equal(3, Db.Addresses.Count(x => x.VendorCode == "ad1"));
        }

        [Fact]
        public async Task AttachmentFileIsReadFromDiskForItsPackageAndVendor()
        {
            var db = Db;
            db.Packages.Add(new Package { Code = "att" });
            var buyer = new Attachment { PackageCode = "att", FileName = "ho-so.pdf", Path = "buyer.pdf" };
            var vendor = new Attachment { PackageCode = "att", VendorCode = "av1", FileName = "gia.xlsx", Path = "vendor.xlsx" };
            // gone has a row but no file on disk, so reading it gives null.
            var gone = new Attachment { PackageCode = "att", FileName = "mat.pdf", Path = "gone.pdf" };
            db.Attachments.AddRange(buyer, vendor, gone);
            await db.SaveChangesAsync();
            // Files are written straight under Folder, which the factory made the attachments
            // root, at each row's Path.
            File.WriteAllText(Path.Combine(_api.Folder, "buyer.pdf"), "hồ sơ");
            File.WriteAllText(Path.Combine(_api.Folder, "vendor.xlsx"), "giá");
            var attachments = _api.Get<IBiddingAttachmentService>();

            var file = await attachments.GetAttachmentFile("att", buyer.Id);

            // The content type follows the extension, .pdf giving application/pdf and .xlsx the
            // Open XML spreadsheet type, and FileName is the stored display name rather than Path.
            Assert.Equal(("hồ sơ", "application/pdf", "ho-so.pdf"), (new StreamReader(file.FileStream).ReadToEnd(), file.ContentType, file.FileName));
            file = await attachments.GetAttachmentFile("att", vendor.Id, "av1");
            Assert.Equal(("giá", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"), (new StreamReader(file.FileStream).ReadToEnd(), file.ContentType));
            // A vendor's attachment is not handed to another vendor code.
            Assert.Null(await attachments.GetAttachmentFile("att", vendor.Id, "av2"));
            // An id with no row also gives null.
            Assert.Null(await attachments.GetAttachmentFile("att", 9999));
            Assert.Null(await attachments.GetAttachmentFile("att", gone.Id));
        }

        [Fact]
        public async Task CategoriesAreStoredOnlyForAKnownUserAndTheirOwnId()
        {
            // A category's owner must exist as a staff user, so one is added through the identity
            // side first.
            await _api.Get<IUserService>().AddUser(new User { Number = "cu1", FullName = "Phạm Mua" });
            var category = new Category { Name = "Gỗ", UserNumber = "cu1" };

            Assert.True(await _api.Get<ICategoryService>().Create(category));
            Assert.False(await _api.Get<ICategoryService>().Create(new Category { Name = "Đá", UserNumber = "nobody" }));
            var edited = new Category { Id = category.Id, Name = "Gỗ thông", Description = "Gỗ", UserNumber = "cu1" };
            // Refused for an id argument other than the model's own Id.
            Assert.False(await _api.Get<ICategoryService>().Edit(category.Id + 1, edited));
            // Refused as well when the model's UserNumber is not a known user.
            Assert.False(await _api.Get<ICategoryService>().Edit(category.Id, new Category { Id = category.Id, Name = "X", UserNumber = "nobody" }));
            Assert.True(await _api.Get<ICategoryService>().Edit(category.Id, edited));

            Assert.Equal("Gỗ thông", Db.Categories.Find(category.Id).Name);
            // The refused Create left no row behind.
            Assert.False(Db.Categories.Any(x => x.Name == "Đá"));
        }

        [Fact]
        public async Task RegisterStoresAPendingVendorWithItsContactsAndKnownCategories()
        {
            var category = _api.AddCategory("Sơn");
            var identity = _api.Get<IBiddingIdentityService>();
            // Category 9999 does not exist; it is dropped rather than failing the registration.
            var model = new RegisterVendorModel { Code = "rg1", Password = "mk", Email = "rg1@vendor.example", Address = "Hà Nội", Phone = "0900", LongTextName = "Công ty RG", Categories = new List<int> { category.Id, 9999 } };

            Assert.True((await identity.Register(model)).Success);

            // A new registration waits inactive for approval.
            Assert.False(Db.Vendors.Find("rg1").IsActive);
            // Address, email and phone are stored as types 1, 2 and 3.
            Assert.Equal(new[] { (1, "Hà Nội"), (2, "rg1@vendor.example"), (3, "0900") }, Db.Addresses.Where(x => x.VendorCode == "rg1").OrderBy(x => x.AddressType).Select(x => new { x.AddressType, x.Data }).AsEnumerable().Select(x => (x.AddressType, x.Data)));
            Assert.Equal(new[] { category.Id }, Db.VendorCategories.Where(x => x.VendorCode == "rg1").Select(x => x.CategoryId));
            // A second registration with the same code is refused with a message.
            Assert.Equal("Mã số thuế này đã đăng ký trên hệ thống!", (await identity.Register(model)).Message);
            // An unapproved vendor is not returned as a user until Approve.
            Assert.Null(await identity.GetUserByCode("rg1"));
            Assert.True(await _api.Get<IVendorService>().Approve("rg1"));
            // After Approve the vendor is found, and FullName is taken from LongTextName.
            Assert.Equal("Công ty RG", (await _api.Get<IBiddingIdentityService>().GetUserByCode("rg1")).FullName);
        }

        [Fact]
        public async Task MaterialsAreImportedFromExcelUntilTheFirstBlankCode()
        {
            var db = Db;
            // vt0 already exists, so the import reports it as not added.
            db.Materials.Add(new Material { Code = "vt0" });
            await db.SaveChangesAsync();
            using var excel = new ExcelPackage();
            var sheet = excel.Workbook.Worksheets.Add("Vật tư");
            // Row 1 is a header and is skipped; data starts at row 2, with columns A to D read as
            // code, description, unit and OptionUnit.
            sheet.Cells["A1:D1"].Value = "Tiêu đề";
            sheet.Cells["A2"].Value = "vt1";
            sheet.Cells["B2"].Value = "Thép";
            sheet.Cells["C2"].Value = "kg";
            sheet.Cells["D2"].Value = "tấn";
            sheet.Cells["A3"].Value = "vt2";
            sheet.Cells["A4"].Value = "vt0";
            // Row 5 is left blank, so the import stops there and never reads vt9 on row 6.
            sheet.Cells["A6"].Value = "vt9";
            var bytes = excel.GetAsByteArray();

            // FormFile wraps the in-memory workbook as an upload named "file".
            var results = (await _api.Get<IMaterialService>().AddMaterialFromExcel(new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "vt.xlsx"))).ToList();

            // The results keep sheet order, with one entry for each row read, the refused vt0
            // included.
            Assert.Equal(new[] { ("vt1", true), ("vt2", true), ("vt0", false) }, results.Select(x => (x.Code, x.IsAdded)));
            Assert.Equal("Material đã có trên hệ thống", results[2].Message);
            var vt1 = Db.Materials.Find("vt1");
            Assert.Equal(("Thép", "kg", "tấn"), (vt1.Description, vt1.Unit, vt1.OptionUnit));
            var vt2 = Db.Materials.Find("vt2");
            // Empty cells are stored as empty strings, not null.
            Assert.Equal(("", "", ""), (vt2.Description, vt2.Unit, vt2.OptionUnit));
            Assert.Null(Db.Materials.Find("vt9"));
        }

        [Fact]
        public async Task ModeratorsPairKnownUsersWithRolesOnce()
        {
            // A moderator role can only go to a known staff user.
            await _api.Get<IUserService>().AddUser(new User { Number = "mu1", FullName = "Đỗ Duyệt" });
            var moderators = _api.Get<IBiddingModeratorService>();

            Assert.True(await moderators.Create("mu1", "Duyet"));
            // The same user and role a second time is refused, since the composite key holds each
            // pair once.
            Assert.False(await moderators.Create("mu1", "Duyet"));
            Assert.False(await moderators.Create("nobody", "Duyet"));
            // Check reads the user from the request in the accessor, so a request signed in as mu1
            // is set first.
            _api.Request("mu1");
            Assert.True(await moderators.Check("Duyet"));
            Assert.False(await moderators.Check("Mua"));
            // Each listed moderator carries the user's FullName next to the role.
            Assert.Equal(("Đỗ Duyệt", "Duyet"), (await moderators.GetModerators()).Where(x => x.UserNumber == "mu1").Select(x => (x.FullName, x.Role)).Single());
            // Removing a role the user does not hold returns false.
            Assert.False(await moderators.Remove("mu1", "Mua"));
            Assert.True(await moderators.Remove("mu1", "Duyet"));
            // The only moderator row is gone, so the list is empty across the whole shared
            // database.
            Assert.Empty(await moderators.GetModerators());
        }

        [Fact]
        public async Task BackOfficeListsShowsAndRejectsPendingVendors()
        {
            // bo1 is active with no addresses; bo2 is pending, with one email and one category.
            _api.AddVendor("bo1");
            _api.AddVendor("bo2", false, "bo2@vendor.example");
            _api.AddCategory("Nhựa", "bo2");
            var vendors = _api.Get<IVendorService>();

            // GetVendors defaults to active vendors; passing false lists the pending ones.
            Assert.Contains("bo1", (await vendors.GetVendors()).Select(x => x.Code));
            Assert.Equal("Long bo2", (await vendors.GetVendors(false)).Single(x => x.Code == "bo2").LongTextName);
            Assert.DoesNotContain("bo2", (await vendors.GetVendors()).Select(x => x.Code));
            var detail = await vendors.GetVendorDetail("bo2");
            // The detail holds the vendor's state, its addresses and its category names.
            Assert.Equal((false, "bo2@vendor.example", "Nhựa"), (detail.IsActive, detail.Addresses.Single().Data, detail.Categories.Single()));
            // Reject refuses an active vendor.
            Assert.False(await vendors.Reject("bo1"));
            Assert.True(await vendors.Reject("bo2"));
            // A rejected vendor is deleted, so no detail is found, and its addresses and category
            // links go with it.
            Assert.Null(await vendors.GetVendorDetail("bo2"));
            Assert.False(Db.Addresses.Any(x => x.VendorCode == "bo2") || Db.VendorCategories.Any(x => x.VendorCode == "bo2"));
        }
    }
}
