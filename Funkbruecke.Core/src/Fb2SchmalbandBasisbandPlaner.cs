/*
 * Turns a phase plan into a basis band timing plan in which every phase point becomes one segment
 * of a fixed number of samples. The blocks are laid end to end. The public builder walks the phase
 * blocks in order and carries a running sample offset and a global symbol index, so each block
 * starts where the one before it ended. Validation rebuilds the expected block from its source
 * phase block with the same private builder, then compares fields and CRC-16 checksums, so
 * building and checking always share one code path. The checksums hash big-endian bytes in which
 * doubles are scaled to integers.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandBasisbandPlaner
{
    public const int StandardAbtastrateHz = 48_000;
    /// <summary>
    /// Every segment carries this pulse shape and the roll-off below, and both are hashed into each
    /// segment checksum, so changing either one changes all checksums.
    /// </summary>
    public const string StandardPulsform = "Raised-Cosine geplant";
    public const double StandardRollOff = 0.35d;

    /// <summary>
    /// Throws on a null plan, an empty plan, a sample rate of zero or less, or a symbol rate of
    /// zero or less. Blocks that fail phase validation throw inside the block builder.
    /// </summary>
    public static Fb2SchmalbandBasisbandPlan ErzeugeBasisbandplan(Fb2SchmalbandPhasenPlan phasenPlan, int abtastrateHz = StandardAbtastrateHz)
    {
        ArgumentNullException.ThrowIfNull(phasenPlan);
        if (phasenPlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-Basisbandplan benötigt mindestens einen Phasenblock.", nameof(phasenPlan));
        }

        if (abtastrateHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(abtastrateHz), "Die Abtastrate muss größer als null sein.");
        }

        if (phasenPlan.SymbolrateBaud <= 0)
        {
            throw new ArgumentException("Die Symbolrate des SB-R-Phasenplans muss größer als null sein.", nameof(phasenPlan));
        }

        // Samples per symbol is set once for the whole plan, so every segment in every block has
        // the same length.
        var samplesProSymbol = BerechneSamplesProSymbol(abtastrateHz, phasenPlan.SymbolrateBaud);
        var bloecke = new List<Fb2SchmalbandBasisbandBlock>(phasenPlan.Bloecke.Count);
        var startSample = 0;
        var startSymbolIndex = 0;

        foreach (var phasenBlock in phasenPlan.Bloecke)
        {
            var basisbandBlock = ErzeugeBasisbandblock(
                phasenPlan.Profil,
                phasenBlock,
                startSample,
                abtastrateHz,
                samplesProSymbol,
                startSymbolIndex);
            bloecke.Add(basisbandBlock);
            // After the loop, startSample holds the total sample count of the plan, and the plan
            // uses it directly as its length and to derive its duration.
            startSample += basisbandBlock.SampleAnzahl;
            // One segment is made per phase point, so the global symbol index advances by the
            // number of points in the block.
            startSymbolIndex += basisbandBlock.Segmente.Count;
        }

        return new Fb2SchmalbandBasisbandPlan(
            phasenPlan.Profil,
            phasenPlan.Sequenznummer,
            bloecke,
            abtastrateHz,
            samplesProSymbol,
            startSample,
            RundeSekunden((double)startSample / abtastrateHz),
            StandardPulsform,
            StandardRollOff);
    }

    /// <summary>
    /// Reports invalid input as false rather than throwing, and checks the source phase block
    /// before rebuilding from it.
    /// </summary>
    public static bool PruefeBasisbandblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandBasisbandBlock block, int abtastrateHz = StandardAbtastrateHz)
    {
        if (block is null || block.Segmente is null || abtastrateHz <= 0 || profil.SymbolrateBaud <= 0 ||
            !Fb2SchmalbandPhasenPlaner.PruefePhasenblock(profil, block.QuellBlock))
        {
            return false;
        }

        var samplesProSymbol = BerechneSamplesProSymbol(abtastrateHz, profil.SymbolrateBaud);
        // The block does not store its starting symbol index, so it is read back from the first
        // segment. An empty segment list falls back to 0.
        var startSymbolIndex = block.Segmente.Count == 0 ? 0 : block.Segmente[0].GlobalerSymbolIndex;
        var erwartet = ErzeugeBasisbandblock(profil, block.QuellBlock, block.StartSample, abtastrateHz, samplesProSymbol, startSymbolIndex);
        // Durations are compared with a 1e-6 tolerance, but the checksum must match exactly, which
        // catches rounding drift that the tolerance would let through.
        if (block.StartSample != erwartet.StartSample ||
            block.SampleAnzahl != erwartet.SampleAnzahl ||
            Math.Abs(block.DauerSekunden - erwartet.DauerSekunden) > 1e-6 ||
            block.BlockPruefsumme != erwartet.BlockPruefsumme ||
            block.Segmente.Count != erwartet.Segmente.Count)
        {
            return false;
        }

        for (var i = 0; i < block.Segmente.Count; i++)
        {
            if (!PruefeSegment(block.Segmente[i], erwartet.Segmente[i]))
            {
                return false;
            }
        }

        return true;
    }

    private static Fb2SchmalbandBasisbandBlock ErzeugeBasisbandblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandPhasenBlock phasenBlock,
        int startSample,
        int abtastrateHz,
        int samplesProSymbol,
        int startSymbolIndex)
    {
        // The builder validates the phase block itself, so the plan builder and the checker both
        // reject invalid blocks here.
        if (!Fb2SchmalbandPhasenPlaner.PruefePhasenblock(profil, phasenBlock))
        {
            throw new ArgumentException("Der SB-R-Basisbandplan kann nur gültige Phasenblöcke planen.", nameof(phasenBlock));
        }

        // The point groups are flattened into one ordered sequence, and a point's position in it
        // sets its sample offset.
        var punkte = phasenBlock.Gruppen.SelectMany(gruppe => gruppe.Punkte).ToArray();
        if (punkte.Length == 0)
        {
            throw new ArgumentException("Der SB-R-Basisbandplan benötigt mindestens einen Phasenpunkt.", nameof(phasenBlock));
        }

        var segmente = new List<Fb2SchmalbandBasisbandSegment>(punkte.Length);
        for (var i = 0; i < punkte.Length; i++)
        {
            var globalerSymbolIndex = startSymbolIndex + i;
            // Example: with startSample 80, samplesProSymbol 40 and i = 2, the segment starts at
            // sample 160.
            var startSampleSegment = startSample + i * samplesProSymbol;
            // The amplitude ramps up from 0 only on the first point of the block whose index is 0.
            // It ramps down to 0 only on the last point of the block whose index is BlockAnzahl −
            // 1. All other segments hold amplitude 1 at both ends.
            var ersterBlock = phasenBlock.QuellBlock.QuellBlock.QuellBlock.Kopf.BlockIndex == 0 && i == 0;
            var letzterBlock = phasenBlock.QuellBlock.QuellBlock.QuellBlock.Kopf.BlockIndex + 1 == phasenBlock.QuellBlock.QuellBlock.QuellBlock.Kopf.BlockAnzahl && i + 1 == punkte.Length;
            var startAmplitude = ersterBlock ? 0d : 1d;
            var zielAmplitude = letzterBlock ? 0d : 1d;
            // Times are rounded to 9 decimals so that a rebuilt segment produces identical values
            // and checksums.
            var startzeit = RundeSekunden((double)startSampleSegment / abtastrateHz);
            var dauer = RundeSekunden((double)samplesProSymbol / abtastrateHz);
            var segmentPruefsumme = BerechneSegmentPruefsumme(
                punkte[i],
                globalerSymbolIndex,
                startSampleSegment,
                samplesProSymbol,
                startzeit,
                dauer,
                StandardPulsform,
                StandardRollOff,
                startAmplitude,
                zielAmplitude);
            segmente.Add(new Fb2SchmalbandBasisbandSegment(
                punkte[i],
                globalerSymbolIndex,
                startSampleSegment,
                samplesProSymbol,
                startzeit,
                dauer,
                StandardPulsform,
                StandardRollOff,
                startAmplitude,
                zielAmplitude,
                segmentPruefsumme));
        }

        // The sample count equals the number of points times samplesProSymbol, because all
        // segments have the same length.
        var sampleAnzahl = segmente.Sum(segment => segment.SampleAnzahl);
        var dauerSekunden = RundeSekunden((double)sampleAnzahl / abtastrateHz);
        return new Fb2SchmalbandBasisbandBlock(
            phasenBlock,
            segmente,
            startSample,
            sampleAnzahl,
            dauerSekunden,
            BerechneBlockPruefsumme(segmente, startSample, sampleAnzahl, dauerSekunden));
    }

    /// <summary>
    /// Recomputes the left segment's checksum from its own fields, which catches a stored checksum
    /// that no longer matches those fields even when the two segments agree with each other.
    /// </summary>
    private static bool PruefeSegment(Fb2SchmalbandBasisbandSegment links, Fb2SchmalbandBasisbandSegment rechts)
    {
        return links.QuellPunkt == rechts.QuellPunkt &&
               links.GlobalerSymbolIndex == rechts.GlobalerSymbolIndex &&
               links.StartSample == rechts.StartSample &&
               links.SampleAnzahl == rechts.SampleAnzahl &&
               Math.Abs(links.StartzeitSekunden - rechts.StartzeitSekunden) <= 1e-6 &&
               Math.Abs(links.DauerSekunden - rechts.DauerSekunden) <= 1e-6 &&
               string.Equals(links.Pulsform, rechts.Pulsform, StringComparison.Ordinal) &&
               Math.Abs(links.RollOff - rechts.RollOff) <= 1e-6 &&
               Math.Abs(links.StartAmplitude - rechts.StartAmplitude) <= 1e-6 &&
               Math.Abs(links.ZielAmplitude - rechts.ZielAmplitude) <= 1e-6 &&
               links.SegmentPruefsumme == BerechneSegmentPruefsumme(
                   links.QuellPunkt,
                   links.GlobalerSymbolIndex,
                   links.StartSample,
                   links.SampleAnzahl,
                   links.StartzeitSekunden,
                   links.DauerSekunden,
                   links.Pulsform,
                   links.RollOff,
                   links.StartAmplitude,
                   links.ZielAmplitude) &&
               links.SegmentPruefsumme == rechts.SegmentPruefsumme;
    }

    private static ushort BerechneSegmentPruefsumme(
        Fb2SchmalbandPhasenpunkt punkt,
        int globalerSymbolIndex,
        int startSample,
        int sampleAnzahl,
        double startzeitSekunden,
        double dauerSekunden,
        string pulsform,
        double rollOff,
        double startAmplitude,
        double zielAmplitude)
    {
        // The byte order and the scale factors here define the checksum. Reordering a field or
        // changing a factor changes every segment and block checksum. Example: a roll-off of 0.35
        // is written as 3500.
        var daten = new List<byte>
        {
            (byte)punkt.Modulation
        };
        SchreibeInt32(daten, punkt.SymbolIndex);
        daten.Add(punkt.Symbolwert);
        SchreibeInt32(daten, punkt.StartphaseGrad);
        SchreibeInt32(daten, punkt.PhasenwechselGrad);
        SchreibeInt32(daten, punkt.ZielphaseGrad);
        SchreibeInt32(daten, Skaliere(punkt.I, 1_000_000));
        SchreibeInt32(daten, Skaliere(punkt.Q, 1_000_000));
        SchreibeInt32(daten, globalerSymbolIndex);
        SchreibeInt32(daten, startSample);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, Skaliere(startzeitSekunden, 1_000_000));
        SchreibeInt32(daten, Skaliere(dauerSekunden, 1_000_000));
        SchreibeText(daten, pulsform);
        SchreibeInt32(daten, Skaliere(rollOff, 10_000));
        SchreibeInt32(daten, Skaliere(startAmplitude, 10_000));
        SchreibeInt32(daten, Skaliere(zielAmplitude, 10_000));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Chains the segment checksums in order, so a change to any segment, or to the order of the
    /// segments, changes the block checksum.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(IReadOnlyList<Fb2SchmalbandBasisbandSegment> segmente, int startSample, int sampleAnzahl, double dauerSekunden)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, startSample);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, Skaliere(dauerSekunden, 1_000_000));
        foreach (var segment in segmente)
        {
            SchreibeUInt16(daten, segment.SegmentPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Example: 48000 / 1200 gives 40 samples. 48000 / 1100 = 43.64 rounds to 44. When the symbol
    /// rate is above twice the sample rate the quotient rounds to 0, and the floor lifts it to 1.
    /// </summary>
    private static int BerechneSamplesProSymbol(int abtastrateHz, int symbolrateBaud) =>
        Math.Max(1, (int)Math.Round(abtastrateHz / (double)symbolrateBaud, MidpointRounding.AwayFromZero));

    private static double RundeSekunden(double sekunden) => Math.Round(sekunden, 9);

    /// <summary>
    /// Example: 0.7071068 scaled by 1,000,000 gives 707107. Halves round away from zero, so −0.5
    /// becomes −1.
    /// </summary>
    private static int Skaliere(double wert, int faktor) =>
        (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Writes a big-endian UInt16 length prefix followed by the UTF-8 bytes, both capped at 65535
    /// bytes.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert);
        SchreibeUInt16(daten, (ushort)Math.Clamp(bytes.Length, 0, ushort.MaxValue));
        daten.AddRange(bytes.Take(ushort.MaxValue));
    }

    /// <summary>
    /// Big-endian: the high byte comes first.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian, so a value of 1 is written as 00 00 00 01. Negative values keep their
    /// two's-complement bytes.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
