/*
 * A category; UserNumber must name a known user for Create or Edit to store it.
 */
namespace Lanlelia.Bidding.Data.Models
{
    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string UserNumber { get; set; }
    }
}
