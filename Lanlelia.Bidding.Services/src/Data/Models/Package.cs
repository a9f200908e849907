/*
 * A package keyed by Code, with a Begin–End window and its creator in CreatedBy; items,
 * attachments and link rows point back to it by PackageCode.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Lanlelia.Bidding.Data.Models
{
    public class Package
    {
        [Key]
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string CreatedBy { get; set; }
    }
}
