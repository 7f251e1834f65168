/*
 * Approves a planned FB2 mesh route only if the hop count stays within a limit and every adjacent
 * station pair is backed by a neighbour link. Bewerte normalises the station chain, rejects chains
 * with fewer than two stations or too many hops, and builds links from the records via
 * Fb2FeldnachweisPruefung.ErzeugeNachbarlink. It then looks up one link per hop. Gaps are
 * collected instead of stopping at the first one, so the result lists every missing hop together
 * with the links that were found.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MeshRoutenFeldnachweisPruefung
{
    public static Fb2MeshRoutenFeldnachweisBewertung Bewerte(
        IEnumerable<string> stationenkette,
        IEnumerable<Fb2Feldnachweis> nachweise,
        int maximaleHops = 6)
    {
        ArgumentNullException.ThrowIfNull(stationenkette);
        ArgumentNullException.ThrowIfNull(nachweise);

        // Blank entries are dropped before normalising, so ["A", " ", "B"] is a two-station,
        // one-hop route. For the same reason the UNBEKANNT fallback never applies to route
        // stations.
        var stationen = stationenkette
            .Where(station => !string.IsNullOrWhiteSpace(station))
            .Select(Normalisiere)
            .ToArray();
        // The hop limit is clamped to 1..12, so 0 becomes 1 and 20 becomes 12; the default is 6.
        var hopGrenze = Math.Clamp(maximaleHops, 1, 12);

        if (stationen.Length < 2)
        {
            return new Fb2MeshRoutenFeldnachweisBewertung(
                IstFreigegeben: false,
                HopAnzahl: 0,
                MaximaleHops: hopGrenze,
                Nachbarlinks: Array.Empty<Fb2NachbarFeldnachweis>(),
                FehlendeHops: new[] { "Route braucht mindestens Start und Ziel." },
                Status: "FB2-Mesh-Route nicht freigegeben.",
                Detail: "Für eine Mesh-Freigabe müssen mindestens zwei Stationen in der Route stehen.",
                NaechsteAktion: "Start, Ziel und direkte Nachbarn ergänzen.");
        }

        // The hop count is stations minus one. For example, 8 stations give 7 hops, which exceeds
        // the default limit of 6 and is rejected as too long.
        var hopAnzahl = stationen.Length - 1;
        if (hopAnzahl > hopGrenze)
        {
            return new Fb2MeshRoutenFeldnachweisBewertung(
                IstFreigegeben: false,
                HopAnzahl: hopAnzahl,
                MaximaleHops: hopGrenze,
                Nachbarlinks: Array.Empty<Fb2NachbarFeldnachweis>(),
                FehlendeHops: new[] { string.Join(" -> ", stationen) },
                Status: "FB2-Mesh-Route zu lang.",
                Detail: $"{hopAnzahl} Hop(s) geplant; erlaubt sind höchstens {hopGrenze} Hop(s).",
                NaechsteAktion: "Route kürzen oder als beaufsichtigten Sondertest planen.");
        }

        // Only links with IstNachbarlink set are kept, sorted newest first by ErfasstAm. When
        // several links fit one pair, FirstOrDefault picks the most recently recorded one.
        var nachbarlinks = nachweise
            .Select(Fb2FeldnachweisPruefung.ErzeugeNachbarlink)
            .Where(link => link.IstNachbarlink)
            .OrderByDescending(link => link.ErfasstAm)
            .ToArray();

        var vorhanden = new List<Fb2NachbarFeldnachweis>();
        var fehlt = new List<string>();

        for (var index = 0; index < stationen.Length - 1; index++)
        {
            var von = stationen[index];
            var nach = stationen[index + 1];
            // Passt accepts the link in either orientation, so a link recorded from B to A also
            // covers the hop A -> B.
            var kandidat = nachbarlinks.FirstOrDefault(link => Passt(link, von, nach));
            if (kandidat is null)
            {
                fehlt.Add($"{von} -> {nach}");
                continue;
            }

            vorhanden.Add(kandidat);
        }

        // A single gap blocks the route. The links found for the other hops are still returned in
        // Nachbarlinks.
        if (fehlt.Count > 0)
        {
            return new Fb2MeshRoutenFeldnachweisBewertung(
                IstFreigegeben: false,
                HopAnzahl: hopAnzahl,
                MaximaleHops: hopGrenze,
                Nachbarlinks: vorhanden,
                FehlendeHops: fehlt,
                Status: "FB2-Mesh-Route: Nachbar-Feldnachweise fehlen.",
                Detail: $"Route {string.Join(" -> ", stationen)} ist innerhalb der {hopGrenze}-Hop-Grenze, "
                    + $"aber ohne Nachweis für {string.Join(", ", fehlt)}.",
                NaechsteAktion: "Direkte FB2-QSOs mit den fehlenden Nachbarn durchführen und danach Route erneut prüfen.");
        }

        // Here vorhanden.Count always equals hopAnzahl, because every hop added exactly one link.
        return new Fb2MeshRoutenFeldnachweisBewertung(
            IstFreigegeben: true,
            HopAnzahl: hopAnzahl,
            MaximaleHops: hopGrenze,
            Nachbarlinks: vorhanden,
            FehlendeHops: Array.Empty<string>(),
            Status: "FB2-Mesh-Route über echte Nachbarlinks freigegeben.",
            Detail: $"Route {string.Join(" -> ", stationen)} nutzt {hopAnzahl} Hop(s) und "
                + $"{vorhanden.Count} bidirektionale Nachbar-Feldnachweise.",
            NaechsteAktion: "FB2-Mesh-Auftrag darf nach Kanalprüfung, Horchfenster und Sendesicherheit vorbereitet werden.");
    }

    /// <summary>
    /// Only the link's stations are normalised here, since von and nach come from the already
    /// normalised chain.
    /// </summary>
    private static bool Passt(Fb2NachbarFeldnachweis link, string von, string nach)
    {
        return (Normalisiere(link.EigeneStation).Equals(von, StringComparison.OrdinalIgnoreCase)
                && Normalisiere(link.NachbarStation).Equals(nach, StringComparison.OrdinalIgnoreCase))
            || (Normalisiere(link.EigeneStation).Equals(nach, StringComparison.OrdinalIgnoreCase)
                && Normalisiere(link.NachbarStation).Equals(von, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Same rule as the other checks: trim, upper-case with the invariant culture, and map blank to
    /// UNBEKANNT.
    /// </summary>
    private static string Normalisiere(string rufzeichen)
    {
        var normalisiert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }
}
