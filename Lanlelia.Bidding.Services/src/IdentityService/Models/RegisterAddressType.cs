/*
 * The AddressType values stored for a registering vendor's address, email and phone.
 */
namespace Lanlelia.Bidding.Services.IdentityService.Models
{
    public enum RegisterAddressType
    {
        Address = 1,
        Email = 2,
        Phone = 3
    }
}
