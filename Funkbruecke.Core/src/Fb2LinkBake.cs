namespace Funkbruecke.Core.Kern;

/// <summary>
/// Link-Bake-Paket: Stationen nennen damit ihren maximalen und stabilen
/// Übertragungsmodus sowie die bekannten Nachbarn.
/// </summary>
public sealed record Fb2LinkBake(
    string Rufzeichen,
    ushort Sequenznummer,
    long ErzeugtUnix,
    int GueltigSekunden,
    Fb2UebertragungsModus ProfilMaximalModus,
    Fb2UebertragungsModus StabilerMaximalModus,
    Fb2UebertragungsModus AktuellerModus,
    Fb2UebertragungsModus RueckfallModus,
    int FehlerrateProzent,
    int AckZeitMs,
    IReadOnlyList<Fb2LinkBakeNachbar> Nachbarn,
    string SoftwareVersion = "");

/// <summary>
/// Nachbareintrag im Link-Bake-Paket.
/// </summary>
public sealed record Fb2LinkBakeNachbar(
    string Rufzeichen,
    Fb2UebertragungsModus MaximalModus,
    Fb2UebertragungsModus StabilerModus,
    int ZuverlaessigkeitProzent,
    int AckZeitMs,
    int AlterSekunden);
