/*
 * Holds one lab transmission: its frame, audio samples, payload, sample rate, duration and a TX
 * frequency offset that defaults to 0 Hz.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public sealed record Fb2LaborSendung(
    Fb2Rahmen Rahmen,
    IReadOnlyList<double> Samples,
    string Nutztext,
    int NutzdatenBytes,
    int Abtastrate,
    double DauerSekunden,
    double SendeFrequenzVersatzHz = 0)
{
    public int SampleAnzahl => Samples.Count;
}
