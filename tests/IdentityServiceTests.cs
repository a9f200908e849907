/*
 * Exercises the staff side of Identity: adding, locking, resetting and deleting users, signing in
 * and changing passwords, moving push devices between users, and the cookie checks made on each
 * request. Most tests resolve services from the shared ApiFactory and act on the Identity database
 * directly. The last test builds its own small host on the same SQLite database to drive the
 * cookie events and the must-change-password middleware through real HTTP requests. Users get
 * distinct numbers per test because the fixture, and its database, is shared across the class.
 */
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using Lanlelia.Identity.Helper;
using Lanlelia.Identity.Service.UserService;
using Lanlelia.Identity.Services;
using Lanlelia.Identity.Services.DeviceService;
using Lanlelia.Identity.Services.IdentityService;
using Lanlelia.Identity.Services.NotificationService;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Xunit;

namespace Lanlelia.Tests
{
    /// <summary>
    /// The Identity services' calls, on services from the API's container.
    /// </summary>
    public class IdentityServiceTests : IClassFixture<ApiFactory>
    {
        /// <summary>
        /// New staff users are expected to sign in with this password until they change it, and
        /// ResetUser hands it back.
        /// </summary>
        private const string DefaultPassword = "CHANGE_ME_DEFAULT_PASSWORD";
        private readonly ApiFactory _api;
        public IdentityServiceTests(ApiFactory api)
        {
            _api = api;
        }

        [Fact]
        public async Task StaffUsersAreAddedLockedResetAndDeleted()
        {
            var users = _api.Get<IUserService>();
            var identity = _api.Get<IIdentityService>();

            Assert.True(await users.AddUser(new User { Number = "us1", FullName = "Vũ Nhân Viên" }));
            Assert.False(await users.AddUser(new User { Number = "us1" }));
            // The stored password must differ from a plain MD5 of the default, so the test fails
            // if passwords are kept as that unsalted hash.
            Assert.NotEqual(Encryption.Md5Hash(DefaultPassword), _api.Get<IdentityDbContext>().Users.Find("us1").Password);
            Assert.NotNull(await identity.LoginAsync("us1", DefaultPassword));
            Assert.True(await users.LockUser("us1"));
            Assert.Null(await _api.Get<IIdentityService>().LoginAsync("us1", DefaultPassword));
            Assert.True(await users.UnLockUser("us1"));
            Assert.NotNull(await _api.Get<IIdentityService>().LoginAsync("us1", DefaultPassword));
            // The password is changed first, so the reset has something to undo: it brings back
            // the default and flags the account with IsResetPassword.
            await _api.Get<IIdentityService>().ChangePasswordAsync("us1", DefaultPassword, "moi");
            Assert.Equal(DefaultPassword, await users.ResetUser("us1"));
            Assert.True((await _api.Get<IIdentityService>().LoginAsync("us1", DefaultPassword)).IsResetPassword);
            // The flag passed to GetAllUser decides whether the seeded admin, number "0", is in
            // the list.
            Assert.DoesNotContain("0", (await users.GetAllUser(true)).Select(x => x.Number));
            Assert.Contains("0", (await users.GetAllUser(false)).Select(x => x.Number));
            // CheckAdmin takes no argument, so the user it judges comes from the request that
            // _api.Request sets up.
            _api.Request("0");
            Assert.True(users.CheckAdmin());
            _api.Request("us1");
            Assert.False(users.CheckAdmin());
            // A device is attached first so that deleting a user who still owns a device is
            // covered; the second delete returns false because the user is gone.
            await _api.Get<IDeviceService>().AddOrUpdateDevice("https://push.example/us1", "key", "auth", "us1");
            Assert.True(await users.DeleteUser("us1"));
            Assert.False(await users.DeleteUser("us1"));
        }

        [Fact]
        public async Task StaffSignInTakesTheSeededAdminAndAChangedPassword()
        {
            var identity = _api.Get<IIdentityService>();
            await _api.Get<IUserService>().AddUser(new User { Number = "id1", FullName = "Hồ Kế Toán", Email = "id1@company.example" });

            var admin = await identity.LoginAsync("0", "<ADMIN_PASSWORD>");

            Assert.Equal(("0", "Quản trị viên", "it@company.example"), (admin.Number, admin.FullName, admin.Email));
            Assert.Null(await identity.LoginAsync("0", "wrong"));
            // A wrong old password makes ChangePasswordAsync return null; a right one returns the
            // user with IsResetPassword cleared.
            Assert.Null(await identity.ChangePasswordAsync("id1", "wrong", "moi"));
            Assert.False((await identity.ChangePasswordAsync("id1", DefaultPassword, "moi")).IsResetPassword);
            Assert.NotNull(await _api.Get<IIdentityService>().LoginAsync("id1", "moi"));
            Assert.Equal("Hồ Kế Toán", (await identity.GetUserByNumber("id1")).FullName);
            Assert.Null(await identity.GetUserByNumber("nobody"));
        }

