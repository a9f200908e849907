/*
 * One contact of a vendor; AddressType holds a RegisterAddressType value: 1 address, 2 email, 3
 * phone.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class Address
    {
        public int Id { get; set; }
        public string VendorCode { get; set; }
        public int AddressType { get; set; }
        public string Data { get; set; }
    }
}
