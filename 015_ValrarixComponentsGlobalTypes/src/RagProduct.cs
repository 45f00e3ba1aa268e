namespace Valrarix.Components.GlobalTypes
{
    /// <summary>
    ///     The RacSys products. Only WinMacs, InsoMacs and ScanMacs have their own INI file and database
    ///     (RagRacSysIniFiles indexes its product names with these values), every other name stands for one of them.
    /// </summary>
    public enum RagProduct
    {
        WinMacs = 0,
        InsoMacs = 1,
        ScanMacs = 2,

        WinMACS = WinMacs,
        WinMACSLaw = WinMacs,
        Lawyer = WinMacs,
        Core = WinMacs,
        Aktenfinder = WinMacs,
        AllProducts = WinMacs,
        RagEasy = WinMacs,
        Nexus = WinMacs,
        Hyperlink = WinMacs,
        AgentConsole = WinMacs,
        Administration = WinMacs,
        Salesforce = WinMacs,
        eMan = WinMacs,
        Common = WinMacs,
        WmSmartMail = WinMacs,

        InsoMACS = InsoMacs,
        Inso = InsoMacs,
        Insolvency = InsoMacs,
        InsolvenzProdukte = InsoMacs,

        ScanMACS = ScanMacs,
        ImportExport = ScanMacs,
        Backup = ScanMacs
    }
}
