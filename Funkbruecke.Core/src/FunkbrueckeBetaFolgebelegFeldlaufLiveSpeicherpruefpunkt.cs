namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einzelpruefpunkt des automatischen Datenbankspeicherungs-Flusses.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion,
    bool Blockierend);
