using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein Prüfpunkt der zentralen technischen Startfreigabe vor dem jeweils
/// nächsten reellen Sendefenster.
/// </summary>
/// <param name="Bereich">Lesbarer Prüfbereich</param>
/// <param name="Status">Statuswort des Punkts</param>
/// <param name="Befund">Knapper Befund</param>
/// <param name="PflichtVorTx">Angabe, ob dieser Punkt vor dem nächsten Sendefenster vorliegen muss</param>
/// <param name="NaechsteAktion">Nächste empfohlene Aktion</param>
public sealed record FunkbrueckeBetaTechnischeStartfreigabePruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtVorTx,
    string NaechsteAktion);

/// <summary>
/// Zentraler technischer Freigabestand vor dem nächsten reellen Sendefenster.
/// </summary>
/// <param name="Status">Gesamtstatus der technischen Startfreigabe</param>
/// <param name="DarfSenden">Ob das nächste Sendefenster starten darf</param>
/// <param name="Kurzfassung">Kurze Einzeiler-Sicht für die Oberfläche</param>
/// <param name="LetzteSperre">Letzter erkennbarer Grund, falls gesperrt</param>
/// <param name="NaechsteAktion">Nächste empfohlene Aktion</param>
/// <param name="Pruefpunkte">Einzelne Startprüfpunkte</param>
public sealed record FunkbrueckeBetaTechnischeStartfreigabe(
    string Status,
    bool DarfSenden,
    string Kurzfassung,
    string LetzteSperre,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaTechnischeStartfreigabePruefpunkt> Pruefpunkte);
