namespace Valrarix.Api.Enums
{
    /// <summary>
    /// The dossier kind in SachbearbeiterZuAkte.AktenArt; the values are the MasterArt numbers.
    /// </summary>
    public enum Aktenart
    {
        Rechtsanwalt = 0,
        Notariat = 1
    }
}
