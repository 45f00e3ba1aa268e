using System.Collections.Generic;
using Valrarix.DataTransfer.Models;
using Valrarix.DataTransfer.Models.DTOs;
using Valrarix.Aktenfinder.Tools.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Interface for search logic to detect dossiers for email addresses
    /// </summary>
    public interface ISearchDossierByMailAddresses
    {
        /// <summary>
        /// Returns dossier candidates for given email addresses.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        List<Dossier> SearchDossiersForAddresses(User user, ProposeDto dto);
        /// <summary>
        /// Returns dossier candidates for given email adress list.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="addressList"></param>
        /// <returns></returns>
        List<Dossier> SearchDossiersForAddresses(User user, IEnumerable<string> addressList);
        /// <summary>
        /// Returns dossier candidates for given eMail domains.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="addressFragmentList"></param>
        /// <returns></returns>
        List<Dossier> SearchDossiersForAddressFragments(User user, IEnumerable<string> addressFragmentList);
    }
}
