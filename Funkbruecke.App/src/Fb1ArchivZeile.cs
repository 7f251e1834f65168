namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine normalisierte Zeile der FB1-Chronik.
/// </summary>
public sealed record Fb1ArchivZeile(
    string Zeit,
    string Richtung,
    string Sequenz,
    string Absender,
    string Empfaenger,
    string Typ,
    string Status,
    string Nutzlast);
