/*
 * A file of a package, stored at Path under the attachments folder and shown as FileName;
 * VendorCode ties it to one vendor.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class Attachment
    {
        public int Id { get; set; }
        public string PackageCode { get; set; }
        public string VendorCode { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
    }
}
