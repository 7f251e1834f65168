/*
 * Builds a chain of four local diagnostic records for the FB2 MVP: a target-versus-actual
 * comparison of a stored capture WAV, an FT-991A device check, a device dry run and a decision
 * matrix for a first supervised near-radio test. The stages run in that order, and each takes the
 * record of the stage before it. Each stage derives readiness flags and a blocking count, and
 * picks the status "Sperre", "OK" or "Warnung". It hashes its inputs with
 * BerechneFb2MvpFolgePruefsumme into a hex identifier, and builds numbered points and text lines.
 * The blocking count and an identifier property of the earlier record carry forward, so a block
 * early on marks every later stage "Sperre" and changes its checksum. For each stage, a companion
 * method flattens the record into a FunkbrueckeFeldtestBerichtAbschnitt.
 */
using System.Globalization;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    // ─── Folgebeleg FB2 MVP: lokaler Soll/Ist-Vergleich nach WAV-RX ────────────

    /// <summary>
    /// Baut einen neutralen Soll/Ist-Capture-Vergleich nur aus bereits gespeicherten und bereits
    /// RX-analysierten Testdaten. Der Vergleich prüft Länge, Dauer, RX-Rahmenbefund, Prüfsumme und den
    /// weiterhin gesperrten Produktivnachweis. Kanalregeln, Horchfenster, Frequenzwechsel, PTT/HF und
    /// produktiver FB2-TX bleiben ausgeschlossen.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich ErzeugeFolgebelegFb2MvpCaptureSollIstVergleich(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavSpeicherung speicherung,
        FunkbrueckeBetaFolgebelegFb2MvpCaptureWavRxAuswertung auswertung,
        int sollSamples,
        double sollDauerSekunden)
    {
        // Negative targets are clamped to zero. The tolerance tests below also require a target
        // above zero, so a zero or negative target can never reach "OK" for length or duration.
        int soll = Math.Max(0, sollSamples);
        double sollSekunden = Math.Max(0.0, sollDauerSekunden);
        int samplesDifferenz = Math.Abs(speicherung.SampleAnzahl - soll);
        double dauerDifferenz = Math.Abs(speicherung.DauerSekunden - sollSekunden);
        // The allowed sample gap is the larger of 480 samples and 1 % of the target, using integer
        // division. For example, a target of 96000 allows 960, so an actual count of 96500 (gap
        // 500) passes. A target of 20000 gives 200, so the 480 floor applies. An actual count of
        // zero always fails.
        bool sampleToleranz = soll > 0 && speicherung.SampleAnzahl > 0 && samplesDifferenz <= Math.Max(480, soll / 100);
        // Duration uses a fixed window of 0.25 s whatever the target length. For example, a target
        // of 2.0 s with 2.2 s measured gives a gap of 0.2 s and passes.
        bool dauerToleranz = sollSekunden > 0.0 && speicherung.DauerSekunden > 0.0 && dauerDifferenz <= 0.25;
        // A ready RX evaluation alone is not enough; an FB2 frame must also have been recognised.
        bool rxGrundlage = auswertung.WavRxAuswertungBereit && auswertung.Fb2RahmenErkannt;
        // Full readiness also requires the WAV storage to be ready, in addition to both tolerances
        // and the RX basis.
        bool vergleichBereit = speicherung.WavSpeicherungBereit && dauerToleranz && sampleToleranz && rxGrundlage;
        // Takes the larger of the two upstream blocking counts rather than their sum. For example,
        // counts of 3 and 1 yield 3.
        int blockierendePunkte = Math.Max(speicherung.BlockierendePunkte, auswertung.BlockierendePunkte);
        // Blocking takes precedence over readiness, so a ready comparison with any positive
        // blocking count is still "Sperre". A non-blocked comparison that is not ready becomes
        // "Warnung".
        string status = blockierendePunkte > 0 ? "Sperre" : vergleichBereit ? "OK" : "Warnung";
        string vergleichKennung = "CAP-SOLL-IST";
        // The six checksum inputs are formatted with the invariant culture, so equal values give
        // the same checksum on any locale. Durations are rounded to three decimals first, so
        // values that differ only below a millisecond hash alike. The tolerance flags and the RX
        // result are not hashed.
        ushort pruefsumme = BerechneFb2MvpFolgePruefsumme(vergleichKennung, new[]
        {
            speicherung.AudioAufnahmeId,
            auswertung.RxKennung,
            soll.ToString(CultureInfo.InvariantCulture),
            speicherung.SampleAnzahl.ToString(CultureInfo.InvariantCulture),
            sollSekunden.ToString("0.000", CultureInfo.InvariantCulture),
            speicherung.DauerSekunden.ToString("0.000", CultureInfo.InvariantCulture),
        });
        // X4 pads the checksum to four uppercase hex digits. For example, 0x03A7 gives
        // "FB2-MVP-SI-03A7".
        string vergleichscode = $"FB2-MVP-SI-{pruefsumme:X4}";
        // Points 1 to 3 mirror the three flags computed above. Point 4 is always "OK", whatever
        // the inputs.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt(1, "Soll/Ist-Samples", sampleToleranz ? "OK" : "Warnung",
                $"Soll {soll:N0}, Ist {speicherung.SampleAnzahl:N0}, Abweichung {samplesDifferenz:N0} Samples.",
                "Große Längenabweichungen machen Capture- und Testaudio-Vergleich unsicher.",
                sampleToleranz ? "Dauerabgleich prüfen." : "Testaudio und Capture-Fenster zeitlich angleichen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt(2, "Soll/Ist-Dauer", dauerToleranz ? "OK" : "Warnung",
                $"Soll {sollSekunden:0.0} s, Ist {speicherung.DauerSekunden:0.0} s, Abweichung {dauerDifferenz:0.000} s.",
                "Dauervergleich ist ein lokaler Diagnoseabgleich.",
                dauerToleranz ? "RX-Befund übernehmen." : "Capture mit passendem Start/Stopp wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt(3, "RX-Befund", rxGrundlage ? "OK" : "Warnung",
                auswertung.Kurzfassung,
                "Nur erkannte FB2-Rahmen zählen als RX-Nachweis.",
                rxGrundlage ? "FT-991A-Gerätecheck vorbereiten." : auswertung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleichspunkt(4, "Produktivgrenze", "OK",
                "Soll/Ist-Vergleich bleibt lokal.", "Keine PTT, keine HF, kein produktiver FB2-TX.",
                "Sendesperren beibehalten."),
        };

        // Picks the summary sentence from the status alone, so the three texts match the three
        // status values one to one.
        string beispiel = status == "OK"
            ? $"FB2-MVP-Soll/Ist: Testaudio und Capture-WAV passen; RX {auswertung.RxKennung} bestätigt."
            : status == "Warnung"
                ? "FB2-MVP-Soll/Ist: Vergleich sichtbar, aber Länge, Dauer oder RX-Befund fehlen noch."
                : "FB2-MVP-Soll/Ist: WAV- oder RX-Grundlage blockiert.";
        // The N0 and 0.0 formats here use the current culture, so this line can differ between
        // locales, while the checksum inputs above do not.
        string vergleichszeile = $"FB2-MVP-Soll/Ist-Capture · Status {status} · Kennung {vergleichscode} · Soll {soll:N0}/{sollSekunden:0.0} s · Ist {speicherung.SampleAnzahl:N0}/{speicherung.DauerSekunden:0.0} s · Abweichung {samplesDifferenz:N0} Samples/{dauerDifferenz:0.000} s · RX {(rxGrundlage ? "passt" : "offen")} · CRC {pruefsumme:X4} · Produktiver FB2-TX gesperrt ja";
        // For "Sperre", the storage record's next action is forwarded, even when the blocking
        // count came from the RX evaluation.
        string naechsteAktion = status == "OK"
            ? "FT-991A-Gerätecheck als geführte, weiterhin gesperrte Maske ausführen."
            : status == "Warnung"
                ? "Capture-Länge, Dauer und RX-Befund angleichen."
                : speicherung.NaechsteAktion;

        // Arguments are positional and must follow the record constructor's order. The literal
        // true is not derived from any input, and the point count is always 4.
        return new FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich(
            status,
            vergleichBereit,
            dauerToleranz,
            sampleToleranz,
            rxGrundlage,
            true,
            vergleichscode,
            soll,
            speicherung.SampleAnzahl,
            sollSekunden,
            speicherung.DauerSekunden,
            dauerDifferenz,
            samplesDifferenz,
            pruefsumme,
            punkte.Length,
            blockierendePunkte,
            beispiel,
            vergleichszeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpCaptureSollIstVergleichBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich vergleich)
    {
        // Each point becomes a fragment with a two-digit number, such as "01 Soll/Ist-Samples OK:
        // …", and the fragments are joined with " · ".
        string details = string.Join(" · ", vergleich.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        // The section title is fixed, and the detail text is the summary line followed by all
        // point fragments.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Capture-Soll-Ist-Vergleich",
            vergleich.Status,
            vergleich.Kurzfassung,
            vergleich.Vergleichszeile + " · " + details,
            vergleich.NaechsteAktion);
    }

    // ─── Folgebeleg FB2 MVP: FT-991A-Gerätecheck als Audiogerät ────────────

    public static FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck ErzeugeFolgebelegFb2MvpFt991aGeraetecheck(
        FunkbrueckeBetaFolgebelegFb2MvpCaptureSollIstVergleich vergleich,
        bool audioAusgangBereit,
        bool audioEingangBereit,
        bool catLesbar,
        bool pttAus,
        bool hfGesperrt,
        string audioAusgang,
        string audioEingang,
        string catStatus)
    {
        // Blank or whitespace-only device names are replaced by "nicht gewählt", and other names
        // are trimmed. So " USB Audio " and "USB Audio" give the same text and checksum.
        string ausgang = string.IsNullOrWhiteSpace(audioAusgang) ? "nicht gewählt" : audioAusgang.Trim();
        string eingang = string.IsNullOrWhiteSpace(audioEingang) ? "nicht gewählt" : audioEingang.Trim();
        // The flag-based CAT text is used only when no status text is given. An explicit status
        // text wins, even if it contradicts catLesbar.
        string cat = string.IsNullOrWhiteSpace(catStatus)
            ? (catLesbar ? "CAT lesbar" : "CAT offen")
            : catStatus.Trim();
        // PTT off and HF locked are only safe together; either one alone leaves this false.
        bool pttHfSicher = pttAus && hfGesperrt;
        // Readiness depends on the upstream comparison being ready as well as on every local flag.
        bool checkBereit = vergleich.VergleichBereit && audioAusgangBereit && audioEingangBereit && catLesbar && pttHfSicher;
        // An unsafe PTT/HF state adds exactly one blocking point to the clamped upstream count.
        // For example, upstream 0 with PTT active gives 1, which means "Sperre". Missing audio or
        // CAT only lowers readiness and never blocks.
        int blockierendePunkte = Math.Max(0, vergleich.BlockierendePunkte) + (pttHfSicher ? 0 : 1);
        string status = blockierendePunkte > 0 ? "Sperre" : checkBereit ? "OK" : "Warnung";
        // The hash chains the comparison's identifier with the normalised device texts and the
        // PTT/HF flags. The audio and CAT readiness flags are not hashed.
        ushort pruefsumme = BerechneFb2MvpFolgePruefsumme("FT991A-CHECK", new[]
        {
            vergleich.VergleichKennung,
            ausgang,
            eingang,
            cat,
            pttAus ? "ptt-aus" : "ptt-an",
            hfGesperrt ? "hf-gesperrt" : "hf-offen",
        });
        string checkKennung = $"FB2-MVP-FT991A-{pruefsumme:X4}";
        // Point 4 uses "Sperre" instead of "Warnung" when unsafe, matching the extra blocking
        // point added above.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt(1, "Audioausgang", audioAusgangBereit ? "OK" : "Warnung",
                $"Audioausgang {ausgang}.",
                "FT-991A wird zunächst nur als Audiogerät verwendet.",
                audioAusgangBereit ? "Audioeingang prüfen." : "FT-991A- oder Soundkarten-Ausgang wählen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt(2, "Audioeingang", audioEingangBereit ? "OK" : "Warnung",
                $"Audioeingang {eingang}.",
                "RX-Capture bleibt lokal und gesperrt.",
                audioEingangBereit ? "CAT-Leseprüfung ausführen." : "FT-991A- oder Soundkarten-Eingang wählen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt(3, "CAT lesen", catLesbar ? "OK" : "Warnung",
                cat,
                "CAT darf lesen, aber keine PTT öffnen.",
                catLesbar ? "PTT-Aus-Zustand prüfen." : "CAT-Verbindung lesend herstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheckpunkt(4, "PTT/HF", pttHfSicher ? "OK" : "Sperre",
                $"PTT {(pttAus ? "aus" : "aktiv")}, HF {(hfGesperrt ? "gesperrt" : "offen")}, produktiver FB2-TX gesperrt.",
                "Keine automatische Sendefreigabe.",
                pttHfSicher ? "Geräte-Trockenlauf ohne HF vorbereiten." : "PTT ausschalten und HF-Ausgang sperren."),
        };

        string beispiel = status == "OK"
            ? "FB2-MVP-FT-991A-Gerätecheck: Audioausgang, Audioeingang, CAT-Lesen, PTT aus und HF-Sperre sind bereit."
            : status == "Warnung"
                ? "FB2-MVP-FT-991A-Gerätecheck: Maske geführt, aber Audio oder CAT sind noch unvollständig."
                : "FB2-MVP-FT-991A-Gerätecheck: Soll/Ist- oder PTT/HF-Lage blockiert.";
        string checkzeile = $"FB2-MVP-FT-991A-Gerätecheck · Status {status} · Kennung {checkKennung} · Ausgang {ausgang} · Eingang {eingang} · {cat} · PTT aus {(pttAus ? "ja" : "nein")} · HF gesperrt {(hfGesperrt ? "ja" : "nein")} · Produktiver FB2-TX gesperrt ja";
        // For "Sperre", the comparison's next action is forwarded, even when this stage's PTT/HF
        // state caused the block.
        string naechsteAktion = status == "OK"
            ? "Kompletten Geräte-Trockenlauf mit FT-991A als Audiogerät fahren, ohne PTT/HF."
            : status == "Warnung"
                ? "Audio- und CAT-Felder vervollständigen; PTT/HF gesperrt halten."
                : vergleich.NaechsteAktion;

        // The literal true sits at a fixed position that no input can change. The argument order
        // must match the record constructor.
        return new FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck(
            status,
            checkBereit,
            audioAusgangBereit,
            audioEingangBereit,
            catLesbar,
            pttAus,
            hfGesperrt,
            true,
            ausgang,
            eingang,
            cat,
            checkKennung,
            punkte.Length,
            blockierendePunkte,
            beispiel,
            checkzeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpFt991aGeraetecheckBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck check)
    {
        // Uses the same point-fragment format as the other report sections.
        string details = string.Join(" · ", check.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-FT-991A-Gerätecheck",
            check.Status,
            check.Kurzfassung,
            check.Checkzeile + " · " + details,
            check.NaechsteAktion);
    }

    // ─── Folgebeleg FB2 MVP: Geräte-Trockenlauf ohne PTT/HF ────────────

    public static FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf ErzeugeFolgebelegFb2MvpGeraeteTrockenlauf(
        FunkbrueckeBetaFolgebelegFb2MvpFt991aGeraetecheck check,
        bool lokaleAudioausgabeErledigt,
        bool captureWavErledigt,
        bool rxAuswertungErledigt,
        bool sollIstErledigt)
    {
        // The audio device flags are taken from the check record, not passed in again.
        bool audioGeraet = check.AudioAusgangBereit && check.AudioEingangBereit;
        bool ausgabeCapture = lokaleAudioausgabeErledigt && captureWavErledigt;
        bool rxSollIst = rxAuswertungErledigt && sollIstErledigt;
        // All four conditions must hold, including the check record's own readiness. A single open
        // step gives "Warnung".
        bool trockenlaufBereit = check.GeraetecheckBereit && audioGeraet && ausgabeCapture && rxSollIst;
        // This stage adds no blocking of its own. It can only be "Sperre" when the device check
        // already carried a positive blocking count.
        int blockierendePunkte = Math.Max(0, check.BlockierendePunkte);
        string status = blockierendePunkte > 0 ? "Sperre" : trockenlaufBereit ? "OK" : "Warnung";
        // The check identifier and the four step flags make up the hash, so repeating a run with
        // the same inputs gives the same identifier.
        ushort pruefsumme = BerechneFb2MvpFolgePruefsumme("FT991A-TROCKEN", new[]
        {
            check.CheckKennung,
            lokaleAudioausgabeErledigt ? "ausgabe" : "keine-ausgabe",
            captureWavErledigt ? "wav" : "keine-wav",
            rxAuswertungErledigt ? "rx" : "kein-rx",
            sollIstErledigt ? "soll-ist" : "kein-soll-ist",
        });
        string trockenlaufKennung = $"FB2-MVP-TROCKEN-{pruefsumme:X4}";
        // Point 4 is fixed at "OK", because this stage takes no PTT or HF input.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt(1, "FT-991A-Audiogerät", audioGeraet ? "OK" : "Warnung",
                $"Ausgang {check.AudioAusgang}, Eingang {check.AudioEingang}.",
                "Der TRX wird im Trockenlauf nur als Soundkarte genutzt.",
                audioGeraet ? "Lokale Ausgabe prüfen." : "Audioein- und -ausgang wählen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt(2, "Lokale Ausgabe/Capture", ausgabeCapture ? "OK" : "Warnung",
                $"Ausgabe {(lokaleAudioausgabeErledigt ? "erledigt" : "offen")}, Capture-WAV {(captureWavErledigt ? "erledigt" : "offen")}.",
                "Nur Audio, kein HF-Pfad.",
                ausgabeCapture ? "RX-Wiederanalyse prüfen." : "Lokale Ausgabe und Capture-WAV im Trockenlauf wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt(3, "RX/Soll-Ist", rxSollIst ? "OK" : "Warnung",
                $"RX {(rxAuswertungErledigt ? "erledigt" : "offen")}, Soll/Ist {(sollIstErledigt ? "erledigt" : "offen")}.",
                "Nur erkannte FB2-Rahmen zählen, nicht Pegel.",
                rxSollIst ? "Entscheidungsmatrix vorbereiten." : "WAV-RX und Soll/Ist abschließen."),
            new FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlaufpunkt(4, "PTT/HF", "OK",
                "PTT, HF und produktiver FB2-TX bleiben gesperrt.",
                "Trockenlauf darf keine Aussendung erzeugen.",
                "Sperren beibehalten."),
        };

        string beispiel = status == "OK"
            ? "FB2-MVP-Geräte-Trockenlauf: FT-991A-Audiopfad, lokale Ausgabe, Capture-WAV, RX und Soll/Ist sind ohne PTT/HF geschlossen."
            : status == "Warnung"
                ? "FB2-MVP-Geräte-Trockenlauf: Ablauf vorbereitet, aber Ausgabe, Capture, RX oder Soll/Ist fehlen noch."
                : "FB2-MVP-Geräte-Trockenlauf: Gerätecheck blockiert.";
        string trockenlaufzeile = $"FB2-MVP-Geräte-Trockenlauf · Status {status} · Kennung {trockenlaufKennung} · FT-991A als Audiogerät {(audioGeraet ? "ja" : "offen")} · Ausgabe {(lokaleAudioausgabeErledigt ? "ja" : "offen")} · Capture-WAV {(captureWavErledigt ? "ja" : "offen")} · RX {(rxAuswertungErledigt ? "ja" : "offen")} · Soll/Ist {(sollIstErledigt ? "ja" : "offen")} · PTT/HF gesperrt ja";
        // For "Sperre", the device check's next action is forwarded, because the block can only
        // originate there.
        string naechsteAktion = status == "OK"
            ? "Entscheidungsmatrix für ersten beaufsichtigten FB2-Funknähe-Test bewerten."
            : status == "Warnung"
                ? "Trockenlauf-Punkte vollständig nachholen."
                : check.NaechsteAktion;

        // The three literal true values are constant and do not depend on any parameter.
        return new FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf(
            status,
            trockenlaufBereit,
            audioGeraet,
            lokaleAudioausgabeErledigt,
            captureWavErledigt,
            rxAuswertungErledigt,
            sollIstErledigt,
            true,
            true,
            true,
            trockenlaufKennung,
            punkte.Length,
            blockierendePunkte,
            beispiel,
            trockenlaufzeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpGeraeteTrockenlaufBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf trockenlauf)
    {
        // Flattens the dry-run points in the same fragment format as the earlier sections.
        string details = string.Join(" · ", trockenlauf.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Geräte-Trockenlauf",
            trockenlauf.Status,
            trockenlauf.Kurzfassung,
            trockenlauf.Trockenlaufzeile + " · " + details,
            trockenlauf.NaechsteAktion);
    }

    // ─── Folgebeleg FB2 MVP: Entscheidungsmatrix für den ersten Funknähe-Test ────────────

    public static FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung ErzeugeFolgebelegFb2MvpFunknaeheEntscheidung(
        FunkbrueckeBetaFolgebelegFb2MvpGeraeteTrockenlauf trockenlauf,
        bool frequenzFreiGeprueft,
        bool fb1HorchfensterBestaetigt,
        bool keinGueltigerFb1Rahmen,
        bool testleitungBestaetigt)
    {
        // Both the readiness flag and the status "OK" are required. Because "OK" upstream already
        // implies zero blocking and readiness, an inherited block makes this false.
        bool trockenlaufGruen = trockenlauf.TrockenlaufBereit && trockenlauf.Status == "OK";
        // The listening window is only free when it was confirmed and also no valid FB1 frame was
        // seen.
        bool horchfensterFrei = fb1HorchfensterBestaetigt && keinGueltigerFb1Rahmen;
        bool entscheidungBereit = trockenlaufGruen && frequenzFreiGeprueft && horchfensterFrei && testleitungBestaetigt;
        // Only a confirmed window that did hear a valid FB1 frame adds a block. An unconfirmed
        // window adds nothing and leaves the matrix at "Warnung". For example, confirmed plus a
        // frame gives 1 extra, and unconfirmed plus a frame gives 0.
        int blockierendePunkte = Math.Max(0, trockenlauf.BlockierendePunkte)
            + (fb1HorchfensterBestaetigt && !keinGueltigerFb1Rahmen ? 1 : 0);
        // Auch eine bereite Matrix bleibt Warnung, da keine automatische Sendefreigabe erteilt wird.
        string status = blockierendePunkte > 0 ? "Sperre" : "Warnung";
        // The decision text depends only on readiness, not on status, so it can read "nicht
        // bereit" under both "Sperre" and "Warnung".
        string entscheidung = entscheidungBereit
            ? "bereit für beaufsichtigten Funknähe-Test, aber ohne automatische Sendefreigabe"
            : "nicht bereit";
        // The constant "kein-auto-tx" is always hashed, together with the dry-run identifier and
        // the four flags.
        ushort pruefsumme = BerechneFb2MvpFolgePruefsumme("FUNKNAEHE-MATRIX", new[]
        {
            trockenlauf.TrockenlaufKennung,
            frequenzFreiGeprueft ? "freq-frei" : "freq-offen",
            fb1HorchfensterBestaetigt ? "fb1-horch" : "fb1-offen",
            keinGueltigerFb1Rahmen ? "kein-fb1" : "fb1-block",
            testleitungBestaetigt ? "leitung" : "keine-leitung",
            "kein-auto-tx",
        });
        string entscheidungKennung = $"FB2-MVP-FUNKNAEHE-{pruefsumme:X4}";
        // Point 3 shows "Sperre" whenever the window is not free, including the unconfirmed case,
        // which does not add to the blocking count.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(1, "Trockenlauf", trockenlaufGruen ? "OK" : "Warnung",
                trockenlauf.Kurzfassung,
                "Ohne grünen Trockenlauf kein Funknähe-Test.",
                trockenlaufGruen ? "Kanalregeln prüfen." : trockenlauf.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(2, "Frequenz frei", frequenzFreiGeprueft ? "OK" : "Warnung",
                frequenzFreiGeprueft ? "Frequenz-frei-Regel wurde geprüft." : "Frequenz-frei-Regel ist noch offen.",
                "Frei bedeutet: nach Kanalprüfung auf gültige FB1-Signale hören.",
                frequenzFreiGeprueft ? "FB1-Horchfenster bewerten." : "Frequenz-frei-Prüfung vorbereiten."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(3, "FB1-Horchfenster", horchfensterFrei ? "OK" : "Sperre",
                fb1HorchfensterBestaetigt
                    ? (keinGueltigerFb1Rahmen
                        ? "FB1-Horchfenster bestätigt; kein gültiger FB1-Rahmen blockiert."
                        : "Gültiger FB1-Rahmen erkannt; Funknähe blockiert.")
                    : "FB1-Horchfenster ist nicht bestätigt.",
                "RX-Pegel ist nicht ausschlaggebend; nur ein FB1-Rahmen zählt.",
                horchfensterFrei ? "Testleitung prüfen." : "Horchfenster mit FB1-Rahmenregel wiederholen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(4, "Testleitung", testleitungBestaetigt ? "OK" : "Warnung",
                testleitungBestaetigt ? "Testleitung ist bestätigt." : "Testleitung ist noch nicht bestätigt.",
                "Keine Funknähe ohne menschliche Aufsicht.",
                testleitungBestaetigt ? "Nur manuellen Funknähe-Test planen." : "Testleitung benennen und bestätigen."),
            new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidungspunkt(5, "Sendefreigabe", "OK",
                "Automatische Sendefreigabe bleibt aus; produktiver FB2-TX bleibt gesperrt.",
                "Die Matrix gibt keine automatische PTT frei.",
                "Ersten Funknähe-Test nur separat, beaufsichtigt und manuell vorbereiten."),
        };

        // Checks status first and readiness second, because status alone never separates a ready
        // matrix from an unready one.
        string beispiel = status == "Sperre"
            ? "FB2-MVP-Funknähe-Entscheidung: Trockenlauf oder FB1-Horchfenster blockieren."
            : entscheidungBereit
                ? "FB2-MVP-Funknähe-Entscheidung: bereit für den ersten beaufsichtigten Test, automatische Sendefreigabe bleibt aus."
                : "FB2-MVP-Funknähe-Entscheidung: Matrix sichtbar, aber Frequenz, FB1-Horchfenster oder Testleitung fehlen noch.";
        // The FB1 frame field prints "nein" or "blockiert" from keinGueltigerFb1Rahmen alone,
        // whether or not the window was confirmed.
        string entscheidungszeile = $"FB2-MVP-Funknähe-Entscheidung · Status {status} · Kennung {entscheidungKennung} · Entscheidung {entscheidung} · Trockenlauf {(trockenlaufGruen ? "grün" : "offen")} · Frequenz frei geprüft {(frequenzFreiGeprueft ? "ja" : "nein")} · FB1-Horchfenster {(fb1HorchfensterBestaetigt ? "ja" : "offen")} · gültiger FB1-Rahmen {(keinGueltigerFb1Rahmen ? "nein" : "blockiert")} · Testleitung {(testleitungBestaetigt ? "ja" : "offen")} · automatische Sendefreigabe nein · Produktiver FB2-TX gesperrt ja";
        string naechsteAktion = status == "Sperre"
            ? "Blockierende Trockenlauf- oder FB1-Horchfensterlage beseitigen."
            : entscheidungBereit
                ? "Ersten Funknähe-Test separat planen; keine automatische Aussendung auslösen."
                : "Frequenz-frei-Prüfung, FB1-Horchfenster und Testleitung vervollständigen.";

        // The literal false and true values are fixed for every call. The point count is always 5.
        return new FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung(
            status,
            entscheidungBereit,
            trockenlaufGruen,
            frequenzFreiGeprueft,
            fb1HorchfensterBestaetigt,
            keinGueltigerFb1Rahmen,
            testleitungBestaetigt,
            false,
            true,
            entscheidung,
            entscheidungKennung,
            punkte.Length,
            blockierendePunkte,
            beispiel,
            entscheidungszeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpFunknaeheEntscheidungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFb2MvpFunknaeheEntscheidung entscheidung)
    {
        // Joins the five decision points in the shared fragment format used by all report
        // sections.
        string details = string.Join(" · ", entscheidung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Grenze {punkt.Grenze}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Funknähe-Entscheidung",
            entscheidung.Status,
            entscheidung.Kurzfassung,
            entscheidung.Entscheidungszeile + " · " + details,
            entscheidung.NaechsteAktion);
    }
}
