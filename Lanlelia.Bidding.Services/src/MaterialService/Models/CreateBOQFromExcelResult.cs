/*
 * Holds one bill-of-quantities line: material code and description, quantities in a primary and a
 * secondary unit, spec, note, and Start–End delivery dates.
 */
using System;
namespace Lanlelia.Bidding.Services.MaterialService.Models
{
    public class CreateBOQFromExcelResult
    {
        public int No { get; set; }
        public string MaterialCode { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string SecondaryUnit { get; set; }
        public double Quantity { get; set; }
        public double SecondaryQuantity { get; set; }
        public string Spec { get; set; }
        public string Note { get; set; }
        public DateTime StartDelivery { get; set; }
        public DateTime EndDelivery { get; set; }
    }
}
