/*
 * Holds the cache table name that every mail-address search queries.
 */
namespace Valrarix.Api.Aktenfinder.SearchDossierByMail;

internal class SearchDossierByMailAdressConsts
{
    public static string SearchByEmailTableName = "DossiersByEmail";
}
