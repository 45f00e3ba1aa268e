-- ScanMACS: the database of the document archive (AliasAppDb of the ScanMacs RacSys INI) as PostgreSQL.
-- Only the tables and columns the back end (005_ValrarixApi/src) reads or writes. GUID -> uuid,
-- DateTime -> timestamp, Date -> date, blob -> bytea. Loading it twice is harmless; it holds no rows.
-- SeitenDatenLinks is an optional extension the code looks for first (optional/ScanMACS.SeitenDatenLinks.sql).

CREATE SCHEMA IF NOT EXISTS ScanMACS;

-- Archived documents (DokumentArt 1 incoming, 2 outgoing, 0 internal) and the dossiers they belong to
CREATE TABLE IF NOT EXISTS ScanMACS.Dokumente (
    AutoRel uuid,
    Suchbegriff varchar(255),
    Datum timestamp,
    CreateDate timestamp,
    LoschStatus integer,
    LoschDatum date,
    ArchivName text,
    Oberbegriff uuid,
    Memo bytea,
    ArchivIntNr integer,
    Aufbewahrt text,
    Passwort text,
    LastChangeUser text,
    LastChangeDate timestamp,
    StandortID uuid,
    Geloscht integer,
    Optionen integer,
    DokumentArt integer
);

CREATE TABLE IF NOT EXISTS ScanMACS.DokumenteAkten (
    AutoRel uuid,
    DokumentLink uuid,
    ApplicationId integer,
    AkteMasterArt integer,
    AkteMasterLink uuid,
    RegisterNr text,
    AkteDisplay varchar(100),
    LastChangeDate timestamp,
    LastChangeUser text
);

-- Pages of a document and their image data
CREATE TABLE IF NOT EXISTS ScanMACS.SeitenInfo (
    AutoRel uuid,
    DokumentLink uuid,
    Seitenzahl integer,
    ScanDatum date,
    Drehstatus integer,
    SeitenTyp integer,
    Memo text,
    ArchivNr uuid,
    Optionen integer,
    BildGrosse integer,
    GepacktGrosse integer,
    NoOCR boolean,
    IsOCRProcessed boolean,
    IsOCRModified boolean,
    OCRError integer,
    IndexTransactionID integer,
    LastChangeDate timestamp,
    LastChangeUser text
);

CREATE TABLE IF NOT EXISTS ScanMACS.SeitenDaten (
    SeitenInfoLink uuid,
    Bilddaten bytea
);

-- Mailbox entries (Benutzer '' is the general mailbox "Allgemeiner Posteingang")
CREATE TABLE IF NOT EXISTS ScanMACS.Posteingang (
    AutoRel uuid,
    DokumentLink uuid,
    Eingangsdatum timestamp,
    Benutzer text,
    Gelesen integer,
    Erledigt integer,
    Markiert boolean
);

-- Users and groups: the mailboxes are the active users that are no group (IstGruppe = 0)
CREATE TABLE IF NOT EXISTS ScanMACS.Benutzer (
    LoginKurzel varchar(5),
    IstGruppe integer,
    IstInaktiv boolean
);
