using Funkbruecke.Core;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ergebnis einer produktiven RX-Stufe. Die Auswertung liefert nur die Arbeitsanweisung;
/// der Monitor zeigt grundsätzlich alles an.
/// </summary>
public sealed record Fb2RxPipelineErgebnis(
    string Schluessel,
    bool IstDuplikat,
    bool IstEigenesEcho,
    bool IstDirektAnUns,
    bool IstBroadcast,
    bool SollDirektQsoVerarbeiten,
    bool SollMeshPruefen,
    bool SollImHauptchatAnzeigen,
    Fb2RxPipelineAktion Aktion,
    string Status,
    string Detail,
    string NaechsteAktion)
{
    /// <summary>
    /// Always true, unlike the other display flags: every received message reaches the monitor
    /// whatever its classification, so only SollImHauptchatAnzeigen varies per message. The type
    /// exposes no setter here, so this cannot be switched off per instance.
    /// </summary>
    public bool SollImMonitorAnzeigen => true;
}

/// <summary>Ein sichtbarer Prüfpunkt des produktiven RX-/Echo-Pfads.</summary>
public sealed record Fb2ProduktiverRxPfadPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// Gebündelte Bewertung des produktiven RX-/Echo-Pfads mit Anzeige-, Antwort- und Mesh-Entscheidung
/// sowie den zugehörigen Prüfpunkten.
/// </summary>
public sealed record Fb2ProduktiverRxPfadBewertung(
    bool DarfProduktivVerarbeiten,
    bool MonitorAnzeigen,
    bool HauptchatAnzeigen,
    bool AutoAntwortVorbereiten,
    bool MeshPruefen,
    Fb2ProduktiverRxAktion Aktion,
    string Status,
    string Detail,
    string NaechsteAktion,
    System.Collections.Generic.IReadOnlyList<Fb2ProduktiverRxPfadPunkt> Punkte);
