/*
 * Renders a basis band plan as IQ samples. Within each segment, a raised-cosine curve moves the
 * phase from its start value toward its target and blends the amplitude between the segment's
 * start and end values. Samples are built segment by segment, then assembled into blocks and the
 * plan. Peak and RMS magnitudes are measured at each level, and the checksums chain segment to
 * block to plan. Validation first re-runs the basis band check, then regenerates the block and
 * compares it sample by sample.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandSampleSynthese
{
    /// <summary>
    /// Each block is validated against the plan's own sample rate inside ErzeugeSampleblock, so an
    /// inconsistent block throws there.
    /// </summary>
    public static Fb2SchmalbandSamplePlan ErzeugeSampleplan(Fb2SchmalbandBasisbandPlan basisbandPlan)
    {
        ArgumentNullException.ThrowIfNull(basisbandPlan);
        if (basisbandPlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Die SB-R-Sample-Synthese benötigt mindestens einen Basisbandblock.", nameof(basisbandPlan));
        }

        var bloecke = new List<Fb2SchmalbandSampleBlock>(basisbandPlan.Bloecke.Count);
        foreach (var basisbandBlock in basisbandPlan.Bloecke)
        {
            bloecke.Add(ErzeugeSampleblock(basisbandPlan.Profil, basisbandBlock, basisbandPlan.AbtastrateHz));
        }

        var gesamtSamples = bloecke.Sum(block => block.SampleAnzahl);
        // Plan-level peak and RMS are measured over all samples rather than derived from the block
        // values, so the RMS is weighted by each block's sample count.
        var messwerte = BerechneMesswerte(bloecke.SelectMany(block => block.Segmente).SelectMany(segment => segment.Samples));
        return new Fb2SchmalbandSamplePlan(
            basisbandPlan.Profil,
            basisbandPlan.Sequenznummer,
            bloecke,
            basisbandPlan.AbtastrateHz,
            gesamtSamples,
            RundeSekunden((double)gesamtSamples / basisbandPlan.AbtastrateHz),
            messwerte.Spitzenwert,
            messwerte.Effektivwert,
            BerechnePlanPruefsumme(bloecke, gesamtSamples, messwerte.Spitzenwert, messwerte.Effektivwert));
    }

    /// <summary>
    /// The default rate matches the planner's standard of 48000. It must equal the rate used to
    /// generate the block, or the regenerated samples will differ.
    /// </summary>
    public static bool PruefeSampleblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandSampleBlock block, int abtastrateHz = 48_000)
    {
        if (block is null || block.Segmente is null || abtastrateHz <= 0 ||
            !Fb2SchmalbandBasisbandPlaner.PruefeBasisbandblock(profil, block.QuellBlock, abtastrateHz))
        {
            return false;
        }

        var erwartet = ErzeugeSampleblock(profil, block.QuellBlock, abtastrateHz);
        if (block.StartSample != erwartet.StartSample ||
            block.SampleAnzahl != erwartet.SampleAnzahl ||
            Math.Abs(block.Spitzenwert - erwartet.Spitzenwert) > 1e-6 ||
            Math.Abs(block.Effektivwert - erwartet.Effektivwert) > 1e-6 ||
            block.BlockPruefsumme != erwartet.BlockPruefsumme ||
            block.Segmente.Count != erwartet.Segmente.Count)
        {
            return false;
        }

        for (var i = 0; i < block.Segmente.Count; i++)
        {
            if (!PruefeSamplesegment(block.Segmente[i], erwartet.Segmente[i]))
            {
                return false;
            }
        }

        return true;
    }

    private static Fb2SchmalbandSampleBlock ErzeugeSampleblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandBasisbandBlock basisbandBlock,
        int abtastrateHz)
    {
        if (!Fb2SchmalbandBasisbandPlaner.PruefeBasisbandblock(profil, basisbandBlock, abtastrateHz))
        {
            throw new ArgumentException("Die SB-R-Sample-Synthese kann nur gültige Basisbandblöcke verarbeiten.", nameof(basisbandBlock));
        }

        // Segment samples are generated independently, each from its own basis band segment and
        // the sample rate.
        var segmente = basisbandBlock.Segmente.Select(segment => ErzeugeSamplesegment(segment, abtastrateHz)).ToArray();
        var messwerte = BerechneMesswerte(segmente.SelectMany(segment => segment.Samples));
        return new Fb2SchmalbandSampleBlock(
            basisbandBlock,
            segmente,
            basisbandBlock.StartSample,
            segmente.Sum(segment => segment.Samples.Count),
            messwerte.Spitzenwert,
            messwerte.Effektivwert,
            BerechneBlockPruefsumme(segmente, basisbandBlock.StartSample, messwerte.Spitzenwert, messwerte.Effektivwert));
    }

    private static Fb2SchmalbandSampleSegment ErzeugeSamplesegment(Fb2SchmalbandBasisbandSegment segment, int abtastrateHz)
    {
        var samples = new List<Fb2SchmalbandIqSample>(segment.SampleAnzahl);
        for (var i = 0; i < segment.SampleAnzahl; i++)
        {
            var sampleIndex = segment.StartSample + i;
            // Each sample is taken at the midpoint of its slot. Example: with 40 samples, the
            // first sits at 0.0125 and the last at 0.9875, so the window never quite reaches 0 or
            // 1.
            var fortschritt = (i + 0.5d) / segment.SampleAnzahl;
            var fenster = ErzeugeRaisedCosineFenster(fortschritt);
            // Blends linearly from start to target amplitude. Segments with both ends at 1 stay at
            // amplitude 1 throughout.
            var amplitude = segment.StartAmplitude + (segment.ZielAmplitude - segment.StartAmplitude) * fenster;
            // The interpolated phase is in degrees and is converted to radians for Math.Cos and
            // Math.Sin.
            var phase = InterpolierePhase(segment.QuellPunkt, fenster) * Math.PI / 180d;
            samples.Add(new Fb2SchmalbandIqSample(
                sampleIndex,
                RundeSekunden((double)sampleIndex / abtastrateHz),
                RundeSignalwert(Math.Cos(phase) * amplitude),
                RundeSignalwert(Math.Sin(phase) * amplitude),
                RundeSignalwert(amplitude)));
        }

        var messwerte = BerechneMesswerte(samples);
        return new Fb2SchmalbandSampleSegment(
            segment,
            samples,
            messwerte.Spitzenwert,
            messwerte.Effektivwert,
            BerechneSegmentPruefsumme(segment, samples, messwerte.Spitzenwert, messwerte.Effektivwert));
    }

    private static bool PruefeSamplesegment(Fb2SchmalbandSampleSegment links, Fb2SchmalbandSampleSegment rechts)
    {
        return links.QuellSegment == rechts.QuellSegment &&
               Math.Abs(links.Spitzenwert - rechts.Spitzenwert) <= 1e-6 &&
               Math.Abs(links.Effektivwert - rechts.Effektivwert) <= 1e-6 &&
               links.SamplePruefsumme == BerechneSegmentPruefsumme(links.QuellSegment, links.Samples, links.Spitzenwert, links.Effektivwert) &&
               links.SamplePruefsumme == rechts.SamplePruefsumme &&
               links.Samples.SequenceEqual(rechts.Samples);
    }

    /// <summary>
    /// Rises smoothly: 0 at progress 0, 0.5 at 0.5 and 1 at 1. Input is clamped to the range [0,
    /// 1].
    /// </summary>
    private static double ErzeugeRaisedCosineFenster(double fortschritt) =>
        0.5d - 0.5d * Math.Cos(Math.PI * Math.Clamp(fortschritt, 0d, 1d));

    private static double InterpolierePhase(Fb2SchmalbandPhasenpunkt punkt, double fenster)
    {
        // A phase change above 180 degrees is taken as a negative turn. Example: 270 becomes −90,
        // so a start of 350 at window 0.5 gives 305 after normalisation. A change of exactly 180
        // stays positive.
        var phasenwechsel = punkt.PhasenwechselGrad;
        if (phasenwechsel > 180)
        {
            phasenwechsel -= 360;
        }

        return NormalisierePhase(punkt.StartphaseGrad + phasenwechsel * fenster);
    }

    /// <summary>
    /// Magnitude is √(I² + Q²); for example, I = 0.6 and Q = 0.8 give 1. An empty input returns
    /// zero for both peak and RMS instead of dividing by zero.
    /// </summary>
    private static (double Spitzenwert, double Effektivwert) BerechneMesswerte(IEnumerable<Fb2SchmalbandIqSample> samples)
    {
        var anzahl = 0;
        var energie = 0d;
        var spitzenwert = 0d;

        foreach (var sample in samples)
        {
            var betragQuadrat = (sample.I * sample.I) + (sample.Q * sample.Q);
            spitzenwert = Math.Max(spitzenwert, Math.Sqrt(betragQuadrat));
            energie += betragQuadrat;
            anzahl++;
        }

        if (anzahl == 0)
        {
            return (0d, 0d);
        }

        return (RundeSignalwert(spitzenwert), RundeSignalwert(Math.Sqrt(energie / anzahl)));
    }

    /// <summary>
    /// Includes the basis band segment's checksum, so any upstream change alters this checksum too.
    /// </summary>
    private static ushort BerechneSegmentPruefsumme(
        Fb2SchmalbandBasisbandSegment segment,
        IReadOnlyList<Fb2SchmalbandIqSample> samples,
        double spitzenwert,
        double effektivwert)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, segment.SegmentPruefsumme);
        SchreibeInt32(daten, segment.StartSample);
        SchreibeInt32(daten, segment.SampleAnzahl);
        SchreibeInt32(daten, Skaliere(spitzenwert, 1_000_000));
        SchreibeInt32(daten, Skaliere(effektivwert, 1_000_000));
        foreach (var sample in samples)
        {
            SchreibeInt32(daten, sample.SampleIndex);
            SchreibeInt32(daten, Skaliere(sample.I, 1_000_000));
            SchreibeInt32(daten, Skaliere(sample.Q, 1_000_000));
            SchreibeInt32(daten, Skaliere(sample.Amplitude, 1_000_000));
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The sample count is recomputed from the segments instead of taken from the block, so the
    /// checksum reflects the samples actually present.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(
        IReadOnlyList<Fb2SchmalbandSampleSegment> segmente,
        int startSample,
        double spitzenwert,
        double effektivwert)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, startSample);
        SchreibeInt32(daten, segmente.Sum(segment => segment.Samples.Count));
        SchreibeInt32(daten, Skaliere(spitzenwert, 1_000_000));
        SchreibeInt32(daten, Skaliere(effektivwert, 1_000_000));
        foreach (var segment in segmente)
        {
            SchreibeUInt16(daten, segment.SamplePruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Chains the block checksums in plan order together with the plan totals.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        IReadOnlyList<Fb2SchmalbandSampleBlock> bloecke,
        int gesamtSamples,
        double spitzenwert,
        double effektivwert)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, gesamtSamples);
        SchreibeInt32(daten, Skaliere(spitzenwert, 1_000_000));
        SchreibeInt32(daten, Skaliere(effektivwert, 1_000_000));
        foreach (var block in bloecke)
        {
            SchreibeUInt16(daten, block.BlockPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static double RundeSekunden(double sekunden) => Math.Round(sekunden, 9);

    private static double RundeSignalwert(double wert) => Math.Round(wert, 6);

    private static int Skaliere(double wert, int faktor) =>
        (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);

    /// <summary>
    /// C#'s % keeps the sign of the dividend, so −90 % 360 gives −90, which is shifted to 270. The
    /// result lies in [0, 360).
    /// </summary>
    private static double NormalisierePhase(double phaseGrad)
    {
        var ergebnis = phaseGrad % 360d;
        return ergebnis < 0d ? ergebnis + 360d : ergebnis;
    }

    /// <summary>
    /// Big-endian, using the same encoding as the basis band planner.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
