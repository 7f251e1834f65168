/*
 * Turns the live RX sample buffer and the station state into status texts, step rows and
 * mesh-docking text for the FB2 display, and runs FB2 lab loopback and test-audio output.
 * AktualisiereFb2LiveRxPraxisstatus takes a snapshot of recent samples, has Fb2LiveRxPraxis rate
 * it, and then hands off to AktualisiereFb2ZweiStationenLivePraxis, which joins a two-station
 * rating with an app RX/TX coupling rating. Both update methods build a key string, compare it
 * with the one stored from the previous call, and redraw only when the key differs. Loopback and
 * test audio share the _sequenz counter and check the operating profile first. Their results go to
 * status properties, the audio, packet and diagnostic monitors, and the lab overview. The snapshot
 * helpers cut _liveRxSamples to a window at 48000 samples per second, limited to 5 to 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Any value other than the two named cases yields "Einordnung offen", so a new enum member
    /// shows as unclassified until it gets its own arm.
    /// </summary>
    private static string BeschreibeFb2MehrfachRxEinordnung(Fb2MehrfachRxEinordnung einordnung)
    {
        return einordnung switch
        {
            Fb2MehrfachRxEinordnung.VollVerarbeiten => "wird wie ein normaler RX-Treffer verarbeitet",
            Fb2MehrfachRxEinordnung.NurMonitor => "bleibt im Monitor und löst keine Chat-/ACK-/Direkt-QSO-Aktion aus",
            _ => "Einordnung offen"
        };
    }


    /// <summary>
    /// Returns the fresh rating even when the display is left unchanged. A pufferBewertung passed
    /// by the caller is used as is and is not recomputed from the snapshot.
    /// </summary>
    private Fb2LiveRxPraxisStatus AktualisiereFb2LiveRxPraxisstatus(string quelle, AudioPufferBewertung? pufferBewertung = null)
    {
        // The search modes feed the rating, so the readiness shown here depends on the current
        // profile's allowed modes.
        IReadOnlyList<Fb2UebertragungsModus> modi = ErmittleFb2DauerRxSuchModi();
        // An empty buffer skips the snapshot entirely. An empty sample array leaves
        // pufferBewertung null when the caller passed none, and the rating then sees a sample
        // count of zero.
        double[] samples = _liveRxSamples.Count == 0 ? Array.Empty<double>() : ErzeugeFb2DauerRxSnapshot();
        // The ??= computes a buffer check only when the caller gave none and samples exist. The
        // two fixed numeric arguments are passed through unchanged.
        pufferBewertung ??= samples.Length == 0
            ? null
            : AudioPufferPruefung.Bewerte(samples, 48000, 0.004, 0.020);

        // The sending-engine flag ORs the internal field with the public property, so the engine
        // counts as running if either reports it.
        Fb2LiveRxPraxisStatus status = Fb2LiveRxPraxis.Bewerte(new Fb2LiveRxPraxisLage(
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            PttAktiv,
            _sendemotorLaeuftIntern || SendemotorLaeuft,
            samples.Length,
            48000,
            modi,
            _fb2DauerRxAuswertungLaeuft,
            _fb2DauerRxTreffer,
            _fb2DauerRxDuplikate),
            pufferBewertung);

        // The key includes the source and the current mesh-dock text as well as the rating. A new
        // source name or a changed dock text therefore forces a redraw even when the rating itself
        // is identical.
        string schluessel = $"{status.Status}|{status.Detail}|{status.NaechsteAktion}|{quelle}|{EinfachFb2MeshAndockStatus}";
        if (schluessel.Equals(_letzterFb2LiveRxPraxisSchluessel, StringComparison.Ordinal))
        {
            // On an unchanged key the two-station view is still refreshed, because its inputs are
            // separate fields. That method does its own key check, so this costs no redundant
            // redraw.
            AktualisiereFb2ZweiStationenLivePraxis(quelle);
            return status;
        }

        // The key is stored before the properties are written. It reflects the dock text as it was
        // on entry, not the text that may be set below.
        _letzterFb2LiveRxPraxisSchluessel = schluessel;
        EinfachFb2LiveRxStatus = $"{status.Status} Quelle: {quelle}.";
        EinfachFb2LiveRxDetail = $"{status.Detail}. Puffer {samples.Length:N0} Samples, Treffer {_fb2DauerRxTreffer:N0}, Duplikate {_fb2DauerRxDuplikate:N0}.";
        EinfachFb2LiveRxNaechsteAktion = status.NaechsteAktion;
        // A dock point that is not ready always resets the text to waiting. When it is ready, the
        // text is replaced only if it mentions neither "FB2-Rahmen" nor "FB2L" (case-insensitive),
        // so a more specific frame description survives.
        if (!status.MeshAndockpunktBereit)
        {
            EinfachFb2MeshAndockStatus = "Mesh-Andockpunkt: wartet auf aktiven FB2-Live-RX; produktive Weiterleitung bleibt gesperrt.";
        }
        else if (!EinfachFb2MeshAndockStatus.Contains("FB2-Rahmen", StringComparison.OrdinalIgnoreCase)
            && !EinfachFb2MeshAndockStatus.Contains("FB2L", StringComparison.OrdinalIgnoreCase))
        {
            EinfachFb2MeshAndockStatus = "Mesh-Andockpunkt: bereit für FB2-/FB2L-Beobachtung; produktive Weiterleitung bleibt gesperrt.";
        }

        // Rows are cleared and rebuilt from scratch, so the list always mirrors status.Schritte in
        // its order with no stale entries.
        EinfachFb2LiveRxSchritte.Clear();
        foreach (Fb2LiveRxSchritt schritt in status.Schritte)
        {
            EinfachFb2LiveRxSchritte.Add(new Fb2LiveRxSchrittZeile(schritt.Nummer, schritt.Name, schritt.Status, schritt.Bewertung, schritt.NaechsteAktion));
        }

        AktualisiereFb2ZweiStationenLivePraxis(quelle);

        return status;
    }

    /// <summary>
    /// The dock text built here becomes part of the next key in AktualisiereFb2LiveRxPraxisstatus.
    /// The diagnostic entry is tagged "Andockpunkt" for mesh candidates and "Beobachtung"
    /// otherwise.
    /// </summary>
    private void UebernehmeFb2LiveRxAndockpunkt(Fb2LiveRxAndockpunkt andockpunkt)
    {
        string gatingText = andockpunkt.ProduktiveWeiterleitungGesperrt ? "Weiterleitung: gesperrt" : "Weiterleitung: freigegeben";
        string queueText = andockpunkt.WarteschlangenEintragBereit ? "Warteschlange: bereit" : "Warteschlange: nein";
        EinfachFb2MeshAndockStatus = $"{andockpunkt.Status} Aktion: {BeschreibeFb2LiveRxAndockAktion(andockpunkt.Aktion)}; Quelle {andockpunkt.Quelle}; {andockpunkt.Absender} → {andockpunkt.Ziel}; {gatingText}; {queueText}.";
        FuegeDiagnoseHinzu("FB2-Live-RX/Mesh", andockpunkt.IstMeshKandidat ? "Andockpunkt" : "Beobachtung", EinfachFb2MeshAndockStatus + " Nächste Aktion: " + andockpunkt.NaechsteAktion);
        AktualisiereFb2ZweiStationenLivePraxis("Mesh-Andockpunkt");
    }

    /// <summary>
    /// Enum values without an explicit arm fall back to their enum name rather than an empty
    /// string.
    /// </summary>
    private static string BeschreibeFb2LiveRxAndockAktion(Fb2LiveRxAndockAktion aktion)
    {
        return aktion switch
        {
            Fb2LiveRxAndockAktion.DirektQso => "Direkt-QSO",
            Fb2LiveRxAndockAktion.MeshMithoeren => "Mesh mithören",
            Fb2LiveRxAndockAktion.MeshWeiterleiten => "Mesh weiterleiten",
            Fb2LiveRxAndockAktion.MeshLokalZustellen => "Mesh lokal zustellen",
            Fb2LiveRxAndockAktion.LinkBake => "Nachbarbake übernehmen",
            Fb2LiveRxAndockAktion.Ignorieren => "ignorieren",
            _ => aktion.ToString()
        };
    }

    /// <summary>
    /// The key covers both top-level ratings and every step and coupling point. A change in a
    /// single row's status, evidence or next action therefore triggers a full rebuild.
    /// </summary>
    private void AktualisiereFb2ZweiStationenLivePraxis(string quelle)
    {
        Fb2ZweiStationenLivePraxisLage lage = ErzeugeFb2ZweiStationenLivePraxisLage();
        Fb2ZweiStationenLivePraxisStatus status = Fb2ZweiStationenLivePraxis.Bewerte(lage);
        Fb2AppRxTxLiveBewertung kopplung = Fb2ZweiStationenLivePraxis.BewerteAppRxTxKopplung(ErzeugeFb2AppRxTxLiveLage());
        string schluessel = $"{status.Status}|{status.Detail}|{status.NaechsteAktion}|{kopplung.Status}|{kopplung.Detail}|{kopplung.NaechsteAktion}|{string.Join("|", status.Schritte.Select(schritt => $"{schritt.Nummer}:{schritt.Status}:{schritt.Nachweis}:{schritt.NaechsteAktion}"))}|{string.Join("|", kopplung.Punkte.Select(punkt => $"{punkt.Nummer}:{punkt.Status}:{punkt.Nachweis}:{punkt.NaechsteAktion}"))}";
        if (schluessel.Equals(_letzterFb2ZweiStationenLivePraxisSchluessel, StringComparison.Ordinal))
        {
            return;
        }

        _letzterFb2ZweiStationenLivePraxisSchluessel = schluessel;
        EinfachFb2ZweiStationenLiveStatus = $"{status.Status} {kopplung.Status} Quelle: {quelle}.";
        EinfachFb2ZweiStationenLiveDetail = $"{status.Detail} · {kopplung.Detail}";
        // While RX and TX are not coupled, the coupling's next action takes precedence, because
        // the two-station steps cannot progress before that.
        EinfachFb2ZweiStationenLiveNaechsteAktion = kopplung.IstGekoppelt
            ? status.NaechsteAktion
            : kopplung.NaechsteAktion;
        // Two-station steps are listed first, then coupling points prefixed with "K". For example,
        // coupling point 3 appears as "K3" next to step 3 in the same list.
        EinfachFb2ZweiStationenLiveSchritte.Clear();
        foreach (Fb2ZweiStationenLivePraxisSchritt schritt in status.Schritte)
        {
            EinfachFb2ZweiStationenLiveSchritte.Add(new Fb2ZweiStationenLiveSchrittZeile(schritt.Nummer, schritt.Name, schritt.Status, schritt.Nachweis, schritt.NaechsteAktion));
        }

        foreach (Fb2AppRxTxLivePunkt punkt in kopplung.Punkte)
        {
            EinfachFb2ZweiStationenLiveSchritte.Add(new Fb2ZweiStationenLiveSchrittZeile("K" + punkt.Nummer, punkt.Bereich, punkt.Status, punkt.Nachweis, punkt.NaechsteAktion));
        }
    }

    private Fb2ZweiStationenLivePraxisLage ErzeugeFb2ZweiStationenLivePraxisLage()
    {
        // The counterpart is the configured name if it is not blank. Otherwise it is the sender of
        // the last counterpart RX frame, and failing that the lead station call sign.
        string gegenstation = !string.IsNullOrWhiteSpace(Fb2MvpZweiStationenGegenstation)
            ? Fb2MvpZweiStationenGegenstation
            : _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Absender is { } absender ? absender : LeitstationRufzeichen;

        // TX counts as running if any of test TX, answer single shot, internal engine or operating
        // trial is active. A missing ACK/NACK binding yields false for both "confirmed" and
        // "locked". "Locked" means its status equals "Sperre", compared case-insensitively.
        return new Fb2ZweiStationenLivePraxisLage(
            EigenesRufzeichen,
            gegenstation,
            FrequenzAnzeige,
            BetriebsartAnzeige,
            ErmittleFb2ZweiStationenLiveModusName(),
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            PttAktiv,
            _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            _fb2MvpProduktiverTxBleibtGesperrt,
            _fb2MvpLetzterTestTxRahmen,
            _fb2MvpLetzterTestTxGesendetZeitpunkt,
            _fb2MvpLetzterGegenstationsRxRahmen,
            _fb2MvpLetzterGegenstationsRxZeitpunkt,
            _fb2MvpLetzterRueckmeldungRxRahmen,
            _fb2MvpLetzterRueckmeldungRxZeitpunkt,
            _fb2MvpLetzteAckNackAuftragsbindung?.AuftragsbindungBestaetigt ?? false,
            _fb2MvpLetzteAckNackAuftragsbindung?.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase) ?? false,
            EinfachFb2MeshAndockStatus);
    }

    private Fb2AppRxTxLiveLage ErzeugeFb2AppRxTxLiveLage()
    {
        // A queued job counts as FB2 only if its frame text is not blank and decodes with
        // Fb2RahmenCodec. Any stops at the first match, so not every job is decoded.
        bool sendewarteschlangeEnthaeltFb2 = Sendewarteschlange.Any(auftrag => !string.IsNullOrWhiteSpace(auftrag.RahmenText) && Fb2RahmenCodec.VersucheDekodieren(auftrag.RahmenText, out _, out _));
        // Planned or running automatic checks count as a TX process alongside active sends, so
        // coupling sees pending work too.
        bool txVorgangAktiv = SendemotorLaeuft
            || _sendemotorLaeuftIntern
            || _automatischerSendemotorGeplant
            || _automatischeSendemotorPruefungLaeuft
            || _fb2MvpTestTxLaeuft
            || _fb2MvpAntwortEinzelschussLaeuft;
        // DateTimeOffset.MinValue serves as "nothing actually sent yet". Either a recorded test
        // frame or a real send time counts as TX feedback.
        bool txRueckmeldungVorhanden = _fb2MvpLetzterTestTxRahmen is not null
            || _letzteTatsaechlicheSendung != DateTimeOffset.MinValue;
        bool rxRueckmeldungVorhanden = _fb2MvpLetzterRueckmeldungRxRahmen is not null
            || _fb2MvpLetzterGegenstationsRxRahmen is not null;
        // Characterisation needs audio input, continuous RX, the channel check and the FB1
        // listening window all on, and PTT off. Any single missing condition makes it false.
        bool actionLoopCharakterisierungBereit = AudioEingangAktiv
            && Fb2DauerRxAktiv
            && KanalFreiPruefungAktiv
            && Fb1HorchfensterAktiv
            && !PttAktiv;

        // The second argument combines the channel-free check with the listening window. It is
        // true only when both are active.
        return new Fb2AppRxTxLiveLage(
            AudioEingangAktiv,
            KanalFreiPruefungAktiv && Fb1HorchfensterAktiv,
            Fb2DauerRxAktiv,
            sendewarteschlangeEnthaeltFb2,
            txVorgangAktiv,
            PttAktiv,
            txRueckmeldungVorhanden,
            rxRueckmeldungVorhanden,
            actionLoopCharakterisierungBereit);
    }

    /// <summary>
    /// Priority order is the mode of the last test TX, then the selected lab mode, then the simple
    /// send mode, and "offen" when none of these exist.
    /// </summary>
    private string ErmittleFb2ZweiStationenLiveModusName()
    {
        if (_fb2MvpLetzterTestTxModus is { } modus)
        {
            return Fb2ModusKatalog.Hole(modus).AnzeigeName;
        }

        if (AusgewaehlterFb2LaborModus is not null)
        {
            return AusgewaehlterFb2LaborModus.Definition.AnzeigeName;
        }

        return ErmittleEinfachFb2Sendemodus()?.Definition.AnzeigeName ?? "offen";
    }

    /// <summary>
    /// The loopback modulates and demodulates internally with no radio transmission. It still feeds
    /// the received frame into the normal RX path.
    /// </summary>
    private void FuehreFb2LaborLoopbackAus(Fb2UebertragungsModus modus)
    {
        Fb2ModusDefinition modusDefinition = Fb2ModusKatalog.Hole(modus);
        // A blocked mode returns before the sequence counter moves, so rejected attempts consume
        // no sequence number.
        if (!PruefeFb2LaborModusErlaubt(modus, out string sperrmeldung))
        {
            Fb2LaborStatus = sperrmeldung;
            PaketStatus = sperrmeldung;
            AktualisiereFb2LaborUebersicht("Loopback", modus, meldung: sperrmeldung, naechsterSchritt: "Passendes FB2-Betriebsprofil wählen oder schmaleren Labormodus nutzen.");
            FuegeDiagnoseHinzu("FB2-Labor", "Sperre", sperrmeldung);
            return;
        }

        // The clamp keeps the counter within ushort range. Once 65535 is reached it stays there:
        // 65535 + 1 clamps back to 65535.
        _sequenz = Math.Clamp(_sequenz + 1, 0, 65535);
        ushort sequenznummer = (ushort)_sequenz;
        string text = $"FB2-Labor {modusDefinition.Kurzname}: {EigenesRufzeichen} prüft Rahmenkopf, MFSK und RX-Pfad.";
        Fb2LaborLoopbackErgebnis ergebnis = _fb2LaborUebertragung.FuehreTextLoopbackAus(EigenesRufzeichen, LeitstationRufzeichen, text, modus, sequenznummer);
        Fb2LaborStatus = ergebnis.Meldung;
        // The frame text is copied only when it is not blank, so a run that built no frame leaves
        // the previous frame in both fields.
        if (!string.IsNullOrWhiteSpace(ergebnis.RahmenText))
        {
            LetzterPaketRahmen = ergebnis.RahmenText;
            EmpfangsRahmenEingabe = ergebnis.RahmenText;
        }

        // Monitor entries are written before the success check, so failed runs also appear with
        // their sample, symbol and quality figures.
        FuegeAudioMonitorHinzu("Loopback", modusDefinition.Kurzname, $"{ergebnis.SampleAnzahl} Samples, {ergebnis.SymbolAnzahl} Symbole, Qualität {ergebnis.SignalQualitaet:P0}.");
        FuegePaketMonitorHinzu("TX", sequenznummer.ToString(), "FB2-Labor", $"{modusDefinition.AnzeigeName}, intern demoduliert, keine Funk-Aussendung.");
        // A run flagged successful but without a decoded frame is also treated as a failure,
        // because VerarbeiteFb2Rahmen needs the frame.
        if (!ergebnis.Erfolgreich || ergebnis.EmpfangenerRahmen is null)
        {
            PaketStatus = ergebnis.Meldung;
            AktualisiereFb2LaborUebersicht("Loopback", modus, sequenznummer, ergebnis.SignalQualitaet, ergebnis.DauerSekunden, ergebnis.Meldung, "Loopback erneut ausführen oder anderen Modus testen.");
            FuegeDiagnoseHinzu("FB2-Labor", "Fehler", ergebnis.Meldung);
            return;
        }

        // The source label carries the mode short name, so the RX path can tell lab frames apart
        // from on-air ones.
        VerarbeiteFb2Rahmen(ergebnis.EmpfangenerRahmen, ergebnis.RahmenText, "FB2-Labor " + modusDefinition.Kurzname);
        Fb2LaborStatus = ergebnis.Meldung + " RX-Pfad hat den FB2-Rahmen übernommen.";
        AktualisiereFb2LaborUebersicht("Loopback", modus, sequenznummer, ergebnis.SignalQualitaet, ergebnis.DauerSekunden, Fb2LaborStatus, "Für Audioausgabe Testaudio freigeben oder Audio-RX mit passendem Modus prüfen.");
        FuegeDiagnoseHinzu("FB2-Labor", "OK", Fb2LaborStatus);
    }

    /// <summary>
    /// The gates are checked in order: profile, release flag, selected output, then free channel.
    /// Playback happens only after all four pass.
    /// </summary>
    private async Task FuehreFb2TestaudioAus(Fb2UebertragungsModus modus)
    {
        Fb2ModusDefinition definition = Fb2ModusKatalog.Hole(modus);
        // These first two early returns sit outside the try block, so the finally block does not
        // run for them and the release flag keeps its value.
        if (!PruefeFb2LaborModusErlaubt(modus, out string sperrmeldung))
        {
            Fb2TestaudioStatus = sperrmeldung;
            AudioStatus = Fb2TestaudioStatus;
            AktualisiereFb2LaborUebersicht("TX-Audio", modus, meldung: Fb2TestaudioStatus, naechsterSchritt: "Passendes FB2-Betriebsprofil wählen oder schmaleren Testaudio-Modus nutzen.");
            FuegeDiagnoseHinzu("FB2-Testaudio", "Sperre", Fb2TestaudioStatus);
            return;
        }

        if (!Fb2TestaudioFreigegeben)
        {
            Fb2TestaudioStatus = $"FB2-Testaudio {definition.AnzeigeName} gesperrt: zuerst die Freigabe aktivieren.";
            AktualisiereFb2LaborUebersicht("TX-Audio", modus, meldung: Fb2TestaudioStatus, naechsterSchritt: "FB2-Testaudio freigeben und Audioausgang prüfen.");
            FuegeDiagnoseHinzu("FB2-Testaudio", "Sperre", Fb2TestaudioStatus);
            return;
        }

        // From here on every exit, including the returns for no output or a busy channel, passes
        // through finally and withdraws the release.
        try
        {
            if (AusgewaehlterAudioAusgang is null)
            {
                Fb2TestaudioStatus = "FB2-Testaudio gesperrt: kein Audioausgang ausgewählt.";
                AudioStatus = Fb2TestaudioStatus;
                AktualisiereFb2LaborUebersicht("TX-Audio", modus, meldung: Fb2TestaudioStatus, naechsterSchritt: "Audioausgang wählen und Testaudio erneut freigeben.");
                FuegeDiagnoseHinzu("FB2-Testaudio", "Sperre", Fb2TestaudioStatus);
                return;
            }

            // The sequence number is taken before the channel check, so a busy channel still uses
            // up a number.
            _sequenz = Math.Clamp(_sequenz + 1, 0, 65535);
            ushort sequenznummer = (ushort)_sequenz;
            string text = $"FB2-Testaudio {definition.Kurzname}: {EigenesRufzeichen} sendet Laborrahmen ohne PTT.";
            Fb2LaborSendung sendung = _fb2LaborUebertragung.ErzeugeTextSendung(EigenesRufzeichen, LeitstationRufzeichen, text, modus, sequenznummer);
            // The channel check receives a SendeAuftrag carrying this frame's text and sequence
            // number. The method awaits the check before any audio is played.
            KanalPruefungErgebnis kanalpruefung = await PruefeKanalFreiVorSendungAsync(new SendeAuftrag(
                "FB2-Testaudio",
                LeitstationRufzeichen,
                $"{definition.Kurzname} Sequenz {sequenznummer}",
                "Prüfung",
                sendung.Rahmen.RahmenText,
                false,
                sequenznummer));
            if (!kanalpruefung.Frei)
            {
                Fb2TestaudioStatus = "FB2-Testaudio gesperrt: " + kanalpruefung.Meldung;
                AudioStatus = Fb2TestaudioStatus;
                AktualisiereFb2LaborUebersicht("TX-Audio", modus, sequenznummer, dauerSekunden: sendung.DauerSekunden, meldung: Fb2TestaudioStatus, naechsterSchritt: "Warten bis Kanal frei ist, dann Testaudio erneut freigeben.");
                FuegeDiagnoseHinzu("FB2-Testaudio", "Sperre", Fb2TestaudioStatus);
                return;
            }

            LetzterPaketRahmen = sendung.Rahmen.RahmenText;
            EmpfangsRahmenEingabe = sendung.Rahmen.RahmenText;
            // The RX expectation is set before playback so that the looped-back audio can be
            // matched against this frame.
            SetzeFb2LaborRxErwartung(sendung);
            PaketStatus = $"FB2-Testaudio vorbereitet: {definition.AnzeigeName}, Sequenz {sequenznummer}, {sendung.Rahmen.RahmenText.Length} Zeichen.";
            Fb2TestaudioStatus = $"FB2-Testaudio läuft: {definition.AnzeigeName}, {sendung.DauerSekunden:0.0} s über {AusgewaehlterAudioAusgang.Name}, ohne PTT.";
            AudioStatus = Fb2TestaudioStatus;
            AktualisiereFb2LaborUebersicht(
                "TX-Audio",
                modus,
                sequenznummer,
                dauerSekunden: sendung.DauerSekunden,
                meldung: Fb2TestaudioStatus,
                naechsterSchritt: BeschreibeFb2LaborRxErwartung() + " Audioeingang puffern und passenden FB2-RX starten.");
            FuegeAudioMonitorHinzu("FB2-Testaudio", definition.Kurzname, $"{sendung.SampleAnzahl} Samples, {sendung.DauerSekunden:0.0} s, ohne PTT.");
            FuegePaketMonitorHinzu("TX", sequenznummer.ToString(), "FB2-Testaudio", "Kanal geprüft, Audioausgabe ohne PTT: " + definition.AnzeigeName + ".");
            FuegeDiagnoseHinzu("FB2-Testaudio", "TX-Audio", Fb2TestaudioStatus);

            // The local-output fields are set only after playback returns without an exception. On
            // an exception only the error-free flag is cleared, and the other fields keep earlier
            // values.
            await _audioDienst.SpieleSamplesAsync(AusgewaehlterAudioAusgang.Nummer, sendung.Samples);
            _fb2MvpLokaleAudioausgabeAusgefuehrt = true;
            _fb2MvpLokaleAudioausgabeFehlerfrei = true;
            _fb2MvpLokaleAudioausgabeSamples = sendung.SampleAnzahl;
            _fb2MvpLokaleAudioausgabeDauerSekunden = sendung.DauerSekunden;
            Fb2TestaudioStatus = $"FB2-Testaudio beendet: {definition.AnzeigeName}, Sequenz {sequenznummer}. Freigabe wurde zurückgenommen.";
            AudioStatus = Fb2TestaudioStatus;
            AktualisiereFb2LaborUebersicht(
                "TX-Audio",
                modus,
                sequenznummer,
                dauerSekunden: sendung.DauerSekunden,
                meldung: Fb2TestaudioStatus,
                naechsterSchritt: BeschreibeFb2LaborRxErwartung() + " Audioeingang aktiv lassen und RX auswerten.");
            FuegeAudioMonitorHinzu("FB2-Testaudio", "Ende", Fb2TestaudioStatus);
        }
        catch (Exception ausnahme)
        {
            _fb2MvpLokaleAudioausgabeFehlerfrei = false;
            Fb2TestaudioStatus = "FB2-Testaudio fehlgeschlagen: " + ausnahme.Message;
            AudioStatus = Fb2TestaudioStatus;
            AktualisiereFb2LaborUebersicht("TX-Audio", modus, meldung: Fb2TestaudioStatus, naechsterSchritt: "Audioausgang und Freigabe prüfen, danach erneut versuchen.");
            FuegeDiagnoseHinzu("FB2-Testaudio", "Fehler", ausnahme.Message);
            FuegeAudioMonitorHinzu("FB2-Testaudio", "Fehler", ausnahme.Message);
        }
        finally
        {
            // The release is withdrawn on every exit from the try block, so each playback needs a
            // fresh release.
            Fb2TestaudioFreigegeben = false;
        }
    }

    private double[] ErzeugeFb2AudioRxSnapshot()
    {
        // Example: LiveRxPufferSekunden of 90 clamps to 60, giving 2,880,000 samples. With
        // 1,000,000 buffered, startindex is 0 and the whole buffer is returned.
        int maximaleSamples = 48000 * Math.Clamp(LiveRxPufferSekunden, 5, 60);
        int startindex = Math.Max(0, _liveRxSamples.Count - maximaleSamples);
        return _liveRxSamples.Skip(startindex).ToArray();
    }

    private double[] ErzeugeFb2DauerRxSnapshot()
    {
        // The window is also capped by the continuous-RX evaluation limit. For example, a buffer
        // setting of 30 seconds with a limit of 12 gives a 12-second window.
        int fensterSekunden = Math.Min(Math.Clamp(LiveRxPufferSekunden, 5, 60), Fb2DauerRxMaxAuswertefensterSekunden);
        return AudioPufferPruefung.ErzeugeLetztesFenster(_liveRxSamples, 48000, fensterSekunden);
    }

    private Fb2SchmalbandAudioRxKandidatenQuelle ErzeugeFb2SchmalbandAudioRxKandidatenQuelle()
    {
        // Only the sample count, capped at the buffer maximum, and the input state reach the
        // candidate source; the samples themselves are not passed.
        int maximaleSamples = 48000 * Math.Clamp(LiveRxPufferSekunden, 5, 60);
        return Fb2SchmalbandAudioRxKandidatenQuelleCodec.ErzeugeQuelle(
            Math.Min(_liveRxSamples.Count, maximaleSamples),
            48000,
            AudioEingangAktiv,
            "SB-R-Eingangspuffer");
    }

    private Fb2SchmalbandAudioRxTestAufzeichnung ErzeugeFb2SchmalbandAudioRxTestAufzeichnung(Fb2SchmalbandSamplePlan samplePlan)
    {
        int maximaleSamples = 48000 * Math.Clamp(LiveRxPufferSekunden, 5, 60);
        // The needed buffer is the plan's total samples plus one second at the plan rate, and at
        // least one second. For example, at 48000 Hz with 96000 total samples it is 144000, then
        // capped by maximaleSamples, which is always computed at 48000.
        int benoetigterPuffer = Math.Max(samplePlan.AbtastrateHz, samplePlan.GesamtSamples + samplePlan.AbtastrateHz);
        int fensterSamples = Math.Min(maximaleSamples, benoetigterPuffer);
        int startindex = Math.Max(0, _liveRxSamples.Count - fensterSamples);
        return Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeAufzeichnung(
            _liveRxSamples.Skip(startindex).ToArray(),
            samplePlan.AbtastrateHz,
            AudioEingangAktiv,
            "SB-R-Eingangspuffer");
    }

    private IReadOnlyList<Fb2UebertragungsModus> ErmittleFb2LaborSuchModi()
    {
        Fb2Betriebsprofil profil = ErmittleFb2Betriebsprofil();
        // Search modes are limited to those the current operating profile allows and ordered from
        // the lowest raw bit rate up. If none remain, the caller falls back to robust 2-FSK.
        return UnterstuetzteFb2AudioModi
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, modus))
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
    }

    /// <summary>
    /// A selected lab mode wins. Otherwise the lab mode list is refreshed, which may set a
    /// selection; failing that, the first allowed search mode (the lowest bit rate) is used, then
    /// ZweiFskRobust.
    /// </summary>
    private Fb2UebertragungsModus ErmittleAusgewaehltenFb2LaborModus()
    {
        if (AusgewaehlterFb2LaborModus is not null)
        {
            return AusgewaehlterFb2LaborModus.Modus;
        }

        AktualisiereFb2LaborModi();
        return AusgewaehlterFb2LaborModus?.Modus ?? ErmittleFb2LaborSuchModi().FirstOrDefault(Fb2UebertragungsModus.ZweiFskRobust);
    }
}
