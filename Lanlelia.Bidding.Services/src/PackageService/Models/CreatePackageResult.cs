/*
 * Outcome of package creation: a success flag and a message.
 */
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreatePackageResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
