/*
 * Records browser push subscriptions keyed by endpoint and ties each one to a user Number, so
 * NotificationService can later push to that user's devices. An unknown endpoint is inserted, an
 * endpoint owned by another user is moved to the given user, and an endpoint already owned by this
 * user is left untouched. Save failures are logged and swallowed, so the caller never sees them.
 */
using Lanlelia.Identity.Data;
using Lanlelia.Identity.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.DeviceService
{
    public class DeviceService : IDeviceService
    {
        private readonly IdentityDbContext _context;
        private readonly ILogger<DeviceService> _logger;
        public DeviceService(IdentityDbContext context, ILogger<DeviceService> logger)
        {
            _context = context;
            _logger = logger;
        }
        public async Task AddOrUpdateDevice(string endpoint, string p256dh, string auth, string userNumber)
        {
            // Endpoint is the lookup key; neither branch refreshes the P256dh and Auth of an
            // existing device.
            var deviceCheck = await _context.Devices.FirstOrDefaultAsync(x => x.Endpoint == endpoint);
            if (deviceCheck == null)
            {
                _logger.LogInformation("Device not found! Add new device.");
                try
                {
                    var device = new Device
                    {
                        Endpoint = endpoint,
                        P256dh = p256dh,
                        Auth = auth,
                        UserNumber = userNumber
                    };
                    _context.Devices.Add(device);
                    await _context.SaveChangesAsync();
                    _logger.LogInformation("Device is added!");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error when add new device");
                }
            }
            else if(deviceCheck.UserNumber != userNumber)
            {
                _logger.LogInformation("Device is exist! Update device.");
                try
                {
                    deviceCheck.UserNumber = userNumber;
                    _context.Devices.Update(deviceCheck);
                    await _context.SaveChangesAsync();
                    _logger.LogInformation("Device is updated!");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error when update device");
                }
            }
        }
    }
}
