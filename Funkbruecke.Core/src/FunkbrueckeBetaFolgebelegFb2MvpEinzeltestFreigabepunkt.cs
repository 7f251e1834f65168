namespace Funkbruecke.Core.Kern;

/// <summary>
/// Testmatrix-Punkt des nachgelagerten FB2-/TX-MVP-Laufzeitplans.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpEinzeltestFreigabepunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
