namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine Zeile der Kanalwächter-Ansicht.
/// </summary>
public sealed record KanalwaechterZeile(
    string Zeit,
    string Status,
    string Absender,
    string Empfaenger,
    string Sequenz,
    string Typ,
    string Meldung);
