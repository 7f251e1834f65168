using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Lesbarer Prüfpunkt eines Startchecks vor einem realen Beta-Lauf.
/// </summary>
/// <param name="Bereich">Lesbarer Prüfbereich</param>
/// <param name="Status">Statuswort des Punkts</param>
/// <param name="Befund">Knapper Befund</param>
/// <param name="NaechsteAktion">Nächste empfohlene Aktion</param>
public sealed record FunkbrueckeBetaStartcheckPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string NaechsteAktion);

/// <summary>
/// Gesamtstartcheck vor einem realen Beta-Lauf.
/// </summary>
/// <param name="Status">Gesamtstatus des Startchecks</param>
/// <param name="DarfStarten">Ob der reale Lauf gestartet werden darf</param>
/// <param name="Kurzfassung">Kurze Einzeiler-Sicht für die Oberfläche</param>
/// <param name="NaechsteAktion">Nächste empfohlene Aktion</param>
/// <param name="Pruefpunkte">Einzelne Startprüfpunkte</param>
public sealed record FunkbrueckeBetaStartcheck(
    string Status,
    bool DarfStarten,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaStartcheckPruefpunkt> Pruefpunkte);
