/*
 * Lays out a SB-R sample plan as consecutive sample windows: preamble, sync word, then a pilot and
 * a data window for each block. Each window is wrapped with its own CRC-16 checksum inside a
 * snapshot. ErzeugeSnapshot takes the samples per symbol from the first segment and places each
 * window right after the previous one using a running start sample. It checks every block via
 * Fb2SchmalbandSampleSynthese.PruefeSampleblock and sets readiness and a note. The snapshot
 * checksum covers the plan data and all window checksums in order, and PruefeSnapshot rebuilds the
 * snapshot from the stored plan to compare it.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüfbare Fenster aus einem SB-R-Sampleplan. Die Klasse leistet noch keine Demodulation,
/// sondern macht das Startsignal nachvollziehbar: Präambel, Synchronwort, Piloten und Daten.
/// </summary>
public static class Fb2SchmalbandAudioRxVorstufe {
    /// <summary>
    /// Each preamble, sync and pilot bit counts as one symbol. Example at 8 samples per symbol with
    /// 32 preamble, 16 sync and 8 pilot bits: the preamble covers samples 0..255, the sync window
    /// starts at 256 with 128 samples, the first pilot starts at 384 and the first data window at
    /// 448.
    /// </summary>
    public static Fb2SchmalbandAudioRxSnapshot ErzeugeSnapshot(Fb2SchmalbandSamplePlan samplePlan) {
        ArgumentNullException.ThrowIfNull(samplePlan);
        if (samplePlan.Bloecke.Count == 0) {
            throw new ArgumentException("Die SB-R-Audio-RX-Vorstufe benötigt mindestens einen Sampleblock.", nameof(samplePlan));
        }

        var samplesProSymbol = ErmittleSamplesProSymbol(samplePlan);
        var fenster = new List<Fb2SchmalbandAudioRxFenster>();
        var startSample = 0;

        fenster.Add(ErzeugeFenster(
            "PRE",
            "Präambel",
            -1,
            startSample,
            samplePlan.Profil.PraeambelBits,
            samplesProSymbol,
            samplePlan.AbtastrateHz,
            "Einschwingen, AGC und grobe Taktsuche"));
        // The running start advances after every window, so the windows neither overlap nor leave
        // gaps.
        startSample += fenster[^1].SampleAnzahl;

        var synchronfensterStart = startSample;
        fenster.Add(ErzeugeFenster(
            "SYN",
            "Synchronwort",
            -1,
            startSample,
            samplePlan.Profil.SynchronwortBits,
            samplesProSymbol,
            samplePlan.AbtastrateHz,
            "Rahmenfang und eindeutiger SB-R-Start"));
        startSample += fenster[^1].SampleAnzahl;

        // Read right after the sync window is added, while fenster[^1] still refers to it.
        var synchronfensterSampleAnzahl = fenster[^1].SampleAnzahl;
        var erstesDatenSample = -1;

        // The display name uses the FEC header's block index plus one, not the loop position.
        foreach (var sampleBlock in samplePlan.Bloecke) {
            var blockIndex = HoleFecBlock(sampleBlock).QuellBlock.Kopf.BlockIndex;

            fenster.Add(ErzeugeFenster(
                "PIL",
                $"Pilot Block {blockIndex + 1}",
                blockIndex,
                startSample,
                samplePlan.Profil.PilotBitsJeBlock,
                samplesProSymbol,
                samplePlan.AbtastrateHz,
                "Training für Frequenz-, Phasen- und Kanalschätzung"));
            startSample += fenster[^1].SampleAnzahl;

            // Only the first block sets this, so it marks where payload begins, after the
            // preamble, the sync word and the first pilot.
            if (erstesDatenSample < 0) {
                erstesDatenSample = startSample;
            }

            // Each segment of the sample block becomes one data symbol.
            var datenSymbole = sampleBlock.Segmente.Count;
            fenster.Add(ErzeugeFenster(
                "DAT",
                $"Daten Block {blockIndex + 1}",
                blockIndex,
                startSample,
                datenSymbole,
                samplesProSymbol,
                samplePlan.AbtastrateHz,
                "Nutzdatennahe DBPSK-/QPSK-Symbole aus dem Labor-Sampleplan"));
            startSample += fenster[^1].SampleAnzahl;
        }

        var alleBloeckePruefbar = samplePlan.Bloecke.All(block =>
            Fb2SchmalbandSampleSynthese.PruefeSampleblock(samplePlan.Profil, block, samplePlan.AbtastrateHz));
        // Ready only if every block passes its check and the laid-out frame, with its added
        // preamble, sync and pilots, is longer than the plan's GesamtSamples.
        var snapshotIstPruefbar = alleBloeckePruefbar
            && fenster.Count >= 4
            && erstesDatenSample >= 0
            && startSample > samplePlan.GesamtSamples;

        // The note is covered by the snapshot checksum and compared by PruefeSnapshot, so its
        // wording matters.
        var hinweis = snapshotIstPruefbar
            ? $"Audio-RX-Snapshot vorbereitet: {fenster.Count} Fenster, erstes Datenfenster ab Sample {erstesDatenSample:N0}; noch ohne produktive Demodulation."
            : "Audio-RX-Snapshot gesperrt: Sampleplan oder Fenster-Metadaten sind nicht prüfbar; keine Demodulation gestartet.";

        // The frame duration is the frame samples divided by the sample rate, rounded to nine
        // decimals; 8000 samples at 8000 Hz give 1 s.
        return new Fb2SchmalbandAudioRxSnapshot(
            samplePlan.Profil,
            samplePlan.Sequenznummer,
            samplePlan,
            fenster,
            samplePlan.AbtastrateHz,
            samplesProSymbol,
            samplePlan.GesamtSamples,
            startSample,
            RundeSekunden(startSample / (double)samplePlan.AbtastrateHz),
            synchronfensterStart,
            synchronfensterSampleAnzahl,
            erstesDatenSample,
            snapshotIstPruefbar,
            hinweis,
            BerechneSnapshotPruefsumme(
                samplePlan,
                fenster,
                samplesProSymbol,
                startSample,
                synchronfensterStart,
                synchronfensterSampleAnzahl,
                erstesDatenSample,
                snapshotIstPruefbar,
                hinweis));
    }

    /// <summary>
    /// Valid only if a rebuild from QuellPlan reproduces every scalar, the checksum and each window
    /// compared via Equals. The duration is compared with a tolerance of 1e-6. Null input, or an
    /// ArgumentException, FormatException or OverflowException during the rebuild, gives false.
    /// </summary>
    public static bool PruefeSnapshot(Fb2SchmalbandAudioRxSnapshot snapshot) {
        if (snapshot is null || snapshot.QuellPlan is null || snapshot.Fenster is null) {
            return false;
        }

        try {
            var erwartet = ErzeugeSnapshot(snapshot.QuellPlan);
            return snapshot.Profil == erwartet.Profil
                && snapshot.Sequenznummer == erwartet.Sequenznummer
                && snapshot.AbtastrateHz == erwartet.AbtastrateHz
                && snapshot.SamplesProSymbol == erwartet.SamplesProSymbol
                && snapshot.QuellSamples == erwartet.QuellSamples
                && snapshot.ErwarteteRahmenSamples == erwartet.ErwarteteRahmenSamples
                && Math.Abs(snapshot.ErwarteteRahmenDauerSekunden - erwartet.ErwarteteRahmenDauerSekunden) <= 0.000001
                && snapshot.SynchronfensterStartSample == erwartet.SynchronfensterStartSample
                && snapshot.SynchronfensterSampleAnzahl == erwartet.SynchronfensterSampleAnzahl
                && snapshot.ErstesDatenSample == erwartet.ErstesDatenSample
                && snapshot.IstBereit == erwartet.IstBereit
                && snapshot.Hinweis == erwartet.Hinweis
                && snapshot.SnapshotPruefsumme == erwartet.SnapshotPruefsumme
                && snapshot.Fenster.SequenceEqual(erwartet.Fenster);
        } catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException) {
            return false;
        }
    }

    /// <summary>
    /// Size is symbols times samples per symbol, with negative counts taken as 0. Times are in
    /// seconds rounded to nine decimals: a start at sample 256 at 8000 Hz gives 0.032 s.
    /// </summary>
    private static Fb2SchmalbandAudioRxFenster ErzeugeFenster(
        string kurzname,
        string anzeigeName,
        int blockIndex,
        int startSample,
        int symbolAnzahl,
        int samplesProSymbol,
        int abtastrateHz,
        string rolle) {
        var sampleAnzahl = Math.Max(0, symbolAnzahl) * samplesProSymbol;
        var startzeit = RundeSekunden(startSample / (double)abtastrateHz);
        var dauer = RundeSekunden(sampleAnzahl / (double)abtastrateHz);
        var kurz = Math.Max(0, symbolAnzahl);

        return new Fb2SchmalbandAudioRxFenster(
            kurzname,
            anzeigeName,
            blockIndex,
            startSample,
            sampleAnzahl,
            startzeit,
            dauer,
            kurz,
            rolle,
            BerechneFensterPruefsumme(kurzname, anzeigeName, blockIndex, startSample, sampleAnzahl, startzeit, dauer, symbolAnzahl, rolle));
    }

    /// <summary>
    /// Follows four QuellBlock links down to the FEC block whose header holds the block index.
    /// </summary>
    private static Fb2SchmalbandFecBlock HoleFecBlock(Fb2SchmalbandSampleBlock sampleBlock) {
        return sampleBlock.QuellBlock.QuellBlock.QuellBlock.QuellBlock;
    }

    /// <summary>
    /// The first segment found sets the symbol length for every window. FirstOrDefault yields 0
    /// when no block has a segment, and that throws here.
    /// </summary>
    private static int ErmittleSamplesProSymbol(Fb2SchmalbandSamplePlan samplePlan) {
        var erstesSegment = samplePlan.Bloecke
            .SelectMany(block => block.Segmente)
            .Select(segment => segment.QuellSegment.SampleAnzahl)
            .FirstOrDefault();

        if (erstesSegment <= 0) {
            throw new ArgumentException("Die SB-R-Audio-RX-Vorstufe benötigt mindestens ein Sample-Segment.", nameof(samplePlan));
        }

        return erstesSegment;
    }

    /// <summary>
    /// Texts are length-prefixed and times enter as scaled integers (0.032 s becomes 32000) before
    /// the CRC-16-CCITT seals the window.
    /// </summary>
    private static ushort BerechneFensterPruefsumme(
        string kurzname,
        string anzeigeName,
        int blockIndex,
        int startSample,
        int sampleAnzahl,
        double startzeitSekunden,
        double dauerSekunden,
        int symbolAnzahl,
        string rolle) {
        var daten = new List<byte>();
        SchreibeText(daten, kurzname);
        SchreibeText(daten, anzeigeName);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, startSample);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, Skaliere(startzeitSekunden));
        SchreibeInt32(daten, Skaliere(dauerSekunden));
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeText(daten, rolle);

        return FunkbrueckePaketCodec.Crc16Ccitt([.. daten]);
    }

    /// <summary>
    /// The plan enters through its PlanPruefsumme. Window checksums are appended in layout order,
    /// so swapping two windows changes the result.
    /// </summary>
    private static ushort BerechneSnapshotPruefsumme(
        Fb2SchmalbandSamplePlan samplePlan,
        IReadOnlyList<Fb2SchmalbandAudioRxFenster> fenster,
        int samplesProSymbol,
        int erwarteteRahmenSamples,
        int synchronfensterStartSample,
        int synchronfensterSampleAnzahl,
        int erstesDatenSample,
        bool istBereit,
        string hinweis) {
        var daten = new List<byte>();
        SchreibeUInt16(daten, samplePlan.PlanPruefsumme);
        SchreibeUInt16(daten, samplePlan.Sequenznummer);
        SchreibeInt32(daten, samplePlan.AbtastrateHz);
        SchreibeInt32(daten, samplesProSymbol);
        SchreibeInt32(daten, samplePlan.GesamtSamples);
        SchreibeInt32(daten, erwarteteRahmenSamples);
        SchreibeInt32(daten, synchronfensterStartSample);
        SchreibeInt32(daten, synchronfensterSampleAnzahl);
        SchreibeInt32(daten, erstesDatenSample);
        daten.Add((byte)(istBereit ? 1 : 0));
        SchreibeText(daten, hinweis);

        foreach (var einzelfenster in fenster) {
            SchreibeUInt16(daten, einzelfenster.FensterPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt([.. daten]);
    }

    private static double RundeSekunden(double sekunden) {
        return Math.Round(sekunden, 9);
    }

    /// <summary>
    /// Rounds halves away from zero after scaling, so 2.5 becomes 3.
    /// </summary>
    private static int Skaliere(double wert, int faktor = 1_000_000) {
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Writes a four-byte big-endian length followed by the UTF-8 bytes, with null written like an
    /// empty string. The prefix keeps "ab" followed by "c" distinct from "a" followed by "bc".
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert) {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert) {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian, with negative values in two's complement: -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert) {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
