-- Optional extension of the ScanMACS database (the WinMACS in-house extension's SeitenDatenLinks table).
-- Not loaded by default: the back end writes a SeitenDatenLinks row per archived page only when this table
-- exists, and then takes the TableInfoPID from the SeitenDatenTabs row that is Current (one must exist).
-- Load it by hand where that extension is wanted, e.g. psql ... -f optional/ScanMACS.SeitenDatenLinks.sql

CREATE SCHEMA IF NOT EXISTS ScanMACS;

CREATE TABLE IF NOT EXISTS ScanMACS.SeitenDatenTabs (
    PID uuid,
    Current boolean
);

CREATE TABLE IF NOT EXISTS ScanMACS.SeitenDatenLinks (
    PID uuid,
    TableInfoPID uuid
);
