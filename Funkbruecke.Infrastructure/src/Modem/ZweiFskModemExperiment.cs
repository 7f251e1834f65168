/*
 * Sends text as two-tone audio and reads it back. Each UTF-8 byte is emitted least significant bit
 * first, with mark for 1 and space for 0, for a whole number of samples per bit. Demodulation cuts
 * the samples into bit windows and compares the energy of both tones. The bits are then packed
 * back into bytes. The FB1 paths also search the bits for the "FB1|" marker and hand a candidate
 * frame to FunkbrueckePaketCodec. The search variant repeats this over sample offsets and tone
 * shifts and keeps the best result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed class ZweiFskModemExperiment
{
    public const int StandardAbtastrate = 48_000;
    /// <summary>
    /// With the default 48 000 Hz sample rate this gives 480 samples per bit.
    /// </summary>
    public const int StandardBaudrate = 100;
    public const double StandardMarkHz = 1_600;
    public const double StandardSpaceHz = 1_200;

    /// <summary>
    /// The marker is built with the same LSB-first bit order the generator uses, so it matches the
    /// raw bit stream at any bit position.
    /// </summary>
    private static readonly bool[] Fb1StartBits = TextZuBits("FB1|");
    /// <summary>
    /// Each 'U' has alternating bits, so the preamble alternates mark and space tones.
    /// </summary>
    private const string Praeambel = "UUUUUUUU";

    public double[] ErzeugeAudioSamples(
        string text,
        int baudrate,
        double markHz,
        double spaceHz,
        int abtastrate = StandardAbtastrate)
    {
        if (baudrate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(baudrate), "Die Baudrate muss größer als null sein.");
        }

        var bytes = Encoding.UTF8.GetBytes(text);
        // Despite its name, this is samples per bit: integer division, at least 1. 48 000 / 100
        // gives 480, while 48 000 / 7 would give 6857 and slightly stretch the bit time.
        var bitsPerSample = Math.Max(1, abtastrate / baudrate);
        var samples = new double[bytes.Length * 8 * bitsPerSample];
        var index = 0;

        // The phase carries across bit boundaries, so tone changes happen without jumps in the
        // waveform.
        double phase = 0;
        foreach (var bitByte in bytes)
        {
            for (var bit = 0; bit < 8; bit++)
            {
                var value = ((bitByte >> bit) & 1) == 1;
                var frequency = value ? markHz : spaceHz;

                for (var item = 0; item < bitsPerSample; item++)
                {
                    phase += 2 * Math.PI * frequency / abtastrate;
                    // Subtracting 2π keeps the phase bounded, so precision is kept over long
                    // signals.
                    if (phase > 2 * Math.PI)
                    {
                        phase -= 2 * Math.PI;
                    }

                    // The amplitude of 0.45 keeps samples well inside -1 to 1.
                    samples[index++] = Math.Sin(phase) * 0.45;
                }
            }
        }

        return samples;
    }

    public double[] ErzeugeGerahmteAudioSamples(string text, int baudrate = StandardBaudrate, double markHz = StandardMarkHz, double spaceHz = StandardSpaceHz, int abtastrate = StandardAbtastrate)
    {
        // A trailing newline ends the text; the decoders trim it, together with NUL and CR, from
        // both ends.
        return ErzeugeAudioSamples(Praeambel + text + "\n", baudrate, markHz, spaceHz, abtastrate);
    }

    public ZweiFskDemodulationsErgebnis DemoduliereText(
        IReadOnlyList<double> samples,
        int baudrate = StandardBaudrate,
        double markHz = StandardMarkHz,
        double spaceHz = StandardSpaceHz,
        int abtastrate = StandardAbtastrate)
    {
        if (baudrate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(baudrate), "Die Baudrate muss größer als null sein.");
        }

        // Decoding always starts at sample 0, so the sender's bit timing must line up with the
        // start of the buffer.
        var bitstrom = DemoduliereBits(samples, 0, baudrate, markHz, spaceHz, abtastrate);
        var bitAnzahl = bitstrom.Bits.Length;
        // Leftover bits that do not fill a byte are dropped.
        var byteCount = bitAnzahl / 8;

        if (byteCount <= 0)
        {
            return new ZweiFskDemodulationsErgebnis(false, string.Empty, string.Empty, null, 0, bitAnzahl, "Zu wenige Samples für ein Byte.");
        }

        var bytes = new byte[byteCount];
        for (var byteIndex = 0; byteIndex < byteCount; byteIndex++)
        {
            byte value = 0;
            for (var bit = 0; bit < 8; bit++)
            {
                if (bitstrom.Bits[byteIndex * 8 + bit])
                {
                    value |= (byte)(1 << bit);
                }
            }

            bytes[byteIndex] = value;
        }

        var quality = bitstrom.SignalQualitaet;
        // Bytes that are not valid UTF-8 come out as replacement characters, and the preamble
        // stays in the text.
        var text = Encoding.UTF8.GetString(bytes).Trim('\0', '\r', '\n');
        // Example: an average quality of 0.5 succeeds with the message "Qualität 50 %", while 0.05
        // fails even if the bytes happen to decode.
        var erfolgreich = quality > 0.08;
        var meldung = erfolgreich
            ? $"2-FSK demoduliert: {byteCount} Byte, Qualität {quality:P0}."
            : "Das Signal ist zu schwach oder nicht als 2-FSK erkennbar.";

        return new ZweiFskDemodulationsErgebnis(erfolgreich, text, string.Empty, null, quality, bitAnzahl, meldung);
    }

    public ZweiFskDemodulationsErgebnis DemoduliereFb1Rahmen(
        IReadOnlyList<double> samples,
        int baudrate = StandardBaudrate,
        double markHz = StandardMarkHz,
        double spaceHz = StandardSpaceHz,
        int abtastrate = StandardAbtastrate)
    {
        var text = DemoduliereText(samples, baudrate, markHz, spaceHz, abtastrate);
        if (!text.Erfolgreich)
        {
            return text;
        }

        // On a failed search, fehler holds the codec error from the last candidate, or the
        // start-marker message if no marker was found.
        if (FindeGueltigenFb1Rahmen(text.Text, out var paket, out var fehler) is not { } rahmen || paket is null)
        {
            return text with
            {
                Erfolgreich = false,
                Meldung = $"2-FSK demoduliert, aber kein gültiger FB1-Rahmen gefunden: {fehler}"
            };
        }

        // The with-expression keeps text, quality and bit count from the plain text result and
        // only adds the frame, packet and message.
        return text with
        {
            RahmenText = rahmen,
            Paket = paket,
            Meldung = $"FB1-Rahmen demoduliert: Sequenz {paket.Sequenznummer}, Qualität {text.SignalQualitaet:P0}."
        };
    }

    public ZweiFskDemodulationsErgebnis DemoduliereFb1RahmenMitTaktsuche(
        IReadOnlyList<double> samples,
        int baudrate = StandardBaudrate,
        double markHz = StandardMarkHz,
        double spaceHz = StandardSpaceHz,
        int abtastrate = StandardAbtastrate,
        int? offsetSchrittSamples = null,
        double frequenzSuchbereichHz = 0,
        double frequenzSchrittHz = 25)
    {
        if (baudrate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(baudrate), "Die Baudrate muss größer als null sein.");
        }

        var bitsPerSample = Math.Max(1, abtastrate / baudrate);
        // By default the step is a sixteenth of a bit, so 480 samples per bit gives a step of 30
        // and 16 offsets. An explicit value is clamped to between 1 and one full bit.
        var offsetSchritt = Math.Clamp(offsetSchrittSamples ?? Math.Max(1, bitsPerSample / 16), 1, bitsPerSample);
        ZweiFskDemodulationsErgebnis? bestes = null;

        // The work grows with both searches: a 100 Hz range in 25 Hz steps gives 9 shifts, and 9
        // shifts × 16 offsets means 144 full demodulations.
        foreach (var frequenzVersatz in ErzeugeFrequenzVersatzListe(frequenzSuchbereichHz, frequenzSchrittHz))
        {
            for (var offset = 0; offset < bitsPerSample; offset += offsetSchritt)
            {
                var ergebnis = DemoduliereFb1RahmenAusBitstrom(
                    samples,
                    offset,
                    baudrate,
                    markHz + frequenzVersatz,
                    spaceHz + frequenzVersatz,
                    abtastrate,
                    frequenzVersatz);
                if (ergebnis.Erfolgreich)
                {
                    // Any success replaces an earlier failure, and among successes the higher
                    // quality wins. Because the comparison is strict, on a tie the earlier trial,
                    // meaning a smaller shift and offset, is kept.
                    if (bestes is null || !bestes.Erfolgreich || ergebnis.SignalQualitaet > bestes.SignalQualitaet)
                    {
                        bestes = ergebnis;
                    }

                    continue;
                }

                // A failure only replaces another failure of lower quality; once a success exists,
                // failures are ignored.
                if (bestes is null || (!bestes.Erfolgreich && ergebnis.SignalQualitaet > bestes.SignalQualitaet))
                {
                    bestes = ergebnis;
                }
            }
        }

        return bestes ?? new ZweiFskDemodulationsErgebnis(false, string.Empty, string.Empty, null, 0, 0, "Kein 2-FSK-Signal auswertbar.");
    }

    private static string? FindeGueltigenFb1Rahmen(string text, out FunkbrueckePaket? paket, out string fehler)
    {
        paket = null;
        fehler = "Startmarker nicht gefunden.";
        // Each occurrence of the marker is tried in turn, so a corrupt early frame does not hide a
        // valid later one.
        for (var start = text.IndexOf("FB1|", StringComparison.Ordinal); start >= 0; start = text.IndexOf("FB1|", start + 1, StringComparison.Ordinal))
        {
            // The first '|' after the marker is taken as the separator, and exactly four
            // characters after it form the checksum. For "FB1|abc|1F2E" the separator is at index
            // 7 and the frame ends at index 12.
            var trenner = text.IndexOf('|', start + 4);
            if (trenner < 0)
            {
                fehler = "CRC-Trenner nicht gefunden.";
                return null;
            }

            var ende = trenner + 5;
            // A candidate cut off before its four checksum characters is skipped rather than
            // failing the whole search.
            if (ende > text.Length)
            {
                continue;
            }

            var rahmen = text[start..ende];
            // The cheap hex check runs before the codec. A frame rejected by it leaves fehler
            // unchanged.
            if (!HatHexPruefsumme(rahmen) || !FunkbrueckePaketCodec.VersucheDekodieren(rahmen, out paket, out fehler))
            {
                continue;
            }

            return rahmen;
        }

        return null;
    }

    private static bool HatHexPruefsumme(string rahmen)
    {
        if (rahmen.Length < 4)
        {
            return false;
        }

        var pruefsumme = rahmen[^4..];
        // Uri.IsHexDigit accepts 0–9 together with a–f and A–F.
        return pruefsumme.All(Uri.IsHexDigit);
    }

    private static ZweiFskDemodulationsErgebnis DemoduliereFb1RahmenAusBitstrom(
        IReadOnlyList<double> samples,
        int startOffset,
        int baudrate,
        double markHz,
        double spaceHz,
        int abtastrate,
        double frequenzVersatzHz)
    {
        // Unlike DemoduliereText, success here depends only on finding a decodable frame; the 0.08
        // quality threshold is not applied.
        var text = DemoduliereBits(samples, startOffset, baudrate, markHz, spaceHz, abtastrate);
        if (text.Bits.Length < Fb1StartBits.Length)
        {
            return new ZweiFskDemodulationsErgebnis(false, string.Empty, string.Empty, null, text.SignalQualitaet, text.Bits.Length, "Zu wenige Bits für einen FB1-Startmarker.");
        }

        var fehlerletzteVersuche = "Startmarker nicht gefunden.";
        // The marker is searched at every bit position, not just at multiples of 8, so byte
        // alignment is recovered even if decoding began mid-byte.
        for (var index = 0; index <= text.Bits.Length - Fb1StartBits.Length; index++)
        {
            if (!BitsPassen(text.Bits, index, Fb1StartBits))
            {
                continue;
            }

            // Text is decoded from the marker's bit onward, so the frame starts on a byte
            // boundary.
            var rohtext = BitsNachText(text.Bits, index);
            if (FindeGueltigenFb1Rahmen(rohtext, out var paket, out fehlerletzteVersuche) is { } rahmen && paket is not null)
            {
                return new ZweiFskDemodulationsErgebnis(
                    true,
                    rohtext,
                    rahmen,
                    paket,
                    text.SignalQualitaet,
                    text.Bits.Length,
                    $"FB1-Rahmen demoduliert: Sequenz {paket.Sequenznummer}, Qualität {text.SignalQualitaet:P0}, Offset {startOffset} Samples, Tonversatz {frequenzVersatzHz:+0;-0;0} Hz.",
                    frequenzVersatzHz);
            }
        }

        // On failure, the text is decoded from bit 0 for display, and the message carries the
        // error from the last candidate tried.
        return new ZweiFskDemodulationsErgebnis(false, BitsNachText(text.Bits, 0), string.Empty, null, text.SignalQualitaet, text.Bits.Length, $"Kein gültiger FB1-Rahmen im Bitstrom: {fehlerletzteVersuche}", frequenzVersatzHz);
    }

    private static IEnumerable<double> ErzeugeFrequenzVersatzListe(double suchbereichHz, double schrittHz)
    {
        var bereich = Math.Max(0, Math.Abs(suchbereichHz));
        // Steps below 1 Hz are raised to 1, and signs are ignored.
        var schritt = Math.Max(1, Math.Abs(schrittHz));
        yield return 0;
        // The 0.001 tolerance keeps the range end despite floating-point build-up. A range of 50
        // with step 25 yields 0, +25, -25, +50, -50.
        for (var versatz = schritt; versatz <= bereich + 0.001; versatz += schritt)
        {
            yield return versatz;
            yield return -versatz;
        }
    }

    private static ZweiFskBitstrom DemoduliereBits(
        IReadOnlyList<double> samples,
        int startOffset,
        int baudrate,
        double markHz,
        double spaceHz,
        int abtastrate)
    {
        var bitsPerSample = Math.Max(1, abtastrate / baudrate);
        // Only whole bit windows after the offset are counted, so BerechneTonEnergie never reads
        // past the end. An offset beyond the buffer gives zero bits.
        var bitAnzahl = Math.Max(0, (samples.Count - startOffset) / bitsPerSample);
        var bits = new bool[bitAnzahl];
        // The reference tables are built once per call and reused for every bit window.
        var markTabelle = ErzeugeTonTabelle(markHz, bitsPerSample, abtastrate);
        var spaceTabelle = ErzeugeTonTabelle(spaceHz, bitsPerSample, abtastrate);
        double qualitaetSumme = 0;
        var qualitaetAnzahl = 0;

        for (var bitIndex = 0; bitIndex < bitAnzahl; bitIndex++)
        {
            var sampleStart = startOffset + bitIndex * bitsPerSample;
            var mark = BerechneTonEnergie(samples, sampleStart, markTabelle);
            var space = BerechneTonEnergie(samples, sampleStart, spaceTabelle);
            var gesamt = mark + space;
            if (gesamt > 0)
            {
                // Per-bit quality is the energy contrast in the range 0 to 1: mark 9 and space 1
                // give 8 / 10 = 0.8.
                qualitaetSumme += Math.Abs(mark - space) / gesamt;
                qualitaetAnzahl++;
            }

            // Equal energies, including silence, decode as 0. Silent windows still produce a bit
            // but are left out of the quality average.
            bits[bitIndex] = mark > space;
        }

        var durchschnittQualitaet = qualitaetAnzahl == 0 ? 0 : qualitaetSumme / qualitaetAnzahl;
        return new ZweiFskBitstrom(bits, durchschnittQualitaet);
    }

    private static ZweiFskTonTabelle ErzeugeTonTabelle(double frequenzHz, int laenge, int abtastrate)
    {
        var cos = new double[laenge];
        var sin = new double[laenge];
        // Every window correlates against a tone that starts at phase 0. Because only the squared
        // magnitude is used, the phase of the received tone does not matter.
        var faktor = 2 * Math.PI * frequenzHz / abtastrate;
        for (var sample = 0; sample < laenge; sample++)
        {
            cos[sample] = Math.Cos(faktor * sample);
            sin[sample] = Math.Sin(faktor * sample);
        }

        return new ZweiFskTonTabelle(cos, sin);
    }

    private static bool BitsPassen(IReadOnlyList<bool> quelle, int start, IReadOnlyList<bool> muster)
    {
        // The caller keeps start + muster.Count within quelle.
        for (var index = 0; index < muster.Count; index++)
        {
            if (quelle[start + index] != muster[index])
            {
                return false;
            }
        }

        return true;
    }

    private static string BitsNachText(IReadOnlyList<bool> bits, int startBit)
    {
        // Bits are packed LSB first, like the generator. A partial trailing byte is dropped.
        var byteCount = Math.Max(0, (bits.Count - startBit) / 8);
        var bytes = new byte[byteCount];
        for (var byteIndex = 0; byteIndex < byteCount; byteIndex++)
        {
            byte value = 0;
            for (var bit = 0; bit < 8; bit++)
            {
                if (bits[startBit + byteIndex * 8 + bit])
                {
                    value |= (byte)(1 << bit);
                }
            }

            bytes[byteIndex] = value;
        }

        return Encoding.UTF8.GetString(bytes).Trim('\0', '\r', '\n');
    }

    private static bool[] TextZuBits(string text)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        var bits = new bool[bytes.Length * 8];
        var index = 0;
        foreach (var b in bytes)
        {
            for (var bit = 0; bit < 8; bit++)
            {
                bits[index++] = ((b >> bit) & 1) == 1;
            }
        }

        return bits;
    }

    /// <summary>
    /// This is a single-frequency DFT bin over one bit window. It returns the squared magnitude, so
    /// louder signals give much larger values, but the ratio in DemoduliereBits cancels that out.
    /// </summary>
    private static double BerechneTonEnergie(IReadOnlyList<double> samples, int start, ZweiFskTonTabelle tabelle)
    {
        double realteil = 0;
        double imaginaerteil = 0;
        for (var index = 0; index < tabelle.Cos.Length; index++)
        {
            var sample = samples[start + index];
            realteil += sample * tabelle.Cos[index];
            imaginaerteil -= sample * tabelle.Sin[index];
        }

        return realteil * realteil + imaginaerteil * imaginaerteil;
    }
}

/// <summary>
/// FrequenzVersatzHz is only set by the search path. RahmenText and Paket stay empty or null unless
/// a frame was decoded.
/// </summary>
public sealed record ZweiFskDemodulationsErgebnis(
    bool Erfolgreich,
    string Text,
    string RahmenText,
    FunkbrueckePaket? Paket,
    double SignalQualitaet,
    int BitAnzahl,
    string Meldung,
    double FrequenzVersatzHz = 0);

internal sealed record ZweiFskBitstrom(bool[] Bits, double SignalQualitaet);

/// <summary>
/// Both arrays hold one value per sample of a bit window.
/// </summary>
internal sealed record ZweiFskTonTabelle(double[] Cos, double[] Sin);
