/*
 * Extends the category entity with its user's full name and linked vendor codes.
 */
using Lanlelia.Bidding.Data.Models;
using System.Collections.Generic;

namespace Lanlelia.Bidding.Services.CategoryService.Models {
  public class CategoryModel : Category {
    public string FullName { get; set; }

    public List<string> Vendors { get; set; }
  }
}
