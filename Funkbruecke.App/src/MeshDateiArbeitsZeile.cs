namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Sichtbare Zeile im fachlichen Datei-Arbeitsplatz.
/// </summary>
public sealed record MeshDateiArbeitsZeile(
    string DateiId,
    string Dateiname,
    string Richtung,
    string Ziel,
    string Status,
    string Fortschritt,
    string Ausgangskorb,
    string Nack,
    string Aktion,
    string Meldung);
