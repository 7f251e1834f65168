/*
 * Turns text into a test audio signal and back again. The text is UTF-8 encoded behind a two-byte
 * little-endian length, split into symbol values of BitsProSymbol bits, and sent in one of two
 * ways: as one continuous-phase tone per symbol (FSK), or as phases on several orthogonal carriers
 * after four known training symbols (OFDM). Demodulation reverses this path. FSK picks the
 * strongest tone in fixed blocks counted from sample zero, while OFDM first locates the training
 * pattern by correlation and then reads each carrier's phase. Both paths repack the bits, check
 * the length prefix and return text, quality and symbol count. Sender and receiver must use the
 * same mode, start frequency, tone spacing and sample rate, because none of these travel in the
 * signal.
 */
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Kleiner FSK-Testmodulator fuer den Modemlabor-Reiter. Er sendet bewusst nur
/// Audio, nutzt keine Sprachkennung und veraendert den Live-Sendepfad nicht.
/// </summary>
public sealed class MehrFskModemExperiment
{
    /// <summary>
    /// Used when the caller passes no rate. Samples per symbol are this rate divided by the mode's
    /// symbol rate in integer arithmetic, e.g. 48000 / 50 baud = 960.
    /// </summary>
    public const int StandardAbtastrate = 48000;
    /// <summary>
    /// FSK tone n lies at start + n * spacing, so with these defaults tone 3 is 900 + 3 * 180 =
    /// 1440 Hz. OFDM ignores the spacing and snaps the start to a multiple of its carrier spacing.
    /// </summary>
    public const double StandardStartFrequenzHz = 900.0;
    public const double StandardTonAbstandHz = 180.0;
    /// <summary>
    /// Count of known symbols placed before OFDM payload. Sender, correlation reference and
    /// receiver all read this one constant, so they stay aligned.
    /// </summary>
    private const int OfdmTrainingsSymbolAnzahl = 4;

    /// <summary>
    /// PruefeModus rejects every mode outside this list, so both public entry points throw for
    /// them.
    /// </summary>
    public static IReadOnlyList<Fb2UebertragungsModus> UnterstuetzteModi { get; } =
    [
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
        Fb2UebertragungsModus.VierundsechzigMfsk,
        Fb2UebertragungsModus.OfdmRobust
    ];

    /// <summary>
    /// Builds the frame, converts it to symbol values and dispatches to the FSK or OFDM generator.
    /// It throws for unsupported modes or payloads over 65535 bytes.
    /// </summary>
    public double[] ErzeugeAudioSamples(
        string text,
        Fb2UebertragungsModus modus,
        double startFrequenzHz = StandardStartFrequenzHz,
        double tonAbstandHz = StandardTonAbstandHz,
        int abtastrate = StandardAbtastrate)
    {
        var definition = PruefeModus(modus);
        // A null text is sent as an empty payload, which yields a frame holding only the length
        // prefix.
        var utf8 = Encoding.UTF8.GetBytes(text ?? string.Empty);
        if (utf8.Length > ushort.MaxValue)
        {
            throw new ArgumentOutOfRangeException(nameof(text), "Der MFSK-Testtext ist zu lang.");
        }

        // The frame is the payload length as two bytes, low byte first, followed by the payload. A
        // 300-byte text starts with 0x2C, 0x01.
        var frame = new byte[utf8.Length + 2];
        frame[0] = (byte)(utf8.Length & 0xFF);
        frame[1] = (byte)((utf8.Length >> 8) & 0xFF);
        Array.Copy(utf8, 0, frame, 2, utf8.Length);

        // Bits are taken least significant first across the whole frame. The last symbol is
        // zero-padded when the bit count is not a multiple of BitsProSymbol.
        var werte = BytesZuSymbolWerten(frame, definition.BitsProSymbol);
        if (definition.IstOfdm)
        {
            return ErzeugeOfdmSymbole(werte, definition, startFrequenzHz, abtastrate);
        }

        return ErzeugeSymbole(werte, definition, startFrequenzHz, tonAbstandHz, abtastrate);
    }

