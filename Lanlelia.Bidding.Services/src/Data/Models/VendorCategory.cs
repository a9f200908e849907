/*
 * Links a vendor to a category; the pair is the key.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class VendorCategory
    {
        public string VendorCode { get; set; }
        public int CategoryId { get; set; }
    }
}
