/*
 * Plans how FB2 traffic reaches a target station over the mesh and picks a transmission mode for
 * each link. PlanePrimaerUndErsatz computes a primary route. It then removes the direct link from
 * the start to the primary's first hop and computes a backup route over the remaining links. For
 * each route, ErzeugeHopEmpfehlung finds the measurement for the next hop. WaehleSendemodus then
 * degrades that measurement for staleness and slow acknowledgements and turns it into a mode. The
 * private helpers hold the penalty tables and the text formatting used in the recommendation
 * messages.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MeshModusPlaner
{
    public static Fb2MeshUebertragungsPlan PlanePrimaerUndErsatz(
        string startRufzeichen,
        string zielRufzeichen,
        IEnumerable<MeshLink> links,
        IEnumerable<Fb2LinkModusMessung> messungen,
        DateTimeOffset jetzt,
        int maximaleHops = 6,
        TimeSpan? maximaleLinkAlterung = null,
        Fb2Betriebsprofil? betriebsprofil = null,
        Fb2UebertragungsModus? maximalerAutomatikModus = null)
    {
        // The links are materialised once because they are enumerated again for both route
        // calculations and the filter below.
        var linkArray = links.ToArray();
        var primaerRoute = MeshRoutenRechner.BerechneRoute(startRufzeichen, zielRufzeichen, linkArray, jetzt, maximaleHops, maximaleLinkAlterung);
        if (primaerRoute is null)
        {
            return new Fb2MeshUebertragungsPlan(
                Primaer: null,
                Ersatz: null,
                Meldung: $"Keine FB2-Route nach {zielRufzeichen} bekannt.");
        }

        var primaer = ErzeugeHopEmpfehlung(primaerRoute, messungen, jetzt, betriebsprofil, maximalerAutomatikModus);
        var start = Normalisiere(startRufzeichen);
        var primaerHop = Normalisiere(primaer.NaechsterHop);
        // Only the start→primary-hop link in that direction is removed; other links, including
        // ones that reach the primary hop through another station, stay available to the backup
        // route.
        var ersatzLinks = linkArray
            .Where(link => !(Normalisiere(link.VonRufzeichen) == start && Normalisiere(link.NachRufzeichen) == primaerHop))
            .ToArray();
        var ersatzRoute = MeshRoutenRechner.BerechneRoute(startRufzeichen, zielRufzeichen, ersatzLinks, jetzt, maximaleHops, maximaleLinkAlterung);
        var ersatz = ersatzRoute is null ? null : ErzeugeHopEmpfehlung(ersatzRoute, messungen, jetzt, betriebsprofil, maximalerAutomatikModus);
        var urteil = ersatz is null
            ? $"FB2 sendet zuerst über {primaer.NaechsterHop} mit {primaer.ModusName}; kein unabhängiger Ersatz-Hop bekannt."
            : $"FB2 sendet zuerst über {primaer.NaechsterHop} mit {primaer.ModusName}; bei Fehler Ersatz über {ersatz.NaechsterHop} mit {ersatz.ModusName}.";

        return new Fb2MeshUebertragungsPlan(primaer, ersatz, urteil);
    }

    public static Fb2UebertragungsModus WaehleSendemodus(
        Fb2LinkModusMessung? messung,
        DateTimeOffset jetzt,
        Fb2Betriebsprofil? betriebsprofil = null,
        Fb2UebertragungsModus? maximalerAutomatikModus = null,
        int nutzdatenBytes = 160)
    {
        if (messung is null)
        {
            // Without a measurement, the most robust mode is used regardless of profile or
            // automatic maximum.
            return Fb2UebertragungsModus.ZweiFskRobust;
        }

        // The ceiling is the combination of the profile maximum and the stable maximum, further
        // combined with the optional automatic maximum.
        var maximum = Fb2ModusKatalog.SchnellsterGemeinsamerModus(messung.ProfilMaximalModus, messung.StabilerMaximalModus);
        if (maximalerAutomatikModus is { } automatikMaximum)
        {
            maximum = Fb2ModusKatalog.SchnellsterGemeinsamerModus(maximum, automatikMaximum);
        }

        var kandidaten = ErzeugeKandidaten(maximum, betriebsprofil);
        var alteringAbwertung = 0;
        // A last success in the future gives negative minutes and so no penalty; thresholds are
        // strict, so exactly 20 minutes gives no penalty and 20.5 gives 9.
        var alteringMinuten = (jetzt - messung.ZuletztErfolgreich).TotalMinutes;
        if (alteringMinuten > 45)
        {
            alteringAbwertung = 18;
        }
        else if (alteringMinuten > 20)
        {
            alteringAbwertung = 9;
        }

        var zuverlaessigkeit = Math.Clamp(messung.ZuverlaessigkeitProzent - alteringAbwertung, 0, 100);
        // Packet loss rises by a third of the aging penalty using integer division: 18 adds 6 and
        // 9 adds 3.
        var paketverlust = Math.Clamp(messung.PaketverlustProzent + alteringAbwertung / 3, 0, 100);
        var rttAbwertung = BerechneRttAbwertung(messung.AckZeitMs);
        // Worked example: reliability 90, loss 4, last success 30 min ago, ACK 2500 ms → aging 9
        // gives 81/7, RTT penalty (10,5) gives 71/12.
        zuverlaessigkeit = Math.Clamp(zuverlaessigkeit - rttAbwertung.ZuverlaessigkeitProzent, 0, 100);
        paketverlust = Math.Clamp(paketverlust + rttAbwertung.PaketverlustProzent, 0, 100);
        // When no profile is given, the candidate list is left unfiltered, but the correction
        // check still receives FmBreitLabor as its profile.
        var adaptiveModusKorrektur = Fb2AdaptiveModusKorrekturPruefung.Bewerte(new Fb2AdaptiveModusKorrekturLage(
            Betriebsprofil: betriebsprofil ?? Fb2Betriebsprofil.FmBreitLabor,
            AktuellerModus: messung.AktuellerModus,
            TechnischUnterstuetzteModi: kandidaten,
            NutzdatenBytes: nutzdatenBytes,
            ZuverlaessigkeitProzent: zuverlaessigkeit,
            PaketverlustProzent: paketverlust,
            AckZeitMs: messung.AckZeitMs,
            SnrDb: messung.SnrDb,
            FrequenzAbweichungHz: messung.FrequenzAbweichungHz));
        // If the adaptive correction does not succeed, the next adaptive mode is chosen from the
        // same candidates and the same degraded figures.
        return adaptiveModusKorrektur.Erfolgreich
            ? adaptiveModusKorrektur.Nachher
            : Fb2ModusLeistungsbewertung.WaehleNaechstenAdaptivenModus(
                kandidaten,
                messung.AktuellerModus,
                nutzdatenBytes,
                zuverlaessigkeit,
                paketverlust);
    }

    private static Fb2HopEmpfehlung ErzeugeHopEmpfehlung(
        MeshRoute route,
        IEnumerable<Fb2LinkModusMessung> messungen,
        DateTimeOffset jetzt,
        Fb2Betriebsprofil? betriebsprofil,
        Fb2UebertragungsModus? maximalerAutomatikModus)
    {
        // The first measurement whose neighbour matches the next hop ignoring case is used;
        // callsigns are not trimmed here, unlike in the link filter.
        var messung = messungen.FirstOrDefault(eintrag =>
            eintrag.NachbarRufzeichen.Equals(route.NaechsterHop, StringComparison.OrdinalIgnoreCase));
        var modus = WaehleSendemodus(messung, jetzt, betriebsprofil, maximalerAutomatikModus);
        var definition = Fb2ModusKatalog.Hole(modus);
        // The reported reliability and RTT are the raw measured values (or the route's figures
        // when unmeasured), not the degraded values used for mode choice.
        var zuverlaessigkeit = messung?.ZuverlaessigkeitProzent ?? route.SicherheitProzent;
        var rtt = messung?.AckZeitMs ?? route.GesamtLatenzMs;
        var rttAbwertung = messung is null ? (ZuverlaessigkeitProzent: 0, PaketverlustProzent: 0) : BerechneRttAbwertung(messung.AckZeitMs);
        // The RTT penalty is only appended to the text when it is non-zero.
        var rttAnzeige = rttAbwertung.ZuverlaessigkeitProzent > 0 || rttAbwertung.PaketverlustProzent > 0
            ? $", RTT-Abwertung -{rttAbwertung.ZuverlaessigkeitProzent} %/+{rttAbwertung.PaketverlustProzent} %"
            : "";
        var begruendung = messung is null
            ? $"Unbekannter FB2-Link zu {route.NaechsterHop}: robuster Fallback {definition.AnzeigeName}."
            : $"FB2-Link zu {route.NaechsterHop}: {definition.AnzeigeName}, Zuverlässigkeit {Math.Clamp(zuverlaessigkeit, 0, 100)} %, ACK/RTT {Math.Max(1, rtt)} ms{rttAnzeige}, SNR {FormatiereSnr(messung.SnrDb)}, Offset {FormatiereFrequenzAbweichung(messung.FrequenzAbweichungHz)}.";

        return new Fb2HopEmpfehlung(
            Route: route,
            NaechsterHop: route.NaechsterHop,
            Modus: modus,
            ModusName: definition.AnzeigeName,
            RohbitrateBitProSekunde: definition.RohbitrateBitProSekunde,
            ZuverlaessigkeitProzent: Math.Clamp(zuverlaessigkeit, 0, 100),
            AckZeitMs: Math.Max(1, rtt),
            Meldung: begruendung);
    }

    /// <summary>
    /// Returns the allowed modes at or below the ceiling's bit rate, slowest first; if none qualify
    /// the list holds only ZweiFskRobust, so it is never empty.
    /// </summary>
    private static IReadOnlyList<Fb2UebertragungsModus> ErzeugeKandidaten(
        Fb2UebertragungsModus maximalerModus,
        Fb2Betriebsprofil? betriebsprofil)
    {
        var maximumBitrate = Fb2ModusKatalog.Hole(maximalerModus).RohbitrateBitProSekunde;
        return Fb2ModusKatalog.Alle
            .Where(definition => definition.RohbitrateBitProSekunde <= maximumBitrate)
            .Where(definition => betriebsprofil is not { } profil || Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, definition.Modus))
            .OrderBy(definition => definition.RohbitrateBitProSekunde)
            .Select(definition => definition.Modus)
            .DefaultIfEmpty(Fb2UebertragungsModus.ZweiFskRobust)
            .ToArray();
    }

    /// <summary>
    /// Maps ACK time to a reliability and packet-loss penalty with strict thresholds, e.g. 1200 ms
    /// gives (0,0), 1201 gives (5,2), 3501 gives (18,8); negative times count as 0.
    /// </summary>
    private static (int ZuverlaessigkeitProzent, int PaketverlustProzent) BerechneRttAbwertung(int ackZeitMs)
    {
        var rttMs = Math.Max(0, ackZeitMs);
        if (rttMs > 3500)
        {
            return (18, 8);
        }

        if (rttMs > 2000)
        {
            return (10, 5);
        }

        if (rttMs > 1200)
        {
            return (5, 2);
        }

        return (0, 0);
    }

    /// <summary>
    /// Keeps the given mode if it is within the maximum's bit rate and allowed by the profile;
    /// otherwise it takes the fastest allowed mode under that bit rate, falling back to
    /// ZweiFskRobust.
    /// </summary>
    private static Fb2UebertragungsModus BegrenzeAufAutomatikMaximum(
        Fb2UebertragungsModus modus,
        Fb2Betriebsprofil? betriebsprofil,
        Fb2UebertragungsModus maximum)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        var maximumBitrate = Fb2ModusKatalog.Hole(maximum).RohbitrateBitProSekunde;
        if (definition.RohbitrateBitProSekunde <= maximumBitrate
            && (betriebsprofil is not { } profil || Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, modus)))
        {
            return modus;
        }

        return Fb2ModusKatalog.Alle
            .Where(candidate => candidate.RohbitrateBitProSekunde <= maximumBitrate)
            .Where(candidate => betriebsprofil is not { } profil || Fb2BetriebsprofilKatalog.IstModusErlaubt(profil, candidate.Modus))
            .OrderByDescending(candidate => candidate.RohbitrateBitProSekunde)
            .Select(candidate => candidate.Modus)
            .DefaultIfEmpty(Fb2UebertragungsModus.ZweiFskRobust)
            .First();
    }

    private static string Normalisiere(string rufzeichen)
    {
        return rufzeichen.Trim().ToUpperInvariant();
    }

    private static string FormatiereSnr(double? snrDb)
    {
        // SNR is clamped to -40..60 dB with one decimal, e.g. 72.3 prints as "60.0 dB".
        return snrDb is { } snr
            ? $"{Math.Clamp(snr, -40, 60):0.0} dB"
            : "unbekannt";
    }

    private static string FormatiereFrequenzAbweichung(double? frequenzAbweichungHz)
    {
        return frequenzAbweichungHz is { } abweichung
            ? $"{Math.Clamp(abweichung, -999, 999):+0;-0;0} Hz"
            : "unbekannt";
    }
}
