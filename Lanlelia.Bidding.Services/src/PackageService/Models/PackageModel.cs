/*
 * Read models for displaying a bidding package: header fields with a numeric status, line items,
 * categories, vendors with a per-vendor Submitted flag, and attachments.
 */
using System;
using System.Collections.Generic;
namespace Lanlelia.Bidding.Services.PackageService.Models
{
    public class PackageModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// All four lists start empty rather than null, so callers can add to them directly and an
        /// empty package serializes with empty arrays.
        /// </summary>
        public List<ItemModel> Items { get; set; } = new List<ItemModel>();
        public List<CategoryModel> Categories { get; set; } = new List<CategoryModel>();
        public List<VendorModel> Vendors { get; set; } = new List<VendorModel>();
        public List<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
    }
    /// <summary>
    /// Package line item: material code, description, unit and option unit with their matching
    /// quantities, spec, note, and Begin–End dates. Id differs from No, which is a separate number.
    /// </summary>
    public class ItemModel
    {
        public int Id { get; set; }
        public int No { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public string OptionUnit { get; set; }
        public double Quantity { get; set; }
        public double OptionQuantity { get; set; }
        public string Spec { get; set; }
        public string Note { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }
    /// <summary>
    /// Vendor entry on a package: code, short and long names, and a Submitted flag.
    /// </summary>
    public class VendorModel
    {
        public string Code { get; set; }
        public string ShortTextName { get; set; }
        public string LongTextName { get; set; }
        public bool Submitted { get; set; }
    }
    public class CategoryModel
    {
        public string Name { get; set; }
    }
    /// <summary>
    /// Attachment listed by Id with its FileName.
    /// </summary>
    public class AttachmentModel
    {
        public int Id { get; set; }
        public string FileName { get; set; }
    }
}
