/*
 * Builds a symbol sampling plan from a symbol window plan. Windows are taken in block-index order,
 * and each is matched to the sample block with the same index in the audio snapshot's sample plan.
 * Each symbol in the window gets one sampling point, centered in that symbol's sample span. Point
 * validity, quality and softbit counts come from the window data, and each point and the whole
 * plan carry a CRC-16 CCITT over their fields, written big-endian. PruefePlan validates a plan by
 * rebuilding it from its source window plan and comparing the result field by field.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxSymbolAbtastPlaner
{
    public static Fb2SchmalbandAudioRxSymbolAbtastPlan ErzeugePlan(Fb2SchmalbandAudioRxSymbolfensterPlan symbolfensterPlan)
    {
        ArgumentNullException.ThrowIfNull(symbolfensterPlan);

        // Any missing link in the source chain throws ArgumentException, which PruefePlan catches
        // and reports as false.
        if (symbolfensterPlan.QuellAuswertung?.QuellTreffer?.QuellSnapshot?.QuellPlan is null)
        {
            throw new ArgumentException("Die SB-R-Symbolabtastplanung benötigt einen Symbolfensterplan mit Sampleplan.", nameof(symbolfensterPlan));
        }

        var audioSnapshot = symbolfensterPlan.QuellAuswertung.QuellTreffer.QuellSnapshot;
        // Keyed by the block index from the FEC block header; two sample blocks with the same
        // index make ToDictionary throw ArgumentException.
        var blockNachIndex = audioSnapshot.QuellPlan.Bloecke.ToDictionary(block => (int)HoleFecBlock(block).QuellBlock.Kopf.BlockIndex);
        // Math.Max guards the capacity against a negative symbol count.
        var punkte = new List<Fb2SchmalbandAudioRxSymbolAbtastpunkt>(Math.Max(0, symbolfensterPlan.SymbolAnzahl));

        // Ordering by block index fixes the point order, and the plan checksum hashes point
        // checksums in that order.
        foreach (var fenster in symbolfensterPlan.Fenster.OrderBy(eintrag => eintrag.BlockIndex))
        {
            // A window with no sample block yields no points, so the count falls short of
            // SymbolAnzahl and the plan is marked invalid.
            if (!blockNachIndex.TryGetValue(fenster.BlockIndex, out var sampleBlock))
            {
                continue;
            }

            var segmente = sampleBlock.Segmente;
            // Only as many symbols as there are segments are sampled; a window of 10 symbols over
            // 8 segments gives 8 points.
            var abtastWert = Math.Min(fenster.SymbolAnzahl, segmente.Count);
            for (var symbolIndexImFenster = 0; symbolIndexImFenster < abtastWert; symbolIndexImFenster++)
            {
                punkte.Add(ErzeugeAbtastpunkt(
                    symbolfensterPlan,
                    fenster,
                    segmente[symbolIndexImFenster],
                    symbolIndexImFenster,
                    audioSnapshot.ErwarteteRahmenSamples));
            }
        }

        var softbitAnzahl = punkte.Sum(punkt => punkt.SoftbitAnzahl);
        // Math.Round defaults to rounding half to even, so qualities 70 and 71 average 70.5 and
        // give 70.
        var mittlereQualitaetProzent = punkte.Count == 0
            ? 0
            : (int)Math.Round(punkte.Average(punkt => punkt.QualitaetProzent));
        // The plan is valid only if every symbol got a point, there is at least one point and
        // every point is valid.
        var istGueltig =
            symbolfensterPlan.IstGueltig
            && punkte.Count == symbolfensterPlan.SymbolAnzahl
            && punkte.Count > 0
            && punkte.All(punkt => punkt.IstGueltig);
        var meldung = istGueltig
            ? $"Symbolabtastung geplant: {punkte.Count:N0} Abtastpunkt(e), {softbitAnzahl:N0} Softbit(s), Qualität {mittlereQualitaetProzent} %."
            : ErzeugeSperrMeldung(symbolfensterPlan, punkte.Count);

        return new Fb2SchmalbandAudioRxSymbolAbtastPlan(
            symbolfensterPlan,
            punkte,
            symbolfensterPlan.SamplesProSymbol,
            punkte.Count,
            softbitAnzahl,
            mittlereQualitaetProzent,
            istGueltig,
            meldung,
            BerechnePlanPruefsumme(symbolfensterPlan, punkte, softbitAnzahl, mittlereQualitaetProzent, istGueltig, meldung));
    }

    public static bool PruefePlan(Fb2SchmalbandAudioRxSymbolAbtastPlan plan)
    {
        if (plan is null || plan.QuellPlan is null || plan.Punkte is null)
        {
            return false;
        }

        try
        {
            // Rebuilding means any difference, including the message text or a single point, makes
            // the check fail.
            var neu = ErzeugePlan(plan.QuellPlan);
            return plan.SamplesProSymbol == neu.SamplesProSymbol
                && plan.SymbolAnzahl == neu.SymbolAnzahl
                && plan.SoftbitAnzahl == neu.SoftbitAnzahl
                && plan.MittlereQualitaetProzent == neu.MittlereQualitaetProzent
                && plan.IstGueltig == neu.IstGueltig
                && plan.Meldung == neu.Meldung
                && plan.PlanPruefsumme == neu.PlanPruefsumme
                && plan.Punkte.SequenceEqual(neu.Punkte);
        }
        catch (Exception ausnahme) when (ausnahme is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    private static Fb2SchmalbandAudioRxSymbolAbtastpunkt ErzeugeAbtastpunkt(
        Fb2SchmalbandAudioRxSymbolfensterPlan symbolfensterPlan,
        Fb2SchmalbandAudioRxSymbolfenster fenster,
        Fb2SchmalbandSampleSegment sampleSegment,
        int symbolIndexImFenster,
        int erwarteteRahmenSamples)
    {
        // Clamping to at least 1 keeps the sample arithmetic non-degenerate and avoids division by
        // zero in BerechneQualitaet.
        var samplesProSymbol = Math.Max(1, symbolfensterPlan.SamplesProSymbol);
        var punktBreite = Math.Max(1, samplesProSymbol / 4);
        // Example: start 1000, 40 samples per symbol, symbol 2 gives a middle at 1000 + 80 + 20 =
        // 1100, a width of 10, a start of 1095 and an end of 1105.
        var abtastMitteSample = fenster.KorrigierterStartSample + symbolIndexImFenster * samplesProSymbol + samplesProSymbol / 2;
        var abtastStartSample = abtastMitteSample - punktBreite / 2;
        var abtastEndeSample = abtastStartSample + punktBreite;
        var erwarteteModulation = sampleSegment.QuellSegment.QuellPunkt.Modulation;
        var erwarteterSymbolwert = sampleSegment.QuellSegment.QuellPunkt.Symbolwert;
        var softbitAnzahl = ErmittleSoftbitAnzahl(erwarteteModulation);
        var qualitaetProzent = BerechneQualitaet(symbolfensterPlan, fenster, samplesProSymbol);
        // The end is treated as exclusive, so it may equal the expected frame sample count.
        var istSamplebereichGueltig = abtastStartSample >= 0
                                      && abtastMitteSample >= abtastStartSample
                                      && abtastEndeSample <= erwarteteRahmenSamples;
        // A segment whose global symbol index doesn't match the window start plus the offset marks
        // the point invalid, as does quality below 50 percent.
        var istGueltig = symbolfensterPlan.IstGueltig
                         && fenster.IstGueltig
                         && sampleSegment.QuellSegment.GlobalerSymbolIndex == fenster.GlobalerSymbolStartIndex + symbolIndexImFenster
                         && istSamplebereichGueltig
                         && qualitaetProzent >= 50;

        return new Fb2SchmalbandAudioRxSymbolAbtastpunkt(
            fenster,
            fenster.BlockIndex,
            symbolIndexImFenster,
            fenster.GlobalerSymbolStartIndex + symbolIndexImFenster,
            abtastStartSample,
            abtastMitteSample,
            abtastEndeSample,
            erwarteteModulation,
            erwarteterSymbolwert,
            softbitAnzahl,
            qualitaetProzent,
            istGueltig,
            BerechneAbtastpunktPruefsumme(
                fenster,
                fenster.BlockIndex,
                symbolIndexImFenster,
                fenster.GlobalerSymbolStartIndex + symbolIndexImFenster,
                abtastStartSample,
                abtastMitteSample,
                abtastEndeSample,
                erwarteteModulation,
                erwarteterSymbolwert,
                softbitAnzahl,
                qualitaetProzent,
                istGueltig));
    }

    private static string ErzeugeSperrMeldung(
        Fb2SchmalbandAudioRxSymbolfensterPlan symbolfensterPlan,
        int punkte)
    {
        // Checks run in priority order: an invalid window plan is reported before an empty result,
        // and any other failure gets the generic out-of-window message.
        if (!symbolfensterPlan.IstGueltig)
        {
            return "Symbolabtastung gesperrt: Symbolfensterplan ist nicht gültig.";
        }

        if (punkte == 0)
        {
            return "Symbolabtastung gesperrt: keine Daten-Symbole im Symbolfensterplan.";
        }

        return "Symbolabtastung gesperrt: mindestens ein Abtastpunkt liegt außerhalb des korrigierten Fensters.";
    }

    private static int BerechneQualitaet(
        Fb2SchmalbandAudioRxSymbolfensterPlan symbolfensterPlan,
        Fb2SchmalbandAudioRxSymbolfenster fenster,
        int samplesProSymbol)
    {
        var restToleranz = Math.Max(1, symbolfensterPlan.QuellAuswertung.ZielRestabweichungHz);
        // Each penalty is capped at 20 points. Example: a start correction of 4 at 40 samples per
        // symbol costs 4 * 50 / 40 = 5, and 3 Hz residual against a 10 Hz target costs 3, so
        // window quality 80 becomes 72.
        var startProzent = Math.Min(20, (int)Math.Round(Math.Abs(fenster.StartKorrekturSamples) * 50.0 / samplesProSymbol));
        var restProzent = Math.Min(20, (int)Math.Round(Math.Abs(fenster.RestFrequenzAbweichungHz) * 10.0 / restToleranz));
        return Math.Clamp(fenster.QualitaetProzent - startProzent - restProzent, 0, 100);
    }

    private static int ErmittleSoftbitAnzahl(Fb2SchmalbandSymbolModulation modulation)
    {
        // DBPSK yields one softbit per symbol, and every other modulation yields two.
        return modulation == Fb2SchmalbandSymbolModulation.Dbpsk ? 1 : 2;
    }

    private static Fb2SchmalbandFecBlock HoleFecBlock(Fb2SchmalbandSampleBlock sampleBlock)
    {
        // Follows four levels of source references from the sample block to the FEC block.
        return sampleBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock;
    }

    private static ushort BerechneAbtastpunktPruefsumme(
        Fb2SchmalbandAudioRxSymbolfenster fenster,
        int blockIndex,
        int symbolIndexImFenster,
        int globalerSymbolIndex,
        int abtastStartSample,
        int abtastMitteSample,
        int abtastEndeSample,
        Fb2SchmalbandSymbolModulation erwarteteModulation,
        byte erwarteterSymbolwert,
        int softbitAnzahl,
        int qualitaetProzent,
        bool istGueltig)
    {
        // Field order and widths define the checksum, so changing either changes every point
        // checksum and makes PruefePlan reject plans built under the old layout.
        var daten = new List<byte>();
        SchreibeUInt16(daten, fenster.SymbolfensterPruefsumme);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, symbolIndexImFenster);
        SchreibeInt32(daten, globalerSymbolIndex);
        SchreibeInt32(daten, abtastStartSample);
        SchreibeInt32(daten, abtastMitteSample);
        SchreibeInt32(daten, abtastEndeSample);
        daten.Add((byte)erwarteteModulation);
        daten.Add(erwarteterSymbolwert);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, qualitaetProzent);
        daten.Add((byte)(istGueltig ? 1 : 0));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxSymbolfensterPlan symbolfensterPlan,
        IReadOnlyList<Fb2SchmalbandAudioRxSymbolAbtastpunkt> punkte,
        int softbitAnzahl,
        int mittlereQualitaetProzent,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        // Including the window plan's checksum ties this checksum to upstream changes. Point
        // checksums are appended in list order.
        SchreibeUInt16(daten, symbolfensterPlan.PlanPruefsumme);
        SchreibeInt32(daten, punkte.Count);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, mittlereQualitaetProzent);
        daten.Add((byte)(istGueltig ? 1 : 0));
        SchreibeText(daten, meldung);

        foreach (var punkt in punkte)
        {
            SchreibeUInt16(daten, punkt.AbtastpunktPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static void SchreibeText(List<byte> daten, string wert)
    {
        // The length prefix keeps the text boundary unambiguous, and a null message is hashed as
        // empty.
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // High byte first.
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian; negative values are written in two's complement.
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
