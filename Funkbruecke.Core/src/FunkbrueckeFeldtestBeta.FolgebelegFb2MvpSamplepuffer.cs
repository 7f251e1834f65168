/*
 * Builds three chained lab records for the FB2 MVP path: a sample-buffer record from an audio
 * loopback record, an RX lab event from that buffer, and an artifact record from that event, each
 * paired with a builder that turns it into a report section. Each stage first works out readiness
 * flags from its input. It then fills five numbered check points with "OK" or "Sperre" and counts
 * the blocked ones to set the overall status, the summary, the one-line text and the next action.
 * Each stage re-checks the previous stage's status and blocked count, so a block anywhere carries
 * forward to every later stage. 16-bit checksums over pipe-joined text tie each stage to the exact
 * values of the stage before. This code computes only names, a folder hint and checksums; it
 * writes no file and produces no audio.
 */
using System;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Derives buffer geometry from the loopback's sample rate, test duration and the mode's symbol
    /// rate, and fixes test tones and levels as constants. The result is "OK" only if all five
    /// points pass, and it is the input for ErzeugeFolgebelegFb2MvpRxLaborereignis.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer ErzeugeFolgebelegFb2MvpSamplepuffer(FunkbrueckeBetaFolgebelegFb2MvpAudioLoopback loopback)
    {
        // An unknown or unmatched mode name does not fail here; the lookup falls back to the 4-FSK
        // definition.
        var modus = ErmittleFb2MvpModusDefinition(loopback.MvpModus);
        // Clamped to at least 1 so the division in samplesProSymbol can never divide by zero, even
        // for a zero or negative rate.
        var abtastrateHz = Math.Max(1, loopback.AbtastrateHz);
        // A negative duration counts as zero, which gives 0 samples and blocks the buffer.
        // Example: 8000 Hz and 2.5 s give 20000 samples. Math.Round uses banker's rounding on
        // exact .5 results.
        var sampleAnzahl = (int)Math.Round(Math.Max(0, loopback.TestdauerSekunden) * abtastrateHz);
        // Integer division truncates, and the result is at least 1. Example: 8000 Hz at 50 baud
        // gives 160 samples per symbol, while 8000 Hz at 3 baud gives 2666. A symbol rate above
        // the sample rate still yields 1.
        var samplesProSymbol = Math.Max(1, abtastrateHz / Math.Max(1, modus.SymbolrateBaud));
        // Only whole symbols count. Example: 20000 / 160 = 125 windows, and any leftover samples
        // are dropped.
        var symbolfenster = sampleAnzahl / samplesProSymbol;
        var startfrequenzHz = 900;
        var tonabstandHz = 180;
        var spitzenwert = 0.42;
        // RMS of a sine with this peak, rounded to three places. 0.42 / √2 ≈ 0.29698 gives 0.297.
        var effektivwert = Math.Round(spitzenwert / Math.Sqrt(2), 3);
        // The base check needs four things together: the local audio tone is ready, the loopback
        // is ready, the status is not blocked as judged by IstSperre, and there are zero blocking
        // points in the loopback.
        var lokalerAudiotonBereit = loopback.LokalerAudiotonBereit && loopback.LoopbackBereit && !IstSperre(loopback.Status) && loopback.BlockierendePunkte == 0;
        // An empty buffer or one with no whole symbol window stays not ready, even when the
        // loopback itself passed.
        var samplepufferBereit = lokalerAudiotonBereit && sampleAnzahl > 0 && symbolfenster > 0 && abtastrateHz > 0;
        // The loopback must also have at least one point in area "Loopback" that is not blocked.
        // An empty point list therefore keeps the RX return check blocked.
        var rxRuecklaufBereit = samplepufferBereit && loopback.Punkte.Any(punkt => punkt.Bereich == "Loopback" && !IstSperre(punkt.Status));
        // The checksum is computed even when the buffer is blocked, so every status line always
        // has a CRC to show.
        var pufferPruefsumme = BerechneFb2MvpSamplepufferPruefsumme(modus, abtastrateHz, sampleAnzahl, samplesProSymbol, symbolfenster, startfrequenzHz, tonabstandHz, spitzenwert, effektivwert);

        // The five points in order are base, buffer, level limit, RX return and transmit lock.
        // Points 2 and 3 share the same flag. Point 5 depends only on the loopback's TX lock, so a
        // missing lock blocks the record even when the audio side is fully ready.
        FunkbrueckeBetaFolgebelegFb2MvpSamplepufferPunkt[] punkte =
        [
            new(1, "Loopback-Grundlage", lokalerAudiotonBereit ? "OK" : "Sperre", loopback.Kurzfassung, "Der Samplepuffer darf erst als Laborpuffer gelten, wenn Audioton/Loopback vollständig bereit und blockierungsfrei ist.", lokalerAudiotonBereit ? "Audioton/Loopback als Grundlage für den lokalen Samplepuffer übernehmen." : loopback.NaechsteAktion),
            new(2, "Samplepuffer", samplepufferBereit ? "OK" : "Sperre", $"{sampleAnzahl:N0} Samples bei {abtastrateHz:N0} Hz, {samplesProSymbol:N0} Samples/Symbol, {symbolfenster:N0} Symbolfenster, Puffer-CRC {pufferPruefsumme:X4}.", "Der Puffer bleibt lokal im Laborbeleg; keine Übergabe an Audioausgang, Sendemotor oder TRX.", samplepufferBereit ? "Pufferdaten für lokale RX-Rücklaufdiagnose bereitstellen." : "Samplepuffer erst nach bereitem Loopback erzeugen."),
            new(3, "Pegelgrenze", samplepufferBereit ? "OK" : "Sperre", $"Laborpegel Peak {spitzenwert:0.000}, RMS {effektivwert:0.000}; Startfrequenz {startfrequenzHz:N0} Hz, Tonabstand {tonabstandHz:N0} Hz.", "Pegelwerte sind reine Pufferwerte und werden nicht automatisch auf ein Ausgangsgerät gelegt.", samplepufferBereit ? "Pegelgrenze in Bericht und Export übernehmen." : "Pegelgrenze nach Samplepuffer erneut bewerten."),
            new(4, "RX-Rücklaufdiagnose", rxRuecklaufBereit ? "OK" : "Sperre", $"{modus.AnzeigeName}: Rücklauf prüft denselben lokalen Puffer ab Startsample 0 gegen den MVP-Modus.", "RX-Rücklauf ist lokale Diagnose und ersetzt keinen echten Funkempfang.", rxRuecklaufBereit ? "RX-Rücklaufdiagnose als nächsten Laborhandgriff freigeben." : "Loopback- und Samplepufferbeleg zuerst blockierungsfrei herstellen."),
            new(5, "Sendesperre", loopback.ProduktiverFb2TxWeiterGesperrt ? "OK" : "Sperre", "CAT-PTT, Audioausgabe, Sendemotor, Mesh-Weiterleitung und produktiver FB2-TX bleiben gesperrt.", "Keine automatische Aussendung und keine wiederholte Pufferwiedergabe aus diesem Beleg.", loopback.ProduktiverFb2TxWeiterGesperrt ? "Sendesperre sichtbar mitführen und erst in einem eigenen Freigabeschritt ändern." : "Produktive FB2-TX-Sperre wiederherstellen.")
        ];

        // A single blocked point is enough to set the whole record to "Sperre".
        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        var samplepufferStatus = blockierendePunkte > 0 ? "Sperre" : "OK";
        var bit = samplepufferStatus == "OK"
            ? $"FB2-MVP-Samplepuffer/RX-Rücklauf: lokaler {modus.AnzeigeName}-Puffer mit {sampleAnzahl:N0} Samples und CRC {pufferPruefsumme:X4} bereit; keine TRX-Ausgabe."
            : $"FB2-MVP-Samplepuffer/RX-Rücklauf: gesperrt, {blockierendePunkte} blockierende Punkt(e); Audioton/Loopback oder Sendesperre nicht bereit.";
        // :N0 follows the current culture's thousands separator, and :X4 prints the CRC as four
        // uppercase hex digits.
        var zeile = $"FB2-MVP-Samplepuffer/RX-Rücklauf · Status {samplepufferStatus} · Modus {modus.AnzeigeName} · {sampleAnzahl:N0} Samples · {samplesProSymbol:N0} Samples/Symbol · {symbolfenster:N0} Symbolfenster · Peak {spitzenwert:0.000} · RMS {effektivwert:0.000} · CRC {pufferPruefsumme:X4} · Kein TRX-Ausgang";
        var naechste = samplepufferStatus == "OK"
            ? "Als nächsten Schritt lokalen Samplepuffer gegen echten RX-Rücklauf auswerten und Ergebnis als Laborereignis speichern; PTT bleibt gesperrt."
            : "Audioton/Loopback, Samplepuffer und Sendesperre klären; danach RX-Rücklaufdiagnose erneut erzeugen.";

        return new FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer(
            samplepufferStatus,
            samplepufferBereit,
            rxRuecklaufBereit,
            true,
            modus.AnzeigeName,
            abtastrateHz,
            sampleAnzahl,
            samplesProSymbol,
            symbolfenster,
            startfrequenzHz,
            tonabstandHz,
            spitzenwert,
            effektivwert,
            pufferPruefsumme,
            punkte.Length,
            blockierendePunkte,
            bit,
            zeile,
            naechste,
            punkte);
    }

    /// <summary>
    /// Turns a sample-buffer record into a report section. Its detail text is the buffer line
    /// followed by every point as "NN Area Status: Nachweis …, Freigabe …", separated by " · ",
    /// with numbers padded to two digits (1 becomes "01").
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpSamplepufferBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer samplepuffer)
    {
        var punkteText = string.Join(" · ", samplepuffer.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Samplepuffer/RX-Rücklauf",
            samplepuffer.Status,
            samplepuffer.Kurzfassung,
            $"{samplepuffer.Pufferzeile} · {punkteText}",
            samplepuffer.NaechsteAktion);
    }

    /// <summary>
    /// Builds the RX lab event from a sample buffer. It re-checks the buffer's flags and status,
    /// derives an ID and two chained checksums, and decides whether the event can appear in report
    /// and export. Its output feeds ErzeugeFolgebelegFb2MvpArtefaktbeleg.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis ErzeugeFolgebelegFb2MvpRxLaborereignis(FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer samplepuffer)
    {
        var quelle = "lokaler FB2-MVP-Samplepuffer/RX-Rücklauf";
        // All four conditions must hold. A buffer with status "OK" but a false RX-return flag
        // still blocks the event.
        var ereignisBereit = samplepuffer.SamplepufferBereit && samplepuffer.RxRuecklaufdiagnoseBereit && !IstSperre(samplepuffer.Status) && samplepuffer.BlockierendePunkte == 0;
        var sendesperreBereit = samplepuffer.ProduktiverFb2TxWeiterGesperrt;
        // The ID joins the buffer CRC, the sample count and the window count. The counts have no
        // format, so they carry no grouping separators. Example: CRC 0x1A2B, 20000 samples and 125
        // windows give "FB2-MVP-RXL-1A2B-20000-125". The artifact stage later derives its file
        // names from this ID.
        var ereigniskennung = $"FB2-MVP-RXL-{samplepuffer.PufferPruefsumme:X4}-{samplepuffer.SampleAnzahl}-{samplepuffer.Symbolfenster}";
        // The return checksum includes the ID and the source text. The event checksum below then
        // includes the return checksum, so any change in the buffer changes both.
        var ruecklaufPruefsumme = BerechneFb2MvpRuecklaufPruefsumme(samplepuffer, ereigniskennung, quelle);
        var ereignisPruefsumme = BerechneFb2MvpRxLaborereignisPruefsumme(samplepuffer, ereigniskennung, quelle, ruecklaufPruefsumme);
        // Kept as an unexpanded hint string. No environment variable is resolved here, and the
        // artifact stage uses the text as its folder as is.
        var speicherhinweis = "%APPDATA%\\FunkBruecke\\fb2-mvp-rx-laborereignisse";
        // A checksum that happens to be 0 counts as missing and blocks the event, even if every
        // other condition holds.
        var artefaktGeplant = ereignisBereit && sendesperreBereit && ruecklaufPruefsumme != 0 && ereignisPruefsumme != 0;
        // The ID always starts with a fixed non-empty prefix, so in practice this flag equals
        // artefaktGeplant.
        var inBerichtUndExport = artefaktGeplant && !string.IsNullOrWhiteSpace(ereigniskennung);

        FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignisPunkt[] punkte =
        [
            new(1, "Samplepuffer-Grundlage", ereignisBereit ? "OK" : "Sperre", samplepuffer.Kurzfassung, "Ein RX-Laborereignis darf nur aus einem blockierungsfreien lokalen Samplepuffer entstehen.", ereignisBereit ? "Samplepuffer als Ereignisquelle übernehmen." : samplepuffer.NaechsteAktion),
            new(2, "Ereigniskennung", artefaktGeplant ? "OK" : "Sperre", $"Kennung {ereigniskennung}, Quelle {quelle}, Modus {samplepuffer.MvpModus}.", "Die Kennung verbindet Puffer-CRC, Sampleanzahl und Symbolfenster für spätere Wiederanalyse.", artefaktGeplant ? "Ereigniskennung in Bericht, Export und Laborliste übernehmen." : "Erst blockierungsfreien RX-Rücklaufbeleg herstellen."),
            new(3, "Rücklaufsignatur", artefaktGeplant ? "OK" : "Sperre", $"Puffer-CRC {samplepuffer.PufferPruefsumme:X4}, Rücklauf-CRC {ruecklaufPruefsumme:X4}, Ereignis-CRC {ereignisPruefsumme:X4}.", "Die Signaturen sind lokale Prüfdaten und ersetzen keinen echten Funkempfang.", artefaktGeplant ? "Rücklaufsignatur als späteren Vergleichsanker sichern." : "RX-Rücklaufdiagnose erneut erzeugen."),
            new(4, "Wiederauffindbarkeit", inBerichtUndExport ? "OK" : "Sperre", $"Ablagehinweis {speicherhinweis}; Wiederfinden über Kennung {ereigniskennung} und CRC {ereignisPruefsumme:X4}.", "v0.9.77 führt das Ereignis in Bericht und Export; echte Sampledateien bleiben ein eigener späterer Schritt.", inBerichtUndExport ? "Laborereignis als wiederauffindbaren Beleg mitführen." : "Ereigniskennung und Prüfsummen erst vollständig bilden."),
            new(5, "Sendesperre", sendesperreBereit ? "OK" : "Sperre", "Audioausgang, Sendemotor, CAT-PTT, Mesh-Weiterleitung und produktiver FB2-TX bleiben gesperrt.", "Ein Laborereignis darf keine Aussendung, keine PTT und keine automatische Wiedergabe auslösen.", sendesperreBereit ? "Sendesperre unverändert sichtbar mitführen." : "Produktive FB2-TX-Sperre vor weiteren Laborbelegen wiederherstellen.")
        ];

        // As in the buffer stage, one blocked point sets the overall status to "Sperre".
        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        var laborereignisStatus = blockierendePunkte > 0 ? "Sperre" : "OK";
        var bit = laborereignisStatus == "OK"
            ? $"FB2-MVP-RX-Laborereignis: {ereigniskennung} aus lokalem {samplepuffer.MvpModus}-Samplepuffer bereit; Ereignis-CRC {ereignisPruefsumme:X4}, keine TRX-Ausgabe."
            : $"FB2-MVP-RX-Laborereignis: gesperrt, {blockierendePunkte} blockierende Punkt(e); Samplepuffer/RX-Rücklauf oder Sendesperre nicht bereit.";
        var zeile = $"FB2-MVP-RX-Laborereignis · Status {laborereignisStatus} · Kennung {ereigniskennung} · Quelle {quelle} · Modus {samplepuffer.MvpModus} · Samples {samplepuffer.SampleAnzahl:N0} · Symbolfenster {samplepuffer.Symbolfenster:N0} · Puffer-CRC {samplepuffer.PufferPruefsumme:X4} · Rücklauf-CRC {ruecklaufPruefsumme:X4} · Ereignis-CRC {ereignisPruefsumme:X4} · Keine PTT";
        var naechste = laborereignisStatus == "OK"
            ? "Als nächsten Schritt das Laborereignis mit echter Sampledatei oder WAV-Rücklauf verknüpfen; PTT bleibt gesperrt."
            : "Samplepuffer/RX-Rücklauf blockierungsfrei herstellen und Laborereignis danach erneut bilden.";

        return new FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis(
            laborereignisStatus,
            artefaktGeplant,
            inBerichtUndExport,
            inBerichtUndExport,
            sendesperreBereit,
            ereigniskennung,
            quelle,
            samplepuffer.MvpModus,
            samplepuffer.SampleAnzahl,
            samplepuffer.Symbolfenster,
            samplepuffer.PufferPruefsumme,
            ruecklaufPruefsumme,
            ereignisPruefsumme,
            speicherhinweis,
            punkte.Length,
            blockierendePunkte,
            bit,
            zeile,
            naechste,
            punkte);
    }

    /// <summary>
    /// Turns an RX lab event into a report section, using the same point layout as the other report
    /// builders, led by the event line.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpRxLaborereignisBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis laborereignis)
    {
        var punkteText = string.Join(" · ", laborereignis.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-RX-Laborereignis",
            laborereignis.Status,
            laborereignis.Kurzfassung,
            $"{laborereignis.Ereigniszeile} · {punkteText}",
            laborereignis.NaechsteAktion);
    }

    /// <summary>
    /// Plans the JSON and WAV artifact names from a ready lab event and binds them with two
    /// checksums. The record is "OK" only if the event is ready, findable and in report/export, and
    /// the TX lock is still set.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg ErzeugeFolgebelegFb2MvpArtefaktbeleg(FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis laborereignis)
    {
        // Every event flag is checked again here, together with its status and blocked count, so a
        // blocked event can never yield a planned artifact.
        var ereignisBereit = laborereignis.EreignisBereit && laborereignis.Wiederauffindbar && laborereignis.InBerichtUndExport && !IstSperre(laborereignis.Status) && laborereignis.BlockierendePunkte == 0;
        var artefaktBereich = laborereignis.ProduktiverFb2TxWeiterGesperrt;
        // The lowercased ID is the shared base name. Example: "FB2-MVP-RXL-1A2B-20000-125" becomes
        // "fb2-mvp-rxl-1a2b-20000-125.json" and "fb2-mvp-rxl-1a2b-20000-125-ruecklauf.wav".
        var basis = laborereignis.Ereigniskennung.ToLowerInvariant();
        var jsonDateiname = basis + ".json";
        var wavDateiname = basis + "-ruecklauf.wav";
        var artefaktOrdner = laborereignis.Speicherhinweis;
        // Both names end in a fixed suffix, so they are never blank. Both planned flags therefore
        // follow ereignisBereit alone.
        var jsonArtefaktGeplant = ereignisBereit && !string.IsNullOrWhiteSpace(jsonDateiname);
        var wavRuecklaufGeplant = ereignisBereit && !string.IsNullOrWhiteSpace(wavDateiname);
        // Metadata count as complete only if the sample count is positive, the mode name is not
        // blank, and none of the three earlier checksums is 0.
        var metadatenVollstaendig = ereignisBereit && laborereignis.SampleAnzahl > 0 && !string.IsNullOrWhiteSpace(laborereignis.MvpModus) && laborereignis.EreignisPruefsumme != 0 && laborereignis.RuecklaufPruefsumme != 0 && laborereignis.PufferPruefsumme != 0;
        // The artifact checksum binds the ID, folder, both file names, mode, sample count and all
        // three earlier checksums. It is computed before the metadata checksum because the
        // metadata checksum takes it as input.
        var artefaktPruefsumme = BerechneFb2MvpArtefaktPruefsumme(laborereignis, jsonDateiname, wavDateiname, artefaktOrdner);
        var metadatenPruefsumme = BerechneFb2MvpArtefaktMetadatenPruefsumme(laborereignis, artefaktPruefsumme, jsonArtefaktGeplant, wavRuecklaufGeplant, metadatenVollstaendig);
        // The overall plan needs every earlier flag plus two non-zero checksums. A zero checksum
        // blocks the plan without blocking any of the five points.
        var artefaktGeplant = ereignisBereit && jsonArtefaktGeplant && wavRuecklaufGeplant && metadatenVollstaendig && artefaktBereich && artefaktPruefsumme != 0 && metadatenPruefsumme != 0;

        FunkbrueckeBetaFolgebelegFb2MvpArtefaktbelegPunkt[] punkte =
        [
            new(1, "Laborereignis-Grundlage", ereignisBereit ? "OK" : "Sperre", laborereignis.Kurzfassung, "Ein Artefaktbeleg darf nur aus einem bereiten und wiederauffindbaren RX-Laborereignis entstehen.", ereignisBereit ? "RX-Laborereignis als Artefaktquelle übernehmen." : laborereignis.NaechsteAktion),
            new(2, "JSON-Artefakt", jsonArtefaktGeplant ? "OK" : "Sperre", $"Geplante Metadaten-Datei {artefaktOrdner}\\{jsonDateiname}.", "JSON enthält später Ereigniskennung, Modus, Samples, Prüfsummen und Sicherheitsstatus.", jsonArtefaktGeplant ? "JSON-Artefaktnamen in Bericht und Export mitführen." : "Erst Ereigniskennung und Ablagehinweis vollständig bilden."),
            new(3, "WAV-Rücklauf", wavRuecklaufGeplant ? "OK" : "Sperre", $"Geplante Rücklauf-Datei {artefaktOrdner}\\{wavDateiname}.", "WAV bleibt ein lokaler Labor-Rücklaufanker und wird nicht automatisch abgespielt.", wavRuecklaufGeplant ? "WAV-Rücklaufnamen als späteren Reproduktionsanker sichern." : "RX-Laborereignis zuerst wiederauffindbar herstellen."),
            new(4, "Metadatenbindung", metadatenVollstaendig ? "OK" : "Sperre", $"Ereignis-CRC {laborereignis.EreignisPruefsumme:X4}, Artefakt-CRC {artefaktPruefsumme:X4}, Metadaten-CRC {metadatenPruefsumme:X4}.", "Die Prüfsummen binden JSON, WAV-Hinweis und RX-Laborereignis für die spätere Wiederanalyse.", metadatenVollstaendig ? "Metadatenbindung als Vertrag für den Dateischreiber verwenden." : "Puffer-, Rücklauf- und Ereignisprüfsummen vervollständigen."),
            new(5, "Sendesperre", artefaktBereich ? "OK" : "Sperre", "Der Artefaktbeleg plant nur lokale Dateien; Audioausgang, Sendemotor, CAT-PTT, Mesh-Weiterleitung und produktiver FB2-TX bleiben gesperrt.", "Ein Artefaktbeleg darf weder PTT noch Wiedergabe noch automatische Weiterleitung auslösen.", artefaktBereich ? "Sendesperre unverändert sichtbar mitführen." : "Produktive FB2-TX-Sperre vor dem Artefaktbeleg wiederherstellen.")
        ];

        // A blocked point sets the artifact status to "Sperre" even when artefaktGeplant was true.
        var blockierendePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        var artefaktstatus = blockierendePunkte > 0 ? "Sperre" : "OK";
        var bit = artefaktstatus == "OK"
            ? $"FB2-MVP-Artefaktbeleg: JSON {jsonDateiname} und WAV {wavDateiname} für {laborereignis.Ereigniskennung} geplant; Metadaten-CRC {metadatenPruefsumme:X4}, keine TRX-Ausgabe."
            : $"FB2-MVP-Artefaktbeleg: gesperrt, {blockierendePunkte} blockierende Punkt(e); RX-Laborereignis oder Sendesperre nicht bereit.";
        var zeile = $"FB2-MVP-Artefaktbeleg · Status {artefaktstatus} · Kennung {laborereignis.Ereigniskennung} · Ordner {artefaktOrdner} · JSON {jsonDateiname} · WAV {wavDateiname} · Modus {laborereignis.MvpModus} · Samples {laborereignis.SampleAnzahl:N0} · Ereignis-CRC {laborereignis.EreignisPruefsumme:X4} · Artefakt-CRC {artefaktPruefsumme:X4} · Metadaten-CRC {metadatenPruefsumme:X4} · Keine PTT";
        var naechste = artefaktstatus == "OK"
            ? "Als nächsten Schritt den echten JSON-/WAV-Dateischreiber ergänzen und das Artefakt danach aus der Oberfläche öffnen; PTT bleibt gesperrt."
            : "RX-Laborereignis blockierungsfrei herstellen und Artefaktbeleg danach erneut bilden.";

        return new FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg(
            artefaktstatus,
            artefaktGeplant,
            jsonArtefaktGeplant,
            wavRuecklaufGeplant,
            metadatenVollstaendig,
            artefaktBereich,
            laborereignis.Ereigniskennung,
            artefaktOrdner,
            jsonDateiname,
            wavDateiname,
            laborereignis.MvpModus,
            laborereignis.SampleAnzahl,
            laborereignis.EreignisPruefsumme,
            artefaktPruefsumme,
            metadatenPruefsumme,
            punkte.Length,
            blockierendePunkte,
            bit,
            zeile,
            naechste,
            punkte);
    }

    /// <summary>
    /// Turns an artifact record into a report section, with the artifact line first and then the
    /// formatted points.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpArtefaktbelegBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg)
    {
        var punkteText = string.Join(" · ", artefaktbeleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Artefaktbeleg",
            artefaktbeleg.Status,
            artefaktbeleg.Kurzfassung,
            $"{artefaktbeleg.Artefaktzeile} · {punkteText}",
            artefaktbeleg.NaechsteAktion);
    }

    /// <summary>
    /// Matches the given name case-insensitively against each catalog entry's display name or short
    /// name and takes the first hit. A null or unknown name matches nothing and yields the 4-FSK
    /// definition.
    /// </summary>
    private static Fb2ModusDefinition ErmittleFb2MvpModusDefinition(string mvpModus)
    {
        return Fb2ModusKatalog.Alle.FirstOrDefault(definition =>
            string.Equals(definition.AnzeigeName, mvpModus, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(definition.Kurzname, mvpModus, StringComparison.OrdinalIgnoreCase))
            ?? Fb2ModusKatalog.Hole(Fb2UebertragungsModus.VierFsk);
    }

    /// <summary>
    /// Accepts peak and RMS limits only within (0, 1], with RMS strictly below peak. Example: 0.42
    /// and 0.297 pass, while 0.3 and 0.3 fail.
    /// </summary>
    private static bool IstFb2MvpPegelgrenzeGueltig(double spitzenwertGrenze, double effektivwertGrenze)
    {
        return spitzenwertGrenze > 0 && spitzenwertGrenze <= 1 && effektivwertGrenze > 0 && effektivwertGrenze <= 1 && effektivwertGrenze < spitzenwertGrenze;
    }

    private static ushort BerechneFb2MvpSamplepufferPruefsumme(
        Fb2ModusDefinition modus,
        int abtastrateHz,
        int sampleAnzahl,
        int samplesProSymbol,
        int symbolfenster,
        int startfrequenzHz,
        int tonabstandHz,
        double spitzenwert,
        double effektivwert)
    {
        // Every geometry and level value goes into the text, so a change in any of them changes
        // the CRC. Interpolation uses the current culture, so the decimal separator in the levels,
        // and with it the checksum, follows that culture.
        var text = $"{modus.Kurzname}|{modus.SymbolrateBaud}|{abtastrateHz}|{sampleAnzahl}|{samplesProSymbol}|{symbolfenster}|{startfrequenzHz}|{tonabstandHz}|{spitzenwert:0.000}|{effektivwert:0.000}";
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Joins the area and all parts with "|". Example: ("A", "b", "c") gives "A|b|c"; with no parts
    /// the text is "A|".
    /// </summary>
    private static ushort BerechneFb2MvpFolgePruefsumme(string bereich, params string[] teile)
    {
        var text = bereich + "|" + string.Join("|", teile);
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }

    private static ushort BerechneFb2MvpRuecklaufPruefsumme(
        FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer samplepuffer,
        string ereigniskennung,
        string quelle)
    {
        // Binds the event ID and source to the buffer values. The buffer CRC appears as four hex
        // digits, so the result chains on top of it.
        var text = $"{ereigniskennung}|{quelle}|{samplepuffer.MvpModus}|{samplepuffer.SampleAnzahl}|{samplepuffer.SamplesProSymbol}|{samplepuffer.Symbolfenster}|{samplepuffer.PufferPruefsumme:X4}|{samplepuffer.Spitzenwert:0.000}|{samplepuffer.Effektivwert:0.000}";
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }

    private static ushort BerechneFb2MvpRxLaborereignisPruefsumme(
        FunkbrueckeBetaFolgebelegFb2MvpSamplepuffer samplepuffer,
        string ereigniskennung,
        string quelle,
        ushort ruecklaufPruefsumme)
    {
        // Also includes the buffer status and the TX-lock flag, which prints as "True" or "False".
        // A blocked buffer or a released lock therefore gives a different event checksum.
        var text = $"{ereigniskennung}|{quelle}|{samplepuffer.Status}|{samplepuffer.MvpModus}|{samplepuffer.AbtastrateHz}|{samplepuffer.SampleAnzahl}|{samplepuffer.Symbolfenster}|{samplepuffer.PufferPruefsumme:X4}|{ruecklaufPruefsumme:X4}|{samplepuffer.ProduktiverFb2TxWeiterGesperrt}";
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }

    private static ushort BerechneFb2MvpArtefaktPruefsumme(
        FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis laborereignis,
        string jsonDateiname,
        string wavDateiname,
        string artefaktOrdner)
    {
        // Covers the folder and both file names, so renaming either file or changing the folder
        // hint changes the artifact checksum.
        var text = $"{laborereignis.Ereigniskennung}|{artefaktOrdner}|{jsonDateiname}|{wavDateiname}|{laborereignis.MvpModus}|{laborereignis.SampleAnzahl}|{laborereignis.PufferPruefsumme:X4}|{laborereignis.RuecklaufPruefsumme:X4}|{laborereignis.EreignisPruefsumme:X4}";
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }

    private static ushort BerechneFb2MvpArtefaktMetadatenPruefsumme(
        FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis laborereignis,
        ushort artefaktPruefsumme,
        bool jsonArtefaktGeplant,
        bool wavRuecklaufGeplant,
        bool metadatenVollstaendig)
    {
        // The three planning flags are part of the text. The same event with different readiness
        // therefore yields a different metadata checksum.
        var text = $"{laborereignis.Status}|{laborereignis.Ereigniskennung}|{laborereignis.Quelle}|{laborereignis.MvpModus}|{laborereignis.SampleAnzahl}|{laborereignis.Symbolfenster}|{laborereignis.EreignisPruefsumme:X4}|{artefaktPruefsumme:X4}|{jsonArtefaktGeplant}|{wavRuecklaufGeplant}|{metadatenVollstaendig}|{laborereignis.ProduktiverFb2TxWeiterGesperrt}";
        return FunkbrueckePaketCodec.Crc16Ccitt(System.Text.Encoding.UTF8.GetBytes(text));
    }
}
