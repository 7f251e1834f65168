using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Felder einer reinen Mesh-Teststrecke nach Ursprung -> Relais -> Ziel und zurück.
/// </summary>
public sealed record Fb2MeshPraxisStationen(
    string Ursprung,
    string Relais,
    string Ziel);

/// <summary>
/// Ein einzelner Schritt im Hin- oder Rückweg.
/// </summary>
public sealed record Fb2MeshPraxisSchritt(
    int Nummer,
    string Station,
    string Richtung,
    string Typ,
    string NaechsterHop,
    Fb2UebertragungsModus Modus,
    string RahmenText,
    string Status,
    string Detail);

/// <summary>
/// Ergebnis eines Mesh-Rundlaufs mit den Bewertungen je Station und allen Schritten.
/// </summary>
public sealed record Fb2MeshPraxisRundlaufErgebnis(
    bool Bestanden,
    string Status,
    string Detail,
    Fb2MeshAutomatikBewertung Ausgang,
    Fb2MeshEmpfangsBewertung RelaisHinweg,
    Fb2MeshEmpfangsBewertung ZielEmpfang,
    Fb2MeshEmpfangsBewertung RelaisRueckweg,
    Fb2MeshEmpfangsBewertung UrsprungEmpfang,
    IReadOnlyList<Fb2MeshPraxisSchritt> Schritte);

/// <summary>
/// Einzelner Prüfpunkt einer Praxis-Absicherung.
/// </summary>
public sealed record Fb2MeshPraxisAbsicherungsPunkt(
    string Bereich,
    bool Erfuellt,
    string Detail);

/// <summary>
/// Ergebnis einer Prüfung gespeicherter Praxislogs mit Status, nächster Aktion und Prüfpunkten.
/// </summary>
public sealed record Fb2MeshPraxisAbsicherungsBewertung(
    bool IstBelastbar,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2MeshPraxisAbsicherungsPunkt> Punkte);
