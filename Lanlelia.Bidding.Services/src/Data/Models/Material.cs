/*
 * A material keyed by Code; the Excel import fills Code, Description, Unit and OptionUnit from
 * columns A to D.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlelia.Bidding.Data.Models
{
    public class Material
    {
        [Key]
        public string Code { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string OptionUnit { get; set; }
    }
}
