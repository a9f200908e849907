/*
 * Response shapes for one vendor's details, holding its address entries and category names as
 * filled in by the vendor service.
 */
using System.Collections.Generic;

namespace Lanlelia.Bidding.Services.VendorService.Models
{
    public class VendorDetailModel
    {
        public string Code { get; set; }
        public string LongTextName { get; set; }
        public string ShortTextName { get; set; }
        public bool IsActive { get; set; }
        public List<AddressModel> Addresses { get; set; }
        /// <summary>
        /// An entry is null when a linked category id matches no category.
        /// </summary>
        public List<string> Categories { get; set; }
    }

    public class AddressModel
    {
        public int Id { get; set; }
        public int AddressType { get; set; }
        public string Data { get; set; }
    }
}
