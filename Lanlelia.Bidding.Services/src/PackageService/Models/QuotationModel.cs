/*
 * Read model of one quotation: whether it was submitted, its prices per package item keyed by
 * ItemId, and its attachments. Both lists start empty rather than null.
 */
using System.Collections.Generic;
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class QuotationModel
    {
        public bool Submitted { get; set; }
        public List<QuotationItemModel> Items { get; set; } = new List<QuotationItemModel>();
        public List<QuotationAttachmentModel> Attachments { get; set; } = new List<QuotationAttachmentModel>();
    }
    public class QuotationItemModel
    {
        public int ItemId { get; set; }
        public double Price { get; set; }
    }
    public class QuotationAttachmentModel
    {
        public int Id { get; set; }
        public string FileName { get; set; }
    }
}
