using Valrarix.Api.Aktenfinder.SearchDossierByMail;

namespace Valrarix.Api.Interfaces
{
    /// <summary>
    /// The mail address search table, refreshed as a whole or per changed dossier.
    /// </summary>
    internal interface ISearchDossierByMailAddressCacheAdmin : IMemoryTableCacheAdmin<SearchDossierByMailItem>, IUpdateDossierBasedCache
    {
    }
}
