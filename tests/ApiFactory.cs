using Lanlelia.Bidding.Data;
using Lanlelia.Bidding.Data.Models;
using Lanlelia.Identity.Helper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;

namespace Lanlelia.Tests
{
    /// <summary>
    /// The suppliers' API as its own Program starts it, with both databases, the attachments and
    /// the SMTP stand-in's mail in a temporary folder.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Made once per factory; every path below is built on it, so all test data goes when
        /// Dispose deletes it.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory("lanlelia-").FullName;
        private readonly CancellationTokenSource _smtp = new CancellationTokenSource();
        private readonly int _smtpPort;

        public ApiFactory()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _smtpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _ = Stubs.SmtpStub.SmtpStub.StartAsync(_smtpPort, MailFolder, _smtp.Token);
        }

        public string MailFolder => Path.Combine(Folder, "mail");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // UseSetting overrides the app's settings before Program reads them, so the databases
            // and the attachments root land in Folder.
            builder.UseSetting("ConnectionStrings:Bidding", $"Data Source={Path.Combine(Folder, "bidding.db")}");
            builder.UseSetting("ConnectionStrings:Identity", $"Data Source={Path.Combine(Folder, "identity.db")}");
            builder.UseSetting("RootDirConfig:Path", Folder);
            // Only the ports are overridden; the mail sections' other values still come from the
            // app's own settings.
            builder.UseSetting("EmailConfig:Port", _smtpPort.ToString());
            builder.UseSetting("BiddingEmailConfig:Port", _smtpPort.ToString());
            // Collects log entries in memory through the fake logger instead of the usual
            // providers.
            builder.ConfigureServices(services => services.AddFakeLogging());
        }

        /// <summary>
        /// A service from a new scope of the API's own container.
        /// </summary>
        public T Get<T>() => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Gives the accessor a request as the API would, signed in as userName when given.
        /// </summary>
        public void Request(string userName = null)
        {
            // The accessor keeps its context in the test's async flow, so service calls made later
            // in the same test see this request.
            var context = new DefaultHttpContext();
            // A fixed scheme and host, so anything a service reads from the request is known in
            // advance.
            context.Request.Scheme = "https";
            context.Request.Host = new HostString("bidding.test");
            if (userName != null)
                context.User = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, userName) }, "test"));
            Get<IHttpContextAccessor>().HttpContext = context;
        }

        public Vendor AddVendor(string code, bool active = true, params string[] emails)
        {
            var context = Get<BiddingDbContext>();
            // The password is stored as the MD5 form that VerifyPassword still accepts; for
            // example, vendor ad1 gets the hash of "pw-ad1".
            var vendor = new Vendor { Code = code, Password = Encryption.Md5Hash("pw-" + code), LongTextName = "Long " + code, ShortTextName = code, IsActive = active, LastChanged = DateTime.Now.AddDays(-1) };
            context.Vendors.Add(vendor);
            // Each given email becomes an address of type 2, the email type.
            context.Addresses.AddRange(emails.Select(x => new Address { VendorCode = code, AddressType = 2, Data = x }));
            context.SaveChanges();
            return vendor;
        }

        public Category AddCategory(string name, params string[] vendorCodes)
        {
            var context = Get<BiddingDbContext>();
            var category = new Category { Name = name };
            context.Categories.Add(category);
            // Saved first so the database assigns category.Id before the link rows use it.
            context.SaveChanges();
            context.VendorCategories.AddRange(vendorCodes.Select(x => new VendorCategory { VendorCode = x, CategoryId = category.Id }));
            context.SaveChanges();
            return category;
        }

        /// <summary>
        /// The messages the stand-in received that were delivered to this address.
        /// </summary>
        public MimeMessage[] MailTo(string address) => Directory.Exists(MailFolder)
            ? Directory.GetFiles(MailFolder, "*.eml").Select(x => MimeMessage.Load(x)).Where(m => m.Headers.Any(h => h.Field == "Delivered-To" && h.Value == address)).ToArray()
            : new MimeMessage[0];

        protected override void Dispose(bool disposing)
        {
            _smtp.Cancel();
            base.Dispose(disposing);
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
