/*
 * Turns station profiles and mesh links into map data: it filters links by age, asks
 * MeshRoutenRechner for a route from the own station to the target, and merges the newest profile
 * per callsign with placeholder stations for link endpoints. Stations and connections then become
 * display records with popup texts. Route edges are compared as normalized "FROM>TO" keys. The
 * result also carries the route path, the target and a summary hint.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reine Aufbereitung der Mesh-Karten-Daten. Nutzt nur das bereits vorhandene
/// Stationsprofil, Mesh-Links und den schlichten Routenrechner; es gibt keine
/// Direktverbindung zum Funkgerät und keine zweite Datenquelle.
/// </summary>
public static class MeshKartenAufbereitung
{
    /// <summary>
    /// Uses two age windows: the map keeps links within the larger of linkMaximalesAlter and
    /// verlaufMaximalesAlter, while the route only uses links within linkMaximalesAlter. If either
    /// callsign normalizes to blank, no route is computed and the path is empty.
    /// </summary>
    public static MeshKartenDaten Erzeuge(
        string eigenesRufzeichen,
        IEnumerable<MeshStationsProfilKurzpaket> profile,
        IEnumerable<MeshLink> links,
        string zielRufzeichen,
        DateTimeOffset jetzt,
        TimeSpan linkMaximalesAlter,
        int maximaleHops = 8,
        TimeSpan? verlaufMaximalesAlter = null)
    {
        var eigeneStation = StationsProfilPruefung.NormalisiereRufzeichen(eigenesRufzeichen);
        var ziel = StationsProfilPruefung.NormalisiereRufzeichen(zielRufzeichen);
        // An empty target falls back to the own station, so the route is then computed from the
        // station to itself.
        if (string.IsNullOrWhiteSpace(ziel))
        {
            ziel = eigeneStation;
        }

        // Example: link age 10 min, history age 2 h gives map window 2 h and route window 10 min.
        // A null or shorter history age leaves only the link window.
        var kartenMaximalesAlter = verlaufMaximalesAlter is { } verlauf && verlauf > linkMaximalesAlter
            ? verlauf
            : linkMaximalesAlter;
        // Inactive links are dropped here and for routing. A ZuletztGehoert in the future gives a
        // negative age, so it always passes.
        var aktuelleLinks = links.Where(link => link.Aktiv && jetzt - link.ZuletztGehoert <= kartenMaximalesAlter).ToArray();
        var routenLinks = links.Where(link => link.Aktiv && jetzt - link.ZuletztGehoert <= linkMaximalesAlter).ToArray();
        var route = string.IsNullOrWhiteSpace(eigeneStation) || string.IsNullOrWhiteSpace(ziel)
            ? null
            : MeshRoutenRechner.BerechneRoute(eigeneStation, ziel, routenLinks, jetzt, maximaleHops, linkMaximalesAlter);
        // Without a route the edge set is empty, so no connection is marked as best route.
        var routenKanten = ErzeugeRoutenKanten(route?.Pfad ?? Array.Empty<string>());
        // Duplicates are grouped case-insensitively by normalized callsign, and the highest
        // AktualisiertUnix wins. On ties the stable sort keeps the earliest profile in the input.
        var stationen = profile
            .Where(profil => !string.IsNullOrWhiteSpace(profil.Rufzeichen))
            .GroupBy(profil => StationsProfilPruefung.NormalisiereRufzeichen(profil.Rufzeichen), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => gruppe.OrderByDescending(profil => profil.AktualisiertUnix).First(),
                StringComparer.OrdinalIgnoreCase);

        // Link endpoints without a profile get a placeholder with empty fields, stamped with the
        // current time so they count as current. TryAdd leaves existing profiles untouched.
        foreach (var rufzeichen in aktuelleLinks
            .SelectMany(link => new[] { link.VonRufzeichen, link.NachRufzeichen })
            .Select(StationsProfilPruefung.NormalisiereRufzeichen)
            .Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
            .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            stationen.TryAdd(rufzeichen, new MeshStationsProfilKurzpaket(
                rufzeichen, "", "", "", "", "", "", jetzt.ToUnixTimeSeconds(), 86400));
        }

        // Order: own station first, then current stations, then alphabetical by callsign.
        var kartenStationen = stationen.Values
            .Select(profil => ErzeugeStation(eigeneStation, profil, jetzt))
            .OrderByDescending(station => station.EigeneStation)
            .ThenByDescending(station => station.Aktuell)
            .ThenBy(station => station.Rufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Keys keep direction: a route edge A>B marks only the link from A to B, not the reverse
        // link. Best-route links sort first.
        var kartenVerbindungen = aktuelleLinks
            .Select(link => ErzeugeVerbindung(link, jetzt, routenKanten.Contains(KantenSchluessel(link.VonRufzeichen, link.NachRufzeichen))))
            .OrderByDescending(verbindung => verbindung.IstBesteRoute)
            .ThenBy(verbindung => verbindung.VonRufzeichen, StringComparer.OrdinalIgnoreCase)
            .ThenBy(verbindung => verbindung.NachRufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // LocatorLaenge is only above zero when a position could be determined, so this counts
        // stations that can be placed on the map.
        var kartenStationenMitLocator = kartenStationen.Count(station => station.LocatorLaenge > 0);
        var hinweis = kartenStationenMitLocator == 0
            ? "Mesh-Karte: noch keine Station mit gültigem Locator."
            : $"Mesh-Karte: {kartenStationenMitLocator}/{kartenStationen.Length} Station(en) mit Locator, {kartenVerbindungen.Length} Link(s), Ziel {ziel}.";
        return new MeshKartenDaten(kartenStationen, kartenVerbindungen, route?.Pfad.ToArray() ?? Array.Empty<string>(), ziel, hinweis);
    }

    /// <summary>
    /// An AktualisiertUnix of zero or below is treated as now, so such a station always counts as
    /// current. Otherwise a station is current when updated within the last 30 minutes.
    /// </summary>
    private static MeshKartenStation ErzeugeStation(
        string eigeneStation,
        MeshStationsProfilKurzpaket profil,
        DateTimeOffset jetzt)
    {
        var rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(profil.Rufzeichen);
        var aktualisiert = profil.AktualisiertUnix > 0
            ? DateTimeOffset.FromUnixTimeSeconds(profil.AktualisiertUnix)
            : jetzt;
        var aktuell = jetzt - aktualisiert <= TimeSpan.FromMinutes(30);
        // Coordinates, spans and locator length are only filled when parsing succeeds and gives a
        // position. Otherwise they are null or zero, with an explanatory accuracy text.
        var hatPosition = MaidenheadLocator.VersuchePositionZuErmitteln(profil.Locator, out var position) &&
                          position is not null;
        var popup = ErzeugePopupText(rufzeichen, profil, position, aktualisiert, aktuell);
        var versionsHinweis = ErmittleVersionsHinweis(profil.SoftwareVersion);
        return new MeshKartenStation(
            rufzeichen,
            profil.Name.Trim(),
            StationsProfilPruefung.NormalisiereLocator(profil.Locator),
            profil.StandortQth.Trim(),
            profil.Trx.Trim(),
            profil.Antenne.Trim(),
            profil.Zusatzangaben.Trim(),
            VersionOderUnbekannt(profil.SoftwareVersion),
            versionsHinweis.Hinweis,
            versionsHinweis.HinweisWarnung,
            aktualisiert,
            aktuell,
            rufzeichen.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase),
            hatPosition ? position!.BreiteGrad : null,
            hatPosition ? position!.LaengeGrad : null,
            hatPosition ? position!.BreitenSpanneGrad : 0,
            hatPosition ? position!.LaengenSpanneGrad : 0,
            hatPosition ? position!.LocatorLaenge : 0,
            hatPosition ? position!.Genauigkeit : "Locator fehlt oder ist ungültig",
            popup);
    }

    /// <summary>
    /// A blank mode shows as "2-FSK". A link is current within 30 minutes, independent of the
    /// filter window. Age is rounded to seconds and clamped at 0. The popup shows raw percentages,
    /// while the record clamps them to 0..100; latency is not clamped.
    /// </summary>
    private static MeshKartenVerbindung ErzeugeVerbindung(MeshLink link, DateTimeOffset jetzt, bool istBesteRoute)
    {
        var modus = string.IsNullOrWhiteSpace(link.Modus) ? "2-FSK" : link.Modus.Trim();
        var aktuell = jetzt - link.ZuletztGehoert <= TimeSpan.FromMinutes(30);
        var alterSekunden = Math.Max(0, (int)Math.Round((jetzt - link.ZuletztGehoert).TotalSeconds));
        var popup = $"{link.VonRufzeichen} -> {link.NachRufzeichen}\n" +
                    $"Modus: {modus}\n" +
                    $"Qualität: {link.SignalQualitaetProzent} %, Vertrauen: {link.VertrauenProzent} %\n" +
                    $"Latenz/RTT: {link.LatenzMs} ms, Verlust: {link.PaketverlustProzent} %\n" +
                    $"Zuletzt gehört: {FormatiereAlter(jetzt - link.ZuletztGehoert)}";
        return new MeshKartenVerbindung(
            link.VonRufzeichen,
            link.NachRufzeichen,
            modus,
            Math.Clamp(link.SignalQualitaetProzent, 0, 100),
            link.LatenzMs,
            Math.Clamp(link.PaketverlustProzent, 0, 100),
            Math.Clamp(link.VertrauenProzent, 0, 100),
            alterSekunden,
            link.ZuletztGehoert,
            aktuell,
            istBesteRoute,
            popup);
    }

    /// <summary>
    /// Empty fields appear as "offen". The extra line appears only when Zusatzangaben has content.
    /// </summary>
    private static string ErzeugePopupText(
        string rufzeichen,
        MeshStationsProfilKurzpaket profil,
        LocatorPosition? position,
        DateTimeOffset aktualisiert,
        bool aktuell)
    {
        var zeilen = new List<string>
        {
            rufzeichen,
            "Name: " + LeerOderWert(profil.Name),
            "Locator: " + LeerOderWert(StationsProfilPruefung.NormalisiereLocator(profil.Locator)),
            "QTH: " + LeerOderWert(profil.StandortQth),
            "Version: " + VersionOderUnbekannt(profil.SoftwareVersion),
            "Kompatibilität: " + ErmittleVersionsHinweis(profil.SoftwareVersion).Hinweis,
            "TRX: " + LeerOderWert(profil.Trx),
            "Antenne: " + LeerOderWert(profil.Antenne)
        };
        if (!string.IsNullOrWhiteSpace(profil.Zusatzangaben))
        {
            zeilen.Add("Zusatz: " + profil.Zusatzangaben.Trim());
        }
        zeilen.Add(position is null
            ? "Position: nicht darstellbar"
            : $"Position: {position.BreiteGrad:0.00000}, {position.LaengeGrad:0.00000} ({position.Genauigkeit})");
        // The timestamp is shown in the local time zone of the running machine.
        zeilen.Add($"Stand: {aktualisiert.ToLocalTime():yyyy-MM-dd HH:mm:ss} · {(aktuell ? "aktuell" : "Verlauf")}");
        return string.Join('\n', zeilen);
    }

    /// <summary>
    /// Builds one key per consecutive pair, for example [A, B, C] gives A&gt;B and B&gt;C. A path
    /// with fewer than two entries gives an empty set.
    /// </summary>
    private static HashSet<string> ErzeugeRoutenKanten(IReadOnlyList<string> pfad)
    {
        var kanten = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index + 1 < pfad.Count; index++)
        {
            kanten.Add(KantenSchluessel(pfad[index], pfad[index + 1]));
        }
        return kanten;
    }

    private static string KantenSchluessel(string von, string nach)
    {
        return StationsProfilPruefung.NormalisiereRufzeichen(von) + ">" +
               StationsProfilPruefung.NormalisiereRufzeichen(nach);
    }

    private static string LeerOderWert(string? wert)
    {
        return string.IsNullOrWhiteSpace(wert) ? "offen" : wert.Trim();
    }

    private static string VersionOderUnbekannt(string? wert)
    {
        return string.IsNullOrWhiteSpace(wert) ? "unbekannt" : wert.Trim();
    }

    /// <summary>
    /// A leading v is stripped before parsing. A blank value warns. Strings that Version cannot
    /// parse, such as "beta", count as OK without a warning. Example: "v0.9.200" warns, "0.9.259"
    /// is OK.
    /// </summary>
    private static (string Hinweis, bool HinweisWarnung) ErmittleVersionsHinweis(string? wert)
    {
        if (string.IsNullOrWhiteSpace(wert))
        {
            return ("Versionsstand unbekannt, Kompressionsrahmen prüfen.", true);
        }

        var text = wert.Trim().TrimStart('v', 'V');
        if (Version.TryParse(text, out var version) && version < new Version(0, 9, 259))
        {
            return ("älter als v0.9.259, Kompressionsrahmen ggf. nicht lesbar.", true);
        }

        return ("OK für v0.9.259-Kompression.", false);
    }

    /// <summary>
    /// Under one minute: whole seconds, with negative values shown as 0 s. Under one hour:
    /// truncated minutes, so 90 s gives "1 min". Otherwise hours with one decimal, so 5400 s gives
    /// "1.5" h, with a culture-dependent separator.
    /// </summary>
    private static string FormatiereAlter(TimeSpan alter)
    {
        if (alter < TimeSpan.FromMinutes(1))
        {
            return $"{Math.Max(0, (int)alter.TotalSeconds)} s";
        }
        if (alter < TimeSpan.FromHours(1))
        {
            return $"{(int)alter.TotalMinutes} min";
        }
        return $"{alter.TotalHours:0.0} h";
    }
}