    /// <summary>
    /// Returns a failed result instead of throwing for empty input, too few samples or a bad length
    /// prefix. Only an unsupported mode throws.
    /// </summary>
    public MehrFskDemodulationsErgebnis DemoduliereText(
        IReadOnlyList<double> samples,
        Fb2UebertragungsModus modus,
        double startFrequenzHz = StandardStartFrequenzHz,
        double tonAbstandHz = StandardTonAbstandHz,
        int abtastrate = StandardAbtastrate)
    {
        var definition = PruefeModus(modus);
        if (samples.Count == 0)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, 0.0, 0, "Keine MFSK-Samples vorhanden.");
        }

        if (definition.IstOfdm)
        {
            return DemoduliereOfdmText(samples, definition, startFrequenzHz, abtastrate);
        }

        // Must match ErzeugeSymbole's calculation exactly, otherwise the symbol blocks drift
        // against the transmitted ones.
        var samplesProSymbol = Math.Max(1, abtastrate / definition.SymbolrateBaud);
        // There is no sync search for FSK. Sample 0 must be the start of the first symbol, and
        // trailing samples short of a full block are dropped.
        var symbolAnzahl = samples.Count / samplesProSymbol;
        if (symbolAnzahl <= 0)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, 0.0, 0, "Zu wenige Samples für ein MFSK-Symbol.");
        }

        // One correlation table per possible symbol value, each one symbol long, so every block is
        // tested against 2^BitsProSymbol tones.
        var tonTabellen = ErzeugeTonTabellen(definition, startFrequenzHz, tonAbstandHz, samplesProSymbol, abtastrate);
        var werte = new int[symbolAnzahl];
        var qualitaetSumme = 0.0;

        for (var symbol = 0; symbol < symbolAnzahl; symbol++)
        {
            var start = symbol * samplesProSymbol;
            var energien = new double[tonTabellen.Length];
            for (var ton = 0; ton < tonTabellen.Length; ton++)
            {
                energien[ton] = BerechneTonEnergie(samples, start, tonTabellen[ton]);
            }

            // Strict comparison keeps the lowest index on ties, so a silent block decodes as value
            // 0.
            var besterIndex = 0;
            for (var ton = 1; ton < energien.Length; ton++)
            {
                if (energien[ton] > energien[besterIndex])
                {
                    besterIndex = ton;
                }
            }

            var besterWert = energien[besterIndex];
            // DefaultIfEmpty covers a definition with a single tone, where no second candidate
            // exists.
            var zweitbesterWert = energien.Where((_, index) => index != besterIndex).DefaultIfEmpty(0.0).Max();
            var energieSumme = energien.Sum();
            // Quality is the gap between best and second tone relative to total energy. Energies
            // 9, 1, 0, 0 give (9 - 1) / 10 = 0.8. A block with zero energy adds nothing but still
            // counts in the average.
            if (energieSumme > 0.0)
            {
                qualitaetSumme += Math.Clamp((besterWert - zweitbesterWert) / energieSumme, 0.0, 1.0);
            }

            werte[symbol] = besterIndex;
        }

        // Padding bits of the last symbol can produce one extra byte. The length check below
        // ignores it.
        var daten = SymbolWerteZuBytes(werte, definition.BitsProSymbol);
        if (daten.Length < 2)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, qualitaetSumme / symbolAnzahl, symbolAnzahl, "Zu wenige Daten für die MFSK-Längenkennung.");
        }

        // Reads the little-endian length written by ErzeugeAudioSamples. The frame is accepted
        // only if at least that many payload bytes were recovered.
        var laenge = daten[0] | (daten[1] << 8);
        if (laenge < 0 || daten.Length - 2 < laenge)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, qualitaetSumme / symbolAnzahl, symbolAnzahl, "Die MFSK-Nutzdatenlänge ist unvollständig.");
        }

        var text = Encoding.UTF8.GetString(daten, 2, laenge);
        return new MehrFskDemodulationsErgebnis(
            true,
            text,
            qualitaetSumme / symbolAnzahl,
            symbolAnzahl,
            $"MFSK demoduliert: {definition.AnzeigeName}, {laenge} Byte, Qualität {(qualitaetSumme / symbolAnzahl):P0}.");
    }

    /// <summary>
    /// Supplies the mode definition (bit count, symbol rate, carrier count, OFDM flag, display
    /// name) after checking the mode against UnterstuetzteModi.
    /// </summary>
    private static Fb2ModusDefinition PruefeModus(Fb2UebertragungsModus modus)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        if (!UnterstuetzteModi.Contains(modus))
        {
            throw new ArgumentOutOfRangeException(nameof(modus), "Dieses Modemexperiment unterstützt aktuell 4-FSK, 8-FSK, 16-MFSK, 32-MFSK, 64-MFSK und OFDM.");
        }

        return definition;
    }

    /// <summary>
    /// Each symbol sums all carriers, each carrying one value as a phase. Values fill carriers in
    /// order, and the last symbol is padded with value 0. The first four symbols carry the fixed
    /// training phases.
    /// </summary>
    private static double[] ErzeugeOfdmSymbole(
        IReadOnlyList<int> werte,
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        int abtastrate)
    {
        var traegerAnzahl = Math.Max(1, definition.TraegerAnzahl);
        var samplesProSymbol = Math.Max(1, abtastrate / definition.SymbolrateBaud);
        // With 100 values on 16 carriers, ceil(6.25) = 7 payload symbols are sent, plus 4 training
        // symbols.
        var nutzSymbolAnzahl = (int)Math.Ceiling(werte.Count / (double)traegerAnzahl);
        var symbolAnzahl = OfdmTrainingsSymbolAnzahl + nutzSymbolAnzahl;
        var traegerFrequenzen = ErzeugeOfdmTraegerFrequenzen(definition, startFrequenzHz, samplesProSymbol, abtastrate);
        // Phase levels are 2^bits with the exponent clamped to 1..12. At 4 bits this gives 16
        // levels, 22.5 degrees apart.
        var phasenStufen = 1 << Math.Clamp(definition.BitsProSymbol, 1, 12);
        var samples = new double[symbolAnzahl * samplesProSymbol];
        // Scaling by 1/sqrt(carriers) keeps the summed level similar across carrier counts. The
        // clamp to ±0.98 bounds any peaks.
        var amplitude = 0.060 / Math.Sqrt(traegerAnzahl);
        var sampleIndex = 0;

        for (var symbolIndex = 0; symbolIndex < symbolAnzahl; symbolIndex++)
        {
            for (var sample = 0; sample < samplesProSymbol; sample++)
            {
                double value = 0.0;
                for (var traeger = 0; traeger < traegerAnzahl; traeger++)
                {
                    // Negative during training symbols, but it is only read in the payload branch.
                    var nutzIndex = (symbolIndex - OfdmTrainingsSymbolAnzahl) * traegerAnzahl + traeger;
                    var phasenWert = symbolIndex < OfdmTrainingsSymbolAnzahl
                        ? ErzeugeOfdmTrainingsWert(symbolIndex, traeger, phasenStufen)
                        : nutzIndex >= werte.Count ? 0 : werte[nutzIndex];
                    var phase = 2.0 * Math.PI * phasenWert / phasenStufen;
                    var frequenz = 2.0 * Math.PI * traegerFrequenzen[traeger] / abtastrate;
                    // The sample index restarts at zero in every symbol, so each carrier begins at
                    // exactly its encoded phase, as the receiver's per-symbol tables expect.
                    value += Math.Cos(frequenz * sample + phase);
                }

                samples[sampleIndex++] = Math.Clamp(value * amplitude, -0.98, 0.98);
            }
        }

        return samples;
    }

    /// <summary>
    /// Locates the training pattern, measures training quality, then decodes every remaining full
    /// symbol. The data phases are read against absolute phase zero, as the sender set them.
    /// </summary>
    private static MehrFskDemodulationsErgebnis DemoduliereOfdmText(
        IReadOnlyList<double> samples,
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        int abtastrate)
    {
        var traegerAnzahl = Math.Max(1, definition.TraegerAnzahl);
        var samplesProSymbol = Math.Max(1, abtastrate / definition.SymbolrateBaud);
        // Offsets are searched only within the first three symbol lengths of the input.
        var startSample = FindeOfdmTrainingsStart(samples, definition, startFrequenzHz, samplesProSymbol, abtastrate);
        var symbolAnzahl = (samples.Count - startSample) / samplesProSymbol;
        // At least one payload symbol beyond the four training symbols is required.
        if (symbolAnzahl <= OfdmTrainingsSymbolAnzahl)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, 0.0, 0, "Zu wenige Samples für ein OFDM-Symbol.");
        }

        var traegerFrequenzen = ErzeugeOfdmTraegerFrequenzen(definition, startFrequenzHz, samplesProSymbol, abtastrate);
        var tonTabellen = traegerFrequenzen.Select(frequenz => ErzeugeTonTabelle(frequenz, samplesProSymbol, abtastrate)).ToArray();
        var phasenStufen = 1 << Math.Clamp(definition.BitsProSymbol, 1, 12);
        var nutzSymbolAnzahl = symbolAnzahl - OfdmTrainingsSymbolAnzahl;
        var werte = new int[nutzSymbolAnzahl * traegerAnzahl];
        var qualitaetSumme = 0.0;
        var anzahlMessungen = 0;
        var trainingsQualitaetSumme = 0.0;
        var trainingsZaehler = 0;

        // A training carrier adds its quality only when its decoded phase matches the known value,
        // so wrong phases pull the training score down.
        for (var symbolOffset = 0; symbolOffset < OfdmTrainingsSymbolAnzahl; symbolOffset++)
        {
            var symbolStart = startSample + symbolOffset * samplesProSymbol;
            for (var traeger = 0; traeger < traegerAnzahl; traeger++)
            {
                var (wert, qualitaet) = DemoduliereOfdmTraeger(samples, symbolStart, tonTabellen[traeger], phasenStufen);
                var erwarteterWert = ErzeugeOfdmTrainingsWert(symbolOffset, traeger, phasenStufen);
                trainingsQualitaetSumme += wert == erwarteterWert ? qualitaet : 0.0;
                trainingsZaehler++;
            }
        }

        // Values are stored carrier by carrier within each symbol, mirroring the order used by
        // ErzeugeOfdmSymbole.
        for (var symbolOffset = OfdmTrainingsSymbolAnzahl; symbolOffset < symbolAnzahl; symbolOffset++)
        {
            var symbolStart = startSample + symbolOffset * samplesProSymbol;
            var nutzSymbolOffset = symbolOffset - OfdmTrainingsSymbolAnzahl;
            for (var traeger = 0; traeger < traegerAnzahl; traeger++)
            {
                var (wert, qualitaet) = DemoduliereOfdmTraeger(samples, symbolStart, tonTabellen[traeger], phasenStufen);

                werte[nutzSymbolOffset * traegerAnzahl + traeger] = wert;
                qualitaetSumme += qualitaet;
                anzahlMessungen++;
            }
        }

        var daten = SymbolWerteZuBytes(werte, definition.BitsProSymbol);
        var durchschnittsQualitaet = anzahlMessungen == 0 ? 0.0 : qualitaetSumme / anzahlMessungen;
        var trainingsQualitaet = trainingsZaehler == 0 ? 0.0 : trainingsQualitaetSumme / trainingsZaehler;
        // The score mixes payload phase accuracy and training accuracy 72 to 28. The training
        // value alone decides the 0.55 rejection below.
        var gewichteteQualitaet = (durchschnittsQualitaet * 0.72) + (trainingsQualitaet * 0.28);
        if (trainingsQualitaet < 0.55)
        {
            return new MehrFskDemodulationsErgebnis(
                false,
                string.Empty,
                gewichteteQualitaet,
                nutzSymbolAnzahl,
                $"OFDM-Training unsicher: Qualität {trainingsQualitaet:P0}.");
        }

        if (daten.Length < 2)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, gewichteteQualitaet, nutzSymbolAnzahl, "Zu wenige Daten für die OFDM-Längenkennung.");
        }

        var laenge = daten[0] | (daten[1] << 8);
        if (laenge < 0 || daten.Length - 2 < laenge)
        {
            return new MehrFskDemodulationsErgebnis(false, string.Empty, gewichteteQualitaet, nutzSymbolAnzahl, "Die OFDM-Nutzdatenlänge ist unvollständig.");
        }

        var text = Encoding.UTF8.GetString(daten, 2, laenge);
        return new MehrFskDemodulationsErgebnis(
            true,
            text,
            gewichteteQualitaet,
            nutzSymbolAnzahl,
            $"OFDM demoduliert: {definition.AnzeigeName}, {laenge} Byte, Qualität {gewichteteQualitaet:P0}, Training {trainingsQualitaet:P0}, Sync {startSample} Sample.");
    }

    /// <summary>
    /// Slides the known training waveform over the input and returns the offset with the highest
    /// normalized correlation. It returns 0 when the input is too short to search.
    /// </summary>
    private static int FindeOfdmTrainingsStart(
        IReadOnlyList<double> samples,
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        int samplesProSymbol,
        int abtastrate)
    {
        var referenz = ErzeugeOfdmTrainingsReferenz(definition, startFrequenzHz, samplesProSymbol, abtastrate);

        if (samples.Count <= referenz.Length)
        {
            return 0;
        }

        // The offset is limited so the whole reference still fits in the input. With 960 samples
        // per symbol, at most 2880 offsets are examined.
        var maxStart = Math.Min(samples.Count - referenz.Length, samplesProSymbol * 3);
        if (maxStart <= 0)
        {
            return 0;
        }

        // A coarse pass steps by 1/96 symbol, 10 samples at 960. A fine pass then tests every
        // sample within one step of the best coarse hit.
        var schrittInSamples = Math.Max(1, samplesProSymbol / 96);
        var besterStart = 0;
        var besteKorrelation = double.NegativeInfinity;

        for (var start = 0; start <= maxStart; start += schrittInSamples)
        {
            var korrelation = BerechneNormalisierteKorrelation(samples, referenz, start);
            if (korrelation > besteKorrelation)
            {
                besteKorrelation = korrelation;
                besterStart = start;
            }
        }

        // The fine pass keeps the coarse best value, so it only moves the start for a strictly
        // higher correlation.
        var feinStart = Math.Max(0, besterStart - schrittInSamples);
        var feinEnde = Math.Min(maxStart, besterStart + schrittInSamples);
        for (var start = feinStart; start <= feinEnde; start++)
        {
            var korrelation = BerechneNormalisierteKorrelation(samples, referenz, start);
            if (korrelation > besteKorrelation)
            {
                besteKorrelation = korrelation;
                besterStart = start;
            }
        }

        return besterStart;
    }

    /// <summary>
    /// Rebuilds exactly the four training symbols the sender emits, with the same frequencies,
    /// phases, amplitude and clamp, so correlation peaks at the true start.
    /// </summary>
    private static double[] ErzeugeOfdmTrainingsReferenz(
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        int samplesProSymbol,
        int abtastrate)
    {
        var traegerAnzahl = Math.Max(1, definition.TraegerAnzahl);
        var traegerFrequenzen = ErzeugeOfdmTraegerFrequenzen(definition, startFrequenzHz, samplesProSymbol, abtastrate);
        var phasenStufen = 1 << Math.Clamp(definition.BitsProSymbol, 1, 12);
        var referenz = new double[OfdmTrainingsSymbolAnzahl * samplesProSymbol];
        var amplitude = 0.060 / Math.Sqrt(traegerAnzahl);
        var sampleIndex = 0;

        for (var symbolOffset = 0; symbolOffset < OfdmTrainingsSymbolAnzahl; symbolOffset++)
        {
            for (var sampleOffset = 0; sampleOffset < samplesProSymbol; sampleOffset++)
            {
                double wert = 0.0;
                for (var traeger = 0; traeger < traegerAnzahl; traeger++)
                {
                    var phasenWert = ErzeugeOfdmTrainingsWert(symbolOffset, traeger, phasenStufen);
                    var phase = 2.0 * Math.PI * phasenWert / phasenStufen;
                    var frequenz = 2.0 * Math.PI * traegerFrequenzen[traeger] / abtastrate;
                    wert += Math.Cos(frequenz * sampleOffset + phase);
                }

                referenz[sampleIndex++] = Math.Clamp(wert * amplitude, -0.98, 0.98);
            }
        }

        return referenz;
    }

    /// <summary>
    /// Cosine similarity between the reference and an equal-length window at start, ranging from -1
    /// to 1 regardless of signal level. The caller must ensure start + reference length fits in
    /// samples.
    /// </summary>
    private static double BerechneNormalisierteKorrelation(IReadOnlyList<double> samples, IReadOnlyList<double> referenz, int start)
    {
        double korrelation = 0.0;
        double energieSample = 0.0;
        double energieReferenz = 0.0;

        for (var index = 0; index < referenz.Count; index++)
        {
            var sample = samples[start + index];
            var soll = referenz[index];
            korrelation += sample * soll;
            energieSample += sample * sample;
            energieReferenz += soll * soll;
        }

        var nenner = Math.Sqrt(energieSample * energieReferenz);
        // All-zero input or reference yields 0 instead of dividing by zero.
        return nenner <= 0.0 ? 0.0 : korrelation / nenner;
    }

    /// <summary>
    /// Deterministic pseudo-pattern shared by sender and receiver. Symbol 1, carrier 2 with 16
    /// levels gives (14 + 22 + 6) % 16 = 10.
    /// </summary>
    private static int ErzeugeOfdmTrainingsWert(int symbolIndex, int traeger, int phasenStufen) =>
        ((symbolIndex + 1) * 7 + traeger * 11 + traeger % 5 * 3) % phasenStufen;

    /// <summary>
    /// Correlates one symbol window with a carrier's cos and sin table. It returns the nearest
    /// phase level and a quality of 1 at the exact level, falling to 0 at the midpoint to a
    /// neighbouring level.
    /// </summary>
    private static (int Wert, double Qualitaet) DemoduliereOfdmTraeger(
        IReadOnlyList<double> samples,
        int start,
        MehrFskTonTabelle tabelle,
        int phasenStufen)
    {
        double realPart = 0.0;
        double imaginaryPart = 0.0;
        // Because carriers are whole multiples of the symbol rate, this sum rejects the other
        // carriers. Subtracting the sin term makes the angle equal to the sent phase for a cosine
        // carrier.
        for (var index = 0; index < tabelle.Cos.Length; index++)
        {
            var value = samples[start + index];
            realPart += value * tabelle.Cos[index];
            imaginaryPart -= value * tabelle.Sin[index];
        }

        var phase = Math.Atan2(imaginaryPart, realPart);
        if (phase < 0.0)
        {
            phase += Math.PI * 2.0;
        }

        // Phase is first shifted to 0..2π. A phase just below 2π rounds to phasenStufen and wraps
        // to 0 through the modulo.
        var wert = (int)Math.Round(phase / (Math.PI * 2.0) * phasenStufen) % phasenStufen;
        wert = (wert + phasenStufen) % phasenStufen;
        var sollPhase = Math.PI * 2.0 * wert / phasenStufen;
        var phasenFehler = Math.Abs(phase - sollPhase);
        phasenFehler = Math.Min(phasenFehler, Math.PI * 2.0 - phasenFehler);
        // Half the spacing between levels. With 16 levels, a measured 50 degrees decodes to level
        // 2 (45 degrees), error 5 degrees, quality 1 - 5/11.25 ≈ 0.56.
        var maxFehler = Math.PI / phasenStufen;
        var qualitaet = Math.Clamp(1.0 - phasenFehler / Math.Max(0.000001, maxFehler), 0.0, 1.0);
        return (wert, qualitaet);
    }

    /// <summary>
    /// Carriers are consecutive multiples of rate / samplesProSymbol, so each completes whole
    /// cycles per symbol. At 48000 Hz and 960 samples the spacing is 50 Hz, and a 900 Hz start
    /// gives 900, 950, 1000 Hz and so on.
    /// </summary>
    private static double[] ErzeugeOfdmTraegerFrequenzen(
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        int samplesProSymbol,
        int abtastrate)
    {
        var traegerAnzahl = Math.Max(1, definition.TraegerAnzahl);
        var traegerAbstandHz = abtastrate / (double)Math.Max(1, samplesProSymbol);
        // The start is rounded to the nearest carrier index, and index 0 is avoided.
        var ersterTraegerIndex = Math.Max(1, (int)Math.Round(startFrequenzHz / traegerAbstandHz));
        return Enumerable.Range(0, traegerAnzahl)
            .Select(index => (ersterTraegerIndex + index) * traegerAbstandHz)
            .ToArray();
    }

    /// <summary>
    /// Emits one tone per symbol value at a fixed amplitude of 0.42, one block of samplesProSymbol
    /// samples per value.
    /// </summary>
    private static double[] ErzeugeSymbole(
        IReadOnlyList<int> werte,
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        double tonAbstandHz,
        int abtastrate)
    {
        var samplesProSymbol = Math.Max(1, abtastrate / definition.SymbolrateBaud);
        var samples = new double[werte.Count * samplesProSymbol];
        var sampleIndex = 0;
        // Phase carries over between symbols, so tone changes happen without jumps in the
        // waveform.
        double phase = 0.0;

        foreach (var wert in werte)
        {
            var frequenz = startFrequenzHz + wert * tonAbstandHz;
            for (var sample = 0; sample < samplesProSymbol; sample++)
            {
                // At most one wrap is applied per sample, which keeps the phase bounded as long as
                // the tone frequency is below the sample rate.
                phase += 2.0 * Math.PI * frequenz / abtastrate;
                if (phase > Math.PI * 2.0)
                {
                    phase -= Math.PI * 2.0;
                }

                samples[sampleIndex++] = Math.Sin(phase) * 0.42;
            }
        }

        return samples;
    }

    /// <summary>
    /// Packs bits least significant first. The byte 0x05 at 4 bits per symbol becomes the values 5
    /// and 0, and bits past the end count as zero.
    /// </summary>
    private static int[] BytesZuSymbolWerten(byte[] daten, int bitsProSymbol)
    {
        var liste = new List<int>((int)Math.Ceiling(daten.Length * 8.0 / bitsProSymbol));
        var gesamtBits = daten.Length * 8;
        for (var bitStart = 0; bitStart < gesamtBits; bitStart += bitsProSymbol)
        {
            var wert = 0;
            for (var offset = 0; offset < bitsProSymbol; offset++)
            {
                var bitIndex = bitStart + offset;
                if (bitIndex >= gesamtBits)
                {
                    continue;
                }

                var bit = (daten[bitIndex / 8] >> (bitIndex % 8)) & 1;
                if (bit == 1)
                {
                    wert |= 1 << offset;
                }
            }

            liste.Add(wert);
        }

        return liste.ToArray();
    }

    /// <summary>
    /// Inverse of BytesZuSymbolWerten. Each value contributes exactly bitsProSymbol bits, and
    /// higher bits of a value are discarded.
    /// </summary>
    private static byte[] SymbolWerteZuBytes(IReadOnlyList<int> werte, int bitsProSymbol)
    {
        // The byte count is rounded up. Six 3-bit values give 18 bits and therefore 3 bytes, the
        // last one partly padding.
        var daten = new byte[(int)Math.Ceiling(werte.Count * bitsProSymbol / 8.0)];
        var bitIndex = 0;
        foreach (var wert in werte)
        {
            for (var offset = 0; offset < bitsProSymbol; offset++)
            {
                var bit = (wert >> offset) & 1;
                if (bit == 1)
                {
                    daten[bitIndex / 8] |= (byte)(1 << (bitIndex % 8));
                }

                bitIndex++;
            }
        }

        return daten;
    }

    private static MehrFskTonTabelle[] ErzeugeTonTabellen(
        Fb2ModusDefinition definition,
        double startFrequenzHz,
        double tonAbstandHz,
        int laenge,
        int abtastrate)
    {
        // One table per representable value, matching the range BytesZuSymbolWerten can produce.
        var tonAnzahl = 1 << definition.BitsProSymbol;
        return Enumerable.Range(0, tonAnzahl)
            .Select(index => ErzeugeTonTabelle(startFrequenzHz + index * tonAbstandHz, laenge, abtastrate))
            .ToArray();
    }

    /// <summary>
    /// The table length sets the analysis window for every correlation that uses it, so it must
    /// equal the symbol length.
    /// </summary>
    private static MehrFskTonTabelle ErzeugeTonTabelle(double frequenzHz, int laenge, int abtastrate)
    {
        var cos = new double[laenge];
        var sin = new double[laenge];
        var faktor = 2.0 * Math.PI * frequenzHz / abtastrate;
        for (var index = 0; index < laenge; index++)
        {
            cos[index] = Math.Cos(faktor * index);
            sin[index] = Math.Sin(faktor * index);
        }

        return new MehrFskTonTabelle(cos, sin);
    }

    /// <summary>
    /// Squared magnitude at the tone frequency. It ignores the phase, which suits continuous-phase
    /// FSK where each symbol starts at an arbitrary phase.
    /// </summary>
    private static double BerechneTonEnergie(IReadOnlyList<double> samples, int start, MehrFskTonTabelle tabelle)
    {
        double realPart = 0.0;
        double imaginaryPart = 0.0;
        for (var index = 0; index < tabelle.Cos.Length; index++)
        {
            var value = samples[start + index];
            realPart += value * tabelle.Cos[index];
            imaginaryPart -= value * tabelle.Sin[index];
        }

        return realPart * realPart + imaginaryPart * imaginaryPart;
    }
}

/// <summary>
/// SymbolAnzahl holds FSK blocks analysed or OFDM payload symbols. SignalQualitaet lies between 0
/// and 1 and may be set even when Erfolgreich is false.
/// </summary>
public sealed record MehrFskDemodulationsErgebnis(
    bool Erfolgreich,
    string Text,
    double SignalQualitaet,
    int SymbolAnzahl,
    string Meldung);

/// <summary>
/// Cos and Sin have equal length, and that length is the window read from the sample start.
/// </summary>
internal sealed record MehrFskTonTabelle(double[] Cos, double[] Sin);
