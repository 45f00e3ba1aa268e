namespace Valrarix.Api.Types
{
    /// <summary>
    /// The WinMACS dossier kinds by their MasterArt number.
    /// </summary>
    public enum WinMacsDossierType
    {
        Lawsuit = 0,
        Notary = 1
    }
}
