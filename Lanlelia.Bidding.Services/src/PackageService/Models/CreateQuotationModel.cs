/*
 * Quotation submission input: item prices and uploaded files; both lists start null.
 */
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreateQuotationModel
    {
        public List<CreateQuotationItemModel> Items { get; set; }
        public List<IFormFile> Files { get; set; }
    }
}
