using System;
using System.Collections.Generic;
using Valrarix.Api.Aktenfinder.SearchDossierByMail;
using Valrarix.Aktenfinder.Tools.Models;
using Valrarix.DataTransfer.Models;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// Cache for Dossier access
    /// </summary>
    internal interface IDossierCache
    {
        /// <summary>
        /// Returns dossiers for given SearchDossierBy Mail cache hits.
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        IEnumerable<Dossier> GetDossiersForMailCacheHits(List<SearchDossierByMailItem> items);
        /// <summary>
        /// Returns dossiers for given reference numbers. 
        /// </summary>
        /// <param name="refNumbers"></param>
        /// <returns></returns>
        List<Dossier> GetDossiersForRefNumbers(User user, IEnumerable<String> refNumbers);

        /// <summary>
        /// Finds dossiers matching a free-text query, scoped to the given user.
        /// </summary>
        List<Dossier> GetDossiersForQuery(User user, string toSearch);
    }
}
