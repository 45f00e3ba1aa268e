namespace Valrarix.DataTransfer.Enums
{
    /// <summary>
    ///     Kind of a dossier. The values of the three dossier kinds are the MasterArt numbers the database stores
    ///     (0 lawyer, 1 notary, 2 insolvency); every other name of a kind is an alias of it.
    /// </summary>
    public enum DossierType
    {
        None = -1,
        Lawyer = 0,
        Notary = 1,
        Insolvency = 2,
        Miscellaneous = 3,

        WinMacsLawyer = Lawyer,
        WinMACSLawDossier = Lawyer,
        WinMacsLawyerDossier = Lawyer,
        WinMacsUsr = Lawyer,
        Akten = Lawyer,
        Judicial = Lawyer,
        Dossier = Lawyer,
        Hauptakte = Lawyer,

        WinMacsNotary = Notary,
        WinMACSNotaryDossier = Notary,
        WinMacsNotaryDossier = Notary,
        WinMacsAdr = Notary,
        Notaraktenstamm = Notary,
        KarteiMitHA = Notary,

        InsoMacs = Insolvency,
        InsoMACSDossier = Insolvency,
        WinMacsInsoDossier = Insolvency,
        Incidental = Insolvency,
        Insolvenzakte = Insolvency
    }
}
