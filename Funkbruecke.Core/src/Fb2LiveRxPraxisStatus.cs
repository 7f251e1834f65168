using System.Collections.Generic;
namespace Funkbruecke.Core.Kern;
/// <summary>
/// Abschlussstatus für den größeren RustdeskV2-RX-Praxisweg.
///
/// Sie ist ein reiner Beschreibungs- und Abschlusskern.
/// Sie öffnet keinen Port und führt keinen Dekoder aus.
/// </summary>
public sealed record Fb2LiveRxPraxisStatus(
    string Status,
    string Detail,
    string NaechsteAktion,
    bool DarfDekodieren,
    bool MeshAndockpunktBereit,
    IReadOnlyList<Fb2LiveRxSchritt> Schritte
);
/// <summary>
/// Schritt im RX-Praxisweg.
/// </summary>
public sealed record Fb2LiveRxSchritt(
    string Nummer,
    string Name,
    string Status,
    string Bewertung,
    string NaechsteAktion,
    bool Blockiert
);
/// <summary>
/// Gleichrangiger Andockpunkt für spätere produktive Betriebsfähigkeit.
///
/// Er ist keine produktive Weiterleitung.
/// </summary>
public sealed record Fb2LiveRxAndockpunkt(
    string Quelle,
    string Typ,
    string Sequenz,
    string Absender,
    string Ziel,
    Fb2LiveRxAndockAktion Aktion,
    bool IstMeshKandidat,
    bool ProduktiveWeiterleitungGesperrt,
    bool WarteschlangenEintragBereit,
    string Status,
    string NaechsteAktion
);
