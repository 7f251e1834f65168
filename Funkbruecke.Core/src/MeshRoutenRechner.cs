/*
 * Finds the cheapest multi-hop path between call signs over directed radio links, lists every
 * reachable station, and builds a field-test diagnosis from both. BerechneRoute first drops links
 * that are inactive, older than the age window (30 minutes by default), weaker than 10 % signal or
 * at 80 % loss or more. It then runs a priority-queue search over the rest, weighing each hop by
 * latency, quality penalties, the state of the reverse link, age and estimated airtime.
 * ErzeugeErreichbarkeiten repeats that search for each known call sign.
 * ErzeugeMehrstationsDiagnose combines link counts, those results and an optional target into one
 * status, checked in a fixed order.
 */
using System.Linq;

namespace Funkbruecke.Core.Kern
{
    public static class MeshRoutenRechner
    {
        public static MeshRoute? BerechneRoute(
            string startRufzeichen,
            string zielRufzeichen,
            IEnumerable<MeshLink> links,
            DateTimeOffset jetzt,
            int maximaleHops = 6,
            TimeSpan? maximaleLinkAlterung = null)
        {
            // Compared case-insensitively but untrimmed; a match returns a zero-hop route at 100 %
            // security without looking at any link.
            if (startRufzeichen.Equals(zielRufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                return new MeshRoute(startRufzeichen, zielRufzeichen, [startRufzeichen], zielRufzeichen, 0, 0, 100, 0, "Ziel ist die eigene Station.");
            }

            // Links that fail here can neither be hops nor serve as reverse links in
            // BerechneRueckwegKosten, which receives only this filtered array.
            var gueltigeLinks = links.Where(link => IstLinkGueltig(link, jetzt, maximaleLinkAlterung ?? TimeSpan.FromMinutes(30))).ToArray();
            // Links are directed, so the adjacency is keyed by normalized sender only; going back
            // from B to A needs its own B→A link.
            var nachbarn = gueltigeLinks
                .GroupBy(link => Normalisiere(link.VonRufzeichen))
                .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.ToArray());

            var start = Normalisiere(startRufzeichen);
            var ziel = Normalisiere(zielRufzeichen);
            // Entries come out in order of accumulated cost, so the first dequeued entry for the
            // target carries the cheapest path found.
            var queue = new PriorityQueue<RouteZustand, double>();
            // Holds the lowest cost at which each normalized node was queued, so a later, dearer
            // path to that node is never expanded.
            var bestKosten = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase) { [start] = 0d };
            // The path keeps the caller's spelling of each call sign; only comparisons use the
            // normalized form.
            queue.Enqueue(new RouteZustand(startRufzeichen, [startRufzeichen], 0, 100, 0), 0);

            while (queue.Count > 0)
            {
                var zustand = queue.Dequeue();
                var aktuell = Normalisiere(zustand.AktuellerKnoten);
                if (aktuell == ziel)
                {
                    // The next hop is the second path entry. For a path A, B, C the result is next
                    // hop B with 2 hops.
                    return new MeshRoute(startRufzeichen, zielRufzeichen, zustand.Pfad, zustand.Pfad.Count > 1 ? zustand.Pfad[1] : zielRufzeichen, Math.Max(0, zustand.Pfad.Count - 1), zustand.LatenzMs, zustand.SicherheitProzent, zustand.Kosten, $"Route über {zustand.Pfad.Count - 1} Hop(s), Sicherheit {zustand.SicherheitProzent} %, Latenz {zustand.LatenzMs} ms.");
                }

                // With the default limit of 6, a path that already has 7 nodes is not extended.
                // Nodes with no valid outgoing link are also skipped.
                if (zustand.Pfad.Count - 1 >= maximaleHops || !nachbarn.TryGetValue(aktuell, out var kandidaten))
                {
                    continue;
                }

                foreach (var link in kandidaten)
                {
                    var naechsterKnoten = Normalisiere(link.NachRufzeichen);
                    // A node already on this path is never revisited, so cycles cannot form.
                    if (zustand.Pfad.Any(knoten => Normalisiere(knoten) == naechsterKnoten))
                    {
                        continue;
                    }

                    var hopKosten = BerechneLinkKosten(link, jetzt, gueltigeLinks);
                    var kosten = zustand.Kosten + hopKosten;
                    // Only a strictly cheaper cost replaces a known one, so on equal cost the
                    // first queued path wins.
                    if (bestKosten.TryGetValue(naechsterKnoten, out var bekannt) && bekannt <= kosten)
                    {
                        continue;
                    }

                    bestKosten[naechsterKnoten] = kosten;
                    // Route security is that of its weakest link, starting from 100 at the origin.
                    var sicherheit = Math.Min(zustand.SicherheitProzent, BerechneLinkSicherheit(link, jetzt));
                    var pfad = zustand.Pfad.Concat([link.NachRufzeichen]).ToArray();
                    // Each hop adds at least 1 ms of latency, even when the link reports 0 or
                    // less.
                    queue.Enqueue(new RouteZustand(link.NachRufzeichen, pfad, zustand.LatenzMs + Math.Max(1, link.LatenzMs), sicherheit, kosten), kosten);
                }
            }

