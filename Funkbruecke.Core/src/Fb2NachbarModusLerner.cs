/*
 * Folds single observations of a neighbour station (link beacon, decoded frame, feedback, timeout)
 * into an immutable mode state and returns a new copy built with `with` expressions. When there is
 * no earlier state, each path starts from a fixed empty state. Beacons and incoming frames confirm
 * the return path; outgoing frames and ACKs confirm the forward path. A missing ACK or a timeout
 * makes the stable maximum mode more robust and worsens the quality values. No state is held here:
 * the caller must pass in the previous result so that history builds up.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Lernt aus empfangenen Baken, dekodierten Rahmen, Rückmeldungen und Timeouts den
/// Modusstand einer Nachbarstation für Hin- und Rückweg.
/// </summary>
public static class Fb2NachbarModusLerner
{
    /// <summary>
    /// Übernimmt eine empfangene Link-Bake der Gegenstation. Der aktuelle Modus der Bake gilt als
    /// bestätigter Rückweg; gemeldete und stabile Maximalmodi sowie Fehlerrate und ACK-Zeit
    /// werden aus der Bake übernommen.
    /// </summary>
    public static Fb2NachbarModusStand UebernehmeBake(Fb2NachbarModusStand? bisher, Fb2LinkBake bake, DateTimeOffset jetzt, string quelle)
    {
        var rufzeichen = NormalisiereRufzeichen(bake.Rufzeichen);
        var stand = bisher ?? ErzeugeLeerstand(rufzeichen, quelle);
        // The error rate is clamped to 0..100 before success is derived from it, so 130 becomes
        // 100 with success 0, and -5 becomes 0 with success 100.
        var fehlerrate = Math.Clamp(bake.FehlerrateProzent, 0, 100);
        var erfolg = Math.Clamp(100 - fehlerrate, 0, 100);
        // Unlike frames and ACKs, a beacon overwrites reliability and loss outright, even when
        // they get worse. The ACK time is clamped to 1..60000, so a beacon with 0 yields 1,
        // whereas BegrenzeAckZeit would keep 0.
        return stand with
        {
            Rufzeichen = rufzeichen,
            RueckwegModus = bake.AktuellerModus,
            RueckwegBestaetigtAm = jetzt,
            GemeldeterMaximalModus = bake.ProfilMaximalModus,
            StabilerMaximalModus = bake.StabilerMaximalModus,
            AktuellerEmpfangsModus = bake.AktuellerModus,
            ZuverlaessigkeitProzent = erfolg,
            PaketverlustProzent = fehlerrate,
            AckZeitMs = Math.Clamp(bake.AckZeitMs, 1, 60_000),
            ZuletztGehoert = jetzt,
            SoftwareVersion = BereinigeText(bake.SoftwareVersion),
            Quelle = quelle
        };
    }

    /// <summary>
    /// Trägt einen dekodierten Rahmen in die Historie ein. Eingehende Rahmen belegen den
    /// Rückweg und den aktuellen Empfangsmodus, ausgehende Rahmen den Hinweg.
    /// </summary>
    public static Fb2NachbarModusStand UebernehmeRahmen(
        Fb2NachbarModusStand? bisher,
        string rufzeichen,
        Fb2UebertragungsModus modus,
        bool ausgehend,
        DateTimeOffset jetzt,
        string quelle,
        string softwareVersion = "",
        double? snrDb = null,
        double? frequenzAbweichungHz = null)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen);
        var stand = bisher ?? ErzeugeLeerstand(normalisiert, quelle);
        // The quality estimate depends only on the mode, not on measured values, and both branches
        // below use it.
        var empfangsqualitaet = SchaetzeBestaetigteRahmenqualitaet(modus);
        if (!ausgehend)
        {
            var eingehend = stand with
            {
                Rufzeichen = normalisiert,
                RueckwegModus = modus,
                RueckwegBestaetigtAm = jetzt,
                AktuellerEmpfangsModus = modus,
                // Ein empfangsbestätigter Rahmen verschlechtert einen bereits besseren Stand nicht.
                ZuverlaessigkeitProzent = Math.Max(stand.ZuverlaessigkeitProzent, empfangsqualitaet.Zuverlaessigkeit),
                PaketverlustProzent = Math.Min(stand.PaketverlustProzent, empfangsqualitaet.Paketverlust)
            };
            // The second copy fills in the optional measurements: a null SNR or frequency offset
            // keeps the previous value, and the software version is replaced only when the new one
            // is not blank.
            return eingehend with
            {
                SnrDb = snrDb ?? stand.SnrDb,
                FrequenzAbweichungHz = frequenzAbweichungHz ?? stand.FrequenzAbweichungHz,
                ZuletztGehoert = jetzt,
                SoftwareVersion = string.IsNullOrWhiteSpace(softwareVersion) ? stand.SoftwareVersion : BereinigeText(softwareVersion),
                Quelle = quelle
            };
        }

        // An outgoing frame sets only the forward path. The return path and the current receive
        // mode stay as they were, and quality is again only improved: from 0 %/100 % in an empty
        // state to the estimate, while a better existing value is kept.
        var ausgehender = stand with
        {
            Rufzeichen = normalisiert,
            HinwegModus = modus,
            HinwegBestaetigtAm = jetzt,
            ZuverlaessigkeitProzent = Math.Max(stand.ZuverlaessigkeitProzent, empfangsqualitaet.Zuverlaessigkeit),
            PaketverlustProzent = Math.Min(stand.PaketverlustProzent, empfangsqualitaet.Paketverlust)
        };
        return ausgehender with
        {
            SnrDb = snrDb ?? stand.SnrDb,
            FrequenzAbweichungHz = frequenzAbweichungHz ?? stand.FrequenzAbweichungHz,
            ZuletztGehoert = jetzt,
            SoftwareVersion = string.IsNullOrWhiteSpace(softwareVersion) ? stand.SoftwareVersion : BereinigeText(softwareVersion),
            Quelle = quelle
        };
    }

    /// <summary>
    /// Aktualisiert die Historie aus einer Rückmeldung der Gegenstation. Ein ACK bestätigt den
    /// Hinweg im gesendeten Modus; ohne ACK wird der stabile Maximalmodus eine Stufe robuster
    /// angesetzt und die Qualität verschlechtert.
    /// </summary>
    public static Fb2NachbarModusStand UebernehmeRueckmeldung(
        Fb2NachbarModusStand? bisher,
        string rufzeichen,
        Fb2UebertragungsModus modus,
        bool istAck,
        int ackZeitMs,
        DateTimeOffset jetzt,
        string quelle,
        string softwareVersion = "",
        double? snrDb = null,
        double? frequenzAbweichungHz = null)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen);
        var stand = bisher ?? ErzeugeLeerstand(normalisiert, quelle);
        var empfangsqualitaet = SchaetzeBestaetigteRahmenqualitaet(modus);
        // The version is computed once because both the ACK branch and the no-ACK branch store it.
        var nachbarVersion = string.IsNullOrWhiteSpace(softwareVersion) ? stand.SoftwareVersion : BereinigeText(softwareVersion);
        if (istAck)
        {
            // An ACK sets the stable maximum mode to exactly the sent mode, so it can go up as
            // well as down.
            var ackStand = stand with
            {
                Rufzeichen = normalisiert,
                HinwegModus = modus,
                HinwegBestaetigtAm = jetzt,
                ZuverlaessigkeitProzent = Math.Max(stand.ZuverlaessigkeitProzent, empfangsqualitaet.Zuverlaessigkeit),
                PaketverlustProzent = Math.Min(stand.PaketverlustProzent, empfangsqualitaet.Paketverlust),
                AckZeitMs = BegrenzeAckZeit(ackZeitMs),
                StabilerMaximalModus = modus
            };
            return ackStand with
            {
                SnrDb = snrDb ?? stand.SnrDb,
                FrequenzAbweichungHz = frequenzAbweichungHz ?? stand.FrequenzAbweichungHz,
                ZuletztGehoert = jetzt,
                SoftwareVersion = nachbarVersion,
                Quelle = quelle
            };
        }

        // The degradation starts from the measurement base. A never-heard empty state becomes (76,
        // 20), which gives success 66 and loss max(20, 32) = 32. A state with 90/5 gives 80 and
        // max(20, 17) = 20, so loss never drops below 20.
        var basis = ErmittleMessbasis(stand);
        var erfolg = Math.Clamp(basis.Zuverlaessigkeit - 10, 0, 100);
        var verlust = Math.Clamp(Math.Max(20, basis.Paketverlust + 12), 0, 100);
        // Even without an ACK, the sent mode and the current time are recorded as the forward
        // path. The stable maximum is set one step more robust than the sent mode, not than the
        // old stable value.
        var unbestaetigt = stand with
        {
            Rufzeichen = normalisiert,
            HinwegModus = modus,
            HinwegBestaetigtAm = jetzt,
            StabilerMaximalModus = Fb2ModusKatalog.NaechstRobuster(modus, 1),
            ZuverlaessigkeitProzent = erfolg,
            PaketverlustProzent = verlust,
            AckZeitMs = BegrenzeAckZeit(ackZeitMs)
        };
        return unbestaetigt with
        {
            SnrDb = snrDb ?? stand.SnrDb,
            FrequenzAbweichungHz = frequenzAbweichungHz ?? stand.FrequenzAbweichungHz,
            ZuletztGehoert = jetzt,
            SoftwareVersion = nachbarVersion,
            Quelle = quelle
        };
    }

    /// <summary>
    /// Ein Timeout bestätigt keinen Hinweg: Erfolgswert und Paketverlust werden verschlechtert und
    /// der stabile Maximalmodus zwei Stufen robuster angesetzt. Ein früherer Bestätigungszeitpunkt
    /// des Hinwegs bleibt erhalten.
    /// </summary>
    public static Fb2NachbarModusStand UebernehmeTimeout(
        Fb2NachbarModusStand? bisher,
        string rufzeichen,
        Fb2UebertragungsModus modus,
        DateTimeOffset jetzt,
        string quelle)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen);
        var stand = bisher ?? ErzeugeLeerstand(normalisiert, quelle);
        var basis = ErmittleMessbasis(stand);
        // A timeout penalises harder than a missing ACK. From the neutral base 76/20 it gives
        // success 60 and loss max(35, 38) = 38, and from 50/40 it gives 34 and 58.
        var erfolg = Math.Clamp(basis.Zuverlaessigkeit - 16, 0, 100);
        var verlust = Math.Clamp(Math.Max(35, basis.Paketverlust + 18), 0, 100);
        // The forward path fields are copied back unchanged, and SNR, frequency offset and
        // software version are not touched. Because ZuletztGehoert is set, the next degradation no
        // longer uses the neutral base: after 60/38, a second timeout gives 44/56.
        return stand with
        {
            Rufzeichen = normalisiert,
            HinwegModus = stand.HinwegModus,
            HinwegBestaetigtAm = stand.HinwegBestaetigtAm,
            StabilerMaximalModus = Fb2ModusKatalog.NaechstRobuster(modus, 2),
            ZuverlaessigkeitProzent = erfolg,
            PaketverlustProzent = verlust,
            ZuletztGehoert = jetzt,
            Quelle = quelle
        };
    }

    /// <summary>Liefert den zuletzt eingetragenen Hinwegmodus.</summary>
    public static Fb2UebertragungsModus? ErmittleBestaetigtenHinweg(Fb2NachbarModusStand? stand) => stand?.HinwegModus;

    /// <summary>
    /// The exact values 0 % reliability, 100 % loss and a null ZuletztGehoert are what
    /// ErmittleMessbasis recognises as a fresh state. The ACK time 0 stands for no measurement.
    /// </summary>
    static Fb2NachbarModusStand ErzeugeLeerstand(string rufzeichen, string quelle)
        => new(
            Rufzeichen: rufzeichen,
            RueckwegModus: null,
            RueckwegBestaetigtAm: null,
            HinwegModus: null,
            HinwegBestaetigtAm: null,
            GemeldeterMaximalModus: null,
            StabilerMaximalModus: null,
            AktuellerEmpfangsModus: null,
            ZuverlaessigkeitProzent: 0,
            PaketverlustProzent: 100,
            AckZeitMs: 0,
            SnrDb: null,
            FrequenzAbweichungHz: null,
            ZuletztGehoert: null,
            SoftwareVersion: string.Empty,
            Quelle: quelle);

    /// <summary>
    /// If normalisation yields null or only whitespace, the fixed callsign "UNBEKANNT" is used, so
    /// every state gets a non-empty callsign.
    /// </summary>
    static string NormalisiereRufzeichen(string? rufzeichen)
    {
        var normalisiert = StationsProfilPruefung.NormalisiereRufzeichen(rufzeichen);
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }

    /// <summary>
    /// Splitting with a null separator splits on every whitespace character, so runs collapse to
    /// single spaces: "  1.2   beta " becomes "1.2 beta". Null or blank input becomes an empty
    /// string.
    /// </summary>
    static string BereinigeText(string? text)
        => string.IsNullOrWhiteSpace(text) ? string.Empty : string.Join(" ", text.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// Values of zero or below stay 0 (no time measured), and everything else is clamped to
    /// 1..60000, so 90000 becomes 60000.
    /// </summary>
    static int BegrenzeAckZeit(int ackZeitMs) => ackZeitMs <= 0 ? 0 : Math.Clamp(ackZeitMs, 1, 60_000);

    // Ein noch nie gehörter leerer Stand (0 % Zuverlässigkeit, 100 % Verlust) gilt als frischer
    // Ausgangspunkt und wird mit einer neutralen Messbasis bewertet.
    static (int Zuverlaessigkeit, int Paketverlust) ErmittleMessbasis(Fb2NachbarModusStand stand)
        => stand.ZuletztGehoert is null && stand.ZuverlaessigkeitProzent == 0 && stand.PaketverlustProzent >= 100
            ? (76, 20)
            : (stand.ZuverlaessigkeitProzent, stand.PaketverlustProzent);

    /// <summary>
    /// A confirmed frame is rated slightly better than the mode's rated limits: 6 points above the
    /// required reliability and 2 points below the allowed loss, both clamped to 0..100. For
    /// example, required 80 and maximum loss 10 give (86, 8).
    /// </summary>
    static (int Zuverlaessigkeit, int Paketverlust) SchaetzeBestaetigteRahmenqualitaet(Fb2UebertragungsModus modus)
    {
        var bewertung = Fb2ModusLeistungsbewertung.Bewerte(modus, 1, 100, 0);
        return (
            Math.Clamp(bewertung.ErforderlicheZuverlaessigkeitProzent + 6, 0, 100),
            Math.Clamp(bewertung.MaximalerPaketverlustProzent - 2, 0, 100));
    }
}

/// <summary>
/// Ergebnis einer Produktivnachweis-Vorschau mit Modus- und Stationsnachweis.
/// </summary>
public sealed record Fb2ProduktivnachweisVorschlag(
    bool IstGueltig,
    Fb2ModusProduktivNachweis? Nachweis,
    Fb2StationsProduktivNachweis? StationsNachweis,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>Vorsichtiger Nachweis der Stations-Basis eines produktiven Nachbarmodus.</summary>
public sealed record Fb2StationsProduktivNachweis(
    string EigeneStation,
    string Gegenstation,
    string Richtung,
    Fb2UebertragungsModus Modus,
    bool DirektQsoBestaetigt,
    bool MeshHopBestaetigt,
    bool FeldnachweisVorhanden,
    double? SnrDb,
    double? FrequenzAbweichungHz,
    int PaketverlustProzent,
    int AckZeitMs,
    DateTimeOffset ErfasstAm,
    string Quelle);
