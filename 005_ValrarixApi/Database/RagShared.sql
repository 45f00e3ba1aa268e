-- RagShared: the database the products share (AliasRagSharedDb of the RacSys INI files) as PostgreSQL.
-- Only the tables and columns the back end (005_ValrarixApi/src) reads or writes. GUID -> uuid,
-- DateTime -> timestamp. Loading it twice is harmless; it holds no rows.

CREATE SCHEMA IF NOT EXISTS RagShared;

-- Addresses of the dossier parties (linked by WinMACS.CrossPtr, WinMACS.NotarCrossPtr, InsoMACS.InsoCrossPtr)
CREATE TABLE IF NOT EXISTS RagShared.Adressen (
    AutoRel uuid,
    Email text,
    Email2 text,
    LastChangeDate timestamp
);

-- External reference numbers of dossiers (MasterArt 0 lawyer, 1 notary, 2 insolvency)
CREATE TABLE IF NOT EXISTS RagShared.Aktenzeichen (
    AutoRel uuid,
    MasterArt integer,
    MasterLink uuid,
    AZArt integer,
    AZ varchar(60),
    LastChangeDate timestamp
);

-- Imported mails, their imports into dossiers or the archive, and each user's last checked mail date
CREATE TABLE IF NOT EXISTS RagShared.MailItem (
    AutoRel uuid,
    Hash varchar(64),
    CreateDate timestamp,
    CreateUser text,
    SenderName text,
    SentOn timestamp,
    ReceivedTime timestamp,
    Subject varchar(1000)
);

CREATE TABLE IF NOT EXISTS RagShared.MailItemImportInfo (
    AutoRel uuid,
    MailItemAutoRel uuid,
    CreateDate timestamp,
    CreateUser varchar(5),
    RagProduct integer,
    HistoriePlusAutoRel uuid
);

CREATE TABLE IF NOT EXISTS RagShared.MailImportHistory (
    UserId uuid,
    LastCheckedMailDate timestamp
);
