namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
///     Ergebnis der Kernmodus-Abnahme vor CAT-/Direkt-Audio-Zugriff.
/// </summary>
public sealed record Fb2DirektAudioKernmodusAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2DirektAudioKernmodusAbnahmePunkt> Punkte);
