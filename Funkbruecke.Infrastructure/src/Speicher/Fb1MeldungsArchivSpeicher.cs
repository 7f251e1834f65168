/*
 * Stores archive entries as rows of one SQLite table keyed by entry id, and reads them back for
 * searching and counting. The constructor creates the table and its indexes before any other call
 * can run. After that, every method opens its own connection, uses it and disposes it, so no
 * connection is shared between calls. Speichere writes one row, Suche returns the newest rows with
 * an optional substring filter, and Zaehle counts all rows.
 */
using Funkbruecke.Core.Kern;
using Microsoft.Data.Sqlite;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Persistiert komplette empfangene FB1-Meldungsrahmen in einer lokalen SQLite-Datenbank.
/// So bleiben signierte Bootstrap-, AES- und Datei-Sendungen unabhängig von der sichtbaren Historie prüfbar.
/// </summary>
public sealed class Fb1MeldungsArchivSpeicher
{
  private readonly string _datenbankPfad;

  public Fb1MeldungsArchivSpeicher(string datenbankPfad)
  {
    _datenbankPfad = datenbankPfad;
    Initialisiere();
  }

  public void Speichere(Fb1ArchivEintrag eintrag)
  {
    using var verbindung = OeffneVerbindung();
    using var kommando = verbindung.CreateCommand();
    // INSERT OR REPLACE makes saving repeatable per id: a second save with the same id overwrites
    // the whole row instead of failing on the primary key.
    kommando.CommandText = """
            INSERT OR REPLACE INTO fb1_archiv (
                id,
                zeitpunkt,
                richtung,
                typ,
                prioritaet,
                sequenznummer,
                absender,
                empfaenger,
                status,
                nutzlast,
                rahmen_text,
                frequenz,
                betriebsart
            )
            VALUES (
                $id,
                $zeitpunkt,
                $richtung,
                $typ,
                $prioritaet,
                $sequenznummer,
                $absender,
                $empfaenger,
                $status,
                $nutzlast,
                $rahmen_text,
                $frequenz,
                $betriebsart
            );
            """;
    kommando.Parameters.AddWithValue("$id", eintrag.Id);
    // Stored as a fixed-width ISO 8601 UTC round-trip string ending in Z. Text ordering in ORDER
    // BY therefore matches chronological order, and DateTimeOffset.Parse restores the same
    // instant.
    kommando.Parameters.AddWithValue("$zeitpunkt", eintrag.Zeitpunkt.UtcDateTime.ToString("O"));
    kommando.Parameters.AddWithValue("$richtung", eintrag.Richtung);
    kommando.Parameters.AddWithValue("$typ", eintrag.Typ);
    kommando.Parameters.AddWithValue("$prioritaet", eintrag.Prioritaet);
    kommando.Parameters.AddWithValue("$sequenznummer", eintrag.Sequenznummer);
    kommando.Parameters.AddWithValue("$absender", eintrag.Absender);
    kommando.Parameters.AddWithValue("$empfaenger", eintrag.Empfaenger);
    kommando.Parameters.AddWithValue("$status", eintrag.Status);
    kommando.Parameters.AddWithValue("$nutzlast", eintrag.Nutzlast);
    kommando.Parameters.AddWithValue("$rahmen_text", eintrag.RahmenText);
    kommando.Parameters.AddWithValue("$frequenz", eintrag.Frequenz);
    kommando.Parameters.AddWithValue("$betriebsart", eintrag.Betriebsart);
    kommando.ExecuteNonQuery();
  }

  public IReadOnlyList<Fb1ArchivEintrag> Suche(string suchtext, int limit = 100)
  {
    using var verbindung = OeffneVerbindung();
    using var kommando = verbindung.CreateCommand();
    // Search text that is empty or only whitespace counts as no search, so the newest rows are
    // returned unfiltered.
    var hatSuche = !string.IsNullOrWhiteSpace(suchtext);
    kommando.CommandText = hatSuche
        ? """
          SELECT id, zeitpunkt, richtung, typ, prioritaet, sequenznummer, absender, empfaenger, status, nutzlast, rahmen_text, frequenz, betriebsart
          FROM fb1_archiv
          WHERE absender LIKE $suchtext
             OR empfaenger LIKE $suchtext
             OR typ LIKE $suchtext
             OR status LIKE $suchtext
             OR nutzlast LIKE $suchtext
             OR CAST(sequenznummer AS TEXT) LIKE $suchtext
          ORDER BY zeitpunkt DESC
          LIMIT $limit;
          """
        : """
          SELECT id, zeitpunkt, richtung, typ, prioritaet, sequenznummer, absender, empfaenger, status, nutzlast, rahmen_text, frequenz, betriebsart
          FROM fb1_archiv
          ORDER BY zeitpunkt DESC
          LIMIT $limit;
          """;
    if (hatSuche)
    {
      // The trimmed text is wrapped in % so it matches as a substring in any of the listed
      // columns; SQLite's LIKE ignores case for ASCII letters only. Because the sequence number is
      // cast to text, searching for 12 also matches 112 or 120.
      kommando.Parameters.AddWithValue("$suchtext", "%" + suchtext.Trim() + "%");
    }

    // The limit is clamped to 1–500, so 0 becomes 1 and 1000 becomes 500.
    kommando.Parameters.AddWithValue("$limit", Math.Clamp(limit, 1, 500));
    using var leser = kommando.ExecuteReader();
    var eintraege = new List<Fb1ArchivEintrag>();
    while (leser.Read())
    {
      // The reader indexes must follow the column order of the SELECT list; the sequence number is
      // read as an int and narrowed to ushort.
      eintraege.Add(new Fb1ArchivEintrag(
          leser.GetString(0),
          DateTimeOffset.Parse(leser.GetString(1)),
          leser.GetString(2),
          leser.GetString(3),
          leser.GetString(4),
          (ushort)leser.GetInt32(5),
          leser.GetString(6),
          leser.GetString(7),
          leser.GetString(8),
          leser.GetString(9),
          leser.GetString(10),
          leser.GetString(11),
          leser.GetString(12)));
    }

    return eintraege;
  }

  public int Zaehle()
  {
    using var verbindung = OeffneVerbindung();
    using var kommando = verbindung.CreateCommand();
    kommando.CommandText = "SELECT COUNT(*) FROM fb1_archiv;";
    // COUNT(*) comes back as a 64-bit integer, which Convert narrows to int.
    return Convert.ToInt32(kommando.ExecuteScalar());
  }

  private SqliteConnection OeffneVerbindung()
  {
    // A bare file name has no directory part, so the current directory is used instead; creating a
    // directory that already exists does nothing.
    var verzeichnis = Path.GetDirectoryName(_datenbankPfad);
    Directory.CreateDirectory(string.IsNullOrEmpty(verzeichnis) ? "." : verzeichnis);
    var verbindung = new SqliteConnection($"Data Source={_datenbankPfad}");
    verbindung.Open();
    return verbindung;
  }

  private void Initialisiere()
  {
    using var verbindung = OeffneVerbindung();
    using var kommando = verbindung.CreateCommand();
    // IF NOT EXISTS lets this run on every construction against an existing database without
    // error. The index on zeitpunkt matches the newest-first ordering that Suche uses.
    kommando.CommandText = """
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
            CREATE INDEX IF NOT EXISTS idx_fb1_archiv_sequenz ON fb1_archiv (sequenznummer);
            """;
    kommando.ExecuteNonQuery();
  }
}
