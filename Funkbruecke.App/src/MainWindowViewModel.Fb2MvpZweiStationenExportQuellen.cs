/*
 * Turns a series of field-test evidence results into FunkbrueckeFeldtestExportQuelle entries for
 * export. Each method calls the matching generator and flattens that result's numbered points into
 * one string joined by " · ". It then passes a fixed label, the result's status, its summary, a
 * detail line and the next action to the constructor in that order. The methods here read no
 * fields themselves. The last method merges two results, the round-trip status and its timeout
 * check, into one traffic-light status and one combined next action.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Builds the entry for the capture-to-RX coupling result. The later methods that return a
    /// single result follow the same pattern. The detail line is the result's own summary line plus
    /// the formatted points. If Punkte is empty, string.Join returns "", so the detail ends in a
    /// trailing " · " with nothing after it.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpCaptureRxKopplungExportQuelle()
    {
        var capture = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureRxKopplung();
        // For a numeric Nummer, the "00" format pads to two digits, so point 3 becomes "03" and
        // point 12 stays "12". This keeps the numbering aligned in the exported text.
        var punkte = string.Join(" · ", capture.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        // The constructor arguments are positional: label, status, summary, detail, next action.
        // Swapping any of the string arguments still compiles but puts text in the wrong export
        // column.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.100-Folgebeleg-FB2-MVP-Capture-RX-Kopplung",
            capture.Status,
            capture.Kurzfassung,
            capture.Kopplungszeile + " · " + punkte,
            capture.NaechsteAktion);
    }

    /// <summary>
    /// Same shape as the capture coupling entry, with the loopback artefact's Artefaktzeile leading
    /// the detail text.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpLoopbackArtefaktExportQuelle()
    {
        var artefakt = ErzeugeFeldtestBetaFolgebelegFb2MvpLoopbackArtefakt();
        var punkte = string.Join(" · ", artefakt.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.101-Folgebeleg-FB2-MVP-Loopback-Artefakt",
            artefakt.Status,
            artefakt.Kurzfassung,
            artefakt.Artefaktzeile + " · " + punkte,
            artefakt.NaechsteAktion);
    }

    /// <summary>
    /// Exports the guided test run, using its Ablaufzeile as the head of the detail line.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpGefuehrterTestlaufExportQuelle()
    {
        var testlauf = ErzeugeFeldtestBetaFolgebelegFb2MvpGefuehrterTestlauf();
        var punkte = string.Join(" · ", testlauf.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.102-Folgebeleg-FB2-MVP-Geführter-Testlauf",
            testlauf.Status,
            testlauf.Kurzfassung,
            testlauf.Ablaufzeile + " · " + punkte,
            testlauf.NaechsteAktion);
    }

    /// <summary>
    /// Exports the device-check preparation result, with Geraetezeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungExportQuelle()
    {
        var geraetepruefung = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitung();
        var punkte = string.Join(" · ", geraetepruefung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.103-Folgebeleg-FB2-MVP-Geräteprüfung-Vorbereitung",
            geraetepruefung.Status,
            geraetepruefung.Kurzfassung,
            geraetepruefung.Geraetezeile + " · " + punkte,
            geraetepruefung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the radio-proximity preparation result, with Funknaehezeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpFunknaeheVorbereitungExportQuelle()
    {
        var funknaehe = ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheVorbereitung();
        var punkte = string.Join(" · ", funknaehe.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.104-Folgebeleg-FB2-MVP-Funknähe-Vorbereitung",
            funknaehe.Status,
            funknaehe.Kurzfassung,
            funknaehe.Funknaehezeile + " · " + punkte,
            funknaehe.NaechsteAktion);
    }

    /// <summary>
    /// Exports the capture measuring run, with Messlaufzeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpCaptureMesslaufExportQuelle()
    {
        var capture = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureMesslauf();
        var punkte = string.Join(" · ", capture.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.105-Folgebeleg-FB2-MVP-Capture-Messlauf",
            capture.Status,
            capture.Kurzfassung,
            capture.Messlaufzeile + " · " + punkte,
            capture.NaechsteAktion);
    }

    /// <summary>
    /// Exports the WAV storage step of the capture, with Speicherzeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpCaptureWavSpeicherungExportQuelle()
    {
        var speicherung = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavSpeicherung();
        var punkte = string.Join(" · ", speicherung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.106-Folgebeleg-FB2-MVP-Capture-WAV-Speicherung",
            speicherung.Status,
            speicherung.Kurzfassung,
            speicherung.Speicherzeile + " · " + punkte,
            speicherung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the RX evaluation of the stored WAV capture, with Auswertungszeile heading the
    /// detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpCaptureWavRxAuswertungExportQuelle()
    {
        var auswertung = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertung();
        var punkte = string.Join(" · ", auswertung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.107-Folgebeleg-FB2-MVP-Capture-WAV-RX-Auswertung",
            auswertung.Status,
            auswertung.Kurzfassung,
            auswertung.Auswertungszeile + " · " + punkte,
            auswertung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the target/actual comparison of the capture, with Vergleichszeile heading the
    /// detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpCaptureSollIstVergleichExportQuelle()
    {
        var vergleich = ErzeugeFeldtestBetaFolgebelegFb2MvpCaptureSollIstVergleich();
        var punkte = string.Join(" · ", vergleich.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.108-Folgebeleg-FB2-MVP-Capture-Soll-Ist",
            vergleich.Status,
            vergleich.Kurzfassung,
            vergleich.Vergleichszeile + " · " + punkte,
            vergleich.NaechsteAktion);
    }

    /// <summary>
    /// Exports the FT-991A device check, with Checkzeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpFt991aGeraetecheckExportQuelle()
    {
        var geraetecheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFt991aGeraetecheck();
        var punkte = string.Join(" · ", geraetecheck.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.109-Folgebeleg-FB2-MVP-FT-991A-Gerätecheck",
            geraetecheck.Status,
            geraetecheck.Kurzfassung,
            geraetecheck.Checkzeile + " · " + punkte,
            geraetecheck.NaechsteAktion);
    }

    /// <summary>
    /// Exports the device dry run, with Trockenlaufzeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpGeraeteTrockenlaufExportQuelle()
    {
        var trockenlauf = ErzeugeFeldtestBetaFolgebelegFb2MvpGeraeteTrockenlauf();
        var punkte = string.Join(" · ", trockenlauf.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.110-Folgebeleg-FB2-MVP-Geräte-Trockenlauf",
            trockenlauf.Status,
            trockenlauf.Kurzfassung,
            trockenlauf.Trockenlaufzeile + " · " + punkte,
            trockenlauf.NaechsteAktion);
    }

    /// <summary>
    /// Exports the radio-proximity decision, with Entscheidungszeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpFunknaeheEntscheidungExportQuelle()
    {
        var entscheidung = ErzeugeFeldtestBetaFolgebelegFb2MvpFunknaeheEntscheidung();
        var punkte = string.Join(" · ", entscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.111-Folgebeleg-FB2-MVP-Funknähe-Entscheidung",
            entscheidung.Status,
            entscheidung.Kurzfassung,
            entscheidung.Entscheidungszeile + " · " + punkte,
            entscheidung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the two-station test preparation result under the label given below, with Testzeile
    /// heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpZweiStationenTestvorbereitungExportQuelle()
    {
        var testvorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenTestvorbereitung();
        var punkte = string.Join(" · ", testvorbereitung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.163-Folgebeleg-FB2-MVP-Zwei-Stationen-Testbestätigung",
            testvorbereitung.Status,
            testvorbereitung.Kurzfassung,
            testvorbereitung.Testzeile + " · " + punkte,
            testvorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the two-station single-step test order. Unlike the plain entries, the detail carries
    /// both expected frames so the export shows what TX should send and RX should receive.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftragExportQuelle()
    {
        var testauftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        var punkte = string.Join(" · ", testauftrag.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.164-Folgebeleg-FB2-MVP-Zwei-Stationen-Testauftrag",
            testauftrag.Status,
            testauftrag.Kurzfassung,
            $"{testauftrag.Auftragszeile} · Erwarteter TX {testauftrag.ErwarteterTxRahmen} · Erwarteter RX {testauftrag.ErwarteterRxRahmen} · {punkte}",
            testauftrag.NaechsteAktion);
    }

    /// <summary>
    /// Exports the hard test-TX release for two stations. Only the expected TX frame is added to
    /// the detail, between the release line and the points.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabeExportQuelle()
    {
        var freigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe();
        var punkte = string.Join(" · ", freigabe.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.165-Folgebeleg-FB2-MVP-Zwei-Stationen-harte-Test-TX-Freigabe",
            freigabe.Status,
            freigabe.Kurzfassung,
            $"{freigabe.Freigabezeile} · Erwarteter TX {freigabe.ErwarteterTxRahmen} · {punkte}",
            freigabe.NaechsteAktion);
    }

    /// <summary>
    /// Exports the field-test start and role check, with Rollencheckzeile heading the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpFeldtestStartRollencheckExportQuelle()
    {
        var rollencheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck();
        var punkte = string.Join(" · ", rollencheck.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.174-Folgebeleg-FB2-MVP-Feldtest-Start-/Rollencheck",
            rollencheck.Status,
            rollencheck.Kurzfassung,
            rollencheck.Rollencheckzeile + " · " + punkte,
            rollencheck.NaechsteAktion);
    }

    /// <summary>
    /// Exports the passive observation of a test TX. The detail adds the ACK/NACK frame that is
    /// expected in reply.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtungExportQuelle()
    {
        var beobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung();
        var punkte = string.Join(" · ", beobachtung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.167-Folgebeleg-FB2-MVP-Zwei-Stationen-passive-Test-TX-Beobachtung",
            beobachtung.Status,
            beobachtung.Kurzfassung,
            $"{beobachtung.Beobachtungszeile} · Erwarteter ACK/NACK {beobachtung.ErwarteterAckNackRahmen} · {punkte}",
            beobachtung.NaechsteAktion);
    }

    /// <summary>
    /// Exports the binding of a received ACK/NACK to its test order. The detail shows the frame
    /// actually received, as opposed to the expected frame in the observation entry.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindungExportQuelle()
    {
        var bindung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung();
        var punkte = string.Join(" · ", bindung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.168-Folgebeleg-FB2-MVP-Zwei-Stationen-ACK-NACK-Auftragsbindung",
            bindung.Status,
            bindung.Kurzfassung,
            $"{bindung.Bindungszeile} · Empfangener ACK/NACK {bindung.EmpfangenerAckNackRahmen} · {punkte}",
            bindung.NaechsteAktion);
    }

    /// <summary>
    /// Builds one export entry from two separate results: the round-trip status and its timeout
    /// check. Status, summary, detail and next action all draw on both results.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFb2MvpRundlaufAuftragsbindungExportQuelle()
    {
        // Both results are produced up front, because every later field of the entry reads from
        // both.
        var rundlauf = ErzeugeFb2MvpRundlaufstatusErgebnis();
        var timeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
        // Red outranks yellow. A "Rot" in either light gives "Sperre", otherwise a "Gelb" in
        // either gives "Warnung", otherwise "OK". The comparison ignores case, so "gelb" counts.
        // For example, round-trip "Grün" with timeout "Gelb" yields "Warnung". Any value other
        // than red or yellow, including an unknown string, falls through to "OK".
        var ampel = rundlauf.Ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase) || timeout.Ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase)
            ? "Sperre"
            : rundlauf.Ampel.Equals("Gelb", StringComparison.OrdinalIgnoreCase) || timeout.Ampel.Equals("Gelb", StringComparison.OrdinalIgnoreCase)
                ? "Warnung"
                : "OK";
        // Unlike the other entries, these points show Nummer without the "00" padding and use
        // Bewertung rather than Nachweis.
        var rundlaufpunkte = string.Join(" · ", rundlauf.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}"));
        var timeoutpunkte = string.Join(" · ", timeout.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}"));
        // The status column gets the derived ampel word rather than a result's own Status, while
        // the summary keeps both raw light values visible.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.169-Folgebeleg-FB2-MVP-Rundlauf-Auftragsbindung",
            ampel,
            $"Rundlauf {rundlauf.Ampel}, Timeout {timeout.Ampel}: ACK/NACK-Auftragsbindung ist Pflicht für Grün.",
            $"Rundlauf vollständig {(rundlauf.RundlaufVollstaendig ? "ja" : "nein")} · produktiver TX {(rundlauf.ProduktiverTxBleibtGesperrt ? "gesperrt" : "offen")} · keine Automatik {(timeout.KeineAutomatik ? "ja" : "prüfen")} · Rundlaufpunkte: {rundlaufpunkte} · Timeoutpunkte: {timeoutpunkte}",
            rundlauf.RundlaufVollstaendig && !timeout.FehlerOderTimeoutVorhanden
                ? "Rundlauf mit bestätigter ACK/NACK-Auftragsbindung dokumentieren."
                : $"{rundlauf.NaechsteAktion} {timeout.NaechsteAktion}");
    }
}
