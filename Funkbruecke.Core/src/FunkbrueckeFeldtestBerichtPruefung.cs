using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>Gesamtpruefung der Bericht-Bausteine.</summary>
public sealed record FunkbrueckeFeldtestBerichtPruefung(
    string Gesamtstatus,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeFeldtestBerichtPruefpunkt> Pruefpunkte)
{
}
