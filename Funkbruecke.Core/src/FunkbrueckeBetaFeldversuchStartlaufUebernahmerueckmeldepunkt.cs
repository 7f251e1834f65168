namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüft, ob eine Startlaufaufgabe nicht nur gestartet, sondern auch als Startlaufrückmeldung schließbar
/// ist. Der Punkt bleibt read-only: Er fordert Nachweis und anschließende Startlaufrückmeldung, schreibt
/// aber nichts zurück.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldepunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Rueckmelderegel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);
