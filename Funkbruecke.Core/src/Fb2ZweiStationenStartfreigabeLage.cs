using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Ein implementierter Trainingsschritt mit fester Reihenfolge.
/// </summary>
public sealed record Fb2ZweiStationenFunkversuchSchritt(
    string Nummer,
    string Name,
    string Anweisung,
    string Abbruchregel);

/// <summary>
/// Der minimale reale FB-2-Versuch Audiopfad -> FT-991A -> zweite Station -> Deaktivierung.
/// </summary>
public sealed record Fb2ZweiStationenFunkversuch(
    string StationA,
    string StationB,
    string Frequenz,
    string Betriebsart,
    int LeistungWatt,
    string ModusKurzname,
    string Status,
    string Ablauf,
    string Sicherheitsregel,
    IReadOnlyList<Fb2ZweiStationenFunkversuchSchritt> Schritte);

/// <summary>
/// Ein technischer Nachweis fuer die Start-/Nicht-Startentscheidung.
/// </summary>
public sealed record Fb2ZweiStationenFunkversuchNachweis(
    string Nummer,
    string Name,
    string Status,
    string Pflichtnachweis,
    string NaechsteAktion,
    string Abbruchregel);

/// <summary>
/// Gibt an, ob der reale Start erst nach echten Nachweisen beginnen darf.
/// </summary>
public sealed record Fb2ZweiStationenStartfreigabeLage(
    Fb2ZweiStationenFunkversuch Versuch,
    IReadOnlyList<Fb2ZweiStationenFunkversuchNachweis> Nachweise,
    bool WindowsX64PraxistestBestaetigt,
    bool AudioPfadTrockenGeprueft,
    bool Ft991aTrockenlaufBestaetigt,
    bool TestleitungBestaetigt,
    bool ProduktiverFb2TxWeiterGesperrt);
