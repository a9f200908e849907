/*
 * Per-row outcome of the material Excel import, keyed by material code.
 */
namespace Lanlelia.Bidding.Services.MaterialService.Models
{
    public class AddMaterialFromExcelResult
    {
        public string Code { get; set; }
        public bool IsAdded { get; set; }
        public string Message { get; set; }
    }
}
