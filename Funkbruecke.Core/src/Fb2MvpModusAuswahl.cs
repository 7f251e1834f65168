/*
 * Picks one runnable MVP transmission mode for an operating profile. The candidates are the MVP
 * mode list, narrowed to the modes the caller reports as technically supported and to the modes
 * the profile allows, then mapped to their definitions and sorted by raw bitrate in ascending
 * order. The strategy then takes the slowest mode, the fastest mode, or the one nearest the
 * profile's standard mode. The result carries the full sorted list and a German status text; when
 * no mode is left, it also carries a false flag and no chosen mode.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Wählt lauffähige FB2-MVP-DSP-/Fallback-Stufen aus dem Betriebsprofil.
/// </summary>
public static class Fb2MvpModusAuswahl
{
    /// <summary>Wählt normal die standardnahe Stufe, robust die langsamste und schnell die schnellste erlaubte Stufe.</summary>
    public static Fb2MvpModusAuswahlErgebnis Waehle(
        Fb2Betriebsprofil profil,
        Fb2MvpModusStrategie strategie,
        IEnumerable<Fb2UebertragungsModus> technischUnterstuetzteModi)
    {
        // Duplicates in the caller's list are dropped, since only membership is tested.
        var unterstuetzt = technischUnterstuetzteModi.Distinct().ToHashSet();
        // The ascending bitrate order is what lets First mean slowest and Last mean fastest in the
        // strategy switch below.
        var erlaubteModi = Fb2MvpBetriebsfreigabePruefung.MvpModi
            .Where(unterstuetzt.Contains)
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, modus))
            .Select(Fb2ModusKatalog.Hole)
            .OrderBy(definition => definition.RohbitrateBitProSekunde)
            .ToArray();
        var profilDefinition = Fb2BetriebsprofilKatalog.Hole(profil);
        if (erlaubteModi.Length == 0)
        {
            return new Fb2MvpModusAuswahlErgebnis(
                false,
                null,
                erlaubteModi,
                $"Im Profil {profilDefinition.AnzeigeName} ist kein lauffähiger FB2-MVP-Modus freigegeben.");
        }

        // Robust takes the slowest entry and Schnell the fastest; any other enum value, including
        // undefined ones, goes to the nearest-to-standard rule.
        var gewaehlt = strategie switch
        {
            Fb2MvpModusStrategie.Robust => erlaubteModi.First(),
            Fb2MvpModusStrategie.Schnell => erlaubteModi.Last(),
            _ => WaehleNormal(profilDefinition, erlaubteModi)
        };
        var strategieName = strategie switch
        {
            Fb2MvpModusStrategie.Robust => "robust",
            Fb2MvpModusStrategie.Schnell => "schnell",
            _ => "normal"
        };
        var modusListe = string.Join(", ", erlaubteModi.Select(modus => modus.Kurzname));

        return new Fb2MvpModusAuswahlErgebnis(
            true,
            gewaehlt,
            erlaubteModi,
            $"Moduswahl {strategieName}: {gewaehlt.AnzeigeName} im Profil {profilDefinition.AnzeigeName}. Lauffähige Modi: {modusListe}.");
    }

    /// <summary>
    /// Picks the allowed mode whose raw bitrate is closest to that of the profile's standard mode,
    /// which need not be allowed itself. A tie goes to the slower mode: with a standard of 1200 and
    /// allowed modes of 600 and 1800, both are 600 away and 600 wins.
    /// </summary>
    private static Fb2ModusDefinition WaehleNormal(
        Fb2BetriebsprofilDefinition profil,
        IReadOnlyList<Fb2ModusDefinition> erlaubteModi)
    {
        var standardBitrate = Fb2ModusKatalog.Hole(profil.StandardModus).RohbitrateBitProSekunde;

        return erlaubteModi
            .OrderBy(modus => Math.Abs(modus.RohbitrateBitProSekunde - standardBitrate))
            .ThenBy(modus => modus.RohbitrateBitProSekunde)
            .First();
    }
}
