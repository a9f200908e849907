/*
 * Links a package to a category; the pair is the key.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class PackageCategory
    {
        public string PackageCode { get; set; }
        public int CategoryId { get; set; }
    }
}
