namespace Funkbruecke.Core.Kern;

/// <summary>
/// Gemessene Link-Modus-Werte zu einer Nachbarstation.
/// </summary>
public sealed record Fb2LinkModusMessung(
    string NachbarRufzeichen,
    Fb2UebertragungsModus ProfilMaximalModus,
    Fb2UebertragungsModus StabilerMaximalModus,
    Fb2UebertragungsModus AktuellerModus,
    int ZuverlaessigkeitProzent,
    int PaketverlustProzent,
    int AckZeitMs,
    DateTimeOffset ZuletztErfolgreich,
    double? SnrDb = null,
    double? FrequenzAbweichungHz = null);
