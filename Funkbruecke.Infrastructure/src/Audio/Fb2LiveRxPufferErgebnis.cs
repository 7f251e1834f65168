using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.Infrastructure.Audio;

/// <summary>
/// Beschreibt den Live-Zustand des durchsuchbaren empfangenen FB2-Audiofensters.
/// </summary>
/// <param name="IstBereit">Zeigt, ob in diesem Fenster ein gültiger Rahmen gefunden wurde.</param>
/// <param name="Status">Kurzer Status für Oberfläche und Protokoll.</param>
/// <param name="Detail">Menschenlesbare Diagnose der Fenster- und Dekodersuche.</param>
/// <param name="Puffer">Bewertung des genutzten Empfangsfensters.</param>
/// <param name="Suche">Ausführliches Ergebnis der FB2-Audiodekodersuche.</param>
public sealed record Fb2LiveRxPufferErgebnis(
    bool IstBereit,
    string Status,
    string Detail,
    AudioPufferBewertung Puffer,
    Fb2AudioSuchErgebnis Suche);
