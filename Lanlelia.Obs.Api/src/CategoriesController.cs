/*
 * Exposes one GET endpoint at api/categories that returns every category the category service
 * yields, as a list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlelia.Bidding.Services.CategoryService;
using Lanlelia.Bidding.Services.CategoryService.Models;
using Microsoft.AspNetCore.Mvc;

namespace Lanlelia.Obs.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CategoriesController : ControllerBase
    {
        private readonly ICategoryService _categorySer;

        public CategoriesController(ICategoryService categorySer)
        {
            _categorySer = categorySer;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<CategoryModel>>> GetAll()
        {
            // The awaited sequence is copied into a list for the response; an empty sequence
            // yields an empty list with status 200.
            var list = await _categorySer.GetCategories();
            return list.ToList();
        }
    }
}
