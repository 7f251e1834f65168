/*
 * Runs the FB2 MVP test transmission for the main window and fills the view with fixed sample data
 * for screenshots. Both test commands build the same chain (observed test order, hard test-TX
 * release built from that order, start role check built from both), apply it to view state, build
 * the transmission off the UI thread and evaluate it. The single-shot command then passes a series
 * of gates before keying CAT-PTT, playing the samples once and unkeying. Its finally block forces
 * PTT off again and withdraws the release on every exit after the exclusivity guard. The
 * screenshot path always loads base data first and then overlays one scenario chosen by name.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Dry check only: it evaluates order, release, role check and the built transmission and
    /// publishes the outcome, but never keys PTT or plays audio.
    /// </summary>
    [RelayCommand]
    private async Task PruefeFb2MvpTestTx()
    {
        // These defaults only matter if building the order throws; the catch block then reports
        // them in the lab overview.
        var gewaehlterModus = ErmittleAusgewaehltenFb2LaborModus();
        var definition = Fb2ModusKatalog.Hole(gewaehlterModus);
        // The next sequence number is clamped to the ushort range instead of wrapping, so _sequenz
        // 41 gives 42 and 65535 stays 65535.
        var fb2Sequenznummer = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);

        try
        {
            // The order is built with a null argument; release and role check are each derived
            // from the objects built before them, so this order of calls matters.
            var beobachteterTestTxAuftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(null);
            var beobachteteTestTxFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(beobachteterTestTxAuftrag);
            var beobachteterRollencheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(
                beobachteterTestTxAuftrag,
                beobachteteTestTxFreigabe);
            // The dry check records the order as the last test order before any gate; the
            // single-shot command records it only after release and role check pass.
            _fb2MvpLetzterTestTxAuftrag = beobachteterTestTxAuftrag;
            UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(beobachteteTestTxFreigabe);
            UebernehmeFb2MvpFeldtestStartRollencheck(beobachteterRollencheck);
            // From here on, mode, definition and sequence come from the observed order, replacing
            // the values guessed above.
            gewaehlterModus = beobachteterTestTxAuftrag.MvpModus;
            definition = Fb2ModusKatalog.Hole(gewaehlterModus);
            fb2Sequenznummer = beobachteterTestTxAuftrag.Sequenznummer;
            Fb2MvpTestTxStatus =
                $"FB2-MVP-Test-TX pr\u00fcft Auftrag {beobachteterTestTxAuftrag.Auftragskennung}: {definition.AnzeigeName}, Sequenz {fb2Sequenznummer}.";
            EinfachFb2TestTxPraxisStatus =
                $"FB2-Test-TX-Praxis: Auftrag {beobachteterTestTxAuftrag.Auftragskennung} wird trocken gepr\u00fcft.";
            EinfachFb2TestTxPraxisDetail =
                "Gepr\u00fcft werden Modus, lokale Kette, Audioausgang, Kanalwache, Rollencheck, Bedienfreigabe, CAT-PTT und Einzelschussgrenze.";

            // Building the transmission runs on the thread pool; the await returns to the captured
            // context, so the property updates that follow happen where the view model's other
            // updates run.
            var sendung = await Task.Run(() => ErzeugeFb2MvpTestTxSendung(beobachteterTestTxAuftrag));
            var ergebnis = ErzeugeFb2MvpTestTxErgebnis(sendung, gewaehlterModus, beobachteterRollencheck);
            UebernehmeFb2MvpTestTx(ergebnis, sendung, definition, fb2Sequenznummer);

            // The passive observation is rebuilt from the same order and release objects used
            // above, so it describes this check and not a newer state.
            UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(
                ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
                    beobachteterTestTxAuftrag,
                    beobachteteTestTxFreigabe));
            VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
            AktualisiereFb2ZweiStationenLivePraxis("Test-TX gesendet");

        }
        catch (Exception ex)
        {
            // Any exception during the check blocks the single shot and clears the test points, so
            // the view never shows a stale ready state.
            Fb2MvpTestTxEinzelschussDarfStarten = false;
            Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: " + ex.Message;
            Fb2MvpTestTxBereit = "Einzelschuss: gesperrt · CAT-PTT: gesperrt · Automatik: aus";
            Fb2MvpTestTxNaechsteAktion = "Modus, Profil, Audioausgang und lokale Kette prüfen.";
            EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: gesperrt.";
            EinfachFb2TestTxPraxisDetail = "Kein Test-TX ohne vollst\u00e4ndige Trockenpr\u00fcfung, Horchfenster, bewusste Freigabe und PTT-Sicherheitslage.";
            Fb2MvpTestTxPunkte.Clear();
            PaketStatus = Fb2MvpTestTxStatus;
            FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", Fb2MvpTestTxStatus);
            // Result and duration are passed as null because no transmission is known when the
            // check fails.
            AktualisiereFb2LaborUebersicht("MVP-Test-TX", gewaehlterModus, fb2Sequenznummer, null, null, Fb2MvpTestTxStatus, Fb2MvpTestTxNaechsteAktion);
        }
    }

    /// <summary>
    /// Sends exactly one test frame. Gates run in this order: no other send path running, hard
    /// release present, role check ready, audio output chosen, evaluated result allows a single
    /// shot, channel free. Any gate that fails returns without keying.
    /// </summary>
    [RelayCommand]
    private async Task StarteFb2MvpTestTxEinzelschuss()
    {
        // Exclusivity guard against the four send-path flags. It sits before the try, so this
        // early return skips the finally and does not switch PTT off or withdraw the release while
        // another path is transmitting.
        if (_fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern)
        {
            Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: Es l\u00e4uft bereits ein Sendepfad.";
            Fb2MvpTestTxNaechsteAktion = "Laufenden Sendepfad beenden und danach erneut prüfen.";
            EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: gesperrt, ein Sendepfad l\u00e4uft bereits.";
            EinfachFb2TestTxPraxisDetail = "Einzelschuss bleibt exklusiv; keine parallele Ausgabe, keine Wiederholung und keine Mesh-Weiterleitung.";
            FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", Fb2MvpTestTxStatus);
            return;
        }

        var gewaehlterModus = ErmittleAusgewaehltenFb2LaborModus();
        var definition = Fb2ModusKatalog.Hole(gewaehlterModus);
        var fb2Sequenznummer = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        // Declared outside the try so the finally block can tell whether a transmission was built.
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag? beobachteterTestTxAuftrag = null;
        Fb2LaborSendung? sendung = null;

        try
        {
            beobachteterTestTxAuftrag = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(null);
            var beobachteteTestTxFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(beobachteterTestTxAuftrag);
            var beobachteterRollencheck = ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(
                beobachteterTestTxAuftrag,
                beobachteteTestTxFreigabe);
            UebernehmeFb2MvpZweiStationenHarteTestTxFreigabe(beobachteteTestTxFreigabe);
            UebernehmeFb2MvpFeldtestStartRollencheck(beobachteterRollencheck);

            // A return from inside the try still runs the finally, so a missing release here also
            // leads to PTT off and Fb2MvpTestTxFreigegeben being set to false.
            if (!beobachteteTestTxFreigabe.DarfGenauEinenTestTxStarten)
            {
                Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: " + beobachteteTestTxFreigabe.NaechsteAktion;
                Fb2MvpTestTxBereit = "Einzelschuss: gesperrt · CAT-PTT: gesperrt · Automatik: aus";
                Fb2MvpTestTxNaechsteAktion = beobachteteTestTxFreigabe.NaechsteAktion;
                EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: harte Freigabe fehlt.";
                EinfachFb2TestTxPraxisDetail = "Der Einzelschuss startet erst nach Rollencheck, freiem Kanal und ausdrücklich gesetzter Freigabe.";
                PaketStatus = Fb2MvpTestTxStatus;
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", Fb2MvpTestTxStatus);
                return;
            }

            // The role check is tested only after the release check, so when both fail the release
            // message is the one shown.
            if (!beobachteterRollencheck.StartRollencheckBereit)
            {
                Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: " + beobachteterRollencheck.NaechsteAktion;
                Fb2MvpTestTxBereit = "Einzelschuss: gesperrt · Rollencheck: gesperrt · Automatik: aus";
                Fb2MvpTestTxNaechsteAktion = beobachteterRollencheck.NaechsteAktion;
                EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: Rollencheck offen.";
                EinfachFb2TestTxPraxisDetail = "Station A/B, Gegenstation, Frequenz, Modus und Protokollpflicht müssen zusammenpassen.";
                PaketStatus = Fb2MvpTestTxStatus;
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", Fb2MvpTestTxStatus);
                return;
            }

            // Unlike the dry check, mode and sequence here come from the release object, not from
            // the order.
            _fb2MvpLetzterTestTxAuftrag = beobachteterTestTxAuftrag;
            gewaehlterModus = beobachteteTestTxFreigabe.MvpModus;
            definition = Fb2ModusKatalog.Hole(gewaehlterModus);
            fb2Sequenznummer = beobachteteTestTxFreigabe.Sequenznummer;

            // Checked before the transmission is built, so no samples are generated when there is
            // no output to play them on.
            if (AusgewaehlterAudioAusgang is null)
            {
                Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: kein Audioausgang ausgew\u00e4hlt.";
                Fb2MvpTestTxNaechsteAktion = "Windows-Audioausgang des FT-991A w\u00e4hlen.";
                EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: Audioausgang fehlt.";
                EinfachFb2TestTxPraxisDetail = "Vor echtem Test-TX muss der FT-991A-Audioausgang gewählt und bewusst niedrig eingepegelt sein.";
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", Fb2MvpTestTxStatus);
                return;
            }

            // The lambda captures the order variable, which is not null here because it was
            // assigned at the start of the try.
            sendung = await Task.Run(() => ErzeugeFb2MvpTestTxSendung(beobachteterTestTxAuftrag));
            var ergebnis = ErzeugeFb2MvpTestTxErgebnis(sendung, gewaehlterModus, beobachteterRollencheck);
            UebernehmeFb2MvpTestTx(ergebnis, sendung, definition, fb2Sequenznummer);
            // The evaluation is applied to the view before the gate, so a blocked result still
            // shows its points and next action.
            if (!ergebnis.DarfEinzelschussStarten)
            {
                PaketStatus = "FB2-MVP-Test-TX bleibt gesperrt: " + ergebnis.NaechsteAktion;
                EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: Einzelschuss noch gesperrt.";
                EinfachFb2TestTxPraxisDetail = ergebnis.NaechsteAktion;
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Sperre", PaketStatus);
                return;
            }

            // This job object exists only for the channel check and is not added to the send
            // queue; it carries the frame text and the release's sequence number.
            var sendeAuftrag = new SendeAuftrag(
                "FB2-MVP-Test-TX",
                beobachteteTestTxFreigabe.Gegenstation,
                $"{definition.Kurzname} Sequenz {fb2Sequenznummer}, Auftrag {beobachteteTestTxFreigabe.Auftragskennung}",
                "Pr\u00fcfung",
                sendung.Rahmen.RahmenText,
                false,
                fb2Sequenznummer,
                "",
                "",
                "");

            // The channel is checked after every local gate has passed, so the listening window is
            // consulted as late as possible before keying.
            var kanalPruefung = await PruefeKanalFreiVorSendungAsync(sendeAuftrag);
            if (!kanalPruefung.Frei)
            {
                Fb2MvpTestTxStatus = "FB2-MVP-Test-TX gesperrt: " + kanalPruefung.Meldung;
                Fb2MvpTestTxNaechsteAktion = "Warten bis das Horchfenster keinen gültigen fremden FB1-Rahmen meldet.";
                EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: Kanal nicht frei.";
                EinfachFb2TestTxPraxisDetail = "Vor TX wird weiter auf bekannte FB1-/FB2-Signale gehört; gesendet wird erst bei freiem Kanal.";
                PaketStatus = Fb2MvpTestTxStatus;
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Kanal", Fb2MvpTestTxStatus);
                AktualisiereFb2LaborUebersicht("MVP-Test-TX", gewaehlterModus, fb2Sequenznummer, null, sendung.DauerSekunden, Fb2MvpTestTxStatus, Fb2MvpTestTxNaechsteAktion);
                return;
            }

            // The running flag is set before PTT and is cleared in the finally, so the guard above
            // blocks a second single shot during the whole keyed span.
            _fb2MvpTestTxLaeuft = true;
            // Advancing _sequenz to the sent number means the next computation above yields the
            // following number, for example 42 after sending 42 gives 43.
            _sequenz = fb2Sequenznummer;
            _fb2MvpLetzterTestTxRahmen = sendung.Rahmen;
            _fb2MvpLetzterTestTxModus = gewaehlterModus;
            _fb2MvpLetzteTestTxSequenznummer = fb2Sequenznummer;
            LetzterPaketRahmen = sendung.Rahmen.RahmenText;
            EmpfangsRahmenEingabe = sendung.Rahmen.RahmenText;
            SetzeFb2LaborRxErwartung(sendung);
            PaketStatus = $"FB2-MVP-Test-TX sendet Einzelschuss: {definition.AnzeigeName}, Sequenz {fb2Sequenznummer}, {sendung.Rahmen.RahmenText.Length} Zeichen.";
            Fb2MvpTestTxStatus = $"FB2-MVP-Test-TX l\u00e4uft: CAT-PTT ein, {definition.AnzeigeName}, {sendung.DauerSekunden:0.0} s \u00fcber {AusgewaehlterAudioAusgang.Name}.";
            Fb2MvpTestTxBereit = "Einzelschuss: läuft · CAT-PTT: aktiv · Automatik: aus";
            EinfachFb2TestTxPraxisStatus = $"FB2-Test-TX-Praxis: Einzelschuss läuft, Sequenz {fb2Sequenznummer}.";
            EinfachFb2TestTxPraxisDetail = $"{definition.AnzeigeName}, {sendung.DauerSekunden:0.0} s; keine Warteschlange, kein ACK-Zwang, keine Wiederholung, keine Mesh-Weiterleitung.";
            AudioStatus = Fb2MvpTestTxStatus;
            AktualisiereFb2LaborUebersicht("MVP-Test-TX", gewaehlterModus, fb2Sequenznummer, null, sendung.DauerSekunden, Fb2MvpTestTxStatus, "Nach dem Einzelschuss PTT aus prüfen und Gegenstation-RX-Nachweis auswerten.");
            FuegeAudioMonitorHinzu("FB2-Test-TX", definition.Kurzname, $"{sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s, beaufsichtigter Einzelschuss.");
            FuegePaketMonitorHinzu("TX", fb2Sequenznummer.ToString(), "FB2-MVP-Test-TX", "Auftrag " + beobachteteTestTxFreigabe.Auftragskennung + ", Kanal geprüft, CAT-PTT bewusst freigegeben, kein ACK, keine Wiederholung.");
            FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Start", Fb2MvpTestTxStatus);

            // PTT on, 250 ms pause, one playback, 120 ms pause, PTT off: the pauses keep the whole
            // audio inside the keyed span.
            await SetzePttFuerSendemotorAsync(true);
            await Task.Delay(250);
            await _audioDienst.SpieleSamplesAsync(AusgewaehlterAudioAusgang.Nummer, sendung.Samples);
            await Task.Delay(120);
            await SetzePttFuerSendemotorAsync(false);

            // The send timestamps are set only after playback and unkeying have completed without
            // an exception.
            _letzteTatsaechlicheSendung = DateTimeOffset.UtcNow;
            _fb2MvpLetzterTestTxGesendetZeitpunkt = _letzteTatsaechlicheSendung;
            Fb2MvpTestTxStatus = $"FB2-MVP-Test-TX gesendet: {definition.AnzeigeName}, Sequenz {fb2Sequenznummer}. Freigaben wurden zurückgenommen.";
            Fb2MvpTestTxBereit = "Einzelschuss: gesendet · CAT-PTT: aus · Automatik: aus";
            Fb2MvpTestTxNaechsteAktion = "Gegenstation auf RX-Treffer prüfen; danach für den nächsten Einzelschuss erneut bewusst freigeben.";
            EinfachFb2TestTxPraxisStatus = $"FB2-Test-TX-Praxis: Einzelschuss Sequenz {fb2Sequenznummer} beendet.";
            EinfachFb2TestTxPraxisDetail = "CAT-PTT wurde ausgeschaltet; Gegenstation soll jetzt FB2-Live-RX-Treffer und QSO-Zuordnung prüfen.";
            PaketStatus = Fb2MvpTestTxStatus;
            AudioStatus = Fb2MvpTestTxStatus;
            FuegePaketMonitorHinzu("TX", fb2Sequenznummer.ToString(), "gesendet", "FB2-MVP-Test-TX als einzelnes Testpaket gesendet, ohne ACK-Fenster.");
            FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Ende", Fb2MvpTestTxStatus);
            // The passive observation and the ACK/NACK binding are refreshed only after a real
            // transmission, matching the dry check's sequence of updates.
            UebernehmeFb2MvpZweiStationenPassiveTestTxBeobachtung(
                ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(
                    beobachteterTestTxAuftrag,
                    beobachteteTestTxFreigabe));
            VersucheFb2MvpZweiStationenAckNackAuftragsbindungZuAktualisieren();
            AktualisiereFb2ZweiStationenLivePraxis("Test-TX gesendet");
        }
        catch (Exception ex)
        {
            // Reports the failure; switching PTT off is left to the finally block, which runs
            // right after this.
            Fb2MvpTestTxStatus = "FB2-MVP-Test-TX fehlgeschlagen: " + ex.Message;
            Fb2MvpTestTxBereit = "Einzelschuss: gesperrt · CAT-PTT: aus · Automatik: aus";
            Fb2MvpTestTxNaechsteAktion = "PTT-Aus prüfen, Audio/CAT kontrollieren und Test-TX neu bewerten.";
            EinfachFb2TestTxPraxisStatus = "FB2-Test-TX-Praxis: Fehler im Einzelschuss.";
            EinfachFb2TestTxPraxisDetail = "PTT-Aus wird im finally-Block erneut erzwungen; danach Audio/CAT prüfen und Test-TX neu bewerten.";
            PaketStatus = Fb2MvpTestTxStatus;
            AudioStatus = Fb2MvpTestTxStatus;
            FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("FB2-Test-TX", "Fehler", ex.Message);
        }
        finally
        {
            // PTT off is sent again even after a normal run already unkeyed, because this block
            // also covers early returns and exceptions thrown while PTT may have been on.
            try
            {
                await SetzePttFuerSendemotorAsync(false);
            }
            catch (Exception pttEx)
            {
                // If unkeying fails, the displayed PTT state and the TX watchdog are still set to
                // off locally and the error is logged to diagnosis and the CAT monitor instead of
                // being rethrown.
                PttAktiv = false;
                AktualisiereTxWatchdog(false);
                FuegeDiagnoseHinzu("FB2-MVP-Test-TX", "PTT-Aus-Fehler", pttEx.Message);
                FuegeCatMonitorHinzu("TX", "PTT AUS", "Fehler", "PTT-Aus nach FB2-Test-TX fehlgeschlagen: " + pttEx.Message);
            }

            // The release is withdrawn on every exit after the guard, whether sent, blocked or
            // failed, so each single shot needs a fresh explicit release.
            Fb2MvpTestTxFreigegeben = false;
            _fb2MvpTestTxLaeuft = false;
            VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
            // Without a built transmission there is no duration, and the earlier branches have
            // already written their own overview or status.
            if (sendung is not null)
            {
                AktualisiereFb2LaborUebersicht("MVP-Test-TX", gewaehlterModus, fb2Sequenznummer, null, sendung.DauerSekunden, Fb2MvpTestTxStatus, Fb2MvpTestTxNaechsteAktion);
            }
        }
    }

    /// <summary>
    /// A null or blank scenario becomes the overview. Otherwise the trimmed name is compared
    /// case-insensitively with three known scenarios, and any other name also gets the overview
    /// texts. Base data is always loaded before the overlay.
    /// </summary>
    public void BereiteBedienungsScreenshotVor(string szenario)
    {
        var modus = string.IsNullOrWhiteSpace(szenario) ? "Uebersicht" : szenario.Trim();
        BereiteBedienungsScreenshotGrunddatenVor();

        if (modus.Equals("Senden", StringComparison.OrdinalIgnoreCase))
        {
            BereiteBedienungsScreenshotSendeflussVor();
            return;
        }

        if (modus.Equals("Mesh", StringComparison.OrdinalIgnoreCase))
        {
            BereiteBedienungsScreenshotMeshVor();
            return;
        }

        if (modus.Equals("Betriebsstart", StringComparison.OrdinalIgnoreCase))
        {
            BereiteBedienungsScreenshotBetriebsstartVor();
            return;
        }

        EinfachSendefreigabeStatus = "Einfachbetrieb: Chat sichtbar, RX läuft, Zielauswahl steht auf ALLE.";
        EinfachSendefreigabeNaechsteAktion = "Nachricht schreiben, Ziel wählen und mit Einreihen in die Warteschlange legen.";
    }

    /// <summary>
    /// Clears chat, queue, monitors and mesh collections, then refills them with fixed sample rows,
    /// so repeated calls give the same picture.
    /// </summary>
    private void BereiteBedienungsScreenshotGrunddatenVor()
    {
        // Local time is the base for the message times. At 12:00:00 the four rows read 11:56:00 to
        // 11:59:00, so they always look recent.
        var basis = DateTime.Now;

        StatusKacheln.Clear();
        StatusKacheln.Add(new StatusKachel("Rig", "FT-991A", "CAT verbunden"));
        StatusKacheln.Add(new StatusKachel("SWR", "1,2", "Plausibel"));
        StatusKacheln.Add(new StatusKachel("Leistung", "20 W", "Profilgrenze aktiv"));
        StatusKacheln.Add(new StatusKachel("Audio", "RX aktiv", "Dauer-RX l\u00e4uft"));
        StatusKacheln.Add(new StatusKachel("Tuner", "bereit", "PTT aus"));
        StatusKacheln.Add(new StatusKachel("ARQ", "leer", "keine offene Best\u00e4tigung"));
        StatusKacheln.Add(new StatusKachel("Kennung", "sparsam", "Bake niedrig priorisiert"));

        Teilnehmer.Clear();
        AktualisiereTeilnehmer(EigenesRufzeichen, "Eigene Station", "sendebereit", "jetzt");
        AktualisiereTeilnehmer("DL1ABC", "Nachbarstation", "FB2 geh\u00f6rt", "vor 1 min");
        AktualisiereTeilnehmer(LeitstationRufzeichen, "Leitstation", "\u00fcber Mesh erreichbar", "vor 3 min");
        AktualisiereTeilnehmer("DK5XYZ", "Teilnehmer", "Monitor geh\u00f6rt", "vor 9 min");

        Nachrichten.Clear();
        HauptChatVerlauf.Clear();
        Sendewarteschlange.Clear();
        PaketMonitor.Clear();
        HauptRxMonitor.Clear();
        HauptTxMonitor.Clear();
        MeshLinks.Clear();
        MeshRouten.Clear();
        MeshErreichbarkeiten.Clear();

        Nachrichten.Add(new NachrichtenZeile(basis.AddMinutes(-4).ToString("HH:mm:ss"), "RX", "DL1ABC", EigenesRufzeichen, "Routine", "Empfangstest \u00fcber FB2 ist angekommen.", "empfangen", ""));
        Nachrichten.Add(new NachrichtenZeile(basis.AddMinutes(-3).ToString("HH:mm:ss"), "RX", "DK5XYZ", BroadcastRufzeichen, "Wichtig", "Rundruf: Netzkontrolle startet in 10 Minuten.", "Rundruf", ""));
        Nachrichten.Add(new NachrichtenZeile(basis.AddMinutes(-2).ToString("HH:mm:ss"), "RX", "DO9XYZ", LeitstationRufzeichen, "Routine", "Dieses fremde Paket geh\u00f6rt nur in den Monitor.", "fremdes Ziel", ""));
        Nachrichten.Add(new NachrichtenZeile(basis.AddMinutes(-1).ToString("HH:mm:ss"), "TX", EigenesRufzeichen, "DL1ABC", "Routine", "Antwort ist in der Warteschlange, die Automatik sendet nach freiem Kanal.", "eingereiht", ""));

        FuegePaketMonitorHinzu("RX", "1042", "FB2", "DL1ABC \u2192 DO1QRZ/P: Empfangstest \u00fcber FB2 ist angekommen.");
        FuegePaketMonitorHinzu("RX", "1043", "FB2-Rundruf", "DK5XYZ \u2192 ALLE: Netzkontrolle startet in 10 Minuten.");
        FuegePaketMonitorHinzu("RX", "1044", "FB2 beobachtet", "DO9XYZ \u2192 DB0QRZ: fremdes Ziel, nur Monitor.");
        FuegePaketMonitorHinzu("TX", "1045", "FB2 bereit", "DO1QRZ/P \u2192 DL1ABC: Antwort liegt in der Warteschlange.");

        // Flags show receive, channel watch and listening window running while PTT and real-PTT
        // release stay off.
        AudioEingangAktiv = true;
        Fb2DauerRxAktiv = true;
        KanalFreiPruefungAktiv = true;
        Fb1HorchfensterAktiv = true;
        CatVerbunden = true;
        PttAktiv = false;
        SendemotorEchtePttFreigegeben = false;
        MeshZielRufzeichen = BroadcastRufzeichen;

        SendeText = "Kurze Testnachricht f\u00fcr den ersten FB2-Chat.";
        PaketStatus = "Monitor: RX/TX-Ereignisse werden unabh\u00e4ngig vom Ziel angezeigt.";
        SendemotorStatus = "Automatik wartet auf freien Kanal und g\u00fcltiges Horchfenster.";
        EmpfangsStatus = "RX aktiv: g\u00fcltige FB2-Rahmen werden einsortiert.";
        EinfachHauptflussStatus = "Hauptfluss: Chatbetrieb bereit.";
        EinfachHauptflussDetail = "Empfangen, schreiben, Ziel w\u00e4hlen und einreihen; die tats\u00e4chliche Aussendung \u00fcbernimmt die Automatik.";
    }

    /// <summary>
    /// Relies on the base data having cleared the queue, so after the insert at index 0 the sample
    /// job is the only queued entry.
    /// </summary>
    private void BereiteBedienungsScreenshotSendeflussVor()
    {
        MeshZielRufzeichen = "DL1ABC";
        SendeText = "CQ FB2 DE DO1QRZ/P - kurzer Test \u00fcber die Warteschlange.";
        Sendewarteschlange.Insert(
            0,
            new SendeAuftrag(
                "FB2",
                "DL1ABC",
                "CQ FB2 DE DO1QRZ/P",
                "wartet auf freien Kanal",
                "",
                true,
                1045,
                "Brotli: 54 \u2192 38 Byte",
                "",
                ""));

        EinfachSendefreigabeStatus = "Sendefreigabe: vorbereitet - RX, Kanalwache und Horchfenster laufen.";
        EinfachSendefreigabeNaechsteAktion = "Einreihen legt nur in die Warteschlange; die Sendeautomatik entscheidet den TX-Zeitpunkt.";
        SendemotorStatus = "Sendeautomatik: Auftrag 1045 wartet, PTT bleibt bis zur Freigabe aus.";
    }

    /// <summary>
    /// Fills the learned links with sample entries whose ages run from 2 to 12 minutes before now,
    /// then lets AktualisiereMesh derive the displayed mesh collections from them.
    /// </summary>
    private void BereiteBedienungsScreenshotMeshVor()
    {
        var letzterLernlauf = DateTimeOffset.UtcNow;
        _meshGelernteLinks.Clear();
        _meshGelernteLinks.Add(new MeshLink(EigenesRufzeichen, "DL1ABC", 94, 180, 1, 96, letzterLernlauf.AddMinutes(-2), true, "16-MFSK"));
        _meshGelernteLinks.Add(new MeshLink("DL1ABC", LeitstationRufzeichen, 89, 230, 2, 91, letzterLernlauf.AddMinutes(-4), true, "8-MFSK"));
        _meshGelernteLinks.Add(new MeshLink(EigenesRufzeichen, "DK5XYZ", 68, 640, 8, 73, letzterLernlauf.AddMinutes(-9), true, "4-FSK"));
        _meshGelernteLinks.Add(new MeshLink("DK5XYZ", LeitstationRufzeichen, 74, 510, 6, 80, letzterLernlauf.AddMinutes(-12), true, "4-FSK"));

        MeshZielRufzeichen = LeitstationRufzeichen;
        AktualisiereMesh();
        // The status texts are set after AktualisiereMesh, so these fixed texts replace anything
        // that call writes to the same properties.
        MeshStatus = "Mesh: Beispielroute DO1QRZ/P \u2192 DL1ABC \u2192 DB0QRZ mit frischen Nachbarlinks.";
        MeshAktuelleRoute = "Route: DO1QRZ/P \u2192 DL1ABC \u2192 DB0QRZ · n\u00e4chster Hop DL1ABC · schnell/sicher bewertet.";
        MeshZustellStatus = "Zustellung: Nachbarlinks frisch, R\u00fcckweg-ACK \u00fcber bekannte Route m\u00f6glich.";
        MeshBakeStatus = "Mesh-Bake: Kurzpakete sparsam, Versions- und Maximalmodus werden mitgesendet.";
    }

    /// <summary>
    /// Only assigns fixed status texts and refills the start-step and rig-check rows. The TX row is
    /// left as a warning to show PTT not yet released.
    /// </summary>
    private void BereiteBedienungsScreenshotBetriebsstartVor()
    {
        HardwareTestStatus = "Praxistest bereit: FT-991A, Audio und PTT werden vor echter HF gepr\u00fcft.";
        HardwareTestNaechsteAktion = "Erst ohne PTT pr\u00fcfen, danach Audioausgabe bewusst freigeben.";
        BetriebsStartMeldung = "Betriebsstart gepr\u00fcft: Profil, CAT, Audio-RX und Kanalwache sind bereit; echte PTT bleibt gesperrt.";
        BetriebsStartNaechsteAktion = "Vorbereiten startet RX, Kanal-frei-Pr\u00fcfung und FB1-/FB2-Horchfenster.";
        BetriebsStartProbelaufFreigabe = "Trockenlauf m\u00f6glich; echte Aussendung erst nach bewusster CAT-PTT-Freigabe.";
        RigPruefungMeldung = "Rig-Pr\u00fcfung: DATA-USB, Frequenz 14.109.500 Hz, Leistung 20 W, PTT aus.";
        RigPruefungNaechsteAktion = "TRX-Status lesen, Audiopegel pr\u00fcfen und Not-Aus sichtbar halten.";

        BetriebsStartSchritte.Clear();
        BetriebsStartSchritte.Add(new BetriebsStartZeile("Profil", "OK", "DO1QRZ/P, Locator gesetzt", "Profil speichern"));
        BetriebsStartSchritte.Add(new BetriebsStartZeile("CAT", "OK", "FT-991A verbunden", "PTT aus pr\u00fcfen"));
        BetriebsStartSchritte.Add(new BetriebsStartZeile("Audio-RX", "OK", "Eingang aktiv", "Wasserfall beobachten"));
        BetriebsStartSchritte.Add(new BetriebsStartZeile("Kanal", "OK", "kein g\u00fcltiger FB1-Rahmen im Horchfenster", "vor TX erneut pr\u00fcfen"));
        BetriebsStartSchritte.Add(new BetriebsStartZeile("TX", "Warnung", "CAT-PTT nicht freigegeben", "erst nach bewusstem Test freigeben"));

        RigPruefungZeilen.Clear();
        RigPruefungZeilen.Add(new RigPruefungAnzeigeZeile("Frequenz", "OK", "14.109.500 Hz", "Bandplan pr\u00fcfen"));
        RigPruefungZeilen.Add(new RigPruefungAnzeigeZeile("Betriebsart", "OK", "DATA-USB", "SSB schmal"));
        RigPruefungZeilen.Add(new RigPruefungAnzeigeZeile("Leistung", "OK", "20 W", "niedrig starten"));
        RigPruefungZeilen.Add(new RigPruefungAnzeigeZeile("PTT", "OK", "aus", "Not-Aus sichtbar halten"));
    }
}
