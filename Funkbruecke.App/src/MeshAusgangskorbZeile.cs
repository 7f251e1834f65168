namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Eine korrelierte Zeile im sichtbaren Mesh-Ausgangskorb.
/// </summary>
public sealed record MeshAusgangskorbZeile(
    string PaketId,
    string Ziel,
    string NaechsterHop,
    string Status,
    string Versuche,
    string NaechsterVersuch,
    string Meldung);

/// <summary>
/// Eine Praxisschritt-Zeile der Knoten-zu-Knoten-Ansager.
/// </summary>
public sealed record Fb2MeshPraxisSchrittZeile(
    string Nummer,
    string Station,
    string Richtung,
    string Typ,
    string NaechsterHop,
    string Modus,
    string Status);
