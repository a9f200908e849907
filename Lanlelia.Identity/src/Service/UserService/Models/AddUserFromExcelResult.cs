/*
 * Plain data holder that pairs a user's username, full name, email and number with whether that
 * user was added and an error text.
 */
namespace Lanlelia.Identity.Service.UserService.Models
{
    public class AddUserFromExcelResult
    {
        public string Username { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        public string Number { get; set; }
        public bool IsAdded { get; set; }
        public string Error { get; set; }
    }
}
