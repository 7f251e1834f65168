using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.ViewModels;
using Funkbruecke.Core.Kern;
using Xunit;

using static Funkbruecke.Tests.App.Bedienung;

namespace Funkbruecke.Tests.App;

/// <summary>
/// The FB2-MVP operation jobs of the details window ("Details" button, Test tab): release and chain
/// status, ACK/NACK rules, manual answer with single shot, send-order artefact and the two-station
/// test. Each test clicks the window's buttons like a user.
/// </summary>
public class Fb2MvpBetriebTests
{
    /// <summary>Clicks and waits until the bound asynchronous command has finished.</summary>
    private static void KlickeUndWarte(Button knopf)
    {
        Klicke(knopf);
        WarteBis(() => !((IAsyncRelayCommand)knopf.Command!).IsRunning);
    }

    /// <summary>
    /// A packet frame of the counter station DB0NFB, entered in the RX field and decoded, as a
    /// heard frame would arrive; the audio input counts as running.
    /// </summary>
    private static void EmpfangeGegenstationsRahmen(MainWindowViewModel ansichtModell)
    {
        ansichtModell.AudioEingangAktiv = true;
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            Fb2UebertragungsModus.ZweiFskRobust,
            7,
            "DB0NFB",
            ansichtModell.StationsRufzeichen,
            Encoding.UTF8.GetBytes("Testpaket von DB0NFB"));
        ansichtModell.EmpfangsRahmenEingabe = rahmen.RahmenText;
        ansichtModell.DekodiereEmpfangsRahmenCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void Betriebsfreigabe_und_Kettenstatus_sperren_bei_abgeschalteter_Kanalpruefung()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        ansichtModell.KanalFreiPruefungAktiv = false;

        Klicke(Knopf(details, "Betriebsfreigabe aktualisieren"));
        var kanalwache = Assert.Single(ansichtModell.Fb2MvpBetriebsfreigabePunkte, punkt => punkt.Bereich == "Kanalwache");
        Assert.Equal("Sperre", kanalwache.Status);
        Assert.StartsWith("FB2-MVP-Betriebsfreigabe gesperrt", ansichtModell.Fb2MvpBetriebsfreigabeStatus);

