-- InsoMACS: the database of the insolvency product (AliasAppDb of the InsoMacs RacSys INI) as PostgreSQL.
-- Only the tables and columns the back end (005_ValrarixApi/src) reads or writes. GUID -> uuid, NexusDB Byte
-- (StatusKz) -> smallint, DateTime -> timestamp. Loading it twice is harmless; it holds no rows.
-- Benutzer, Benutzer_Rechte, Benutzer_Gruppen, Optionen and RenameTerms belong to the default context
-- (WinMACS when it is licensed, else InsoMACS) and so stand in both product databases.

CREATE SCHEMA IF NOT EXISTS InsoMACS;

-- Dossiers
CREATE TABLE IF NOT EXISTS InsoMACS.InsoAkte (
    AutoRel uuid,
    SuchBegriff varchar(30),
    Sache text,
    wegen text,
    SBRA varchar(5),
    SBintern varchar(5),
    StatusKz smallint,
    EMail text,
    LastChangeDate timestamp
);

-- Case history, its register tree and the links of history entries to register nodes
CREATE TABLE IF NOT EXISTS InsoMACS.HistorieStruktur (
    AutoRel uuid,
    MasterArt integer,
    MasterLink uuid,
    ParentLink uuid,
    Bezeichnung text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.HistoriePlus (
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

CREATE TABLE IF NOT EXISTS InsoMACS.HistorieBaumCrossPtr (
    AutoRel uuid,
    CreateDate timestamp,
    CreateUser text,
    NodeLink uuid,
    MasterLink uuid,
    MasterMasterArt integer,
    MasterMasterLink uuid
);

-- Mail addresses of insolvency dossiers (addresses themselves are in RagShared.Adressen; AdressArt 'M', 'D', 'G', 'F', 'X')
CREATE TABLE IF NOT EXISTS InsoMACS.InsoCrossPtr (
    InsoAktelink uuid,
    AdressLink uuid,
    AdressArt text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.ArbeitnehmerUnterakten (
    InsoAkteLink uuid,
    EMail text,
    Vertreter_EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.GlaeubigerUnterakten (
    InsoAkteLink uuid,
    EMail text,
    PE_EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.DrittbeteiligteUnterakten (
    InsoAkteLink uuid,
    EMail text,
    Vertreter_EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.KreditorenUnterakten (
    InsoAkteLink uuid,
    EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.MasseGlbgUnterakten (
    InsoAkteLink uuid,
    EMail text,
    Vertreter_EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.AnfechtungsgegnerUnterakten (
    InsoAkteLink uuid,
    EMail text,
    LastChangeDate timestamp
);

CREATE TABLE IF NOT EXISTS InsoMACS.GlbausschussUnterakten (
    InsoAkteLink uuid,
    EMail text,
    LastChangeDate timestamp
);

-- Master data: register number separators
CREATE TABLE IF NOT EXISTS InsoMACS.Stammdaten (
    AktenNr_Trennzeichen1 text
);

-- Default context: document categories ("Description=...;ID=<guid>;Activ=1;Default=<int>"), rename templates, users and rights
CREATE TABLE IF NOT EXISTS InsoMACS.Optionen (
    Produkt text,
    Kategorie integer,
    Value text
);

CREATE TABLE IF NOT EXISTS InsoMACS.RenameTerms (
    AutoRel uuid,
    Key varchar(240),
    Inhalt varchar(240)
);

CREATE TABLE IF NOT EXISTS InsoMACS.Benutzer (
    AutoRel uuid,
    LoginKurzel varchar(5),
    Passwort text,
    SuperAdmin boolean
);

CREATE TABLE IF NOT EXISTS InsoMACS.Benutzer_Rechte (
    AutoRel uuid,
    Benutzer uuid,
    Recht uuid
);

CREATE TABLE IF NOT EXISTS InsoMACS.Benutzer_Gruppen (
    Gruppelink uuid,
    BenutzerLink uuid
);
