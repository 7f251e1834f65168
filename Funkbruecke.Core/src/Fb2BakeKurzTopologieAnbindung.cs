/*
 * Turns a decoded beacon into directed mesh links, and picks the station's own links to advertise
 * as topology entries in the next beacon. ErzeugeLinksAusBake adds a link pair between the own
 * station and the sender, sender-to-neighbour links and relayed third-party links, then removes
 * duplicates by direction. ErzeugeTopologieDeltas lets the topology planner choose up to two links
 * and maps them to the beacon's short link records.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zusammenspiel zwischen FB2-BAKE kurz und der Mesh-Topologie.
/// </summary>
public static class Fb2BakeKurzTopologieAnbindung
{
    /// <summary>
    /// Returns no links when either callsign is empty after normalisation. Normalisiere can throw
    /// if the beacon lacks a version or locator.
    /// </summary>
    public static IReadOnlyList<MeshLink> ErzeugeLinksAusBake(
        string eigeneStation,
        string bakeAbsender,
        Fb2BakeKurzNutzlast bake,
        DateTimeOffset jetzt)
    {
        ArgumentNullException.ThrowIfNull(bake);
        var station = StationsProfilPruefung.NormalisiereRufzeichen(eigeneStation);
        var absender = StationsProfilPruefung.NormalisiereRufzeichen(bakeAbsender);
        if (string.IsNullOrWhiteSpace(station) || string.IsNullOrWhiteSpace(absender))
            return Array.Empty<MeshLink>();

        var normalisiert = Fb2BakeKurzCodec.Normalisiere(bake);
        var links = new List<MeshLink>();
        if (!station.Equals(absender, StringComparison.OrdinalIgnoreCase))
        {
            // A beacon quality of 0 (no G field) falls back to 70, which gives latency 900 − 70·6
            // = 480 ms and loss 30 %.
            var q = normalisiert.QualitaetProzent > 0 ? normalisiert.QualitaetProzent : 70;
            var link = new MeshLink(
                station,
                absender,
                q,
                LatenzAusQualitaet(q),
                VerlustAusQualitaet(q),
                q,
                jetzt,
                Aktiv: true,
                Modus: Fb2ModusKatalog.Hole(Fb2ModusKurzCodec.ModusAusNummer(normalisiert.ModusNummer)).Kurzname);
            links.Add(link);
            // The reverse direction gets identical values.
            links.Add(link with { VonRufzeichen = absender, NachRufzeichen = station });
        }

        foreach (var nachbar in normalisiert.Nachbarn)
        {
            // Entries naming the sender itself or the own station are skipped.
            if (nachbar.Rufzeichen.Equals(absender, StringComparison.OrdinalIgnoreCase)
                || nachbar.Rufzeichen.Equals(station, StringComparison.OrdinalIgnoreCase))
                continue;
            links.Add(new MeshLink(
                absender,
                nachbar.Rufzeichen,
                Math.Clamp(nachbar.QualitaetProzent, 10, 100),
                LatenzAusQualitaet(nachbar.QualitaetProzent),
                VerlustAusQualitaet(nachbar.QualitaetProzent),
                Math.Clamp(nachbar.QualitaetProzent, 10, 100),
                jetzt,
                Aktiv: true,
                Modus: Fb2ModusKatalog.Hole(nachbar.Modus).Kurzname));
        }

        foreach (var topologieLink in normalisiert.TopologieLinks)
        {
            // Relayed links that touch the own station are skipped, so this step only adds links
            // between other stations.
            if (topologieLink.VonRufzeichen.Equals(station, StringComparison.OrdinalIgnoreCase)
                || topologieLink.NachRufzeichen.Equals(station, StringComparison.OrdinalIgnoreCase))
                continue;
            links.Add(new MeshLink(
                topologieLink.VonRufzeichen,
                topologieLink.NachRufzeichen,
                Math.Clamp(topologieLink.QualitaetProzent, 10, 100),
                Math.Clamp(topologieLink.LatenzMs, 1, 30000),
                Math.Clamp(topologieLink.VerlustProzent, 0, 100),
                Math.Clamp(topologieLink.QualitaetProzent - Math.Max(0, topologieLink.HopTiefe - 2) * 3, 10, 100),
                jetzt,
                Aktiv: true,
                Modus: Fb2ModusKatalog.Hole(topologieLink.Modus).Kurzname));
        }

        // Groups keep the order of first appearance, and Last keeps the entry added latest. So for
        // the same direction, a topology link replaces a neighbour link, which replaces a direct
        // link.
        return links
            .GroupBy(
                link => link.VonRufzeichen + ">" + link.NachRufzeichen,
                StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe.Last())
            .ToArray();
    }

    /// <summary>
    /// Asks the planner for at most two links and passes the sequence through. Hop depth comes from
    /// position: the first chosen link gets 2, the second 3.
    /// </summary>
    public static IReadOnlyList<Fb2BakeTopologieLinkKurz> ErzeugeTopologieDeltas(
        string eigeneStation,
        IEnumerable<MeshLink> links,
        DateTimeOffset jetzt,
        TimeSpan maximalesAlter,
        int sequenz = 0)
    {
        var auswahl = MeshTopologiePaketPlaner.WaehleFunkTopologieLinks(
            eigeneStation,
            links,
            jetzt,
            maximalesAlter,
            2,
            sequenz);

        return auswahl
            .Select((link, index) => new Fb2BakeTopologieLinkKurz(
                link.VonRufzeichen,
                link.NachRufzeichen,
                ModusNummerAusText(link.Modus),
                Math.Clamp(link.SignalQualitaetProzent, 0, 100),
                Math.Clamp(link.LatenzMs, 1, 30000),
                Math.Clamp(link.PaketverlustProzent, 0, 100),
                Math.Clamp(index + 2, 2, 6)))
            .ToArray();
    }

    /// <summary>
    /// Matches the text against each catalogue mode's short or display name, ignoring case. Empty
    /// or unknown text falls back to the number for ZweiFskRobust.
    /// </summary>
    private static int ModusNummerAusText(string modusText)
    {
        var suche = (modusText ?? "").Trim();
        foreach (var modus in Fb2ModusKatalog.Alle)
        {
            if (modus.Kurzname.Equals(suche, StringComparison.OrdinalIgnoreCase)
                || modus.AnzeigeName.Equals(suche, StringComparison.OrdinalIgnoreCase))
                return Fb2ModusKurzCodec.NummerAusModus(modus.Modus);
        }

        return Fb2ModusKurzCodec.NummerAusModus(Fb2UebertragungsModus.ZweiFskRobust);
    }

    /// <summary>
    /// Latency falls by 6 ms per quality point: quality 100 gives 300, quality 0 gives 900.
    /// </summary>
    private static int LatenzAusQualitaet(int qualitaetProzent)
        => Math.Clamp(900 - Math.Clamp(qualitaetProzent, 0, 100) * 6, 120, 900);

    /// <summary>
    /// Loss is the complement of quality, e.g. quality 85 gives 15.
    /// </summary>
    private static int VerlustAusQualitaet(int qualitaetProzent)
        => Math.Clamp(100 - Math.Clamp(qualitaetProzent, 0, 100), 0, 100);
}
