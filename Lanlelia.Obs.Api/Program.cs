/*
 * Starts the suppliers' web API. It registers both SQLite databases, configuration, mail, the
 * Bidding and staff-identity services and a cookie sign-in, then creates each database if it does
 * not exist and serves the controllers. The services are scoped, so each request gets its own
 * contexts; the attachments folder setting is the one singleton and is read once. Each request is
 * authenticated, then authorized, then checked by the must-change-password middleware before it
 * reaches a controller.
 */
using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Services.AddressService;
using Lanlelia.Bidding.Services.BiddingAttachmentService;
using Lanlelia.Bidding.Services.CategoryService;
using Lanlelia.Bidding.Services.IdentityService;
using Lanlelia.Bidding.Services.MaterialService;
using Lanlelia.Bidding.Services.Middleware;
using Lanlelia.Bidding.Services.ModeratorService;
using Lanlelia.Bidding.Services.PackageService;
using Lanlelia.Bidding.Services.VendorService;
using Lanlelia.Configuration.Services.ConfigService;
using Lanlelia.ExternalService.EmailService;
using Lanlelia.FileStorage;
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Service.UserService;
using Lanlelia.Identity.Services.DeviceService;
using Lanlelia.Identity.Services.NotificationService;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using StaffIdentity = Lanlelia.Identity.Services.IdentityService;

var builder = WebApplication.CreateBuilder(args);

// Both connection strings come from settings; the test factory points them at files in a temporary
// folder.
builder.Services.AddDbContext<BiddingDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Bidding")));
builder.Services.AddDbContext<IdentityDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Identity")));
builder.Services.AddHttpContextAccessor();
// An open generic registration, so IConfigService<BiddingEmailConfig> resolves to
// ConfigService<BiddingEmailConfig>, which reads the BiddingEmailConfig section.
builder.Services.AddScoped(typeof(IConfigService<>), typeof(ConfigService<>));
builder.Services.AddScoped<IEmailService, EmailService>();
// Bound from the RootDirConfig section the first time it is asked for, then shared by every
// request.
builder.Services.AddSingleton(services => services.GetRequiredService<IConfiguration>().GetSection(nameof(RootDirConfig)).Get<RootDirConfig>());

builder.Services.AddScoped<IAddressService, AddressService>();
builder.Services.AddScoped<IBiddingAttachmentService, BiddingAttachmentService>();
builder.Services.AddScoped<ICategoryService, CategoryService>();
builder.Services.AddScoped<IBiddingIdentityService, BiddingIdentityService>();
builder.Services.AddScoped<IMaterialService, MaterialService>();
builder.Services.AddScoped<IBiddingModeratorService, BiddingModeratorService>();
builder.Services.AddScoped<IPackageService, PackageService>();
builder.Services.AddScoped<IVendorService, VendorService>();
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<StaffIdentity.IIdentityService, StaffIdentity.IdentityService>();
builder.Services.AddScoped<IDeviceService, DeviceService>();
builder.Services.AddScoped<INotificationService, NotificationService>();

// Suppliers sign in to this API, so the Bidding cookie events check their sign-in.
builder.Services.AddScoped<CustomCookieAuthenticationEvents>();
// The cookie handler resolves EventsType from each request's services, which is why the events
// class is registered above.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options => options.EventsType = typeof(CustomCookieAuthenticationEvents));
builder.Services.AddControllers();

var app = builder.Build();

// The contexts are scoped, so they are taken from a scope that is disposed once both databases
// exist.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the database and its tables from the model when they are absent, and
    // leaves a database that already has tables as it is.
    scope.ServiceProvider.GetRequiredService<BiddingDbContext>().Database.EnsureCreated();
    scope.ServiceProvider.GetRequiredService<IdentityDbContext>().Database.EnsureCreated();
}

app.UseAuthentication();
app.UseAuthorization();
// Placed after authentication, so the middleware sees the signed-in user's claims.
app.UseMustChangePassword();
app.MapControllers();

app.Run();
