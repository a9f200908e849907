/*
 * Creates a package for a staff user and a quotation by a vendor on a package, and reads packages
 * and quotations back by their codes. GetPackageList takes optional filters by user, vendor and
 * status, and GetPackage loads vendors only on request.
 */
using Lanlelia.Bidding.Services.PackageService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.PackageService
{
    public interface IPackageService
    {
        Task<CreatePackageResult> CreatePackage(CreatePackageModel model, string userNumber);
        Task<CreateQuotationResult> CreateQuotation(CreateQuotationModel model, string packageCode, string vendorCode);
        Task<PackageModel> GetPackage(string packageCode, bool withVendors = false);
        Task<IEnumerable<PackageModel>> GetPackageList(string userNumber = "", string vendorCode = "", int status = -1);
        Task<QuotationModel> GetQuotation(string packageCode, string vendorCode);
    }
}
