namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine Zeile des Anwendungsprotokolls im Hauptfenster-Modell: Zeitpunkt, Bereich und Meldung.
/// </summary>
public sealed record AnwendungsprotokollZeile(
    DateTimeOffset Zeitpunkt,
    string Bereich,
    string Meldung);
