/*
 * Each test gets a new temporary data folder, which Dispose deletes again, and checks one store
 * against the files it writes there. The stores are the SQLite bootstrap, the FB1 archive, the
 * profile store, the macro templates, the mesh outbox, the RX check reports and the FB2 send-job
 * store. The helpers at the end build the inputs: a send job made from a real lab sending, a full
 * profile, and outbox entries whose id and target can be left blank.
 */
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Funkbruecke.Tests.Infrastructure;

/// <summary>
/// The stores the main window uses, each in its own temporary data folder.
/// </summary>
public sealed class SpeicherTests : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a new, uniquely named folder, so tests never share files.
    /// </summary>
    private readonly string _ordner = Directory.CreateTempSubdirectory("fb-speicher-").FullName;

    /// <summary>
    /// The recursive delete also removes the database, JSON and WAV files the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_ordner, recursive: true);

    [Fact]
    public void Bootstrap_legt_die_Datenbank_mit_ihren_Tabellen_an()
    {
        // The "neu" subfolder does not exist yet, so this test expects Initialisiere to create the
        // missing folder.
        var pfad = Path.Combine(_ordner, "neu", "funkbruecke.db");

        new LokalerSpeicherBootstrap().Initialisiere(pfad);
        // A second start must not fail on the existing tables.
        new LokalerSpeicherBootstrap().Initialisiere(pfad);

        using var verbindung = new SqliteConnection($"Data Source={pfad}");
        verbindung.Open();
        using var befehl = verbindung.CreateCommand();
        // ORDER BY name gives a fixed alphabetical order. The assertion needs exactly these four
        // names, so any further table in the file fails the test.
        befehl.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name";
        using var leser = befehl.ExecuteReader();
        var tabellen = new List<string>();
        while (leser.Read())
        {
            tabellen.Add(leser.GetString(0));
        }

        Assert.Equal(["diagnose", "fb1_archiv", "logbuch", "meldungen"], tabellen);
    }

    [Fact]
    public void Fb1_Archiv_ersetzt_dieselbe_Id_und_findet_ueber_das_Rufzeichen()
    {
        var speicher = new Fb1MeldungsArchivSpeicher(Path.Combine(_ordner, "funkbruecke.db"));
        // A fixed time keeps the newest-first order independent of the clock.
        var zeit = new DateTimeOffset(2026, 6, 20, 12, 0, 0, TimeSpan.Zero);
        var eintrag = new Fb1ArchivEintrag("fb1-7", zeit, "RX", "Chat", "Normal", 7, "DL1ABC", "DK2XYZ", "empfangen", "Hallo", "FB1|7|Hallo", "7.042.500 Hz", "DATA-USB");

        speicher.Speichere(eintrag);
        speicher.Speichere(eintrag with { Status = "bestätigt" });
        // The second save reuses id "fb1-7" and replaces that row, so two rows remain. The third
        // save has a new id, another sender and a time one minute later.
        speicher.Speichere(eintrag with { Id = "fb1-8", Absender = "OE3QRS", Zeitpunkt = zeit.AddMinutes(1) });

        Assert.Equal(2, speicher.Zaehle());
        // Searching for "dl1abc" in lower case finds the DL1ABC entry, and it comes back in its
        // replaced form with status "bestätigt".
        Assert.Equal(eintrag with { Status = "bestätigt" }, Assert.Single(speicher.Suche("dl1abc")));
        // Without a search text the newest entry comes first.
        Assert.Equal(["fb1-8", "fb1-7"], speicher.Suche(" ").Select(e => e.Id));
    }

    [Fact]
    public void Profil_wird_benannt_und_aktiv_gespeichert_und_wieder_gelesen()
    {
        var speicher = new ProfilSpeicher(_ordner);
        // Trace for the expected file name: trimming gives "DL1 Nord / Süd", lower case gives "dl1
        // nord / süd", and the blanks and the slash become one hyphen, giving "dl1-nord-süd". The
        // umlaut is kept.
        var profil = ErzeugeProfil("  DL1 Nord / Süd ");

        var pfad = speicher.SpeichereBenannt(profil);

        Assert.Equal("dl1-nord-süd.json", Path.GetFileName(pfad));
        // SpeichereBenannt also writes the active profile, because Lade returns it unchanged.
        Assert.Equal(profil, speicher.Lade());
        // The active mirror is not listed as a second profile.
        var gespeichert = Assert.Single(speicher.LadeProfile());
        Assert.Equal(profil.EigenesRufzeichen, gespeichert.Profil.EigenesRufzeichen);
    }

    [Fact]
    public void Vorlagen_gelten_bis_eine_eigene_nichtleere_Liste_gespeichert_ist()
    {
        var speicher = new VorlagenSpeicher(_ordner);
        // The new folder holds no saved list yet, so the built-in macros are returned.
        Assert.Equal(VorlagenSpeicher.StandardMakros(), speicher.LadeMakros());

        MakroVorlage[] eigene = [new("QRT", "Abmeldung", "{rufzeichen} QRT, 73 und äöü.")];
        speicher.SpeichereMakros(eigene);
        Assert.Equal(eigene, speicher.LadeMakros());

        // An empty list does not clear the macros: the built-in ones come back.
        speicher.SpeichereMakros([]);
        Assert.Equal(VorlagenSpeicher.StandardMakros(), speicher.LadeMakros());
    }

    [Fact]
    public void Ausgangskorb_behaelt_nur_vollstaendige_Eintraege()
    {
        var speicher = new MeshAusgangskorbSpeicher(_ordner);
        var jetzt = new DateTimeOffset(2026, 7, 1, 12, 0, 0, TimeSpan.Zero);
        var gueltig = ErzeugeKorbEintrag("P-1", "DK5XYZ", jetzt);

        // Only the first entry is complete. One has an empty PaketId and one has a blank target,
        // and neither may come back from LadeAlle.
        speicher.Speichere([gueltig, ErzeugeKorbEintrag("", "DK5XYZ", jetzt), ErzeugeKorbEintrag("P-3", " ", jetzt)]);

        var geladen = Assert.Single(speicher.LadeAlle());
        Assert.Equal(gueltig.PaketId, geladen.PaketId);
        Assert.Equal(gueltig.Weiterleitung.Pfad, geladen.Weiterleitung.Pfad);
        Assert.Equal(gueltig.NaechsterVersuchAb, geladen.NaechsterVersuchAb);
    }

    [Fact]
    public void Beschaedigter_Rx_Pruefbericht_bleibt_als_nicht_lesbar_sichtbar()
    {
        var speicher = new Fb2RxPruefberichtSpeicher(_ordner);
        Directory.CreateDirectory(speicher.Ordner);
        var pfad = Path.Combine(speicher.Ordner, "kaputt.json");
        // The broken file is written straight into the report folder, as a damaged report on disk
        // would be.
        File.WriteAllText(pfad, "{ nicht json");

        // Loading this one file gives null rather than an exception, but the overview still lists
        // it.
        Assert.Null(speicher.LadeProtokoll(pfad));
        var eintrag = Assert.Single(speicher.LadeUebersicht());
        Assert.Equal("nicht lesbar", eintrag.Gesamtstatus);
        Assert.False(eintrag.IstGueltig);
    }

    [Fact]
    public void Veraendertes_Wav_faellt_in_der_Rueckpruefung_auf()
    {
        var (speicher, dateien) = SpeichereSendeauftrag();
        var bytes = File.ReadAllBytes(dateien.WavPfad);
        // One sample in the middle of the data chunk is changed; the frame itself still decodes.
        bytes[bytes.Length / 2] ^= 0x01;
        File.WriteAllBytes(dateien.WavPfad, bytes);

        // The check is started from the JSON artifact, and the WAV it checks is the one that was
        // altered.
        var bilanz = speicher.PruefeWavRuecklauf(dateien.JsonPfad);

        Assert.NotEqual("Grün", bilanz.Ampel);
        Assert.Contains(bilanz.Zeilen, zeile => zeile.Pruefpunkt == "WAV-CRC" && zeile.Bewertung == "Abweichung");
    }

    [Fact]
    public void Unlesbares_Sendeauftrag_Json_wird_rot_gemeldet()
    {
        var (speicher, dateien) = SpeichereSendeauftrag();
        // The WAV is left as it is. Only the JSON is overwritten, so the red result comes from the
        // unreadable JSON.
        File.WriteAllText(dateien.JsonPfad, "kein json");

        var bilanz = speicher.PruefeWavRuecklauf(dateien.JsonPfad);

        Assert.Equal("Rot", bilanz.Ampel);
        Assert.Equal("JSON-Artefakt ist nicht lesbar.", bilanz.Kurzfassung);
    }

    private (Fb2MvpSendeauftragSpeicher Speicher, Fb2MvpSendeauftragDateien Dateien) SpeichereSendeauftrag()
    {
        var speicher = new Fb2MvpSendeauftragSpeicher(_ordner);
        var sendung = new Fb2LaborUebertragung().ErzeugeTextSendung("DO9QRT", "DK5XYZ", "Test 1", Fb2UebertragungsModus.VierFsk, 42);
        var ergebnis = new Fb2MvpSendeauftragErgebnis("bereit", "trocken geprüft", "vormerken", true, true, []);
        // Speichere writes both the JSON and the WAV artifact for a VierFsk text sending with
        // sequence 42, and returns both paths.
        var dateien = speicher.Speichere(sendung, ergebnis, Fb2Betriebsprofil.SsbSchmal, DateTimeOffset.Now);
        return (speicher, dateien);
    }

    /// <summary>
    /// Arguments are positional, and only the operator name and locator are named, so each value
    /// must stay in its position to match the record's parameter order.
    /// </summary>
    private static FunkbrueckeProfil ErzeugeProfil(string name) => new(
        1, name, "DO9QRT", "DK5XYZ", "/dev/ttyUSB0", 38400, "14.074", 10, 50, 120,
        true, true, true, 1, 2, 1.5, 1.0, false, true, 8, 100, 1600, 1200, 50, 5, 20, 3, true, false,
        OperatorName: "Lukas", StationsLocator: "JO42");

    /// <summary>
    /// The id and the target go into both the entry and its forwarding payload. The next try lies
    /// two minutes after jetzt.
    /// </summary>
    private static MeshAusgangskorbEintrag ErzeugeKorbEintrag(string paketId, string ziel, DateTimeOffset jetzt) => new(
        paketId, ziel, "DM0RLS", "Lage ruhig", "Text", jetzt, jetzt, jetzt.AddMinutes(2), null, 0, 3, "wartet", "",
        new MeshWeiterleitungNutzlast(ziel, "DO9QRT", ["DO9QRT", "DM0RLS"], 4, "Lage ruhig", paketId));
}
