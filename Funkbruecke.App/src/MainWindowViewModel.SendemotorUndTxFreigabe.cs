/*
 * Drives one queued transmission from the pre-TX gate to after it is sent.
 * SendeAuftragMitMotorAsync first runs PruefeHarteVorTxFreigabe and then a listening-window check,
 * which uses VersucheVerarbeiteFb2HorchfensterSignal to sort heard frames into own echoes and
 * foreign traffic. Next it builds FB2 or 2-FSK audio, keys PTT through
 * SetzePttFuerSendemotorAsync, plays the audio and releases PTT. After that it hands the sent job
 * to the FB2, ARQ or file-transfer follow-up. Queue entries are replaced rather than mutated, so
 * status updates find a job again through IstGleicherSendeauftrag. LetzterPaketRahmen, set just
 * before keying, is what a later listening window compares against to recognise its own echo.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Returns true when the text holds an FB2L beacon or an FB2 frame, and false with a free,
    /// empty result otherwise. The beacon is tried first, so text that contains both is treated as
    /// a beacon. The result is constructed with true only when the signal is the station's own. Any
    /// foreign signal yields a KanalBelegt short message.
    /// </summary>
    private bool VersucheVerarbeiteFb2HorchfensterSignal(string text, SendeAuftrag auftrag, out KanalPruefungErgebnis ergebnis)
    {
        if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(text, out var rohesSignal, out var fb2lBake, out _) && fb2lBake is not null)
        {
            VerarbeiteFb2LinkBake(fb2lBake, rohesSignal, "Horchfenster-FB2L");
            var eigene = fb2lBake.Rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
            var meldung = eigene
                ? $"FB2-/FB2L-Horchfenster frei: eigene FB2L-Bake Sequenz {fb2lBake.Sequenznummer} ignoriert."
                : FunkbrueckeFeldtestDiagnose.ErzeugeKurzmeldung(
                    FeldtestDiagnoseStoerung.KanalBelegt,
                    $"FB2L-Bake Sequenz {fb2lBake.Sequenznummer} von {fb2lBake.Rufzeichen} gehört.");
            Fb1HorchfensterStatus = meldung;
            ergebnis = new KanalPruefungErgebnis(eigene, meldung);
            return true;
        }

        if (Fb2RahmenCodec.VersucheFindenRahmen(text, out var rohesRahmenSignal, out var rahmen, out _) &&
            rahmen is not null)
        {
            VerarbeiteFb2Rahmen(rahmen, rohesRahmenSignal, "Horchfenster-FB2");
            // An own echo needs both the own callsign as sender and a raw frame exactly equal to
            // the last sent frame or to this job's frame. An own callsign with any other frame
            // text still counts as a busy channel.
            var eigenesEcho = rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) &&
                              (rohesRahmenSignal.Equals(LetzterPaketRahmen, StringComparison.Ordinal) ||
                               rohesRahmenSignal.Equals(auftrag.RahmenText, StringComparison.Ordinal));
            var meldung = eigenesEcho
                ? $"FB2-/FB2L-Horchfenster frei: eigenes FB2-Echo Sequenz {rahmen.Kopf.Sequenznummer} ignoriert."
                : FunkbrueckeFeldtestDiagnose.ErzeugeKurzmeldung(
                    FeldtestDiagnoseStoerung.KanalBelegt,
                    $"FB2-Rahmen Sequenz {rahmen.Kopf.Sequenznummer} von {rahmen.Kopf.Absender} gehört.");
            Fb1HorchfensterStatus = meldung;
            ergebnis = new KanalPruefungErgebnis(eigenesEcho, meldung);
            return true;
        }

        // Nothing recognised: the caller gets a free result with an empty message, and the false
        // return tells it no frame was found.
        ergebnis = new KanalPruefungErgebnis(true, string.Empty);
        return false;
    }

    /// <summary>
    /// Assumes 48000 samples per second. The duration is clamped to 1–20 s, so 0 gives 48000
    /// samples and 3 gives 144000. If the buffer holds fewer samples, start becomes 0 and the whole
    /// buffer is returned.
    /// </summary>
    private double[] ErzeugeFb1HorchfensterSnapshot(int sekunden)
    {
        var anzahlSamples = 48000 * Math.Clamp(sekunden, 1, 20);
        var start = Math.Max(0, _liveRxSamples.Count - anzahlSamples);
        return _liveRxSamples.Skip(start).ToArray();
    }

    /// <summary>
    /// Both branches end with the same three refresh calls, so the dependent quick-start, dry-run
    /// and send-release displays always follow the new channel status.
    /// </summary>
    private void AktualisiereKanalFreiStatus()
    {
        if (!KanalFreiPruefungAktiv)
        {
            KanalFreiStatus = "FB2-Kanalprüfung ist deaktiviert.";
            AktualisiereFeldtestKurzstart();
            AktualisiereSendeTrockenlauf();
            AktualisiereEinfachSendefreigabe();
            return;
        }

        KanalFreiStatus = Fb1HorchfensterAktiv
            ? $"FB2-Kanalprüfung aktiv: vor TX {Fb1HorchfensterSekunden} s Vor-TX-Horchfenster; RX-Pegel {AudioPegel} % ist nur Anzeige."
            : $"FB2-Vor-TX-Horchfenster aus: RX-Pegel {AudioPegel} % ist nur Anzeige.";
        AktualisiereFeldtestKurzstart();
        AktualisiereSendeTrockenlauf();
        AktualisiereEinfachSendefreigabe();
    }

    /// <summary>
    /// Collects every blocking reason instead of stopping at the first. The status line shows only
    /// the first reason, while the detail and the out message join all of them with "; ". Returns
    /// true only with an empty list.
    /// </summary>
    private bool PruefeHarteVorTxFreigabe(SendeAuftrag auftrag, out string meldung)
    {
        var probleme = new List<string>();
        var istFb2Auftrag = IstFb2Sendeauftrag(auftrag);
        // The practical-start rating exists only for FB2 jobs and must reach AutomatikBereit. For
        // every other job type it stays null and adds no problem.
        var fb2Praxisstart = istFb2Auftrag
            ? BewerteFb2DirektPraxisstart(auftrag.Ziel, ErmittlePruefbareFrequenz(), true)
            : null;
        var fb2AuftragBewertung = Fb2DirektSendeauftragPruefung.Bewerte(new Fb2DirektSendeauftragLage(
            auftrag.Typ,
            auftrag.RahmenText,
            IstSendeauftragFaellig(auftrag),
            UnterstuetzteFb2AudioModi));
        if (!fb2AuftragBewertung.DarfVorTxPruefen)
        {
            probleme.Add(fb2AuftragBewertung.Detail);
        }

        if (fb2Praxisstart is not null && fb2Praxisstart.PraxisstartStufe != Fb2DirektPraxisstartStufe.AutomatikBereit)
        {
            probleme.Add($"Praxisstart: {fb2Praxisstart.Kurzstatus}; {fb2Praxisstart.NaechsteAktion}");
        }

        if (!KanalFreiPruefungAktiv)
        {
            probleme.Add("Kanal-frei-Prüfung ist aus");
        }

        if (!Fb1HorchfensterAktiv)
        {
            probleme.Add("FB-Horchfenster ist aus");
        }

        if (AusgewaehlterAudioAusgang is null)
        {
            probleme.Add("Audioausgang ist nicht gewählt");
        }

        if (Fb1HorchfensterSekunden <= 0)
        {
            probleme.Add("Horchfensterdauer ist ungültig");
        }

        if (!AudioEingangAktiv)
        {
            probleme.Add("Audio-RX ist aus");
        }

        // The audio-path checks (input chosen, output chosen and ready, continuous RX) apply to
        // FB2 and FB2L jobs, not to plain FB1 jobs.
        if (istFb2Auftrag || IstFb2lSendeauftrag(auftrag))
        {
            var audioLage = ErzeugeFb2AudioIoPfadLage();
            if (!audioLage.AudioEingangGewaehlt)
            {
                probleme.Add("Audioeingang ist nicht gewählt");
            }

            if (!audioLage.AudioAusgangGewaehlt || !audioLage.AudioAusgangBereit)
            {
                probleme.Add("Audioausgang ist nicht bereit");
            }

            if (!audioLage.DauerRxAktiv)
            {
                probleme.Add("FB2-Dauer-RX ist nicht aktiv");
            }
        }

        // Refuses when PTT is already keyed or CAT is busy, so a second send cannot overlap a
        // running one or a CAT exchange.
        if (PttAktiv)
        {
            probleme.Add("PTT ist bereits aktiv");
        }

        if (CatBeschaeftigt)
        {
            probleme.Add("CAT ist beschäftigt");
        }

        if (!PruefeSendesicherheit(out var sendesicherheitsmeldung))
        {
            probleme.Add(sendesicherheitsmeldung);
        }

        if (probleme.Count > 0)
        {
            meldung = string.Join("; ", probleme);
            EinfachVorTxPruefungStatus = $"Vor-TX-Prüfung: gesperrt - {probleme[0]}.";
            EinfachVorTxPruefungDetail = meldung;
            return false;
        }

        // Only FB2 jobs append the practical-start safety line to the ready message.
        var praxisHinweis = fb2Praxisstart is null ? string.Empty : $" {fb2Praxisstart.Sicherheitslinie}";
        meldung = $"Vor-TX-Prüfung bereit: {auftrag.Typ} an {auftrag.Ziel}; Horchfenster {Fb1HorchfensterSekunden} s folgt direkt vor TX.{praxisHinweis}";
        EinfachVorTxPruefungStatus = "Vor-TX-Prüfung: bereit.";
        EinfachVorTxPruefungDetail = meldung;
        return true;
    }

    /// <summary>
    /// Reads the job at index from the queue and keeps that value for the whole send. Returns false
    /// when blocked, when the channel is busy, or when FB2 audio cannot be built, and true after a
    /// completed transmission. Exceptions from PTT or playback propagate to the caller.
    /// </summary>
    private async Task<bool> SendeAuftragMitMotorAsync(int index, int audioAusgangNummer)
    {
        var auftrag = Sendewarteschlange[index];
        var istFb2 = IstFb2Sendeauftrag(auftrag);
        var istFb2l = IstFb2lSendeauftrag(auftrag);
        var prioritaet = SendeauftragPriorisierung.Bewerte(auftrag.Typ, auftrag.RahmenText, auftrag.AckErforderlich, auftrag.Status);
        if (!PruefeHarteVorTxFreigabe(auftrag, out var sicherheitsmeldung))
        {
            AktualisiereSendeauftragStatus(auftrag, "Vor-TX-Prüfung gesperrt");
            SendemotorStatus = $"Sendemotor gesperrt: {sicherheitsmeldung}";
            SendeplanStatus = $"Gesperrt: {auftrag.Typ} an {auftrag.Ziel} · {auftrag.ModusAnzeige} · {prioritaet.AnzeigeText}.";
            if (istFb2)
            {
                EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: Vor-TX gesperrt.";
                EinfachFb2SendemotorPraxisDetail = sicherheitsmeldung;
            }
            FuegePaketMonitorHinzu("TX", auftrag.Sequenznummer?.ToString() ?? "-", "Vor-TX gesperrt", sicherheitsmeldung);
            FuegeDiagnoseHinzu("Vor-TX-Prüfung", "Sperre", sicherheitsmeldung);
            return false;
        }

        if (istFb2)
        {
            EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: Horchfenster prüft.";
            EinfachFb2SendemotorPraxisDetail = $"Vor TX wird {Fb1HorchfensterSekunden} s auf gültige FB2-/FB2L- und Legacy-FB1-Rahmen gehört; RX-Pegel allein entscheidet nicht.";
        }

        // The hard gate runs first, so the listening window is only spent on a job that could
        // actually be sent.
        var kanalFrei = await PruefeKanalFreiVorSendungAsync(auftrag);
        if (!kanalFrei.Frei)
        {
            // Random.Next's upper bound is exclusive, so the backoff is 4 to 12 s. It is stored as
            // the earliest time for the next automatic attempt.
            var wartesekunden = Random.Shared.Next(4, 13);
            _naechsterAutomatischerSendeversuch = DateTimeOffset.UtcNow.AddSeconds(wartesekunden);
            AktualisiereSendeauftragStatus(auftrag, "wartet auf FB2-/FB2L-freien Kanal");
            SendemotorStatus = $"Sendemotor wartet: {kanalFrei.Meldung} Neuer Versuch nach zufälligem Backoff in {wartesekunden} s.";
            SendeplanStatus = $"Zurückgestellt: {auftrag.Typ} an {auftrag.Ziel} · {auftrag.ModusAnzeige} · {prioritaet.AnzeigeText} · Backoff {wartesekunden} s.";
            if (istFb2)
            {
                EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: Kanal belegt.";
                EinfachFb2SendemotorPraxisDetail = $"{kanalFrei.Meldung} Zufälliger Wiederanlauf in {wartesekunden} s, damit mehrere Stationen nicht gleichzeitig neu senden.";
            }
            FuegePaketMonitorHinzu("TX", auftrag.Sequenznummer?.ToString() ?? "-", "Kanal belegt", $"{kanalFrei.Meldung} Backoff {wartesekunden} s.");
            FuegeDiagnoseHinzu("FB2-Vor-TX-Horchfenster", "Wartet", $"{kanalFrei.Meldung} Backoff {wartesekunden} s.");
            return false;
        }

        EinfachVorTxPruefungStatus = $"Vor-TX-Prüfung: bestanden für {auftrag.Typ} an {auftrag.Ziel}.";
        EinfachVorTxPruefungDetail = kanalFrei.Meldung;
        IReadOnlyList<double> samples;
        string audioLabel;
        string txStatusDetail;
        if (istFb2)
        {
            AktualisiereSendeauftragStatus(auftrag, "bereitet FB2-Audio");
            EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: erzeugt Audio.";
            EinfachFb2SendemotorPraxisDetail = "Rahmen ist freigegeben; Modulation läuft im Hintergrund, PTT bleibt bis zum Audioaufbau aus.";
            Fb2LaborSendung fb2Sendung;
            try
            {
                // Building FB2 audio runs on the thread pool. ErzeugeFb2SendungFuerAuftrag is
                // static and reads only the job, so it touches no view-model state there. Only
                // argument, format and invalid-operation errors are turned into a blocked job; any
                // other exception propagates.
                fb2Sendung = await Task.Run(() => ErzeugeFb2SendungFuerAuftrag(auftrag));
            }
            catch (Exception ex) when (ex is ArgumentException or FormatException or InvalidOperationException)
            {
                AktualisiereSendeauftragStatus(auftrag, "FB2-Audio gesperrt");
                SendemotorStatus = $"Sendemotor gesperrt: FB2-Auftrag kann nicht als Audio erzeugt werden - {ex.Message}";
                SendeplanStatus = $"Gesperrt: {auftrag.Typ} an {auftrag.Ziel} · {auftrag.ModusAnzeige} · {prioritaet.AnzeigeText}.";
                EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: Audio gesperrt.";
                EinfachFb2SendemotorPraxisDetail = ex.Message;
                FuegePaketMonitorHinzu("TX", auftrag.Sequenznummer?.ToString() ?? "-", "FB2 gesperrt", ex.Message);
                FuegeDiagnoseHinzu("FB2-Direkt", "Sperre", SendemotorStatus);
                return false;
            }

            samples = fb2Sendung.Samples;
            var modus = Fb2ModusKatalog.Hole(fb2Sendung.Rahmen.Kopf.Modus);
            audioLabel = $"FB2 {modus.Kurzname}";
            // Offsets below 0.001 Hz are left out of the text. The format "+0;-0;0" shows a sign,
            // so 12.4 gives ", TX-Versatz +12 Hz" and -3 gives "-3 Hz".
            var sendeVersatz = Math.Abs(fb2Sendung.SendeFrequenzVersatzHz) < 0.001
                ? string.Empty
                : $", TX-Versatz {fb2Sendung.SendeFrequenzVersatzHz:+0;-0;0} Hz";
            txStatusDetail = $"{modus.AnzeigeName}, {fb2Sendung.DauerSekunden:0.0} s, {fb2Sendung.SampleAnzahl:N0} Samples{sendeVersatz}";
            EinfachFb2DirektTxStatus = $"FB2-Direkt: Sequenz {fb2Sendung.Rahmen.Kopf.Sequenznummer} sendebereit.";
            EinfachFb2DirektTxDetail = $"{txStatusDetail}; PTT startet erst nach Kanalprüfung und Audiovorbereitung.";
            EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: Audio bereit.";
            EinfachFb2SendemotorPraxisDetail = $"{txStatusDetail}; nächster Schritt ist PTT ein, Audio ausgeben, PTT aus.";
        }
        else
        {
            // Non-FB2 jobs, FB2L beacons included, are modulated as framed 2-FSK at 48000 samples
            // per second, the same rate the listening snapshot assumes.
            samples = _modem.ErzeugeGerahmteAudioSamples(
                auftrag.RahmenText,
                ModemBaudrate,
                MarkFrequenzHz,
                SpaceFrequenzHz,
                48000);
            audioLabel = istFb2l ? "FB2L 2-FSK" : "2-FSK";
            txStatusDetail = $"{ModemBaudrate} Baud";
        }

        AktualisiereSendeauftragStatus(auftrag, "sendet");
        // Set before keying, so a listening window that hears this frame afterwards can classify
        // it as an own echo.
        LetzterPaketRahmen = auftrag.RahmenText;
        SendemotorStatus = $"Sendemotor sendet {auftrag.Typ} an {auftrag.Ziel}: {auftrag.Inhalt} · {auftrag.ModusAnzeige}.";
        SendeplanStatus = $"Sendet jetzt: {auftrag.Typ} an {auftrag.Ziel} · {auftrag.ModusAnzeige} · {prioritaet.AnzeigeText}.";
        PaketStatus = istFb2
            ? MitKompressionsHinweis($"FB2-TX aktiv: {auftrag.Inhalt}, {txStatusDetail}.", auftrag.KompressionsHinweis)
            : istFb2l
                ? $"FB2L-TX aktiv: {auftrag.Inhalt}, {auftrag.RahmenText.Length} Zeichen, {txStatusDetail}."
                : MitKompressionsHinweis($"FB1-TX aktiv: {auftrag.Inhalt}, {auftrag.RahmenText.Length} Zeichen.", auftrag.KompressionsHinweis);
        if (istFb2)
        {
            EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: TX läuft.";
            EinfachFb2SendemotorPraxisDetail = $"{audioLabel}-Audio läuft über den gewählten Ausgang; Abbruch erfolgt über Sendemotorstopp oder Not-Aus.";
        }
        FuegePaketMonitorHinzu("TX", auftrag.Sequenznummer?.ToString() ?? "-", auftrag.Typ, MitKompressionsHinweis(
            $"Sendemotor übernimmt PTT und {audioLabel}-Audio. {prioritaet.AnzeigeText}.",
            auftrag.KompressionsHinweis));

        // This call sits outside the try. If the safety re-check inside it throws, the job is not
        // marked as aborted.
        await SetzePttFuerSendemotorAsync(true);
        try
        {
            // The 250 ms before playback and the 120 ms after it keep PTT keyed slightly longer
            // than the audio at both ends.
            await Task.Delay(250);
            AudioStatus = $"{audioLabel}-TX läuft: {auftrag.Typ} an {auftrag.Ziel}, {txStatusDetail}.";
            FuegeAudioMonitorHinzu("TX", audioLabel, AudioStatus);
            // If playback throws, the PTT-off call below is skipped; every caller releases PTT in
            // its own finally block.
            await _audioDienst.SpieleSamplesAsync(audioAusgangNummer, samples);
            await Task.Delay(120);
        }
        catch
        {
            AktualisiereSendeauftragStatus(auftrag, "TX abgebrochen");
            throw;
        }

        // Reached only after playback finished without an exception; success and archiving follow
        // only from here.
        await SetzePttFuerSendemotorAsync(false);

        AktualisiereSendeauftragStatus(auftrag, auftrag.AckErforderlich ? "wartet auf ACK" : "gesendet");
        ArchiviereSendeauftrag(
            auftrag,
            auftrag.AckErforderlich ? "gesendet, wartet auf ACK" : "gesendet");
        FuegePaketMonitorHinzu("TX", auftrag.Sequenznummer?.ToString() ?? "-", "gesendet", auftrag.AckErforderlich ? "Rahmen gesendet, ACK-Fenster aktiv." : "Rahmen gesendet, keine Bestätigung nötig.");
        FuegeDiagnoseHinzu("Sendemotor", "TX", auftrag.Typ + " an " + auftrag.Ziel + " gesendet.");
        // The real send time is taken after PTT release. A mesh beacon job copies the same
        // timestamp.
        _letzteTatsaechlicheSendung = DateTimeOffset.UtcNow;
        if (IstMeshBakeAuftrag(auftrag))
        {
            _letzteMeshBake = _letzteTatsaechlicheSendung;
            MeshBakeStatus = $"Mesh-Bake gesendet: {_letzteMeshBake.ToLocalTime():HH:mm:ss}, ohne ACK.";
        }

        // Follow-up depends on the job type. FB2 registers open QSO state, FB2L only updates text,
        // and everything else goes through ARQ and file-transfer bookkeeping.
        if (istFb2)
        {
            EinfachFb2SendemotorPraxisStatus = "FB2-Sendemotor: TX abgeschlossen.";
            EinfachFb2SendemotorPraxisDetail = auftrag.Typ + " an " + auftrag.Ziel + " wurde gesendet; RX weiterlaufen lassen und auf OK oder Wiederholen warten.";
            AktualisiereFb2NachTatsaechlicherSendung(auftrag);
        }
        else if (istFb2l)
        {
            EinfachFb2SendemotorPraxisStatus = "FB2L-Sendemotor: Bake abgeschlossen.";
            EinfachFb2SendemotorPraxisDetail = "Die Link-Bake wurde in 2-FSK robust gesendet; danach bleibt RX für Nachbarantworten und Modusproben aktiv.";
        }
        else
        {
            AktualisiereArqNachTatsaechlicherSendung(auftrag);
        }

        AktualisiereEinfachQsoLage();
        return true;
    }

    /// <summary>
    /// Re-decodes the stored frame text and turns a decode failure into a FormatException, which
    /// the caller's filter catches. Audio is produced at 48000 samples per second.
    /// </summary>
    private static Fb2LaborSendung ErzeugeFb2SendungFuerAuftrag(SendeAuftrag auftrag)
    {
        if (!Fb2RahmenCodec.VersucheDekodieren(auftrag.RahmenText, out var fb2Rahmen, out var fehler) || fb2Rahmen is null)
        {
            throw new FormatException($"FB2-Rahmen ungültig: {fehler}");
        }

        var uebertragung = new Fb2LaborUebertragung(null, null);
        return uebertragung.ErzeugeRahmenSendung(fb2Rahmen, 48000, true);
    }

    /// <summary>
    /// Queue entries are records replaced via with. Only the first matching entry is updated, and
    /// an unmatched job changes nothing.
    /// </summary>
    private void AktualisiereSendeauftragStatus(SendeAuftrag auftrag, string status)
    {
        for (var index = 0; index < Sendewarteschlange.Count; index++)
        {
            if (IstGleicherSendeauftrag(Sendewarteschlange[index], auftrag))
            {
                Sendewarteschlange[index] = Sendewarteschlange[index] with { Status = status };
                return;
            }
        }
    }

    /// <summary>
    /// Status and any fields not listed here are ignored. A job whose Status was already changed
    /// still matches its queue entry. Two jobs equal in these five fields cannot be told apart.
    /// </summary>
    private static bool IstGleicherSendeauftrag(SendeAuftrag links, SendeAuftrag rechts)
    {
        return links.Typ == rechts.Typ &&
               links.Ziel == rechts.Ziel &&
               links.Inhalt == rechts.Inhalt &&
               links.RahmenText == rechts.RahmenText &&
               links.Sequenznummer == rechts.Sequenznummer;
    }

    /// <summary>
    /// Only jobs that need an ACK and carry a sequence number touch ARQ state. A job of type ARQ is
    /// a retransmission: it is marked sent again in the send window and returns early, skipping the
    /// file-transfer update.
    /// </summary>
    private void AktualisiereArqNachTatsaechlicherSendung(SendeAuftrag auftrag)
    {
        if (auftrag.AckErforderlich &&
            auftrag.Sequenznummer is { } sequenznummer)
        {
            if (auftrag.Typ.Equals("ARQ", StringComparison.OrdinalIgnoreCase))
            {
                _arqSendefenster.MarkiereGesendet(sequenznummer, DateTimeOffset.UtcNow);
                AktualisiereArqAnzeige($"ARQ Sequenz {sequenznummer} wurde wiederholt und wartet erneut auf ACK.");
                return;
            }
            else if (FunkbrueckePaketCodec.VersucheDekodieren(auftrag.RahmenText, out var paket, out var fehler) && paket is not null)
            {
                // A first transmission is decoded and registered as a new ARQ packet. If decoding
                // fails, only a diagnostic entry is written.
                RegistriereArqPaket(paket, auftrag.RahmenText);
            }
            else
            {
                FuegeDiagnoseHinzu("ARQ", "Fehler", $"Sequenz {sequenznummer} konnte nach TX nicht registriert werden: {fehler}");
            }
        }

        // Runs for every non-retransmitted job, with or without ACK, so direct file chunks are
        // counted once they have been sent.
        AktualisiereDateiTxNachSendung(auftrag);
    }

    private void AktualisiereFb2NachTatsaechlicherSendung(SendeAuftrag auftrag)
    {
        if (!Fb2RahmenCodec.VersucheDekodieren(auftrag.RahmenText, out var fb2Rahmen, out var fehler) || fb2Rahmen is null)
        {
            FuegeDiagnoseHinzu("FB2-Direkt", "Fehler", $"FB2-Sequenz {auftrag.Sequenznummer?.ToString() ?? "-"} konnte nach TX nicht registriert werden: {fehler}");
            return;
        }

        // For ACK jobs the job, frame and send time are stored under the frame's sequence number,
        // overwriting any entry with the same number. Removing the sequence from the
        // learned-timeout set lets a timeout for this send be handled anew.
        if (auftrag.AckErforderlich)
        {
            _fb2DirektOffeneAuftraege[fb2Rahmen.Kopf.Sequenznummer] = auftrag;
            _fb2DirektOffeneRahmen[fb2Rahmen.Kopf.Sequenznummer] = fb2Rahmen;
            _fb2DirektOffeneSeit[fb2Rahmen.Kopf.Sequenznummer] = DateTimeOffset.UtcNow;
            _fb2DirektTimeoutsGelernt.Remove(fb2Rahmen.Kopf.Sequenznummer);
            SetzeFb2DirektQsoZustand(Fb2DirektQsoPruefung.BeginneAusgehendesQso(fb2Rahmen, DateTimeOffset.UtcNow), "FB2 gesendet");
            EinfachFb2DirektQsoStatus = $"QSO: Nachricht an {fb2Rahmen.Kopf.Empfaenger} gesendet, Antwort offen.";
            EinfachFb2DirektQsoDetail = $"Übertragung {Fb2ModusKatalog.Hole(fb2Rahmen.Kopf.Modus).AnzeigeName}. {fb2Rahmen.Kopf.Empfaenger} soll mit OK oder Wiederholen antworten.";
            EinfachQsoEmpfangserwartung = $"Empfangserwartung: Antwort von {fb2Rahmen.Kopf.Empfaenger} für Sequenz {fb2Rahmen.Kopf.Sequenznummer}.";
            EinfachQsoAckNackStatus = "Antwort: noch offen.";
            AktualisiereFb2HardwareTxRxAbnahme(BewerteFt991aEchtenHardwarepfad(true), "FB2 gesendet", fb2Rahmen, null, null);
            FuegeFb2DirektFeldtestEintrag("TX", "FB2 gesendet", EinfachFb2DirektQsoDetail);
        }
        else
        {
            EinfachFb2DirektQsoStatus = $"QSO: Antwort an {auftrag.Ziel} gesendet.";
            EinfachFb2DirektQsoDetail = $"{auftrag.Typ} wurde gesendet; keine weitere Rückmeldung nötig.";
            FuegeFb2DirektFeldtestEintrag("TX", auftrag.Typ, EinfachFb2DirektQsoDetail);
        }

        EinfachFb2DirektTxStatus = $"TX abgeschlossen: FB2-Rahmen an {auftrag.Ziel} gesendet.";
        EinfachFb2DirektTxDetail = auftrag.AckErforderlich
            ? "FunkBrücke wartet jetzt auf die passende Antwort der Gegenstation."
            : "Antwort wurde ohne weitere Erwartung abgeschlossen.";
        FuegeDiagnoseHinzu("FB2-Direkt", "TX", $"{auftrag.Typ} Sequenz {fb2Rahmen.Kopf.Sequenznummer} an {auftrag.Ziel} gesendet.");
    }

    /// <summary>
    /// Mesh chunks only update their mesh packet status, because completion there depends on an
    /// end-to-end ACK. Direct chunks are counted per file in a set, so re-sending a chunk does not
    /// raise the count.
    /// </summary>
    private void AktualisiereDateiTxNachSendung(SendeAuftrag auftrag)
    {
        if (!VersucheDateiChunkAusSendeauftrag(auftrag, out var chunk, out var ueberMesh, out var meshPaketId) || chunk is null)
        {
            return;
        }

        if (ueberMesh)
        {
            MarkiereMeshDateiPaketStatus(meshPaketId, "wartet", "Rahmen gesendet, wartet auf Ende-zu-Ende-Mesh-Datei-ACK.");
            return;
        }

        if (!_dateiTxGesendeteChunks.TryGetValue(chunk.DateiId, out var gesendeteChunks))
        {
            gesendeteChunks = new HashSet<int>();
            _dateiTxGesendeteChunks[chunk.DateiId] = gesendeteChunks;
        }

        gesendeteChunks.Add(chunk.ChunkIndex);
        // The transfer counts as done once the distinct sent chunks reach the announced count. For
        // example, 3 of 5 shows "3/5" and "sendet", and 5 of 5 shows "gesendet".
        var fertig = gesendeteChunks.Count >= chunk.ChunkAnzahl;
        AktualisiereDateiTransfer(new DateiTransferZeile(
            chunk.DateiId,
            chunk.Dateiname,
            "TX",
            fertig ? "gesendet" : "sendet",
            $"{gesendeteChunks.Count}/{chunk.ChunkAnzahl}",
            BerechneProzent(gesendeteChunks.Count, chunk.ChunkAnzahl),
            "-",
            $"{(ueberMesh ? "Mesh-Datei-TX" : "Datei-TX")} {chunk.Dateiname}: {gesendeteChunks.Count}/{chunk.ChunkAnzahl} Chunk(s) gesendet."));
    }

    /// <summary>
    /// All out values are reset first, so every false return leaves chunk null, ueberMesh false and
    /// meshPaketId empty. A direct DateiChunk packet returns whatever the chunk decoder reports,
    /// with ueberMesh false.
    /// </summary>
    private static bool VersucheDateiChunkAusSendeauftrag(
        SendeAuftrag auftrag,
        out DateiChunkNutzlast? chunk,
        out bool ueberMesh,
        out string meshPaketId)
    {
        chunk = null;
        ueberMesh = false;
        meshPaketId = "";
        if (!FunkbrueckePaketCodec.VersucheDekodieren(auftrag.RahmenText, out var paket, out _) || paket is null)
        {
            return false;
        }

        if (paket.Typ == PaketTyp.DateiChunk)
        {
            return DateiTransferCodec.VersucheDekodieren(paket.Nutzlast, out chunk, out _);
        }

        // A forwarded packet counts as a mesh file chunk only if the forwarding wrapper and the
        // inner chunk both decode; then its packet id is returned.
        if (paket.Typ == PaketTyp.Weiterleitung &&
            MeshWeiterleitungCodec.VersucheDekodieren(paket.Nutzlast, out var mesh, out _) &&
            mesh is not null &&
            DateiMeshTransferCodec.VersucheDateiChunkDekodieren(mesh, out chunk, out _))
        {
            ueberMesh = true;
            meshPaketId = mesh.PaketId;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The send-safety check guards only keying. Releasing PTT is never blocked, so a running
    /// transmission can always be stopped through this method.
    /// </summary>
    private async Task SetzePttFuerSendemotorAsync(bool aktiv)
    {
        if (aktiv && !PruefeSendesicherheit(out var sicherheitsmeldung))
        {
            throw new InvalidOperationException($"PTT-Sperre: {sicherheitsmeldung}");
        }

        // Real CAT PTT needs both a connection and the sendemotor release. CatBeschaeftigt is
        // raised for the duration of the call and cleared in finally, even if the rig call fails.
        // The logged command text comes from YaesuCatBefehlssatz.
        if (CatVerbunden && SendemotorEchtePttFreigegeben)
        {
            try
            {
                CatBeschaeftigt = true;
                await _catSteuerung.SetzePttAsync(aktiv);
                var catBefehl = aktiv ? YaesuCatBefehlssatz.SendePttEin() : YaesuCatBefehlssatz.SendePttAus();
                FuegeCatMonitorHinzu("TX", catBefehl, "keine Antwort erwartet", aktiv ? "Sendemotor PTT ein" : "Sendemotor PTT aus");
            }
            finally
            {
                CatBeschaeftigt = false;
            }
        }
        else if (aktiv != PttAktiv)
        {
            FuegeDiagnoseHinzu(
                "Sendemotor",
                "Simulation",
                CatVerbunden
                    ? aktiv
                        ? "CAT verbunden, aber echte Sendemotor-PTT ist nicht freigegeben; PTT wird simuliert."
                        : "PTT-Simulation beendet."
                    : aktiv
                        ? "PTT ohne CAT-Verbindung simuliert."
                        : "PTT-Simulation beendet.");
        }

        // Reached only if the CAT call did not throw. PttAktiv and the TX watchdog change
        // together, in both the real and the simulated path.
        PttAktiv = aktiv;
        AktualisiereTxWatchdog(aktiv);
    }
}
