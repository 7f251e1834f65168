/*
 * Turns raw audio samples, or input-buffer metadata without samples, into a test recording for the
 * SB-R path, and checks such recordings again. ErzeugeAufzeichnung cleans the input and derives
 * peak, RMS, DC offset and sign changes. It then decides readiness and a hint text, and seals
 * everything with two CRC16 values: one over a spread of up to 512 samples and one over all
 * recording fields. PruefeAufzeichnung rebuilds a recording that has samples from scratch and
 * compares every field, while a recording without samples can only be checked against its stored
 * checksum. All checksum inputs are written as big-endian integers and length-prefixed UTF-8 text,
 * so field order and scaling fix the checksum values.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxTestAufzeichnungCodec
{
    /// <summary>
    /// SignalVorhanden needs both thresholds met together; both are compared with &gt;=, so a peak
    /// of exactly 0.01 counts.
    /// </summary>
    public const double MindestSpitzenwert = 0.01;
    public const double MindestEffektivwert = 0.004;
    private const string StandardQuelle = "SB-R-Testaufzeichnung";

    public static Fb2SchmalbandAudioRxTestAufzeichnung ErzeugeAufzeichnung(IReadOnlyList<double> samples, int abtastrateHz, bool eingangAktiv, string quelle = StandardQuelle)
    {
        ArgumentNullException.ThrowIfNull(samples);
        // Non-finite samples (NaN, infinities) become 0 first, so the measurements, both checksums
        // and the stored Samples all see the same cleaned array.
        var eingabeSamples = samples.Select(sample => double.IsFinite(sample) ? sample : 0d).ToArray();
        // A negative rate is clamped to 0, which sets the duration to 0, prevents readiness and
        // selects the "no valid rate" hint.
        var normierteAbtastrate = Math.Max(0, abtastrateHz);
        // Surrounding whitespace is trimmed; null or blank input falls back to the default source.
        var normierteQuelle = string.IsNullOrWhiteSpace(quelle) ? StandardQuelle : quelle.Trim();
        var sampleAnzahl = eingabeSamples.Length;
        // Example: 8000 samples at 8000 Hz give 1.0 s; 100 samples at 44100 Hz give 0.002267574
        // after rounding to 9 decimals.
        var dauerSekunden = normierteAbtastrate > 0 ? RundeSekunden(sampleAnzahl / (double)normierteAbtastrate) : 0d;
        var messwerte = BerechneMesswerte(eingabeSamples);
        var signalVorhanden = messwerte.Spitzenwert >= MindestSpitzenwert && messwerte.Effektivwert >= MindestEffektivwert;
        var istBereit = eingangAktiv && normierteAbtastrate > 0 && sampleAnzahl > 0 && signalVorhanden;
        var hinweis = ErzeugeHinweis(sampleAnzahl, normierteAbtastrate, eingangAktiv, signalVorhanden, istBereit);
        // The sample signature must exist before the record checksum, because the record checksum
        // includes it.
        var sampleSignaturPruefsumme = BerechneSampleSignaturPruefsumme(eingabeSamples);
        var pruefsumme = BerechneAufzeichnungPruefsumme(
            normierteQuelle,
            sampleAnzahl,
            normierteAbtastrate,
            dauerSekunden,
            messwerte.Spitzenwert,
            messwerte.Effektivwert,
            messwerte.Gleichanteil,
            messwerte.Vorzeichenwechsel,
            eingangAktiv,
            signalVorhanden,
            istBereit,
            hinweis,
            sampleSignaturPruefsumme);

        return new Fb2SchmalbandAudioRxTestAufzeichnung(
            normierteQuelle,
            eingabeSamples,
            sampleAnzahl,
            normierteAbtastrate,
            dauerSekunden,
            messwerte.Spitzenwert,
            messwerte.Effektivwert,
            messwerte.Gleichanteil,
            messwerte.Vorzeichenwechsel,
            eingangAktiv,
            signalVorhanden,
            istBereit,
            hinweis,
            sampleSignaturPruefsumme,
            pruefsumme);
    }

    /// <summary>
    /// Builds a placeholder recording from input-buffer metadata when no real sample values exist.
    /// Samples is empty while SampleAnzahl reports the buffer's count, all level values are 0,
    /// signal and readiness are forced false and the signature is 0. Unlike ErzeugeAufzeichnung,
    /// source and rate are taken as they stand, without trimming or clamping.
    /// </summary>
    public static Fb2SchmalbandAudioRxTestAufzeichnung ErzeugeMetadatenAufzeichnung(
        Fb2SchmalbandAudioRxKandidatenQuelle quelle)
    {
        ArgumentNullException.ThrowIfNull(quelle);

        const bool signalVorhanden = false;
        const bool istBereit = false;
        const ushort sampleSignaturPruefsumme = 0;
        // An inactive input gets the same text as ErzeugeHinweis, and a ready source gets a text
        // saying that sample values are missing. In every other case the source's own hint is
        // passed through.
        var hinweis = !quelle.EingangAktiv
            ? "Audioeingang nicht aktiv; SB-R-Testauswertung bleibt im Schattenmodus."
            : quelle.IstBereit
                ? "Eingangspuffer-Metadaten vorhanden; echte Samplewerte fehlen noch für die kontrollierte SB-R-Testauswertung."
                : quelle.Hinweis;

        // The duration is rounded the same way for the stored field and for the checksum, so
        // recomputing from the stored values gives the same CRC.
        return new Fb2SchmalbandAudioRxTestAufzeichnung(
            quelle.Quelle,
            Array.Empty<double>(),
            quelle.EingangSamples,
            quelle.AbtastrateHz,
            RundeSekunden(quelle.DauerSekunden),
            Spitzenwert: 0,
            Effektivwert: 0,
            Gleichanteil: 0,
            Vorzeichenwechsel: 0,
            quelle.EingangAktiv,
            signalVorhanden,
            istBereit,
            hinweis,
            sampleSignaturPruefsumme,
            BerechneAufzeichnungPruefsumme(
                quelle.Quelle,
                quelle.EingangSamples,
                quelle.AbtastrateHz,
                RundeSekunden(quelle.DauerSekunden),
                0,
                0,
                0,
                0,
                quelle.EingangAktiv,
                signalVorhanden,
                istBereit,
                hinweis,
                sampleSignaturPruefsumme));
    }

    public static bool PruefeAufzeichnung(Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung)
    {
        // A missing recording or sample list yields false rather than an exception.
        if (aufzeichnung is null)
        {
            return false;
        }

        if (aufzeichnung.Samples is null)
        {
            return false;
        }

        // With samples present, the whole recording is rebuilt from its own samples, rate, input
        // flag and source, and every field must match, with doubles allowed to differ by at most
        // 1e-6. Because the rebuild trims or defaults the source, zeroes non-finite samples and
        // clamps the rate, a recording whose stored source, samples or rate differ from those
        // forms fails.
        if (aufzeichnung.Samples.Count > 0)
        {
            var erwartete = ErzeugeAufzeichnung(
                aufzeichnung.Samples,
                aufzeichnung.AbtastrateHz,
                aufzeichnung.EingangAktiv,
                aufzeichnung.Quelle);

            return aufzeichnung.Quelle == erwartete.Quelle &&
                   aufzeichnung.Samples.SequenceEqual(erwartete.Samples) &&
                   aufzeichnung.SampleAnzahl == erwartete.SampleAnzahl &&
                   aufzeichnung.AbtastrateHz == erwartete.AbtastrateHz &&
                   Math.Abs(aufzeichnung.DauerSekunden - erwartete.DauerSekunden) <= 0.000001 &&
                   Math.Abs(aufzeichnung.Spitzenwert - erwartete.Spitzenwert) <= 0.000001 &&
                   Math.Abs(aufzeichnung.Effektivwert - erwartete.Effektivwert) <= 0.000001 &&
                   Math.Abs(aufzeichnung.Gleichanteil - erwartete.Gleichanteil) <= 0.000001 &&
                   aufzeichnung.Vorzeichenwechsel == erwartete.Vorzeichenwechsel &&
                   aufzeichnung.EingangAktiv == erwartete.EingangAktiv &&
                   aufzeichnung.SignalVorhanden == erwartete.SignalVorhanden &&
                   aufzeichnung.IstBereit == erwartete.IstBereit &&
                   aufzeichnung.Hinweis == erwartete.Hinweis &&
                   aufzeichnung.SampleSignaturPruefsumme == erwartete.SampleSignaturPruefsumme &&
                   aufzeichnung.AufzeichnungPruefsumme == erwartete.AufzeichnungPruefsumme;
        }

        // Without samples, as with ErzeugeMetadatenAufzeichnung output, nothing can be re-derived,
        // so only the record checksum is recomputed from the stored fields. Doubles are scaled to
        // millionths there, so differences below that step go unnoticed.
        var sampleSignaturPruefsumme = BerechneAufzeichnungPruefsumme(
            aufzeichnung.Quelle,
            aufzeichnung.SampleAnzahl,
            aufzeichnung.AbtastrateHz,
            aufzeichnung.DauerSekunden,
            aufzeichnung.Spitzenwert,
            aufzeichnung.Effektivwert,
            aufzeichnung.Gleichanteil,
            aufzeichnung.Vorzeichenwechsel,
            aufzeichnung.EingangAktiv,
            aufzeichnung.SignalVorhanden,
            aufzeichnung.IstBereit,
            aufzeichnung.Hinweis,
            aufzeichnung.SampleSignaturPruefsumme);

        return aufzeichnung.SampleAnzahl >= 0 &&
               aufzeichnung.AbtastrateHz >= 0 &&
               aufzeichnung.Spitzenwert >= 0 &&
               aufzeichnung.Effektivwert >= 0 &&
               aufzeichnung.AufzeichnungPruefsumme == sampleSignaturPruefsumme;
    }

    /// <summary>
    /// Computes in one pass the largest absolute value, the root mean square and the mean (DC
    /// offset), each rounded to 6 decimals, plus the number of sign changes. Empty input returns
    /// all zeros, which also avoids dividing by a count of 0.
    /// </summary>
    private static (double Spitzenwert, double Effektivwert, double Gleichanteil, int Vorzeichenwechsel) BerechneMesswerte(IReadOnlyList<double> samples)
    {
        if (samples.Count == 0)
        {
            return (0, 0, 0, 0);
        }

        var spitzenwert = 0.0;
        var quadratSumme = 0.0;
        var gleichanteilSumme = 0.0;
        var vorzeichenwechsel = 0;
        var letztesVorzeichen = 0;

        foreach (var rohsample in samples)
        {
            var sample = double.IsFinite(rohsample) ? rohsample : 0.0;
            var absolutsample = Math.Abs(sample);
            spitzenwert = Math.Max(spitzenwert, absolutsample);
            quadratSumme += sample * sample;
            gleichanteilSumme += sample;

            // Values within ±0.001 have no sign and are skipped without resetting the last sign,
            // so small noise near zero neither adds nor breaks a crossing. Example: 0.5, 0.0005,
            // -0.5, 0.2 gives signs +, none, -, + and 2 changes.
            var vorzeichen = sample > 0.001 ? 1 : sample < -0.001 ? -1 : 0;
            if (vorzeichen == 0)
            {
                continue;
            }

            // The first signed sample only sets letztesVorzeichen; changes are counted from the
            // second signed sample on.
            if (letztesVorzeichen != 0 && letztesVorzeichen != vorzeichen)
            {
                vorzeichenwechsel++;
            }

            letztesVorzeichen = vorzeichen;
        }

        return (
            RundeSignalwert(spitzenwert),
            RundeSignalwert(Math.Sqrt(quadratSumme / samples.Count)),
            RundeSignalwert(gleichanteilSumme / samples.Count),
            vorzeichenwechsel);
    }

    /// <summary>
    /// Returns the hint for the first failing condition, checked in this order: input inactive,
    /// rate not positive, no samples, no plausible signal, not ready. The order decides which text
    /// a recording with several problems gets.
    /// </summary>
    private static string ErzeugeHinweis(
        int sampleAnzahl,
        int abtastrateHz,
        bool eingangAktiv,
        bool signalVorhanden,
        bool istBereit)
    {
        if (!eingangAktiv)
        {
            return "Audioeingang nicht aktiv; SB-R-Testauswertung bleibt im Schattenmodus.";
        }

        if (abtastrateHz <= 0)
        {
            return "Audioaufzeichnung ohne gültige Abtastrate; SB-R-Testauswertung gesperrt.";
        }

        if (sampleAnzahl == 0)
        {
            return "Audioaufzeichnung enthält noch keine Samples für die SB-R-Testauswertung.";
        }

        if (!signalVorhanden)
        {
            return "Audioaufzeichnung enthält noch kein plausibles Signal für die SB-R-Testauswertung.";
        }

        if (!istBereit)
        {
            return "Audioaufzeichnung ist noch nicht bereit für die kontrollierte SB-R-Testauswertung.";
        }

        return "Audioaufzeichnung ist für die kontrollierte SB-R-Testauswertung vorbereitet; keine produktive RX-Umschaltung.";
    }

    /// <summary>
    /// Fingerprints the samples as a CRC16 over the sample count, followed by up to 512 pairs of
    /// index and sample in millionths. The pairs are taken at evenly spread positions that include
    /// the first and last sample, so with more than 512 samples the values in between do not affect
    /// the result.
    /// </summary>
    private static ushort BerechneSampleSignaturPruefsumme(IReadOnlyList<double> samples)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, samples.Count);
        // Empty input is checksummed over the count prefix 0 alone.
        if (samples.Count == 0)
        {
            return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
        }

        var signaturAnzahl = Math.Min(512, samples.Count);
        for (var signaturIndex = 0; signaturIndex < signaturAnzahl; signaturIndex++)
        {
            // A single position takes index 0, which avoids dividing by zero. With 512 or fewer
            // samples each index is used exactly once; with 1000 samples, i = 1 picks round(999 /
            // 511) = 2 and i = 511 picks 999.
            var sampleIndex = signaturAnzahl == 1
                ? 0
                : (int)Math.Round(signaturIndex * (samples.Count - 1) / (double)(signaturAnzahl - 1), MidpointRounding.AwayFromZero);
            var sample = double.IsFinite(samples[sampleIndex]) ? samples[sampleIndex] : 0d;
            SchreibeInt32(daten, sampleIndex);
            SchreibeInt32(daten, Skaliere(sample, 1_000_000));
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Seals every recording field into one CRC16 in a fixed order: source, count, rate, then
    /// duration and the three level values in millionths, sign changes, three flag bytes, hint and
    /// sample signature. Changing the order, scaling or encoding changes the checksum of every
    /// existing recording, which PruefeAufzeichnung would then reject.
    /// </summary>
    private static ushort BerechneAufzeichnungPruefsumme(
        string quelle,
        int sampleAnzahl,
        int abtastrateHz,
        double dauerSekunden,
        double spitzenwert,
        double effektivwert,
        double gleichanteil,
        int vorzeichenwechsel,
        bool eingangAktiv,
        bool signalVorhanden,
        bool istBereit,
        string hinweis,
        ushort sampleSignaturPruefsumme)
    {
        var daten = new List<byte>();
        SchreibeText(daten, quelle);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, abtastrateHz);
        SchreibeInt32(daten, Skaliere(dauerSekunden, 1_000_000));
        SchreibeInt32(daten, Skaliere(spitzenwert, 1_000_000));
        SchreibeInt32(daten, Skaliere(effektivwert, 1_000_000));
        SchreibeInt32(daten, Skaliere(gleichanteil, 1_000_000));
        SchreibeInt32(daten, vorzeichenwechsel);
        daten.Add(eingangAktiv ? (byte)1 : (byte)0);
        daten.Add(signalVorhanden ? (byte)1 : (byte)0);
        daten.Add(istBereit ? (byte)1 : (byte)0);
        SchreibeText(daten, hinweis);
        SchreibeUInt16(daten, sampleSignaturPruefsumme);

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static double RundeSekunden(double sekunden)
    {
        return Math.Round(sekunden, 9);
    }

    private static double RundeSignalwert(double wert)
    {
        return Math.Round(wert, 6);
    }

    /// <summary>
    /// Converts to a fixed-point integer with exact halves rounded away from zero; e.g. 0.25 with
    /// factor 1_000_000 gives 250000, 2.5 with factor 1 gives 3 and -2.5 gives -3.
    /// </summary>
    private static int Skaliere(double wert, int faktor)
    {
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Writes a 4-byte byte count and then the UTF-8 bytes; null is written like an empty string,
    /// so the two give identical bytes.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// High byte first, matching the big-endian integer layout.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Big-endian; e.g. 0x01020304 becomes 01 02 03 04 and -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
