/*
 * Maps each operating profile to a number, a default mode and its set of permitted transmission
 * modes, and filters requested modes against that set. Every lookup goes through Hole; the other
 * methods build on it and read raw bitrates from Fb2ModusKatalog. BegrenzeModus clamps a mode the
 * profile does not permit down to a permitted one, and ErlaubteModusDefinitionen lists the
 * permitted definitions from slowest to fastest.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zentraler Modusfilter je Geräte- und Bandprofil.
/// </summary>
public static class Fb2BetriebsprofilKatalog
{
    /// <summary>
    /// The first entry doubles as the fallback in Hole, so reordering the array changes which
    /// profile unknown values resolve to. In each entry shown, the default mode also appears in
    /// that entry's permitted list.
    /// </summary>
    private static readonly Fb2BetriebsprofilDefinition[] Definitionen =
    [
        new(
            Fb2Betriebsprofil.SsbSchmal,
            "SSB",
            "SSB schmal",
            2400,
            Fb2UebertragungsModus.AchtFsk,
            [
                Fb2UebertragungsModus.ZweiFskRobust,
                Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.AchtFsk,
                Fb2UebertragungsModus.OfdmRobust
            ],
            "Für typische SSB-Audiokanäle; breite MFSK-/OFDM-Modi werden gesperrt."),
        new(
            Fb2Betriebsprofil.FmNormal,
            "FM",
            "FM normal",
            3000,
            Fb2UebertragungsModus.AchtFsk,
            [
                Fb2UebertragungsModus.ZweiFskRobust,
                Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.AchtFsk,
                Fb2UebertragungsModus.SechzehnMfsk,
                Fb2UebertragungsModus.OfdmRobust,
                Fb2UebertragungsModus.OfdmNormal
            ],
            "Für normale FM-Datenpfade; breite Modi erst nach Geräteprüfung."),
        new(
            Fb2Betriebsprofil.FmBreitLabor,
            "FML",
            "FM breit/Labor",
            12000,
            Fb2UebertragungsModus.OfdmNormal,
            [
                Fb2UebertragungsModus.ZweiFskRobust,
                Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.AchtFsk,
                Fb2UebertragungsModus.SechzehnMfsk,
                Fb2UebertragungsModus.ZweiunddreissigMfsk,
                Fb2UebertragungsModus.VierundsechzigMfsk,
                Fb2UebertragungsModus.OfdmRobust,
                Fb2UebertragungsModus.OfdmNormal,
                Fb2UebertragungsModus.OfdmSchnell
            ],
            "Für breite UKW-Datenpfade und Laborversuche mit bewusster Freigabe.")
    ];

    /// <summary>Alle Betriebsprofile.</summary>
    public static IReadOnlyList<Fb2BetriebsprofilDefinition> Alle => Definitionen;

    /// <summary>Holt ein Betriebsprofil.</summary>
    /// <param name="profil">Profil.</param>
    /// <returns>Definition.</returns>
    public static Fb2BetriebsprofilDefinition Hole(Fb2Betriebsprofil profil)
    {
        // An unknown profile value yields the SSB narrow entry instead of null, so callers can
        // dereference the result without checks.
        return Definitionen.FirstOrDefault(definition => definition.Profil == profil)
               ?? Definitionen[0];
    }

    /// <summary>Prüft ob ein Modus im Profil erlaubt ist.</summary>
    /// <param name="profil">Profil.</param>
    /// <param name="modus">Modus.</param>
    /// <returns>True wenn erlaubt.</returns>
    public static bool IstModusErlaubt(
        Fb2Betriebsprofil profil,
        Fb2UebertragungsModus modus)
    {
        // Because of the fallback in Hole, an unknown profile is checked against the SSB narrow
        // set.
        return Hole(profil).ErlaubteModi.Contains(modus);
    }

    /// <summary>Begrenzt einen Modus auf das schnellste erlaubte Profil-Niveau.</summary>
    /// <param name="profil">Profil.</param>
    /// <param name="gewuenschterModus">Gewünschter Modus.</param>
    /// <returns>Erlaubter Modus.</returns>
    public static Fb2UebertragungsModus BegrenzeModus(
        Fb2Betriebsprofil profil,
        Fb2UebertragungsModus gewuenschterModus)
    {
        Fb2BetriebsprofilDefinition definition = Hole(profil);
        // A permitted mode is returned unchanged, even if it is slower than the profile's default.
        if (definition.ErlaubteModi.Contains(gewuenschterModus))
        {
            return gewuenschterModus;
        }

        // The requested mode's raw bitrate becomes the ceiling, so the result never runs faster
        // than what was asked for.
        int gewuenschteBitrate = Fb2ModusKatalog.Hole(gewuenschterModus)
            .RohbitrateBitProSekunde;

        // Picks the fastest permitted mode whose raw bitrate is at or below the ceiling. For
        // example, asking SSB narrow for 64-MFSK yields the fastest of its four permitted modes
        // within that limit. If none qualifies, the profile's default mode is returned, and it may
        // be faster than the request. Among equal bitrates, the stable sort keeps list order.
        return definition.ErlaubteModi
            .OrderByDescending(modus => Fb2ModusKatalog.Hole(modus)
                .RohbitrateBitProSekunde)
            .FirstOrDefault(modus => Fb2ModusKatalog.Hole(modus)
                .RohbitrateBitProSekunde <= gewuenschteBitrate,
                definition.StandardModus);
    }

    /// <summary>Erlaubte Modusdefinitionen eines Profils.</summary>
    /// <param name="profil">Profil.</param>
    /// <returns>Erlaubte Modi.</returns>
    public static IReadOnlyList<Fb2ModusDefinition> ErlaubteModusDefinitionen(
        Fb2Betriebsprofil profil)
    {
        Fb2BetriebsprofilDefinition definition = Hole(profil);
        // Iterates the mode catalog rather than the profile list, so only modes known to the
        // catalog appear. Ties in bitrate keep catalog order.
        return Fb2ModusKatalog.Alle
            .Where(modus => definition.ErlaubteModi.Contains(modus.Modus))
            .OrderBy(modus => modus.RohbitrateBitProSekunde)
            .ToArray();
    }
}
