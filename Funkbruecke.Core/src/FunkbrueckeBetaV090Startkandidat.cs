namespace Funkbruecke.Core.Kern;

/// <summary>
/// Startkandidat für Beta-V090 mit Status, Bereitschaft, Freigabe, Kurzfassung,
/// Entscheidung, nächster Aktion und den zugehörigen Prüfpunkten.
/// </summary>
public sealed record FunkbrueckeBetaV090Startkandidat(
    string Status,
    bool StartkandidatBereit,
    string Freigabe,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaV090StartkandidatPruefpunkt> Pruefpunkte);
