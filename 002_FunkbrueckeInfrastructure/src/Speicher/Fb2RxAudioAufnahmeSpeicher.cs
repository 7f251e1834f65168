using System.Buffers.Binary;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Legt empfangene FB2-RX-Testaufzeichnungen als 16-bit-Mono-PCM-WAV ab, prüft gespeicherte WAV-Dateien
/// und lädt sie für eine erneute Auswertung wieder als Aufzeichnung.
/// </summary>
public sealed class Fb2RxAudioAufnahmeSpeicher
{
    private const int WavKopfLaenge = 44;
    private readonly string _ordner;

    public Fb2RxAudioAufnahmeSpeicher(string basisOrdner)
    {
        // All recordings live in this fixed subfolder of the given base folder.
        _ordner = Path.Combine(basisOrdner, "fb2-rx-audio");
    }

    public string Ordner => _ordner;

    /// <summary>
    /// Writes the samples of the recording as WAV. The id follows the metadata-only id of the view
    /// model (sequence number and recording checksum), the file name adds the time so a repeated
    /// sequence never overwrites an older capture.
    /// </summary>
    public Fb2RxAudioAufnahmeDateien Speichere(
        Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung,
        ushort sequenznummer,
        DateTimeOffset erstelltAm)
    {
        ArgumentNullException.ThrowIfNull(aufzeichnung);
        if (aufzeichnung.Samples.Count == 0)
        {
            throw new InvalidOperationException("FB2-RX-Audioaufnahmen werden nur mit Samples gespeichert.");
        }

        if (aufzeichnung.AbtastrateHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(aufzeichnung), "Die FB2-RX-Audioaufnahme benötigt eine gültige Abtastrate.");
        }

        Directory.CreateDirectory(_ordner);
        var aufnahmeId = $"sbr-audio-seq{sequenznummer}-crc{aufzeichnung.AufzeichnungPruefsumme:X4}";
        var wavPfad = Path.Combine(_ordner, $"{erstelltAm:yyyyMMdd-HHmmss}-{aufnahmeId}.wav");
        var sampleBytes = new byte[aufzeichnung.Samples.Count * sizeof(short)];
        for (var index = 0; index < aufzeichnung.Samples.Count; index++)
        {
            // Samples are full scale at ±1.0; louder values are clipped instead of wrapping round.
            var wert = Math.Clamp(aufzeichnung.Samples[index], -1d, 1d);
            BinaryPrimitives.WriteInt16LittleEndian(
                sampleBytes.AsSpan(index * sizeof(short)),
                (short)Math.Round(wert * short.MaxValue));
        }

