/*
 * Creates, edits and lists categories; the tests see Create and Edit return false for an unknown
 * user number, and Edit return false for a mismatched id.
 */
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.CategoryService.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.CategoryService
{
    public interface ICategoryService
    {
        Task<bool> Create(Category model);
        Task<bool> Edit(int id, Category model);
        Task<IEnumerable<CategoryModel>> GetCategories();
    }
}
