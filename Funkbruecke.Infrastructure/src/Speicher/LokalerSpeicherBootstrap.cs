/*
 * Creates the SQLite database file at the given path and makes sure the tables logbuch, meldungen,
 * diagnose and fb1_archiv and the three archive indexes exist. Every statement uses IF NOT EXISTS,
 * so calling this again on an existing database leaves its tables and rows as they are.
 */
using System.IO;
using Microsoft.Data.Sqlite;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class LokalerSpeicherBootstrap
{
    public void Initialisiere(string datenbankPfad)
    {
        var verzeichnis = Path.GetDirectoryName(datenbankPfad);
        // For a bare file name such as "funk.db", GetDirectoryName returns an empty string, so the
        // current directory "." is used instead. CreateDirectory does nothing if the folder
        // already exists.
        Directory.CreateDirectory(string.IsNullOrEmpty(verzeichnis) ? "." : verzeichnis);
        using var verbindung = new SqliteConnection($"Data Source={datenbankPfad}");
        verbindung.Open();
        using var befehl = verbindung.CreateCommand();
        // All statements sit in one command text and run together in the single ExecuteNonQuery
        // call. Timestamps are stored as TEXT. The zeitpunkt DESC index fits newest-first reads of
        // the archive.
        befehl.CommandText = @"CREATE TABLE IF NOT EXISTS logbuch (
    id TEXT PRIMARY KEY,
    zeitpunkt TEXT NOT NULL,
    rufzeichen TEXT NOT NULL,
    gegenstation TEXT NOT NULL,
    frequenz_hz INTEGER NOT NULL,
    betriebsart TEXT NOT NULL,
    bemerkung TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS meldungen (
    id TEXT PRIMARY KEY,
    prioritaet TEXT NOT NULL,
    absender TEXT NOT NULL,
    empfaenger TEXT NOT NULL,
    text TEXT NOT NULL,
    status TEXT NOT NULL,
    zeitpunkt TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS diagnose (
    id TEXT PRIMARY KEY,
    zeitpunkt TEXT NOT NULL,
    bereich TEXT NOT NULL,
    meldung TEXT NOT NULL,
    details TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS fb1_archiv (
    id TEXT PRIMARY KEY,
    zeitpunkt TEXT NOT NULL,
    richtung TEXT NOT NULL,
    typ TEXT NOT NULL,
    prioritaet TEXT NOT NULL,
    sequenznummer INTEGER NOT NULL,
    absender TEXT NOT NULL,
    empfaenger TEXT NOT NULL,
    status TEXT NOT NULL,
    nutzlast TEXT NOT NULL,
    rahmen_text TEXT NOT NULL,
    frequenz TEXT NOT NULL,
    betriebsart TEXT NOT NULL
);

CREATE INDEX IF NOT EXISTS idx_fb1_archiv_zeitpunkt ON fb1_archiv (zeitpunkt DESC);
CREATE INDEX IF NOT EXISTS idx_fb1_archiv_rufzeichen ON fb1_archiv (absender, empfaenger);
CREATE INDEX IF NOT EXISTS idx_fb1_archiv_sequenz ON fb1_archiv (sequenznummer);";
        befehl.ExecuteNonQuery();
    }
}
