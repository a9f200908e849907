using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace Lanlelia.Configuration.Services.ConfigService
{
    /// <summary>
    /// Reads the settings section named after T; null where the settings have no such section.
    /// </summary>
    public class ConfigService<T> : IConfigService<T>
    {
        private readonly IConfiguration _configuration;
        public ConfigService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<T> GetConfig()
        {
            return Task.FromResult(_configuration.GetSection(typeof(T).Name).Get<T>());
        }
    }
}
