namespace Valrarix.GlobalConstants
{
    /// <summary>
    /// Codes start at 1 and run without gaps to 51; values are likely stored, so never renumber,
    /// only append.
    /// </summary>
    public enum DossierMailTableLinkType
    {
        Akten_Instance0 = 1,
        Akten_Instance1 = 2,
        Akten_Instance2 = 3,
        Akten_Instance3 = 4,
        Akten_Instance4 = 5,
        Akten_Instance5 = 6,
        UnteraktenDrittbeteiligte_EMail = 7,
        UnteraktenDrittbeteiligte_AV_EMail = 8,
        UnteraktenGegner_GegAn_EMail = 9,
        UnteraktenGegner_EMail = 10,
        UnteraktenMandanten_EMail = 11,
        Akten_Adressen_EMail_Mandant = 12,
        Akten_Adressen_EMail_Drittbeteiligter = 13,
        Akten_Adressen_EMail_Gegner = 14,
        Akten_Adressen_EMail2_Mandant = 15,
        Akten_Adressen_EMail2_Drittbeteiligter = 16,
        Akten_Adressen_EMail2_Gegner = 17,
        UAktenNotaraktenbeteiligte_EMail = 18,
        UAktenNotaraktenbeteiligte_AV_EMail = 19,
        NotarImmoKV_Grundbuchamt_EMail = 20,
        NotarImmoKV_FAGrund_EMail = 21,
        NotarImmoKV_Katasteramt_EMail = 22,
        NotarImmoKV_Gemeinde_EMail = 23,
        NotarImmoKVBeteiligte_EMail = 24,
        Notar_Adressen_EMail_Beteiligter = 25,
        Notar_Adressen_EMail_Drittbeteiligter = 26,
        Notar_Adressen_EMail2_Beteiligter = 27,
        Notar_Adressen_EMail2_Drittbeteiligter = 28,
        ArbeitnehmerUnterakten_EMail = 29,
        ArbeitnehmerUnterakten_Vertreter_EMail = 30,
        GlaeubigerUnterakten_EMail = 31,
        GlaeubigerUnterakten_PE_EMail = 32,
        DrittbeteiligteUnterakten_EMail = 33,
        DrittbeteiligteUnterakten_Vertreter_EMail = 34,
        InsoAkte_EMail = 35,
        KreditorenUnterakten_EMail = 36,
        MasseGlbgUnterakten_EMail = 37,
        MasseGlbgUnterakten_Vertreter_EMail = 38,
        InsoAkte_Adressen_EMail_Mandant = 39,
        InsoAkte_Adressen_EMail_Drittbeteiligter = 40,
        InsoAkte_Adressen_EMail_Gegner = 41,
        InsoAkte_Adressen_EMail2_Mandant = 42,
        InsoAkte_Adressen_EMail2_Drittbeteiligter = 43,
        InsoAkte_Adressen_EMail2_Gegner = 44,
        /// <summary>
        /// Member name keeps its spelling as it stands; renaming breaks code that refers to it,
        /// though not the stored value 45.
        /// </summary>
        Anfechtungsgenger_Email = 45,
        InsoAkte_Adressen_EMail_Anfechtungsgegner = 46,
        InsoAkte_Adressen_EMail2_Anfechtungsgegner = 47,
        GlbAusschussUnterakten_EMail = 48,
        InsoAkte_Adressen_EMail_GlbAusschuss = 49,
        InsoAkte_Adressen_EMail2_GlbAusschuss = 50,
        /// <summary>
        /// Differs from the party address links above; it marks a link made through a reference
        /// number.
        /// </summary>
        ReferenceNumber = 51
    }

    /// <summary>
    /// Values are grouped in numeric blocks with gaps, for example 10 to 26 and 30 to 36, so a new
    /// kind belongs in the free numbers of its block.
    /// </summary>
    public enum ExternalReferenceNumberType
    {
        /// <summary>
        /// Numbering starts at 1; no member has the value 0, so a default-initialized field holds
        /// no named kind.
        /// </summary>
        AZNOTAR_Partei = 1,
        AZNotar_DrittB = 2,
        AZNotar_Glaubiger = 3,
        AZGerichtM = 10,
        AZGericht1 = 11,
        AZGericht2 = 12,
        AZKoanwaltI1 = 13,
        AZKoanwaltI2 = 14,
        SonstigesAZ1 = 15,
        StaatsanwaltAZ = 16,
        BehoerdenAZ = 17,
        AZGericht3 = 18,
        AZKoanwaltI3 = 19,
        GegnerAZ = 20,
        HPGegnerNR = 21,
        HPGegnerSN = 22,
        AZGegAnwalt = 23,
        AZKoanwaltVG = 24,
        AZGerichtSb = 25,
        AZKoanwaltSb = 26,
        MandantAZ = 30,
        HPMandantNR = 31,
        HPMandantSN = 32,
        RSMandantNR = 33,
        RSMandantSN = 34,
        HPMandantSN2 = 35,
        RSMandantSN2 = 36,
        DrittBAZ = 40,
        AZ_MB = 50,
        AZ_VB = 51,
        KFZ_AS = 60,
        KFZ_AG = 61,
        AZ_Teilkasko = 62,
        AZ_Vollkasko = 63,
        AZ_ServiceVer = 64,
        AZ_Polizei = 65,
        AZGerichtBerHilfe = 70,
        AZ_Strafrecht_SA = 80,
        AZ_Strafrecht_EB = 81,
        AZ_Erbrecht_NLG = 90,
        AZ_Erbrecht_GBA = 91,
        /// <summary>
        /// These blocks step by 5 or 10, with the next number after a base value, such as 121 after
        /// 120, used for the matching representative.
        /// </summary>
        SAZInsoVertreter = 105,
        SAZGericht = 110,
        SAZSonstig = 115,
        AZGlaubigerSub = 120,
        AZGlaubigerVertreter = 121,
        SAZSch = 130,
        SAZSchVertreter = 131,
        SAZAN = 140,
        SAZANVertreter = 141,
        SAZGAusschuss = 150,
        SAZDrittB = 160,
        SAZDrittBVertreter = 161,
        SAZAA = 170,
        SAZAAVertreter = 171,
        SAZAnfGegner = 180,
        SAZAnfGegnerVertreter = 181,
        SAZMasseGlaubiger = 190,
        SAZMasseGlaubigerVertr = 191
    }

    /// <summary>
    /// Starts at 0, so a default value reads as Image; keep the numbers stable if they are stored
    /// or exchanged.
    /// </summary>
    public enum ScanMacsPageType
    {
        Image = 0,

        Text = 1,

        Ole = 2
    }
}
