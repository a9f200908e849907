/*
 * Carries an in-memory attachment copy with its content type and file name.
 */
using System.IO;

namespace Lanlelia.Bidding.Services.BiddingAttachmentService.Models {
  public class BiddingAttachmentFileModel {
    public Stream FileStream { get; set; }
    public string ContentType { get; set; }
    public string FileName { get; set; }
  }
}
