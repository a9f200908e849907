/*
 * Links a package to a vendor; the pair is the key.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class PackageVendor
    {
        public string PackageCode { get; set; }
        public string VendorCode { get; set; }
    }
}
