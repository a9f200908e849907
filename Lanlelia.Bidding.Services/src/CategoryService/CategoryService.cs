/*
 * Creates, edits and lists categories, checking each category's user number against the user list
 * from the identity user service. Create and Edit return false rather than throwing when the user
 * is unknown or the save fails. GetCategories loads all categories, all vendor links and the users
 * once, then joins them in memory into view models.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.CategoryService.Models;
using Lanlelia.Identity.Service.UserService;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.CategoryService {
  public class CategoryService : ICategoryService {

    private readonly BiddingDbContext _context;
    private readonly IUserService _userSer;
    public CategoryService(BiddingDbContext context, IUserService userSer) {
      this._context = context;
      this._userSer = userSer;
    }

    public async Task<bool> Create(Category model) {
      // The full user list is searched in memory; with no matching UserNumber nothing is saved and
      // false is returned.
      var user = (await _userSer.GetAllUser(true)).FirstOrDefault(x => x.Number == model.UserNumber);
      if (user == null)
        return false;

      try {
        _context.Categories.Add(model);
        await _context.SaveChangesAsync();
        return true;
      } catch {
        return false;
      }
    }

    public async Task<bool> Edit(int id, Category model) {
      // The given id must equal the model's Id, so a mismatch is rejected before any lookup.
      if (id != model.Id)
        return false;

      var user = (await _userSer.GetAllUser(true)).FirstOrDefault(x => x.Number == model.UserNumber);
      if (user == null)
        return false;

      try {
        // Update marks the whole entity as modified, so every column is written from the model.
        _context.Categories.Update(model);
        await _context.SaveChangesAsync();
        return true;
      } catch {
        return false;
      }

    }

    public async Task<IEnumerable<CategoryModel>> GetCategories() {
      // Three bulk loads followed by in-memory matching avoid a query per category.
      var categories = await _context.Categories.ToListAsync();
      var vendorCategories = await _context.VendorCategories.ToListAsync();
      var users = await _userSer.GetAllUser(true);
      var lst = new List<CategoryModel>();
      foreach (var item in categories) {
        var user = users.FirstOrDefault(x => x.Number == item.UserNumber);
        lst.Add(new CategoryModel {
          Id = item.Id,
          UserNumber = item.UserNumber,
          Description = item.Description,
          Name = item.Name,
          FullName = user == null ? "" : user.FullName,
          Vendors = vendorCategories.Where(x => x.CategoryId == item.Id).Select(x => x.VendorCode).ToList()
        });
      }
      return lst;

    }

  }
}
