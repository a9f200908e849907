/*
 * Gives the settings object of type T that services take through injection.
 */
using System.Threading.Tasks;

namespace Lanlelia.Configuration.Services.ConfigService
{
    public interface IConfigService<T>
    {
        Task<T> GetConfig();
    }
}
