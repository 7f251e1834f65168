/*
 * Judges whether a sampled audio buffer carries enough signal to be evaluated, and separately cuts
 * the trailing time window out of a buffer. Bewerte computes RMS and peak in a single pass and
 * returns them with duration, sample count and a status text in an AudioPufferBewertung.
 * ErzeugeLetztesFenster shares only the sample-rate check with it.
 */
namespace Funkbruecke.Core.Kern;

public static class AudioPufferPruefung
{
    public static AudioPufferBewertung Bewerte(
        IReadOnlyList<double> samples,
        int abtastrateHz,
        double mindestRms = 0.004,
        double mindestSpitzenwert = 0.02)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (abtastrateHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(abtastrateHz), "Die Abtastrate muss größer als null sein.");
        }

        // An empty buffer returns early as not evaluable, which also keeps the RMS division by
        // Count from dividing by zero.
        if (samples.Count == 0)
        {
            return new AudioPufferBewertung(false, 0, 0, 0, 0, "Audiopuffer leer.");
        }

        double quadratSumme = 0;
        double spitze = 0;
        foreach (var sample in samples)
        {
            var absolut = Math.Abs(sample);
            spitze = Math.Max(spitze, absolut);
            quadratSumme += sample * sample;
        }

        var rms = Math.Sqrt(quadratSumme / samples.Count);
        // Both thresholds must hold; with the defaults, RMS 0.005 but peak 0.01 fails on the peak
        // limit of 0.02.
        var auswertbar = rms >= mindestRms && spitze >= mindestSpitzenwert;
        var dauerSekunden = (double)samples.Count / abtastrateHz;
        var status = auswertbar
            ? $"Audiopuffer auswertbar: {dauerSekunden:0.0} s, RMS {rms:0.000}, Spitze {spitze:0.000}."
            : $"Audiopuffer stumm oder zu schwach: {dauerSekunden:0.0} s, RMS {rms:0.000}, Spitze {spitze:0.000}.";
        return new AudioPufferBewertung(auswertbar, samples.Count, dauerSekunden, rms, spitze, status);
    }

    public static double[] ErzeugeLetztesFenster(
        IReadOnlyList<double> samples,
        int abtastrateHz,
        int fensterSekunden)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (abtastrateHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(abtastrateHz), "Die Abtastrate muss größer als null sein.");
        }

        // The window is clamped to 1 to 120 seconds, so 200 s at 8000 Hz gives 960000 samples.
        var fensterSamples = abtastrateHz * Math.Clamp(fensterSekunden, 1, 120);
        // A buffer shorter than the window yields start 0 and is returned whole; 10000 samples
        // with an 8000-sample window start at 2000.
        var start = Math.Max(0, samples.Count - fensterSamples);
        return samples.Skip(start).ToArray();
    }
}

public sealed record AudioPufferBewertung(
    bool IstAuswertbar,
    int SampleAnzahl,
    double DauerSekunden,
    double Rms,
    double Spitzenwert,
    string Status);
