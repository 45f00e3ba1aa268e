using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Guards login against exceeding the licence pool.
    /// </summary>
    internal interface ILicensePoolValidator
    {
        /// <summary>
        /// Checks if the license pool has the max. license count for the given user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>true if check succeeded else false</returns>
        bool CheckLicensePool(User user);
    }
}
