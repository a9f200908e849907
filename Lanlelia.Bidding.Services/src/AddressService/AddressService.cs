/*
 * Adds and removes a vendor's contact entries (an address type from 1 to 3 plus free text) through
 * the shared database context, after finding the vendor by code among active vendors. Both methods
 * report the outcome as a string: empty on success, otherwise an error message for the caller to
 * show.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.AddressService.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.AddressService {
  public class AddressService : IAddressService {
    private readonly BiddingDbContext _context;
    public AddressService(BiddingDbContext context) {
      this._context = context;
    }

    public async Task<string> CreateAddress(string vendorCode, CreateAddressModel model) {
      var exist = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == vendorCode && x.IsActive);
      if (exist == null)
        return "Thông tin gói thầu không chính xác!";

      // Only types 1, 2 and 3 pass; for example 0 or 4 gets the same message as an unknown vendor.
      if (model.AddressType > 3 || model.AddressType < 1)
        return "Thông tin gói thầu không chính xác!";

      _context.Addresses.Add(new Data.Models.Address {
        AddressType = model.AddressType,
        Data = model.Data,
        VendorCode = exist.Code
      });
      await _context.SaveChangesAsync();
      return string.Empty;

    }

    public async Task<string> RemoveAddress(string vendorCode, int addressId) {
      var exist = await _context.Vendors.FirstOrDefaultAsync(x => x.Code == vendorCode && x.IsActive);
      if (exist == null)
        return "Thông tin gói thầu không chính xác!";

      // Matching the vendor's code as well as the id means one vendor cannot remove another
      // vendor's entry.
      var addressExist = await _context.Addresses.FirstOrDefaultAsync(x => x.VendorCode == exist.Code && x.Id == addressId);
      if (addressExist == null)
        return "Thông tin địa chỉ không chính xác!";

      // The count includes the entry being removed, so 1 means it is the last of its type and
      // removal is refused; with two type-2 entries, one can be removed.
      var typeCounts = await _context.Addresses.CountAsync(x => x.VendorCode == exist.Code && x.AddressType == addressExist.AddressType);
      if (typeCounts == 1) {
        return "Không thể xóa địa chỉ/email/số điện thoại cuối cùng!";
      }

      _context.Addresses.Remove(addressExist);
      await _context.SaveChangesAsync();
      return string.Empty;

    }

  }
}
