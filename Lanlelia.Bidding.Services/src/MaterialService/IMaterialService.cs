/*
 * Imports materials from an uploaded Excel sheet and returns a result for each row read, with
 * whether it was added.
 */
using Lanlelia.Bidding.Services.MaterialService.Models;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.MaterialService
{
    public interface IMaterialService
    {
        Task<IEnumerable<AddMaterialFromExcelResult>> AddMaterialFromExcel(IFormFile file);
    }
}
