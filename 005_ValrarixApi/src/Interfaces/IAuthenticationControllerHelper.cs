using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Fills in the WmSafeGuard rights of a user as resolved through Active Directory.
    /// </summary>
    public interface IAuthenticationControllerHelper
    {
        /// <summary>
        /// Returns the via active directory substituted WmSafeGuard rights information for a user
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        User GetRights(User user);
    }
}
