/*
 * Serves package listings, package details and quotations under api/packages, passing each request
 * straight to the package service. Every action needs an authenticated caller except the full
 * listing. The caller-specific actions read the signed-in user's Name claim and pass it to the
 * service as the identity, which ties listings, quotation lookups and new quotations to that user.
 * A null service result or a failed creation is answered with 400, not 404.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlelia.Bidding.Services.PackageService;
using Lanlelia.Bidding.Services.PackageService.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Lanlelia.Obs.Api.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class PackagesController : ControllerBase
    {
        private readonly IPackageService _packageSer;

        public PackagesController(IPackageService packageSer)
        {
            _packageSer = packageSer;
        }

        /// <summary>
        /// Overrides the class-level Authorize so anyone can list all packages.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public async Task<ActionResult<IEnumerable<PackageModel>>> GetAll()
        {
            var entities = await _packageSer.GetPackageList("", "", -1);
            return entities.ToList();
        }


        [HttpGet("[action]")]
        public async Task<ActionResult<IEnumerable<PackageModel>>> GetMyPackages()
        {
            // The value of the first Name claim is used; the list call differs from GetAll only by
            // this identity in the second argument.
            var ident = User.Claims.FirstOrDefault(x => x.Type == System.Security.Claims.ClaimTypes.Name)
                .Value;
            var entities = await _packageSer.GetPackageList("", ident, -1);
            return entities.ToList();
        }

        [HttpGet("[action]/{packageCode}")]
        public async Task<ActionResult<PackageModel>> GetPackageDetail([FromRoute]string packageCode)
        {
            var result = await _packageSer.GetPackage(packageCode, true);
            if (result == null)
            {
                return BadRequest();
            }
            return result;
        }


        [HttpGet("[action]/{packageCode}")]
        public async Task<ActionResult<QuotationModel>> GetQuotation([FromRoute] string packageCode)
        {
            var ident = User.Claims.FirstOrDefault(x => x.Type == System.Security.Claims.ClaimTypes.Name)
                .Value;

            // A null here, meaning no quotation for this package and caller, becomes 400.
            var result = await _packageSer.GetQuotation(packageCode, ident);

            if (result == null)
            {
                return BadRequest();
            }
            return result;
        }


        /// <summary>
        /// The quotation fields are bound from form data, not JSON, while the package code comes
        /// from the route.
        /// </summary>
        [HttpPost("[action]/{packageCode}")]
        public async Task<ActionResult> CreateQuotation([FromRoute] string packageCode, [FromForm]CreateQuotationModel model)
        {
            var ident = User.Claims.FirstOrDefault(x => x.Type == System.Security.Claims.ClaimTypes.Name)
                .Value;
            var result = await _packageSer.CreateQuotation(model, packageCode, ident);
            // Success returns an empty 200; on failure the service's message becomes the 400 body.
            if (result.Success)
            {
                return Ok();
            }
            return BadRequest(result.Message);
        }
    }
}
