/*
 * Contract for administering User rows, with each operation addressed by the Number key. Most
 * operations report a bool outcome, while ResetUser returns a string.
 */
using Lanlelia.Identity.Data.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlelia.Identity.Service.UserService
{
    public interface IUserService
    {
        /// <summary>
        /// Callers that omit the argument get filter set to true.
        /// </summary>
        Task<IEnumerable<User>> GetAllUser(bool filter = true);
        Task<bool> AddUser(User user);
        Task<bool> LockUser(string number);
        Task<bool> UnLockUser(string number);
        Task<bool> DeleteUser(string number);
        Task<string> ResetUser(string number);
        bool CheckAdmin();
    }
}
