/*
 * Exposes the Users and Devices tables through Entity Framework Core and seeds one user row keyed
 * by Number "0" when the model is built. The provider and connection come from the options passed
 * to the constructor.
 */
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Helper;
using Microsoft.EntityFrameworkCore;

namespace Lanlelia.Identity.Data
{
   public class IdentityDbContext : DbContext
	{
		public IdentityDbContext(DbContextOptions<IdentityDbContext> options)
			: base(options)
		{ }

		public DbSet<User> Users { get; set; }

		public DbSet<Device> Devices { get; set; }
		
		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			// Seed rows must set the key explicitly. CanEdit is set false here, overriding the
			// User default of true.
			modelBuilder.Entity<User>().HasData(new User[] {
				new User()
			   {
				   Number  = "0",
				   Email = "it@company.example",
				   Password = Encryption.HashPassword("<ADMIN_PASSWORD>"),
				   LastChanged = System.DateTime.Now,
				   CanEdit  = false,
				   FullName  = "Quản trị viên"
			   }
			});
		}
	}
}