        Fb2MvpSendeauftragSpeicher.SchreibeWav(wavPfad, sampleBytes, aufzeichnung.AbtastrateHz);
        return new Fb2RxAudioAufnahmeDateien(
            aufnahmeId,
            wavPfad,
            aufzeichnung.Samples.Count,
            aufzeichnung.AbtastrateHz,
            (double)aufzeichnung.Samples.Count / aufzeichnung.AbtastrateHz,
            aufzeichnung.AufzeichnungPruefsumme);
    }

    /// <summary>
    /// Checks a stored recording. A path that is no .wav file (for example the metadata-only
    /// pseudo path) or a missing file gives a report with IstVorhanden or IstWavDatei false and a
    /// message instead of an exception. Only mono 16-bit PCM with samples and a positive rate can be
    /// evaluated again.
    /// </summary>
    public Fb2RxAudioAufnahmePruefung Pruefe(string audioAufnahmePfad)
    {
        var pfad = audioAufnahmePfad?.Trim() ?? string.Empty;
        var istWavDatei = pfad.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) && !pfad.Contains("://", StringComparison.Ordinal);
        if (!istWavDatei)
        {
            return Fehlbericht(pfad, false, false, "Keine WAV-Datei gespeichert; nur Metadaten vorhanden.");
        }

        if (!File.Exists(pfad))
        {
            return Fehlbericht(pfad, true, false, "WAV-Datei fehlt.");
        }

        try
        {
            var wav = LesePcmWav(pfad);
            var formatOk = wav.AudioFormat == 1 && wav.Kanaele == 1 && wav.BitsProSample == 16 && wav.SampleBytes.Length % sizeof(short) == 0;
            var samples = formatOk ? WandleInSamples(wav.SampleBytes) : Array.Empty<double>();
            var spitzenwert = samples.Length == 0 ? 0d : samples.Max(Math.Abs);
            var effektivwert = samples.Length == 0 ? 0d : Math.Sqrt(samples.Sum(sample => sample * sample) / samples.Length);
            var sampleAnzahl = wav.SampleBytes.Length / sizeof(short);
            var dauer = wav.AbtastrateHz > 0 ? (double)sampleAnzahl / wav.AbtastrateHz : 0d;
            var kannAuswerten = formatOk && sampleAnzahl > 0 && wav.AbtastrateHz > 0;
            var meldung = !formatOk
                ? $"WAV-Format nicht auswertbar: Format {wav.AudioFormat}, {wav.Kanaele} Kanal/Kanäle, {wav.BitsProSample} bit."
                : kannAuswerten
                    ? $"WAV gültig: {sampleAnzahl:N0} Samples, {wav.AbtastrateHz} Hz, {dauer:0.000} s."
                    : "WAV enthält keine Samples.";
            return new Fb2RxAudioAufnahmePruefung(
                pfad,
                true,
                true,
                formatOk,
                kannAuswerten,
                sampleAnzahl,
                wav.AbtastrateHz,
                wav.Kanaele,
                wav.BitsProSample,
                dauer,
                spitzenwert,
                effektivwert,
                FunkbrueckePaketCodec.Crc16Ccitt(wav.SampleBytes),
                meldung);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or EndOfStreamException)
        {
            return Fehlbericht(pfad, true, true, $"WAV-Datei nicht lesbar: {ex.Message}");
        }
    }

    /// <summary>
    /// Reads a stored WAV back into a recording with an active input, so the codec measures and
    /// signs the samples the same way as a live capture.
    /// </summary>
    public Fb2SchmalbandAudioRxTestAufzeichnung LadeAufzeichnung(string audioAufnahmePfad, string quelle)
    {
        var pruefung = Pruefe(audioAufnahmePfad);
        if (!pruefung.KannErneutAusgewertetWerden)
        {
            throw new InvalidOperationException(pruefung.Meldung);
        }

        var wav = LesePcmWav(pruefung.AudioAufnahmePfad);
        return Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeAufzeichnung(
            WandleInSamples(wav.SampleBytes),
            wav.AbtastrateHz,
            eingangAktiv: true,
            quelle);
    }

    private static Fb2RxAudioAufnahmePruefung Fehlbericht(string pfad, bool istWavDatei, bool istVorhanden, string meldung)
    {
        return new Fb2RxAudioAufnahmePruefung(pfad, istWavDatei, istVorhanden, false, false, 0, 0, 0, 0, 0d, 0d, 0d, 0, meldung);
    }

    private static double[] WandleInSamples(byte[] sampleBytes)
    {
        var samples = new double[sampleBytes.Length / sizeof(short)];
        for (var index = 0; index < samples.Length; index++)
        {
            samples[index] = BinaryPrimitives.ReadInt16LittleEndian(sampleBytes.AsSpan(index * sizeof(short))) / (double)short.MaxValue;
        }

        return samples;
    }

    private static WavDaten LesePcmWav(string wavPfad)
    {
        using var strom = File.OpenRead(wavPfad);
        using var leser = new BinaryReader(strom, Encoding.ASCII, leaveOpen: false);
        if (strom.Length < WavKopfLaenge || LeseKennung(leser) != "RIFF")
        {
            throw new InvalidOperationException("WAV-Datei hat keinen gültigen RIFF-Kopf.");
        }

        _ = leser.ReadUInt32();
        if (LeseKennung(leser) != "WAVE")
        {
            throw new InvalidOperationException("WAV-Datei hat keine WAVE-Kennung.");
        }

        short? audioFormat = null;
        short kanaele = 0;
        var abtastrateHz = 0;
        short bitsProSample = 0;
        byte[]? sampleBytes = null;
        while (strom.Position + 8 <= strom.Length)
        {
            var chunkKennung = LeseKennung(leser);
            var chunkGroesse = leser.ReadUInt32();
            if (chunkGroesse > int.MaxValue || strom.Position + chunkGroesse > strom.Length)
            {
                throw new InvalidOperationException($"WAV-Chunk {chunkKennung} hat eine ungültige Länge.");
            }

            if (chunkKennung == "fmt " && chunkGroesse >= 16)
            {
                audioFormat = leser.ReadInt16();
                kanaele = leser.ReadInt16();
                abtastrateHz = leser.ReadInt32();
                _ = leser.ReadInt32();
                _ = leser.ReadInt16();
                bitsProSample = leser.ReadInt16();
                strom.Seek(chunkGroesse - 16, SeekOrigin.Current);
            }
            else if (chunkKennung == "data")
            {
                sampleBytes = leser.ReadBytes((int)chunkGroesse);
            }
            else
            {
                strom.Seek(chunkGroesse, SeekOrigin.Current);
            }

            // RIFF chunks are padded to an even length.
            if (chunkGroesse % 2 == 1 && strom.Position < strom.Length)
            {
                strom.Position += 1;
            }
        }

        if (audioFormat is null || sampleBytes is null)
        {
            throw new InvalidOperationException("WAV-Datei enthält nicht alle nötigen fmt-/data-Informationen.");
        }

        return new WavDaten(audioFormat.Value, kanaele, abtastrateHz, bitsProSample, sampleBytes);
    }

    private static string LeseKennung(BinaryReader leser)
    {
        return Encoding.ASCII.GetString(leser.ReadBytes(4));
    }

    private sealed record WavDaten(short AudioFormat, short Kanaele, int AbtastrateHz, short BitsProSample, byte[] SampleBytes);
}
