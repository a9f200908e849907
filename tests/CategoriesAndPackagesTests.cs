/*
 * Checks two public listing endpoints against rows the tests write themselves: categories come
 * back with their owner's name and linked vendors, and packages with a status worked out from
 * their dates. Each test seeds through services and the Bidding database context taken from the
 * shared ApiFactory, then reads the result over HTTP as JSON.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Bidding.Services.CategoryService;
using Lanlelia.Bidding.Services.CategoryService.Models;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Service.UserService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;

namespace Lanlelia.Tests
{
    /// <summary>
    /// IClassFixture makes xUnit share one ApiFactory, and so one database, across this class's
    /// tests, so each test uses its own codes and picks its rows out by code or id instead of
    /// counting the whole list.
    /// </summary>
    public class CategoriesAndPackagesTests : IClassFixture<ApiFactory>
    {
        private readonly ApiFactory _api;
        public CategoriesAndPackagesTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task ListsCategoriesWithOwnerAndVendors()
        {
            Assert.True(await _api.Get<IUserService>().AddUser(new User { Number = "c1", FullName = "Trần Thị Mua", Email = "c1@company.example" }));
            var category = new Category { Name = "Thép", Description = "Thép xây dựng", UserNumber = "c1" };
            Assert.True(await _api.Get<ICategoryService>().Create(category));
            _api.AddVendor("cv1");
            var context = _api.Get<BiddingDbContext>();
            // The vendor link uses category.Id, which the test expects Create to have filled in on
            // the object passed to it.
            context.VendorCategories.Add(new VendorCategory { VendorCode = "cv1", CategoryId = category.Id });
            await context.SaveChangesAsync();

            var categories = await _api.CreateClient().GetFromJsonAsync<List<CategoryModel>>("/api/categories");

            var listed = Assert.Single(categories, x => x.Id == category.Id);
            Assert.Equal(("Thép", "Trần Thị Mua", "c1"), (listed.Name, listed.FullName, listed.UserNumber));
            Assert.Equal(new[] { "cv1" }, listed.Vendors);
        }

        [Fact]
        public async Task ListsAllPackagesWithStatusAnonymously()
        {
            var context = _api.Get<BiddingDbContext>();
            // Status is expected as 0 before Begin, 1 between Begin and End and 2 after End; each
            // package sits a day or more inside one of these ranges.
            context.Packages.AddRange(
                new Package { Code = "p-later", Name = "Later", Begin = DateTime.Now.AddDays(1), End = DateTime.Now.AddDays(2) },
                new Package { Code = "p-open", Name = "Open", Begin = DateTime.Now.AddDays(-1), End = DateTime.Now.AddDays(1) },
                new Package { Code = "p-closed", Name = "Closed", Begin = DateTime.Now.AddDays(-2), End = DateTime.Now.AddDays(-1) });
            await context.SaveChangesAsync();

            // A fresh client carries no cookie, so the list is read without signing in.
            var packages = await _api.CreateClient().GetFromJsonAsync<List<Bidding.Services.PackageService.Models.PackageModel>>("/api/packages");

            var status = packages.ToDictionary(x => x.Code, x => x.Status);
            Assert.Equal((0, 1, 2), (status["p-later"], status["p-open"], status["p-closed"]));
        }
    }
}
