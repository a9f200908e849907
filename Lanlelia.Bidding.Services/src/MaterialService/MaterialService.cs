/*
 * Imports materials from the first worksheet of an uploaded Excel workbook into the Materials
 * table and returns one result per row read. Each row is checked against the database by code and,
 * if new, inserted and saved on its own before the next row is read. A failed or skipped row
 * therefore never rolls back rows already saved. Because each row is committed before the next, a
 * code that appears twice in the sheet is reported as already existing on its second appearance.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.MaterialService.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using OfficeOpenXml;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Lanlelia.Bidding.Services.MaterialService
{
    public class MaterialService : IMaterialService
    {
        private readonly BiddingDbContext _context;
        public MaterialService(BiddingDbContext context)
        {
            _context = context;
        }
        public async Task<IEnumerable<AddMaterialFromExcelResult>> AddMaterialFromExcel(IFormFile file)
        {
            var result = new List<AddMaterialFromExcelResult>();
            using (var stream = file.OpenReadStream())
            {
                using (var package = new ExcelPackage(stream))
                {
                    var ws = package.Workbook.Worksheets.First();
                    // Row 1 is treated as a header, so reading starts at row 2.
                    var row = 2;
                    // The loop stops at the first row whose column 1 is null, empty or whitespace,
                    // so any rows below a blank code cell are never read.
                    while (!string.IsNullOrWhiteSpace(ws.Cells[row, 1].GetValue<string>()))
                    {
                        var item = new AddMaterialFromExcelResult
                        {
                            Code = ws.Cells[row, 1].GetValue<string>()
                        };
                        var material = new Material
                        {
                            Code = ws.Cells[row, 1].GetValue<string>(),
                            Description = ws.Cells[row, 2].GetValue<string>() ?? "",
                            Unit = ws.Cells[row, 3].GetValue<string>() ?? "",
                            OptionUnit = ws.Cells[row, 4].GetValue<string>() ?? ""
                        };
                        // This runs one query per row. It compares the cell text exactly as read,
                        // without trimming it.
                        if(await _context.Materials.FirstOrDefaultAsync(m => m.Code == material.Code) != null)
                        {
                            item.IsAdded = false;
                            item.Message = "Material đã có trên hệ thống";
                        }
                        else
                        {
                            _context.Materials.Add(material);
                            // SaveChangesAsync returns the number of rows written. For this single
                            // insert, any positive count means the material was stored.
                            if (await _context.SaveChangesAsync() > 0)
                            {
                                item.IsAdded = true;
                                item.Message = string.Empty;
                            }
                            else
                            {
                                item.IsAdded = false;
                                item.Message = "Đã có lỗi xảy ra";
                            }
                        }
                        result.Add(item);
                        row++;
                    }
                }
            }
            return result;
        }
    }
}
