using Avalonia.Headless.XUnit;
using Funkbruecke.Core.Kern;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// The FB2 direct jobs of the details window, Test tab, run by clicking their buttons like a user.
/// </summary>
public class Fb2DirektTests
{
    [AvaloniaFact]
    public void Test_ohne_Funk_und_Funkversuch_fuehren_laufen_fuer_eine_Gegenstation()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        ansichtModell.MeshZielRufzeichen = "DB2XYZ";
        ansichtModell.SendeText = "Hallo Bernd, Test ohne Funk";

        Klicke(Knopf(details, "Test ohne Funk"));
        // The modem round trip runs on a worker thread; the window keeps answering meanwhile.
        WarteBis(() => !ansichtModell.PruefeFb2DirektLokalCommand.IsRunning, 120);

        Assert.StartsWith("Test ohne Funk bestanden", ansichtModell.EinfachFb2DirektPruefungStatus);
        Klicke(Knopf(details, "Funkversuch führen"));
        Assert.Contains("DB2XYZ", ansichtModell.EinfachFb2FunkversuchFuehrungStatus);
        Assert.NotEmpty(ansichtModell.EinfachFb2FunkversuchNachweise);
        details.Close();
    }

    [AvaloniaFact]
    public void Zwei_Instanzen_tauschen_Nachricht_und_OK_ueber_den_Austauschordner()
    {
        var (hauptfenster, details, ansichtModell) = OeffneDetails();
        // Station A prepares the practice run and lays down its message.
        ansichtModell.StationsRufzeichen = "DL1ABC";
        ansichtModell.MeshZielRufzeichen = "DB2XYZ";
        ansichtModell.SendeText = "Treffen um 18 Uhr";
        Klicke(Knopf(details, "QSO-Simulation vorbereiten"));
        Klicke(Knopf(hauptfenster, "Senden"));
        Klicke(Knopf(details, "Als Sender ablegen"));
        Assert.StartsWith("Schritt 3/6", ansichtModell.EinfachFb2ZweiInstanzenSchrittStatus);

        // Station B, the second instance, reads the message and lays down its OK file as its own
        // export does (Fb2Austauschdatei), in the exchange folder the practice run named.
        var ordner = ansichtModell.EinfachFb2ZweiInstanzenOrdner;
        Assert.True(Fb2Austauschdatei.VersucheLesen(File.ReadAllText(ansichtModell.EinfachFb2AustauschDatei), out _, out var nachricht, out _));
        Assert.Equal("DB2XYZ", nachricht.Kopf.Empfaenger);
        var antwort = Fb2DirektRueckmeldungRahmen.Erzeuge(nachricht, Fb2MvpRueckmeldungArt.Ack, "DB2XYZ", "DL1ABC", "OK");
        File.WriteAllText(
            Path.Combine(ordner, $"fb2-{DateTime.Now:yyyyMMdd-HHmmss}-DB2XYZ-nach-DL1ABC-s{antwort.Kopf.Sequenznummer}.fb2.txt"),
            Fb2Austauschdatei.ErzeugeText(antwort, "Station B", DateTimeOffset.UtcNow));

        // Station A reads the answer file; its own message file is skipped.
        Klicke(Knopf(details, "Als Empfänger lesen"));
        Assert.Equal("Schritt 6/6: Antwortdatei gelesen, Abnahme bestanden.", ansichtModell.EinfachFb2ZweiInstanzenSchrittStatus);
        Assert.Contains("DB2XYZ-nach-DL1ABC", ansichtModell.EinfachFb2AustauschDatei);
        details.Close();
    }

    [AvaloniaFact]
    public void Feldnachweis_und_Feldtestprotokoll_werden_geprueft_geladen_und_gespeichert()
    {
        var (_, details, ansichtModell) = OeffneDetails();

        // Without a matching OK from a real radio contact there is nothing to confirm.
        Klicke(Knopf(details, "Feldnachweis speichern"));
        Assert.Equal("FB2-Feldnachweis: kein speicherbarer Vorschlag.", ansichtModell.EinfachFb2FeldnachweisStatus);
        Klicke(Knopf(details, "Feldnachweise laden"));
        Assert.EndsWith("gespeicherte Nachweise geladen.", ansichtModell.EinfachFb2FeldnachweisStatus);

        Klicke(Knopf(details, "Feldtestprotokoll speichern"));
        Assert.Equal("FB2-Protokoll: gespeichert.", ansichtModell.EinfachFb2FeldtestProtokollStatus);
        Assert.Contains("| Feldnachweis | Offen |", File.ReadAllText(ansichtModell.EinfachFb2FeldtestProtokollDetail));
        details.Close();
    }

    [AvaloniaFact]
    public void RX_Pruefbericht_wird_gespeichert_ausgewertet_und_seine_Feldserie_exportiert()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        // The narrowband lab run of the FB2 planning is the run a report is made from.
        Klicke(Knopf(details, "FB2-Planung"));
        ansichtModell.Fb2RxFeldserienKennung = "SB-R-Testserie";
        Klicke(Knopf(details, "Prüfbericht speichern"));
        Assert.StartsWith("FB2-RX-Prüfbericht gespeichert:", ansichtModell.Fb2SchmalbandRxPruefberichtSpeicherStatus);

        Klicke(Knopf(details, "Prüfberichte laden"));
        ansichtModell.AusgewaehlterFb2RxPruefbericht = ansichtModell.Fb2RxPruefberichte.First(zeile => zeile.Feldserie == "SB-R-Testserie");
        Klicke(Knopf(details, "Details anzeigen"));
        Assert.StartsWith("Auswahl " + ansichtModell.AusgewaehlterFb2RxPruefbericht.ProtokollId, ansichtModell.Fb2RxPruefberichtListeStatus);
        // Without a sound card the report holds no WAV recording to evaluate again.
        Klicke(Knopf(details, "WAV erneut auswerten"));
        Assert.StartsWith("FB2-RX-WAV-Wiederanalyse nicht möglich", ansichtModell.Fb2RxWavWiederanalyseStatus);
        Klicke(Knopf(details, "WAV-Vergleich exportieren"));
        Assert.StartsWith("FB2-RX-WAV-Vergleich exportiert:", ansichtModell.Fb2RxWavWiederanalyseVergleichStatus);

        ansichtModell.AusgewaehlteFb2RxWavRxFeldserienBilanz = ansichtModell.Fb2RxWavRxFeldserienBilanzen.First(zeile => zeile.Feldserie == "SB-R-Testserie");
        Klicke(Knopf(details, "Feldserienursache öffnen"));
        Assert.StartsWith("FB2-RX-Feldserienhilfe: SB-R-Testserie öffnet", ansichtModell.Fb2RxWavRxFeldserienSprungStatus);
        Klicke(Knopf(details, "Ursachenbericht exportieren"));
        Assert.StartsWith("Feldserien-Ursachenbericht exportiert: feldserie-SB-R-Testserie-", ansichtModell.Fb2RxWavRxFeldserienUrsachenExportStatus);
        details.Close();
    }
}
