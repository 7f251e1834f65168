/*
 * Turns one received FB2L link beacon into mesh links and reports whether they open or confirm a
 * route from the own station to a target. Beacon data becomes a direct link pair to the beacon
 * station plus one link per reported neighbour. These are merged into the existing link set, with
 * a new link replacing an existing one of the same direction. The route is computed before and
 * after the merge with identical limits, and the two results are compared for the summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Result of one evaluation: status, texts, both formatted routes, link counts, the raw beacon
/// links and their display rows.
/// </summary>
public sealed record Fb2LinkBakeMeshBilanz(
    string Status,
    string Kurzfassung,
    string RouteVorher,
    string RouteNachher,
    string NaechsteAktion,
    int DirekteLinks,
    int NachbarLinks,
    int NeueLinks,
    int ErneuerteLinks,
    IReadOnlyList<MeshLink> Links,
    IReadOnlyList<Fb2LinkBakeMeshLink> LinkZeilen);

public static class Fb2LinkBakeMeshAnbindung
{
    /// <summary>
    /// Call signs are trimmed and upper-cased once here, so every later comparison and link key
    /// uses the same spelling.
    /// </summary>
    public static Fb2LinkBakeMeshBilanz ErzeugeBilanz(
        string eigenesRufzeichen,
        string zielRufzeichen,
        Fb2LinkBake bake,
        IEnumerable<MeshLink> vorhandeneLinks,
        DateTimeOffset jetzt,
        int maximaleHops = 8,
        TimeSpan? maximaleLinkAlterung = null)
    {
        var eigeneStation = Normalisiere(eigenesRufzeichen);
        var ziel = Normalisiere(zielRufzeichen);
        var linksVorher = vorhandeneLinks.ToArray();
        var routeVorher = MeshRoutenRechner.BerechneRoute(eigeneStation, ziel, linksVorher, jetzt, maximaleHops, maximaleLinkAlterung);
        var neueLinks = ErzeugeLinksAusBake(eigeneStation, bake, jetzt);
        // A beacon link counts as renewed when its directed key already exists, and as new
        // otherwise; with existing A>B and beacon links A>B, B>A, B>C, two are new and one is
        // renewed.
        var vorhandeneSchluessel = linksVorher.Select(LinkSchluessel).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var neueAnzahl = neueLinks.Count(link => !vorhandeneSchluessel.Contains(LinkSchluessel(link)));
        var erneuerteAnzahl = neueLinks.Count - neueAnzahl;
        var linksNachher = KombiniereLinks(linksVorher, neueLinks);
        var routeNachher = MeshRoutenRechner.BerechneRoute(eigeneStation, ziel, linksNachher, jetzt, maximaleHops, maximaleLinkAlterung);
        // Direct means the link touches the own station, so a neighbour entry naming the own
        // station also counts as direct; own A, beacon B with neighbours C and D gives 2 direct
        // and 2 neighbour links.
        var direkteAnzahl = neueLinks.Count(link => link.VonRufzeichen.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase)
            || link.NachRufzeichen.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase));
        var nachbarAnzahl = neueLinks.Count - direkteAnzahl;
        // A missing route with beacon links yields "Warnung", and with no beacon links at all
        // yields "Offen".
        var status = routeNachher is not null ? "OK" : neueLinks.Count > 0 ? "Warnung" : "Offen";
        var kurz = routeVorher is null && routeNachher is not null
            ? $"FB2L von {bake.Rufzeichen} öffnet eine Route nach {ziel}."
            : routeNachher is not null ? $"FB2L von {bake.Rufzeichen} bestätigt Route nach {ziel}." : $"FB2L von {bake.Rufzeichen} liefert Links, aber noch keine Route nach {ziel}.";
        var aktion = routeNachher is not null ? "Route mit kleiner FB1/Mesh-Nutzlast belegen; FB2 bleibt Planungs- und Diagnosepfad." : "Weitere Nachbarbaken hören oder Zielrufzeichen prüfen.";
        return new(status, kurz, FormatiereRoute(routeVorher, ziel), FormatiereRoute(routeNachher, ziel), aktion, direkteAnzahl, nachbarAnzahl, neueAnzahl, erneuerteAnzahl, neueLinks, ErzeugeLinkZeilen(eigeneStation, bake, neueLinks, jetzt));
    }

    private static IReadOnlyList<MeshLink> ErzeugeLinksAusBake(string eigenesRufzeichen, Fb2LinkBake bake, DateTimeOffset jetzt)
    {
        var bakeRufzeichen = Normalisiere(bake.Rufzeichen);
        var links = new List<MeshLink>();
        // A beacon from the own station adds no direct pair, only its neighbour links.
        if (!bakeRufzeichen.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            // The error rate is clamped to 0–100 and quality has a floor of 10, so a 95 % error
            // rate gives 5, raised to 10.
            var qualitaet = Math.Clamp(100 - Math.Clamp(bake.FehlerrateProzent, 0, 100), 10, 100);
            var direkt = new MeshLink(eigenesRufzeichen, bakeRufzeichen, qualitaet, Math.Clamp(bake.AckZeitMs, 1, 30_000), Math.Clamp(bake.FehlerrateProzent, 0, 100), qualitaet, jetzt, true, Fb2ModusKatalog.Hole(bake.AktuellerModus).Kurzname);
            links.Add(direkt);
            // The reverse direction copies every value, so both directions are equally usable for
            // routing.
            links.Add(direkt with { VonRufzeichen = bakeRufzeichen, NachRufzeichen = eigenesRufzeichen });
        }
        foreach (var nachbar in bake.Nachbarn)
        {
            var nachbarRufzeichen = Normalisiere(nachbar.Rufzeichen);
            // Self-references and blank call signs are skipped so they produce no loop or empty
            // node.
            if (nachbarRufzeichen.Equals(bakeRufzeichen, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(nachbarRufzeichen)) continue;
            // The reported age, capped at one hour, moves the last-heard time back from now, so
            // older neighbour reports can age out.
            links.Add(new MeshLink(bakeRufzeichen, nachbarRufzeichen, Math.Clamp(nachbar.ZuverlaessigkeitProzent, 10, 100), Math.Clamp(nachbar.AckZeitMs, 1, 30_000), Math.Clamp(100 - nachbar.ZuverlaessigkeitProzent, 0, 100), Math.Clamp(nachbar.ZuverlaessigkeitProzent, 10, 100), jetzt - TimeSpan.FromSeconds(Math.Clamp(nachbar.AlterSekunden, 0, 3600)), true, Fb2ModusKatalog.Hole(nachbar.StabilerModus).Kurzname + "/" + Fb2ModusKatalog.Hole(nachbar.MaximalModus).Kurzname));
        }
        return links;
    }

    private static IReadOnlyList<MeshLink> KombiniereLinks(IEnumerable<MeshLink> vorhandeneLinks, IEnumerable<MeshLink> neueLinks)
        => vorhandeneLinks.Concat(neueLinks).GroupBy(LinkSchluessel, StringComparer.OrdinalIgnoreCase).Select(gruppe => gruppe.Last()).ToArray();

    /// <summary>
    /// A row is "direkt gehört" when it touches the own station, and its age in seconds is capped
    /// at 3600.
    /// </summary>
    private static IReadOnlyList<Fb2LinkBakeMeshLink> ErzeugeLinkZeilen(string eigenesRufzeichen, Fb2LinkBake bake, IReadOnlyList<MeshLink> links, DateTimeOffset jetzt) => links.Select(link => new Fb2LinkBakeMeshLink(link.VonRufzeichen, link.NachRufzeichen, link.VonRufzeichen.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase) || link.NachRufzeichen.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase) ? "direkt gehört" : "von FB2L gemeldet", link.SignalQualitaetProzent, link.LatenzMs, link.PaketverlustProzent, link.VertrauenProzent, (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalSeconds, 0, 3600), ErmittleModusText(bake, link.NachRufzeichen))).ToArray();

    private static string ErmittleModusText(Fb2LinkBake bake, string nachRufzeichen)
    {
        var eintrag = bake.Nachbarn.FirstOrDefault(eintrag => eintrag.Rufzeichen.Equals(nachRufzeichen, StringComparison.OrdinalIgnoreCase));
        // Without a matching neighbour entry, the beacon's current mode is shown instead.
        return eintrag is null ? Fb2ModusKatalog.Hole(bake.AktuellerModus).Kurzname : Fb2ModusKatalog.Hole(eintrag.StabilerModus).Kurzname + "/" + Fb2ModusKatalog.Hole(eintrag.MaximalModus).Kurzname;
    }

    private static string FormatiereRoute(MeshRoute? route, string ziel) => route is null ? "keine Route nach " + ziel : $"{string.Join(" -> ", route.Pfad)} · {route.GesamtLatenzMs} ms · Sicherheit {route.SicherheitProzent} %";

    /// <summary>
    /// The key is directional, so A&gt;B and B&gt;A stay separate links.
    /// </summary>
    private static string LinkSchluessel(MeshLink link) => Normalisiere(link.VonRufzeichen) + ">" + Normalisiere(link.NachRufzeichen);

    private static string Normalisiere(string rufzeichen) => rufzeichen.Trim().ToUpperInvariant();
}