        Klicke(Knopf(details, "Kettenstatus aktualisieren"));
        Assert.Contains("Ampel Rot", ansichtModell.Fb2MvpKettenstatus);
        Assert.Equal("Sperre", ansichtModell.Fb2MvpKettenstatusPunkte.First(punkt => punkt.Bereich == "Betriebsfreigabe").Status);
    }

    [AvaloniaFact]
    public void Ack_und_Nack_Regel_leiten_aus_dem_Gegenstationsrahmen_einen_Steuerrahmen_ab()
    {
        var (_, details, ansichtModell) = OeffneDetails();

        // Without a counter-station frame the ACK rule stays open and builds no frame.
        Klicke(Knopf(details, "ACK-Regel prüfen"));
        Assert.Equal("Rahmen: -", ansichtModell.Fb2MvpRueckmeldungRahmen);

        EmpfangeGegenstationsRahmen(ansichtModell);
        Klicke(Knopf(details, "Gegenstations-RX prüfen"));
        Assert.StartsWith("FB2-MVP-Gegenstations-RX bestätigt", ansichtModell.Fb2MvpGegenstationsRxStatus);

        Klicke(Knopf(details, "ACK-Regel prüfen"));
        Assert.StartsWith("FB2-MVP-ACK bereit", ansichtModell.Fb2MvpRueckmeldungStatus);
        Assert.StartsWith("Rahmen: FB2|", ansichtModell.Fb2MvpRueckmeldungRahmen);
        Klicke(Knopf(details, "NACK-Regel prüfen"));
        Assert.StartsWith("FB2-MVP-NACK bereit", ansichtModell.Fb2MvpRueckmeldungStatus);

        // No ACK/NACK of our own test TX has been heard yet.
        Klicke(Knopf(details, "ACK/NACK-RX prüfen"));
        Assert.StartsWith("Zuordnung: offen", ansichtModell.Fb2MvpRueckmeldungRxBereit);
        Assert.NotEmpty(ansichtModell.Fb2MvpRueckmeldungRxPunkte);
    }

    [AvaloniaFact]
    public async Task Manuelle_Antwort_wird_vorgemerkt_und_der_Einzelschuss_wartet_den_Kanalwaechter_ab_und_bleibt_ohne_Cat_gesperrt()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        // The device scan the program runs shortly after its start selects the audio output.
        ansichtModell.AktualisiereAudioGeraeteCommand.Execute(null);
        ansichtModell.KanalwaechterWartezeitSekunden = 5;
        EmpfangeGegenstationsRahmen(ansichtModell);
        Klicke(Knopf(details, "ACK-Regel prüfen"));

        Klicke(Knopf(details, "Antwort vormerken"));
        Assert.StartsWith("FB2-MVP-manuelle ACK-Antwort vorgemerkt", ansichtModell.Fb2MvpManuelleAntwortStatus);

        Klicke(Knopf(details, "Antwortauftrag prüfen"));
        Assert.Equal("Sperre", ansichtModell.Fb2MvpManuellerAntwortSendeauftragPunkte.Single(punkt => punkt.Bereich == "Bedienfreigabe").Status);
        ansichtModell.Fb2MvpManuellerAntwortSendeauftragFreigegeben = true;
        ansichtModell.Fb2MvpAntwortEinzelschussFreigegeben = true;
        Klicke(Knopf(details, "Antwortauftrag prüfen"));
        Assert.Equal("OK", ansichtModell.Fb2MvpManuellerAntwortSendeauftragPunkte.Single(punkt => punkt.Bereich == "Bedienfreigabe").Status);

        KlickeUndWarte(Knopf(details, "Einzelschuss prüfen"));
        Assert.StartsWith("Rahmen: FB2|", ansichtModell.Fb2MvpAntwortEinzelschussRahmen);
        Assert.Equal("Sperre", ansichtModell.Fb2MvpAntwortEinzelschussPunkte.Single(punkt => punkt.Bereich == "CAT/PTT").Status);
        // The counter station was just heard: the channel guard waits, and once its wait has run
        // out on the program's timer, guard and listening window report the channel free again.
        Assert.Equal("Sperre", ansichtModell.Fb2MvpAntwortEinzelschussPunkte.Single(punkt => punkt.Bereich == "Kanalwache").Status);
        await WarteBisAsync(() => ansichtModell.KanalwaechterStatus.StartsWith("Kanalwächter frei"), 10);
        KlickeUndWarte(Knopf(details, "Einzelschuss prüfen"));
        Assert.Equal("OK", ansichtModell.Fb2MvpAntwortEinzelschussPunkte.Single(punkt => punkt.Bereich == "Kanalwache").Status);

        // CAT is not connected: the start stays locked and both releases are taken back.
        KlickeUndWarte(Knopf(details, "ACK/NACK-Einzelschuss senden"));
        Assert.StartsWith("FB2-MVP-ACK/NACK-Einzelschuss bleibt gesperrt", ansichtModell.PaketStatus);
        Assert.False(ansichtModell.Fb2MvpManuellerAntwortSendeauftragFreigegeben);
        Assert.False(ansichtModell.Fb2MvpAntwortEinzelschussFreigegeben);
    }

    [AvaloniaFact]
    public void Sendeauftrag_Artefakt_wird_per_WAV_RX_rueckgeprueft()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        ansichtModell.AktualisiereAudioGeraeteCommand.Execute(null);

        KlickeUndWarte(Knopf(details, "Sendeauftrag prüfen"));
        Assert.StartsWith("FB2-MVP-Sendeauftrag-Artefakt gespeichert", ansichtModell.Fb2MvpSendeauftragArtefaktStatus);

        KlickeUndWarte(Knopf(details, "Artefakt per WAV-RX rückprüfen"));
        Assert.StartsWith("FB2-MVP-WAV-RX geprüft", ansichtModell.Fb2MvpSendeauftragWavRxStatus);
        Assert.Contains("Ampel Grün", ansichtModell.Fb2MvpSendeauftragAmpelStatus);
        Assert.All(ansichtModell.Fb2MvpSendeauftragWavRxPunkte, punkt => Assert.Equal("OK", punkt.Status));
        Assert.NotEmpty(ansichtModell.Fb2MvpSendeauftragWavRxPunkte);
    }

    [AvaloniaFact]
    public void Zwei_Stationen_Test_liest_Gegenstation_Sequenz_und_Fenster_und_setzt_Bestaetigungen_zurueck()
    {
        var (_, details, ansichtModell) = OeffneDetails();
        ansichtModell.Fb2MvpZweiStationenGegenstation = "DB0NFB";
        ansichtModell.Fb2MvpZweiStationenEinzelschrittSequenznummer = 12;
        ansichtModell.Fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden = 90;
        ansichtModell.Fb2MvpZweiStationenGegenstationBestaetigt = true;
        ansichtModell.Fb2MvpZweiStationenTestleitungBestaetigt = true;
        ansichtModell.Fb2MvpZweiStationenAbbruchregelBestaetigt = true;

        Klicke(Knopf(details, "Testvorbereitung prüfen"));
        Assert.Contains("-> DB0NFB", ansichtModell.Fb2MvpZweiStationenTestvorbereitungZeile);
        Assert.Contains("Testleitung bestätigt.", ansichtModell.Fb2MvpZweiStationenTestvorbereitungStatus);
        Klicke(Knopf(details, "Einzelschritt-Testauftrag aktualisieren"));
        Assert.Contains("Sequenz 12. Fenster 90 s.", ansichtModell.Fb2MvpZweiStationenEinzelschrittTestauftragStatus);
        // The order refresh has already filled the next three checks: each status is cleared so
        // that only its own command can write it again.
        ansichtModell.Fb2MvpFeldtestStartRollencheckStatus = "";
        Klicke(Knopf(details, "Start-/Rollencheck"));
        Assert.Contains("Rollen vorgelesen.", ansichtModell.Fb2MvpFeldtestStartRollencheckStatus);
        ansichtModell.Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus = "";
        Klicke(Knopf(details, "Passive Test-TX-Beobachtung"));
        Assert.Contains("Fenster offen. ACK/NACK offen.", ansichtModell.Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus);
        ansichtModell.Fb2MvpZweiStationenAckNackAuftragsbindungStatus = "";
        Klicke(Knopf(details, "ACK/NACK-Auftragsbindung prüfen"));
        Assert.Contains("Typ offen. Fenster offen/abgelaufen. Rahmen offen/gesperrt.", ansichtModell.Fb2MvpZweiStationenAckNackAuftragsbindungStatus);

        Klicke(Knopf(details, "Bestätigungen zurücksetzen"));
        Assert.False(ansichtModell.Fb2MvpZweiStationenGegenstationBestaetigt);
        Assert.False(ansichtModell.Fb2MvpZweiStationenTestleitungBestaetigt);
        Assert.NotEqual("DB0NFB", ansichtModell.Fb2MvpZweiStationenGegenstation);
        Assert.Contains("Gegenstation offen.", ansichtModell.Fb2MvpZweiStationenTestvorbereitungStatus);
    }
}
