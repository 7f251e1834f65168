/*
 * Builds the station heartbeat for the FB2L web map and encodes it as compact JSON. It also
 * decides whether that heartbeat may be sent. Erzeuge keeps only active, fresh links that are not
 * self-loops, with one best link per directed callsign pair and at most 24 overall. From those
 * links it derives the neighbour profiles to include and the mode shown for each station. Bewerte
 * then checks the finished heartbeat in six independent points, and it passes only if every point
 * is OK. The 300-second value appears in three places, the link age cap, the station TTL and the
 * TTL check, and these must stay equal.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Baut den kleinen, stabil kodierten Station-Links-Stationen-Heartbeat für den
/// Unterbau.
/// </summary>
public static class Fb2lWebHeartbeatErzeuger
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    public static Fb2lWebHeartbeat Erzeuge(
        MeshStationsProfilKurzpaket eigenesProfil,
        IEnumerable<MeshStationsProfilKurzpaket> bekannteProfile,
        IEnumerable<MeshLink> links,
        DateTimeOffset jetzt,
        TimeSpan linkMaximalesAlter,
        string maximalModus,
        string frequenz,
        string profil,
        Fb2lWebAppLage? appLage = null)
    {
        var eigenesRufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(eigenesProfil.Rufzeichen);
        // The caller's maximum link age is capped to 300 seconds so the links shown never outlive
        // the heartbeat TTL.
        var wirksamesLinkAlter = BegrenzeLinkAlter(linkMaximalesAlter);

        // A link survives when it is active, its last-heard age is within the cap, and its two
        // ends differ after normalisation. A link heard "in the future" also passes, because its
        // age is negative. Grouping is by directed pair, so A>B and B>A each keep their own best
        // link. Within a pair the winner has the highest trust, then the best signal, then the
        // lowest loss, then the most recent hearing.
        var aktiveLinks = links
            .Where(link => link.Aktiv && jetzt - link.ZuletztGehoert <= wirksamesLinkAlter)
            .Where(link => !IstGleichesRufzeichen(link.VonRufzeichen, link.NachRufzeichen))
            .GroupBy(link => StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen) + ">" + StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen), StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe
                .OrderByDescending(link => link.VertrauenProzent)
                .ThenByDescending(link => link.SignalQualitaetProzent)
                .ThenBy(link => link.PaketverlustProzent)
                .ThenByDescending(link => link.ZuletztGehoert)
                .First())
            .OrderByDescending(link => link.VertrauenProzent)
            .ThenByDescending(link => link.SignalQualitaetProzent)
            .ThenBy(link => link.PaketverlustProzent)
            .ThenBy(link => link.LatenzMs)
            .Take(24)
            .ToArray();

        // Every station named at either end of a kept link, normalised and case-insensitive, with
        // blank callsigns dropped.
        var gemeldeteStationen = aktiveLinks
            .SelectMany(link => new[] { link.VonRufzeichen, link.NachRufzeichen })
            .Select(StationsProfilPruefung.NormalisiereRufzeichen)
            .Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The own callsign is removed so that our own profile never appears among the neighbour
        // profiles.
        gemeldeteStationen.Remove(eigenesRufzeichen);

        // A fallback mode for every station touching any kept link. First() takes the earliest
        // link in the ranked aktiveLinks order, so the best-ranked link decides. A blank mode
        // becomes "2-FSK".
        var modusNachStation = aktiveLinks
            .SelectMany(link => new[]
            {
                new { Rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen), link.Modus },
                new { Rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen), link.Modus }
            })
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.Rufzeichen))
            .GroupBy(eintrag => eintrag.Rufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(gruppe => gruppe.Key, gruppe => BereinigeText(gruppe.First().Modus, "2-FSK"), StringComparer.OrdinalIgnoreCase);

        // The mode for direct neighbours only, from links where our own station is one end. The
        // key is the other end. The best link by trust, signal, loss and latency supplies the
        // mode, and a blank mode again becomes "2-FSK".
        var modusNachNachbar = aktiveLinks
            .Where(link => IstGleichesRufzeichen(link.VonRufzeichen, eigenesRufzeichen) || IstGleichesRufzeichen(link.NachRufzeichen, eigenesRufzeichen))
            .GroupBy(link => ErmittleNachbarRufzeichen(eigenesRufzeichen, link), StringComparer.OrdinalIgnoreCase)
            .Where(gruppe => !string.IsNullOrWhiteSpace(gruppe.Key))
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => BereinigeText(
                    gruppe.OrderByDescending(link => link.VertrauenProzent)
                        .ThenByDescending(link => link.SignalQualitaetProzent)
                        .ThenBy(link => link.PaketverlustProzent)
                        .ThenBy(link => link.LatenzMs)
                        .First().Modus,
                    "2-FSK"),
                StringComparer.OrdinalIgnoreCase);

        // Only the own station carries the caller's mode, frequency, profile name and app state;
        // neighbour entries get empty values for these.
        var station = ErzeugeStation(eigenesProfil, maximalModus, frequenz, profil, appLage);
        // A known profile is included only if its callsign appears in a kept link and its locator
        // passes the Maidenhead check. When one callsign has several profiles, the one with the
        // largest AktualisiertUnix wins. The result is sorted by callsign.
        var stationen = bekannteProfile
            .Where(profilKurz => gemeldeteStationen.Contains(StationsProfilPruefung.NormalisiereRufzeichen(profilKurz.Rufzeichen)))
            .Where(profilKurz => MaidenheadLocator.IstGueltigerLocator(profilKurz.Locator))
            .GroupBy(profilKurz => StationsProfilPruefung.NormalisiereRufzeichen(profilKurz.Rufzeichen), StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe.OrderByDescending(profilKurz => profilKurz.AktualisiertUnix).First())
            .Select(profilKurz =>
            {
                var nachbarRufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(profilKurz.Rufzeichen);
                // Mode precedence for a neighbour: the mode of our own direct link to it, then any
                // kept link touching it, then an empty string.
                var stationsModus = modusNachNachbar.TryGetValue(nachbarRufzeichen, out var nachbarModus)
                    ? nachbarModus
                    : modusNachStation.TryGetValue(nachbarRufzeichen, out var linkModus)
                        ? linkModus
                        : "";
                return ErzeugeStation(profilKurz, stationsModus, "", "");
            })
            .OrderBy(stationKurz => stationKurz.Rufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // Each kept link becomes a web link with normalised ends and clamped values: signal, loss
        // and trust to 0–100 and latency to 0–60000 ms. Latency fills two constructor positions.
        // Age is in whole seconds and the fractional part is cut off, e.g. 90.7 s becomes 90 and a
        // negative age becomes 0. The last flag is true only when our own station is at neither
        // end.
        var webLinks = aktiveLinks
            .Select(link => new Fb2lWebLink(
                StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen),
                BereinigeText(link.Modus, "2-FSK"),
                Math.Clamp(link.SignalQualitaetProzent, 0, 100),
                Math.Clamp(link.LatenzMs, 0, 60000),
                Math.Clamp(link.PaketverlustProzent, 0, 100),
                Math.Clamp(link.VertrauenProzent, 0, 100),
                StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen),
                Math.Clamp(link.LatenzMs, 0, 60000),
                (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalSeconds, 0, int.MaxValue),
                !IstGleichesRufzeichen(link.VonRufzeichen, eigenesRufzeichen) && !IstGleichesRufzeichen(link.NachRufzeichen, eigenesRufzeichen)))
            .ToArray();

        return new Fb2lWebHeartbeat(station, stationen, webLinks);
    }

    /// <summary>
    /// Uses the shared options, so every heartbeat is encoded with the same naming and escaping.
    /// </summary>
    public static string KodiereJson(Fb2lWebHeartbeat heartbeat)
    {
        return JsonSerializer.Serialize(heartbeat, JsonOptionen);
    }

    /// <summary>
    /// The TTL is fixed at 300 seconds, the value PruefeTtl expects. When no app state is given,
    /// the flags are false, the counts are 0 and the texts are empty. Counts are floored at 0, so a
    /// negative queue length is reported as 0.
    /// </summary>
    private static Fb2lWebStation ErzeugeStation(
        MeshStationsProfilKurzpaket profil,
        string maximalModus,
        string frequenz,
        string profilName,
        Fb2lWebAppLage? appLage = null)
    {
        var rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(profil.Rufzeichen);
        var locator = StationsProfilPruefung.NormalisiereLocator(profil.Locator);

        return new Fb2lWebStation(
            rufzeichen,
            BereinigeText(profil.Name, ""),
            locator,
            BereinigeText(profil.StandortQth, ""),
            BereinigeText(profil.Trx, ""),
            BereinigeText(profil.Antenne, ""),
            BereinigeText(profil.Zusatzangaben, ""),
            BereinigeText(profil.SoftwareVersion, ""),
            BereinigeText(maximalModus, ""),
            BereinigeText(frequenz, ""),
            BereinigeText(profilName, ""),
            300,
            appLage?.AudioRxAktiv ?? false,
            appLage?.Fb2DauerRxAktiv ?? false,
            appLage?.TxAktiv ?? false,
            appLage?.PttAktiv ?? false,
            Math.Max(0, appLage?.WarteschlangeAuftraege ?? 0),
            BereinigeText(appLage?.Status, ""),
            Math.Max(0, appLage?.Fb2BereitPunkte ?? 0),
            Math.Max(0, appLage?.Fb2BereitGesamt ?? 0),
            BereinigeText(appLage?.Fb2BereitStatus, ""),
            BereinigeText(appLage?.Fb2OffenerPunkt, ""));
    }

    /// <summary>
    /// Returns the normalised other end of the link. If our station is at neither end, it returns
    /// "", which callers filter out.
    /// </summary>
    private static string ErmittleNachbarRufzeichen(string eigenesRufzeichen, MeshLink link)
    {
        if (IstGleichesRufzeichen(link.VonRufzeichen, eigenesRufzeichen)) return StationsProfilPruefung.NormalisiereRufzeichen(link.NachRufzeichen);
        return IstGleichesRufzeichen(link.NachRufzeichen, eigenesRufzeichen) ? StationsProfilPruefung.NormalisiereRufzeichen(link.VonRufzeichen) : "";
    }

    /// <summary>
    /// Both sides are normalised before an ordinal case-insensitive comparison, so spelling
    /// variants that normalise alike count as the same station.
    /// </summary>
    private static bool IstGleichesRufzeichen(string links, string rechts)
    {
        return StationsProfilPruefung.NormalisiereRufzeichen(links).Equals(StationsProfilPruefung.NormalisiereRufzeichen(rechts), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Trims the text and collapses every internal run of whitespace into one space, e.g. "  2-FSK
    /// \t schnell " becomes "2-FSK schnell". Blank input returns the given default.
    /// </summary>
    private static string BereinigeText(string? text, string standard)
    {
        return string.IsNullOrWhiteSpace(text) ? standard : string.Join(' ', text.Trim().Split((char[])null!, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Zero, negative or over-300-second ages fall back to 300 seconds. For example, 120 s stays
    /// 120 s and 10 minutes becomes 300 s.
    /// </summary>
    private static TimeSpan BegrenzeLinkAlter(TimeSpan linkMaximalesAlter)
    {
        var maximum = TimeSpan.FromSeconds(300);
        if (linkMaximalesAlter <= TimeSpan.Zero || linkMaximalesAlter > maximum) return maximum;
        return linkMaximalesAlter;
    }
}

/// <summary>
/// Sendebereitschaftsprüfung für den Link-Stationen-Heartbeat. Fehlende Daten sind
/// eine freundliche Sperre mit klarer nächster Aktion, keine Ausnahmebehandlung.
/// </summary>
public static class Fb2lWebHeartbeatPruefung
{
    /// <summary>
    /// A null heartbeat or station throws; every other gap becomes a blocking point rather than an
    /// exception. The list order fixes the order of area names in the failure detail.
    /// </summary>
    public static Fb2lWebHeartbeatPruefungErgebnis Bewerte(Fb2lWebHeartbeat heartbeat)
    {
        ArgumentNullException.ThrowIfNull(heartbeat);
        ArgumentNullException.ThrowIfNull(heartbeat.Station);

        var punkte = new List<Fb2lWebHeartbeatPruefpunkt>
        {
            PruefeEigeneStation(heartbeat.Station),
            PruefeBetriebsdaten(heartbeat.Station),
            PruefeAppLage(heartbeat.Station),
            PruefeTtl(heartbeat.Station),
            PruefeNachbarlinks(heartbeat),
            PruefeNachbarprofile(heartbeat)
        };

        var bestanden = punkte.All(punkt => punkt.Ok);
        var offeneBereiche = punkte.Where(punkt => !punkt.Ok).Select(punkt => punkt.Bereich).ToArray();

        return new Fb2lWebHeartbeatPruefungErgebnis(
            bestanden,
            bestanden ? "FB2L-Heartbeat sendebereit." : "FB2L-Heartbeat nicht sendebereit.",
            bestanden
                ? $"{heartbeat.Station.Rufzeichen} meldet {heartbeat.Links.Count} frische Link(s), {heartbeat.Stationen.Count} Nachbarprofil(e), Version {heartbeat.Station.SoftwareVersion}."
                : "Offene Punkte: " + string.Join(", ", offeneBereiche) + ".",
            bestanden
                ? "Heartbeat an FB2L senden."
                : "Stationsprofil, Nachbarprofile oder Linkdaten vervollständigen und danach erneut senden.",
            punkte);
    }

    /// <summary>
    /// Passes only when the normalised callsign is non-blank and the locator passes
    /// MaidenheadLocator's check.
    /// </summary>
    private static Fb2lWebHeartbeatPruefpunkt PruefeEigeneStation(Fb2lWebStation station)
    {
        var rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen);
        var locatorGueltig = MaidenheadLocator.IstGueltigerLocator(station.Locator);
        var ok = !string.IsNullOrWhiteSpace(rufzeichen) && locatorGueltig;
        return new Fb2lWebHeartbeatPruefpunkt(
            "Eigene Station",
            ok,
            ok ? "OK" : "Sperre",
            ok ? $"{rufzeichen} mit Locator {station.Locator} kann auf der FB2L-Karte angezeigt werden." : "Rufzeichen oder gültiger Locator der eigenen Station fehlt.",
            ok ? "Keine Nacharbeit nötig." : "Stationsprofil mit Rufzeichen und 6- bis 10-stelligem Locator vervollständigen.");
    }

    /// <summary>
    /// Collects every missing field instead of stopping at the first, so the detail names all four
    /// gaps at once.
    /// </summary>
    private static Fb2lWebHeartbeatPruefpunkt PruefeBetriebsdaten(Fb2lWebStation station)
    {
        var fehlendeDaten = new List<string>();
        if (string.IsNullOrWhiteSpace(station.SoftwareVersion)) fehlendeDaten.Add("Version");
        if (string.IsNullOrWhiteSpace(station.MaximalModus)) fehlendeDaten.Add("maximaler Modus");
        if (string.IsNullOrWhiteSpace(station.Frequenz)) fehlendeDaten.Add("Frequenz");
        if (string.IsNullOrWhiteSpace(station.Profil)) fehlendeDaten.Add("Profil");

        var ok = fehlendeDaten.Count == 0;
        return new Fb2lWebHeartbeatPruefpunkt(
            "Betriebsdaten",
            ok,
            ok ? "OK" : "Sperre",
            ok
                ? $"Version {station.SoftwareVersion}, {station.MaximalModus}, {station.Frequenz}, {station.Profil}."
                : "Es fehlen: " + string.Join(", ", fehlendeDaten) + ".",
            ok ? "Keine Nacharbeit nötig." : "Aktuelle Version, Modus, Frequenz und FB2-Profil in den Heartbeat übernehmen.");
    }

    /// <summary>
    /// Always OK because app state is informational. FB2 readiness is appended only when its total
    /// is above zero, which avoids printing "0/0".
    /// </summary>
    private static Fb2lWebHeartbeatPruefpunkt PruefeAppLage(Fb2lWebStation station)
    {
        var detail = string.IsNullOrWhiteSpace(station.AppStatus)
            ? "App-Lage nicht gemeldet; FB2L nutzt Stationsprofil und Links."
            : $"App-Lage: RX {(station.AudioRxAktiv ? "aktiv" : "aus")}, Dauer-RX {(station.Fb2DauerRxAktiv ? "aktiv" : "aus")}, TX {(station.TxAktiv ? "aktiv" : "aus")}, PTT {(station.PttAktiv ? "aktiv" : "aus")}, Warteschlange {station.WarteschlangeAuftraege}. {station.AppStatus}";
        if (station.Fb2BereitGesamt > 0) detail = $"{detail} FB2-Praxis {station.Fb2BereitPunkte}/{station.Fb2BereitGesamt}: {station.Fb2BereitStatus}.";
        return new Fb2lWebHeartbeatPruefpunkt("App-Lage", true, "OK", detail, "Keine Nacharbeit nötig.");
    }

    /// <summary>
    /// Requires exactly 300 seconds, the value ErzeugeStation writes, so any other TTL blocks
    /// sending.
    /// </summary>
    private static Fb2lWebHeartbeatPruefpunkt PruefeTtl(Fb2lWebStation station)
    {
        var ok = station.TtlSekunden == 300;
        return new Fb2lWebHeartbeatPruefpunkt(
            "TTL",
            ok,
            ok ? "OK" : "Sperre",
            ok ? $"TTL {station.TtlSekunden} s passt zur FB2L-Livekarte." : $"TTL {station.TtlSekunden} s passt nicht zur erwarteten FB2L-TTL {300} s.",
            ok ? "Keine Nacharbeit nötig." : "Heartbeat-TTL auf die zentrale FB2L-Zeitregel setzen.");
    }

    /// <summary>
    /// A link fails when its target or mode is blank. Failures are named by target and
    /// deduplicated, and a blank target is shown as "unbekannter Nachbar".
    /// </summary>
    private static Fb2lWebHeartbeatPruefpunkt PruefeNachbarlinks(Fb2lWebHeartbeat heartbeat)
    {
        var ungueltigeLinks = heartbeat.Links
            .Where(link => string.IsNullOrWhiteSpace(link.Nach) || string.IsNullOrWhiteSpace(link.Modus))
            .Select(link => string.IsNullOrWhiteSpace(link.Nach) ? "unbekannter Nachbar" : link.Nach)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var ok = ungueltigeLinks.Length == 0;
        return new Fb2lWebHeartbeatPruefpunkt(
            "Nachbarlinks",
            ok,
            ok ? "OK" : "Sperre",
            ok ? $"{heartbeat.Links.Count} Link(s) enthalten Nachbar-Rufzeichen und ausgehandelten Modus." : "Linkdaten unvollständig für " + string.Join(", ", ungueltigeLinks) + ".",
            ok ? "Keine Nacharbeit nötig." : "Nachbar-Rufzeichen und ausgehandelten FB2-Modus vor dem Senden ergänzen.");
    }

    private static Fb2lWebHeartbeatPruefpunkt PruefeNachbarprofile(Fb2lWebHeartbeat heartbeat)
    {
        // Indexes neighbour profiles by normalised callsign; for a duplicate callsign, the first
        // entry is used.
        var profile = heartbeat.Stationen
            .Where(station => !string.IsNullOrWhiteSpace(station.Rufzeichen))
            .GroupBy(station => StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.First(), StringComparer.OrdinalIgnoreCase);
        // Each distinct link target other than our own station must have a profile with a valid
        // locator. Link sources are not checked here.
        var eigenesRufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(heartbeat.Station.Rufzeichen);
        // Blank targets are skipped here because PruefeNachbarlinks already reports them.
        var fehlendeProfile = heartbeat.Links
            .Select(link => StationsProfilPruefung.NormalisiereRufzeichen(link.Nach))
            .Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
            .Where(rufzeichen => !rufzeichen.Equals(eigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(rufzeichen => !profile.TryGetValue(rufzeichen, out var station) || !MaidenheadLocator.IstGueltigerLocator(station.Locator))
            .ToArray();
        var ok = fehlendeProfile.Length == 0;
        return new Fb2lWebHeartbeatPruefpunkt(
            "Nachbarprofile",
            ok,
            ok ? "OK" : "Sperre",
            ok ? "Alle Link-Nachbarn haben ein gültiges Profil für Popup und Karte." : "Profil oder Locator fehlt für " + string.Join(", ", fehlendeProfile) + ".",
            ok ? "Keine Nacharbeit nötig." : "Nachbarprofile aus Mesh-Bake übernehmen, bevor der Link an FB2L gesendet wird.");
    }
}
