/*
 * Outcome of submitting a quotation: success flag plus message text.
 */
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreateQuotationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
