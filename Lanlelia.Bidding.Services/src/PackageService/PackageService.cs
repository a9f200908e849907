/*
 * Stores tenders (packages) with their item lists, categories, invited vendors and attachments,
 * and stores vendor quotations against them, all through one BiddingDbContext. A package's own
 * item and attachment rows have an empty VendorCode. A quotation copies those item rows with the
 * vendor's code and price, and puts its files in a per-vendor subfolder; the read methods tell the
 * two apart by that column. Both create methods run their database writes inside one transaction
 * and write uploaded files under the configured root, checking each path with IsInsideDirectory
 * first. Status 0, 1 or 2 is worked out from Begin and End against the local clock.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.IdentityService.Models;
using Lanlelia.Bidding.Services.PackageService.Models;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.Configuration.Services.ConfigService.Models;
using Lanlelia.ExternalService.EmailService;
using Lanlelia.FileStorage;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.PackageService
{
    /// <summary>
    /// Implements IPackageService over the single context given to the constructor, so its calls
    /// share that context's change tracker and current transaction.
    /// </summary>
    public class PackageService : IPackageService
    {
        private readonly BiddingDbContext _context;
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Root folder under which both package and quotation files are stored, beneath
        /// "e-bidding/attachments".
        /// </summary>
        private readonly RootDirConfig _rootDirConf;
        /// <summary>
        /// Its GetConfig result decides whether invitations go out: a null config means no mail is
        /// sent.
        /// </summary>
        private readonly IConfigService<BiddingEmailConfig> _emailConfigSer;
        private readonly IEmailService _emailSer;

        public PackageService(BiddingDbContext context,
            IHttpContextAccessor httpContextAccessor,
            RootDirConfig rootDirConf,
            IConfigService<BiddingEmailConfig> emailConfigSer,
            IEmailService emailSer)
        {
            _context = context;
            _httpContextAccessor = httpContextAccessor;
            _rootDirConf = rootDirConf;
            _emailConfigSer = emailConfigSer;
            _emailSer = emailSer;
        }

        /// <summary>
        /// Returns a result rather than throwing for expected failures. A duplicate code, an
        /// unknown material, an unknown category or an unusable vendor each give Success false with
        /// a message, and the last three also roll back what was already saved.
        /// </summary>
        public async Task<CreatePackageResult> CreatePackage(CreatePackageModel model, string userNumber)
        {
            var result = new CreatePackageResult();
            
            // The duplicate check runs before the transaction starts, so it only finds codes that
            // are already committed.
            var existed = await _context.Packages.FirstOrDefaultAsync(x => x.Code == model.Code);
            if (existed != null)
            {
                result.Success = false;
                result.Message = "Mã gói thầu đã tồn tại trên hệ thống!";
                return result;
            }

            // Each stage below calls SaveChangesAsync inside this one transaction, so a later
            // rejection or exception also undoes the package row and every row added before it.
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var package = new Package
                {
                    Begin = model.Begin,
                    Code = model.Code,
                    CreatedBy = userNumber,
                    Description = model.Description,
                    End = model.End,
                    Name = model.Name
                };
                _context.Packages.Add(package);

                // The package is saved first so the items, category links, vendor links and
                // attachments that follow can refer to its Code.
                await _context.SaveChangesAsync();

                // All materials are loaded once and matched in memory; the first item whose
                // MaterialCode matches none stops the whole creation.
                var materials = await _context.Materials.ToListAsync();
                var items = new List<Item>();
                foreach (var itemModel in model.Items)
                {
                    var material = materials.FirstOrDefault(x => x.Code == itemModel.MaterialCode);
                    if (material == null)
                    {
                        result.Success = false;
                        result.Message = "Không tìm thấy mã vật tư/dịch vụ trên hệ thống!";
                        await transaction.RollbackAsync();
                        return result;
                    }

                    // These rows have no VendorCode or Price; they are the package's template
                    // items that quotations later copy.
                    items.Add(new Item
                    {
                        Begin = itemModel.Begin,
                        End = itemModel.End,
                        MaterialCode = material.Code,
                        No = itemModel.No,
                        Note = itemModel.Note,
                        OptionQuantity = itemModel.OptionQuantity,
                        PackageCode = package.Code,
                        Quantity = itemModel.Quantity,
                        Spec = itemModel.Spec
                    });
                }

                _context.Items.AddRange(items);
                await _context.SaveChangesAsync();

                // Category ids are checked the same way. An empty Categories list adds no links
                // and also makes the vendor lookup below find nothing.
                var categories = await _context.Categories.ToListAsync();
                var packageCategories = new List<PackageCategory>();
                foreach (var categoryId in model.Categories)
                {
                    var category = categories.FirstOrDefault(x => x.Id == categoryId);
                    if (category == null)
                    {
                        result.Success = false;
                        result.Message = "Không tìm thấy loại gói thầu trên hệ thống!";
                        await transaction.RollbackAsync();
                        return result;
                    }

                    packageCategories.Add(new PackageCategory
                    {
                        CategoryId = categoryId,
                        PackageCode = package.Code
                    });
                }
                _context.PackageCategories.AddRange(packageCategories);
                await _context.SaveChangesAsync();

                // A vendor is accepted only if it is registered in at least one of the chosen
                // categories. With Categories [3] and a vendor listed only under category 5, the
                // lookup returns null and the whole package is rolled back.
                var vendorCategories = await _context.VendorCategories.Where(x => model.Categories.Contains(x.CategoryId)).ToListAsync();
                var packageVendors = new List<PackageVendor>();
                foreach (var vendorCode in model.Vendors)
                {
                    var vendorCategory = vendorCategories.FirstOrDefault(x => x.VendorCode == vendorCode);
                    if (vendorCategory == null)
                    {
                        result.Success = false;
                        result.Message = "Không tìm thấy nhà cung cấp hợp lệ trên hệ thống!";
                        await transaction.RollbackAsync();
                        return result;
                    }

                    packageVendors.Add(new PackageVendor
                    {
                        VendorCode = vendorCategory.VendorCode,
                        PackageCode = package.Code
                    });
                }
                
                _context.PackageVendors.AddRange(packageVendors);
                await _context.SaveChangesAsync();

                var attachments = new List<Attachment>();
                // The package's files go to e-bidding/attachments/{Code} under the root, so the
                // package code becomes a folder name; this is why the check below is needed.
                var relativePath = Path.Combine("e-bidding", "attachments", package.Code);
                var absolutePath = Path.Combine(_rootDirConf.Path, relativePath);

                // A code such as "../x" resolves outside the attachments folder and is rejected;
                // the catch below turns the exception into the generic failure with a rollback.
                if (!IsInsideDirectory(Path.Combine(_rootDirConf.Path, "e-bidding", "attachments"), absolutePath))
                {
                    throw new InvalidOperationException("Invalid package code.");
                }
                
                if (!Directory.Exists(absolutePath))
                {
                    Directory.CreateDirectory(absolutePath);
                }

                foreach (var file in model.Files)
                {
                    // GetFileName keeps only the last segment of the uploaded name, so "a/b.pdf"
                    // is stored as "b.pdf". The check that follows still rejects names that
                    // resolve somewhere else.
                    var fileName = Path.GetFileName(file.FileName);
                    var fullFilePath = Path.Combine(absolutePath, fileName);
                    if (!IsInsideDirectory(absolutePath, fullFilePath))
                    {
                        throw new InvalidOperationException("Invalid file name.");
                    }

                    // The Attachment row keeps the path relative to the root, not the absolute
                    // one.
                    var filePath = Path.Combine(relativePath, fileName);
                    // FileMode.Create replaces any existing file with the same name in that
                    // folder.
                    using (var stream = new FileStream(fullFilePath, FileMode.Create))
                    {
                        await file.CopyToAsync(stream);
                    }

                    attachments.Add(new Attachment
                    {
                        FileName = fileName,
                        Path = filePath,
                        PackageCode = package.Code
                    });
                }

                _context.Attachments.AddRange(attachments);
                await _context.SaveChangesAsync();

                // Everything after this point only reads and sends mail; the package data is final
                // once this call returns.
                await transaction.CommitAsync();

                // Only the e-mail addresses of invited vendors are mailed. An invited vendor
                // without one gets no email.
                var addresses = await _context.Addresses.Where(x => x.AddressType == (int)RegisterAddressType.Email && model.Vendors.Contains(x.VendorCode)).ToListAsync();

                var request = _httpContextAccessor.HttpContext.Request;

                var host = request.Host;
                var protocol = request.Scheme;

                var link = "https://ebidding.example";

                // Subject and HTML body are built from the stored package; both times are
                // formatted as hour:minute followed by day/month/year.
                var subject = $"Thư mời chào giá gói thầu: #{package.Code} {package.Name}";
                var body = $"<p><strong>Thư mời chào giá gói thầu {package.Name}</strong></p>" +
                    $"<p>Mã số gói thầu: {package.Code}</p>" +
                    $"<p>Thời gian mở thầu: {package.Begin.ToString("HH:mm dd/MM/yyyy")}</p>" +
                    $"<p>Thời gian đóng thầu: {package.End.ToString("HH:mm dd/MM/yyyy")}</p>" +
                    $"<p><strong>Hình thức truy cập tải hồ sơ và chào giá:</strong></p>" +
                    $"<p>Tải khoản truy cập: Mã số thuế công ty</p>" +
                    $"<p>Mật khẩu: [Mật khẩu đã đăng ký tại hệ thống]</p>" +
                    $"<p>Quý công ty vui lòng truy cập website và tải hồ sơ mời chào giá tại địa chỉ: {link} </p>" +
                    $"<p>Trân trọng cảm ơn!</p>";

                // With no e-mail configuration the package is still reported as created, just
                // without invitations.
                var config = await _emailConfigSer.GetConfig();
                if (config != null)
                {
                    // All recipients are passed in one call, as the Data values of the selected
                    // address rows.
                    await _emailSer.SendEmailAsync(config, addresses.Select(x => x.Data).ToList(), subject, body, true);
                }

                result.Success = true;
                return result;
            }
            catch
            {
                // After the commit there is nothing to roll back: the tender is stored, and is
                // reported so even where its invitations failed.
                if (_context.Database.CurrentTransaction == null)
                {
                    result.Success = true;
                    return result;
                }
                result.Success = false;
                result.Message = "Đã có lỗi xảy ra. Vui lòng thử lại sau!";
                await transaction.RollbackAsync();
                return result;
            }
        }

        /// <summary>
        /// A vendor may quote once per package, and only if invited. Each of these checks returns
        /// Success false with a message before any transaction starts.
        /// </summary>
        public async Task<CreateQuotationResult> CreateQuotation(CreateQuotationModel model, string packageCode, string vendorCode)
        {
            var result = new CreateQuotationResult();

            var package = await _context.Packages.FirstOrDefaultAsync(x => x.Code == packageCode);
            if (package == null)
            {
                result.Success = false;
                result.Message = "Gói thầu không tồn tại!";
                return result;
            }

            var isInvited = await _context.PackageVendors.AnyAsync(x => x.PackageCode == package.Code && x.VendorCode == vendorCode);
            if (!isInvited)
            {
                result.Success = false;
                result.Message = "Nhà cung cấp không trong danh sách mời thầu!";
                return result;
            }

            // Any item row already carrying this vendor's code counts as a prior quotation. A
            // quotation saved with no items leaves no such row, so the vendor can submit again.
            var submitted = await _context.Items.FirstOrDefaultAsync(x => x.PackageCode == package.Code && x.VendorCode == vendorCode);
            if (submitted != null)
            {
                result.Success = false;
                result.Message = "Đã có chào giá trên hệ thống!";
                return result;
            }

            // Only the package's template rows (empty VendorCode) can be matched by ItemId.
            var items = await _context.Items.Where(x => x.PackageCode == package.Code && string.IsNullOrEmpty(x.VendorCode)).ToListAsync();
            
            await using var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var newItems = new List<Item>();

                foreach (var itemModel in model.Items)
                {
                    var item = items.FirstOrDefault(x => x.Id == itemModel.ItemId);
                    if (item == null)
                    {
                        result.Success = false;
                        result.Message = "Vật tư/dịch vụ không có trong gói thầu!";
                        await transaction.RollbackAsync();
                        return result;
                    }

                    // Copies the template row and adds the vendor code and price. No is set to the
                    // template row's Id, which GetQuotation returns as ItemId to link each price
                    // back to its template item.
                    newItems.Add(new Item
                    {
                        Begin = item.Begin,
                        End = item.End,
                        MaterialCode = item.MaterialCode,
                        No = item.Id,
                        Note = item.Note,
                        OptionQuantity = item.OptionQuantity,
                        PackageCode = package.Code,
                        Quantity = item.Quantity,
                        Spec = item.Spec,
                        VendorCode = vendorCode,
                        Price = itemModel.Price
                    });
                }

                _context.Items.AddRange(newItems);
                await _context.SaveChangesAsync();

                var attachments = new List<Attachment>();
                // Quotation files go one level deeper, under {package code}/{vendor code}. The
                // check compares the result against the shared attachments root, not against the
                // package folder.
                var relativePath = Path.Combine("e-bidding", "attachments", package.Code, vendorCode);
                var absolutePath = Path.Combine(_rootDirConf.Path, relativePath);

                if (!IsInsideDirectory(Path.Combine(_rootDirConf.Path, "e-bidding", "attachments"), absolutePath))
                {
                    throw new InvalidOperationException("Invalid attachment folder.");
                }

                if (!Directory.Exists(absolutePath))
                {
                    Directory.CreateDirectory(absolutePath);
                }

                foreach (var file in model.Files)
                {
                    var fileName = Path.GetFileName(file.FileName);
                    var fullFilePath = Path.Combine(absolutePath, fileName);
                    if (!IsInsideDirectory(absolutePath, fullFilePath))
                    {
                        throw new InvalidOperationException("Invalid file name.");
                    }

                    var filePath = Path.Combine(relativePath, fileName);
                    using (var stream = new FileStream(fullFilePath, FileMode.Create))
                    {
                        await file.CopyToAsync(stream);
                    }

                    // Setting VendorCode keeps these files out of GetPackage's attachment list,
                    // which reads only rows with an empty VendorCode.
                    attachments.Add(new Attachment
                    {
                        FileName = fileName,
                        Path = filePath,
                        PackageCode = package.Code,
                        VendorCode = vendorCode
                    });
                }

                _context.Attachments.AddRange(attachments);
                await _context.SaveChangesAsync();

                await transaction.CommitAsync();

                result.Success = true;
                return result;
            }
            catch
            {
                // Any exception, including the path checks above, ends in a rollback and the
                // generic message.
                result.Success = false;
                result.Message = "Đã có lỗi xảy ra. Vui lòng thử lại sau!";
                await transaction.RollbackAsync();
                return result;
            }
        }

        /// <summary>
        /// Returns null for an unknown code. withVendors adds the invited vendors and whether each
        /// has quoted; everything else is always filled in.
        /// </summary>
        public async Task<PackageModel> GetPackage(string packageCode, bool withVendors = false)
        {
            var package = await _context.Packages.FirstOrDefaultAsync(x => x.Code == packageCode);
            if (package == null)
            {
                return null;
            }

            var result = new PackageModel
            {
                Code = package.Code,
                Begin = package.Begin,
                Description = package.Description,
                End = package.End,
                Name = package.Name,
            };

            // These three checks match GetStatus, and each reads DateTime.Now again. Begin equal
            // to now counts as open (1), and so does End equal to now.
            if (package.Begin > DateTime.Now)
            {
                result.Status = 0;
            }
            
            if (package.Begin <= DateTime.Now && package.End >= DateTime.Now)
            {
                result.Status = 1;
            }

            if (package.End < DateTime.Now)
            {
                result.Status = 2;
            }

            // Material is included because the description, unit and option unit come from it.
            var items = await _context.Items.Include(x => x.Material).Where(x => x.PackageCode == packageCode && string.IsNullOrEmpty(x.VendorCode)).ToListAsync();
            foreach (var item in items)
            {
                var itemModel = new ItemModel
                {
                    Id = item.Id,
                    Begin = item.Begin,
                    Code = item.MaterialCode,
                    Description = item.Material.Description,
                    End = item.End,
                    No = item.No,
                    Note = item.Note,
                    OptionQuantity = item.OptionQuantity,
                    OptionUnit = item.Material.OptionUnit,
                    Quantity = item.Quantity,
                    Spec = item.Spec,
                    Unit = item.Material.Unit
                };

                result.Items.Add(itemModel);
            }

            var packageCategories = await _context.PackageCategories.Where(x => x.PackageCode == package.Code).ToListAsync();
            // Only category names are returned; the ids are matched against the package's link
            // rows.
            var categories = await _context.Categories.Where(x => packageCategories.Select(c => c.CategoryId).Contains(x.Id)).ToListAsync();
            foreach (var category in categories)
            {
                result.Categories.Add(new CategoryModel
                {
                    Name = category.Name
                });
            }

            if (withVendors)
            {
                var packageVendors = await _context.PackageVendors.Where(x => x.PackageCode == package.Code).ToListAsync();
                var vendors = await _context.Vendors.Where(x => packageVendors.Select(v => v.VendorCode).Contains(x.Code)).ToListAsync();
                // A vendor counts as Submitted when it has at least one priced item row for this
                // package.
                var pricedItems = await _context.Items.Where(x => x.PackageCode == package.Code && !string.IsNullOrEmpty(x.VendorCode)).ToListAsync();
                foreach (var vendor in vendors)
                {
                    result.Vendors.Add(new VendorModel
                    {
                        Code = vendor.Code,
                        LongTextName = vendor.LongTextName,
                        ShortTextName = vendor.ShortTextName,
                        Submitted = pricedItems.Any(x => x.VendorCode == vendor.Code)
                    });
                }
            }

            // Only the package's own files are listed; quotation files carry a VendorCode and are
            // left out.
            var attachments = await _context.Attachments.Where(x => x.PackageCode == package.Code && string.IsNullOrEmpty(x.VendorCode)).ToListAsync();
            foreach (var attachment in attachments)
            {
                result.Attachments.Add(new AttachmentModel
                {
                    FileName = attachment.FileName,
                    Id = attachment.Id,
                });
            }

            return result;
        }
        
        /// <summary>
        /// Empty strings skip the creator and vendor filters. Status 0, 1 or 2 filters by period,
        /// and any other value, such as the default -1, returns all matching packages.
        /// </summary>
        public async Task<IEnumerable<PackageModel>> GetPackageList(string userNumber = "", string vendorCode = "", int status = -1)
        {
            var packageVendors = new List<PackageVendor>();
            // The vendor's package codes are loaded first, and the Contains in the next query
            // matches packages against that list.
            if (vendorCode != "")
            {
                packageVendors = await _context.PackageVendors.Where(x => x.VendorCode == vendorCode).ToListAsync();
            }
            var packages = await _context.Packages.Where(x => (userNumber == "" || x.CreatedBy == userNumber) && (vendorCode == "" || packageVendors.Select(y => y.PackageCode).Contains(x.Code))).ToListAsync();
            // The status filter runs in memory on the loaded list, so every package that passes
            // the first two filters is read from the database.
            switch (status)
            {
                case 0: //chua xay ra
                    packages = packages.Where(x => x.Begin > DateTime.Now).ToList();
                    break;
                case 1: //dang xay ra
                    packages = packages.Where(x => x.Begin <= DateTime.Now && x.End >= DateTime.Now).ToList();
                    break;
                case 2: //da ket thuc
                    packages = packages.Where(x => x.End < DateTime.Now).ToList();
                    break;
            }
            
            // The projection is not materialised, so GetStatus runs when the caller enumerates the
            // result and uses the clock at that moment.
            return packages.Select(x => new PackageModel
            {
                Begin = x.Begin,
                End = x.End,
                Code = x.Code,
                Description = x.Description,
                Name = x.Name,
                Status = GetStatus(x)
            });
        }

        /// <summary>
        /// Returns null for an unknown package, and a model with only Submitted false when the
        /// vendor has no item rows there.
        /// </summary>
        public async Task<QuotationModel> GetQuotation(string packageCode, string vendorCode)
        {
            var package = await _context.Packages.FirstOrDefaultAsync(x => x.Code == packageCode);
            if (package == null)
            {
                return null;
            }

            var items = await _context.Items.Where(x => x.PackageCode == package.Code && x.VendorCode == vendorCode).ToListAsync();
            if (items.Count == 0)
            {
                return new QuotationModel
                {
                    Submitted = false
                };
            }

            var result = new QuotationModel();
            var attachments = await _context.Attachments.Where(x => x.PackageCode == package.Code && x.VendorCode == vendorCode).ToListAsync();
            result.Submitted = true;
            // ItemId comes from No, which CreateQuotation filled with the template item's Id.
            result.Items = items.Select(x => new QuotationItemModel
            {
                ItemId = x.No,
                Price = x.Price
            }).ToList();

            result.Attachments = attachments.Select(x => new QuotationAttachmentModel
            {
                Id = x.Id,
                FileName = x.FileName
            }).ToList();

            return result;
        }

        #region helpers
        /// <summary>
        /// True only for a path strictly below baseDir once both are made absolute. The added
        /// trailing separator stops ".../attachments2/x" from matching ".../attachments", and the
        /// length test rejects baseDir itself. The comparison is ordinal, so letter case must
        /// match.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal) && fullPath.Length > fullBase.Length;
        }

        /// <summary>
        /// Uses the same boundaries as GetPackage: with Begin 09:00 and End 17:00, a check at 08:59
        /// gives 0, a check at 09:00 or 17:00 gives 1, and a check at 17:01 gives 2.
        /// </summary>
        private int GetStatus(Package package)
        {
            if (package.Begin > DateTime.Now)
            {
                return 0;
            }

            if (package.Begin <= DateTime.Now && package.End >= DateTime.Now)
            {
                return 1;
            }

            return 2;
        }
        #endregion
    }
}
