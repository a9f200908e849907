/*
 * Adds or removes a vendor's addresses; in the tests an empty string means success and any other
 * text is the refusal message.
 */
using Lanlelia.Bidding.Services.AddressService.Models;
using System.Threading.Tasks;

namespace Lanlelia.Bidding.Services.AddressService
{
    public interface IAddressService
    {
        Task<string> CreateAddress(string vendorCode, CreateAddressModel model);
        Task<string> RemoveAddress(string vendorCode, int addressId);
    }
}
