/*
 * Builds the inputs for a chain of FB2-MVP checks from this view model's fields and properties:
 * the answer send order, the ACK/NACK single shot, the round-trip status and timeout, and the test
 * TX. It passes them to static Bewerte evaluators and writes each result back into status strings,
 * point lists and the diagnostic, packet and audio monitors. The ACK/NACK single shot needs a
 * stored feedback with a preview frame. It builds the audio off the calling thread, evaluates
 * again, checks the channel, keys CAT-PTT, plays the samples and unkeys. The "last ..." fields are
 * shared by every check, and a test TX that is ready clears all round-trip state after it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Reuses the stored manual answer if there is one, otherwise evaluates one now without storing
    /// it. The answer frame is the preview frame of the last feedback, or null when no feedback
    /// exists. The sending-path flag is true while any of the four send paths (test TX, answer
    /// single shot, send engine, trial run) is running.
    /// </summary>
    private Fb2MvpManuellerAntwortSendeauftragErgebnis ErzeugeFb2MvpManuellenAntwortSendeauftragErgebnis()
    {
        var antwort = _fb2MvpLetzteManuelleAntwort ?? ErzeugeFb2MvpManuelleAntwortErgebnis();
        var vorschau = _fb2MvpLetzteRueckmeldung is not null
            ? _fb2MvpLetzteRueckmeldung.VorschauRahmen
            : null;
        // The counterstation is chosen in order: the preview frame's recipient, then the sender of
        // the last counterstation RX frame, then the lead station. For example, with no feedback
        // and an RX frame from station B, the counterstation is B.
        var empfaenger = vorschau?.Kopf.Empfaenger ?? _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Absender ?? LeitstationRufzeichen;

        return Fb2MvpManuellerAntwortSendeauftragPruefung.Bewerte(
            new Fb2MvpManuellerAntwortSendeauftragVoraussetzungen(
                Betriebsprofil: ErmittleFb2Betriebsprofil(),
                Vormerkung: antwort,
                AntwortRahmen: vorschau,
                BedienfreigabeAktiv: Fb2MvpManuellerAntwortSendeauftragFreigegeben,
                KanalpruefungAktiv: KanalFreiPruefungAktiv,
                Fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
                KanalAktuellFrei: IstFb2MvpAntwortKanalAktuellFrei(),
                PttAktiv: PttAktiv,
                CatVerbunden: CatVerbunden,
                EchteCatPttFreigegeben: SendemotorEchtePttFreigegeben,
                SendemotorLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
                ProduktiverTxBleibtGesperrt: _fb2MvpProduktiverTxBleibtGesperrt,
                EigeneStation: EigenesRufzeichen,
                Gegenstation: empfaenger));
    }

    /// <summary>
    /// Runs the same evaluation as the start path but never touches the channel check, PTT or
    /// audio. It only refreshes the displayed send order and single-shot readiness.
    /// </summary>
    private async Task PruefeFb2MvpAntwortEinzelschussAsync()
    {
        try
        {
            // The audio is built on a pool thread. It throws when no ACK/NACK preview frame
            // exists, and that ends in the catch below as a lock.
            var sendung = await Task.Run(ErzeugeFb2MvpAntwortEinzelschussSendung);
            var sendeauftrag = ErzeugeFb2MvpManuellenAntwortSendeauftragErgebnis();
            // The send order is evaluated and taken over first because the single-shot evaluation
            // receives that result as one of its inputs.
            UebernehmeFb2MvpManuellenAntwortSendeauftrag(sendeauftrag);
            var ergebnis = ErzeugeFb2MvpAntwortEinzelschussErgebnis(sendeauftrag, sendung);
            UebernehmeFb2MvpAntwortEinzelschuss(ergebnis, sendung);
        }
        catch (Exception ex)
        {
            Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK/NACK-Einzelschuss gesperrt: " + ex.Message;
            Fb2MvpAntwortEinzelschussBereit = "Einzelschuss: gesperrt · CAT-PTT: gesperrt · Automatik: aus";
            Fb2MvpAntwortEinzelschussRahmen = "Rahmen: -";
            Fb2MvpAntwortEinzelschussNaechsteAktion = "ACK/NACK-Regel prüfen, Antwort vormerken und Antwortauftrag erneut prüfen.";
            // Clearing the points keeps an old readiness list from staying visible next to the
            // lock message.
            Fb2MvpAntwortEinzelschussPunkte.Clear();
            PaketStatus = Fb2MvpAntwortEinzelschussStatus;
            FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Sperre", Fb2MvpAntwortEinzelschussStatus);
        }
    }

    /// <summary>
    /// Sends one ACK/NACK control frame under supervision, with no queue and no repeat. Every exit
    /// inside the try ends in the finally, which unkeys PTT and withdraws both releases. Each send
    /// therefore needs a new release from the operator.
    /// </summary>
    private async Task StarteFb2MvpAntwortEinzelschussAsync()
    {
        // This guard sits before the try. Returning here skips the finally, so the PTT and the
        // releases owned by the path that is already running stay untouched.
        if (_fb2MvpAntwortEinzelschussLaeuft || _fb2MvpTestTxLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern)
        {
            Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK/NACK-Einzelschuss gesperrt: Es läuft bereits ein Sendepfad.";
            Fb2MvpAntwortEinzelschussNaechsteAktion = "Laufenden Sendepfad beenden und danach erneut prüfen.";
            FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Sperre", Fb2MvpAntwortEinzelschussStatus);
            return;
        }

        Fb2LaborSendung sendung;
        try
        {
            // This return and the later ones inside the try still run the finally, so a missing
            // audio output also withdraws both releases.
            if (AusgewaehlterAudioAusgang is null)
            {
                Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK/NACK-Einzelschuss gesperrt: kein Audioausgang ausgewählt.";
                Fb2MvpAntwortEinzelschussNaechsteAktion = "Windows-Audioausgang des FT-991A wählen.";
                FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Sperre", Fb2MvpAntwortEinzelschussStatus);
                return;
            }

            sendung = await Task.Run(ErzeugeFb2MvpAntwortEinzelschussSendung);
            var sendeauftrag = ErzeugeFb2MvpManuellenAntwortSendeauftragErgebnis();
            UebernehmeFb2MvpManuellenAntwortSendeauftrag(sendeauftrag);
            var ergebnis = ErzeugeFb2MvpAntwortEinzelschussErgebnis(sendeauftrag, sendung);
            UebernehmeFb2MvpAntwortEinzelschuss(ergebnis, sendung);
            // The audio has already been built by this point. The evaluator alone decides whether
            // it may be sent.
            if (!ergebnis.DarfEinzelschussStarten)
            {
                PaketStatus = "FB2-MVP-ACK/NACK-Einzelschuss bleibt gesperrt: " + ergebnis.NaechsteAktion;
                FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Sperre", PaketStatus);
                return;
            }

            // A null answer kind gives "ACK/NACK", Nack gives "NACK", and any other kind gives
            // "ACK". The result feeds the labels, the order name and the status texts.
            var typ = ergebnis.AntwortArt is null
                ? "ACK/NACK"
                : ergebnis.AntwortArt == Fb2MvpRueckmeldungArt.Nack ? "NACK" : "ACK";
            var sequenz = sendung.Rahmen.Kopf.Sequenznummer;
            // This send order only serves as input to the channel check that follows. The frame
            // text and sequence come from the built transmission, so the checked frame is the one
            // that will be played.
            var sendeauftragPruefung = new SendeAuftrag(
                "FB2-MVP-" + typ,
                sendung.Rahmen.Kopf.Empfaenger,
                $"{typ} Sequenz {sequenz}",
                "Prüfung",
                sendung.Rahmen.RahmenText,
                false,
                sequenz,
                "",
                "",
                "");
            // The channel is checked again right before keying because the evaluation above only
            // read the current status texts.
            var kanalPruefung = await PruefeKanalFreiVorSendungAsync(sendeauftragPruefung);
            if (!kanalPruefung.Frei)
            {
                Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-" + typ + "-Einzelschuss gesperrt: " + kanalPruefung.Meldung;
                Fb2MvpAntwortEinzelschussNaechsteAktion = "Warten bis das Horchfenster keinen gültigen fremden FB1-Rahmen meldet.";
                PaketStatus = Fb2MvpAntwortEinzelschussStatus;
                FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Kanal", Fb2MvpAntwortEinzelschussStatus);
                return;
            }

            // The running flag is set only after every check has passed, so the evaluators above
            // ran with it false. From here until the finally, any new start stops at the guard
            // above.
            _fb2MvpAntwortEinzelschussLaeuft = true;
            LetzterPaketRahmen = sendung.Rahmen.RahmenText;
            EmpfangsRahmenEingabe = sendung.Rahmen.RahmenText;
            PaketStatus = $"FB2-MVP-{typ}-Einzelschuss sendet: Sequenz {sequenz}, {sendung.Rahmen.RahmenText.Length} Zeichen.";
            Fb2MvpAntwortEinzelschussStatus = $"FB2-MVP-{typ}-Einzelschuss läuft: CAT-PTT ein, {sendung.DauerSekunden:0.0} s über {AusgewaehlterAudioAusgang.Name}.";
            Fb2MvpAntwortEinzelschussBereit = "Einzelschuss: läuft · CAT-PTT: aktiv · Automatik: aus";
            AudioStatus = Fb2MvpAntwortEinzelschussStatus;
            FuegeAudioMonitorHinzu("FB2-ACK/NACK", typ, $"{sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s, beaufsichtigter Einzelschuss.");
            FuegePaketMonitorHinzu("TX", sequenz.ToString(CultureInfo.InvariantCulture), "FB2-MVP-" + typ, "Kanal geprüft, CAT-PTT bewusst freigegeben, keine Warteschlange, keine Wiederholung.");
            FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Start", Fb2MvpAntwortEinzelschussStatus);
            // PTT goes on, then 250 ms pass before the first sample, then the samples play, then
            // 120 ms pass after the last sample before PTT goes off.
            await SetzePttFuerSendemotorAsync(true);
            await Task.Delay(250);
            await _audioDienst.SpieleSamplesAsync(AusgewaehlterAudioAusgang.Nummer, sendung.Samples);
            await Task.Delay(120);
            await SetzePttFuerSendemotorAsync(false);
            // The send time is taken after PTT off. The round-trip timeout check uses it as the
            // time the answer single shot was sent.
            var gesendetAm = DateTimeOffset.UtcNow;
            _letzteTatsaechlicheSendung = gesendetAm;
            _fb2MvpLetzterAntwortEinzelschussGesendet = true;
            _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt = gesendetAm;
            Fb2MvpAntwortEinzelschussStatus = $"FB2-MVP-{typ}-Einzelschuss gesendet: Sequenz {sequenz}. Freigaben wurden zurückgenommen.";
            Fb2MvpAntwortEinzelschussBereit = "Einzelschuss: gesendet · CAT-PTT: aus · Automatik: aus";
            Fb2MvpAntwortEinzelschussNaechsteAktion = "Gegenstation auf ACK/NACK-RX prüfen; danach für einen weiteren Einzelschuss erneut bewusst freigeben.";
            PaketStatus = Fb2MvpAntwortEinzelschussStatus;
            AudioStatus = Fb2MvpAntwortEinzelschussStatus;
            FuegePaketMonitorHinzu("TX", sequenz.ToString(CultureInfo.InvariantCulture), "gesendet", "FB2-MVP-" + typ + " als einzelner Steuerrahmen gesendet, ohne ACK-Fenster.");
            FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Ende", Fb2MvpAntwortEinzelschussStatus);
        }
        catch (Exception ex)
        {
            // The lock text says CAT-PTT off, and the finally still tries to unkey below.
            Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK/NACK-Einzelschuss fehlgeschlagen: " + ex.Message;
            Fb2MvpAntwortEinzelschussBereit = "Einzelschuss: gesperrt · CAT-PTT: aus · Automatik: aus";
            Fb2MvpAntwortEinzelschussNaechsteAktion = "PTT-Aus prüfen, Audio/CAT kontrollieren und Einzelschuss neu bewerten.";
            PaketStatus = Fb2MvpAntwortEinzelschussStatus;
            AudioStatus = Fb2MvpAntwortEinzelschussStatus;
            FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "Fehler", ex.Message);
            FuegeAudioMonitorHinzu("FB2-ACK/NACK", "Fehler", ex.Message);
        }
        finally
        {
            // PTT off is sent again even after a normal run, so every path through the try ends
            // unkeyed. If this call fails, the local PTT state and the TX watchdog are forced to
            // off so that the display no longer shows an active transmitter.
            try
            {
                await SetzePttFuerSendemotorAsync(false);
            }
            catch (Exception ex)
            {
                PttAktiv = false;
                AktualisiereTxWatchdog(false);
                FuegeDiagnoseHinzu("FB2-MVP-ACK/NACK-Einzelschuss", "PTT-Aus-Fehler", ex.Message);
                FuegeCatMonitorHinzu("TX", "PTT AUS", "Fehler", "PTT-Aus nach ACK/NACK-Einzelschuss fehlgeschlagen: " + ex.Message);
            }

            // Withdrawing both releases here means the next single shot needs the operator to
            // release it again, as the next-action text after a send asks.
            Fb2MvpAntwortEinzelschussFreigegeben = false;
            Fb2MvpManuellerAntwortSendeauftragFreigegeben = false;
            _fb2MvpAntwortEinzelschussLaeuft = false;
        }
    }

    /// <summary>
    /// Throws when there is no stored feedback or it has no preview frame. The frame is rendered at
    /// 48000 Hz with no random collision offset, so the same frame always starts without a shifted
    /// start.
    /// </summary>
    private Fb2LaborSendung ErzeugeFb2MvpAntwortEinzelschussSendung()
    {
        var rueckmeldung = _fb2MvpLetzteRueckmeldung?.VorschauRahmen
            ?? throw new InvalidOperationException("Kein geprüfter ACK/NACK-Steuerrahmen vorhanden.");

        return _fb2LaborUebertragung.ErzeugeRahmenSendung(rueckmeldung, abtastrate: 48000, nutzeZufaelligenKollisionsversatz: false);
    }

    /// <summary>
    /// Compared with the send-order check, this adds the chosen audio output, the single-shot
    /// release, the test-audio release and the size, sample count and duration of the built
    /// transmission.
    /// </summary>
    private Fb2MvpManuellerAntwortEinzelschussErgebnis ErzeugeFb2MvpAntwortEinzelschussErgebnis(
        Fb2MvpManuellerAntwortSendeauftragErgebnis sendeauftrag,
        Fb2LaborSendung sendung)
    {
        return Fb2MvpManuellerAntwortEinzelschussPruefung.Bewerte(
            new Fb2MvpManuellerAntwortEinzelschussVoraussetzungen(
                Sendeauftrag: sendeauftrag,
                AudioAusgangGewaehlt: AusgewaehlterAudioAusgang is not null,
                KanalpruefungAktiv: KanalFreiPruefungAktiv,
                Fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
                KanalAktuellFrei: IstFb2MvpAntwortKanalAktuellFrei(),
                BedienfreigabeAktiv: Fb2MvpManuellerAntwortSendeauftragFreigegeben,
                EinzelschussFreigegeben: Fb2MvpAntwortEinzelschussFreigegeben,
                PttAktiv: PttAktiv,
                CatVerbunden: CatVerbunden,
                EchteCatPttFreigegeben: SendemotorEchtePttFreigegeben,
                SendemotorLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
                TestaudioFreigegeben: Fb2TestaudioFreigegeben,
                ProduktiverTxBleibtGesperrt: _fb2MvpProduktiverTxBleibtGesperrt,
                NutzdatenBytes: sendung.NutzdatenBytes,
                SampleAnzahl: sendung.SampleAnzahl,
                DauerSekunden: sendung.DauerSekunden));
    }

    /// <summary>
    /// Reads the round-trip steps from the last stored results: a step counts as done once its
    /// result is stored and, where it has one, its own release flag is set. The binding flags come
    /// from the last ACK/NACK order binding, as in the timeout check below.
    /// </summary>
    private Fb2MvpRundlaufstatusErgebnis ErzeugeFb2MvpRundlaufstatusErgebnis()
    {
        // The sending-path flag uses the same four flags as the other checks in this file. A
        // missing result counts as not done rather than as an error.
        return Fb2MvpRundlaufstatusPruefung.Bewerte(
            new Fb2MvpRundlaufstatusVoraussetzungen(
                TestTxGesendet: _fb2MvpLetzterTestTxGesendetZeitpunkt.HasValue,
                GegenstationsRxBestaetigt: _fb2MvpLetzterGegenstationsRxZeitpunkt.HasValue,
                AckNackVorschauBereit: _fb2MvpLetzteRueckmeldung?.DarfRueckmeldungVormerken ?? false,
                ManuelleAntwortVorgemerkt: _fb2MvpLetzteManuelleAntwort?.AntwortauftragVorgemerkt ?? false,
                AntwortSendeauftragPruefbar: _fb2MvpLetzterAntwortSendeauftrag?.SendeauftragPruefbar ?? false,
                AntwortEinzelschussBereit: _fb2MvpLetzterAntwortEinzelschuss?.DarfEinzelschussStarten ?? false,
                AntwortEinzelschussGesendet: _fb2MvpLetzterAntwortEinzelschussGesendet,
                AckNackRxZugeordnet: _fb2MvpLetzterRueckmeldungRxZeitpunkt.HasValue,
                AckNackAuftragsbindungBestaetigt: _fb2MvpLetzteAckNackAuftragsbindung?.AuftragsbindungBestaetigt ?? false,
                AckNackAuftragsbindungGesperrt: _fb2MvpLetzteAckNackAuftragsbindung?.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ?? false,
                PttAktiv: PttAktiv,
                SendepfadLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
                ProduktiverTxBleibtGesperrt: _fb2MvpProduktiverTxBleibtGesperrt));
    }

    /// <summary>
    /// The time limits are fixed here: 2 minutes for counterstation RX, 1 minute for the ACK/NACK
    /// answer, 2 minutes for answer TX, 2 minutes for ACK/NACK RX and 1 minute for the order
    /// binding. The whole round trip may last at most 15 minutes. Each time is passed as nullable,
    /// so steps that never happened stay null. Automatic repeat is always reported as locked.
    /// </summary>
    private Fb2MvpRundlaufTimeoutErgebnis ErzeugeFb2MvpRundlaufTimeoutErgebnis()
    {
        return Fb2MvpRundlaufTimeoutPruefung.Bewerte(
            new Fb2MvpRundlaufTimeoutVoraussetzungen(
                Jetzt: DateTimeOffset.UtcNow,
                TestTxGesendetAm: _fb2MvpLetzterTestTxGesendetZeitpunkt,
                GegenstationsRxAm: _fb2MvpLetzterGegenstationsRxZeitpunkt,
                AckNackVorschauAm: _fb2MvpLetzteRueckmeldungZeitpunkt,
                ManuelleAntwortAm: _fb2MvpLetzteManuelleAntwortZeitpunkt,
                AntwortSendeauftragAm: _fb2MvpLetzterAntwortSendeauftragZeitpunkt,
                AntwortEinzelschussBereitAm: _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt,
                AntwortEinzelschussGesendetAm: _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt,
                AckNackRxAm: _fb2MvpLetzterRueckmeldungRxZeitpunkt,
                AckNackAuftragsbindungAm: _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt,
                AckNackAuftragsbindungBestaetigt: _fb2MvpLetzteAckNackAuftragsbindung?.AuftragsbindungBestaetigt ?? false,
                AckNackAuftragsbindungGesperrt: _fb2MvpLetzteAckNackAuftragsbindung?.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ?? false,
                GegenstationsRxFrist: TimeSpan.FromMinutes(2),
                AckNackAntwortFrist: TimeSpan.FromMinutes(1),
                AntwortTxFrist: TimeSpan.FromMinutes(2),
                AckNackRxFrist: TimeSpan.FromMinutes(2),
                AckNackAuftragsbindungFrist: TimeSpan.FromMinutes(1),
                MaxRundlaufAlter: TimeSpan.FromMinutes(15),
                PttAktiv: PttAktiv,
                SendepfadLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
                ProduktiverTxBleibtGesperrt: _fb2MvpProduktiverTxBleibtGesperrt,
                AutomatischeWiederholungBleibtGesperrt: true));
    }

    /// <summary>
    /// Reports a free channel only when the channel check and the FB1 listening window are both on,
    /// no channel-guard time remains, and none of the three status texts holds a blocking word. For
    /// example, 3 seconds of remaining time gives false whatever the texts say.
    /// </summary>
    private bool IstFb2MvpAntwortKanalAktuellFrei()
    {
        if (!KanalFreiPruefungAktiv || !Fb1HorchfensterAktiv || KanalwaechterRestzeitSekunden > 0)
        {
            return false;
        }

        return !EnthaeltSperrendenKanaltext(KanalwaechterStatus)
            && !EnthaeltSperrendenKanaltext(KanalFreiStatus)
            && !EnthaeltSperrendenKanaltext(Fb1HorchfensterStatus);
    }

    /// <summary>
    /// Lowercases the text with the invariant culture, then looks for blocking substrings by
    /// ordinal match. For example, "Warte 5 s" becomes "warte 5 s" and hits "warte ". The text must
    /// not be null.
    /// </summary>
    private static bool EnthaeltSperrendenKanaltext(string text)
    {
        var normalisiert = text.ToLowerInvariant();
        return normalisiert.Contains("belegt", StringComparison.Ordinal)
            || normalisiert.Contains("gesperrt", StringComparison.Ordinal)
            || normalisiert.Contains("deaktiviert", StringComparison.Ordinal)
            || normalisiert.Contains("wartet", StringComparison.Ordinal)
            || normalisiert.Contains("warte ", StringComparison.Ordinal)
            || normalisiert.Contains("blockiert", StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds a test TX from a mode and a sequence number, from the own station to the lead
    /// station. It throws when the mode has no FB2 audio implementation or the current operating
    /// profile does not allow it.
    /// </summary>
    private Fb2LaborSendung ErzeugeFb2MvpTestTxSendung(Fb2UebertragungsModus modus, ushort sequenznummer)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        var profil = ErmittleFb2Betriebsprofil();
        var profilDefinition = Fb2BetriebsprofilKatalog.Hole(profil);

        if (!UnterstuetzteFb2AudioModi.Contains(modus))
        {
            throw new InvalidOperationException(definition.AnzeigeName + " ist noch nicht als FB2-Audiomodus implementiert.");
        }

        if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, modus))
        {
            throw new InvalidOperationException(definition.AnzeigeName + " ist im Profil " + profilDefinition.AnzeigeName + " gesperrt.");
        }

        // Empty or whitespace-only send text falls back to a generated text naming the mode and
        // both stations. Any other text is sent trimmed.
        var nutzdaten = string.IsNullOrWhiteSpace(SendeText)
            ? $"FB2-MVP TEST-TX {definition.Kurzname}: {EigenesRufzeichen} sendet beaufsichtigten Einzelschuss an {LeitstationRufzeichen}."
            : SendeText.Trim();

        return _fb2LaborUebertragung.ErzeugeTextSendung(
            absender: EigenesRufzeichen,
            empfaenger: LeitstationRufzeichen,
            text: nutzdaten,
            modus: modus,
            sequenznummer: sequenznummer,
            abtastrate: 48000);
    }

    /// <summary>
    /// Builds the test TX from a two-station test order's expected frame instead of from the send
    /// text. The frame must decode, must be a packet frame, and must match the order's mode,
    /// sequence, own station and counterstation, with call signs compared ignoring case. Any
    /// mismatch throws and names the order.
    /// </summary>
    private Fb2LaborSendung ErzeugeFb2MvpTestTxSendung(FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag)
    {
        if (!Fb2RahmenCodec.VersucheDekodieren(auftrag.ErwarteterTxRahmen, out var rahmen, out var fehler) || rahmen is null)
        {
            throw new InvalidOperationException("Der erwartete FB2-Test-TX-Rahmen aus " + auftrag.Auftragskennung + " ist ungültig: " + fehler);
        }

        if (rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            throw new InvalidOperationException("Der erwartete FB2-Test-TX-Rahmen aus " + auftrag.Auftragskennung + " ist kein Paketrahmen.");
        }

        if (rahmen.Kopf.Modus != auftrag.MvpModus
            || rahmen.Kopf.Sequenznummer != auftrag.Sequenznummer
            || !string.Equals(rahmen.Kopf.Absender, auftrag.EigeneStation, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(rahmen.Kopf.Empfaenger, auftrag.Gegenstation, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Der erwartete FB2-Test-TX-Rahmen passt nicht zum Auftrag " + auftrag.Auftragskennung + ".");
        }

        return _fb2LaborUebertragung.ErzeugeRahmenSendung(rahmen, abtastrate: 48000, nutzeZufaelligenKollisionsversatz: false);
    }

    /// <summary>
    /// A start/role check passed in takes precedence over the stored one. If both are missing, the
    /// check counts as not ready and the proof text says it was not checked.
    /// </summary>
    private Fb2MvpTestTxErgebnis ErzeugeFb2MvpTestTxErgebnis(
        Fb2LaborSendung sendung,
        Fb2UebertragungsModus modus,
        FunkbrueckeBetaFolgebelegFb2MvpFeldtestStartRollencheck? rollencheck = null)
    {
        var effektiverRollencheck = rollencheck ?? _fb2MvpLetzterStartRollencheck;
        var startRollencheckBereit = effektiverRollencheck?.StartRollencheckBereit ?? false;
        var startRollencheckDetail = effektiverRollencheck is null
            ? "Start-/Rollencheck wurde für diesen Test-TX noch nicht geprüft."
            : effektiverRollencheck.Kurzfassung + " Start " + effektiverRollencheck.Startkennung + ".";

        return Fb2MvpTestTxPruefung.Bewerte(
            new Fb2MvpTestTxVoraussetzungen(
                Betriebsprofil: ErmittleFb2Betriebsprofil(),
                Modus: modus,
                ModemImplementiert: UnterstuetzteFb2AudioModi.Contains(modus),
                LokaleKetteBereit: IstFb2MvpLokaleKetteBereit(),
                AudioAusgangGewaehlt: AusgewaehlterAudioAusgang is not null,
                AudioEingangAktiv: AudioEingangAktiv,
                KanalpruefungAktiv: KanalFreiPruefungAktiv,
                Fb1HorchfensterAktiv: Fb1HorchfensterAktiv,
                StartRollencheckBereit: startRollencheckBereit,
                StartRollencheckNachweis: startRollencheckDetail,
                BedienfreigabeAktiv: Fb2MvpTestTxFreigegeben,
                PttAktiv: PttAktiv,
                CatVerbunden: CatVerbunden,
                EchteCatPttFreigegeben: SendemotorEchtePttFreigegeben,
                SendemotorLaeuft: _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
                TestaudioFreigegeben: Fb2TestaudioFreigegeben,
                NutzdatenBytes: sendung.NutzdatenBytes,
                SampleAnzahl: sendung.SampleAnzahl,
                DauerSekunden: sendung.DauerSekunden));
    }

    /// <summary>
    /// The local chain is ready only when the send order was ready, its artifact was saved, and its
    /// WAV was checked by RX and matched with zero deviations.
    /// </summary>
    private bool IstFb2MvpLokaleKetteBereit()
    {
        return _fb2MvpLetzterSendeauftragBereit
            && _fb2MvpLetztesSendeauftragArtefaktGespeichert
            && _fb2MvpLetzteSendeauftragWavRxGeprueft
            && _fb2MvpLetzteSendeauftragWavRxPasst
            && _fb2MvpLetzteSendeauftragWavRxAbweichungen == 0;
    }

    /// <summary>
    /// Stores the test TX result and shows it.
    /// </summary>
    private void UebernehmeFb2MvpTestTx(
        Fb2MvpTestTxErgebnis ergebnis,
        Fb2LaborSendung sendung,
        Fb2ModusDefinition definition,
        ushort sequenznummer)
    {
        // When a single shot may start, this becomes the new round trip: the frame, mode and
        // sequence are stored and every later step is cleared. This keeps the status and timeout
        // checks from mixing old ACK/NACK steps into the new run. The send time stays null until
        // the frame is actually sent. A locked result keeps the previous round trip.
        if (ergebnis.DarfEinzelschussStarten)
        {
            _fb2MvpLetzterTestTxRahmen = sendung.Rahmen;
            _fb2MvpLetzterTestTxModus = definition.Modus;
            _fb2MvpLetzteTestTxSequenznummer = sequenznummer;
            _fb2MvpLetzterTestTxGesendetZeitpunkt = null;
            _fb2MvpLetzterGegenstationsRxRahmen = null;
            _fb2MvpLetzterGegenstationsRxRahmenText = string.Empty;
            _fb2MvpLetzterGegenstationsRxQuelle = "noch kein FB2-Paketrahmen";
            _fb2MvpLetzterGegenstationsRxZeitpunkt = null;
            _fb2MvpLetzteRueckmeldung = null;
            _fb2MvpLetzteRueckmeldungZeitpunkt = null;
            _fb2MvpLetzteManuelleAntwort = null;
            _fb2MvpLetzteManuelleAntwortZeitpunkt = null;
            _fb2MvpLetzterAntwortSendeauftrag = null;
            _fb2MvpLetzterAntwortSendeauftragZeitpunkt = null;
            _fb2MvpLetzterAntwortEinzelschuss = null;
            _fb2MvpLetzterAntwortEinzelschussBereitZeitpunkt = null;
            _fb2MvpLetzterAntwortEinzelschussGesendet = false;
            _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt = null;
            _fb2MvpLetzterRueckmeldungRxRahmen = null;
            _fb2MvpLetzterRueckmeldungRxRahmenText = string.Empty;
            _fb2MvpLetzterRueckmeldungRxQuelle = "noch kein FB2-ACK/NACK-Steuerrahmen";
            _fb2MvpLetzterRueckmeldungRxZeitpunkt = null;
            _fb2MvpLetzteAckNackAuftragsbindung = null;
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt = null;
        }

        Fb2MvpTestTxStatus = ergebnis.Kurzfassung;
        // Shows three parts in one line: single-shot readiness, whether real CAT-PTT will be used,
        // and whether automation is off.
        Fb2MvpTestTxBereit = $"Einzelschuss: {FormatiereBereit(ergebnis.DarfEinzelschussStarten)} · CAT-PTT: {(ergebnis.EchteCatPttWirdVerwendet ? "bereit" : "gesperrt")} · Automatik: {(ergebnis.KeineAutomatik ? "aus" : "aktiv")}";
        Fb2MvpTestTxNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpTestTxPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(punkt.Nummer, punkt.Bereich, punkt.Status, punkt.Bewertung, punkt.NaechsteAktion));
        }

        PaketStatus = ergebnis.DarfEinzelschussStarten
            ? $"FB2-MVP-Test-TX bereit: {definition.AnzeigeName}, Sequenz {sequenznummer}, {sendung.NutzdatenBytes} Byte, {sendung.DauerSekunden:0.0} s."
            : "FB2-MVP-Test-TX gesperrt: " + ergebnis.NaechsteAktion;
        AktualisiereFb2LaborUebersicht("MVP-Test-TX", definition.Modus, sequenznummer, null, sendung.DauerSekunden, PaketStatus, ergebnis.NaechsteAktion);
        FuegePaketMonitorHinzu(ergebnis.DarfEinzelschussStarten ? "Plan" : "Sperre", sequenznummer.ToString(), "FB2-MVP-Test-TX", PaketStatus);
        FuegeDiagnoseHinzu("FB2-MVP-Test-TX", ergebnis.DarfEinzelschussStarten ? "Bereit" : "Sperre", ergebnis.Kurzfassung + " " + ergebnis.NaechsteAktion);
        AktualisiereFb2ZweiStationenLivePraxis("Test-TX-Prüfung");
    }

    /// <summary>
    /// Shows the chain status with its traffic-light colour, then derives the RX proof from the
    /// same chain result and shows it too, so both panels always come from one evaluation.
    /// </summary>
    private void UebernehmeFb2MvpKettenstatus(Fb2MvpKettenstatusErgebnis ergebnis)
    {
        Fb2MvpKettenstatus = ergebnis.Kurzfassung + " Ampel " + ergebnis.Ampel + ".";
        Fb2MvpKettenNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpKettenstatusPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(punkt.Nummer, punkt.Bereich, punkt.Status, punkt.Bewertung, punkt.NaechsteAktion));
        }

        UebernehmeFb2MvpRxNachweis(ErzeugeFb2MvpRxNachweisErgebnis(ergebnis));
    }

    /// <summary>
    /// Rebuilds the RX proof list from scratch each time, so points from an earlier proof never
    /// remain.
    /// </summary>
    private void UebernehmeFb2MvpRxNachweis(Fb2MvpRxNachweisErgebnis ergebnis)
    {
        Fb2MvpRxNachweisStatus = ergebnis.Kurzfassung;
        Fb2MvpRxNachweisBereit = $"RX-Nachweis: {FormatiereBereit(ergebnis.BereitFuerRxNachweis)} · bestätigter Treffer: {FormatiereBereit(ergebnis.RxNachweisBestaetigt)} · produktiver TX: {(ergebnis.ProduktiverTxBleibtGesperrt ? "gesperrt" : "freigegeben")}";
        Fb2MvpRxNachweisNaechsteAktion = ergebnis.NaechsteAktion;
        Fb2MvpRxNachweisPunkte.Clear();
        foreach (var punkt in ergebnis.Punkte)
        {
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(punkt.Nummer, punkt.Bereich, punkt.Status, punkt.Bewertung, punkt.NaechsteAktion));
        }
    }
}
