namespace Funkbruecke.Core.Kern;

/// <summary>Reine Lastprojektion für SCHRITT-6S.5r, ohne Versand.</summary>
public sealed record MeshFunklastSzenario(
    int Stationen,
    int DirekteNachbarnJeStation,
    int TopologieLinksJeBake,
    int IntervallMinuten,
    int EmpfohlenesMindestIntervallMinuten,
    int RahmenBytes,
    double BakeSekunden,
    double KanalanteilProzent,
    double QsoReserveProzent,
    string Bewertung);
