/*
 * Turns a test evaluation of a narrowband audio RX recording into a plan of per-symbol sample
 * decisions. ErzeugePlan takes the symbol sampling plan from the evaluation's shadow chain and
 * reads one sample at each point's centre. It quantises that sample into a symbol value and
 * compares it with the expected reference symbol, then adds up counts, the mean level, two message
 * texts and a CRC over all of it. Each decision carries its own CRC, and the plan CRC takes those
 * in list order, so PruefePlan can recompute both layers and reject a plan whose fields no longer
 * match. The release flag is false in every plan built here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxSampleEntscheidungsCodec
{
    /// <summary>
    /// Decisions are produced only when the evaluation is evaluable and the recording holds at
    /// least the expected frame samples. Otherwise the list is empty, so all counts and the mean
    /// level come out zero.
    /// </summary>
    public static Fb2SchmalbandAudioRxSampleEntscheidungsPlan ErzeugePlan(
        Fb2SchmalbandAudioRxTestAuswertung testAuswertung)
    {
        ArgumentNullException.ThrowIfNull(testAuswertung);

        var symbolAbtastPlan = HoleAbtastPlan(testAuswertung);
        var aufzeichnung = testAuswertung.Aufzeichnung;
        // A null sample list is treated as empty, which fails the length check below unless zero
        // frame samples are expected.
        var samples = aufzeichnung.Samples ?? Array.Empty<double>();
        var darfEntscheiden = testAuswertung.IstAuswertbar &&
                              samples.Count >= testAuswertung.ErwarteteRahmenSamples;
        var entscheidungen = darfEntscheiden
            ? symbolAbtastPlan.Punkte
                .Select(punkt => ErzeugeEntscheidung(punkt, samples, darfEntscheiden))
                .ToArray()
            : Array.Empty<Fb2SchmalbandAudioRxSampleEntscheidung>();

        var entscheidbareSymbole = entscheidungen.Count(entscheidung => entscheidung.IstEntscheidbar);
        var referenzTreffer = entscheidungen.Count(entscheidung => entscheidung.IstReferenzTreffer);
        // Undecidable points count neither as hit nor as deviation. For example, 10 decidable
        // symbols with 7 hits give 3 deviations.
        var abweichungen = entscheidbareSymbole - referenzTreffer;
        // The mean covers decidable points only, and Math.Round defaults to banker's rounding, so
        // an average of 42.5 gives 42 and 43.5 gives 44. PruefePlan repeats this exact formula and
        // must stay in step with it.
        var mittlererPegel = entscheidbareSymbole == 0
            ? 0
            : (int)Math.Round(entscheidungen
                .Where(entscheidung => entscheidung.IstEntscheidbar)
                .Average(entscheidung => entscheidung.PegelProzent));
        // An evaluation whose checksum is zero is not counted as valid, even if it reports itself
        // valid.
        var istGueltig = testAuswertung.IstGueltig && testAuswertung.AuswertungPruefsumme != 0;
        var istAuswertbar = testAuswertung.IstAuswertbar && entscheidbareSymbole > 0;
        var istFreigegeben = false;
        // An empty decision list is conclusive as long as the evaluation is valid; otherwise every
        // decision's own CRC must recompute.
        var istSchluessigeEntscheidung = istGueltig &&
                                       (entscheidungen.Length == 0 ||
                                        entscheidungen.All(PruefeEntscheidung));
        var meldung = ErzeugeMeldung(
            testAuswertung,
            istAuswertbar,
            entscheidbareSymbole,
            referenzTreffer,
            abweichungen,
            mittlererPegel);
        var naechsteAktion = ErzeugeNaechsteAktion(testAuswertung, istAuswertbar, abweichungen);
        // The checksum is computed last because it covers both texts and every decision CRC;
        // changing any field afterwards makes PruefePlan return false.
        var pruefsumme = BerechnePlanPruefsumme(
            testAuswertung,
            entscheidungen,
            symbolAbtastPlan.SymbolAnzahl,
            entscheidbareSymbole,
            referenzTreffer,
            abweichungen,
            mittlererPegel,
            istAuswertbar,
            istFreigegeben,
            istSchluessigeEntscheidung,
            meldung,
            naechsteAktion);

        // The conclusiveness flag goes into the slot that PruefePlan reads back as IstGueltig, so
        // argument order here and there must stay aligned.
        return new Fb2SchmalbandAudioRxSampleEntscheidungsPlan(
            testAuswertung,
            entscheidungen,
            symbolAbtastPlan.SymbolAnzahl,
            entscheidbareSymbole,
            referenzTreffer,
            abweichungen,
            mittlererPegel,
            istAuswertbar,
            istFreigegeben,
            istSchluessigeEntscheidung,
            meldung,
            naechsteAktion,
            pruefsumme);
    }

    /// <summary>
    /// Returns false for null parts, for mismatched counts, mean level or CRC, and for any decision
    /// whose own CRC fails.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxSampleEntscheidungsPlan plan)
    {
        if (plan is null || plan.QuellAuswertung is null || plan.Entscheidungen is null)
        {
            return false;
        }

        // Only argument, format and overflow exceptions raised during recomputation become false;
        // any other exception propagates.
        try
        {
            // Counts and the mean are recomputed from the decision list instead of trusting the
            // stored totals.
            var entscheidbareSymbole = plan.Entscheidungen.Count(entscheidung => entscheidung.IstEntscheidbar);
            var referenzTreffer = plan.Entscheidungen.Count(entscheidung => entscheidung.IstReferenzTreffer);
            var mittlererPegel = entscheidbareSymbole == 0
                ? 0
                : (int)Math.Round(plan.Entscheidungen
                    .Where(entscheidung => entscheidung.IstEntscheidbar)
                    .Average(entscheidung => entscheidung.PegelProzent));
            // The stored texts are not regenerated here, only hashed, so an edited message is
            // caught through the CRC alone.
            var erwartetePruefsumme = BerechnePlanPruefsumme(
                plan.QuellAuswertung,
                plan.Entscheidungen,
                plan.SymbolAnzahl,
                plan.EntscheidbareSymbole,
                plan.ReferenzTreffer,
                plan.Abweichungen,
                plan.MittlererPegelProzent,
                plan.IstAuswertbar,
                plan.IstFreigegeben,
                plan.IstGueltig,
                plan.Meldung,
                plan.NaechsteAktion);

            return plan.SymbolAnzahl >= 0 &&
                   plan.EntscheidbareSymbole == entscheidbareSymbole &&
                   plan.ReferenzTreffer == referenzTreffer &&
                   plan.Abweichungen == entscheidbareSymbole - referenzTreffer &&
                   plan.MittlererPegelProzent == mittlererPegel &&
                   plan.PlanPruefsumme == erwartetePruefsumme &&
                   plan.Entscheidungen.All(PruefeEntscheidung);
        }
        catch (Exception ausnahme) when (
            ausnahme is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    private static Fb2SchmalbandAudioRxSymbolAbtastPlan HoleAbtastPlan(
        Fb2SchmalbandAudioRxTestAuswertung testAuswertung)
    {
        // Follows the payload plan three QuellPlan links further back to reach the symbol sampling
        // plan.
        return testAuswertung.SchattenKette
            .QuellNutzdatenPlan
            .QuellPlan
            .QuellPlan
            .QuellPlan;
    }

    private static Fb2SchmalbandAudioRxSampleEntscheidung ErzeugeEntscheidung(
        Fb2SchmalbandAudioRxSymbolAbtastpunkt punkt,
        IReadOnlyList<double> samples,
        bool darfEntscheiden)
    {
        // Only a sample index inside the recording is read; the point's own validity is checked
        // separately below.
        var samplebereichGueltig = punkt.AbtastMitteSample >= 0 &&
                                   punkt.AbtastMitteSample < samples.Count;
        // An out-of-range index or a NaN or infinite sample yields 0.0, which gives level 0 and so
        // an undecidable point. Rounding to six decimals matches the millionths scaling used in
        // the CRC.
        var sampleWert = samplebereichGueltig && double.IsFinite(samples[punkt.AbtastMitteSample])
            ? RundeSignalwert(samples[punkt.AbtastMitteSample])
            : 0.0;
        // The level is the absolute amplitude in percent, capped at 100. For example, -0.456789
        // gives round(45.6789) = 46, and 1.7 gives 100.
        var pegel = (int)Math.Clamp(
            Math.Round(Math.Abs(sampleWert) * 100.0),
            0.0,
            100.0);
        // Level must be above zero, so amplitudes that round to 0 % are never decided.
        var istEntscheidbar = darfEntscheiden &&
                              punkt.IstGueltig &&
                              samplebereichGueltig &&
                              pegel > 0;
        var entschiedenerSymbolwert = istEntscheidbar
            ? EntscheideSymbolwert(sampleWert, punkt.SoftbitAnzahl)
            : (byte)0;
        var istReferenzTreffer = istEntscheidbar &&
                                 entschiedenerSymbolwert == punkt.ErwarteterSymbolwert;
        // A CRC is computed for undecidable points as well, so every entry in the plan can be
        // checked.
        var pruefsumme = BerechneEntscheidungsPruefsumme(
            punkt,
            punkt.AbtastMitteSample,
            sampleWert,
            pegel,
            punkt.ErwarteterSymbolwert,
            entschiedenerSymbolwert,
            istEntscheidbar,
            istReferenzTreffer);

        return new Fb2SchmalbandAudioRxSampleEntscheidung(
            punkt,
            punkt.AbtastMitteSample,
            sampleWert,
            pegel,
            punkt.ErwarteterSymbolwert,
            entschiedenerSymbolwert,
            istEntscheidbar,
            istReferenzTreffer,
            pruefsumme);
    }

    private static bool PruefeEntscheidung(
        Fb2SchmalbandAudioRxSampleEntscheidung entscheidung)
    {
        if (entscheidung.QuellPunkt is null)
        {
            return false;
        }

        var erwartetePruefsumme = BerechneEntscheidungsPruefsumme(
            entscheidung.QuellPunkt,
            entscheidung.AbtastMitteSample,
            entscheidung.SampleWert,
            entscheidung.PegelProzent,
            entscheidung.ErwarteterSymbolwert,
            entscheidung.EntschiedenerSymbolwert,
            entscheidung.IstEntscheidbar,
            entscheidung.IstReferenzTreffer);
        return entscheidung.EntscheidungsPruefsumme == erwartetePruefsumme;
    }

    /// <summary>
    /// Maps a sample in [-1, 1] onto one of 2, 4, 8 or 16 equal bins. Example with 2 softbits:
    /// -0.456789 gives (0.543211 / 2) = 0.2716 × 4 = 1.086, so symbol 1.
    /// </summary>
    private static byte EntscheideSymbolwert(double sampleWert, int softbitAnzahl)
    {
        // Softbit counts below 1 or above 4 are clamped, so the symbol count is 2, 4, 8 or 16.
        var symbolanzahl = 1 << Math.Clamp(softbitAnzahl, 1, 4);
        // The upper clamp of 0.999999 keeps a sample of 1.0 in the top bin: 0.999999 × 4 =
        // 3.999996 gives 3 rather than 4. Values beyond ±1 land in the first or last bin.
        var normiert = Math.Clamp((sampleWert + 1.0) / 2.0, 0.0, 0.999999);
        return (byte)Math.Clamp((int)Math.Floor(normiert * symbolanzahl), 0, symbolanzahl - 1);
    }

    /// <summary>
    /// Checks run in priority order: an invalid evaluation blocks first, then a non-evaluable
    /// recording, then a lack of decidable points, and only then are the counts reported.
    /// </summary>
    private static string ErzeugeMeldung(
        Fb2SchmalbandAudioRxTestAuswertung testAuswertung,
        bool istAuswertbar,
        int entscheidbareSymbole,
        int referenzTreffer,
        int abweichungen,
        int mittlererPegel)
    {
        if (!testAuswertung.IstGueltig)
        {
            return "Sampleentscheidungen gesperrt: Testauswertung ist nicht prüfbar.";
        }

        if (!testAuswertung.IstAuswertbar)
        {
            return "Sampleentscheidungen warten: kontrollierte Testaufnahme ist noch nicht auswertbar.";
        }

        if (!istAuswertbar)
        {
            return "Sampleentscheidungen warten: keine entscheidbaren Symbolabtastpunkte in der Testaufnahme.";
        }

        return $"Sampleentscheidungen geprüft: {referenzTreffer:N0}/{entscheidbareSymbole:N0} Symbol(e) wie Laborreferenz, {abweichungen:N0} Abweichung(en), mittlerer Pegel {mittlererPegel:N0} %; keine produktive RX-Freigabe.";
    }

    private static string ErzeugeNaechsteAktion(
        Fb2SchmalbandAudioRxTestAuswertung testAuswertung,
        bool istAuswertbar,
        int abweichungen)
    {
        // While the source evaluation is not evaluable, its own next action is passed through
        // unchanged.
        if (!testAuswertung.IstAuswertbar)
        {
            return testAuswertung.NaechsteAktion;
        }

        if (!istAuswertbar)
        {
            return "Symbolmitten der Testaufnahme prüfen und Eingangspuffer neu begrenzen.";
        }

        if (abweichungen != 0)
        {
            return "Sampleentscheidungen mit Laborreferenz vergleichen und Timing/Pegel korrigieren; keine produktive Übergabe.";
        }

        return "Nächster Schritt: Softbits aus den kontrollierten Sampleentscheidungen ableiten; produktive Übergabe bleibt gesperrt.";
    }

    private static ushort BerechneEntscheidungsPruefsumme(
        Fb2SchmalbandAudioRxSymbolAbtastpunkt punkt,
        int abtastMitteSample,
        double sampleWert,
        int pegelProzent,
        byte erwarteterSymbolwert,
        byte entschiedenerSymbolwert,
        bool istEntscheidbar,
        bool istReferenzTreffer)
    {
        // Field order and widths form the hashed layout. Any change alters every decision CRC and
        // so every plan CRC.
        var daten = new List<byte>();
        SchreibeUInt16(daten, punkt.AbtastpunktPruefsumme);
        SchreibeInt32(daten, abtastMitteSample);
        // The sample is hashed as an integer in millionths, for example -0.456789 becomes -456789,
        // so the hash does not depend on raw double bits.
        SchreibeInt32(daten, Skaliere(sampleWert, 1_000_000));
        SchreibeInt32(daten, pegelProzent);
        daten.Add(erwarteterSymbolwert);
        daten.Add(entschiedenerSymbolwert);
        daten.Add((byte)(istEntscheidbar ? 1 : 0));
        daten.Add((byte)(istReferenzTreffer ? 1 : 0));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxTestAuswertung testAuswertung,
        IReadOnlyList<Fb2SchmalbandAudioRxSampleEntscheidung> entscheidungen,
        int symbolAnzahl,
        int entscheidbareSymbole,
        int referenzTreffer,
        int abweichungen,
        int mittlererPegel,
        bool istAuswertbar,
        bool istFreigegeben,
        bool istGueltig,
        string meldung,
        string naechsteAktion)
    {
        // The source evaluation's CRC comes first, which ties the plan to the exact evaluation it
        // was built from.
        var daten = new List<byte>();
        SchreibeUInt16(daten, testAuswertung.AuswertungPruefsumme);
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeInt32(daten, entscheidbareSymbole);
        SchreibeInt32(daten, referenzTreffer);
        SchreibeInt32(daten, abweichungen);
        SchreibeInt32(daten, mittlererPegel);
        daten.Add((byte)(istAuswertbar ? 1 : 0));
        daten.Add((byte)(istFreigegeben ? 1 : 0));
        daten.Add((byte)(istGueltig ? 1 : 0));
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);

        // Decision CRCs are appended in list order, so reordering the decisions changes the plan
        // CRC.
        foreach (var entscheidung in entscheidungen)
        {
            SchreibeUInt16(daten, entscheidung.EntscheidungsPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static double RundeSignalwert(double wert)
    {
        return Math.Round(wert, 6);
    }

    private static int Skaliere(double wert, int faktor)
    {
        // Midpoint rounding away from zero turns 2.5 into 3 and -2.5 into -3, unlike the default
        // banker's rounding.
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The text is written as its UTF-8 byte count followed by the bytes; a null text counts as
    /// empty. The prefix counts bytes, not characters, so "ü" has length 2.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // Big-endian order: 0x1234 is written as 0x12, 0x34.
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian two's complement order: -1 is written as FF FF FF FF and 256 as 00 00 01 00.
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
