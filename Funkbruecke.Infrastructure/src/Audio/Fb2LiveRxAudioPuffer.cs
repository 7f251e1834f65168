using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.Infrastructure.Audio;

/// <summary>
/// Liefert ein beschreibbares FB2-Empfangsfenster für die Live-Audioprüfung.
/// </summary>
/// <remarks>
/// Die Werte werden vom Audioeinzug erhalten und ohne Sendeweg für das
/// FB2-Modem/Protokoll ausgewertet. Die Liste bleibt begrenzt.
/// </remarks>
public sealed class Fb2LiveRxAudioPuffer
{
    private readonly int _abtastrate;
    private readonly int _maximaleSamples;
    private readonly Funkbruecke.Infrastructure.Modem.Fb2LaborUebertragung _labor;
    private readonly List<double> _samples = [];

    /// <summary>
    /// Initialisiert den Live-Empfangsspeicher.
    /// </summary>
    /// <param name="abtastrate">Abtastrate in Hz.</param>
    /// <param name="fensterSekunden">Maximale Sekunden im Fenster.</param>
    /// <param name="labor">Optionaler geteilter Dekoder.</param>
    public Fb2LiveRxAudioPuffer(
        int abtastrate = 48_000,
        int fensterSekunden = 30,
        Funkbruecke.Infrastructure.Modem.Fb2LaborUebertragung? labor = null)
    {
        if (abtastrate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(abtastrate), "Die Abtastrate muss größer als null sein.");
        }

        _abtastrate = abtastrate;
        // The window is clamped to 1..120 seconds, so at 48000 Hz it holds at most 5,760,000
        // samples; a zero or negative value still yields one second.
        _maximaleSamples = abtastrate * Math.Clamp(fensterSekunden, 1, 120);
        // Without a shared decoder each buffer gets its own instance.
        _labor = labor ?? new Funkbruecke.Infrastructure.Modem.Fb2LaborUebertragung();
    }

    /// <summary>
    /// Anzahl der aktuell gepufferten Samples.
    /// </summary>
    public int SampleAnzahl => _samples.Count;

    /// <summary>
    /// Hängt weitere Samples an und verwirft überzählige ältere Werte.
    /// </summary>
    public void FuegeSamplesHinzu(IReadOnlyList<double> samples)
    {
        ArgumentNullException.ThrowIfNull(samples);
        // An empty batch leaves the window untouched and skips the trim check.
        if (samples.Count == 0)
        {
            return;
        }

        _samples.AddRange(samples);
        if (_samples.Count <= _maximaleSamples)
        {
            return;
        }

        // Drops the oldest samples so only the newest window remains; e.g. 1,440,000 buffered plus
        // 4,800 new at 30 s and 48 kHz removes the first 4,800.
        _samples.RemoveRange(0, _samples.Count - _maximaleSamples);
    }

    /// <summary>
    /// Versucht den aufgenommenen Audiopuffer als regulären FB2-Audiorahmen zu dekodieren.
    /// </summary>
    public Fb2LiveRxPufferErgebnis SucheRahmen(
        IReadOnlyList<Funkbruecke.Core.Kern.Fb2UebertragungsModus> modi,
        Funkbruecke.Infrastructure.Modem.Fb2LaborRxErwartung? erwartung = null,
        double frequenzKorrekturHz = 0.0)
    {
        AudioPufferBewertung puffer = AudioPufferPruefung.Bewerte(_samples, _abtastrate);
        Fb2AudioSuchErgebnis suche = _labor.SucheAudioSamples(
            _samples,
            modi,
            erwartung,
            _abtastrate,
            frequenzKorrekturHz);
        // Ready requires all three: an evaluable buffer, a successful search and a best result
        // that actually carries a frame.
        bool bereit = puffer.IstAuswertbar && suche.Erfolgreich && suche.BestesErgebnis?.Rahmen is not null;
        string status = bereit
            ? "FB2-Live-RX-Puffer: Rahmen erkannt."
            : "FB2-Live-RX-Puffer: noch kein gültiger Rahmen.";
        // Buffer status comes first, then the decoder message, separated by one space.
        string detail = puffer.Status + " " + suche.Meldung;
        return new Fb2LiveRxPufferErgebnis(bereit, status, detail, puffer, suche);
    }

    /// <summary>
    /// Leert das Empfangsfenster.
    /// </summary>
    public void Leere() => _samples.Clear();
}
