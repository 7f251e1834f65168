using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// BEGIN VOM BENUTZER FESTLEGBAR:
/// Die Zuordnung kann je Benutzer andere Kanalbandbreiten, Standardmoduln oder Hinweise verwenden.
/// END VOM BENUTZER FESTLEGBAR
/// </summary>
public sealed record Fb2BetriebsprofilDefinition(
    Fb2Betriebsprofil Profil,
    string Kurzname,
    string AnzeigeName,
    int MaximaleBandbreiteHz,
    Fb2UebertragungsModus StandardModus,
    IReadOnlyList<Fb2UebertragungsModus> ErlaubteModi,
    string Hinweis)
{
    /// <summary>
    /// BEGIN VOM BENUTZER FESTLEGBAR:
    /// Die Rangfolge der Modi ist projektbezogen. Der hier gewaehlte Rueckfallwert ist der konservative
    /// Vorgabewert fuer Schmalband, lange Pfade und schlechte Ausbreitungsbedingungen.
    /// END VOM BENUTZER FESTLEGBAR
    /// </summary>
    public Fb2UebertragungsModus SchnellsterErlaubterModus =>
        ErlaubteModi.OrderByDescending(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde).FirstOrDefault(
            Fb2UebertragungsModus.ZweiFskRobust);
}

/// <summary>
/// BEGIN VOM BENUTZER FESTLEGBAR:
/// Schmalbandkandidaten sollen fuer Laborversuche veraenderbar sein. Eine Messung muss die Kandidaten
/// jedoch ehrlich auf die tatsaechlich vorhandene Audiokette legen und darf keine Wunschleistung melden.
/// END VOM BENUTZER FESTLEGBAR
/// </summary>
public sealed record Fb2SchmalbandKandidat(
    string Kurzname,
    string AnzeigeName,
    int BandbreiteHz,
    int RobusteNutzrateBitProSekunde,
    int SchnelleNutzrateBitProSekunde,
    int RobustheitProzent,
    bool SsbTauglich,
    bool AdaptiveRueckschaltung,
    string Rolle);

/// <summary>
/// BEGIN VOM BENUTZER FESTLEGBAR:
/// Diese Rangfolge ist eine technische Startempfehlung, die nach eigenen Laborergebnissen und Benutzerprofil
/// anzupassen ist. Sie ist jedoch kein frei erfundener Fallback auf behauptete DATV-Leistung.
/// END VOM BENUTZER FESTLEGBAR
/// </summary>
public sealed record Fb2SchmalbandEmpfehlung(
    string Stufe,
    Fb2SchmalbandKandidat Kandidat,
    string Begruendung);
