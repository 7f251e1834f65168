/*
 * Builds the two-station FB2 test checklists. Each refresh turns a generated record into
 * Fb2MvpFunknaeheChecklistenZeile rows in an observable collection, plus a status line. The steps
 * run in a chain: the single-step test order feeds the hard test-TX release, which feeds the
 * start/role check and the passive observation, which lead to the ACK/NACK order binding. The
 * release and role check are cached in fields so the single-shot start flag can be recomputed
 * whenever either changes. Commands turn exceptions into a "Sperre" status with a diagnosis entry,
 * while the Versuche… helpers only clear or block state.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the dry-run checklist from channel state, the FB1 check and the last WAV capture
    /// check. Row 04 is fixed to "gesperrt" and row 06 to "bereit", so at most five of the six rows
    /// can be ready.
    /// </summary>
    private void AktualisiereFb2MvpFunknaeheTrockenlauf()
    {
        // Cleared first so that a repeated refresh replaces the rows instead of appending to them.
        Fb2MvpFunknaeheTrockenlaufSchritte.Clear();

        var frequenzFrei = IstFb2MvpKanalFrei();
        // True means a valid FB1 frame is current, so row 03 is blocked; the out text becomes that
        // row's evidence.
        var fb1Blockiert = IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Nachweis);
        var aufnahmePruefung = _fb2MvpLetzteCaptureWavPruefung;
        // Capture counts only if local audio output has run and the last WAV check exists and can
        // be re-evaluated. A null check gives false through the == true comparison.
        var captureBereit = _fb2MvpLokaleAudioausgabeAusgefuehrt && aufnahmePruefung?.KannErneutAusgewertetWerden == true;
        var captureGeladen = _fb2MvpLetzteCaptureWavGeladen;

        Fb2MvpFunknaeheChecklistenZeile[] zeilen =
        [
            new("01", "Vorbereitung", captureBereit ? "bereit" : "offen", "Lokaler Audiopfad mit WAV-Nachweis vorbereitet."),
            new("02", "Frequenz-frei", frequenzFrei ? "bereit" : "Sperre", KanalFreiStatus),
            new("03", "FB1-Horchfenster", fb1Blockiert ? "Sperre" : "bereit", fb1Nachweis),
            new("04", "Sendeaktion", "gesperrt", "Trockenlauf simuliert nur Ablauf, keine Aussendung."),
            new("05", "RX-/Nachweisziel", captureGeladen ? "bereit" : "offen", Fb2MvpCaptureWavDiagnoseStatus),
            new("06", "Abbruch", "bereit", "Fremdsignal, falsche Frequenz, falscher Modus oder PTT-Unklarheit bricht ab.")
        ];

        foreach (var zeile in zeilen)
        {
            Fb2MvpFunknaeheTrockenlaufSchritte.Add(zeile);
        }

        // Example: rows 01, 02, 03 and 05 ready gives "5/6 Schritt(e) bereit", because the
        // transmit row is never counted.
        Fb2MvpFunknaeheTrockenlaufStatus = $"FB2-MVP-Funknähe-Trockenlauf: {zeilen.Count(s => s.Status == "bereit"):N0}/{zeilen.Length:N0} Schritt(e) bereit, Sendeaktion gesperrt.";
    }

    /// <summary>
    /// Rebuilds the supervised test plan. Rows 01, 02 and 06 are always "manuell" and row 07 is
    /// always "gesperrt", so only rows 03 to 05 depend on live state.
    /// </summary>
    private void AktualisiereFb2MvpBeaufsichtigterFunknaeheTestPlan()
    {
        Fb2MvpBeaufsichtigterFunknaeheTestPlan.Clear();

        var frequenzFrei = IstFb2MvpKanalFrei();
        var fb1Blockiert = IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Nachweis);
        // The dry run counts only if its list is non-empty and every row is "bereit" or
        // "gesperrt". The Count check matters because All is true on an empty list, so a dry run
        // that never ran would pass. Any "offen" or "Sperre" row makes row 05 "offen".
        var trockenlaufBereit = Fb2MvpFunknaeheTrockenlaufSchritte.Count > 0 &&
            Fb2MvpFunknaeheTrockenlaufSchritte.All(s => s.Status is "bereit" or "gesperrt");

        Fb2MvpFunknaeheChecklistenZeile[] zeilen =
        [
            new("01", "Testleitung benennen", "manuell", "Name/Rufzeichen des Testleiters vor Versuch notieren."),
            new("02", "Gegenstation", "manuell", "Gegenstation für ersten beaufsichtigten Test: DB0NFB."),
            new("03", "Frequenz frei", frequenzFrei ? "bereit" : "Sperre", KanalFreiStatus),
            new("04", "FB1 blockiert", fb1Blockiert ? "Sperre" : "bereit", fb1Nachweis),
            new("05", "Trockenlauf", trockenlaufBereit ? "bereit" : "offen", "Funknähe-Trockenlauf vor echtem Versuch durchgehen."),
            new("06", "Manuelle Freigabe", "manuell", "Nur Testleitung darf einen späteren echten Schritt freigeben."),
            new("07", "Automatik", "gesperrt", "FunkBrücke erzeugt weiterhin keine automatische FB2-Sendefreigabe.")
        ];

        foreach (var zeile in zeilen)
        {
            Fb2MvpBeaufsichtigterFunknaeheTestPlan.Add(zeile);
        }

        // Only rows 03, 04 and 05 can be "bereit", so this count ranges from 0 to 3.
        Fb2MvpBeaufsichtigterFunknaeheTestStatus = $"FB2-MVP-beaufsichtigter Funknähe-Test: Vorbereitung sichtbar, {zeilen.Count(s => s.Status == "bereit"):N0} automatisch bereite Punkte, manuelle Freigabe erforderlich.";
    }

    /// <summary>
    /// Command that rebuilds the two-station preparation list and then cascades into the
    /// single-step order and everything after it.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpZweiStationenTestvorbereitung()
    {
        var vorbereitung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenTestvorbereitung();
        Fb2MvpZweiStationenTestvorbereitungPunkte.Clear();

        foreach (var punkt in vorbereitung.Punkte)
        {
            // Each point becomes one row: the number is padded to two digits (3 becomes "03"), and
            // evidence and next action are merged into one text.
            Fb2MvpZweiStationenTestvorbereitungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        // "RX beide" reads "bereit" only when both the own station's RX is ready and the partner's
        // RX is confirmed; either one missing shows "offen".
        Fb2MvpZweiStationenTestvorbereitungStatus = $"{vorbereitung.Status}: {vorbereitung.Kurzfassung} "
            + $"Stationen {vorbereitung.Stationspaar}. "
            + $"Gegenstation {(vorbereitung.GegenstationBestaetigt ? "bestätigt" : "offen")}. "
            + $"RX beide {(vorbereitung.EigeneStationRxBereit && vorbereitung.GegenstationRxBestaetigt ? "bereit" : "offen")}. "
            + $"Testleitung {(vorbereitung.TestleitungBestaetigt ? "bestätigt" : "offen")}. "
            + $"Abbruchregel {(vorbereitung.AbbruchregelBestaetigt ? "bestätigt" : "offen")}. "
            + $"Nächste Aktion: {vorbereitung.NaechsteAktion}";
        Fb2MvpZweiStationenTestvorbereitungZeile = vorbereitung.Testzeile;
        // Runs last, so every preparation refresh also recomputes the release, role check,
        // observation and binding.
        AktualisiereFb2MvpZweiStationenEinzelschrittTestauftrag();
    }

    /// <summary>
    /// Command that drops all three manual confirmations and resets the partner station, then
    /// redraws the preparation.
    /// </summary>
    [RelayCommand]
    private void SetzeFb2MvpZweiStationenBestaetigungenZurueck()
    {
        // Takes the sender of the last received partner RX frame, or LeitstationRufzeichen if no
        // such frame is stored.
        Fb2MvpZweiStationenGegenstation = _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Absender ?? LeitstationRufzeichen;
        Fb2MvpZweiStationenGegenstationBestaetigt = false;
        Fb2MvpZweiStationenTestleitungBestaetigt = false;
        Fb2MvpZweiStationenAbbruchregelBestaetigt = false;
        // Redraws at once, so the cleared confirmations also reach every downstream check.
        AktualisiereFb2MvpZweiStationenTestvorbereitung();
    }

    /// <summary>
    /// Command that rebuilds the single-step order and then derives all later steps from that same
    /// order object. It has no exception handling of its own; only the final binding step is
    /// wrapped.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpZweiStationenEinzelschrittTestauftrag()
    {
        var auftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        Fb2MvpZweiStationenEinzelschrittTestauftragPunkte.Clear();

        foreach (var punkt in auftrag.Punkte)
        {
            Fb2MvpZweiStationenEinzelschrittTestauftragPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        // CAT-PTT shows "nein" when the order states PTT will not be triggered, and "prüfen"
        // otherwise.
        Fb2MvpZweiStationenEinzelschrittTestauftragStatus = $"{auftrag.Status}: {auftrag.Kurzfassung} "
            + $"Auftrag {auftrag.Auftragskennung}. "
            + $"Sequenz {auftrag.Sequenznummer}. "
            + $"Fenster {auftrag.BeobachtungsfensterSekunden:N0} s. "
            + $"Sendebefehl {(auftrag.SendebefehlErzeugt ? "ja" : "nein")}. "
            + $"CAT-PTT {(auftrag.CatPttWirdNichtAusgeloest ? "nein" : "prüfen")}. "
            + $"Nächste Aktion: {auftrag.NaechsteAktion}";
        Fb2MvpZweiStationenEinzelschrittTestauftragZeile = auftrag.Auftragszeile;
        // Built from this order object, and passed on with it to the role check and the
        // observation, so all of them refer to the same order.
        var harteFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
        // Taken over before the role check. The single-shot flag is recomputed in both takeovers,
        // and it ends based on the new release and the new role check.
        UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(harteFreigabe);
        UebernehmeFb2MvpFeldtestStartRollencheck(ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(auftrag, harteFreigabe));
        UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(auftrag, harteFreigabe));
        VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
    }

    /// <summary>
    /// Command that checks only the hard release and role check. Any failure blocks both start
    /// flags and is logged as a diagnosis.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpZweiStationenHarteTestTxFreigabe()
    {
        try
        {
            var auftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
            var freigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
            UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(freigabe);
            UebernehmeFb2MvpFeldtestStartRollencheck(ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(auftrag, freigabe));
        }
        catch (Exception ex)
        {
            // Both flags are forced false so a failed check never leaves an earlier permission
            // standing.
            Fb2MvpZweiStationenHarteTestTxFreigabeDarfStarten = false;
            Fb2MvpTestTxEinzelschussDarfStarten = false;
            Fb2MvpZweiStationenHarteTestTxFreigabeStatus =
                "FB2-MVP-harte Test-TX-Freigabe gesperrt: " + ex.Message;
            Fb2MvpZweiStationenHarteTestTxFreigabeZeile =
                "harte Freigabe nicht prüfbar";
            // Rows are cleared so stale release points are not shown next to the block status.
            Fb2MvpZweiStationenHarteTestTxFreigabePunkte.Clear();
            FuegeDiagnoseHinzu(
                "FB2-MVP-harte Test-TX-Freigabe",
                "Sperre",
                Fb2MvpZweiStationenHarteTestTxFreigabeStatus);
        }
    }

    /// <summary>
    /// Command that recomputes order, release and role check, and logs the role check result even
    /// when it succeeds.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpFeldtestStartRollencheck()
    {
        try
        {
            var auftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
            var freigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
            var rollencheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(auftrag, freigabe);
            // Release first, then role check, so the single-shot flag is finally computed from
            // both new objects.
            UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(freigabe);
            UebernehmeFb2MvpFeldtestStartRollencheck(rollencheck);
            FuegeDiagnoseHinzu(
                "FB2-MVP-Start-/Rollencheck",
                rollencheck.Status,
                rollencheck.Kurzfassung + " " + rollencheck.NaechsteAktion);
        }
        catch (Exception ex)
        {
            // Only the single-shot flag is cleared in this handler; the other status texts show
            // the reason and the next action.
            Fb2MvpTestTxEinzelschussDarfStarten = false;
            Fb2MvpFeldtestStartRollencheckStatus =
                "FB2-MVP-Start-/Rollencheck gesperrt: " + ex.Message;
            Fb2MvpFeldtestStartRollencheckZeile =
                "Start-/Rollencheck nicht prüfbar";
            Fb2MvpFeldtestStartRollencheckNaechsteAktion =
                "Testauftrag und harte Freigabe erneut prüfen.";
            Fb2MvpFeldtestStartRollencheckPunkte.Clear();
            FuegeDiagnoseHinzu(
                "FB2-MVP-Start-/Rollencheck",
                "Sperre",
                Fb2MvpFeldtestStartRollencheckStatus);
        }
    }

    /// <summary>
    /// Command that refreshes the passive observation from current state and then the ACK/NACK
    /// binding that depends on it.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpZweiStationenPassiveTestTxBeobachtung()
    {
        try
        {
            var beobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung();
            UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(beobachtung);
            // Binding is refreshed after the observation so it evaluates the newest observation.
            VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
        }
        catch (Exception ex)
        {
            Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus =
                "FB2-MVP-passive Test-TX-Beobachtung gesperrt: " + ex.Message;
            Fb2MvpZweiStationenPassiveTestTxBeobachtungZeile =
                "passive Beobachtung nicht prüfbar";
            Fb2MvpZweiStationenPassiveTestTxBeobachtungPunkte.Clear();
            FuegeDiagnoseHinzu(
                "FB2-MVP-passive Beobachtung",
                "Sperre",
                Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus);
        }
    }

    /// <summary>
    /// Command that refreshes the ACK/NACK order binding on its own.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpZweiStationenAckNackAuftragsbindung()
    {
        try
        {
            var bindung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung();
            UebernehmeFb2MvpZweiStationenAckNackAuftragsbindung(bindung);
        }
        catch (Exception ex)
        {
            // Clearing the cache and timestamp makes a later confirmed binding start a fresh
            // confirmation time.
            _fb2MvpLetzteAckNackAuftragsbindung = null;
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt = null;
            Fb2MvpZweiStationenAckNackAuftragsbindungStatus =
                "FB2-MVP-ACK/NACK-Auftragsbindung gesperrt: " + ex.Message;
            Fb2MvpZweiStationenAckNackAuftragsbindungZeile =
                "ACK/NACK-Auftragsbindung nicht prüfbar";
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Clear();
            FuegeDiagnoseHinzu(
                "FB2-MVP-ACK/NACK-Auftragsbindung",
                "Sperre",
                Fb2MvpZweiStationenAckNackAuftragsbindungStatus);
        }
    }

    /// <summary>
    /// Same steps as the release command, but a failure adds no diagnosis and changes no texts; it
    /// only clears both start flags.
    /// </summary>
    private void VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren()
    {
        try
        {
            var auftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
            var freigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
            UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(freigabe);
            UebernehmeFb2MvpFeldtestStartRollencheck(ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(auftrag, freigabe));
        }
        catch (Exception)
        {
            Fb2MvpZweiStationenHarteTestTxFreigabeDarfStarten = false;
            Fb2MvpTestTxEinzelschussDarfStarten = false;
        }
    }

    /// <summary>
    /// On failure only the status text is replaced; the rows and line from the last successful
    /// observation stay as they were.
    /// </summary>
    private void VersucheFb2MvpZweiStationenPassiveTestTxBeobachtungZuAktualisieren()
    {
        try
        {
            var beobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung();
            UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(beobachtung);
            VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
        }
        catch (Exception)
        {
            Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus =
                "FB2-MVP-passive Test-TX-Beobachtung gesperrt: aktueller Beobachtungsstand ist nicht prüfbar.";
        }
    }

    /// <summary>
    /// On failure the cached binding and its timestamp are dropped, like in the command, but no
    /// diagnosis is logged and rows stay.
    /// </summary>
    private void VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren()
    {
        try
        {
            var bindung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung();
            UebernehmeFb2MvpZweiStationenAckNackAuftragsbindung(bindung);
        }
        catch (Exception)
        {
            _fb2MvpLetzteAckNackAuftragsbindung = null;
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt = null;
            Fb2MvpZweiStationenAckNackAuftragsbindungStatus = "FB2-MVP-ACK/NACK-Auftragsbindung gesperrt: aktueller ACK/NACK-Bezug ist nicht prüfbar.";
        }
    }

    /// <summary>
    /// Stores a new hard release, shows its points and recomputes the single-shot flag.
    /// </summary>
    private void UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe freigabe)
    {
        // Cached so AktualisiereFb2MvpTestTxEinzelschussFreigabeAusRollencheck can compare it with
        // the role check.
        _fb2MvpLetzteHarteTestTxFreigabe = freigabe;
        Fb2MvpZweiStationenHarteTestTxFreigabePunkte.Clear();

        foreach (var punkt in freigabe.Punkte)
        {
            Fb2MvpZweiStationenHarteTestTxFreigabePunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        Fb2MvpZweiStationenHarteTestTxFreigabeDarfStarten = freigabe.DarfGenauEinenTestTxStarten;
        // Recomputes at once, using whatever role check is cached at this moment.
        AktualisiereFb2MvpTestTxEinzelschussFreigabeAusRollencheck();
        // "Kanal frei" needs three conditions: frequency checked free, FB1 listening window
        // active, and no valid FB1 frame. Any one false shows "gesperrt".
        Fb2MvpZweiStationenHarteTestTxFreigabeStatus =
            $"{freigabe.Status}: {freigabe.Kurzfassung} "
            + $"Auftrag {freigabe.Auftragskennung}. "
            + $"RX {(freigabe.RxBereit ? "bereit" : "gesperrt")}. "
            + $"Kanal {(freigabe.FrequenzFreiGeprueft && freigabe.Fb1HorchfensterAktiv && freigabe.KeinGueltigerFb1Rahmen ? "frei" : "gesperrt")}. "
            + $"CAT/PTT {(freigabe.CatPttBereit ? "bereit" : "gesperrt")}. "
            + $"Nächste Aktion: {freigabe.NaechsteAktion}";
        Fb2MvpZweiStationenHarteTestTxFreigabeZeile = freigabe.Freigabezeile;
    }

    /// <summary>
    /// Stores a new role check, shows its points and next action, and recomputes the single-shot
    /// flag.
    /// </summary>
    private void UebernehmeFb2MvpFeldtestStartRollencheck(
        FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck rollencheck)
    {
        // Cached for the same cross-check as the release.
        _fb2MvpLetzterStartRollencheck = rollencheck;
        Fb2MvpFeldtestStartRollencheckPunkte.Clear();

        foreach (var punkt in rollencheck.Punkte)
        {
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        Fb2MvpFeldtestStartRollencheckStatus =
            $"{rollencheck.Status}: {rollencheck.Kurzfassung} "
            + $"Start {rollencheck.Startkennung}. "
            + $"Rollen {(rollencheck.RollenVorStartVorgelesen ? "vorgelesen" : "offen")}. "
            + $"QSO-Protokollpflicht {(rollencheck.QsoProtokollPflichtanlageBekannt ? "bekannt" : "offen")}. "
            + $"Nächste Aktion: {rollencheck.NaechsteAktion}";
        Fb2MvpFeldtestStartRollencheckZeile = rollencheck.Rollencheckzeile;
        Fb2MvpFeldtestStartRollencheckNaechsteAktion = rollencheck.NaechsteAktion;
        AktualisiereFb2MvpTestTxEinzelschussFreigabeAusRollencheck();
    }

    /// <summary>
    /// Decides whether exactly one test TX may start. It needs a cached release that allows it, a
    /// ready role check, and both belonging to the same order.
    /// </summary>
    private void AktualisiereFb2MvpTestTxEinzelschussFreigabeAusRollencheck()
    {
        var freigabe = _fb2MvpLetzteHarteTestTxFreigabe;
        var rollencheck = _fb2MvpLetzterStartRollencheck;
        // Both caches are null until the first takeover, so the flag stays false until both exist.
        if (freigabe is null || rollencheck is null)
        {
            Fb2MvpTestTxEinzelschussDarfStarten = false;
            return;
        }

        // Example: a release for order "A-7" and a ready role check for "a-7" give true, because
        // the ids compare case-insensitively; a role check for "A-8" gives false.
        Fb2MvpTestTxEinzelschussDarfStarten =
            freigabe.DarfGenauEinenTestTxStarten
            && rollencheck.StartRollencheckBereit
            && string.Equals(freigabe.Auftragskennung, rollencheck.Auftragskennung, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Shows the passive observation and logs it as a diagnosis every time. This includes the
    /// silent refresh path when it succeeds.
    /// </summary>
    private void UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung beobachtung)
    {
        Fb2MvpZweiStationenPassiveTestTxBeobachtungPunkte.Clear();

        foreach (var punkt in beobachtung.Punkte)
        {
            Fb2MvpZweiStationenPassiveTestTxBeobachtungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        Fb2MvpZweiStationenPassiveTestTxBeobachtungStatus =
            $"{beobachtung.Status}: {beobachtung.Kurzfassung} "
            + $"Auftrag {beobachtung.Auftragskennung}. "
            + $"RX {(beobachtung.PassiveRxBereit ? "bereit" : "gesperrt")}. "
            + $"Fenster {(beobachtung.BeobachtungsfensterAktiv ? "aktiv" : beobachtung.BeobachtungsfensterAbgelaufen ? "abgelaufen" : "offen")}. "
            + $"ACK/NACK {(beobachtung.AckNackEmpfangen ? "zugeordnet" : "offen")}. "
            + $"Nächste Aktion: {beobachtung.NaechsteAktion}";
        Fb2MvpZweiStationenPassiveTestTxBeobachtungZeile = beobachtung.Beobachtungszeile;
        FuegeDiagnoseHinzu(
            "FB2-MVP-passive Beobachtung",
            beobachtung.Status,
            beobachtung.Kurzfassung + " " + beobachtung.NaechsteAktion);
    }

    /// <summary>
    /// Stores a new binding, keeps track of when it was first confirmed, and refreshes the views
    /// that depend on it.
    /// </summary>
    private void UebernehmeFb2MvpZweiStationenAckNackAuftragsbindung(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung bindung)
    {
        // Read before the field is overwritten, to know whether the previous binding was already
        // confirmed.
        var zuvorBestaetigt = _fb2MvpLetzteAckNackAuftragsbindung?.AuftragsbindungBestaetigt == true;
        _fb2MvpLetzteAckNackAuftragsbindung = bindung;
        if (bindung.AuftragsbindungBestaetigt)
        {
            // ??= keeps the first confirmation time across repeated confirmed refreshes instead of
            // moving it forward.
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt ??= DateTimeOffset.UtcNow;
        }
        else if (!zuvorBestaetigt
            || bindung.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase))
        {
            // Cleared when there was no earlier confirmation or the new status is "Sperre". A
            // confirmed binding that falls to another unconfirmed status keeps its timestamp.
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt = null;
        }

        Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Clear();
        foreach (var punkt in bindung.Punkte)
        {
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
                punkt.Nummer.ToString("00"),
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis + " Nächste Aktion: " + punkt.NaechsteAktion));
        }

        Fb2MvpZweiStationenAckNackAuftragsbindungStatus =
            $"{bindung.Status}: {bindung.Kurzfassung} "
            + $"Auftrag {bindung.Auftragskennung}. "
            + $"Typ {bindung.RueckmeldungTyp}. "
            + $"Fenster {(bindung.EmpfangInnerhalbBeobachtungsfenster ? "passt" : "offen/abgelaufen")}. "
            + $"Rahmen {(bindung.SteuerrahmenPasstZumAuftrag ? "passt" : "offen/gesperrt")}. "
            + $"Nächste Aktion: {bindung.NaechsteAktion}";
        Fb2MvpZweiStationenAckNackAuftragsbindungZeile = bindung.Bindungszeile;
        FuegeDiagnoseHinzu(
            "FB2-MVP-ACK/NACK-Auftragsbindung",
            bindung.Status,
            bindung.Kurzfassung + " " + bindung.NaechsteAktion);
        // The QSO assistant and live practice view are refreshed after every binding takeover,
        // whether it comes from a command or a silent refresh.
        AktualisiereFb2MvpQsoAssistent();
        AktualisiereFb2ZweiStationenLivePraxis("ACK/NACK-Auftragsbindung");
    }

    /// <summary>
    /// Assembles the plain-text pre-check record: a header, local time with UTC offset, software
    /// version, one line per pre-check row, and fixed closing lines.
    /// </summary>
    private string ErzeugeFb2MvpFunknaeheVorpruefungBelegText()
    {
        var beleg = new StringBuilder();
        beleg.AppendLine("FunkBrücke FB2-MVP-Funknähe-Vorprüfung");
        beleg.AppendLine($"Zeit: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}");
        beleg.AppendLine($"Version: {ErmittleSoftwareVersion()}");

        foreach (var zeile in Fb2MvpFunknaeheVorpruefungBelege)
        {
            // Each row is written as number, check, status and evidence, with a middle dot between
            // status and evidence.
            beleg.AppendLine($"{zeile.Nummer} {zeile.Pruefung}: {zeile.Status} · {zeile.Nachweis}");
        }

        beleg.AppendLine("Keine automatische Sendefreigabe, keine CAT-PTT, kein produktiver FB2-TX.");
        beleg.AppendLine("Copyright © 2026 Max Beispiel, funker@beispiel.example");

        return beleg.ToString();
    }

    /// <summary>
    /// Builds the report section on stored dry-run logs from the current history.
    /// </summary>
    private FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFb2MvpTrockenlaufProtokollHistorieBerichtAbschnitt()
    {
        // Refreshed first so the count and newest entry reflect the folder now, not an earlier
        // listing.
        AktualisiereFb2MvpTrockenlaufProtokollHistorie();
        var anzahl = Fb2MvpTrockenlaufProtokollHistorie.Count;
        // The first history entry is reported as the newest; it is null when the history is empty,
        // which is why the details use ?.
        var neuestes = Fb2MvpTrockenlaufProtokollHistorie.FirstOrDefault();
        // Any stored file gives "OK"; an empty history gives "Warnung", and the summary, details
        // and next action switch with it.
        var status = anzahl > 0 ? "OK" : "Warnung";
        var titel = "FB2-MVP-Geräte-Trockenlauf-Protokoll-Historie";
        var kurzfassung = anzahl <= 0
            ? "FB2-MVP-Geräte-Trockenlauf-Protokolle: noch kein lokaler Nachweis gespeichert."
            : $"FB2-MVP-Geräte-Trockenlauf-Protokolle: {anzahl:N0} lokale Nachweisdatei(en) gefunden.";
        var details = anzahl <= 0
            ? "Ordner " + ErmittleFb2MvpTrockenlaufProtokollOrdner() + " ist noch ohne Protokolldatei."
            : $"Neuester Nachweis {neuestes?.Dateiname} vom {neuestes?.Zeitpunkt}; Ordner {ErmittleFb2MvpTrockenlaufProtokollOrdner()}.";
        var naechsteAktion = anzahl > 0
            ? "Neueste Protokolle im Bericht prüfen und als Anlagen übernehmen."
            : "Lokalen FT-991A-Audiotest durchführen und Trockenlauf-Protokoll speichern.";

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            titel,
            status,
            kurzfassung,
            details,
            naechsteAktion);
    }
}
