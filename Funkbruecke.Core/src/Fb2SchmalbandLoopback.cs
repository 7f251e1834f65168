/*
 * Demodulates every sample segment of a sample plan back into a symbol and checks it against the
 * symbol it was generated from. ErzeugeLoopbackblock requires each block's basisband source to
 * pass Fb2SchmalbandBasisbandPlaner.PruefeBasisbandblock, then derives one loopback segment per
 * sample segment: phase change, decided symbol, phase error, mean amplitude and validity. CRC-16
 * checksums nest upward, segment sums into the block sum and block sums into the plan sum, so a
 * change in any sample alters every level above it. PruefeLoopbackblock rebuilds a block from its
 * source and compares the two field by field.
 */
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandLoopback
{
    /// <summary>
    /// Samples below this amplitude are left out of the phase estimate, so near-zero I/Q points
    /// contribute no angle.
    /// </summary>
    private const double MinimalAmplitudeFuerPhase = 0.02;
    /// <summary>
    /// A segment is valid only when its measured phase is within this many degrees of the target;
    /// exactly 8.0 still passes because the test is &lt;=.
    /// </summary>
    private const double MaximalErlaubterPhasenFehlerGrad = 8.0;

    /// <summary>
    /// Throws on a null plan or one with no blocks, and a block whose basisband source fails
    /// validation throws ArgumentException from ErzeugeLoopbackblock. The plan is valid only when
    /// it has at least one symbol and every symbol in all blocks is valid; the phase error is the
    /// largest block maximum.
    /// </summary>
    public static Fb2SchmalbandLoopbackPlan ErzeugeLoopback(Fb2SchmalbandSamplePlan samplePlan)
    {
        ArgumentNullException.ThrowIfNull(samplePlan);

        if (samplePlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-Loopback benötigt mindestens einen Sampleblock.", nameof(samplePlan));
        }

        var bloecke = samplePlan.Bloecke
            .Select(block => ErzeugeLoopbackblock(samplePlan.Profil, block, samplePlan.AbtastrateHz))
            .ToArray();
        var symbolAnzahl = bloecke.Sum(block => block.SymbolAnzahl);
        var gueltigeSymbole = bloecke.Sum(block => block.GueltigeSymbole);
        // Averages over all segments of all blocks rather than over block means, so a block with
        // more segments weighs more.
        var mittlereAmplitude = BerechneMittlereAmplitude(bloecke.SelectMany(block => block.Segmente));
        var maximalerPhasenfehler = bloecke.Length == 0
            ? 0
            : bloecke.Max(block => block.MaximalerPhasenFehlerGrad);
        return new Fb2SchmalbandLoopbackPlan(
            samplePlan.Profil,
            samplePlan.Sequenznummer,
            bloecke,
            symbolAnzahl,
            gueltigeSymbole,
            maximalerPhasenfehler,
            mittlereAmplitude,
            symbolAnzahl > 0 && gueltigeSymbole == symbolAnzahl,
            BerechnePlanPruefsumme(bloecke, symbolAnzahl, gueltigeSymbole, maximalerPhasenfehler, mittlereAmplitude));
    }

    /// <summary>
    /// Regenerates the block from block.QuellBlock at the given rate and compares every derived
    /// field; doubles may differ by up to 1e-6, everything else must match exactly. A null block, a
    /// null segment list or a non-positive rate gives false, but a source that fails basisband
    /// validation makes ErzeugeLoopbackblock throw, and that exception leaves this method.
    /// </summary>
    public static bool PruefeLoopbackblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandLoopbackBlock? block,
        int abtastrateHz = 48000)
    {
        if (block?.Segmente is null || abtastrateHz <= 0)
        {
            return false;
        }

        var erwartet = ErzeugeLoopbackblock(profil, block.QuellBlock, abtastrateHz);
        if (block.SymbolAnzahl != erwartet.SymbolAnzahl ||
            block.GueltigeSymbole != erwartet.GueltigeSymbole ||
            Math.Abs(block.MaximalerPhasenFehlerGrad - erwartet.MaximalerPhasenFehlerGrad) > 0.000001 ||
            Math.Abs(block.MittlereAmplitude - erwartet.MittlereAmplitude) > 0.000001 ||
            block.IstGueltig != erwartet.IstGueltig ||
            block.BlockPruefsumme != erwartet.BlockPruefsumme ||
            block.Segmente.Count != erwartet.Segmente.Count)
        {
            return false;
        }

        // Segments are compared pairwise in order with the segment type's != operator, so the same
        // segments in another order fail.
        for (var index = 0; index < block.Segmente.Count; index++)
        {
            if (block.Segmente[index] != erwartet.Segmente[index])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A block with no segments gets zero phase error and amplitude and is never valid, because
    /// validity needs at least one symbol.
    /// </summary>
    private static Fb2SchmalbandLoopbackBlock ErzeugeLoopbackblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandSampleBlock sampleBlock,
        int abtastrateHz)
    {
        if (!Fb2SchmalbandBasisbandPlaner.PruefeBasisbandblock(profil, sampleBlock.QuellBlock, abtastrateHz))
        {
            throw new ArgumentException("Der SB-R-Loopback benötigt einen gültigen Basisbandblock als Samplequelle.", nameof(sampleBlock));
        }

        var segmente = sampleBlock.Segmente
            .Select(ErzeugeLoopbacksegment)
            .ToArray();
        var symbolAnzahl = segmente.Length;
        var gueltigeSymbole = segmente.Count(segment => segment.IstGueltig);
        var maximalerPhasenfehler = segmente.Length == 0
            ? 0
            : segmente.Max(segment => segment.PhasenFehlerGrad);
        var mittlereAmplitude = BerechneMittlereAmplitude(segmente);
        return new Fb2SchmalbandLoopbackBlock(
            sampleBlock,
            segmente,
            symbolAnzahl,
            gueltigeSymbole,
            RundeSignalwert(maximalerPhasenfehler),
            mittlereAmplitude,
            symbolAnzahl > 0 && gueltigeSymbole == symbolAnzahl,
            BerechneBlockPruefsumme(segmente, symbolAnzahl, gueltigeSymbole, maximalerPhasenfehler, mittlereAmplitude));
    }

    /// <summary>
    /// The decided symbol depends only on the phase change, while the measured phase adds that
    /// change to the start phase and is compared with the target. Example: start 300°, change
    /// 100.4° gives 400.4, normalised to 40.4 and rounded to 40; with target 45 the error is 5,
    /// inside the 8° limit.
    /// </summary>
    private static Fb2SchmalbandLoopbackSegment ErzeugeLoopbacksegment(Fb2SchmalbandSampleSegment sampleSegment)
    {
        var punkt = sampleSegment.QuellSegment.QuellPunkt;
        var phasenwechsel = SchaetzePhasenwechsel(sampleSegment);
        var gemessenePhase = NormalisierePhaseGanzzahl(punkt.StartphaseGrad + phasenwechsel);
        var ermittelterSymbolwert = ErmittleSymbolwert(punkt.Modulation, phasenwechsel);
        var phasenFehler = BerechnePhasenfehler(gemessenePhase, punkt.ZielphaseGrad);
        var mittlereAmplitude = sampleSegment.Samples.Count == 0
            ? 0
            : RundeSignalwert(sampleSegment.Samples.Average(sample => sample.Amplitude));
        // Three conditions: the decided symbol equals the transmitted one, the phase error is
        // within the limit, and the sample count equals the source segment's SampleAnzahl.
        var istGueltig = ermittelterSymbolwert == punkt.Symbolwert &&
                         phasenFehler <= MaximalErlaubterPhasenFehlerGrad &&
                         sampleSegment.Samples.Count == sampleSegment.QuellSegment.SampleAnzahl;
        var loopbackPruefsumme = BerechneSegmentPruefsumme(
            sampleSegment,
            ermittelterSymbolwert,
            gemessenePhase,
            mittlereAmplitude,
            phasenFehler,
            istGueltig);
        return new Fb2SchmalbandLoopbackSegment(
            sampleSegment,
            sampleSegment.QuellSegment.GlobalerSymbolIndex,
            punkt.Symbolwert,
            ermittelterSymbolwert,
            punkt.ZielphaseGrad,
            gemessenePhase,
            mittlereAmplitude,
            phasenFehler,
            istGueltig,
            loopbackPruefsumme);
    }

    /// <summary>
    /// Fits d ≈ k·w by least squares, where d is each sample's signed angle from the start phase
    /// and w is a raised-cosine ramp over the segment, so k = Σw·d / Σw² is the change the ramp
    /// reaches at its end. If no sample survives the amplitude and weight filters the estimate is
    /// 0; the result is clamped to ±180.
    /// </summary>
    private static double SchaetzePhasenwechsel(Fb2SchmalbandSampleSegment segment)
    {
        var referenzPhase = segment.QuellSegment.QuellPunkt.StartphaseGrad;
        var gueltigeSamples = 0;
        var summeZaehler = 0.0;
        var summeNenner = 0.0;
        for (var index = 0; index < segment.Samples.Count; index++)
        {
            var sample = segment.Samples[index];
            if (sample.Amplitude < MinimalAmplitudeFuerPhase)
            {
                continue;
            }

            // Uses each sample's midpoint, so 4 samples sit at 0.125, 0.375, 0.625 and 0.875.
            var fortschritt = (index + 0.5) / segment.Samples.Count;
            var fenster = ErzeugeRaisedCosineFenster(fortschritt);
            if (fenster <= 0.000001)
            {
                continue;
            }

            var signierteDifferenz = BerechneSignierteDifferenz(
                NormalisierePhase(Math.Atan2(sample.Q, sample.I) * 180.0 / Math.PI),
                referenzPhase);
            summeZaehler += fenster * signierteDifferenz;
            summeNenner += fenster * fenster;
            gueltigeSamples++;
        }

        if (gueltigeSamples == 0 || summeNenner <= 0.000001)
        {
            return 0;
        }

        return Math.Clamp(summeZaehler / summeNenner, -180, 180);
    }

    private static byte ErmittleSymbolwert(Fb2SchmalbandSymbolModulation modulation, double phasenwechselGrad)
    {
        return modulation switch
        {
            Fb2SchmalbandSymbolModulation.Dbpsk => (byte)(Math.Abs(phasenwechselGrad) >= 90 ? 1 : 0),
            Fb2SchmalbandSymbolModulation.Qpsk => WaehleNaechstenQpskWert(phasenwechselGrad),
            _ => 0
        };
    }

    /// <summary>
    /// Picks the candidate closest on the circle. Example: a change of 100° is 55 from 45, 35 from
    /// 135, 145 from -45 and 125 from -135, so symbol 1 wins. OrderBy is stable, so on an exact tie
    /// the earlier candidate wins.
    /// </summary>
    private static byte WaehleNaechstenQpskWert(double phasenwechselGrad)
    {
        (byte Symbolwert, double ZielphaseGrad)[] kandidaten =
        [
            (0, 45),
            (1, 135),
            (2, -45),
            (3, -135)
        ];
        return kandidaten
            .OrderBy(kandidat => Math.Abs(BerechneSignierteDifferenz(phasenwechselGrad, kandidat.ZielphaseGrad)))
            .First()
            .Symbolwert;
    }

    private static double BerechnePhasenfehler(int gemessenePhase, int erwartetePhase)
    {
        // Uses the wrapped difference, so 355 against 5 gives an error of 10, not 350.
        return RundeSignalwert(Math.Abs(BerechneSignierteDifferenz(gemessenePhase, erwartetePhase)));
    }

    private static double BerechneMittlereAmplitude(IEnumerable<Fb2SchmalbandLoopbackSegment> segmente)
    {
        // Averages segment means rather than raw samples, so every segment counts once whatever
        // its sample count; empty input gives 0.
        var werte = segmente.Select(segment => segment.MittlereAmplitude).ToArray();
        return werte.Length == 0 ? 0 : RundeSignalwert(werte.Average());
    }

    /// <summary>
    /// Serialises in a fixed big-endian layout every value that determines the segment, including
    /// each sample's index and I/Q scaled to millionths, so sample changes at that scale alter the
    /// checksum.
    /// </summary>
    private static ushort BerechneSegmentPruefsumme(
        Fb2SchmalbandSampleSegment segment,
        byte ermittelterSymbolwert,
        int gemesseneZielphase,
        double mittlereAmplitude,
        double phasenFehler,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, segment.SamplePruefsumme);
        SchreibeInt32(daten, segment.QuellSegment.GlobalerSymbolIndex);
        daten.Add(segment.QuellSegment.QuellPunkt.Symbolwert);
        daten.Add(ermittelterSymbolwert);
        SchreibeInt32(daten, segment.QuellSegment.QuellPunkt.ZielphaseGrad);
        SchreibeInt32(daten, gemesseneZielphase);
        SchreibeInt32(daten, Skaliere(mittlereAmplitude, 1_000_000));
        SchreibeInt32(daten, Skaliere(phasenFehler, 1_000_000));
        daten.Add((byte)(istGueltig ? 1 : 0));
        foreach (var sample in segment.Samples)
        {
            SchreibeInt32(daten, sample.SampleIndex);
            SchreibeInt32(daten, Skaliere(sample.I, 1_000_000));
            SchreibeInt32(daten, Skaliere(sample.Q, 1_000_000));
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Covers the block totals and then each segment checksum in order, so reordering segments
    /// changes the result.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(
        IReadOnlyList<Fb2SchmalbandLoopbackSegment> segmente,
        int symbolAnzahl,
        int gueltigeSymbole,
        double maximalerPhasenfehler,
        double mittlereAmplitude)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeInt32(daten, gueltigeSymbole);
        SchreibeInt32(daten, Skaliere(maximalerPhasenfehler, 1_000_000));
        SchreibeInt32(daten, Skaliere(mittlereAmplitude, 1_000_000));
        foreach (var segment in segmente)
        {
            SchreibeUInt16(daten, segment.LoopbackPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Same layout as the block checksum one level up, over the block checksums in plan order.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        IReadOnlyList<Fb2SchmalbandLoopbackBlock> bloecke,
        int symbolAnzahl,
        int gueltigeSymbole,
        double maximalerPhasenfehler,
        double mittlereAmplitude)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeInt32(daten, gueltigeSymbole);
        SchreibeInt32(daten, Skaliere(maximalerPhasenfehler, 1_000_000));
        SchreibeInt32(daten, Skaliere(mittlereAmplitude, 1_000_000));
        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.BlockPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static double ErzeugeRaisedCosineFenster(double fortschritt)
    {
        // Rises from 0 at progress 0 through 0.5 at the midpoint to 1 at progress 1; 0.125 gives
        // about 0.038. Clamping keeps the input on this single rising half-period.
        return 0.5 - 0.5 * Math.Cos(Math.PI * Math.Clamp(fortschritt, 0, 1));
    }

    private static double BerechneSignierteDifferenz(double phase, double referenz)
    {
        // Example: phase 10 against reference 350 gives 20, and 350 against 10 gives -20; a
        // difference of exactly 180 stays +180.
        var differenz = NormalisierePhase(phase - referenz);
        return differenz > 180 ? differenz - 360 : differenz;
    }

    private static double NormalisierePhase(double phaseGrad)
    {
        // The C# remainder keeps the sign of the dividend, so -30 stays -30 and is shifted up to
        // 330.
        var wert = phaseGrad % 360;
        return wert < 0 ? wert + 360 : wert;
    }

    private static int NormalisierePhaseGanzzahl(double phaseGrad)
    {
        // Rounding can reach 360, for example from 359.6, which is folded to 0.
        var wert = (int)Math.Round(NormalisierePhase(phaseGrad), MidpointRounding.AwayFromZero);
        return wert < 360 ? wert : wert - 360;
    }

    private static double RundeSignalwert(double wert)
    {
        // Six places is the same millionth scale Skaliere uses in the checksums and the 1e-6
        // tolerance in PruefeLoopbackblock.
        return Math.Round(wert, 6);
    }

    private static int Skaliere(double wert, int faktor)
    {
        // Rounding away from zero turns 2.5 into 3 and -2.5 into -3, not the even 2 and -2.
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // Big-endian, high byte first.
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian two's-complement bytes, so -1 writes four 0xff bytes.
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
