/*
 * Reads an attachment of a package from the configured storage root into memory and returns it
 * with a content type worked out from its file name. It returns null when the package, the
 * attachment record, the file on disk or a known content type is missing. The vendor filter is
 * optional.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.BiddingAttachmentService.Models;
using Lanlelia.FileStorage;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.BiddingAttachmentService {
  public class BiddingAttachmentService : IBiddingAttachmentService {

    private readonly BiddingDbContext _context;
    private readonly RootDirConfig _rootDirConf;
    public BiddingAttachmentService(BiddingDbContext context, RootDirConfig rootDirConf) {
      this._context = context;
      this._rootDirConf = rootDirConf;
    }

    public async Task<BiddingAttachmentFileModel> GetAttachmentFile(string packageCode, int fileId, string vendorCode = "") {
      var package = await _context.Packages.FirstOrDefaultAsync(x => x.Code == packageCode);
      if (package == null)
        return null;
      // With the default empty vendorCode any attachment of the package matches; otherwise it must
      // belong to that vendor.
      var file = await _context.Attachments.FirstOrDefaultAsync(x => x.PackageCode == packageCode && x.Id == fileId && (vendorCode == "" || x.VendorCode == vendorCode));
      if (file == null)
        return null;

      // The stored path is relative and is joined to the configured root directory.
      var filepath = Path.Combine(_rootDirConf.Path, file.Path);

      if (File.Exists(filepath)) {
        // Copying the whole file into memory lets the file handle close before returning; the
        // caller receives only the memory copy.
        var memory = new MemoryStream();
        using (var stream = new FileStream(filepath, FileMode.Open)) {
          await stream.CopyToAsync(memory);
        }
        // Rewinding to the start so the caller reads the copied content from the first byte.
        memory.Position = 0;
        var provider = new FileExtensionContentTypeProvider();
        string contentType;
        // The type comes from the stored file name's extension, so an unknown extension yields
        // null even though the file exists.
        if (!provider.TryGetContentType(file.FileName, out contentType)) {
          return null;
        } else {
          return new BiddingAttachmentFileModel {
            FileStream = memory,
            ContentType = contentType,
            FileName = file.FileName
          };
        }

      } else {
        return null;
      }

    }


  }
}
