/*
 * Contract for storing a push subscription's endpoint and keys against a user number.
 */
using System.Threading.Tasks;

namespace Lanlelia.Identity.Services.DeviceService
{
    public interface IDeviceService
    {
        Task AddOrUpdateDevice(string endpoint, string p256dh, string auth, string userNumber);
    }
}
