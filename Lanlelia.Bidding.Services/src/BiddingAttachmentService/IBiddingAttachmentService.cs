/*
 * Fetches the file behind a package attachment; the tests get null for an unknown id, for another
 * vendor's file or for a missing file.
 */
using Lanlelia.Bidding.Services.BiddingAttachmentService.Models;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.BiddingAttachmentService
{
    public interface IBiddingAttachmentService
    {
        Task<BiddingAttachmentFileModel> GetAttachmentFile(string packageCode, int fileId, string vendorCode = "");
    }
}
