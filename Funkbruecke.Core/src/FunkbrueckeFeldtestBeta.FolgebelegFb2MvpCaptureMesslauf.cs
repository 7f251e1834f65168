/*
 * Builds the report records for four consecutive FB2-MVP follow-up stages: radio-proximity
 * preparation, a local capture measurement run, saving that capture as WAV, and RX re-analysis of
 * the saved WAV. Each Erzeuge… builder takes the previous stage's record plus caller-supplied
 * flags and counts, clamps and normalises them, and derives a status of "Sperre", "Warnung" or
 * "OK". It then returns a record with fixed check points, a summary, a one-line detail string and
 * a next action. The stages must be called in order, because each one reads the previous record's
 * readiness flag, blocking count, summary and next action. Each …BerichtAbschnitt method flattens
 * one record into a report section.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Combines the device-check result with four rule flags into the proximity-preparation record;
    /// its Status, FrequenzFreiRegelAktiv, BlockierendePunkte, Funknaehezeile and NaechsteAktion
    /// are what the capture stage reads next.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung ErzeugeFolgebelegFb2MvpFunknaeheVorbereitung(
        FunkbrueckeBetaFolgebelegFb2MvpGeraetepruefungVorbereitung geraete,
        bool vorTxFb1HorchfensterGeplant,
        bool frequenzFreiRegelAktiv,
        bool gueltigerFb1RahmenBlockiert,
        bool testleitungErforderlich)
    {
        // Readiness requires the device check to be ready and all four rule flags to be true; a
        // single false input makes bereit false.
        var bereit = geraete.GeraetepruefungBereit &&
                     vorTxFb1HorchfensterGeplant &&
                     frequenzFreiRegelAktiv &&
                     gueltigerFb1RahmenBlockiert &&
                     testleitungErforderlich;
        // Negative blocking counts from the device check are clamped to 0. The count comes only
        // from the device check, so a point below showing "Sperre" does not raise it.
        var blockierend = geraete.BlockierendePunkte > 0 ? geraete.BlockierendePunkte : 0;
        // Only a positive blocking count gives "Sperre". Both outcomes of bereit give "Warnung",
        // so this stage never reports "OK"; the capture stage only asks whether the status is a
        // Sperre.
        var status = blockierend > 0 ? "Sperre" : bereit ? "Warnung" : "Warnung";
        // Four fixed points in a fixed order. Points 1 to 3 take their status from the flags, and
        // point 4 is always "OK" because it only records that sending stays locked.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt(
                1,
                "Vor-TX-Horchfenster",
                vorTxFb1HorchfensterGeplant && frequenzFreiRegelAktiv ? "OK" : "Warnung",
                vorTxFb1HorchfensterGeplant
                    ? "Vor jeder späteren Aussendung ist ein FB1-Horchfenster geplant."
                    : "Vor-TX-Horchfenster ist noch nicht geplant.",
                "Frequenz frei wird über gültige FB1-Rahmen bewertet, nicht über RX-Pegel.",
                vorTxFb1HorchfensterGeplant ? "Horchfenster im Funknäheplan führen." : "Horchfensterregel ergänzen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt(
                2,
                "FB1-Belegung",
                gueltigerFb1RahmenBlockiert ? "OK" : "Sperre",
                gueltigerFb1RahmenBlockiert
                    ? "Ein gültiger FB1-Rahmen blockiert spätere FB2-Funknähe."
                    : "FB1-Belegungsregel ist nicht bestätigt.",
                "RX-Pegel allein ist nicht ausschlaggebend.",
                gueltigerFb1RahmenBlockiert ? "Regel in Geräte-/Feldtest behalten." : "FB1-Rahmenregel zuerst festlegen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt(
                3,
                "Testleitung",
                testleitungErforderlich ? "OK" : "Warnung",
                testleitungErforderlich
                    ? "Beaufsichtigte Testleitung ist Pflicht."
                    : "Testleitung ist noch nicht als Pflicht geführt.",
                "Keine Funknähe ohne bewusste menschliche Freigabe.",
                testleitungErforderlich ? "Testleitungsfreigabe später separat erfassen." : "Testleitungsregel ergänzen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitungspunkt(
                4,
                "Sendeauftrag",
                "OK",
                "Nur Vorbereitung: kein automatischer FB2-Sendeauftrag, keine CAT-PTT, kein produktiver FB2-TX.",
                "Dieser Schritt bereitet nur vor.",
                "Sendeauftrag bis zum gesonderten Feldtest gesperrt lassen.")
        };

        // The summary is chosen only by status, so it says the rules are prepared whenever there
        // is no Sperre, even if some flags are false.
        var kurzfassung = status == "Sperre"
            ? "FB2-MVP-Funknähe: Geräteprüfung blockiert; Funknähe wird nicht vorbereitet."
            : "FB2-MVP-Funknähe: Vor-TX-FB1-Horchfenster, Frequenz-frei-Regel und Testleitung sind vorbereitet; Sendeauftrag bleibt gesperrt.";
        var zeile =
            $"FB2-MVP-Funknähe-Vorbereitung · Status {status} · Horchfenster {(vorTxFb1HorchfensterGeplant ? "ja" : "nein")} · Frequenz-frei-Regel {(frequenzFreiRegelAktiv ? "ja" : "nein")} · gültiger FB1-Rahmen blockiert {(gueltigerFb1RahmenBlockiert ? "ja" : "nein")} · Testleitung {(testleitungErforderlich ? "Pflicht" : "offen")} · Sendeauftrag gesperrt ja · Produktiver FB2-TX gesperrt ja";
        // When blocked, the device check's own next action is passed on so the user sees the
        // upstream cause; otherwise a fixed text is used.
        var naechsteAktion = status == "Sperre"
            ? geraete.NaechsteAktion
            : "Erst nach separater Freigabe einen beaufsichtigten Funknähe-Test planen; bis dahin keine Aussendung auslösen.";

        // The two literal true values are fixed for every result regardless of input, and the
        // point count is taken from the array so it always matches Punkte.
        return new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung(
            status,
            bereit,
            vorTxFb1HorchfensterGeplant,
            frequenzFreiRegelAktiv,
            gueltigerFb1RahmenBlockiert,
            testleitungErforderlich,
            true,
            true,
            "Nur Vorbereitung: kein automatischer FB2-Sendeauftrag, keine CAT-PTT, kein produktiver FB2-TX.",
            punkte.Length,
            blockierend,
            kurzfassung,
            zeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Turns the proximity record into a report section. The detail text is the record's line
    /// followed by every point.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpFunknaeheVorbereitungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung funknaehe)
    {
        // Points are joined with " · " and numbered with two digits, so point 1 is shown as "01";
        // this section shows each point's Freigabe text.
        var punktzeilen = string.Join(" · ", funknaehe.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Funknähe-Vorbereitung",
            funknaehe.Status,
            funknaehe.Kurzfassung,
            funknaehe.Funknaehezeile + " · " + punktzeilen,
            funknaehe.NaechsteAktion);
    }

    /// <summary>
    /// Assesses a local audio capture run against the proximity record and produces a run
    /// identifier and checksum. The save stage reads the record's MesslaufBereit,
    /// BlockierendePunkte, Kurzfassung, MesslaufKennung and NaechsteAktion.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf ErzeugeFolgebelegFb2MvpCaptureMesslauf(
        FunkbrueckeBetaFolgebelegFb2MvpFunknaeheVorbereitung funknaehe,
        bool messlaufGestartet,
        bool messlaufGestoppt,
        bool audioEingangAktiv,
        string audioEingang,
        int sampleAnzahl,
        double dauerSekunden)
    {
        // A null or whitespace input name becomes the placeholder "nicht gewählt"; any other name
        // is trimmed before it goes into the checksum and the texts.
        var eingang = string.IsNullOrWhiteSpace(audioEingang) ? "nicht gewählt" : audioEingang.Trim();
        // Negative sample counts and durations are clamped to 0. Live samples exist only if both
        // values are positive, for example 48000 samples over 0 s do not count.
        var samples = Math.Max(0, sampleAnzahl);
        var dauer = Math.Max(0, dauerSekunden);
        var liveSamples = samples > 0 && dauer > 0;
        // A run counts as recognisable once it has been started and is either stopped or still has
        // an active input. Started, not stopped, input active gives true; not started always gives
        // false.
        var messlaufErkennbar = messlaufGestartet && (messlaufGestoppt || audioEingangAktiv);
        // Readiness needs a non-Sperre upstream status, the frequency-free rule, a recognisable
        // run and live samples. An upstream "Warnung" does not block this.
        var messlaufBereit = !IstSperre(funknaehe.Status) &&
                             funknaehe.FrequenzFreiRegelAktiv &&
                             messlaufErkennbar &&
                             liveSamples;
        var blockierend = funknaehe.BlockierendePunkte > 0 ? funknaehe.BlockierendePunkte : 0;
        // A blocking count inherited from upstream forces "Sperre" even if the run itself is
        // ready; otherwise readiness decides between "OK" and "Warnung".
        var status = blockierend > 0 ? "Sperre" : messlaufBereit ? "OK" : "Warnung";
        // The checksum input is the upstream line, input name, sample count, duration with three
        // decimals, and start/stop markers. Numbers use the invariant culture so the text fed in
        // does not depend on the machine's locale, and durations that differ by less than a
        // millisecond produce the same text.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme("CAP-MESS", new[] { funknaehe.Funknaehezeile, eingang, samples.ToString(CultureInfo.InvariantCulture), dauer.ToString("0.000", CultureInfo.InvariantCulture), messlaufGestartet ? "start" : "kein-start", messlaufGestoppt ? "stopp" : "kein-stopp" });
        // X4 prints the checksum as at least four uppercase hex digits, so a value of 42 gives
        // "FB2-MVP-MESS-002A".
        var messlaufkennung = $"FB2-MVP-MESS-{pruefsumme:X4}";
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt(
                1,
                "Messlauf-Bedienung",
                messlaufErkennbar ? "OK" : "Warnung",
                $"Start {(messlaufGestartet ? "ja" : "offen")}, Stopp {(messlaufGestoppt ? "ja" : audioEingangAktiv ? "läuft" : "offen")}.",
                "Messläufe sind lokale Audio-Captures ohne Aussendung.",
                messlaufErkennbar ? "Live-Samples bewerten." : "Capture-Messlauf starten und bewusst stoppen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt(
                2,
                "Audioeingang",
                audioEingangAktiv || messlaufGestoppt ? "OK" : "Warnung",
                $"Audioeingang {eingang}, aktiv {(audioEingangAktiv ? "ja" : "nein")}.",
                "RX-Pegel allein zählt nicht; der Messlauf liefert nur Samplematerial.",
                audioEingangAktiv || messlaufGestoppt ? "Samplefenster prüfen." : "Audioeingang wählen und aktivieren."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt(
                3,
                "Samples",
                liveSamples ? "OK" : "Warnung",
                liveSamples ? $"{samples:N0} Samples über {dauer:0.0} s erfasst." : "Noch keine echten Live-Samples im Messfenster.",
                "Ohne Samplewerte keine WAV-Speicherung und keine RX-Wiederanalyse.",
                liveSamples ? "Capture-WAV aus Live-Samples schreiben." : "Messlauf mit hörbarem lokalem Testaudio wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt(
                4,
                "PTT/HF",
                "OK",
                "PTT, HF-Ausgang und produktiver FB2-TX bleiben gesperrt.",
                "Dieser Messlauf ist kein Funk-Sendevorgang.",
                "Sperren bis zur gesonderten beaufsichtigten Freigabe beibehalten.")
        };

        // The summary has three branches, one per status. Only "OK" mentions the identifier and
        // sample count, and sample counts use N0 in the current culture, unlike the checksum
        // input.
        var kurzfassung = status == "OK"
            ? $"FB2-MVP-Capture-Messlauf: echter lokaler Messlauf {messlaufkennung} mit {samples:N0} Samples auf {eingang}."
            : status == "Warnung"
                ? "FB2-MVP-Capture-Messlauf: Bedienung sichtbar, aber Start/Stopp oder echte Samples fehlen noch."
                : "FB2-MVP-Capture-Messlauf: vorgelagerte Funknähe-/Sicherheitslage blockiert.";
        var zeile =
            $"FB2-MVP-Capture-Messlauf · Status {status} · Kennung {messlaufkennung} · Eingang {eingang} · Start {(messlaufGestartet ? "ja" : "nein")} · Stopp {(messlaufGestoppt ? "ja" : "nein")} · Samples {samples:N0} · Dauer {dauer:0.0} s · CRC {pruefsumme:X4} · PTT/HF gesperrt ja";
        // In the Sperre case the upstream next action is passed through, so the blocking cause is
        // passed from stage to stage.
        var naechsteAktion = status == "OK"
            ? "Live-Samples als WAV-Datei speichern und direkt prüfbar machen."
            : status == "Warnung"
                ? "Messlauf mit aktivem Eingang und echten Samples wiederholen."
                : funknaehe.NaechsteAktion;

        // The three literal true values are constant for every result. Samples and duration are
        // stored after clamping, not as the caller passed them.
        return new FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf(
            status,
            messlaufBereit,
            messlaufGestartet,
            messlaufGestoppt,
            audioEingangAktiv,
            liveSamples,
            true,
            true,
            true,
            messlaufkennung,
            eingang,
            samples,
            dauer,
            pruefsumme,
            punkte.Length,
            blockierend,
            kurzfassung,
            zeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Flattens the capture-run record into a report section; each point shows its Grenze text
    /// after the evidence.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpCaptureMesslaufBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf messlauf)
    {
        var punktzeilen = string.Join(" · ", messlauf.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Capture-Messlauf",
            messlauf.Status,
            messlauf.Kurzfassung,
            messlauf.Messlaufzeile + " · " + punktzeilen,
            messlauf.NaechsteAktion);
    }

    /// <summary>
    /// Checks whether the capture run's samples were written to a WAV file, validated and made
    /// loadable again. The caller supplies the file facts and checksum, and this method does not
    /// touch the file itself.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung ErzeugeFolgebelegFb2MvpCaptureWavSpeicherung(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf messlauf,
        bool wavGeschrieben,
        bool wavPruefungGueltig,
        bool wavWiederanalyseMoeglich,
        string audioAufnahmeId,
        string wavPfad,
        int sampleAnzahl,
        int abtastrateHz,
        double dauerSekunden,
        ushort wavPruefsumme)
    {
        // Empty recording IDs and paths become placeholder texts, so later stages and the line
        // always have something to show. Downstream, the RX stage uses AudioAufnahmeId, which may
        // be this placeholder.
        var aufnahmeId = string.IsNullOrWhiteSpace(audioAufnahmeId) ? "keine Aufnahme-ID" : audioAufnahmeId.Trim();
        var pfad = string.IsNullOrWhiteSpace(wavPfad) ? "keine WAV-Datei" : wavPfad.Trim();
        var samples = Math.Max(0, sampleAnzahl);
        // The sample rate and duration are clamped to at least 0 like the sample count. Duration
        // does not affect readiness and appears only in point 3.
        var rate = Math.Max(0, abtastrateHz);
        var dauer = Math.Max(0, dauerSekunden);
        // Readiness needs a ready capture run, all three WAV flags, and a positive sample count
        // and rate; a rate of 0 alone keeps the status at "Warnung".
        var wavSpeicherungBereit = messlauf.MesslaufBereit &&
                                  wavGeschrieben &&
                                  wavPruefungGueltig &&
                                  wavWiederanalyseMoeglich &&
                                  samples > 0 &&
                                  rate > 0;
        // The blocking count is copied from the run record, so a blocked device check still yields
        // "Sperre" here.
        var blockierend = messlauf.BlockierendePunkte > 0 ? messlauf.BlockierendePunkte : 0;
        var status = blockierend > 0 ? "Sperre" : wavSpeicherungBereit ? "OK" : "Warnung";
        // Point 1 repeats the run's summary as evidence and, when the run is not ready, the run's
        // own next action.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt(
                1,
                "Messlauf",
                messlauf.MesslaufBereit ? "OK" : "Warnung",
                messlauf.Kurzfassung,
                "Nur echte Live-Samples werden als Capture-WAV gespeichert.",
                messlauf.MesslaufBereit ? "WAV-Schreibnachweis prüfen." : messlauf.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt(
                2,
                "WAV-Datei",
                wavGeschrieben ? "OK" : "Warnung",
                wavGeschrieben ? $"WAV {pfad} mit Aufnahme-ID {aufnahmeId} geschrieben." : "Noch keine WAV-Datei aus Live-Samples geschrieben.",
                "Kein synthetisches Ersatz-WAV als Capture-Nachweis.",
                wavGeschrieben ? "WAV-Kopf und Sampledaten prüfen." : "Capture-WAV aus aktuellem Messlauf schreiben."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt(
                3,
                "Wiederanalyse",
                wavPruefungGueltig && wavWiederanalyseMoeglich ? "OK" : "Warnung",
                wavPruefungGueltig && wavWiederanalyseMoeglich
                    ? $"WAV gültig: {samples:N0} Samples, {rate:N0} Hz, {dauer:0.0} s, CRC {wavPruefsumme:X4}."
                    : "WAV-Prüfung oder Wiederanalyse-Fähigkeit ist noch offen.",
                "WAV muss ohne erneuten Capture wieder ladbar sein.",
                wavPruefungGueltig && wavWiederanalyseMoeglich ? "WAV durch FB2-RX-Erkennung schicken." : "WAV-Prüfung reparieren und erneut laden."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherungspunkt(
                4,
                "Produktivgrenze",
                "OK",
                "WAV-Speicherung öffnet keinen Sendepfad.",
                "Keine PTT, keine HF, kein produktiver FB2-TX.",
                "Sendesperren beibehalten.")
        };

        // The OK summary puts the (possibly placeholder) recording ID directly into the text.
        var kurzfassung = status == "OK"
            ? "FB2-MVP-Capture-WAV: Live-Samples als " + aufnahmeId + " gespeichert und wiederanalysefähig."
            : status == "Warnung"
                ? "FB2-MVP-Capture-WAV: Messlauf vorhanden, WAV-Schreiben oder Prüfung fehlt noch."
                : "FB2-MVP-Capture-WAV: vorgelagerter Messlauf blockiert.";
        var zeile =
            $"FB2-MVP-Capture-WAV · Status {status} · Messlauf {messlauf.MesslaufKennung} · Aufnahme {aufnahmeId} · WAV {pfad} · geschrieben {(wavGeschrieben ? "ja" : "nein")} · gültig {(wavPruefungGueltig ? "ja" : "nein")} · wiederanalysefähig {(wavWiederanalyseMoeglich ? "ja" : "nein")} · Samples {samples:N0} · {rate:N0} Hz · CRC {wavPruefsumme:X4} · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK"
            ? "Gespeicherte Capture-WAV wieder laden und durch die FB2-RX-Erkennung schicken."
            : status == "Warnung"
                ? "Capture-WAV schreiben, prüfen und Wiederanalysefähigkeit herstellen."
                : messlauf.NaechsteAktion;

        // Only one literal true is fixed here, and the run identifier is taken over so the WAV
        // record can be traced back to its capture run.
        return new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung(
            status,
            wavSpeicherungBereit,
            wavGeschrieben,
            wavPruefungGueltig,
            wavWiederanalyseMoeglich,
            true,
            messlauf.MesslaufKennung,
            aufnahmeId,
            pfad,
            samples,
            rate,
            dauer,
            wavPruefsumme,
            punkte.Length,
            blockierend,
            kurzfassung,
            zeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Flattens the WAV-save record into a report section in the same format as the other capture
    /// sections.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpCaptureWavSpeicherungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung speicherung)
    {
        var punktzeilen = string.Join(" · ", speicherung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Capture-WAV-Speicherung",
            speicherung.Status,
            speicherung.Kurzfassung,
            speicherung.Speicherzeile + " · " + punktzeilen,
            speicherung.NaechsteAktion);
    }

    /// <summary>
    /// Evaluates re-analysis of the saved WAV: whether it was loaded, whether an FB2 frame was
    /// found, and how many symbols matched. It is the last stage built here.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung ErzeugeFolgebelegFb2MvpCaptureWavRxAuswertung(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung speicherung,
        bool wavGeladen,
        bool fb2RahmenErkannt,
        string modus,
        int symboltreffer,
        int symbolabweichungen)
    {
        // A blank mode becomes "unbekannter FB2-Modus"; the trimmed value feeds both the checksum
        // and the texts.
        var fb2Modus = string.IsNullOrWhiteSpace(modus) ? "unbekannter FB2-Modus" : modus.Trim();
        var treffer = Math.Max(0, symboltreffer);
        var abweichungen = Math.Max(0, symbolabweichungen);
        // Quality is the share of hits without deviations, clamped to 0–100. For 50 hits and 5
        // deviations: (50−5)·100/50 = 90. With 0 hits it is 0, and with more deviations than hits
        // it is clamped to 0.
        var qualitaet = treffer <= 0 ? 0 : Math.Clamp((treffer - abweichungen) * 100d / treffer, 0, 100);
        // Readiness needs zero deviations, so a quality of 90 % still leaves the status at
        // "Warnung". Quality is reported but does not decide the status.
        var auswertungBereit = speicherung.WavSpeicherungBereit &&
                              wavGeladen &&
                              fb2RahmenErkannt &&
                              treffer > 0 &&
                              abweichungen == 0;
        var blockierend = speicherung.BlockierendePunkte > 0 ? speicherung.BlockierendePunkte : 0;
        var status = blockierend > 0 ? "Sperre" : auswertungBereit ? "OK" : "Warnung";
        // The checksum uses a different label than the capture run, and its input includes the
        // recording ID, mode, load and frame markers, and invariant-formatted counts.
        var pruefsumme = BerechneFb2MvpFolgePruefsumme("CAP-WAV-RX", new[] { speicherung.AudioAufnahmeId, fb2Modus, wavGeladen ? "geladen" : "offen", fb2RahmenErkannt ? "fb2" : "kein-fb2", treffer.ToString(CultureInfo.InvariantCulture), abweichungen.ToString(CultureInfo.InvariantCulture) });
        var rxKennung = $"FB2-MVP-WRX-{pruefsumme:X4}";
        // Five points here. Point 4 uses the same "at least one hit and zero deviations" test as
        // readiness.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
                1,
                "WAV-Grundlage",
                speicherung.WavSpeicherungBereit ? "OK" : "Warnung",
                speicherung.Kurzfassung,
                "RX-Erkennung muss aus der gespeicherten WAV kommen.",
                speicherung.WavSpeicherungBereit ? "WAV laden." : speicherung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
                2,
                "WAV laden",
                wavGeladen ? "OK" : "Warnung",
                wavGeladen ? "WAV " + speicherung.AudioAufnahmeId + " wurde geladen." : "Capture-WAV wurde noch nicht geladen.",
                "Keine erneute Live-Annahme statt Wiederanalyse.",
                wavGeladen ? "FB2-RX-Erkennung ausführen." : "WAV-Datei erneut laden."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
                3,
                "FB2-Rahmen",
                fb2RahmenErkannt ? "OK" : "Warnung",
                fb2RahmenErkannt ? "FB2-Rahmen im Modus " + fb2Modus + " erkannt." : "Noch kein FB2-Rahmen aus der WAV erkannt.",
                "RX-Pegel zählt nicht; nur ein erkannter FB2-Rahmen zählt.",
                fb2RahmenErkannt ? "Symbolqualität prüfen." : "Testaudio/Capture-Kette kontrolliert wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
                4,
                "Symbolqualität",
                treffer > 0 && abweichungen == 0 ? "OK" : "Warnung",
                $"Treffer {treffer:N0}, Abweichungen {abweichungen:N0}, Qualität {qualitaet:0.0} %.",
                "Qualität ist Diagnose, keine Sendefreigabe.",
                treffer > 0 && abweichungen == 0 ? "Soll/Ist-Vergleich erzeugen." : "Modus, Timing und WAV-Ausschnitt nacharbeiten."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertungspunkt(
                5,
                "Produktivgrenze",
                "OK",
                "WAV-RX ist reine Diagnose.",
                "Keine PTT, keine HF, kein produktiver FB2-TX.",
                "Sendesperren beibehalten.")
        };

        // The OK summary quotes the computed quality, which is always 100.0 % when the status is
        // OK because deviations must be 0.
        var kurzfassung = status == "OK"
            ? $"FB2-MVP-Capture-WAV-RX: gespeicherte WAV geladen, FB2-Rahmen erkannt, Qualität {qualitaet:0.0} %."
            : status == "Warnung"
                ? "FB2-MVP-Capture-WAV-RX: WAV-Wiederanalyse läuft, aber Laden, Rahmen oder Symbolqualität fehlen noch."
                : "FB2-MVP-Capture-WAV-RX: WAV-Grundlage blockiert.";
        var zeile =
            $"FB2-MVP-Capture-WAV-RX · Status {status} · RX {rxKennung} · Aufnahme {speicherung.AudioAufnahmeId} · Modus {fb2Modus} · geladen {(wavGeladen ? "ja" : "nein")} · Rahmen {(fb2RahmenErkannt ? "ja" : "nein")} · Treffer {treffer:N0} · Abweichungen {abweichungen:N0} · Qualität {qualitaet:0.0} % · Produktiver FB2-TX gesperrt ja";
        var naechsteAktion = status == "OK"
            ? "Soll/Ist-Vergleich zwischen Testaudio und Capture-WAV berechnen."
            : status == "Warnung"
                ? "WAV laden, FB2-Rahmen erkennen und Symbolabweichungen beseitigen."
                : speicherung.NaechsteAktion;

        // The record keeps the upstream recording ID next to the new RX identifier; quality and
        // checksum are stored as computed.
        return new FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung(
            status,
            auswertungBereit,
            wavGeladen,
            fb2RahmenErkannt,
            true,
            true,
            speicherung.AudioAufnahmeId,
            rxKennung,
            fb2Modus,
            treffer,
            abweichungen,
            qualitaet,
            pruefsumme,
            punkte.Length,
            blockierend,
            kurzfassung,
            zeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Flattens the RX-evaluation record into a report section; the detail text is the evaluation
    /// line followed by all five points.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpCaptureWavRxAuswertungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung auswertung)
    {
        var punktzeilen = string.Join(" · ", auswertung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Capture-WAV-RX-Auswertung",
            auswertung.Status,
            auswertung.Kurzfassung,
            auswertung.Auswertungszeile + " · " + punktzeilen,
            auswertung.NaechsteAktion);
    }
}
