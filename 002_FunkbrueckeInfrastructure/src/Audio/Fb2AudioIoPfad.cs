using System.Linq;
using Funkbruecke.Core.Framing;
using Funkbruecke.Infrastructure.Config;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.Infrastructure.Audio;

public sealed record AudioMessung(int PegelProzent, double Spitzenwert, double[] Spektrum, int MarkBin, int SpaceBin, double[] Samples);
public sealed record Fb2AudioIoPfadLage(bool AudioEingangGewaehlt, bool AudioAusgangGewaehlt, bool AudioEingangAktiv, bool AudioAusgangBereit, bool DauerRxAktiv, int Abtastrate = 48000);
public sealed record Fb2AudioIoPfadPunkt(string Nummer, string Bereich, string Status, string Nachweis, string NaechsteAktion);
public sealed record Fb2AudioIoPfadAbnahme(bool IstBestanden, string Status, string Detail, string NaechsteAktion, Fb2LaborSendung? Sendung, Fb2AudioSuchErgebnis? Suche, IReadOnlyList<Fb2AudioIoPfadPunkt> Punkte);

public static class Fb2AudioIoPfad
{
    private static double[] BaueRxPuffer(IReadOnlyList<double> samples, int abtastrate)
    {
        // Lead-in and tail are each a tenth of the sample rate of silence, at least one sample; at
        // 48000 Hz that is 4800 zeros before and after.
        var vorlauf = Math.Max(1, abtastrate / 10);
        var nachlauf = Math.Max(1, abtastrate / 10);
        // New arrays start zeroed, so only the middle is copied; empty input still yields a buffer
        // of pure silence.
        var puffer = new double[vorlauf + samples.Count + nachlauf];
        for (var i = 0; i < samples.Count; i++) puffer[vorlauf + i] = samples[i];
        return puffer;
    }
    /// <summary>
    /// A blocked item keeps the given next step; a passed one always reports that no action is
    /// needed.
    /// </summary>
    private static Fb2AudioIoPfadPunkt Punkt(string nummer,string bereich,bool ok,string nachweis,string naechsteAktion)=>new(nummer,bereich,ok?"OK":"Sperre",nachweis,ok?"Keine Aktion nötig.":naechsteAktion);
}
