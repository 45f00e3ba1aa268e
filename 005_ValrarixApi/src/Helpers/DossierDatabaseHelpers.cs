using Valrarix.DataTransfer.Enums;

namespace Valrarix.Api.Helpers
{
    /// <summary>
    /// Maps dossier types to their main table and register number column.
    /// </summary>
    internal static class DossierDatabaseHelpers
    {
        /// <summary>
        /// An unknown type yields an empty string, which produces invalid SQL if it is used as a
        /// table name.
        /// </summary>
        public static string GetTableNameForDossier(this DossierType type)
        {
            return type switch
            {
                DossierType.Lawyer => "Akten",
                DossierType.Notary => "Notarakten",
                DossierType.Insolvency => "InsoAkte",
                _ => string.Empty
            };
        }

        public static string GetColumnNameForDossier(DossierType type)
        {
            return type switch
            {
                DossierType.Lawyer => "RegNr",
                DossierType.Notary => "RegisterNr",
                DossierType.Insolvency => "SuchBegriff",
                _ => string.Empty
            };
        }

        public static CacheUpdateOperation GetOperationForStatusKz(this byte statusKz)
        {
            // A status of 0 is an open dossier, refreshed in the caches; any higher value is a
            // closed one, which leaves them.
            return statusKz <= 0 ? CacheUpdateOperation.Insert : CacheUpdateOperation.Delete;
        }
    }
}
