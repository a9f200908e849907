/*
 * Input for one package line item: a material referenced by code, quantity and option quantity,
 * spec, note, price and Begin–End dates.
 */
using System;
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class CreateItemModel
    {
        public int No { get; set; }
        public double Quantity { get; set; }
        public double OptionQuantity { get; set; }
        public string Spec { get; set; }
        public string Note { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public double Price { get; set; }
        public string MaterialCode { get; set; }
    }
}
