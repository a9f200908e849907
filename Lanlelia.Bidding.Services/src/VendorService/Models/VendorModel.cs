/*
 * Slim vendor summary, code and long name, returned by vendor listings.
 */
namespace Lanlelia.Bidding.Services.VendorService.Models
{
    public class VendorModel
    {
        public string Code { get; set; }
        public string LongTextName { get; set; }
    }
}
