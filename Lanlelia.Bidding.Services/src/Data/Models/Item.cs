/*
 * One line of a package, numbered by No, asking for a material in Quantity and OptionQuantity with
 * a spec, a note and a Begin–End window. VendorCode and Price sit on the same row. The ForeignKey
 * attribute makes MaterialCode the key behind the Material navigation.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lanlelia.Bidding.Data.Models
{
    public class Item
    {
        public int Id { get; set; }
        public string PackageCode { get; set; }
        [ForeignKey("Material")]
        public string MaterialCode { get; set; }
        public Material Material { get; set; }
        public int No { get; set; }
        public double Quantity { get; set; }
        public double OptionQuantity { get; set; }
        public string Spec { get; set; }
        public string Note { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string VendorCode { get; set; }
        public double Price { get; set; }
    }
}
