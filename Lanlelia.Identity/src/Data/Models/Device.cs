/*
 * Entity for one push subscription, keyed by its Endpoint string and tied to a User through
 * UserNumber, which references User.Number.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lanlelia.Identity.Data.Models
{
    public class Device
    {
        /// <summary>
        /// Because Endpoint is the primary key, the same endpoint can be stored only once.
        /// </summary>
        [Key]
        public string Endpoint { get; set; }
        public string P256dh { get; set; }
        public string Auth { get; set; }
        [ForeignKey("User")]
        public string UserNumber { get; set; }
        public User User { get; set; }
    }
}
