/*
 * One quoted price for a package item, identified by ItemId.
 */
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreateQuotationItemModel
    {
        public int ItemId { get; set; }
        public double Price { get; set; }
    }
}
