/*
 * The Entity Framework Core context over the Bidding database, with one set per table: vendors,
 * packages and materials are keyed by their string Code, and addresses, categories, items and
 * attachments by an integer Id. The three link tables and the moderator table have no single key
 * property, so OnModelCreating gives each a composite key of its two columns. That key also stops
 * the same pair from being stored twice, which the moderator test relies on.
 */
using Lanlelia.Bidding.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Lanlelia.Bidding.Data
{
    public class BiddingDbContext : DbContext
    {
        public BiddingDbContext(DbContextOptions<BiddingDbContext> options)
            : base(options)
        { }

        public DbSet<Vendor> Vendors { get; set; }
        public DbSet<Address> Addresses { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<VendorCategory> VendorCategories { get; set; }
        public DbSet<Material> Materials { get; set; }
        public DbSet<Package> Packages { get; set; }
        public DbSet<Item> Items { get; set; }
        public DbSet<PackageCategory> PackageCategories { get; set; }
        public DbSet<PackageVendor> PackageVendors { get; set; }
        public DbSet<Attachment> Attachments { get; set; }
        public DbSet<BiddingModerator> Moderators { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<VendorCategory>().HasKey(x => new { x.VendorCode, x.CategoryId });
            modelBuilder.Entity<PackageCategory>().HasKey(x => new { x.PackageCode, x.CategoryId });
            modelBuilder.Entity<PackageVendor>().HasKey(x => new { x.PackageCode, x.VendorCode });
            modelBuilder.Entity<BiddingModerator>().HasKey(x => new { x.UserNumber, x.Role });
        }
    }
}