            // The queue ran empty without reaching the target within the hop limit.
            return null;
        }

        public static IReadOnlyList<MeshErreichbarkeit> ErzeugeErreichbarkeiten(string melderRufzeichen, IEnumerable<MeshLink> links, DateTimeOffset jetzt, int maximaleHops = 6, TimeSpan? maximaleLinkAlterung = null)
        {
            // Every call sign seen on either end of a link becomes a candidate target except the
            // reporter itself; each gets its own full route search with the given hop limit and age
            // window.
            var ziele = links
                .SelectMany(link => new[] { link.VonRufzeichen, link.NachRufzeichen })
                .Where(rufzeichen => !rufzeichen.Equals(melderRufzeichen, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(rufzeichen => rufzeichen, StringComparer.OrdinalIgnoreCase);

            // Unreachable targets drop out, so the result holds only stations with a route, in
            // case-insensitive alphabetical order, each stamped with the given time.
            return ziele
                .Select(ziel => BerechneRoute(melderRufzeichen, ziel, links, jetzt, maximaleHops, maximaleLinkAlterung))
                .Where(route => route is not null)
                .Select(route => new MeshErreichbarkeit(melderRufzeichen, route!.ZielRufzeichen, route.NaechsterHop, route.HopAnzahl, route.GesamtLatenzMs, route.SicherheitProzent, jetzt))
                .ToArray();
        }

        public static MeshMehrstationsDiagnose ErzeugeMehrstationsDiagnose(string eigenesRufzeichen, string? zielRufzeichen, IEnumerable<MeshLink> links, DateTimeOffset jetzt, int maximaleHops = 6, TimeSpan? maximaleLinkAlterung = null)
        {
            // Resolved once here and handed on explicitly, so the counts, the reachability list
            // and the selected route all use the same window.
            var alterungsfenster = maximaleLinkAlterung ?? TimeSpan.FromMinutes(30);
            // Materialized because the links are enumerated several times below.
            var alleLinks = links.ToArray();
            var gueltigeLinks = alleLinks
                .Where(link => IstLinkGueltig(link, jetzt, alterungsfenster))
                .ToArray();
            // Counts active links past the age window, whatever their quality or call signs.
            var alteLinks = alleLinks.Count(link => link.Aktiv && jetzt - link.ZuletztGehoert > alterungsfenster);
            // Counts fresh, named, active links rejected only for quality. A link cannot be both
            // stale and weak.
            var schwacheLinks = alleLinks.Count(link => link.Aktiv
                && !string.IsNullOrWhiteSpace(link.VonRufzeichen)
                && !string.IsNullOrWhiteSpace(link.NachRufzeichen)
                && jetzt - link.ZuletztGehoert <= alterungsfenster
                && (link.SignalQualitaetProzent < 10 || link.PaketverlustProzent >= 80));
            // Reachable targets are collapsed by trimmed, upper-cased call sign. The earlier
            // Distinct ignores case but not surrounding spaces.
            var erreichbarkeiten = ErzeugeErreichbarkeiten(eigenesRufzeichen, gueltigeLinks, jetzt, maximaleHops, alterungsfenster)
                .DistinctBy(eintrag => Normalisiere(eintrag.ZielRufzeichen))
                .ToArray();

            // A null or blank target means no route is selected, and the target-specific checks
            // below are skipped.
            var gewuenschtesZiel = string.IsNullOrWhiteSpace(zielRufzeichen)
                ? string.Empty
                : zielRufzeichen.Trim().ToUpperInvariant();
            var ausgewaehlteRoute = string.IsNullOrWhiteSpace(gewuenschtesZiel)
                ? null
                : BerechneRoute(eigenesRufzeichen, gewuenschtesZiel, gueltigeLinks, jetzt, maximaleHops, alterungsfenster);

            // The checks run in priority order and the first match returns. Without valid links,
            // the valid-link and reachable counts are reported as 0.
            if (gueltigeLinks.Length == 0)
            {
                var hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.AlteLinks);
                return new MeshMehrstationsDiagnose(0, alteLinks, schwacheLinks, 0,
                    "Keine Nachbarn",
                    $"Mehrstationsdiagnose: Es gibt noch keinen gültigen Mesh-Link für einen Feldversuch. {hinweis.Bedeutung}",
                    hinweis.NaechsteAktion);
            }

            if (!string.IsNullOrWhiteSpace(gewuenschtesZiel) && ausgewaehlteRoute is null)
            {
                var hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.KeineRoute);
                return new MeshMehrstationsDiagnose(gueltigeLinks.Length, alteLinks, schwacheLinks, erreichbarkeiten.Length,
                    "Ziel nicht erreichbar",
                    $"Mehrstationsdiagnose: {erreichbarkeiten.Length} Station(en) erreichbar, aber keine gültige Route nach {gewuenschtesZiel}. {hinweis.Bedeutung}",
                    hinweis.NaechsteAktion);
            }

            // Below 60 % security the route is reported as risky, which takes precedence over the
            // single-path check.
            if (ausgewaehlteRoute is not null && ausgewaehlteRoute.SicherheitProzent < 60)
            {
                return new MeshMehrstationsDiagnose(gueltigeLinks.Length, alteLinks, schwacheLinks, erreichbarkeiten.Length,
                    "Riskante Route",
                    $"Mehrstationsdiagnose: Route nach {gewuenschtesZiel} ist möglich, aber nur mit {ausgewaehlteRoute.SicherheitProzent} % Sicherheit über {ausgewaehlteRoute.HopAnzahl} Hop(s).",
                    "Erst kurze Testnachricht senden, dann Dateiübertragung oder Resume starten.");
            }

            // A route of at most one hop with at most one reachable station counts as a single
            // path with no fallback.
            if (ausgewaehlteRoute is not null && ausgewaehlteRoute.HopAnzahl <= 1 && erreichbarkeiten.Length <= 1)
            {
                return new MeshMehrstationsDiagnose(gueltigeLinks.Length, alteLinks, schwacheLinks, erreichbarkeiten.Length,
                    "Einzelpfad",
                    $"Mehrstationsdiagnose: Ziel {gewuenschtesZiel} ist erreichbar, aber nur über einen einfachen Pfad ohne erkennbare Ausweichstation.",
                    "Für Feldtests eine zweite Nachbarstation oder Ersatzroute aufbauen.");
            }

            // The fallback covers both a healthy chosen target and no target at all. Two or more
            // reachable stations mean ready, fewer mean observe.
            var status = erreichbarkeiten.Length >= 2 ? "Mehrstation bereit" : "Beobachten";
            var zielText = ausgewaehlteRoute is null
                ? "kein Ziel gewählt"
                : $"Ziel {gewuenschtesZiel} über {ausgewaehlteRoute.NaechsterHop}, {ausgewaehlteRoute.HopAnzahl} Hop(s), {ausgewaehlteRoute.SicherheitProzent} % Sicherheit";
            return new MeshMehrstationsDiagnose(gueltigeLinks.Length, alteLinks, schwacheLinks, erreichbarkeiten.Length,
                status,
                $"Mehrstationsdiagnose: {gueltigeLinks.Length} gültige Link(s), {erreichbarkeiten.Length} erreichbare Station(en), {zielText}.",
                "Vor dem Feldtest Statusbake, ACK, Fehlerantwort und kurze Mesh-Nachricht prüfen.");
        }

