/*
 * Back-office handling of suppliers: lists them by active state, shows detail, and approves or
 * rejects them; the tests see Reject refuse an active vendor.
 */
using Lanlelia.Bidding.Services.VendorService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.VendorService
{
    public interface IVendorService
    {
        Task<bool> Approve(string code);
        Task<VendorDetailModel> GetVendorDetail(string code);
        Task<IEnumerable<VendorModel>> GetVendors(bool isActive = true);
        Task<bool> Reject(string code);
    }
}
