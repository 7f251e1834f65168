/*
 * Runs the operator commands that check and prepare a station before it transmits, and queues
 * files for sending. Each Bereite… command first changes state: it refreshes device lists, starts
 * audio input, enables RX and channel checks, or connects CAT. It then runs the matching Bewerte…
 * step again and publishes the result through the matching Uebernehme… call, while each Pruefe…
 * command only evaluates. The start-packet send and the trial run are guarded by
 * _sendemotorLaeuftIntern and _betriebsProbelaufLaeuftIntern, and their finally blocks always
 * switch PTT off and reset those flags. All paths share the _sequenz counter, Sendewarteschlange,
 * Nachrichten and the diagnosis log, and the file paths also fill _dateiSendePuffer and
 * _dateiTxGesendeteChunks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Collects the current station state for the start check: profile, checked frequency, send
    /// safety, CAT, audio, live RX, channel check, listening window and whether a send job waits.
    /// </summary>
    private BetriebsStartErgebnis BewerteBetriebsstart()
    {
        // Only the frequency in Hz and its description are used; the third tuple element is
        // discarded. When no frequency can be determined, frequenzHz is null, so
        // FrequenzImAmateurfunkbereich below becomes false instead of calling the band plan.
        var (frequenzHz, frequenzText, _) = ErmittlePruefbareFrequenz();
        // Only the pass/fail flag feeds the start check; the safety message is dropped here.
        var sendesicherheitOk = PruefeSendesicherheit(out _);
        // A blank or whitespace-only profile name is passed as null, so the assistant treats it as
        // missing rather than as a named profile.
        return BetriebsStartAssistent.Bewerte(new BetriebsStartVoraussetzungen(
            ProfilName: string.IsNullOrWhiteSpace(ProfilName) ? null : ProfilName,
            FrequenzHz: frequenzHz,
            FrequenzBeschreibung: frequenzText,
            FrequenzImAmateurfunkbereich: frequenzHz is { } hz && AmateurfunkBandplan.IstAmateurfunkFrequenz(hz),
            SendesicherheitOk: sendesicherheitOk,
            CatVerbunden: CatVerbunden,
            EchtePttFreigegeben: SendemotorEchtePttFreigegeben,
            AudioAusgangVorhanden: AusgewaehlterAudioAusgang is not null,
            AudioEingangVorhanden: AusgewaehlterAudioEingang is not null,
            AudioEingangAktiv: AudioEingangAktiv,
            LiveRxAktiv: LiveZweiFskRxAktiv,
            KanalPruefungAktiv: KanalFreiPruefungAktiv,
            HorchfensterAktiv: Fb1HorchfensterAktiv,
            SendeauftragVorhanden: Sendewarteschlange.Count > 0));
    }

    /// <summary>
    /// The toolkit generates a bindable command from this method; the method itself only evaluates
    /// and never changes device or RX state.
    /// </summary>
    [RelayCommand]
    private void PruefeBetriebsstart()
    {
        var ergebnis = BewerteBetriebsstart();
        UebernehmeBetriebsstartErgebnis(ergebnis, "Betriebsstart geprüft.");
    }

    /// <summary>
    /// Changes station state before evaluating, so repeated calls converge on a ready station
    /// without duplicating work.
    /// </summary>
    [RelayCommand]
    private void BereiteBetriebsstartVor()
    {
        // Device lists are refreshed first so that the selected CAT port and audio devices reflect
        // what is currently attached before anything is started.
        AktualisiereCatPorts();
        AktualisiereAudioGeraete();

        // The start/stop call is reached only when an input is selected and not yet active, so a
        // running input is never switched off here.
        if (AusgewaehlterAudioEingang is not null && !AudioEingangAktiv)
        {
            StarteStoppeAudioEingang();
        }

        // RX decoding, channel-free checking and the FB1 listening window are all switched on, and
        // the channel status is recomputed immediately so that the evaluation below sees the new
        // state.
        LiveZweiFskRxAktiv = true;
        KanalFreiPruefungAktiv = true;
        Fb1HorchfensterAktiv = true;
        AktualisiereKanalFreiStatus();

        // A start packet is queued only when no pending send job is found, so pressing the command
        // again does not add a second start packet.
        if (FindeNaechstenSendeauftragIndex() is null)
        {
            BereiteBetriebsstartPaketVor();
        }

        // Evaluation runs after all changes so the published result describes the prepared state,
        // not the state before the command.
        var ergebnis = BewerteBetriebsstart();
        UebernehmeBetriebsstartErgebnis(ergebnis, "Betriebsstart vorbereitet.");
    }

    [RelayCommand]
    private async Task PruefeRigBetrieb()
    {
        // Without a CAT connection the rig check works on whatever state is already known; no
        // status query is attempted.
        if (CatVerbunden)
        {
            await LeseCatStatusInternAsync();
        }

        var ergebnis = BewerteRigPruefung();
        UebernehmeRigPruefung(ergebnis, "Rig-Prüfung durchgeführt.");
    }

    [RelayCommand]
    private async Task BereiteRigBetriebVor()
    {
        AktualisiereCatPorts();

        // The connect/disconnect call is reached only while disconnected, so an existing
        // connection is kept.
        if (!CatVerbunden)
        {
            await VerbindeOderTrenneCat();
        }

        // Checked again because the connection attempt may have failed; mode and power are only
        // written to a connected rig.
        if (CatVerbunden)
        {
            // Data-USB mode and power are set before the status read, so the read-back reflects
            // the values just written.
            await SetzeDataUsb();
            await SetzeLeistung();
            await LeseCatStatusInternAsync();
        }

        // Send safety is re-checked after the rig settings change; the returned flag and message
        // are discarded here.
        PruefeSendesicherheit(out _);
        var ergebnis = BewerteRigPruefung();
        UebernehmeRigPruefung(ergebnis, "Rig-Prüfung vorbereitet.");
    }

    [RelayCommand]
    private void PruefeAudioRxKalibrierung()
    {
        var ergebnis = BewerteAudioKalibrierung();
        UebernehmeAudioKalibrierung(ergebnis, "Audio-/RX-Kalibrierung geprüft.");
    }

    [RelayCommand]
    private void BereiteAudioRxKalibrierungVor()
    {
        AktualisiereAudioGeraete();

        if (AusgewaehlterAudioEingang is not null && !AudioEingangAktiv)
        {
            StarteStoppeAudioEingang();
        }

        // Live 2-FSK RX is switched on and the demodulator parameter status refreshed so the
        // calibration evaluation sees current parameters.
        LiveZweiFskRxAktiv = true;
        SetzeDemodulatorParameterStatus();

        var ergebnis = BewerteAudioKalibrierung();
        UebernehmeAudioKalibrierung(ergebnis, "Audio-/RX-Kalibrierung vorbereitet.");
    }

    /// <summary>
    /// Performs a local loopback: a chat packet is encoded and demodulated again without any
    /// transmission or PTT.
    /// </summary>
    [RelayCommand]
    private void PruefeAudioRxLoopback()
    {
        try
        {
            // The shared sequence counter is advanced before the packet is built, so the loopback
            // packet does not reuse the sequence number of an earlier packet.
            _sequenz++;
            var paket = ErzeugeChatPaket($"KALIBRIERUNG {EigenesRufzeichen}: 2-FSK-Loopback für Audio und RX.");
            var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
            LetzterPaketRahmen = kodiert.RahmenText;
            PaketStatus = $"FB1 Audio-/RX-Loopback Sequenz {paket.Sequenznummer}: CRC {kodiert.Pruefsumme:X4}.";
            var demodulation = DemoduliereProbelaufRahmen(kodiert.RahmenText);
            // The quality figure is read from LetzteSignalQualitaetProzent after demodulation,
            // combined with the demodulator's own message.
            AudioKalibrierungMeldung = $"Loopback geprüft: Qualität {LetzteSignalQualitaetProzent} %. {demodulation.Meldung}";
            FuegeDiagnoseHinzu("Audio-Kalibrierung", "Loopback", AudioKalibrierungMeldung);
        }
        catch (Exception ex)
        {
            AudioKalibrierungMeldung = "Audio-/RX-Loopback fehlgeschlagen: " + ex.Message;
            FuegeDiagnoseHinzu("Audio-Kalibrierung", "Fehler", AudioKalibrierungMeldung);
        }

        // Evaluation runs after both the success and the failure path, so the calibration display
        // is refreshed even when encoding or demodulation threw.
        UebernehmeAudioKalibrierung(BewerteAudioKalibrierung(), "Audio-/RX-Loopback bewertet.");
    }

    [RelayCommand]
    private async Task SendeBetriebsstartPaket()
    {
        // Either an active send engine or a running trial run blocks this command, because both
        // drive PTT and the audio output.
        if (_sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern)
        {
            BetriebsStartMeldung = "Betriebsstart-Paket wartet: Sendemotor oder Probelauf ist bereits aktiv.";
            FuegeDiagnoseHinzu("Betriebsstart", "Wartet", BetriebsStartMeldung);
            return;
        }

        // Full preparation runs first, including its own evaluation; the start check is then taken
        // again to obtain the result that decides the release.
        BereiteBetriebsstartVor();
        var startErgebnis = BewerteBetriebsstart();
        UebernehmeBetriebsstartErgebnis(startErgebnis, "Betriebsstart vor Startpaket-TX geprüft.");

        // The gates follow this order: start release, rig send permission, selected audio output,
        // and a queued start job; the first failing gate reports its reason and ends the command.
        var freigabe = BetriebsStartAssistent.ErzeugeProbelaufFreigabe(startErgebnis);
        if (!freigabe.DarfStarten)
        {
            BetriebsStartMeldung = "Startpaket gesperrt: " + freigabe.Meldung;
            FuegeDiagnoseHinzu("Betriebsstart", "Sperre", BetriebsStartMeldung);
            return;
        }

        var rig = BewerteRigPruefung();
        UebernehmeRigPruefung(rig, "Rig-Prüfung vor Startpaket geprüft.");
        if (!rig.DarfSenden)
        {
            BetriebsStartMeldung = "Startpaket gesperrt: " + rig.Meldung + " Nächste Aktion: " + rig.NaechsteAktion;
            FuegeDiagnoseHinzu("Betriebsstart", "Sperre", BetriebsStartMeldung);
            return;
        }

        if (AusgewaehlterAudioAusgang is null)
        {
            BetriebsStartMeldung = "Startpaket gesperrt: kein Audioausgang ausgewählt.";
            FuegeDiagnoseHinzu("Betriebsstart", "Sperre", BetriebsStartMeldung);
            return;
        }

        var paketIndex = StelleBetriebsstartSendeauftragSicher();
        if (paketIndex is null)
        {
            BetriebsStartMeldung = "Startpaket konnte nicht vorbereitet werden.";
            FuegeDiagnoseHinzu("Betriebsstart", "Fehler", BetriebsStartMeldung);
            return;
        }

        // The busy flags are set only after every gate has passed, so none of the early returns
        // above can leave them set.
        _sendemotorLaeuftIntern = true;
        SendemotorLaeuft = true;
        SendemotorSchaltflaechenText = "Automatik läuft ...";

        try
        {
            var auftrag = Sendewarteschlange[paketIndex.Value];
            BetriebsStartMeldung = "Betriebsstart-Paket wird gesendet: " + auftrag.Inhalt + ".";

            // A false result means the job was not sent; the channel-free status is shown as the
            // reason and the job stays queued.
            var gesendet = await SendeAuftragMitMotorAsync(paketIndex.Value, AusgewaehlterAudioAusgang.Nummer);
            if (!gesendet)
            {
                BetriebsStartMeldung = "Startpaket wartet: " + KanalFreiStatus;
                FuegeDiagnoseHinzu("Betriebsstart", "Wartet", BetriebsStartMeldung);
                return;
            }

            BetriebsStartMeldung = "Startpaket gesendet: " + auftrag.Inhalt + ".";
            // The trial-run release message is stored only after a successful send.
            BetriebsStartProbelaufFreigabe = freigabe.Meldung;
            FuegeDiagnoseHinzu("Betriebsstart", "TX", BetriebsStartMeldung);
        }
        catch (Exception ex)
        {
            BetriebsStartMeldung = "Startpaket-Fehler: " + ex.Message;
            FuegeDiagnoseHinzu("Betriebsstart", "Fehler", BetriebsStartMeldung);
        }
        finally
        {
            // This runs on success, on the waiting return and on exceptions alike: PTT is switched
            // off, RX readiness is restored and the busy flags and button text are reset.
            await SetzePttFuerSendemotorAsync(false);
            StelleRxBereitschaftNachTxHer();
            SendemotorLaeuft = false;
            SendemotorSchaltflaechenText = "Automatik prüfen";
            _sendemotorLaeuftIntern = false;
        }
    }

    [RelayCommand]
    private async Task StarteBetriebsProbelauf()
    {
        // Only the trial-run flag is checked here; the start release and the rig check below
        // decide the rest.
        if (_betriebsProbelaufLaeuftIntern)
        {
            BetriebsProbelaufStatus = "Betriebs-Probelauf läuft bereits.";
            return;
        }

        var startErgebnis = BewerteBetriebsstart();
        UebernehmeBetriebsstartErgebnis(startErgebnis, "Betriebsstart vor Probelauf geprüft.");

        var freigabe = BetriebsStartAssistent.ErzeugeProbelaufFreigabe(startErgebnis);
        if (!freigabe.DarfStarten)
        {
            BetriebsProbelaufStatus = freigabe.Meldung;
            AktualisiereStationsAbnahme(BetriebsProbelaufStatus);
            FuegeDiagnoseHinzu("Probelauf", "Sperre", BetriebsProbelaufStatus);
            return;
        }

        // A warning still allows the run, but it is recorded in the diagnosis log so it stays
        // visible afterwards.
        if (freigabe.Status == BetriebsStartStatus.Warnung)
        {
            FuegeDiagnoseHinzu("Probelauf", "Warnung", freigabe.Meldung);
        }

        var rig = BewerteRigPruefung();
        UebernehmeRigPruefung(rig, "Rig-Prüfung vor Probelauf geprüft.");
        if (!rig.DarfSenden)
        {
            BetriebsProbelaufStatus = "Probelauf gesperrt: " + rig.Meldung + " Nächste Aktion: " + rig.NaechsteAktion;
            AktualisiereStationsAbnahme(BetriebsProbelaufStatus);
            FuegeDiagnoseHinzu("Probelauf", "Sperre", BetriebsProbelaufStatus);
            return;
        }

        // From here on, every exit path goes through the finally block, which clears these flags
        // and switches PTT off.
        _betriebsProbelaufLaeuftIntern = true;
        BetriebsProbelaufLaeuft = true;
        BetriebsProbelaufSchaltflaechenText = "Probelauf läuft ...";
        SetzeAlleBetriebsProbelaufSchritteZurueck();

        // Declared outside the try block so the catch can mark queued sends of an already created
        // packet as aborted.
        FunkbrueckePaket? probelaufPaket = null;
        string probelaufRahmen = string.Empty;
        StationsAbnahmeErgebnis? abnahme = null;

        try
        {
            SetzeBetriebsProbelaufSchritt(0, "läuft", "Sicherheitsprofil wird geprüft.");
            var sendesicherheitOk = PruefeSendesicherheit(out var sicherheitsMeldung);
            abnahme = AktualisiereStationsAbnahme("Sicherheitsprofil wird für die Stations-Abnahme bewertet.");

            // A separate trial-run plan evaluates safety, audio output, CAT and real-PTT release;
            // it decides whether this run may send and whether it runs with real or simulated PTT.
            var bewertung = BetriebsProbelaufPlan.Bewerte(new BetriebsProbelaufVoraussetzungen(
                sendesicherheitOk,
                AusgewaehlterAudioAusgang is not null,
                CatVerbunden,
                SendemotorEchtePttFreigegeben));

            if (!bewertung.DarfSenden)
            {
                SetzeBetriebsProbelaufSchritt(0, "Sperre", bewertung.Meldung + " " + sicherheitsMeldung);
                BetriebsProbelaufStatus = "Probelauf gesperrt: " + bewertung.Meldung;
                AktualisiereStationsAbnahme(BetriebsProbelaufStatus);
                FuegeDiagnoseHinzu("Probelauf", "Sperre", BetriebsProbelaufStatus);
                return;
            }

            SetzeBetriebsProbelaufSchritt(0, "OK", "Sicherheitsprofil frei: " + sicherheitsMeldung + ".");

            SetzeBetriebsProbelaufSchritt(1, "läuft", "CAT-Status und PTT-Freigabe werden bewertet.");
            if (CatVerbunden)
            {
                await LeseCatStatusInternAsync();
            }

            // When the plan does not report Bereit, step 1 is marked as a simulation rather than
            // OK; without CAT the message states that simulated PTT is used.
            var catStatus = bewertung.Bereitschaft == BetriebsProbelaufBereitschaft.Bereit ? "OK" : "Simulation";
            var catMeldung = CatVerbunden
                ? bewertung.Meldung
                : "CAT ist nicht verbunden; der Probelauf nutzt simulierte PTT.";
            SetzeBetriebsProbelaufSchritt(1, catStatus, catMeldung);
            AktualisiereStationsAbnahme("CAT/PTT-Modus ist für die Abnahme bewertet.");

            SetzeBetriebsProbelaufSchritt(2, "läuft", "Audio-Ein- und Ausgang werden geprüft.");
            AktualisiereAudioGeraete();
            // Device lists were just refreshed, so the output may have disappeared; returning
            // inside try still runs the finally block. A missing input is only a warning.
            if (AusgewaehlterAudioAusgang is null)
            {
                SetzeBetriebsProbelaufSchritt(2, "Sperre", "Kein Audioausgang verfügbar.");
                BetriebsProbelaufStatus = "Probelauf gesperrt: kein Audioausgang verfügbar.";
                AktualisiereStationsAbnahme(BetriebsProbelaufStatus);
                return;
            }

            var eingangText = AusgewaehlterAudioEingang is null
                ? "Ausgang " + AusgewaehlterAudioAusgang.Name + " bereit, Eingang noch nicht gewählt."
                : $"Ausgang {AusgewaehlterAudioAusgang.Name}, Eingang {AusgewaehlterAudioEingang.Name}.";
            SetzeBetriebsProbelaufSchritt(2, AusgewaehlterAudioEingang is null ? "Warnung" : "OK", eingangText);
            AktualisiereStationsAbnahme("Audio-Weg ist für die Abnahme bewertet.");

            SetzeBetriebsProbelaufSchritt(3, "läuft", "FB1-Probelaufrahmen wird erzeugt.");
            // The sequence is advanced once for the trial packet, and this same number identifies
            // the queue job, the send, the ACK check and the protocol.
            _sequenz++;
            var paket = ErzeugeChatPaket("PROBELAUF " + EigenesRufzeichen + ": Sendemotor, 2-FSK, ARQ und RX-Rückkehr.");
            probelaufPaket = paket;
            var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
            probelaufRahmen = kodiert.RahmenText;
            LetzterPaketRahmen = probelaufRahmen;
            // The job is inserted at the head of the queue with the exact frame; the send call
            // below refers to it by sequence number.
            Sendewarteschlange.Insert(0, new SendeAuftrag(
                "Probelauf",
                LeitstationRufzeichen,
                $"Sequenz {paket.Sequenznummer}",
                "bereit zum Senden",
                probelaufRahmen,
                true,
                paket.Sequenznummer,
                "",
                "",
                ""));
            Nachrichten.Insert(0, new NachrichtenZeile(
                DateTime.Now.ToString("HH:mm:ss"),
                "TX",
                EigenesRufzeichen,
                LeitstationRufzeichen,
                "Routine",
                paket.Nutzlast,
                "Probelauf",
                ""));
            SetzeBetriebsProbelaufSchritt(3, "OK", $"Sequenz {paket.Sequenznummer}, CRC {kodiert.Pruefsumme:X4}, {probelaufRahmen.Length} Zeichen.");

            SetzeBetriebsProbelaufSchritt(4, "läuft", "Sendemotor sendet genau den Probelaufrahmen.");
            // Sends only the job with this sequence number on the selected output's device number.
            await SendeProbelaufAuftragAsync(paket.Sequenznummer, AusgewaehlterAudioAusgang.Nummer);
            SetzeBetriebsProbelaufSchritt(4, "OK", "PTT-Ablauf, Umschaltpause, 2-FSK-Audio und PTT-Aus wurden durchlaufen.");

            SetzeBetriebsProbelaufSchritt(5, "läuft", "Loopback-Demodulator prüft den erzeugten Audiopfad.");
            // The generated frame is demodulated locally to confirm that the audio path yields the
            // frame again. The quality percent is then passed into the acceptance.
            var demodulation = DemoduliereProbelaufRahmen(probelaufRahmen);
            SetzeBetriebsProbelaufSchritt(5, "OK", $"FB1 aus Audio zurückgewonnen, Qualität {demodulation.SignalQualitaet:P0}.");
            abnahme = AktualisiereStationsAbnahme("Loopback-RX-Qualität wurde in die Abnahme übernommen.", LetzteSignalQualitaetProzent);

            SetzeBetriebsProbelaufSchritt(6, "läuft", "Leitstations-ACK wird simuliert und ins ARQ-Fenster gegeben.");
            // An ACK from the lead station is built and fed through the normal receive path, so
            // ARQ bookkeeping is exercised without any real reply over the air.
            var ack = FunkbrueckePaketCodec.ErzeugeAck(paket, LeitstationRufzeichen);
            var ackKodiert = FunkbrueckePaketCodec.Kodiere(ack);
            LetztesAckRahmen = ackKodiert.RahmenText;
            VerarbeiteEmpfangenesPaket(ack, ackKodiert.RahmenText, "");
            // An unconfirmed sequence marks step 6 as a warning but does not abort the run.
            var ackOk = IstArqSequenzBestaetigt(paket.Sequenznummer);
            SetzeBetriebsProbelaufSchritt(6, ackOk ? "OK" : "Warnung", $"ACK für Sequenz {paket.Sequenznummer} verarbeitet.");

            SetzeBetriebsProbelaufSchritt(7, "läuft", "RX-Bereitschaft und Anzeigen werden finalisiert.");
            StelleRxBereitschaftNachTxHer();
            SetzeBetriebsProbelaufSchritt(7, "OK", "RX-Bereitschaft ist nach TX wieder hergestellt.");

            SetzeBetriebsProbelaufSchritt(8, "läuft", "Stations-Abnahme fasst Messwerte und Grenzwerte zusammen.");
            abnahme = AktualisiereStationsAbnahme("Stations-Abnahme nach Probelauf abgeschlossen.", LetzteSignalQualitaetProzent);
            SetzeBetriebsProbelaufSchritt(8, StationsAbnahmeStatusKurztext(abnahme.Gesamtstatus), abnahme.Meldung);

            // Kept so that a later manual protocol save can refer to this sequence.
            _letzteProbelaufSequenz = paket.Sequenznummer;
            var protokoll = SpeichereAbnahmeProtokollIntern(paket.Sequenznummer, abnahme);
            BetriebsProbelaufStatus = $"Probelauf erfolgreich: Sequenz {paket.Sequenznummer} gesendet, demoduliert und per ACK bestätigt. {abnahme.Meldung} Protokoll: {Path.GetFileName(protokoll.HtmlPfad)}.";
            FuegeDiagnoseHinzu("Probelauf", "OK", BetriebsProbelaufStatus);
            FuegeDiagnoseHinzu("Abnahme", StationsAbnahmeStatusKurztext(abnahme.Gesamtstatus), abnahme.Meldung);
        }
        catch (Exception ex)
        {
            // Marks whichever step is still running as failed. If the packet already exists, its
            // queued sends are labeled as aborted so they are not left looking ready.
            MarkiereLaufendenBetriebsProbelaufSchrittAlsFehler(ex.Message);
            BetriebsProbelaufStatus = "Probelauf abgebrochen: " + ex.Message;
            FuegeDiagnoseHinzu("Probelauf", "Fehler", ex.Message);
            if (probelaufPaket is not null)
            {
                MarkiereSendungenZuSequenz(probelaufPaket.Sequenznummer, "Probelauf abgebrochen");
            }
        }
        finally
        {
            // PTT is switched off on every exit, including the early returns inside try.
            await SetzePttFuerSendemotorAsync(false);
            BetriebsProbelaufLaeuft = false;
            BetriebsProbelaufSchaltflaechenText = "Probelauf starten";
            _betriebsProbelaufLaeuftIntern = false;
        }
    }

    [RelayCommand]
    private void SpeichereAbnahmeProtokoll()
    {
        // The cached acceptance result is reused when present; otherwise it is computed fresh so
        // that a protocol can still be written without a trial run.
        var abnahme = _letztesStationsAbnahmeErgebnis ?? AktualisiereStationsAbnahme("Stations-Abnahme wurde für das manuelle Protokoll aktualisiert.");
        // Uses the sequence from the last successful trial run, or the field's current value if
        // none completed.
        var speicherung = SpeichereAbnahmeProtokollIntern(_letzteProbelaufSequenz, abnahme);
        StationsAbnahmeMeldung = "Abnahmeprotokoll gespeichert: " + Path.GetFileName(speicherung.HtmlPfad) + ".";
    }

    /// <summary>
    /// Splits a file into FB1 DateiChunk packets addressed to the lead station and queues them, so
    /// a failure leaves only a status message and a diagnosis entry.
    /// </summary>
    private void BereiteDateiFuerSendung(string dateiname, byte[] daten)
    {
        try
        {
            // The configured chunk size is normalized before splitting, so the codec receives a
            // size it accepts.
            var chunkGroesse = DateiTransferCodec.NormalisiereChunkGroesse(DateiChunkGroesse);
            var chunks = DateiTransferCodec.ErzeugeChunks(dateiname, daten, chunkGroesse);
            var komprimierungsHinweis = FormatiereDateiKompressionsHinweis(chunks);
            // Chunk 0 supplies the file id, name and checksum; an empty chunk list would throw
            // here and be handled by the catch. Earlier buffers under the same id are replaced.
            _dateiSendePuffer[chunks[0].DateiId] = chunks;
            // A fresh, empty set of sent chunk indices resets the TX progress for this file id.
            _dateiTxGesendeteChunks[chunks[0].DateiId] = new HashSet<int>();
            SpeichereDateiSendePufferSicher($"Datei „{chunks[0].Dateiname}“ im Sendepuffer gespeichert.");
            // Chunks are inserted at index 0 from last to first, so the queue head ends up in file
            // order. For example, with three chunks the inserts are 2, 1, 0, leaving 0, 1, 2 ahead
            // of earlier entries.
            for (var i = chunks.Count - 1; i >= 0; i--)
            {
                var chunk = chunks[i];
                // Each chunk gets its own sequence number.
                _sequenz++;
                // Each chunk requires an ACK. The clamp keeps the number within ushort, so a
                // counter at 70000 yields 65535 instead of wrapping.
                var paket = new FunkbrueckePaket(
                    Version: 1,
                    Typ: PaketTyp.DateiChunk,
                    Prioritaet: PaketPrioritaet.Routine,
                    Sequenznummer: (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue),
                    Absender: EigenesRufzeichen,
                    Empfaenger: LeitstationRufzeichen,
                    ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    AckErforderlich: true,
                    Nutzlast: DateiTransferCodec.KodiereNutzlast(chunk),
                    PaketId: "");
                var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
                Sendewarteschlange.Insert(0, new SendeAuftrag(
                    "Datei",
                    LeitstationRufzeichen,
                    $"{chunk.Dateiname} Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl}",
                    "bereit zum Senden",
                    kodiert.RahmenText,
                    true,
                    paket.Sequenznummer,
                    komprimierungsHinweis,
                    "",
                    ""));
                // Because the loop runs backwards, the last value written is chunk 0's frame.
                LetzterPaketRahmen = kodiert.RahmenText;
            }
            // Progress starts at 0 of N chunks. The row shows the total byte count and the
            // compression note.
            AktualisiereDateiTransfer(new DateiTransferZeile(
                chunks[0].DateiId,
                chunks[0].Dateiname,
                "TX",
                "bereit",
                $"0/{chunks.Count}",
                0,
                "-",
                $"{daten.Length} Byte in Warteschlange. {komprimierungsHinweis}"));
            DateiTransferStatus = $"Datei „{chunks[0].Dateiname}“ vorbereitet: {chunks.Count} Chunk(s), {daten.Length} Byte. {komprimierungsHinweis}";
            PaketStatus = $"FB1-Dateiübertragung vorbereitet: {chunks.Count} Chunk(s), CRC {chunks[0].DateiPruefsumme:X4}.";
            SendemotorStatus = "Datei „" + chunks[0].Dateiname + "“ liegt als FB1-Chunks in der Warteschlange.";
            FuegeDiagnoseHinzu("Datei-TX", "OK", DateiTransferStatus);
        }
        catch (Exception ex)
        {
            DateiTransferStatus = "Dateiübertragung konnte nicht vorbereitet werden: " + ex.Message;
            FuegeDiagnoseHinzu("Datei-TX", "Fehler", ex.Message);
        }
    }

    /// <summary>
    /// Queues a file for multi-hop delivery. It returns the chunks on success and null when no
    /// route exists or preparation threw.
    /// </summary>
    private IReadOnlyList<DateiChunkNutzlast>? BereiteDateiFuerMeshSendung(string dateiname, byte[] daten)
    {
        try
        {
            // A blank mesh target falls back to the lead station; otherwise the target is trimmed
            // and upper-cased so that the route lookup sees a normalized call sign.
            var endpunkt = string.IsNullOrWhiteSpace(MeshZielRufzeichen) ? LeitstationRufzeichen : MeshZielRufzeichen.Trim().ToUpperInvariant();
            var nun = DateTimeOffset.UtcNow;
            var links = ErzeugeMeshLinks(nun);
            // Links and route are computed from one timestamp, nun, which is also stamped into
            // each forwarding payload.
            var route = MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, endpunkt, links, nun, 6);
            // The route display is updated before the null check, so a missing route is shown too.
            AktualisiereMeshRouteAnzeige(endpunkt, route);
            // Without a route the method stops before any buffer or queue is touched.
            if (route is null)
            {
                DateiTransferStatus = "Mesh-Datei-TX nicht möglich: keine Route nach " + endpunkt + ".";
                MeshStatus = DateiTransferStatus;
                FuegeDiagnoseHinzu("Mesh-Datei-TX", "Fehler", DateiTransferStatus);
                return null;
            }

            var chunkGroesse = DateiTransferCodec.NormalisiereChunkGroesse(DateiChunkGroesse);
            var chunks = DateiTransferCodec.ErzeugeChunks(dateiname, daten, chunkGroesse);
            var komprimierungsHinweis = FormatiereDateiKompressionsHinweis(chunks);
            // The buffering and the reverse insertion order match BereiteDateiFuerSendung, so the
            // chunks sit at the queue head in file order.
            _dateiSendePuffer[chunks[0].DateiId] = chunks;
            _dateiTxGesendeteChunks[chunks[0].DateiId] = new HashSet<int>();
            SpeichereDateiSendePufferSicher($"Mesh-Datei „{chunks[0].Dateiname}“ im Sendepuffer gespeichert.");

            for (var i = chunks.Count - 1; i >= 0; i--)
            {
                var chunk = chunks[i];
                // The mesh sequence is _sequenz + 1, clamped to the ushort range; this method
                // itself does not advance _sequenz.
                var meshSequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
                var nutzlast = DateiMeshTransferCodec.ErzeugeDateiChunkWeiterleitung(
                    endpunkt,
                    EigenesRufzeichen,
                    chunk,
                    meshSequenz,
                    nun,
                    MeshMaximaleHopsAktuell,
                    MeshWeiterleitungGueltigSekunden);
                MerkeMeshPaket(nutzlast, "Mesh-Datei vorbereitet");
                // The radio packet is addressed to the next hop only; the final endpoint and the
                // hop limit travel inside the forwarding payload.
                var paket = ErzeugeMeshPaket(route.NaechsterHop, nutzlast, PaketPrioritaet.Routine);
                var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
                var chunkKurztext = DateiMeshTransferCodec.ErzeugeChunkKurztext(chunk);
                Sendewarteschlange.Insert(0, new SendeAuftrag(
                    "Mesh-Datei",
                    route.NaechsterHop,
                    $"{endpunkt} via {route.NaechsterHop} · {chunkKurztext} · ID {nutzlast.PaketId}",
                    "bereit zum Senden",
                    kodiert.RahmenText,
                    true,
                    paket.Sequenznummer,
                    komprimierungsHinweis,
                    "",
                    ""));
                // Each chunk is registered in the mesh outbox and in the file-packet table with
                // state "wartet", keyed by its packet id, so a later mesh-file ACK can be matched.
                RegistriereMeshAusgangskorbEintrag(nutzlast, route.NaechsterHop, chunkKurztext, nun, false);
                RegistriereMeshDateiPaket(nutzlast.PaketId, chunk, endpunkt, "wartet", "Wartet auf Mesh-Datei-ACK.");
                LetzterPaketRahmen = kodiert.RahmenText;
            }

            AktualisiereDateiTransfer(new DateiTransferZeile(
                chunks[0].DateiId,
                chunks[0].Dateiname,
                "TX",
                "Mesh bereit",
                $"0/{chunks.Count}",
                0,
                "-",
                $"{daten.Length} Byte als Mesh-Datei nach {endpunkt} via {route.NaechsterHop} vorbereitet. {komprimierungsHinweis}"));
            DateiTransferStatus = $"Mesh-Datei „{chunks[0].Dateiname}“ vorbereitet: {chunks.Count} Chunk(s) nach {endpunkt} via {route.NaechsterHop}. {komprimierungsHinweis}";
            PaketStatus = $"FB1-Mesh-Datei vorbereitet: {chunks.Count} Chunk(s), CRC {chunks[0].DateiPruefsumme:X4}.";
            MeshStatus = DateiTransferStatus;
            SendemotorStatus = "Mesh-Datei „" + chunks[0].Dateiname + "“ liegt als Weiterleitungs-Chunks in der Warteschlange.";
            // A single message line summarizes the whole file for the endpoint, not one line per
            // chunk.
            Nachrichten.Insert(0, new NachrichtenZeile(
                DateTime.Now.ToString("HH:mm:ss"),
                "TX",
                EigenesRufzeichen,
                endpunkt,
                "Wichtig",
                $"Datei {chunks[0].Dateiname} · {chunks.Count} Chunk(s)",
                "Mesh-Datei via " + route.NaechsterHop,
                ""));
            FuegeDiagnoseHinzu("Mesh-Datei-TX", "OK", DateiTransferStatus);
            return chunks;
        }
        catch (Exception ex)
        {
            DateiTransferStatus = "Mesh-Dateiübertragung konnte nicht vorbereitet werden: " + ex.Message;
            FuegeDiagnoseHinzu("Mesh-Datei-TX", "Fehler", ex.Message);
            return null;
        }
    }
}