        [Fact]
        public async Task DevicesAreAddedAndMovedToAnotherUser()
        {
            await _api.Get<IUserService>().AddUser(new User { Number = "dv1" });
            await _api.Get<IUserService>().AddUser(new User { Number = "dv2" });

            await _api.Get<IDeviceService>().AddOrUpdateDevice("https://push.example/d1", "key", "auth", "dv1");
            Assert.Equal("dv1", _api.Get<IdentityDbContext>().Devices.Find("https://push.example/d1").UserNumber);
            await _api.Get<IDeviceService>().AddOrUpdateDevice("https://push.example/d1", "key", "auth", "dv2");

            // Single also checks that moving the endpoint to dv2 updated the one device row
            // instead of adding a second.
            Assert.Equal("dv2", _api.Get<IdentityDbContext>().Devices.Single(x => x.Endpoint == "https://push.example/d1").UserNumber);
        }

        [Fact]
        public async Task PushLogsOneFailedSendForEachDeviceOfTheNamedUsersOnly()
        {
            var users = _api.Get<IUserService>();
            foreach (var number in new[] { "pu1", "pu2", "pu3" })
                await users.AddUser(new User { Number = number });
            var devices = _api.Get<IDeviceService>();
            await devices.AddOrUpdateDevice("https://push.example/p1", "key", "auth", "pu1");
            await devices.AddOrUpdateDevice("https://push.example/p2", "key", "auth", "pu1");
            await devices.AddOrUpdateDevice("https://push.example/p3", "key", "auth", "pu3");
            // The collector gathers entries from the shared host, so it is cleared to keep earlier
            // tests' entries out of the count.
            var logs = _api.Services.GetRequiredService<FakeLogCollector>();
            logs.Clear();

            // pu1 has two devices, pu2 none, and pu3 one but is not named, so two sends are
            // expected; each fails here and is logged as an error with its exception.
            await _api.Get<INotificationService>().PushNotificationAsync(new[] { "pu1", "pu2" }, "Gói thầu mới", "Nội dung", "/packages/1");

            var failed = logs.GetSnapshot().Where(x => x.Category == typeof(NotificationService).FullName && x.Message == "Error on send notification").ToArray();
            Assert.Equal(2, failed.Length);
            Assert.All(failed, x => Assert.Equal(LogLevel.Error, x.Level));
            Assert.All(failed, x => Assert.NotNull(x.Exception));
        }

        /// <summary>
        /// The staff cookie events and middleware in a host that plugs them in, on the API's
        /// Identity database.
        /// </summary>
        [Fact]
        public async Task StaffCookieAndResetPasswordChecksRunInAHost()
        {
            // A separate TestServer host that shares the API's SQLite database through its
            // connection string, so the cookie events read the real user "0".
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseTestServer();
            builder.Services.AddDbContext<IdentityDbContext>(options => options.UseSqlite(_api.Get<IdentityDbContext>().Database.GetConnectionString()));
            builder.Services.AddScoped<CustomCookieAuthenticationEvents>();
            // Setting EventsType makes the cookie handler resolve the events from the container,
            // which is why the type is registered just above.
            builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie(options => options.EventsType = typeof(CustomCookieAuthenticationEvents));
            builder.Services.AddAuthorization();
            await using var app = builder.Build();
            app.UseAuthentication();
            app.UseAuthorization();
            // UseMustChangePassword comes after authentication so it sees the signed-in principal
            // and its IsResetPassword claim.
            app.UseMustChangePassword();
            // Issues a cookie for user "0" carrying whatever LastChanged and IsResetPassword
            // values the query gives, so a test can build a stale or reset session.
            app.MapGet("/signin", (HttpContext context, string lastChanged, string reset) => context.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(new[] {
                new Claim(ClaimTypes.Name, "0"), new Claim("LastChanged", lastChanged), new Claim("IsResetPassword", reset) }, "Cookies"))));
            app.MapGet("/api/account/changePassword", () => "ok").RequireAuthorization();
            app.MapGet("/api/users", () => "ok").RequireAuthorization();
            await app.StartAsync();
            var client = app.GetTestClient();
            var current = _api.Get<IdentityDbContext>().Users.Find("0").LastChanged.ToString();
            async Task<HttpResponseMessage> Get(string path, string lastChanged, string reset = "False")
            {
                // The timestamp holds spaces, slashes and colons, so it is URL-encoded for the
                // query string.
                var signIn = await client.GetAsync($"/signin?lastChanged={WebUtility.UrlEncode(lastChanged)}&reset={reset}");
                var request = new HttpRequestMessage(HttpMethod.Get, path);
                // Only the name=value part before the first semicolon is sent back, as a browser
                // does in its Cookie header.
                request.Headers.Add("Cookie", signIn.Headers.GetValues("Set-Cookie").Single().Split(';')[0]);
                return await client.SendAsync(request);
            }

            Assert.Equal(HttpStatusCode.OK, (await Get("/api/users", current)).StatusCode);
            // A LastChanged that does not match the stored one gets 401 and a Set-Cookie expiring
            // in 1970, which removes the cookie from the client.
            var stale = await Get("/api/users", "01/01/2020 00:00:00");
            Assert.Equal(HttpStatusCode.Unauthorized, stale.StatusCode);
            Assert.Contains("expires=Thu, 01 Jan 1970", stale.Headers.GetValues("Set-Cookie").Single());
            // A reset session gets 423 on other paths but still reaches the change-password
            // endpoint.
            Assert.Equal((HttpStatusCode)423, (await Get("/api/users", current, "True")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await Get("/api/account/changePassword", current, "True")).StatusCode);
        }
    }
}
