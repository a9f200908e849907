/*
 * Input for BiddingIdentityService.Register, where Code becomes the vendor key and Email, Address
 * and Phone each become one address row.
 */
using System.Collections.Generic;

namespace Lanlelia.Bidding.Services.IdentityService.Models
{
    public class RegisterVendorModel
    {
        public string Code { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string ShortTextName { get; set; }
        public string LongTextName { get; set; }
        /// <summary>
        /// Defaults to an empty list, so Register links no categories when none are sent.
        /// </summary>
        public List<int> Categories { get; set; } = new List<int>();
    }
}
