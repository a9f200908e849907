/*
 * Returns the detail record of the vendor matching the signed-in caller, at GET api/vendors, for
 * authenticated callers only.
 */
using System.Linq;
using System.Threading.Tasks;
using Lanlelia.Bidding.Services.VendorService;
using Lanlelia.Bidding.Services.VendorService.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Lanlelia.Obs.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class VendorsController : ControllerBase
    {
        private readonly IVendorService _vendorSer;

        public VendorsController(IVendorService vendorSer)
        {
            _vendorSer = vendorSer;
        }


        [HttpGet]
        public async Task<ActionResult<VendorDetailModel>> GetDetail()
        {
            // The caller's Name claim value is the lookup key, so no vendor id is taken from the
            // request.
            var ident = User.Claims.FirstOrDefault(x => x.Type == System.Security.Claims.ClaimTypes.Name)
                .Value;
            var result = await _vendorSer.GetVendorDetail(ident);

            // When the service finds no vendor, the response is 400 rather than 404.
            if (result == null)
            {
                return BadRequest();
            }
            return result;
        }
    }
}
