/*
 * Builds a display-only summary of one audio search from the per-mode attempt results and the hit
 * list. Erzeuge keeps only successful hits, counts frames, link beacons and distinct senders and
 * targets, picks the hit with the best signal quality, and asks BewerteMehrfachRx to judge whether
 * several distinct frames lie far enough apart in time. That judgement's status and detail go both
 * into the record fields and into the short summary text. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Fasst geprüfte Modusversuche nur für die Sichtprüfung zusammen.
/// Sie berechnet keine Senderichtung und ändert keine Protokolldecodierung.
/// </summary>
public sealed record Fb2AudioSuchBilanz(
    int ModusVersuche,
    int GueltigeTreffer,
    int RahmenTreffer,
    int LinkBakeTreffer,
    int UnterschiedlicheAbsender,
    int UnterschiedlicheZiele,
    double BesteSignalQualitaet,
    double? BesterSnrDb,
    string MehrfachRxStatus,
    string MehrfachRxDetail,
    string Kurzfassung)
{
    /// <summary>
    /// Minimum gap in samples between the start positions of neighbouring distinct frames for them
    /// to count as safely separated; a gap of exactly 24,000 already qualifies because the check
    /// uses &gt;=.
    /// </summary>
    private const int MehrfachRxSichererStartabstandSamples = 24_000;

    public static Fb2AudioSuchBilanz Erzeuge(
        IReadOnlyList<Fb2AudioEmpfangsErgebnis> modusErgebnisse,
        IReadOnlyList<Fb2AudioEmpfangsErgebnis> gueltigeTreffer)
    {
        // Only hits marked successful count; modusErgebnisse is used just for its Count, so the
        // two lists need not match in length.
        var erfolgreich = gueltigeTreffer.Where(ergebnis => ergebnis.Erfolgreich).ToArray();
        // Blank senders are dropped and case is ignored, so "AB1" and "ab1" count once; successful
        // hits without a frame add nothing here.
        var absender = erfolgreich.Where(ergebnis => ergebnis.Rahmen is not null).Select(ergebnis => ergebnis.Rahmen!.Kopf.Absender).Where(text => !string.IsNullOrWhiteSpace(text)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        var ziele = erfolgreich.Where(ergebnis => ergebnis.Rahmen is not null).Select(ergebnis => ergebnis.Rahmen!.Kopf.Empfaenger).Where(text => !string.IsNullOrWhiteSpace(text)).Distinct(StringComparer.OrdinalIgnoreCase).Count();
        // FirstOrDefault gives null when nothing succeeded, which the constructor call turns into
        // quality 0.0 and a null SNR.
        var bester = erfolgreich.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).FirstOrDefault();
        var mehrfachRx = BewerteMehrfachRx(erfolgreich);
        var fassung = erfolgreich.Length == 0
            ? $"0 Treffer aus {modusErgebnisse.Count} Modusversuch(en)."
            : $"{erfolgreich.Length} Treffer aus {modusErgebnisse.Count} Modusversuch(en), " +
              $"{absender} Absender, {ziele} Ziel(e), Mehrfach-RX {mehrfachRx.Status}.";

        return new Fb2AudioSuchBilanz(
            modusErgebnisse.Count,
            erfolgreich.Length,
            erfolgreich.Count(ergebnis => ergebnis.Rahmen is not null),
            erfolgreich.Count(ergebnis => ergebnis.LinkBake is not null),
            absender,
            ziele,
            bester?.SignalQualitaet ?? 0.0,
            bester?.SnrDb,
            mehrfachRx.Status,
            mehrfachRx.Detail,
            fassung);
    }

    private static Fb2MehrfachRxBewertung BewerteMehrfachRx(
        IReadOnlyList<Fb2AudioEmpfangsErgebnis> treffer)
    {
        // Repeated decodings of the same frame, matched by mode, type, sequence number, sender,
        // target and payload checksum, collapse to the copy with the highest signal quality;
        // sorting by start sample lets neighbours be compared below.
        var eindeutig = treffer
            .Where(ergebnis => ergebnis.Rahmen is not null)
            .GroupBy(ergebnis => $"{ergebnis.Rahmen!.Kopf.Modus}:{ergebnis.Rahmen.Kopf.Art}:{ergebnis.Rahmen.Kopf.Sequenznummer}:{ergebnis.Rahmen.Kopf.Absender}:{ergebnis.Rahmen.Kopf.Empfaenger}:{ergebnis.Rahmen.Kopf.NutzdatenPruefsumme}")
            .Select(gruppe => gruppe.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).First())
            .OrderBy(ergebnis => ergebnis.StartSample)
            .ToArray();

        if (eindeutig.Length == 0)
        {
            return new Fb2MehrfachRxBewertung("keine Rahmen", "keine Rahmenkandidaten");
        }

        if (eindeutig.Length == 1)
        {
            var einzeln = eindeutig[0];
            // The format writes an explicit sign: 12 becomes "+12", -4 stays "-4" and 0 is "0".
            var offset = einzeln.FrequenzAbweichungHz is { } hz
                ? $"{hz:+0;-0;0} Hz"
                : "ohne Offsetangabe";
            return new Fb2MehrfachRxBewertung(
                "einzeln",
                $"Einzeltreffer {einzeln.Rahmen!.Kopf.Absender} -> {einzeln.Rahmen.Kopf.Empfaenger}, Offset {offset}.");
        }

        var absender = eindeutig
            .Select(ergebnis => ergebnis.Rahmen!.Kopf.Absender)
            .Where(text => !string.IsNullOrWhiteSpace(text))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();
        // With starts 1,000, 30,000 and 50,000 the neighbour gaps are 29,000 and 20,000, so the
        // minimum is 20,000 and the result falls to "Diagnose".
        var kleinsterAbstand = eindeutig
            .Zip(eindeutig.Skip(1), (links, rechts) => Math.Abs(rechts.StartSample - links.StartSample))
            .DefaultIfEmpty(0)
            .Min();
        var offsets = eindeutig
            .Select(ergebnis => ergebnis.FrequenzAbweichungHz)
            .Where(offset => offset.HasValue)
            .Select(offset => offset!.Value)
            .ToArray();
        var offsetText = offsets.Length == 0
            ? "keine Offsetangaben"
            : $"Offset {offsets.Min():+0;-0;0}..{offsets.Max():+0;-0;0} Hz";

        // Only the smallest gap decides, so one close pair makes the whole set a diagnosis case
        // even if the other frames are far apart.
        if (kleinsterAbstand >= MehrfachRxSichererStartabstandSamples)
        {
            return new Fb2MehrfachRxBewertung(
                "sicher getrennt",
                $"{eindeutig.Length} getrennte Rahmen von {absender} Absender(n), Mindestabstand {kleinsterAbstand:N0} Samples, {offsetText}.");
        }

        return new Fb2MehrfachRxBewertung(
            "Diagnose",
            $"{eindeutig.Length} Kandidaten von {absender} Absender(n), Mindestabstand {kleinsterAbstand:N0} Samples, {offsetText}; gleichzeitige Mehrfachdekodierung bleibt Diagnose.");
    }

    /// <summary>
    /// Status is the short label used in the summary text, and Detail holds the longer explanation.
    /// </summary>
    private sealed record Fb2MehrfachRxBewertung(
        string Status,
        string Detail);
}
