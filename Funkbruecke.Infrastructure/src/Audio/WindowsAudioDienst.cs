/*
 * Captures 16-bit mono audio at 48 kHz from a WaveIn device and, for each recorded buffer,
 * converts it to gain-scaled doubles in the range -1 to 1, lets the AGC adjust the gain, and
 * raises MessungEmpfangen with level, peak, a 128-bin spectrum and the raw samples. Playback
 * converts doubles back to PCM16 in a BufferedWaveProvider and plays them through a WASAPI
 * endpoint or the default WaveOut device. Output device numbers index the list filled by the last
 * ListeAusgaenge call, so that call must come first; otherwise playback falls back to the default
 * device. Dispose stops both directions and releases the enumerated endpoints.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace Funkbruecke.Infrastructure.Audio;

public sealed class WindowsAudioDienst : IDisposable
{
    private const int Abtastrate = 48_000;
    private const int Kanaele = 1;

    private WaveInEvent? _eingang;
    private IWavePlayer? _ausgang;
    private BufferedWaveProvider? _ausgabePuffer;
    private readonly List<MMDevice> _ausgabeGeraete = [];
    private double _gain = 1.0;
    private bool _agcAktiv = true;

    public event EventHandler<AudioMessung>? MessungEmpfangen;

    public double Gain
    {
        get => _gain;
        // Only this setter clamps; the AGC writes _gain directly and moves it toward a target that
        // is itself limited to 0.5–5.0.
        set => _gain = Math.Clamp(value, 0.1, 8.0);
    }
    public bool AgcAktiv
    {
        get => _agcAktiv;
        set => _agcAktiv = value;
    }

    public IReadOnlyList<AudioGeraet> ListeEingaenge()
    {
        return ListeGeraete(
            () => WaveInEvent.DeviceCount,
            nummer =>
            {
                var geraet = WaveInEvent.GetCapabilities(nummer);
                return new AudioGeraet(nummer, geraet.ProductName, "Eingang", geraet.Channels);
            });
    }

    public IReadOnlyList<AudioGeraet> ListeAusgaenge()
    {
        try
        {
            // The list is rebuilt on each call so that the returned numbers match the indices
            // ErzeugeAusgang uses.
            _ausgabeGeraete.Clear();
            using var enumerator = new MMDeviceEnumerator();
            _ausgabeGeraete.AddRange(enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active));
            return _ausgabeGeraete
                .Select((geraet, nummer) => new AudioGeraet(
                    nummer,
                    geraet.FriendlyName,
                    "Ausgang",
                    geraet.AudioClient.MixFormat.Channels))
                .ToArray();
        }
        catch (Exception)
        {
            // The number -1 falls outside the device list, so ErzeugeAusgang selects the default
            // WaveOut device for it.
            return [new AudioGeraet(-1, "Standardausgang", "Ausgang", Kanaele)];
        }
    }

    public void StarteEingang(int geraeteNummer)
    {
        // Restarting always releases the previous capture device first.
        StoppeEingang();
        _eingang = new WaveInEvent
        {
            DeviceNumber = geraeteNummer,
            WaveFormat = new WaveFormat(Abtastrate, 16, Kanaele),
            BufferMilliseconds = 100
        };
        // With 100 ms buffers, each callback carries about 4800 samples, which is 9600 bytes.
        _eingang.DataAvailable += Eingang_DataAvailable;
        _eingang.StartRecording();
    }

    public void StoppeEingang()
    {
        if (_eingang is null)
        {
            return;
        }

        // The handler is detached before stopping, so no callback runs against a disposed device.
        _eingang.DataAvailable -= Eingang_DataAvailable;
        _eingang.StopRecording();
        _eingang.Dispose();
        _eingang = null;
    }

    public async Task SpieleTesttonAsync(int geraeteNummer, double frequenzHz = 1000, double dauerSekunden = 1.5)
    {
        var samples = ErzeugeSinus(frequenzHz, dauerSekunden);
        await SpieleSamplesAsync(geraeteNummer, samples);
    }

    public async Task SpieleSamplesAsync(int geraeteNummer, IReadOnlyList<double> samples)
    {
        StoppeAusgang();
        // The buffer holds the whole signal plus one second. For example, 72000 samples give 2.5
        // s; excess data would be discarded.
        _ausgabePuffer = new BufferedWaveProvider(new WaveFormat(Abtastrate, 16, Kanaele))
        {
            BufferDuration = TimeSpan.FromSeconds(Math.Max(1, samples.Count / (double)Abtastrate + 1)),
            DiscardOnBufferOverflow = true
        };
        _ausgang = ErzeugeAusgang(geraeteNummer);
        // This local copy records which player this call started, so the check after the wait can
        // tell whether a later call replaced it.
        var ausgang = _ausgang;
        var bytes = SamplesNachPcm16(samples);
        _ausgabePuffer.AddSamples(bytes, 0, bytes.Length);
        _ausgang.Init(_ausgabePuffer);
        _ausgang.Play();
        // The wait lasts for the playback length plus 150 ms. For example, 72000 samples give 1500
        // + 150 = 1650 ms.
        await Task.Delay((int)Math.Ceiling(samples.Count * 1000.0 / Abtastrate) + 150);
        // If a newer call has started its own player in the meantime, that player is left running.
        if (ReferenceEquals(_ausgang, ausgang))
        {
            StoppeAusgang();
        }
    }

    public void StoppeAusgang()
    {
        _ausgang?.Stop();
        _ausgang?.Dispose();
        _ausgang = null;
        _ausgabePuffer = null;
    }

    public void Dispose()
    {
        StoppeEingang();
        StoppeAusgang();
        foreach (var geraet in _ausgabeGeraete)
        {
            geraet.Dispose();
        }
        _ausgabeGeraete.Clear();
    }

    private IWavePlayer ErzeugeAusgang(int geraeteNummer)
    {
        if (geraeteNummer >= 0 && geraeteNummer < _ausgabeGeraete.Count)
        {
            return new WasapiOut(_ausgabeGeraete[geraeteNummer], AudioClientShareMode.Shared, false, 100);
        }

        return new WaveOutEvent { DeviceNumber = -1 };
    }

    private void Eingang_DataAvailable(object? sender, WaveInEventArgs e)
    {
        // Each 16-bit mono sample is two bytes.
        var samples = e.BytesRecorded / 2;
        if (samples <= 0)
        {
            return;
        }

        var daten = new double[samples];
        var summe = 0d;
        var spitze = 0d;
        for (var i = 0; i < samples; i++)
        {
            // A little-endian Int16 divided by 32768 lies in [-1, 1); the gain is applied before
            // the clamp.
            var wert = BitConverter.ToInt16(e.Buffer, i * 2) / 32768.0 * _gain;
            wert = Math.Clamp(wert, -1.0, 1.0);
            daten[i] = wert;
            summe += wert * wert;
            spitze = Math.Max(spitze, Math.Abs(wert));
        }

        var effektiv = Math.Sqrt(summe / samples);
        if (_agcAktiv && effektiv > 0.001)
        {
            // The target gain would bring the RMS to 0.22, and each buffer blends 8 % of it into
            // the current gain. For example, RMS 0.05 gives a target of 4.4, and a gain of 1.0
            // becomes 0.92 + 0.352 = 1.272.
            var ziel = Math.Clamp(0.22 / effektiv, 0.5, 5.0);
            _gain = (_gain * 0.92) + (ziel * 0.08);
        }

        // An RMS of 0.22 gives round(39.6) = 40, and the level saturates at 100 from an RMS of
        // about 0.56.
        var pegel = (int)Math.Clamp(Math.Round(effektiv * 180), 0, 100);
        var spektrum = BerechneSpektrum(daten, 128);
        MessungEmpfangen?.Invoke(this, new AudioMessung(
            pegel,
            spitze,
            spektrum,
            FrequenzZuBin(1600, 128),
            FrequenzZuBin(1200, 128),
            daten));
    }

    private static IReadOnlyList<AudioGeraet> ListeGeraete(Func<int> anzahl, Func<int, AudioGeraet> geraet)
    {
        try
        {
            // An exception while counting devices or reading capabilities yields an empty list.
            return Enumerable.Range(0, anzahl()).Select(geraet).ToArray();
        }
        catch (Exception)
        {
            return Array.Empty<AudioGeraet>();
        }
    }

    private static double[] ErzeugeSinus(double frequenzHz, double dauerSekunden)
    {
        // For example, 1.5 s gives 72000 samples at amplitude 0.35, and there is always at least
        // one sample.
        var daten = new double[Math.Max(1, (int)(Abtastrate * dauerSekunden))];
        for (var i = 0; i < daten.Length; i++)
        {
            daten[i] = Math.Sin(2 * Math.PI * frequenzHz * i / Abtastrate) * 0.35;
        }

        return daten;
    }

    private static byte[] SamplesNachPcm16(IReadOnlyList<double> samples)
    {
        var bytes = new byte[samples.Count * 2];
        for (var i = 0; i < samples.Count; i++)
        {
            // The value is scaled by 32767 and clamped to the Int16 range, then written low byte
            // first.
            var wert = (short)Math.Clamp(samples[i] * 32767, short.MinValue, short.MaxValue);
            bytes[i * 2] = (byte)(wert & 0xFF);
            bytes[i * 2 + 1] = (byte)((wert >> 8) & 0xFF);
        }

        return bytes;
    }

    private static double[] BerechneSpektrum(IReadOnlyList<double> samples, int bins)
    {
        // Only the first 512 samples at most are analysed, and an empty input returns all zeros.
        var fensterGroesse = Math.Min(samples.Count, 512);
        var werte = new double[bins];
        if (fensterGroesse <= 0)
        {
            return werte;
        }

        for (var bin = 0; bin < bins; bin++)
        {
            var reell = 0d;
            var imaginaer = 0d;
            // Bin b correlates against b + 1 full cycles across the window, so the constant (DC)
            // component is skipped.
            var frequenzBin = bin + 1;
            for (var i = 0; i < fensterGroesse; i++)
            {
                var winkel = 2 * Math.PI * frequenzBin * i / fensterGroesse;
                var hann = 0.5 - (0.5 * Math.Cos(2 * Math.PI * i / Math.Max(1, fensterGroesse - 1)));
                var sample = samples[i] * hann;
                reell += sample * Math.Cos(winkel);
                imaginaer -= sample * Math.Sin(winkel);
            }

            // The magnitude is normalised by the window length, multiplied by 8 and clamped to 0–1
            // for display.
            werte[bin] = Math.Clamp(Math.Sqrt((reell * reell) + (imaginaer * imaginaer)) / fensterGroesse * 8.0, 0, 1);
        }

        return werte;
    }

    private static int FrequenzZuBin(double frequenzHz, int bins)
    {
        // The mapping places 0–3000 Hz linearly onto the bins. For example, 1600 Hz gives
        // round(67.7) = 68 and 1200 Hz gives round(50.8) = 51.
        return Math.Clamp((int)Math.Round(frequenzHz / 3000.0 * (bins - 1)), 0, bins - 1);
    }
}
