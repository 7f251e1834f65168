/*
 * Builds the FB2 lab-mode list and a guided, step-by-step QSO checklist for the main window, and
 * routes the window's commands to helpers that compute a result and then apply it. The mode list
 * is rebuilt from the supported audio modes and the current operating profile, and each status
 * refresh also updates the send and operation gates. The assistant rebuilds all of its rows on
 * every call, counts the ready and blocked rows, and stores the number of the first row that is
 * not ready. The next-step command reads that stored number to choose which checks to run, then
 * rebuilds the rows again. Saving a QSO log rebuilds the assistant before and after writing, so
 * the acceptance row sees the stored log.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// True only while the mode list is being cleared and refilled, so that re-entrant calls from
    /// binding updates return early.
    /// </summary>
    private bool _fb2LaborModiWerdenAktualisiert;

    private void AktualisiereFb2LaborModi()
    {
        // Clear empties the selection of the bound mode box, and the status refresh that follows
        // asks for the lab mode again, which would refill the list inside this call and leave
        // every mode listed twice. That nested call is skipped.
        if (_fb2LaborModiWerdenAktualisiert)
        {
            return;
        }

        var betriebsprofil = ErmittleFb2Betriebsprofil();
        var profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        // The previous mode is captured before the list is cleared, because clearing can empty the
        // bound selection and the mode would otherwise be lost.
        var bisherigeAuswahl = AusgewaehlterFb2LaborModus?.Modus;
        // Rows are ordered by raw bitrate, lowest first. Every supported mode gets a row,
        // including modes the profile forbids; those rows carry a false Erlaubt flag instead of
        // being dropped.
        var eintraege = UnterstuetzteFb2AudioModi
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .Select(modus => new Fb2LaborModusZeile(
                Fb2ModusKatalog.Hole(modus),
                profilDefinition,
                Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus)))
            .ToArray();

        // The guard is raised before Clear, because Clear is what starts the nested refresh
        // described above.
        _fb2LaborModiWerdenAktualisiert = true;
        Fb2LaborModi.Clear();
        foreach (var eintrag in eintraege)
        {
            Fb2LaborModi.Add(eintrag);
        }

        _fb2LaborModiWerdenAktualisiert = false;

        // Selection falls back in three steps: the same mode as before, else the first allowed
        // row, else the first row of any kind. It is null only when no modes are supported.
        // Example: the old mode is gone and the lowest-bitrate row is forbidden, so the next
        // allowed row by bitrate is chosen.
        AusgewaehlterFb2LaborModus = eintraege.FirstOrDefault(zeile => zeile.Modus == bisherigeAuswahl)
                                     ?? eintraege.FirstOrDefault(zeile => zeile.Erlaubt)
                                     ?? eintraege.FirstOrDefault();
        // The status and gates are refreshed for the final selection, after the guard is lowered.
        AktualisiereFb2LaborModusStatus();
    }

    private void AktualisiereFb2LaborModusStatus()
    {
        // With no selection the gates are still refreshed, so they see that no mode is available.
        if (AusgewaehlterFb2LaborModus is null)
        {
            Fb2LaborModusStatus = "FB2-Labormodus: kein Modus verfügbar.";
            AktualisiereEinfachSendefreigabe();
            AktualisiereFb2MvpBetriebsfreigabe();
            return;
        }

        var modus = AusgewaehlterFb2LaborModus;
        var erlaubtText = modus.Erlaubt ? "erlaubt" : "gesperrt";
        // Example: an allowed mode shows as "erlaubt in Profil …", followed by its bitrate and its
        // estimated bandwidth in Hz.
        Fb2LaborModusStatus = $"FB2-Labormodus {modus.Definition.AnzeigeName}: {erlaubtText} in Profil {modus.ProfilDefinition.AnzeigeName}, {modus.Definition.RohbitrateBitProSekunde} bit/s, ca. {modus.Definition.GeschaetzteBandbreiteHz} Hz.";
        // The gates are refreshed after the status text, on every path through this method.
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
    }

    [RelayCommand]
    private void AktualisiereFb2MvpBetriebsfreigabe()
    {
        // A fresh release result is computed on each call and then applied, so no cached release
        // is reused.
        AktualisiereFb2MvpBetriebsfreigabe(ErzeugeFb2MvpBetriebsfreigabeErgebnis());
    }

    [RelayCommand]
    private void AktualisiereFb2MvpKettenstatus()
    {
        // The chain-status command recomputes and applies the same operation release as the
        // release command.
        var freigabe = ErzeugeFb2MvpBetriebsfreigabeErgebnis();
        AktualisiereFb2MvpBetriebsfreigabe(freigabe);
    }

    [RelayCommand]
    private void AktualisiereFb2MvpRxNachweis()
    {
        // The RX-proof command also recomputes and applies the operation release.
        var freigabe = ErzeugeFb2MvpBetriebsfreigabeErgebnis();
        AktualisiereFb2MvpBetriebsfreigabe(freigabe);
    }

    [RelayCommand]
    private void PruefeFb2MvpGegenstationsRx()
    {
        UebernehmeFb2MvpGegenstationsRx(ErzeugeFb2MvpGegenstationsRxErgebnis());
    }

    [RelayCommand]
    private void PruefeFb2MvpAckRegel()
    {
        // The ACK rule is built from the same counter-station RX result that was just applied, so
        // the rule and the displayed RX state come from one evaluation.
        var gegenstationsRx = ErzeugeFb2MvpGegenstationsRxErgebnis();
        UebernehmeFb2MvpGegenstationsRx(gegenstationsRx);
        UebernehmeFb2MvpRueckmeldung(ErzeugeFb2MvpRueckmeldungErgebnis(Fb2MvpRueckmeldungArt.Ack, gegenstationsRx));
    }

    [RelayCommand]
    private void PruefeFb2MvpNackRegel()
    {
        // The NACK rule works like the ACK rule, with one shared RX evaluation feeding both the
        // display and the rule.
        var gegenstationsRx = ErzeugeFb2MvpGegenstationsRxErgebnis();
        UebernehmeFb2MvpGegenstationsRx(gegenstationsRx);
        UebernehmeFb2MvpRueckmeldung(ErzeugeFb2MvpRueckmeldungErgebnis(Fb2MvpRueckmeldungArt.Nack, gegenstationsRx));
    }

    [RelayCommand]
    private void PruefeFb2MvpRueckmeldungRx()
    {
        UebernehmeFb2MvpRueckmeldungRx(ErzeugeFb2MvpRueckmeldungRxErgebnis());
    }

    [RelayCommand]
    private void BereiteFb2MvpManuelleAntwortVor()
    {
        UebernehmeFb2MvpManuelleAntwort(ErzeugeFb2MvpManuelleAntwortErgebnis());
    }

    [RelayCommand]
    private void PruefeFb2MvpManuellenAntwortSendeauftrag()
    {
        UebernehmeFb2MvpManuellenAntwortSendeauftrag(ErzeugeFb2MvpManuellenAntwortSendeauftragErgebnis());
    }

    [RelayCommand]
    private async Task PruefeFb2MvpAntwortEinzelschuss()
    {
        // A thin command wrapper that lets the step runner await the async single-shot check.
        await PruefeFb2MvpAntwortEinzelschussAsync();
    }

    [RelayCommand]
    private async Task StarteFb2MvpAntwortEinzelschuss()
    {
        await StarteFb2MvpAntwortEinzelschussAsync();
    }

    [RelayCommand]
    private void BewerteFb2MvpRundlauf()
    {
        UebernehmeFb2MvpRundlaufstatus(ErzeugeFb2MvpRundlaufstatusErgebnis());
    }

    [RelayCommand]
    private void BewerteFb2MvpTimeouts()
    {
        UebernehmeFb2MvpTimeouts(ErzeugeFb2MvpRundlaufTimeoutErgebnis());
    }

    [RelayCommand]
    private void AktualisiereFb2MvpQsoAssistent()
    {
        // Any exception while the rows are built switches the assistant to a locked display
        // instead of propagating to the caller.
        try
        {
            // With no row selected, fall back to the first search mode. If that list is empty too,
            // use robust 2-FSK, so the steps can always be built.
            var ausgewaehlterModus = AusgewaehlterFb2LaborModus?.Modus
                ?? ErmittleFb2LaborSuchModi().FirstOrDefault(Fb2UebertragungsModus.ZweiFskRobust);
            var modusDefinition = Fb2ModusKatalog.Hole(ausgewaehlterModus);
            var betriebsprofil = ErmittleFb2Betriebsprofil();
            var profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
            // A fallback mode may not be in the supported list; step 01 then shows Sperre.
            var modusUnterstuetzt = UnterstuetzteFb2AudioModi.Contains(ausgewaehlterModus);
            var modusErlaubt = Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, ausgewaehlterModus);
            var kanalFrei = IstFb2MvpKanalFrei();
            // Step 03 treats a currently valid FB1 frame as not ready. The channel must be free,
            // the listen window active, and no valid frame present.
            var fb1Gueltig = IstFb2MvpGueltigerFb1RahmenAktuell(out var fb1Details);
            // These results are built in a chain: the test order feeds the hard TX release, and
            // both feed the role check and the passive observation.
            var testauftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
            var testTxFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(testauftrag);
            var startRollencheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(testauftrag, testTxFreigabe);
            var testTxBeobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(testauftrag, testTxFreigabe);
            // A stored ACK/NACK binding takes precedence. Only when none is stored is a binding
            // derived from the current order, release and observation.
            var ackNackAuftragsbindung = _fb2MvpLetzteAckNackAuftragsbindung
                                         ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(testauftrag, testTxFreigabe, testTxBeobachtung);
            var rundlaufstatus = ErzeugeFb2MvpRundlaufstatusErgebnis();
            var rundlaufTimeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
            var qsoProtokoll = LadeFb2MvpQsoProtokollFuerAuftrag(testauftrag.Auftragskennung, testauftrag.Sequenznummer);
            // A missing log counts as incomplete, so the acceptance row stays open.
            var qsoVollstaendig = qsoProtokoll?.QsoVollstaendig == true;

            UebernehmeFb2MvpFeldtestStartRollencheck(startRollencheck);

            // The rows are rebuilt from scratch on every call, so no row from an earlier state
            // survives.
            Fb2MvpQsoAssistentSchritte.Clear();
            FuegeFb2MvpQsoSchritt("01", "Profil und Modus wählen", modusUnterstuetzt && modusErlaubt ? "bereit" : "Sperre", $"{modusDefinition.AnzeigeName} im Profil {profilDefinition.AnzeigeName}.", modusUnterstuetzt && modusErlaubt ? "Audio/CAT prüfen." : "Profil oder Modus wechseln.");
            // Example: with both audio devices, CAT and RX present but PTT keyed, this row shows
            // Sperre. With PTT off but CAT missing, it shows offen.
            FuegeFb2MvpQsoSchritt("02", "Audio, CAT und RX prüfen", AusgewaehlterAudioAusgang is not null && AusgewaehlterAudioEingang is not null && CatVerbunden && AudioEingangAktiv && !PttAktiv ? "bereit" : PttAktiv ? "Sperre" : "offen", $"Audioausgang {AusgewaehlterAudioAusgang?.Name ?? "offen"}, Audioeingang {AusgewaehlterAudioEingang?.Name ?? "offen"}, CAT {(CatVerbunden ? "verbunden" : "offen")}, RX {(AudioEingangAktiv ? "aktiv" : "offen")}, PTT {(PttAktiv ? "aktiv" : "aus")}.", "Audio/CAT verbinden, RX starten und PTT aus lassen.");
            FuegeFb2MvpQsoSchritt("03", "Frequenz frei und FB1-Horchfenster", kanalFrei && Fb1HorchfensterAktiv && !fb1Gueltig ? "bereit" : "offen", KanalFreiStatus + " FB1: " + fb1Details, "Kanal-frei-Prüfung und FB1-Horchfenster abschließen.");
            // Steps 04 to 06 and 10 use one pattern: the row's ready flag gives bereit, otherwise
            // a case-insensitive status of "Sperre" gives Sperre, and anything else gives offen.
            FuegeFb2MvpQsoSchritt("04", "Zwei-Stationen-Testauftrag", testauftrag.TestauftragBereit ? "bereit" : testauftrag.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", $"{testauftrag.Kurzfassung} Auftrag {testauftrag.Auftragskennung}, Sequenz {testauftrag.Sequenznummer}.", testauftrag.NaechsteAktion);
            FuegeFb2MvpQsoSchritt("05", "Harte Test-TX-Freigabe", testTxFreigabe.DarfGenauEinenTestTxStarten ? "bereit" : testTxFreigabe.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", $"{testTxFreigabe.Kurzfassung} Genau ein TX {(testTxFreigabe.DarfGenauEinenTestTxStarten ? "erlaubt" : "gesperrt")}.", testTxFreigabe.NaechsteAktion);
            FuegeFb2MvpQsoSchritt("06", "Start-/Rollencheck", startRollencheck.StartRollencheckBereit ? "bereit" : startRollencheck.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", $"{startRollencheck.Kurzfassung} Start {startRollencheck.Startkennung}.", startRollencheck.NaechsteAktion);
            // Step 07 needs both a recorded test-TX send time and an active observation.
            FuegeFb2MvpQsoSchritt("07", "Beaufsichtigter Test-TX und Beobachtung", _fb2MvpLetzterTestTxGesendetZeitpunkt.HasValue && testTxBeobachtung.BeobachtungAktiv ? "bereit" : "offen", testTxBeobachtung.Kurzfassung, testTxBeobachtung.NaechsteAktion);
            // Any recorded counter-station RX time marks step 08 ready, whatever its age.
            FuegeFb2MvpQsoSchritt("08", "Gegenstations-RX bestätigen", _fb2MvpLetzterGegenstationsRxZeitpunkt.HasValue ? "bereit" : "offen", _fb2MvpLetzterGegenstationsRxZeitpunkt.HasValue ? $"Gegenstations-RX um {_fb2MvpLetzterGegenstationsRxZeitpunkt:HH:mm:ss} UTC." : "Gegenstations-RX noch nicht belegt.", "Gegenstation muss den Test-TX-Rahmen auswerten.");
            FuegeFb2MvpQsoSchritt("09", "ACK/NACK manuell senden", _fb2MvpLetzterAntwortEinzelschussGesendet ? "bereit" : "offen", _fb2MvpLetzterAntwortEinzelschussGesendet ? "ACK/NACK-Einzelschuss wurde gesendet." : "ACK/NACK-Regel, Vormerkung, Antwortauftrag und Einzelschuss nacheinander prüfen.", "ACK/NACK nur bewusst als Einzelschuss senden.");
            FuegeFb2MvpQsoSchritt("10", "ACK/NACK-RX und Auftragsbindung", ackNackAuftragsbindung.AuftragsbindungBestaetigt ? "bereit" : ackNackAuftragsbindung.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", ackNackAuftragsbindung.Kurzfassung, ackNackAuftragsbindung.NaechsteAktion);
            // Step 11 is ready only when the round trip is complete and the timeout light is Grün.
            // A Rot light on either one gives Sperre. Otherwise the two next actions are joined.
            FuegeFb2MvpQsoSchritt("11", "QSO dokumentieren", rundlaufstatus.RundlaufVollstaendig && rundlaufTimeout.Ampel.Equals("Grün", StringComparison.OrdinalIgnoreCase) ? "bereit" : rundlaufstatus.Ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase) || rundlaufTimeout.Ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", $"Rundlauf {rundlaufstatus.Ampel}, Timeout {rundlaufTimeout.Ampel}; keine Automatik {(rundlaufTimeout.KeineAutomatik ? "ja" : "prüfen")}.", rundlaufstatus.RundlaufVollstaendig && rundlaufTimeout.Ampel.Equals("Grün", StringComparison.OrdinalIgnoreCase) ? "Erstes FB2-QSO mit Auftrag, ACK/NACK und Zeitpunkten dokumentieren." : rundlaufstatus.NaechsteAktion + " " + rundlaufTimeout.NaechsteAktion);
            var feldtestAbnahme = ErzeugeFb2MvpFeldtestAbnahmeErgebnis();
            // The acceptance row reads the log's id only when qsoVollstaendig is true, which also
            // rules out a null log.
            FuegeFb2MvpQsoSchritt(Fb2MvpQsoAbnahmeSchrittNummer, "Feldtest-Abnahme prüfen", feldtestAbnahme.AbnahmeBereit ? "bereit" : feldtestAbnahme.Ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase) ? "Sperre" : "offen", qsoVollstaendig ? $"Abnahme {feldtestAbnahme.Ampel}; QSO-Protokoll {qsoProtokoll!.ProtokollId}; Pflicht {(feldtestAbnahme.QsoProtokollPflichtErfuellt ? "erfüllt" : "offen")}." : "QSO-Protokoll zum aktuellen Auftrag noch nicht gespeichert; Abnahme bleibt offen.", qsoVollstaendig ? feldtestAbnahme.NaechsteAktion : "QSO-Protokoll speichern und danach Abnahme prüfen.");

            // With no exception, 12 rows exist here: 01 to 11 plus the acceptance row.
            var bereit = Fb2MvpQsoAssistentSchritte.Count(schritt => schritt.Status.Equals("bereit", StringComparison.OrdinalIgnoreCase));
            var sperren = Fb2MvpQsoAssistentSchritte.Count(schritt => schritt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
            // The first row that is not ready, in list order, supplies the next action. The
            // guidance update below uses the same rule.
            var naechsterSchritt = Fb2MvpQsoAssistentSchritte.FirstOrDefault(schritt => !schritt.Status.Equals("bereit", StringComparison.OrdinalIgnoreCase));
            Fb2MvpQsoAssistentStatus = $"FB2-MVP-QSO-Assistent: {bereit}/{Fb2MvpQsoAssistentSchritte.Count} Schritt(e) bereit, {sperren} Sperre(n). Nächste Aktion: {naechsterSchritt?.NaechsteAktion ?? "Feldtest-Abnahme dokumentieren."}";
            AktualisiereFb2MvpQsoAssistentFuehrung(bereit, sperren);

            // Diagnostic level: any Sperre gives Sperre, all rows ready gives OK, and anything
            // else gives Warnung. Example: 10 of 12 ready with no Sperre gives Warnung.
            FuegeDiagnoseHinzu("FB2-MVP-QSO-Assistent", sperren > 0 ? "Sperre" : bereit == Fb2MvpQsoAssistentSchritte.Count ? "OK" : "Warnung", Fb2MvpQsoAssistentStatus);
        }
        catch (Exception ex)
        {
            Fb2MvpQsoAssistentStatus = "FB2-MVP-QSO-Assistent nicht prüfbar: " + ex.Message;
            Fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: Prüfung gesperrt.";
            Fb2MvpQsoAssistentFortschritt = "Fortschritt: nicht prüfbar.";
            Fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: Ursache im Diagnosebereich prüfen.";
            Fb2MvpQsoAssistentFuehrung = "Bedienpfad: gesperrt, keine automatische Aktion ausgelöst.";
            Fb2MvpQsoAssistentSchaltflaechenText = "QSO-Assistent erneut prüfen";
            // The rows are emptied so that a half-built list is never shown next to the locked
            // status.
            Fb2MvpQsoAssistentSchritte.Clear();
            FuegeDiagnoseHinzu("FB2-MVP-QSO-Assistent", "Sperre", Fb2MvpQsoAssistentStatus);
        }
    }

    [RelayCommand]
    private async Task FuehreFb2MvpQsoNaechstenSchrittAus()
    {
        // The rows are refreshed first, so the stored next-step number matches the current state.
        AktualisiereFb2MvpQsoAssistent();
        var schrittNummer = _fb2MvpQsoAssistentNaechsterSchrittNummer;
        string? fehlertext = null;

        try
        {
            // Each case runs only the checks for that step. Steps 07 and 09 await their async
            // checks, and step 09 runs its four checks in order: ACK rule, manual reply, reply
            // send order, single shot.
            switch (schrittNummer)
            {
                case "01":
                    AktualisiereFb2MvpBetriebsfreigabe();
                    break;
                case "02":
                    AktualisiereFb2MvpRxNachweis();
                    break;
                case "03":
                    AktualisiereFb2MvpZweiStationenTestvorbereitung();
                    break;
                case "04":
                    AktualisiereFb2MvpZweiStationenEinzelschrittTestauftrag();
                    break;
                case "05":
                    AktualisiereFb2MvpZweiStationenHarteTestTxFreigabe();
                    break;
                case "06":
                    AktualisiereFb2MvpFeldtestStartRollencheck();
                    break;
                case "07":
                    await PruefeFb2MvpTestTx();
                    AktualisiereFb2MvpZweiStationenPassiveTestTxBeobachtung();
                    break;
                case "08":
                    PruefeFb2MvpGegenstationsRx();
                    break;
                case "09":
                    PruefeFb2MvpAckRegel();
                    BereiteFb2MvpManuelleAntwortVor();
                    PruefeFb2MvpManuellenAntwortSendeauftrag();
                    await PruefeFb2MvpAntwortEinzelschuss();
                    break;
                case "10":
                    PruefeFb2MvpRueckmeldungRx();
                    AktualisiereFb2MvpZweiStationenAckNackAuftragsbindung();
                    break;
                case "11":
                    BewerteFb2MvpRundlauf();
                    BewerteFb2MvpTimeouts();
                    break;
                case Fb2MvpQsoAbnahmeSchrittNummer:
                    BewerteFb2MvpFeldtestAbnahme();
                    break;
                default:
                    // An unexpected step number falls back to the round-trip and timeout checks.
                    BewerteFb2MvpRundlauf();
                    BewerteFb2MvpTimeouts();
                    break;
            }
        }
        catch (Exception ex)
        {
            // The message is kept so the guidance text below can report why the step was blocked.
            fehlertext = ex.Message;
            FuegeDiagnoseHinzu("FB2-MVP-QSO-Assistent", "Sperre", "Geführter Schritt " + schrittNummer + " konnte nicht geprüft werden: " + ex.Message);
        }

        // A second rebuild makes the rows reflect what the step's checks changed.
        AktualisiereFb2MvpQsoAssistent();
        // This replaces the guidance text that the rebuild just set, so it reports the step that
        // was actually run.
        Fb2MvpQsoAssistentFuehrung = fehlertext is null
            ? $"Bedienpfad: Schritt {schrittNummer} wurde geprüft. {Fb2MvpQsoAssistentNaechsterBedienbefehl} Es wurde kein TX automatisch gestartet."
            : $"Bedienpfad: Schritt {schrittNummer} gesperrt: {fehlertext}. Es wurde kein TX automatisch gestartet.";
    }

    private void AktualisiereFb2MvpQsoAssistentFuehrung(int bereit, int sperren)
    {
        var gesamt = Fb2MvpQsoAssistentSchritte.Count;
        var naechsterSchritt = Fb2MvpQsoAssistentSchritte.FirstOrDefault(schritt => !schritt.Status.Equals("bereit", StringComparison.OrdinalIgnoreCase));
        Fb2MvpQsoAssistentFortschritt = $"Fortschritt: {bereit}/{gesamt} bereit, {sperren} Sperre(n).";

        if (naechsterSchritt is null)
        {
            // When every row is ready, the next step points to the acceptance number, so the
            // runner re-checks acceptance.
            _fb2MvpQsoAssistentNaechsterSchrittNummer = Fb2MvpQsoAbnahmeSchrittNummer;
            Fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: Feldtest-Abnahme abgeschlossen.";
            Fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: Feldtestbericht und Exportübersicht mit Abnahmenachweis erzeugen.";
            Fb2MvpQsoAssistentFuehrung = "Bedienpfad: alle QSO- und Abnahmeschritte sind bereit; weiterhin keine automatische Wiederholung und keine Mesh-Weiterleitung.";
            Fb2MvpQsoAssistentSchaltflaechenText = "Abnahme erneut prüfen";
            return;
        }

        // The runner reads this number on its next call.
        _fb2MvpQsoAssistentNaechsterSchrittNummer = naechsterSchritt.Nummer;
        Fb2MvpQsoAssistentAktuellerSchritt = $"Aktueller Schritt {naechsterSchritt.Nummer}: {naechsterSchritt.Schritt} ({naechsterSchritt.Status}).";
        Fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: " + naechsterSchritt.NaechsteAktion;
        Fb2MvpQsoAssistentFuehrung = "Bedienpfad: `Nächsten QSO-Schritt prüfen` aktualisiert Schritt " + naechsterSchritt.Nummer + " passiv. Echte Einzelschüsse müssen weiter separat bewusst gestartet werden.";
        Fb2MvpQsoAssistentSchaltflaechenText = "Schritt " + naechsterSchritt.Nummer + " prüfen";
    }

    private void FuegeFb2MvpQsoSchritt(string nummer, string schritt, string status, string ergebnis, string naechsteAktion)
    {
        // Rows are appended in call order, and that order decides which row counts as next.
        Fb2MvpQsoAssistentSchritte.Add(new Fb2MvpAssistentSchrittZeile(nummer, schritt, status, ergebnis, naechsteAktion));
    }

    [RelayCommand]
    private void SpeichereFb2MvpQsoProtokoll()
    {
        try
        {
            // The assistant is refreshed before the log is built, so the log captures the current
            // step state.
            AktualisiereFb2MvpQsoAssistent();
            var protokoll = ErzeugeFb2MvpQsoProtokoll();
            var dateien = _fb2MvpQsoProtokollSpeicher.Speichere(protokoll);
            // The checksum is shown as uppercase hexadecimal with at least four digits.
            Fb2MvpQsoProtokollStatus = $"FB2-MVP-QSO-Protokoll gespeichert: {Path.GetFileName(dateien.JsonPfad)} · HTML {Path.GetFileName(dateien.HtmlPfad)} · CRC {dateien.ProtokollPruefsumme:X4}.";
            AktualisiereFb2MvpQsoProtokollHistorie();
            // The saved entry is reselected by matching its JSON path case-insensitively. The
            // selection becomes null if no history row matches.
            AusgewaehltesFb2MvpQsoProtokoll = Fb2MvpQsoProtokollHistorie.FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, dateien.JsonPfad, StringComparison.OrdinalIgnoreCase));
            // A rebuild after saving lets the acceptance row find the log that was just stored for
            // the current order.
            AktualisiereFb2MvpQsoAssistent();
            UebernehmeFb2MvpFeldtestAbnahme(ErzeugeFb2MvpFeldtestAbnahmeErgebnis());
            FuegeDiagnoseHinzu("FB2-MVP-QSO-Protokoll", "OK", Fb2MvpQsoProtokollStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            // Only I/O, access, invalid-operation and argument errors are caught here; any other
            // exception propagates.
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll nicht gespeichert: " + ex.Message;
            FuegeDiagnoseHinzu("FB2-MVP-QSO-Protokoll", "Sperre", Fb2MvpQsoProtokollStatus);
        }
    }
}
