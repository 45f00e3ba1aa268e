using Valrarix.Components.GlobalTypes;

namespace Valrarix.Api.Aktenfinder.Helpers;

internal static class DossierTypeHelper
{
  /// <summary>
  ///   Converts MACS Classic master art (as stored in the MACS datbase) to a dossier type representation that is used
  ///   internally in the REST API.
  /// </summary>
  /// <param name="masterArt">The dossier's master art just as it is stored in the respective MACS Classic product.</param>
  /// <returns>Internal representation of the specified master art.</returns>
  public static DataTransfer.Enums.DossierType MasterArtToDossierType(this int masterArt)
  {
    // Unknown master art values fall back to the enum default rather than throwing.
    return masterArt switch
           {
             0 => DataTransfer.Enums.DossierType.WinMACSLawDossier,
             1 => DataTransfer.Enums.DossierType.WinMACSNotaryDossier,
             2 => DataTransfer.Enums.DossierType.InsoMACSDossier,
             _ => default
           };
  }

  /// <summary>
  ///   Returns the associated context to the specified dossier type.
  /// </summary>
  /// <param name="dossierType">DossierType to return the associated context to.</param>
  /// <returns>The database context that is associated with the specified dossier type.</returns>
  public static RagProduct ContextForDossierType(this DataTransfer.Enums.DossierType dossierType)
  {
    // Notary dossiers share the WinMACSLaw product, and unknown types also fall back to
    // WinMACSLaw.
    return dossierType switch
           {
             DataTransfer.Enums.DossierType.WinMACSLawDossier => RagProduct.WinMACSLaw,
             DataTransfer.Enums.DossierType.WinMACSNotaryDossier => RagProduct.WinMACSLaw,
             DataTransfer.Enums.DossierType.InsoMACSDossier => RagProduct.InsoMACS,
             _ => RagProduct.WinMACSLaw,
           };
  }

  /// <summary>
  ///   Converts a dossier type value to a MACS Classic masterart value.
  /// </summary>
  /// <param name="dossierType"><see cref="DataTransfer.Enums.DossierType" /> to convert to masterart value.</param>
  /// <returns>Converted masterart value.</returns>
  public static int DossierTypeToMasterArt(DataTransfer.Enums.DossierType dossierType)
  {
    // Inverse of MasterArtToDossierType; unknown types map to 0, the law dossier value.
    return dossierType switch
           {
             DataTransfer.Enums.DossierType.WinMACSLawDossier => 0,
             DataTransfer.Enums.DossierType.WinMACSNotaryDossier => 1,
             DataTransfer.Enums.DossierType.InsoMACSDossier => 2,
             _ => 0
           };
  }

  /// <summary>
  ///   Returns the corresponding table name without the "ragt_" prefix for a given <see cref="DataTransfer.Enums.DossierType" />.
  /// </summary>
  /// <param name="dossierType"><see cref="DataTransfer.Enums.DossierType" /> to determine the table name.</param>
  /// <returns>The corresponding table name for the provided dossier type.</returns>
  public static string GetTableNameWithoutPrefixForDossierType(
    DataTransfer.Enums.DossierType dossierType)
  {
    // Must stay in step with GetTableNameForDossierType, which adds the schema name to these same
    // table names.
    return dossierType switch
           {
             DataTransfer.Enums.DossierType.WinMACSLawDossier => "Akten",
             DataTransfer.Enums.DossierType.WinMACSNotaryDossier => "Notarakten",
             DataTransfer.Enums.DossierType.InsoMACSDossier => "InsoAkte",
             _ => string.Empty,
           };
  }

  /// <summary>
  ///   Returns the corresponding table name for a given <see cref="DataTransfer.Enums.DossierType" />.
  /// </summary>
  /// <param name="dossierType"><see cref="DataTransfer.Enums.DossierType" /> to determine the table name.</param>
  /// <returns>The corresponding table name for the provided dossier type.</returns>
  public static string GetTableNameForDossierType(DataTransfer.Enums.DossierType dossierType)
  {
    // Unknown types give an empty string, so callers building SQL from the result must check for
    // it.
    return dossierType switch
           {
             DataTransfer.Enums.DossierType.WinMACSLawDossier => "WinMACS.Akten",
             DataTransfer.Enums.DossierType.WinMACSNotaryDossier => "WinMACS.Notarakten",
             DataTransfer.Enums.DossierType.InsoMACSDossier => "InsoMACS.InsoAkte",
             _ => string.Empty,
           };
  }

  /// <summary>
  ///   Returns the corresponding stammdaten table name for a given dossier type.
  /// </summary>
  /// <param name="dossierType"><see cref="DataTransfer.Enums.DossierType" /> to determine the stammdaten table name.</param>
  /// <returns></returns>
  public static string GetStammdatenTableNameForDossierType(
    DataTransfer.Enums.DossierType dossierType)
  {
    // Law and InsoMACS dossiers both use a table named "Stammdaten"; the product context tells
    // them apart.
    return dossierType switch
           {
             DataTransfer.Enums.DossierType.WinMACSLawDossier => "Stammdaten",
             DataTransfer.Enums.DossierType.WinMACSNotaryDossier => "NotariateStammdaten",
             DataTransfer.Enums.DossierType.InsoMACSDossier => "Stammdaten",
             _ => string.Empty,
           };
  }
}
