using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Legt empfangene FB2-RX-Testaufzeichnungen als 16-bit-Mono-PCM-WAV ab, prüft gespeicherte WAV-Dateien
/// und lädt sie für eine erneute Auswertung wieder als Aufzeichnung.
/// </summary>
public sealed class Fb2RxAudioAufnahmeSpeicher
{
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
        var sampleBytes = Fb2MvpSendeauftragSpeicher.SamplesNachPcm16(aufzeichnung.Samples);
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
            // The shared reader refuses anything but mono 16-bit PCM with a valid rate.
            var wav = Fb2MvpSendeauftragSpeicher.LesePcm16MonoWav(pfad);
            var samples = wav.Samples;
            var spitzenwert = samples.Length == 0 ? 0d : samples.Max(Math.Abs);
            var effektivwert = samples.Length == 0 ? 0d : Math.Sqrt(samples.Sum(sample => sample * sample) / samples.Length);
            var dauer = (double)samples.Length / wav.AbtastrateHz;
            var kannAuswerten = samples.Length > 0;
            var meldung = kannAuswerten
                ? $"WAV gültig: {samples.Length:N0} Samples, {wav.AbtastrateHz} Hz, {dauer:0.000} s."
                : "WAV enthält keine Samples.";
            return new Fb2RxAudioAufnahmePruefung(
                pfad,
                true,
                true,
                true,
                kannAuswerten,
                samples.Length,
                wav.AbtastrateHz,
                wav.Kanaele,
                wav.BitsProSample,
                dauer,
                spitzenwert,
                effektivwert,
                FunkbrueckePaketCodec.Crc16Ccitt(wav.PcmBytes),
                meldung);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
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

        var wav = Fb2MvpSendeauftragSpeicher.LesePcm16MonoWav(pruefung.AudioAufnahmePfad);
        return Fb2SchmalbandAudioRxTestAufzeichnungCodec.ErzeugeAufzeichnung(
            wav.Samples,
            wav.AbtastrateHz,
            eingangAktiv: true,
            quelle);
    }

    private static Fb2RxAudioAufnahmePruefung Fehlbericht(string pfad, bool istWavDatei, bool istVorhanden, string meldung)
    {
        return new Fb2RxAudioAufnahmePruefung(pfad, istWavDatei, istVorhanden, false, false, 0, 0, 0, 0, 0d, 0d, 0d, 0, meldung);
    }
}
