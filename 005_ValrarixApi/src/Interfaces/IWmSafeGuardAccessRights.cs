using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Single-dossier access check for a user.
    /// </summary>
    internal interface IWmSafeGuardAccessRights
    {
        /// <summary>
        /// Determines whether the given user has access to the given dossier.
        /// </summary>
        /// <param name="dossier"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        bool HasAccessToDossier(Dossier dossier, User user);
    }
}
