/*
 * Turns a diagnostic FB2 MVP audio test into a chain of four stage records: coupling of captured
 * audio to RX detection, a loopback artefact, a guided test run, and device check preparation.
 * Each stage takes the previous stage's record plus its own flags, so the stages must be built in
 * that order. Each derives a readiness flag, a status of "Sperre", "OK" or "Warnung", a
 * fixed-order list of check points, a summary, a one-line trace and a next action. Every stage has
 * a paired method that flattens its record into a report section.
 */
using System;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Judges whether the captured audio fed a clean FB2 frame detection, and builds the first
    /// stage record from the capture record and the symbol counts.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung ErzeugeFolgebelegFb2MvpCaptureRxKopplung(
        FunkbrueckeBetaFolgebelegFb2MvpAudioeingangErfassung erfassung,
        bool fb2RahmenAusCaptureErkannt,
        int symboltreffer,
        int symbolabweichungen)
    {
        // Readiness needs all five conditions: a ready capture, a detected frame, at least one
        // symbol hit, zero deviations, and IstSperre returning false for the capture status. For
        // example, 40 hits with 1 deviation is not ready.
        var captureRxBereit = erfassung.CaptureBereit
            && fb2RahmenAusCaptureErkannt
            && symboltreffer > 0
            && symbolabweichungen == 0
            && !IstSperre(erfassung.Status);
        // A negative upstream block count is clamped to 0, so only a positive count can produce
        // "Sperre".
        var blockierendePunkte = erfassung.BlockierendePunkte > 0 ? erfassung.BlockierendePunkte : 0;
        // Block count is checked before readiness, so "Sperre" wins even when every other
        // condition holds. Without blocks, the status is "OK" when ready and "Warnung" otherwise.
        var status = blockierendePunkte > 0 ? "Sperre" : captureRxBereit ? "OK" : "Warnung";
        // Quality is the share of hits left after subtracting deviations, clamped to 0–100. For
        // example, 40 hits and 2 deviations give 38*100/40 = 95.0. 10 hits and 15 deviations give
        // -50, which clamps to 0.0. Negative deviations count as 0, and zero or negative hits give
        // 0.0 without dividing.
        var qualitaetProzent = symboltreffer <= 0 ? 0.0 : Math.Clamp((symboltreffer - Math.Max(0, symbolabweichungen)) * 100.0 / symboltreffer, 0.0, 100.0);
        // The RX identifier depends only on the capture identifier and the two counts, not on the
        // frame flag. "X4" prints at least four uppercase hex digits, so 0x1A3 becomes "01A3".
        var rxKennung = "FB2-MVP-CRX-" + BerechneFb2MvpFolgePruefsumme(
            "CRX-ID",
            erfassung.CaptureKennung,
            symboltreffer.ToString(System.Globalization.CultureInfo.InvariantCulture),
            symbolabweichungen.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
        // Unlike the identifier, this checksum also covers the capture checksum and whether a
        // frame was seen. Changing only the frame flag therefore keeps the identifier but changes
        // the checksum.
        var rxPruefsumme = BerechneFb2MvpFolgePruefsumme(
            "CRX",
            erfassung.CaptureKennung,
            erfassung.CapturePruefsumme.ToString("X4", System.Globalization.CultureInfo.InvariantCulture),
            fb2RahmenAusCaptureErkannt ? "FB2" : "kein-FB2",
            symboltreffer.ToString(System.Globalization.CultureInfo.InvariantCulture),
            symbolabweichungen.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Points are numbered 1–4 in fixed order. Point 4 is always "OK" with constant texts,
        // whatever the inputs.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt(1, "Capture-Grundlage", erfassung.CaptureBereit ? "OK" : "Warnung", erfassung.Kurzfassung, "RX-Erkennung darf nur echte Capture-Samples bewerten.", erfassung.CaptureBereit ? "Capture an RX auswerten." : erfassung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt(2, "FB2-Rahmen", fb2RahmenAusCaptureErkannt ? "OK" : "Warnung", fb2RahmenAusCaptureErkannt ? "Ein FB2-Rahmen wurde aus Capture-Daten erkannt." : "Noch kein FB2-Rahmen aus Capture-Daten erkannt.", "RX-Pegel oder angenommener Loopback reichen nicht.", fb2RahmenAusCaptureErkannt ? "Rahmenqualität bewerten." : "Capture-RX erneut mit bekanntem lokalen FB2-Testaudio ausführen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt(3, "Symbolqualität", symboltreffer > 0 && symbolabweichungen == 0 ? "OK" : "Warnung", $"Symboltreffer {symboltreffer}, Abweichungen {symbolabweichungen}, Qualität {qualitaetProzent:0.0} %.", "Qualität bleibt Diagnose, keine Produktivfreigabe.", symboltreffer > 0 && symbolabweichungen == 0 ? "Artefaktablage vorbereiten." : "Symbolfenster und Capture-Kette nacharbeiten."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplungspunkt(4, "Produktivgrenze", "OK", "Capture-RX bleibt reine Diagnose.", "Kein produktiver FB2-RX/TX.", "FB2-TX weiter gesperrt lassen.")
        };
        // The summary, trace line and next action all branch on the already computed status
        // string. On "Sperre", the next action falls back to the capture record's own next action.
        var kurzfassung = status == "OK" ? $"FB2-MVP-Capture-RX-Kopplung: FB2-Rahmen aus echten Capture-Daten erkannt, Qualität {qualitaetProzent:0.0} %." : status == "Warnung" ? "FB2-MVP-Capture-RX-Kopplung: Capture vorhanden, FB2-Rahmen oder Symbolqualität fehlen noch." : "FB2-MVP-Capture-RX-Kopplung: Capture-Grundlage blockiert.";
        var kopplungszeile = $"FB2-MVP-Capture-RX-Kopplung · Status {status} · RX {rxKennung} · Capture {erfassung.CaptureKennung} · Samples {erfassung.ErfassteSamples} · Rahmen {(fb2RahmenAusCaptureErkannt ? "ja" : "nein")} · Treffer {symboltreffer} · Abweichungen {symbolabweichungen} · Qualität {qualitaetProzent:0.0} % · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK" ? "Capture-RX-Lauf als JSON/WAV-Artefakt speicherbar machen." : status == "Warnung" ? "Capture-RX mit echten Samples wiederholen und Symbolabweichungen beseitigen." : erfassung.NaechsteAktion;
        // The record stores hit and deviation counts clamped to at least 0, while the texts above
        // show the raw values. The point count is taken from the array length, so adding a point
        // keeps it in step.
        return new FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung(status, captureRxBereit, fb2RahmenAusCaptureErkannt, true, true, erfassung.CaptureKennung, rxKennung, erfassung.ErfassteSamples, Math.Max(0, symboltreffer), Math.Max(0, symbolabweichungen), qualitaetProzent, rxPruefsumme, punkte.Length, blockierendePunkte, kurzfassung, kopplungszeile, naechsteAktion, punkte);
    }

    /// <summary>
    /// Flattens a coupling record into a report section with a fixed title.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpCaptureRxKopplungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung kopplung)
    {
        // Each point renders as a two-digit number, area and status, then evidence and release
        // text, with points joined by " · ". Point 3 starts with "03".
        var punkte = string.Join(" · ", kopplung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Capture-RX-Kopplung",
            kopplung.Status,
            kopplung.Kurzfassung,
            kopplung.Kopplungszeile + " · " + punkte,
            kopplung.NaechsteAktion);
    }

    /// <summary>
    /// Second stage: checks whether the RX run was stored as JSON and WAV files that reload with a
    /// valid checksum.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt ErzeugeFolgebelegFb2MvpLoopbackArtefakt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureRxKopplung kopplung,
        bool jsonArtefaktVorhanden,
        bool wavArtefaktVorhanden,
        bool wiederLadbar,
        bool pruefsummeGueltig)
    {
        // The artefact store is only ready if the upstream RX coupling was ready, so a failed
        // coupling can never yield an "OK" artefact.
        var artefaktAblageBereit = kopplung.CaptureRxBereit && jsonArtefaktVorhanden && wavArtefaktVorhanden && wiederLadbar && pruefsummeGueltig;
        // The upstream block count is copied unchanged, so a "Sperre" in the coupling stage
        // carries into this stage and all later ones.
        var blockierendePunkte = kopplung.BlockierendePunkte > 0 ? kopplung.BlockierendePunkte : 0;
        var status = blockierendePunkte > 0 ? "Sperre" : artefaktAblageBereit ? "OK" : "Warnung";
        // The artefact identifier comes only from the RX identifier and RX checksum. The JSON and
        // WAV file names therefore stay the same while the four file flags change.
        var artefaktKennung = "FB2-MVP-ART-" + BerechneFb2MvpFolgePruefsumme("ART-ID", kopplung.RxKennung, kopplung.RxPruefsumme.ToString("X4", System.Globalization.CultureInfo.InvariantCulture)).ToString("X4", System.Globalization.CultureInfo.InvariantCulture);
        var jsonDateiname = artefaktKennung + ".json";
        var wavDateiname = artefaktKennung + ".wav";
        // This checksum folds in all four flags as words, so it changes whenever any of them
        // changes. It is only printed when the checksum flag is true.
        var artefaktPruefsumme = BerechneFb2MvpFolgePruefsumme("ART", kopplung.RxKennung, kopplung.CaptureKennung, jsonArtefaktVorhanden ? "json" : "kein-json", wavArtefaktVorhanden ? "wav" : "kein-wav", wiederLadbar ? "ladbar" : "nicht-ladbar", pruefsummeGueltig ? "crc-ok" : "crc-offen");
        // Point 3 shows the artefact checksum only when reloading and checksum are both confirmed.
        // Point 4 is fixed at "OK".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt(1, "Capture-RX", kopplung.CaptureRxBereit ? "OK" : "Warnung", kopplung.Kurzfassung, "Nur erfolgreiche lokale Capture-RX-Läufe werden als Artefakt freigegeben.", kopplung.CaptureRxBereit ? "Artefakte schreiben." : kopplung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt(2, "JSON/WAV", jsonArtefaktVorhanden && wavArtefaktVorhanden ? "OK" : "Warnung", $"JSON {(jsonArtefaktVorhanden ? jsonDateiname : "fehlt")}, WAV {(wavArtefaktVorhanden ? wavDateiname : "fehlt")}.", "Artefakte bleiben lokale Nachweise.", jsonArtefaktVorhanden && wavArtefaktVorhanden ? "Wiederladen prüfen." : "JSON- und WAV-Ablage erzeugen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt(3, "Wiederanalyse", wiederLadbar && pruefsummeGueltig ? "OK" : "Warnung", wiederLadbar && pruefsummeGueltig ? $"Artefakt CRC {artefaktPruefsumme:X4} ist wiederladbar." : "Wiederladen oder Prüfsumme ist noch offen.", "Reproduzierbarkeit ist Pflicht vor Geräteprüfung.", wiederLadbar && pruefsummeGueltig ? "Geführten Testlauf schärfen." : "Artefakt erneut laden und Prüfsumme vergleichen."),
            new FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefaktpunkt(4, "Produktivgrenze", "OK", "Artefaktablage öffnet keinen Funkpfad.", "Keine PTT, kein Mesh-FB2, kein produktiver TX.", "Produktivgrenze beibehalten.")
        };
        var kurzfassung = status == "OK" ? $"FB2-MVP-Loopback-Artefakt: JSON/WAV für {kopplung.RxKennung} wiederladbar und prüfsummengesichert." : status == "Warnung" ? "FB2-MVP-Loopback-Artefakt: Ablage vorbereitet, JSON/WAV oder Wiederanalyse fehlen noch." : "FB2-MVP-Loopback-Artefakt: Capture-RX-Grundlage blockiert.";
        // Missing files are shown as "fehlt" instead of their would-be names. The CRC appears as
        // "offen" unless pruefsummeGueltig is true.
        var artefaktzeile = $"FB2-MVP-Loopback-Artefakt · Status {status} · Artefakt {artefaktKennung} · JSON {(jsonArtefaktVorhanden ? jsonDateiname : "fehlt")} · WAV {(wavArtefaktVorhanden ? wavDateiname : "fehlt")} · ladbar {(wiederLadbar ? "ja" : "nein")} · CRC {(pruefsummeGueltig ? artefaktPruefsumme.ToString("X4", System.Globalization.CultureInfo.InvariantCulture) : "offen")} · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK" ? "Artefakt in den geführten FB2-MVP-Testlauf übernehmen." : status == "Warnung" ? "JSON/WAV-Ablage erzeugen, wieder laden und Prüfsumme vergleichen." : kopplung.NaechsteAktion;
        // The file names are stored even when the files are not present, because they are derived
        // from the identifier alone.
        return new FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt(status, artefaktAblageBereit, jsonArtefaktVorhanden, wavArtefaktVorhanden, wiederLadbar, pruefsummeGueltig, true, artefaktKennung, kopplung.CaptureKennung, jsonDateiname, wavDateiname, artefaktPruefsumme, punkte.Length, blockierendePunkte, kurzfassung, artefaktzeile, naechsteAktion, punkte);
    }

    /// <summary>
    /// Flattens an artefact record into a report section, in the same point format as the coupling
    /// section.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpLoopbackArtefaktBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt artefakt)
    {
        var punkte = string.Join(" · ", artefakt.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Loopback-Artefakt",
            artefakt.Status,
            artefakt.Kurzfassung,
            artefakt.Artefaktzeile + " · " + punkte,
            artefakt.NaechsteAktion);
    }

    /// <summary>
    /// Third stage: combines the artefact record with six manual step confirmations into a guided
    /// test run record.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf ErzeugeFolgebelegFb2MvpGefuehrterTestlauf(
        FunkbrueckeBetaFolgebelegFb2MvpLoopbackArtefakt artefakt,
        bool sicherheitscheckErledigt,
        bool lokaleAudioausgabeErledigt,
        bool audioeingangErledigt,
        bool rxErkennungErledigt,
        bool ampelBewertet,
        bool exportNachweisBereit)
    {
        // Every step plus a ready artefact store is required. One unchecked step, such as a
        // missing export, leaves the run at "Warnung".
        var ablaufBereit = artefakt.ArtefaktAblageBereit
            && sicherheitscheckErledigt
            && lokaleAudioausgabeErledigt
            && audioeingangErledigt
            && rxErkennungErledigt
            && ampelBewertet
            && exportNachweisBereit;
        // The block count again comes from the upstream record and is never raised here, so this
        // stage alone cannot cause "Sperre".
        var blockierendePunkte = artefakt.BlockierendePunkte > 0 ? artefakt.BlockierendePunkte : 0;
        var status = blockierendePunkte > 0 ? "Sperre" : ablaufBereit ? "OK" : "Warnung";
        // Five points here. The ampelBewertet flag has no point of its own and only affects
        // readiness and the trace line. Point 5 is fixed at "OK".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(1, "Sicherheitscheck", sicherheitscheckErledigt ? "OK" : "Warnung", sicherheitscheckErledigt ? "Sperren, Not-Aus und Produktivgrenze sind geprüft." : "Sicherheitscheck ist noch offen.", "Ohne Sicherheitscheck keine weitere Testführung.", sicherheitscheckErledigt ? "Zur lokalen Ausgabe führen." : "Sicherheitscheck zuerst abhaken."),
            new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(2, "Lokale Audioausgabe", lokaleAudioausgabeErledigt ? "OK" : "Warnung", lokaleAudioausgabeErledigt ? "Lokale Ausgabe ohne PTT ist erledigt." : "Lokale Ausgabe ist noch nicht erledigt.", "Nur lokaler Audiopfad.", lokaleAudioausgabeErledigt ? "Audioeingang erfassen." : "Lokale Ausgabe bewusst starten und belegen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(3, "Audioeingang/RX", audioeingangErledigt && rxErkennungErledigt ? "OK" : "Warnung", $"Audioeingang {(audioeingangErledigt ? "erledigt" : "offen")}, RX {(rxErkennungErledigt ? "erledigt" : "offen")}.", "RX muss aus Capture-Daten kommen.", audioeingangErledigt && rxErkennungErledigt ? "Ampel bewerten." : "Capture-RX-Kette vervollständigen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(4, "Artefakt/Export", artefakt.ArtefaktAblageBereit && exportNachweisBereit ? "OK" : "Warnung", $"Artefakt {artefakt.ArtefaktKennung}, Export {(exportNachweisBereit ? "bereit" : "offen")}.", "Ohne Export kein abgabefähiger Testlauf.", artefakt.ArtefaktAblageBereit && exportNachweisBereit ? "Geräteprüfung vorbereiten." : "Artefakt und Export vervollständigen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlaufpunkt(5, "PTT/Produktivgrenze", "OK", "PTT und produktiver FB2-TX bleiben gesperrt.", "Der Testlauf ist lokal geführt.", "Keine automatische Aussendung auslösen.")
        };
        var kurzfassung = status == "OK" ? "FB2-MVP-Geführter Testlauf: Sicherheitscheck, lokale Ausgabe, Capture-RX, Ampel, Artefakt und Export sind geschlossen." : status == "Warnung" ? "FB2-MVP-Geführter Testlauf: Ablauf sichtbar, einzelne Handgriffe oder Exportnachweise fehlen noch." : "FB2-MVP-Geführter Testlauf: vorgelagerter Beleg blockiert.";
        var ablaufzeile = $"FB2-MVP-Geführter Testlauf · Status {status} · Sicherheitscheck {(sicherheitscheckErledigt ? "ja" : "nein")} · Ausgabe {(lokaleAudioausgabeErledigt ? "ja" : "nein")} · Eingang {(audioeingangErledigt ? "ja" : "nein")} · RX {(rxErkennungErledigt ? "ja" : "nein")} · Ampel {(ampelBewertet ? "ja" : "nein")} · Export {(exportNachweisBereit ? "ja" : "nein")} · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK" ? "Erste Geräteprüfung vorbereiten, weiterhin ohne HF-Aussendung." : status == "Warnung" ? "Offene Handgriffe im geführten Ablauf abschließen." : artefakt.NaechsteAktion;
        // Unlike the earlier stages, no checksum or identifier is derived here. The record carries
        // the step flags through for the next stage's AblaufBereit check.
        return new FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf(status, ablaufBereit, sicherheitscheckErledigt, lokaleAudioausgabeErledigt, audioeingangErledigt, rxErkennungErledigt, ampelBewertet, exportNachweisBereit, true, true, punkte.Length, blockierendePunkte, kurzfassung, ablaufzeile, naechsteAktion, punkte);
    }

    /// <summary>
    /// Flattens a guided test run record into a report section, in the same point format.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpGefuehrterTestlaufBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf testlauf)
    {
        var punkte = string.Join(" · ", testlauf.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Geführter-Testlauf",
            testlauf.Status,
            testlauf.Kurzfassung,
            testlauf.Ablaufzeile + " · " + punkte,
            testlauf.NaechsteAktion);
    }

    /// <summary>
    /// Final stage: records which audio devices were chosen and whether CAT was detected, on top of
    /// a completed guided run.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung ErzeugeFolgebelegFb2MvpGeraetepruefungVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpGefuehrterTestlauf testlauf,
        bool audioAusgangGewaehlt,
        bool audioEingangGewaehlt,
        bool catVerbindungErkannt,
        string audioAusgang,
        string audioEingang)
    {
        // CAT detection is left out of readiness, so audio-only preparation can count as prepared.
        var vorbereitungBereit = testlauf.AblaufBereit && audioAusgangGewaehlt && audioEingangGewaehlt;
        var blockierendePunkte = testlauf.BlockierendePunkte > 0 ? testlauf.BlockierendePunkte : 0;
        // A missing CAT keeps the status at "Warnung" even when preparation is ready. For example,
        // with a ready run, both audio devices chosen and no CAT, readiness is true but the status
        // is "Warnung".
        var status = blockierendePunkte > 0 ? "Sperre" : vorbereitungBereit ? (catVerbindungErkannt ? "OK" : "Warnung") : "Warnung";
        // Null, empty or whitespace-only names become "nicht gewählt", and other names are
        // trimmed, so " Line Out " becomes "Line Out". The chosen flags are separate from these
        // strings.
        var ausgang = string.IsNullOrWhiteSpace(audioAusgang) ? "nicht gewählt" : audioAusgang.Trim();
        var eingang = string.IsNullOrWhiteSpace(audioEingang) ? "nicht gewählt" : audioEingang.Trim();
        var catZeile = catVerbindungErkannt ? "CAT erkannt" : "CAT noch offen";
        // Points 1 and 2 take their status from the chosen flags, not from the name strings. A
        // true flag with an empty name therefore shows "OK" next to "nicht gewählt". Point 4 is
        // fixed at "OK".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungspunkt(1, "Audioausgang", audioAusgangGewaehlt ? "OK" : "Warnung", "Audioausgang " + ausgang + ".", "Nur Audiogeräteprüfung, keine PTT.", audioAusgangGewaehlt ? "Ausgang im Gerätecheck verwenden." : "FT-991A-/Soundkarten-Ausgang wählen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungspunkt(2, "Audioeingang", audioEingangGewaehlt ? "OK" : "Warnung", "Audioeingang " + eingang + ".", "Nur RX-/Capture-Pfad.", audioEingangGewaehlt ? "Eingang im Gerätecheck verwenden." : "FT-991A-/Soundkarten-Eingang wählen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungspunkt(3, "CAT", catVerbindungErkannt ? "OK" : "Warnung", catZeile, "CAT darf lesen/prüfen, aber keine PTT öffnen.", catVerbindungErkannt ? "CAT-Status protokollieren." : "CAT später ergänzen; Audioprüfung bleibt vorbereitbar."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungspunkt(4, "HF/PTT", "OK", "PTT, HF-Ausgang und produktiver FB2-TX bleiben gesperrt.", "TRX wird zunächst nur als Audiogerät betrachtet.", "Geräteprüfung ohne Aussendung durchführen.")
        };
        var kurzfassung = status == "OK" ? "FB2-MVP-Geräteprüfung: Audioausgang, Audioeingang und CAT sind vorbereitet; HF und PTT bleiben gesperrt." : status == "Warnung" ? "FB2-MVP-Geräteprüfung: vorbereitet, aber Audio- oder CAT-Nachweis ist noch unvollständig." : "FB2-MVP-Geräteprüfung: geführter Testlauf blockiert.";
        var geraetezeile = $"FB2-MVP-Geräteprüfung-Vorbereitung · Status {status} · Ausgang {ausgang} · Eingang {eingang} · {catZeile} · PTT gesperrt ja · HF-Ausgang gesperrt ja · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK" ? "Kontrollierte Funknähe vorbereiten, aber Sendeauftrag weiterhin gesperrt lassen." : status == "Warnung" ? "Audioausgang, Audioeingang und CAT-Status vervollständigen." : testlauf.NaechsteAktion;
        // The trimmed or placeholder names are stored instead of the raw arguments.
        return new FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung(status, vorbereitungBereit, audioAusgangGewaehlt, audioEingangGewaehlt, catVerbindungErkannt, true, true, true, ausgang, eingang, catZeile, punkte.Length, blockierendePunkte, kurzfassung, geraetezeile, naechsteAktion, punkte);
    }

    /// <summary>
    /// Flattens a device check record into a report section, in the same point format as the other
    /// three stages.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpGeraetepruefungVorbereitungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung geraete)
    {
        var punkte = string.Join(" · ", geraete.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Geräteprüfung-Vorbereitung",
            geraete.Status,
            geraete.Kurzfassung,
            geraete.Geraetezeile + " · " + punkte,
            geraete.NaechsteAktion);
    }
}
