/*
 * Decides whether a two-way mode probe with a neighbour station may be queued, while beacons
 * always stay in robust 2-FSK. It also rehearses that probe and its answer through the real
 * payload codec, frame codec and mode learner. Bewerte derives the probe, answer and highest
 * shared mode, the answer timeout and the next allowed check, then applies its gates in a fixed
 * order. PruefePraxis builds on that decision by encoding and decoding both control frames and
 * collecting pass/fail points. PruefeBakeUndModusKopplung turns the result into seven numbered
 * acceptance points. All members are static, no state is shared between calls, and nothing is
 * transmitted.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Plant die bidirektionale Modusaushandlung getrennt von robusten 2-FSK-Baken.
/// Die Methode sendet nichts und verwaltet keine Zeitzähler; sie liefert nur eine testbare Entscheidung.
/// </summary>
public static class Fb2NachbarModusAushandlung
{
    /// <summary>Feste Bakenmodulation unabhängig vom verfügbaren Profil.</summary>
    public static readonly Fb2UebertragungsModus BakeModus = Fb2UebertragungsModus.ZweiFskRobust;

    /// <summary>Bewertet Profil, Kanal, Drosselung und schnellsten gemeinsamen Testmodus.</summary>
    public static Fb2NachbarModusAushandlungsEntscheidung Bewerte(Fb2NachbarModusAushandlungsLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // The ceiling for every later choice: the probe and answer modes are never picked faster
        // than this shared maximum.
        var hoechsterModus = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            lage.EigenerProfilMaximalModus,
            lage.GemeldeterProfilMaximalModus);
        // Steps one mode above the neighbour's currently reported mode rather than jumping
        // straight to the shared maximum.
        var probeModus = WaehleSparsameProbe(lage.GemeldeterAktuellerModus, hoechsterModus);
        // Counts from the last negotiation if there was one, otherwise from now; the allowed
        // branch below recomputes it from now.
        var naechstePruefung = BerechneNaechstePruefung(lage);
        var probeName = Fb2ModusKatalog.Hole(probeModus).AnzeigeName;
        // Reuses a confirmed return path only if it does not exceed the shared maximum; otherwise
        // the first answer falls back to the beacon mode.
        var antwortModus = WaehleAntwortModus(lage.BestaetigterRueckwegModus, hoechsterModus);
        var antwortTimeout = BerechneAntwortTimeout(lage.HopAnzahl);
        var maxName = Fb2ModusKatalog.Hole(hoechsterModus).AnzeigeName;

        // The gates run in a fixed order: already queued, channel busy, listening window open,
        // throttled. When several apply, the earliest one supplies the status text. Every refusing
        // branch returns the same computed modes and timeout; only the texts differ.
        if (lage.BereitsInWarteschlange)
        {
            return new(
                false,
                BakeModus,
                probeModus,
                antwortModus,
                hoechsterModus,
                antwortTimeout,
                naechstePruefung,
                "FB2-Nachbarmodus: Probe wartet bereits",
                $"Bake bleibt 2-FSK; für {Normalisiere(lage.NachbarStation)} ist bereits eine bidirektionale Modusprobe in der Warteschlange.",
                "Bestehende Probe erst senden und Rückmeldung abwarten.");
        }

        if (!lage.KanalFrei)
        {
            return new(
                false,
                BakeModus,
                probeModus,
                antwortModus,
                hoechsterModus,
                antwortTimeout,
                naechstePruefung,
                "FB2-Nachbarmodus: Kanal belegt",
                $"Bake bleibt 2-FSK; Modusprobe {probeName} wird erst nach freiem Kanal geplant.",
                "Weiter hören, keine zusätzliche Aussendung einplanen.");
        }

        if (!lage.Fb1HorchfensterBereit)
        {
            return new(
                false,
                BakeModus,
                probeModus,
                antwortModus,
                hoechsterModus,
                antwortTimeout,
                naechstePruefung,
                "FB2-Nachbarmodus: Horchfenster offen",
                $"Bake bleibt 2-FSK; vor einer Probe {probeName} wird weiter auf FB1-/FB2-Signale gehört.",
                "Horchfenster abschließen, danach sparsam erneut prüfen.");
        }

        // The null check matters: without a previous negotiation, naechstePruefung is now plus at
        // least one minute, so a first probe would otherwise always be throttled.
        if (lage.LetzteAushandlung is { } letzte && lage.Jetzt < naechstePruefung)
        {
            // Always positive here; minutes are rounded up, so 90 s remaining is shown as 2 min.
            var restZeit = naechstePruefung - lage.Jetzt;
            return new(
                false,
                BakeModus,
                probeModus,
                antwortModus,
                hoechsterModus,
                antwortTimeout,
                naechstePruefung,
                "FB2-Nachbarmodus: gedrosselt",
                $"Bake bleibt 2-FSK; letzte Probe mit {Normalisiere(lage.NachbarStation)} war um {letzte.ToLocalTime():HH:mm:ss}. Nächste Prüfung in ca. {Math.Ceiling(restZeit.TotalMinutes)} min.",
                "Keine zusätzliche Aussendung; vorhandene Linkdaten weiter verwenden.");
        }

        // The probe is allowed. The next check is recomputed as if the negotiation happened now,
        // so the returned time starts the throttle from this moment.
        return new(
            true,
            BakeModus,
            probeModus,
            antwortModus,
            hoechsterModus,
            antwortTimeout,
            BerechneNaechstePruefung(lage with { LetzteAushandlung = lage.Jetzt }),
            "FB2-Nachbarmodus: Probe einplanen",
            $"Bake bleibt 2-FSK; danach wird {probeName} bis maximal {maxName} direkt getestet. Die erste Antwort nutzt {Fb2ModusKatalog.Hole(antwortModus).AnzeigeName}; Timeout {antwortTimeout.TotalSeconds:0} s.",
            "Kompakte Modusprobe in die Warteschlange legen und Antwort der Nachbarstation auswerten.");
    }

    /// <summary>
    /// Baut testweise den echten Steuerrahmen und wertet ihn über die produktive Empfangskette aus.
    /// Die Station bleibt in 2-FSK; bestätigt wird erst eine vollständige bidirektionale Modusantwort.
    /// </summary>
    public static Fb2NachbarModusPraxisErgebnis PruefePraxis(
        Fb2NachbarModusAushandlungsLage lage,
        string softwareVersion)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // The point list below starts with the decision itself. A refused probe therefore makes
        // the second point false and can never lead to a release.
        var entscheidung = Bewerte(lage);
        var punkte = new List<Fb2NachbarModusPraxisPunkt>
        {
            Punkt(
                "Bake bleibt 2-FSK",
                entscheidung.BakeModus == BakeModus,
                $"Bake-Modus ist {Fb2ModusKatalog.Hole(entscheidung.BakeModus).AnzeigeName}."),
            Punkt(
                "Probe darf geplant werden",
                entscheidung.SollProbeEinplanen,
                entscheidung.NaechsteAktion)
        };

        // The early result carries empty texts, no frames, no learner states, and the beacon mode
        // as the payload mode, so callers can test for null frames.
        if (!entscheidung.SollProbeEinplanen)
        {
            return ErzeugePraxisErgebnis(
                false,
                entscheidung,
                "",
                "",
                null,
                null,
                null,
                null,
                BakeModus,
                punkte,
                entscheidung.Status,
                entscheidung.Detail + " Keine Nutzmodusfreigabe ohne bestätigte Antwort.",
                "Keine zusätzliche Aussendung; später erneut nach 2-FSK-Bake prüfen.");
        }

        // The same cleaned version goes into both the request and the answer, which keeps
        // acceptance point 05 comparable.
        var version = BereinigeText(softwareVersion);
        var egoStation = Normalisiere(lage.EigeneStation);
        var nachbarStation = Normalisiere(lage.NachbarStation);
        // The request payload carries the beacon, probe, answer and highest shared mode plus the
        // version. It is then wrapped in a control frame sent in the probe mode from the own
        // station to the neighbour.
        var probeText = Fb2NachbarModusNutzdatenCodec.Kodiere(
            Fb2NachbarModusNutzdatenArt.Anfrage,
            entscheidung.BakeModus,
            entscheidung.ProbeModus,
            entscheidung.AntwortModus,
            entscheidung.HoechsterGemeinsamerModus,
            version);
        var probeRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            entscheidung.ProbeModus,
            1,
            egoStation,
            nachbarStation,
            Encoding.UTF8.GetBytes(probeText));

        // Decodes the text that was just encoded, so a codec mismatch shows up as a failed point
        // instead of going unnoticed. probeFehler is overwritten by the frame check only when
        // decoding succeeded.
        var probeNutzdatenVorhanden = Fb2NachbarModusNutzdatenCodec.VersucheDekodieren(
            probeText,
            out var probe,
            out var probeFehler);
        var probeRahmengeprueft = probeNutzdatenVorhanden
            && probe is not null
            && Fb2NachbarModusNutzdatenCodec.PasstZumRahmen(probeRahmen, probe, out probeFehler);
        // Starts the learner from no prior state and records the decoded probe mode as a received
        // frame one second after Jetzt. It stays null when the payload could not be decoded.
        var egoSiehtNachbar = probeNutzdatenVorhanden && probe is not null
            ? Fb2NachbarModusLerner.UebernehmeRahmen(
                null,
                egoStation,
                probe.ProbeModus,
                ausgehend: false,
                lage.Jetzt.AddSeconds(1),
                "FB2-Modusprobe RX",
                probe.SoftwareVersion)
            : null;

        // Compares the decoded fields against the decision so that a round trip which silently
        // changes a mode fails this point.
        punkte.Add(Punkt(
            "Probe-Nutzdaten gültig",
            probeNutzdatenVorhanden
                && probe is not null
                && probe.Art == Fb2NachbarModusNutzdatenArt.Anfrage
                && probe.BakeModus == BakeModus
                && probe.ProbeModus == entscheidung.ProbeModus
                && probe.AntwortModus == entscheidung.AntwortModus,
            probeNutzdatenVorhanden
                ? "Modusprobe enthält Bake, Probe, Antwortmodus, Maximalmodus und Version."
                : probeFehler));
        punkte.Add(Punkt(
            "Probe-Rahmen passt",
            probeRahmengeprueft,
            probeRahmengeprueft
                ? $"Steuerrahmen läuft in {Fb2ModusKatalog.Hole(probeRahmen.Kopf.Modus).AnzeigeName}."
                : probeFehler));

        // The answer payload uses the same modes and version as the request; only its kind
        // differs.
        var antwortText = Fb2NachbarModusNutzdatenCodec.Kodiere(
            Fb2NachbarModusNutzdatenArt.Antwort,
            entscheidung.BakeModus,
            entscheidung.ProbeModus,
            entscheidung.AntwortModus,
            entscheidung.HoechsterGemeinsamerModus,
            version);
        // The answer frame runs in the answer mode and reverses the station order compared with
        // the probe frame.
        var antwortRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            entscheidung.AntwortModus,
            2,
            nachbarStation,
            egoStation,
            Encoding.UTF8.GetBytes(antwortText));

        // The answer is decoded the same way as the probe, with its own error text that the frame
        // check may overwrite.
        var antwortNutzdatenVorhanden = Fb2NachbarModusNutzdatenCodec.VersucheDekodieren(
            antwortText,
            out var antwort,
            out var antwortFehler);
        var antwortRahmengeprueft = antwortNutzdatenVorhanden
            && antwort is not null
            && Fb2NachbarModusNutzdatenCodec.PasstZumRahmen(antwortRahmen, antwort, out antwortFehler);
        // The first learner call records the answer mode as received, two seconds after Jetzt, so
        // it is timestamped after the probe.
        var nachbarSiehtEgoVorAntwort = antwortNutzdatenVorhanden && antwort is not null
            ? Fb2NachbarModusLerner.UebernehmeRahmen(
                null,
                nachbarStation,
                antwort.AntwortModus,
                ausgehend: false,
                lage.Jetzt.AddSeconds(2),
                "FB2-Modusantwort RX",
                antwort.SoftwareVersion)
            : null;
        // The second learner call builds on the state from the first call, marked as outgoing.
        // The direction split depends on both calls running in this order.
        var nachbarSiehtEgo = nachbarSiehtEgoVorAntwort is not null && antwort is not null
            ? Fb2NachbarModusLerner.UebernehmeRahmen(
                nachbarSiehtEgoVorAntwort,
                nachbarStation,
                antwort.ProbeModus,
                ausgehend: true,
                lage.Jetzt.AddSeconds(2),
                "FB2-Modusantwort bestätigt",
                antwort.SoftwareVersion)
            : nachbarSiehtEgoVorAntwort;
        // Falls back to the beacon mode when the learner reports no confirmed forward path, for
        // example when decoding failed and the state is null.
        var nachbarHinweg = Fb2NachbarModusLerner.ErmittleBestaetigtenHinweg(nachbarSiehtEgo) ?? BakeModus;
        // The null-conditional makes the whole condition false when a state is missing.
        // Short-circuiting means nachbarSiehtEgo is only dereferenced once the first comparison
        // has succeeded.
        var hinwegGelernt = nachbarSiehtEgo?.HinwegModus == entscheidung.ProbeModus
            && nachbarSiehtEgo.RueckwegModus == entscheidung.AntwortModus
            && egoSiehtNachbar?.RueckwegModus == entscheidung.ProbeModus;
        // Payloads may only use the learned forward path. If it fell back to the beacon mode, the
        // last point below fails unless the probe mode itself was the beacon mode.
        var nutzmodus = nachbarHinweg;

        punkte.Add(Punkt(
            "Antwort-Nutzdaten gültig",
            antwortNutzdatenVorhanden
                && antwort is not null
                && antwort.Art == Fb2NachbarModusNutzdatenArt.Antwort
                && antwort.BakeModus == BakeModus
                && antwort.ProbeModus == entscheidung.ProbeModus
                && antwort.AntwortModus == entscheidung.AntwortModus,
            antwortNutzdatenVorhanden
                ? "Modusantwort bestätigt Probe- und Antwortmodus."
                : antwortFehler));
        punkte.Add(Punkt(
            "Antwort-Rahmen passt",
            antwortRahmengeprueft,
            antwortRahmengeprueft
                ? $"Antwort-Steuerrahmen läuft in {Fb2ModusKatalog.Hole(antwortRahmen.Kopf.Modus).AnzeigeName}."
                : antwortFehler));
        punkte.Add(Punkt(
            "Richtungen getrennt gelernt",
            hinwegGelernt,
            hinwegGelernt
                ? "Hinweg ist im Testmodus bestätigt; Rückweg ist im Antwortmodus bestätigt."
                : "Ohne passende Antwort bleibt der Nutzmodus gesperrt."));
        punkte.Add(Punkt(
            "Nutzpakete verwenden bestätigten Modus",
            nutzmodus == entscheidung.ProbeModus,
            $"Nutzpaketmodus wäre {Fb2ModusKatalog.Hole(nutzmodus).AnzeigeName}."));

        // Release requires every point, including the two added before the early return, so one
        // false check blocks the faster payload mode.
        var freigegeben = punkte.All(punkt => punkt.Erfuellt);
        return ErzeugePraxisErgebnis(
            freigegeben,
            entscheidung,
            probeText,
            antwortText,
            probeRahmen,
            antwortRahmen,
            egoSiehtNachbar,
            nachbarSiehtEgo,
            nutzmodus,
            punkte,
            freigegeben
                ? $"FB2-Nachbarmodus: {Fb2ModusKatalog.Hole(nutzmodus).AnzeigeName} praktisch freigegeben."
                : "FB2-Nachbarmodus: Praxisfreigabe unvollständig.",
            freigegeben
                ? $"{nachbarStation} ist für den Hinweg bestätigt; Baken und erste Antworten bleiben robust, Nutzpakete verwenden {Fb2ModusKatalog.Hole(nutzmodus).AnzeigeName}."
                : "Mindestens ein Abschnitt der Modusprobe ist nicht bestätigt.",
            freigegeben
                ? "Bestätigten Hinweg für Nutzpakete verwenden und weiter adaptiv überwachen."
                : "Keine höhere Nutzgeschwindigkeit freigeben, bis Probe und Antwort vollständig bestätigt sind.");
    }

    /// <summary>
    /// Prüft Bake und optionalen Ziel-Modus als ein nachweisbares Produktverhalten.
    /// Der erwartete Ziel-Modus ist standardmäßig 16-MFSK.
    /// </summary>
    public static Fb2NachbarModusKopplungsAbnahme PruefeBakeUndModusKopplung(
        Fb2NachbarModusAushandlungsLage lage,
        string softwareVersion,
        Fb2UebertragungsModus erwarteterNutzmodus = Fb2UebertragungsModus.SechzehnMfsk)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // Everything below is derived from this single rehearsal; no additional frames are built.
        var praxis = PruefePraxis(lage, softwareVersion);
        var erwarteterName = Fb2ModusKatalog.Hole(erwarteterNutzmodus).AnzeigeName;

        // Points are numbered 01 to 07 and each becomes either OK or Sperre. Point 02 rechecks the
        // raw channel and window flags alongside the decision. Point 03 fails when no probe frame
        // exists. Point 05 relies on both encoded texts containing "V=" followed by the cleaned
        // version, so the early-return path with empty texts fails it. Point 07 uses the unclamped
        // minimum interval: a value of 0 fails it even though the schedule itself clamps to one
        // minute.
        var punkte = new[]
        {
            KopplungsPunkt(
                "01",
                "Bake robust",
                praxis.Entscheidung.BakeModus == BakeModus,
                $"Bake läuft in {Fb2ModusKatalog.Hole(praxis.Entscheidung.BakeModus).AnzeigeName}.",
                "Mesh-Baken immer in 2-FSK robust lassen."),
            KopplungsPunkt(
                "02",
                "Probe nach freiem Kanal",
                praxis.Entscheidung.SollProbeEinplanen && lage.KanalFrei && lage.Fb1HorchfensterBereit,
                praxis.Entscheidung.Detail,
                "Nach der Bake nur bei freiem Kanal und abgeschlossenem Horchfenster eine Probe planen."),
            KopplungsPunkt(
                "03",
                "Probe bis Zielmodus",
                praxis.ProbeRahmen?.Kopf.Modus == erwarteterNutzmodus && praxis.Entscheidung.ProbeModus == erwarteterNutzmodus,
                praxis.ProbeRahmen is null
                    ? "Keine Probe erzeugt."
                    : $"Probe läuft in {Fb2ModusKatalog.Hole(praxis.ProbeRahmen.Kopf.Modus).AnzeigeName}.",
                $"Probe gezielt bis {erwarteterName} durchführen."),
            KopplungsPunkt(
                "04",
                "Antwort bestätigt",
                praxis.AntwortRahmen?.Kopf.Modus == praxis.Entscheidung.AntwortModus
                    && praxis.EigeneStationSiehtNachbar?.HinwegModus == erwarteterNutzmodus
                    && praxis.EigeneStationSiehtNachbar.RueckwegModus == praxis.Entscheidung.AntwortModus,
                praxis.AntwortRahmen is null
                    ? "Keine Antwort erzeugt."
                    : $"Antwort läuft in {Fb2ModusKatalog.Hole(praxis.AntwortRahmen.Kopf.Modus).AnzeigeName}; Hinweg bestätigt {erwarteterName}.",
                "Schnelleren Hinweg erst nach bestätigter Antwort übernehmen; Rückweg separat aushandeln."),
            KopplungsPunkt(
                "05",
                "Version mitgeführt",
                praxis.ProbeText.Contains("V=" + BereinigeText(softwareVersion), StringComparison.Ordinal)
                    && praxis.AntwortText.Contains("V=" + BereinigeText(softwareVersion), StringComparison.Ordinal),
                $"Probe und Antwort melden Softwareversion {BereinigeText(softwareVersion)}.",
                "Softwareversion in Kurzpaketen weiter mitsenden."),
            KopplungsPunkt(
                "06",
                "Nutzmodus freigegeben",
                praxis.IstFreigegeben && praxis.NutzpaketModus == erwarteterNutzmodus,
                $"Nutzpaketmodus: {Fb2ModusKatalog.Hole(praxis.NutzpaketModus).AnzeigeName}.",
                "Nutzpakete erst nach vollständiger Probe/Antwort mit dem schnellen Modus senden."),
            KopplungsPunkt(
                "07",
                "Frequenzschonung",
                praxis.Entscheidung.NaechstePruefung > lage.Jetzt && lage.MindestAbstandMinuten >= 1,
                $"Nächste Prüfung frühestens {praxis.Entscheidung.NaechstePruefung:O}; Mindestabstand {lage.MindestAbstandMinuten} min.",
                "Modusproben drosseln und nicht bei jeder Bake senden.")
        };

        // The first blocked point in numeric order decides the status and the next action; the
        // test passes only when no point is blocked.
        var erstePunkteSperre = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var bestanden = erstePunkteSperre is null;
        var status = erstePunkteSperre is null
            ? $"FB2-Bake-/Modus-Kopplung bis {erwarteterName} bestanden."
            : $"FB2-Bake-/Modus-Kopplung gesperrt: {erstePunkteSperre.Bereich}.";
        // For example, five OK points out of seven give "5/7".
        var ergebnis =
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Kopplungspunkte bestanden. " +
            $"{lage.EigeneStation} ↔ {lage.NachbarStation}.";
        var naechsteAktion = erstePunkteSperre?.NaechsteAktion
            ?? "Baken weiter in 2-FSK senden, bestätigten Nutzmodus für Datenpakete verwenden und Linkqualität überwachen.";
        return new Fb2NachbarModusKopplungsAbnahme(bestanden, status, ergebnis, naechsteAktion, praxis, punkte);
    }

    private static Fb2UebertragungsModus WaehleSparsameProbe(
        Fb2UebertragungsModus aktuellerModus,
        Fb2UebertragungsModus maximalerModus)
    {
        // Candidates are all catalogue modes whose raw bitrate does not exceed the maximum's,
        // sorted ascending; the maximum itself is included.
        var maximalRate = Fb2ModusKatalog.Hole(maximalerModus).RohbitrateBitProSekunde;
        var kandidaten = Fb2ModusKatalog.Alle
            .Where(definition => definition.RohbitrateBitProSekunde <= maximalRate)
            .OrderBy(definition => definition.RohbitrateBitProSekunde)
            .Select(definition => definition.Modus)
            .ToArray();

        // Falls back to the beacon mode when the catalogue offers no mode at or below the
        // maximum's rate.
        if (kandidaten.Length == 0)
        {
            return BakeModus;
        }

        // A current mode missing from the candidates, for example one faster than the maximum,
        // restarts the probe at the slowest candidate.
        var index = Array.FindIndex(kandidaten, modus => modus == aktuellerModus);
        if (index < 0)
        {
            return kandidaten[0];
        }

        // Moves one step up but stays on the last candidate. With candidate rates 50, 100 and 300,
        // a current mode at 100 probes 300, and a current mode at 300 probes 300 again.
        return kandidaten[Math.Min(kandidaten.Length - 1, index + 1)];
    }

    private static DateTimeOffset BerechneNaechstePruefung(Fb2NachbarModusAushandlungsLage lage)
    {
        // The interval is clamped to 1 to 120 minutes and the random offset to 0 to 600 seconds. A
        // minimum interval of 0 with an offset of 900 gives the last time plus 1 minute plus 600
        // seconds, which is 11 minutes.
        var abstand = TimeSpan.FromMinutes(Math.Clamp(lage.MindestAbstandMinuten, 1, 120));
        var versatz = TimeSpan.FromSeconds(Math.Clamp(lage.ZufallsversatzSekunden, 0, 600));
        var basis = lage.LetzteAushandlung ?? lage.Jetzt;
        return basis + abstand + versatz;
    }

    private static Fb2UebertragungsModus WaehleAntwortModus(
        Fb2UebertragungsModus? bestaetigterRueckweg,
        Fb2UebertragungsModus maximalerModus)
    {
        // A confirmed return path exactly as fast as the maximum is still accepted; only a faster
        // one is rejected.
        if (bestaetigterRueckweg is { } rueckweg &&
            !Fb2ModusKatalog.IstSchnellerAls(rueckweg, maximalerModus))
        {
            return rueckweg;
        }

        return BakeModus;
    }

    private static TimeSpan BerechneAntwortTimeout(int hopAnzahl)
    {
        // The hop count is clamped to 1 to 6, giving 15 to 40 seconds. For example, 3 hops give 15
        // + 2 × 5 = 25 s, 0 hops give 15 s, and 10 hops give 40 s.
        var hops = Math.Clamp(hopAnzahl, 1, 6);
        return TimeSpan.FromSeconds(Math.Clamp(15 + ((hops - 1) * 5), 15, 60));
    }

    private static string Normalisiere(string rufzeichen)
    {
        // A null, empty or blank callsign becomes "UNBEKANNT"; others are trimmed and upper-cased
        // with invariant culture, so " dl1abc " becomes "DL1ABC".
        var normalisiert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }

    private static Fb2NachbarModusPraxisPunkt Punkt(string name, bool erfuellt, string detail)
        => new(name, erfuellt, detail);

    /// <summary>
    /// The status strings "OK" and "Sperre" are matched literally by PruefeBakeUndModusKopplung, so
    /// they must stay in sync. A passed point replaces the given action with a fixed no-action
    /// text.
    /// </summary>
    private static Fb2NachbarModusKopplungsPunkt KopplungsPunkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
        => new(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);

    /// <summary>
    /// The point list is copied with ToArray, so the result does not share the mutable list built
    /// by the caller.
    /// </summary>
    private static Fb2NachbarModusPraxisErgebnis ErzeugePraxisErgebnis(
        bool istFreigegeben,
        Fb2NachbarModusAushandlungsEntscheidung entscheidung,
        string probeText,
        string antwortText,
        Fb2Rahmen? probeRahmen,
        Fb2Rahmen? antwortRahmen,
        Fb2NachbarModusStand? nachbarSiehtEigeneStation,
        Fb2NachbarModusStand? eigeneStationSiehtNachbar,
        Fb2UebertragungsModus nutzpaketModus,
        IReadOnlyCollection<Fb2NachbarModusPraxisPunkt> punkte,
        string status,
        string detail,
        string naechsteAktion)
        => new(
            istFreigegeben,
            entscheidung,
            probeText,
            antwortText,
            probeRahmen,
            antwortRahmen,
            nachbarSiehtEigeneStation,
            eigeneStationSiehtNachbar,
            nutzpaketModus,
            punkte.ToArray(),
            status,
            detail,
            naechsteAktion);

    /// <summary>
    /// A null separator splits on whitespace; empty entries are dropped and the rest are joined
    /// with single spaces, so "  1.2   beta " becomes "1.2 beta". Null or blank input becomes an
    /// empty string.
    /// </summary>
    private static string BereinigeText(string text)
        => string.IsNullOrWhiteSpace(text)
            ? ""
            : string.Join(" ", text.Trim().Split((char[])null!, StringSplitOptions.RemoveEmptyEntries));
}