        /// <summary>
        /// Uses the same 10 % signal and 80 % loss thresholds as the weak-link count in the
        /// diagnosis.
        /// </summary>
        private static bool IstLinkGueltig(MeshLink link, DateTimeOffset jetzt, TimeSpan maximaleAlterung)
        {
            return link.Aktiv
                && !string.IsNullOrWhiteSpace(link.VonRufzeichen)
                && !string.IsNullOrWhiteSpace(link.NachRufzeichen)
                && jetzt - link.ZuletztGehoert <= maximaleAlterung
                && link.SignalQualitaetProzent >= 10
                && link.PaketverlustProzent < 80;
        }

        /// <summary>
        /// For example, latency 200, signal 80, loss 10, trust 90, heard 20 s ago and no reverse
        /// link give 200 + 1800 + 1250 + 60 + 150 = 3460, plus 120 times the airtime seconds.
        /// </summary>
        private static double BerechneLinkKosten(MeshLink link, DateTimeOffset jetzt, IReadOnlyList<MeshLink> alleLinks)
        {
            // Forward age is charged per second, the reverse link's age per minute.
            var altersStrafe = Math.Max(0, (jetzt - link.ZuletztGehoert).TotalSeconds);
            var modus = ErmittleLinkModus(link.Modus);
            var airtime = Fb2AirtimeSchaetzer.SchaetzeNutzdaten(160, modus);
            var rueckwegKosten = BerechneRueckwegKosten(link, alleLinks, jetzt);
            var qualitaetsStrafe = (100 - Math.Clamp(link.SignalQualitaetProzent, 0, 100)) * 4
                + Math.Clamp(link.PaketverlustProzent, 0, 100) * 6
                + (100 - Math.Clamp(link.VertrauenProzent, 0, 100)) * 4;
            return Math.Max(1, link.LatenzMs) + qualitaetsStrafe * 10 + rueckwegKosten + altersStrafe * 3 + airtime.Sekunden * 120 + 150;
        }

