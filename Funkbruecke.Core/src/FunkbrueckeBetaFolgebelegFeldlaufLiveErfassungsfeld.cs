namespace Funkbruecke.Core.Kern;

/// <summary>
/// Lokales Erfassungsfeld ohne Funksendung.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsfeld(
    int Nummer,
    string Feld,
    string Status,
    string Sollwert,
    string Erfassungsanweisung,
    string Pflichtnachweis,
    string Textbaustein,
    bool Kritisch);
