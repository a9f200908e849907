/*
 * Input for creating a vendor contact entry: its type and text.
 */
namespace Lanlelia.Bidding.Services.AddressService.Models {
  public class CreateAddressModel {
    public int AddressType { get; set; }
    public string Data { get; set; }
  }
}
