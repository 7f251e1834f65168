/*
 * Builds an immutable description of the receive input buffer and decides from sample count,
 * sample rate and an active flag whether that buffer is ready as a candidate for shadow analysis.
 * ErzeugeQuelle derives the duration, readiness and a status text, then seals all of them with a
 * 16-bit checksum. PruefeQuelle recomputes everything from the stored inputs and requires an exact
 * match, so an edited or hand-built instance is rejected.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Schattenquelle zwischen realem SB-R-Audioeingang und späteren RX-Pfaden.
///
/// Der Codec beschreibt ausschließlich, ob der interne Eingangspuffer als
/// Kandidat für eine spätere Schattenanalyse vorbereitet ist. Er liest weder
/// aktive WASAPI-Capture-Geräte noch eine zukünftige SB-R-Sampleentscheidung.
/// </summary>
public static class Fb2SchmalbandAudioRxKandidatenQuelleCodec
{
    private const string StandardQuelle = "SB-R-Eingangspuffer";
    private const string LaborQuelle = "SB-R-Laborquelle";

    /// <summary>
    /// Readiness threshold in samples; at 48000 Hz this is half a second of input.
    /// </summary>
    public const int MindestSamples = 24_000;

    public static Fb2SchmalbandAudioRxKandidatenQuelle ErzeugeQuelle(
        int eingangSamples,
        int abtastrateHz,
        bool eingangAktiv,
        string quelle = StandardQuelle)
    {
        // Negative counts and rates are clamped to zero first, so the duration is never negative
        // and a zero rate gives duration 0 instead of a division by zero.
        var samples = Math.Max(0, eingangSamples);
        var rate = Math.Max(0, abtastrateHz);
        var dauer = rate > 0 ? samples / (double)rate : 0;
        // Example: 24000 samples at 48000 Hz gives 0.5 s and, with an active input, ready; 23999
        // samples stays not ready.
        var istBereit = eingangAktiv && rate > 0 && samples >= MindestSamples;
        // A blank name falls back to the default and any other name is trimmed, so a stored name
        // with surrounding spaces fails PruefeQuelle.
        var namePruef = string.IsNullOrWhiteSpace(quelle) ? StandardQuelle : quelle.Trim();
        var hinweis = ErzeugeHinweis(samples, rate, eingangAktiv, istBereit);

        return new Fb2SchmalbandAudioRxKandidatenQuelle(
            namePruef,
            samples,
            rate,
            dauer,
            eingangAktiv,
            istBereit,
            hinweis,
            BerechneQuellePruefsumme(namePruef, samples, rate, dauer, eingangAktiv, istBereit, hinweis));
    }

    /// <summary>
    /// Fixed reference instance with no samples and an inactive input, so it is never ready and
    /// carries the inactive hint.
    /// </summary>
    public static Fb2SchmalbandAudioRxKandidatenQuelle ErzeugeLaborQuelle()
    {
        return ErzeugeQuelle(0, 48_000, false, LaborQuelle);
    }

    public static bool PruefeQuelle(Fb2SchmalbandAudioRxKandidatenQuelle? quelle)
    {
        if (quelle is null)
            return false;

        var erwartet = ErzeugeQuelle(
            quelle.EingangSamples,
            quelle.AbtastrateHz,
            quelle.EingangAktiv,
            quelle.Quelle);

        // Duration is compared with a small tolerance because it is a double; the checksum sees it
        // only in whole milliseconds.
        return quelle.Quelle == erwartet.Quelle &&
               quelle.EingangSamples == erwartet.EingangSamples &&
               quelle.AbtastrateHz == erwartet.AbtastrateHz &&
               Math.Abs(quelle.DauerSekunden - erwartet.DauerSekunden) < 0.000001 &&
               quelle.EingangAktiv == erwartet.EingangAktiv &&
               quelle.IstBereit == erwartet.IstBereit &&
               quelle.Hinweis == erwartet.Hinweis &&
               quelle.QuellePruefsumme == erwartet.QuellePruefsumme;
    }

    /// <summary>
    /// Checks run in a fixed order, so an inactive input reports the inactive text even when the
    /// rate is also zero.
    /// </summary>
    private static string ErzeugeHinweis(
        int eingangSamples,
        int abtastrateHz,
        bool eingangAktiv,
        bool istBereit)
    {
        if (!eingangAktiv)
            return "Eingangspuffer nicht aktiv; Schattenannahme nutzt weiter die interne Laborquelle.";
        if (abtastrateHz <= 0)
            return "Eingangspuffer ohne gültige Abtastrate; Schattenannahme nutzt weiter die interne Laborquelle.";
        if (eingangSamples < MindestSamples)
            return "Eingangspuffer sammelt noch Samples für die spätere Schattenquelle.";
        if (!istBereit)
            return "Eingangspuffer ist noch nicht als Schattenquelle bereit.";

        return "Eingangspuffer ist als Schattenquelle vorbereitet; noch ohne produktive SB-R-Sampleentscheidung.";
    }

    /// <summary>
    /// Writes the fields in a fixed order and hashes them with FunkbrueckePaketCodec.Crc16Ccitt;
    /// changing the order or the encoding changes every checksum.
    /// </summary>
    private static ushort BerechneQuellePruefsumme(
        string quelle,
        int eingangSamples,
        int abtastrateHz,
        double dauerSekunden,
        bool eingangAktiv,
        bool istBereit,
        string hinweis)
    {
        var daten = new List<byte>();
        SchreibeText(daten, quelle);
        SchreibeInt32(daten, eingangSamples);
        SchreibeInt32(daten, abtastrateHz);
        // Duration enters as rounded milliseconds, e.g. 0.5 s becomes 500.
        SchreibeInt32(daten, (int)Math.Round(dauerSekunden * 1000));
        daten.Add(eingangAktiv ? (byte)1 : (byte)0);
        daten.Add(istBereit ? (byte)1 : (byte)0);
        SchreibeText(daten, hinweis);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Big-endian length prefix before the UTF-8 bytes keeps adjacent strings from running into
    /// each other; null and empty produce the same bytes.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string? wert)
    {
        var roh = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, roh.Length);
        daten.AddRange(roh);
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
