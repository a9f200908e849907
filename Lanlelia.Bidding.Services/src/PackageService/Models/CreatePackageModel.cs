/*
 * Input for creating a bidding package: code, name, Begin–End period, description, category
 * numbers, vendor strings, uploaded files and line items. None of the lists is initialized, so
 * unset ones stay null.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreatePackageModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string Description { get; set; }
        public List<int> Categories { get; set; }
        public List<string> Vendors { get; set; }
        public List<IFormFile> Files { get; set; }
        public List<CreateItemModel> Items { get; set; }
    }
}