        /// <summary>
        /// A missing reverse link costs a flat 1250, above the 900 cap for any existing one.
        /// Example reverse link: signal 90, loss 0, trust 100, latency 300, heard 2 minutes ago
        /// gives 20 + 0 + 0 + 50 + 24 = 94.
        /// </summary>
        private static double BerechneRueckwegKosten(MeshLink link, IReadOnlyList<MeshLink> alleLinks, DateTimeOffset jetzt)
        {
            var von = Normalisiere(link.VonRufzeichen);
            var nach = Normalisiere(link.NachRufzeichen);
            var rueckweg = alleLinks.FirstOrDefault(kandidat => Normalisiere(kandidat.VonRufzeichen).Equals(nach, StringComparison.OrdinalIgnoreCase)
                && Normalisiere(kandidat.NachRufzeichen).Equals(von, StringComparison.OrdinalIgnoreCase));
            if (rueckweg is null)
            {
                return 1250;
            }

            var altersStrafe = Math.Max(0, (jetzt - rueckweg.ZuletztGehoert).TotalMinutes);
            return Math.Clamp((100 - Math.Clamp(rueckweg.SignalQualitaetProzent, 0, 100)) * 2
                + Math.Clamp(rueckweg.PaketverlustProzent, 0, 100) * 4
                + (100 - Math.Clamp(rueckweg.VertrauenProzent, 0, 100)) * 2
                + Math.Clamp(rueckweg.LatenzMs, 1, 30000) / 6d
                + altersStrafe * 12, 0, 900);
        }

        /// <summary>
        /// Matches the link's mode text against each catalog entry's short or display name,
        /// ignoring case and punctuation. Empty or unmatched text falls back to ZweiFskRobust.
        /// </summary>
        private static Fb2UebertragungsModus ErmittleLinkModus(string modusText)
        {
            var bereinigt = NormalisiereModusText(modusText);
            if (string.IsNullOrWhiteSpace(bereinigt))
            {
                return Fb2UebertragungsModus.ZweiFskRobust;
            }

            return Fb2ModusKatalog.Alle
                .FirstOrDefault(definition => NormalisiereModusText(definition.Kurzname).Equals(bereinigt, StringComparison.OrdinalIgnoreCase)
                    || NormalisiereModusText(definition.AnzeigeName).Equals(bereinigt, StringComparison.OrdinalIgnoreCase))
                ?.Modus ?? Fb2UebertragungsModus.ZweiFskRobust;
        }

        private static string NormalisiereModusText(string text)
        {
            // Null becomes empty; only letters and digits are kept, upper-cased invariantly.
            return new string((text ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
        }

        /// <summary>
        /// Security is min(signal, trust) minus loss, minus 2 per minute of age capped at 30, then
        /// clamped to 0–100. For example, signal 80, trust 90, loss 10, heard 5 minutes ago gives
        /// 80 − 10 − 10 = 60.
        /// </summary>
        private static int BerechneLinkSicherheit(MeshLink link, DateTimeOffset jetzt)
        {
            var alter = (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalMinutes * 2d, 0, 30);
            return Math.Clamp(Math.Min(Math.Clamp(link.SignalQualitaetProzent, 0, 100), Math.Clamp(link.VertrauenProzent, 0, 100)) - Math.Clamp(link.PaketverlustProzent, 0, 100) - alter, 0, 100);
        }

        /// <summary>
        /// The trimmed, upper-cased form is the comparison key for all call-sign matching in this
        /// class.
        /// </summary>
        private static string Normalisiere(string rufzeichen)
        {
            return rufzeichen.Trim().ToUpperInvariant();
        }

        /// <summary>
        /// Each queue entry carries its own path array, built by Concat, so branching paths never
        /// share a list.
        /// </summary>
        private sealed record RouteZustand(string AktuellerKnoten, IReadOnlyList<string> Pfad, int LatenzMs, int SicherheitProzent, double Kosten);
    }
}
