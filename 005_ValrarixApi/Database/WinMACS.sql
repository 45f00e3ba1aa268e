-- WinMACS: the database of the lawyer and notary product (AliasAppDb of the WinMacs RacSys INI) as PostgreSQL.
-- Only the tables and columns the back end (005_ValrarixApi/src) reads or writes. GUID -> uuid, NexusDB Byte
-- (StatusKz) -> smallint, DateTime -> timestamp. Loading it twice is harmless; it holds no rows.
-- Benutzer, Benutzer_Rechte, Benutzer_Gruppen, Optionen and RenameTerms belong to the default context
-- (WinMACS when it is licensed, else InsoMACS) and so stand in both product databases.

CREATE SCHEMA IF NOT EXISTS WinMACS;

-- Dossiers
CREATE TABLE IF NOT EXISTS WinMACS.Akten (
    AutoRel uuid,
    RegNr varchar(30),
    Sache text,
    wegen text,
    SBRA varchar(5),
    SBintern varchar(5),
    StatusKz smallint,
    Referat text,
    Instanz_0_KoAnwaltSBEMail text,
    Instanz_1_KoAnwaltSBEMail text,
    Instanz_2_KoAnwaltSBEMail text,
    Instanz_3_KoAnwaltSBEMail text,
    Instanz_4_KoAnwaltSBEMail text,
    Instanz_5_KoAnwaltSBEMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.Notarakten (
    AutoRel uuid,
    RegisterNr varchar(30),
    NotariatNr varchar(1),
    Sache text,
    wegen text,
    SBRA varchar(5),
    SBintern varchar(5),
    StatusKz smallint,
    LastChangeDate timestamp
);

-- Case history, its register tree and the links of history entries to register nodes
CREATE TABLE IF NOT EXISTS WinMACS.HistorieStruktur (
    AutoRel uuid,
    MasterArt integer,
    MasterLink uuid,
    ParentLink uuid,
    Bezeichnung text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.HistoriePlus (
    AutoRel uuid,
    CreateDate timestamp,
    LastChangeDate timestamp,
    CreateUser text,
    LastChangeUser text,
    MasterArt integer,
    MasterLink uuid,
    Datum timestamp,
    Ereignis text,
    Ersteller text,
    DateiType integer,
    DateiName text,
    DateiDeleted boolean,
    SubDir text,
    Empfaenger text,
    InHistorie boolean,
    GroupID uuid,
    CategoryID uuid
);

CREATE TABLE IF NOT EXISTS WinMACS.HistorieBaumCrossPtr (
    AutoRel uuid,
    CreateDate timestamp,
    CreateUser text,
    NodeLink uuid,
    MasterLink uuid,
    MasterMasterArt integer,
    MasterMasterLink uuid
);

-- Clerks of a dossier (AktenArt 0 lawyer, 1 notary)
CREATE TABLE IF NOT EXISTS WinMACS.SachbearbeiterZuAkte (
    AutoRel uuid,
    Aktenlink uuid,
    AktenArt integer,
    SBKuerzel varchar(5),
    Postempfaenger boolean,
    LastChangeDate timestamp
);

-- WM Safeguard: per-user access to dossiers (MasterArt 0 dossier, 1 notary dossier, 2 Referat, 3 SBRA)
CREATE TABLE IF NOT EXISTS WinMACS.BenutzerMasterZugriffsrechte (
    AutoRel uuid,
    MasterArt integer,
    MasterLink uuid,
    Benutzer varchar(5),
    NurLesend boolean,
    SBRA varchar(5),
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.Referate (
    AutoRel uuid,
    ReferatNr text
);

CREATE TABLE IF NOT EXISTS WinMACS.BenutzerZugriffsrechte (
    AutoRel uuid,
    UOID uuid,
    RGUID uuid,
    MasterArt integer,
    MasterLink uuid,
    LastChangeDate timestamp
);

-- Mail addresses of lawyer dossiers (addresses themselves are in RagShared.Adressen; AdressArt 'M', 'D', 'G')
CREATE TABLE IF NOT EXISTS WinMACS.UnteraktenDrittbeteiligte (
    Aktenlink uuid,
    Email text,
    AV_Email text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.UnteraktenGegner (
    Aktenlink uuid,
    Email text,
    GegAn_Email text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.UnteraktenMandanten (
    Aktenlink uuid,
    Email text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.CrossPtr (
    Aktenlink uuid,
    AdressLink uuid,
    AdressArt text,
    LastChangeDate timestamp
);

-- Mail addresses of notary dossiers (AdressArt 'B', 'D')
CREATE TABLE IF NOT EXISTS WinMACS.UAktenNotaraktenbeteiligte (
    AktenLink uuid,
    Email text,
    AV_Email text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.NotarImmoKV (
    AktenLink uuid,
    GrundbuchamtEMail text,
    FAGrundEMail text,
    KatasteramtEMail text,
    GemeindeEMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.NotarImmoKVBeteiligte (
    MasterALink uuid,
    Email text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS WinMACS.NotarCrossPtr (
    Aktenlink uuid,
    AdressLink uuid,
    AdressArt text,
    LastChangeDate timestamp
);

-- Master data: notary prefixes and register number separators
CREATE TABLE IF NOT EXISTS WinMACS.NotariateStammdaten (
    NotariatNr varchar(1),
    AktenNr_Trennzeichen1 text
);

CREATE TABLE IF NOT EXISTS WinMACS.Stammdaten (
    AktenNr_Trennzeichen1 text
);

-- Default context: document categories ("Description=...;ID=<guid>;Activ=1;Default=<int>"), rename templates, users and rights
CREATE TABLE IF NOT EXISTS WinMACS.Optionen (
    Produkt text,
    Kategorie integer,
    Value text
);

CREATE TABLE IF NOT EXISTS WinMACS.RenameTerms (
    AutoRel uuid,
    Key varchar(240),
    Inhalt varchar(240)
);

CREATE TABLE IF NOT EXISTS WinMACS.Benutzer (
    AutoRel uuid,
    LoginKurzel varchar(5),
    Passwort text,
    SuperAdmin boolean
);

CREATE TABLE IF NOT EXISTS WinMACS.Benutzer_Rechte (
    AutoRel uuid,
    Benutzer uuid,
    Recht uuid
);

CREATE TABLE IF NOT EXISTS WinMACS.Benutzer_Gruppen (
    Gruppelink uuid,
    BenutzerLink uuid
);
