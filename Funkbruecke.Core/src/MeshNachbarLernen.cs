/*
 * Derives a pair of directed links between the own station and the packet sender from one received
 * packet. Both links are estimated from a single signal quality value. No links result when either
 * callsign is blank or the packet came from the own station.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reine Aufbereitung direkter Nachbarn aus bereits empfangenen Paketen.
/// Es werden nur vorhandene Paket- und Signalqualitätsangaben ausgewertet.
/// </summary>
public static class MeshNachbarLernen
{
    public static IReadOnlyList<MeshLink> ErzeugeDirekteNachbarLinks(
        string eigenesRufzeichen,
        FunkbrueckePaket paket,
        int signalQualitaetProzent,
        DateTimeOffset jetzt)
    {
        if (string.IsNullOrWhiteSpace(eigenesRufzeichen) ||
            string.IsNullOrWhiteSpace(paket.Absender) ||
            paket.Absender.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return Array.Empty<MeshLink>();
        }

        // A missing quality becomes 68, and the value is clamped to 10..100. Example 68: cost 10,
        // trust 78, latency 560 ms. The reverse link gets quality 63, latency 600, loss 12 and
        // trust 73.
        var qualitaet = signalQualitaetProzent > 0 ? signalQualitaetProzent : 68;
        qualitaet = Math.Clamp(qualitaet, 10, 100);
        var pfadKabelKosten = Math.Clamp(18 - qualitaet / 8, 1, 35);
        var vertrauen = Math.Clamp(qualitaet + 10, 30, 95);
        var latenz = Math.Clamp(900 - qualitaet * 5, 180, 900);
        var eigene = eigenesRufzeichen.Trim();
        var absender = paket.Absender.Trim();
        return new[]
        {
            new MeshLink(eigene, absender, qualitaet, latenz, pfadKabelKosten, vertrauen, jetzt, true, "FB1/2-FSK"),
            new MeshLink(absender, eigene, Math.Max(10, qualitaet - 5), latenz + 40, Math.Min(70, pfadKabelKosten + 2), Math.Max(20, vertrauen - 5), jetzt, true, "FB1/2-FSK")
        };
    }
}
