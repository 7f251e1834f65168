/*
 * Turns the results of earlier beta checks into start decisions, timestamped protocol records and
 * feldtest report sections for the first practical multi-station radio trial. ErzeugePraxisstart
 * rates hardware, channel watch, field team, work point and export package as a list of check
 * points. ErzeugePraxisstartProtokoll stamps that result with testleitung and stations.
 * ErzeugeEchterVersuchVorbereitung then builds on the confirmed protocol to decide whether the
 * real trial may begin. In each builder, status, counts and the next action come from the check
 * points, so the order of the check points decides which open problem is reported first.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    public static FunkbrueckeBetaPraxisstart ErzeugePraxisstart(
        FunkbrueckeBetaV090Startkandidat startkandidat,
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe,
        FunkbrueckeBetaFeldteamCheckliste feldteam,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung)
    {
        // The four technical entries are looked up by area name; an entry that cannot be found
        // gives null, and the null-coalescing defaults below then rate that area "Warnung" with a
        // placeholder finding.
        var catPtt = FindeTechnischeStartfreigabe(technischeStartfreigabe, "CAT/PTT");
        var audioRx = FindeTechnischeStartfreigabe(technischeStartfreigabe, "Audio/RX");
        var kanalpruefung = FindeTechnischeStartfreigabe(technischeStartfreigabe, "Kanalprüfung");
        var horchfenster = FindeTechnischeStartfreigabe(technischeStartfreigabe, "FB1-Horchfenster");
        // The channel point merges two entries: a missing Kanalprüfung or FB1-Horchfenster entry
        // counts as "Warnung" before both statuses are combined through StrengsterStatus.
        var kanalStatus = StrengsterStatus(kanalpruefung?.Status ?? "Warnung", horchfenster?.Status ?? "Warnung");
        // A work point without start release is rated "Warnung" here.
        // ErzeugeEchterVersuchVorbereitung rates the same case "Sperre".
        var arbeitspunktStatus = arbeitspunkt.StartFreigegeben ? StatusAusText(arbeitspunkt.Status) : "Warnung";
        // A field team not marked startklar keeps its own status but has it combined with
        // "Sperre", so an unready team cannot pass this point on its own reported status.
        var feldteamStatus = feldteam.FeldteamStartklar
            ? feldteam.Status
            : StrengsterStatus(feldteam.Status, "Sperre");
        // The array order sets priority: wichtigsterPunkt below takes the first blocked point in
        // this order, and only if none is blocked the first warning.
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "v0.9.0-Startkandidat",
                startkandidat.Status,
                startkandidat.Entscheidung,
                "Die letzte Beta-Ampel muss vor dem praktischen Start nachvollziehbar sein.",
                startkandidat.StartkandidatBereit
                    ? "Startkandidat im Feldprotokoll als Ausgangspunkt nennen."
                    : startkandidat.NaechsteAktion),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "CAT/PTT-Hardware",
                catPtt?.Status ?? "Warnung",
                catPtt?.Befund ?? "CAT/PTT wurde nicht separat geprüft.",
                "FT-991A muss erreichbar sein, PTT muss aus sein und echte PTT darf nur bewusst aktiviert werden.",
                catPtt?.Status == "OK"
                    ? "CAT/PTT-Wert direkt vor dem ersten TX erneut ansehen."
                    : catPtt?.NaechsteAktion ?? "CAT/PTT-Prüfung nachholen."),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "Audio/RX-Hardware",
                audioRx?.Status ?? "Warnung",
                audioRx?.Befund ?? "Audio/RX wurde nicht separat geprüft.",
                "Audioeingang, Audioausgang, Live-RX und FB1-Demodulation müssen praktisch verwendbar sein.",
                audioRx?.Status == "OK"
                    ? "Audio/RX-Lage mit kurzem Empfangscheck bestätigen."
                    : audioRx?.NaechsteAktion ?? "Audio/RX-Prüfung nachholen."),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "Kanalwächter/FB1-Horchfenster",
                kanalStatus,
                $"{kanalpruefung?.Befund ?? "Kanalprüfung nicht separat belegt."} {horchfenster?.Befund ?? "FB1-Horchfenster nicht separat belegt."}",
                "Vor jeder Aussendung muss der Kanal frei sein; nur ein gültiger FB1-Rahmen blockiert, nicht der RX-Pegel allein.",
                kanalStatus == "OK"
                    ? "Direkt vor jedem TX Horchfenster abwarten."
                    : $"{kanalpruefung?.NaechsteAktion ?? "Kanalprüfung prüfen."} {horchfenster?.NaechsteAktion ?? "FB1-Horchfenster prüfen."}"),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "Feldteam und Funkdaten",
                feldteamStatus,
                feldteam.Kurzfassung,
                "Rollen, Frequenz, Standort, Antenne, Testfreigabe und echte Funknachweise müssen im Feldteam abgestimmt sein.",
                feldteam.FeldteamStartklar
                    ? "Rollen und Frequenz laut vorlesen und von allen Stationen bestätigen lassen."
                    : feldteam.NaechsteAktion),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "Erster Funkarbeitspunkt",
                arbeitspunktStatus,
                $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · {arbeitspunkt.Pflichtnachweis}",
                "Der erste praktische Handgriff muss eindeutig sein und bei offenen Fällen den passenden Mehrstationsfall nennen.",
                arbeitspunkt.NaechsteAktion),
            new FunkbrueckeBetaPraxisstartPruefpunkt(
                "Sicherung nach Versuch",
                exportpaketPruefung.Status,
                exportpaketPruefung.Kurzfassung,
                "Direkt nach dem praktischen Versuch müssen Bericht, Exportübersicht, Protokolldokumente und Downloadpaket gesichert werden.",
                exportpaketPruefung.PaketVollstaendig
                    ? "Nach dem Versuch Exportpaket erneut prüfen und sichtbaren Downloadordner kontrollieren."
                    : exportpaketPruefung.NaechsteAktion)
        };

        // The count in zusammenfassung treats every point that is neither a warning nor a block as
        // OK. Example: six points with one "Warnung" and no "Sperre" give "5/6 OK, 1 Warnung(en),
        // 0 Sperre(n), Freigabe warnend bereit".
        var status = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        // Hardware readiness also needs technischeStartfreigabe.DarfSenden, which is not one of
        // the check points. All points can therefore be OK while hardwareBereit stays false.
        var hardwareBereit = technischeStartfreigabe.DarfSenden &&
                             catPtt?.Status == "OK" &&
                             audioRx?.Status == "OK" &&
                             kanalStatus == "OK";
        // Starting needs a fully OK overall status. A single warning, even one from a missing
        // technical entry, keeps darfStarten false.
        var darfStarten = status == "OK" &&
                          startkandidat.StartkandidatBereit &&
                          hardwareBereit &&
                          feldteam.FeldteamStartklar &&
                          exportpaketPruefung.PaketVollstaendig;
        // Freigabe depends only on the counts and not on darfStarten. One Sperre gives "gesperrt"
        // even when warnings are also present.
        var freigabe = sperren > 0 ? "gesperrt" : warnungen > 0 ? "warnend bereit" : "bereit";
        // Example: with a warning on CAT/PTT and a Sperre on the field team, the field team point
        // is chosen, because all blocks are searched before any warning.
        var wichtigsterPunkt = pruefpunkte.FirstOrDefault(punkt => IstSperre(punkt.Status)) ??
                               pruefpunkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        var naechsteAktion = wichtigsterPunkt is null
            ? "Ersten echten Mehrstationsversuch starten, jeden TX vorher horchen lassen und Ergebnis sofort sichern."
            : $"{wichtigsterPunkt.Bereich}: {wichtigsterPunkt.NaechsteAktion}";
        // The three texts follow darfStarten first, then freigabe. When starting is not allowed
        // and nothing is blocked, the decision always asks for a documented warning.
        var entscheidung = darfStarten
            ? "Praxisstart freigegeben: Hardware, Kanalwächter, Feldteam und Startkandidat sind bereit."
            : freigabe == "gesperrt"
                ? $"Praxisstart gesperrt: {naechsteAktion}"
                : $"Praxisstart nur nach dokumentierter Warnung: {naechsteAktion}";
        // The same counting pattern appears in ErzeugeEchterVersuchVorbereitung. Changing what
        // counts as a warning or a block changes both summaries.
        var zusammenfassung = $"Praxisstart: {pruefpunkte.Length - warnungen - sperren}/{pruefpunkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), Freigabe {freigabe}.";

        return new FunkbrueckeBetaPraxisstart(
            status,
            hardwareBereit,
            darfStarten,
            freigabe,
            zusammenfassung,
            entscheidung,
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Turns a start decision into a testleiter start protocol. It marks the protocol as complete
    /// only when the field trial is released and no mandatory input or status is blocked.
    /// </summary>
    public static FunkbrueckeBetaStartprotokoll ErzeugeBetaStartprotokoll(
        FunkbrueckeBetaStartentscheidung startentscheidung,
        DateTimeOffset erstelltAm,
        string testleiterRufzeichen,
        string station,
        string gegenstation)
    {
        // The cleaned texts go into the output, and missing values are replaced by readable
        // placeholders. The status below is still judged from the raw parameters, so a blank call
        // sign shows a placeholder and can also lower the status.
        var testleitung = BereinigeText(testleiterRufzeichen, "unbekannte Testleitung");
        var stationText = BereinigeText(station, "unbekannte Station");
        var gegenstationText = BereinigeText(gegenstation, "unbekannte Gegenstation");
        // The decision status and the three mandatory inputs are merged, so a missing station name
        // can lower an otherwise released decision.
        var status = StrengsterStatus(
            startentscheidung.Status,
            StatusFuerPflichtangabe(testleiterRufzeichen),
            StatusFuerPflichtangabe(station),
            StatusFuerPflichtangabe(gegenstation));
        // A lowered status overrides the decision's own freigabe text. Only when the merged status
        // is neither a warning nor a block does startentscheidung.Freigabe pass through unchanged.
        var freigabe = IstSperre(status) ? "gesperrt" : IstWarnung(status) ? "warnend bereit" : startentscheidung.Freigabe;
        // Warnings do not stop completeness; only a block or a field trial that is not released
        // does.
        var vollstaendig = startentscheidung.FeldversuchFreigegeben && !IstSperre(status);
        var naechsteAktion = vollstaendig
            ? "Startprotokoll im Feldtestbericht speichern und Startzeit mit allen Stationen bestätigen."
            : startentscheidung.NaechsteAktion;
        // The time is converted to UTC before formatting. For example, 14:30:00 at an offset of
        // +02:00 appears as 12:30:00 UTC, so all stations read the same clock.
        var zeitpunkt = $"{erstelltAm.ToUniversalTime():yyyy-MM-dd HH:mm:ss} UTC";
        // An open proof takes precedence. The release reason, or a placeholder if that is blank,
        // is shown only when no open proof is named.
        var beleglage = string.IsNullOrWhiteSpace(startentscheidung.WichtigsterOffenerBeleg)
            ? BereinigeText(startentscheidung.FreigabeBegruendung, "Beleglage noch nicht verdichtet.")
            : startentscheidung.WichtigsterOffenerBeleg;
        var nachweis = BereinigeText(startentscheidung.BenoetigterNachweis, "Startmappe, Berichtprüfung und Mehrstationsdaten prüfen.");
        var technik = BereinigeText(startentscheidung.TechnischeStartfreigabe, "Technische Startfreigabe nicht separat belegt.");
        var vorstart = BereinigeText(startentscheidung.TechnikVorstartProbelauf, "Technik-Vorstart-Probelauf nicht separat belegt.");
        // One line with " · " separators carries the whole record, including the next step chosen
        // above, so it can be stored as a single protocol entry.
        var protokollzeile = $"{zeitpunkt} · Testleitung {testleitung} · {stationText} -> {gegenstationText} · Freigabe {freigabe} · {startentscheidung.Entscheidung} · Technik: {technik} · Vorstart: {vorstart} · Beleglage: {beleglage} · Benötigter Nachweis: {nachweis} · Nächster Schritt: {naechsteAktion}";

        return new FunkbrueckeBetaStartprotokoll(
            erstelltAm,
            testleitung,
            stationText,
            gegenstationText,
            status,
            freigabe,
            vollstaendig,
            $"Testleiter-Startprotokoll: Status {status}, Freigabe {freigabe}, Zeitpunkt {zeitpunkt}. Technik: {technik}. Vorstart: {vorstart}",
            startentscheidung.Entscheidung,
            naechsteAktion,
            protokollzeile,
            technik,
            vorstart);
    }

    /// <summary>
    /// Works like ErzeugeBetaStartprotokoll but takes a Praxisstart result. It also carries that
    /// result's check points on, so later steps can rebuild the per-area status list.
    /// </summary>
    public static FunkbrueckeBetaPraxisstartProtokoll ErzeugePraxisstartProtokoll(
        FunkbrueckeBetaPraxisstart praxisstart,
        DateTimeOffset erstelltAm,
        string testleiterRufzeichen,
        string station,
        string gegenstation)
    {
        var testleitung = BereinigeText(testleiterRufzeichen, "unbekannte Testleitung");
        var stationText = BereinigeText(station, "unbekannte Station");
        var gegenstationText = BereinigeText(gegenstation, "unbekannte Gegenstation");
        // As in the start protocol, the raw mandatory inputs are rated separately from their
        // cleaned display texts.
        var status = StrengsterStatus(
            praxisstart.Status,
            StatusFuerPflichtangabe(testleiterRufzeichen),
            StatusFuerPflichtangabe(station),
            StatusFuerPflichtangabe(gegenstation));
        var freigabe = IstSperre(status) ? "gesperrt" : IstWarnung(status) ? "warnend bereit" : praxisstart.Freigabe;
        // Completeness follows MehrstationsversuchDarfStarten, which came from darfStarten in
        // ErzeugePraxisstart. A Praxisstart that was not released can never produce a complete
        // protocol, whatever the inputs.
        var vollstaendig = praxisstart.MehrstationsversuchDarfStarten && !IstSperre(status);
        var zeitpunkt = $"{erstelltAm.ToUniversalTime():yyyy-MM-dd HH:mm:ss} UTC";
        // Example: two points produce "CAT/PTT-Hardware: OK · Audio/RX-Hardware: Warnung"; an
        // empty list gives an empty string.
        var pruefzeile = string.Join(
            " · ",
            praxisstart.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));
        var naechsteAktion = vollstaendig
            ? "Praxisstart-Protokoll mit Feldtest-Export und Bericht sichern; ersten echten Funkfall starten."
            : praxisstart.NaechsteAktion;
        // Hardware and multi-station release are written as words here, so the protocol line shows
        // both flags even when freigabe alone would hide why the start is blocked.
        var protokollzeile = $"{zeitpunkt} · Praxisstart · Testleitung {testleitung} · {stationText} -> {gegenstationText} · Freigabe {freigabe} · Hardware {(praxisstart.EchteHardwareBereit ? "bereit" : "nicht bereit")} · Mehrstationsversuch {(praxisstart.MehrstationsversuchDarfStarten ? "freigegeben" : "gesperrt")} · {praxisstart.Entscheidung} · Prüfpunkte: {pruefzeile} · Nächster Schritt: {naechsteAktion}";

        return new FunkbrueckeBetaPraxisstartProtokoll(
            erstelltAm,
            testleitung,
            stationText,
            gegenstationText,
            status,
            freigabe,
            vollstaendig,
            $"Praxisstart-Protokoll: Status {status}, Freigabe {freigabe}, Zeitpunkt {zeitpunkt}, Prüfpunkte {praxisstart.Pruefpunkte.Count}.",
            praxisstart.Entscheidung,
            naechsteAktion,
            protokollzeile,
            praxisstart.Pruefpunkte);
    }

    /// <summary>
    /// Wraps a Praxisstart protocol as a report section. The protocol line is the main text, and
    /// the detail repeats freigabe, the persons involved, completeness and the per-point status
    /// line.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugePraxisstartProtokollBerichtAbschnitt(
        FunkbrueckeBetaPraxisstartProtokoll protokoll)
    {
        var pruefzeile = string.Join(
            " · ",
            protokoll.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Praxisstart-Protokoll",
            protokoll.Status,
            protokoll.Protokollzeile,
            $"Freigabe {protokoll.Freigabe}, Testleitung {protokoll.TestleiterRufzeichen}, Station {protokoll.Station} -> {protokoll.Gegenstation}, vollständig {(protokoll.ProtokollVollstaendig ? "ja" : "nein")}. Prüfpunkte: {pruefzeile}.",
            protokoll.NaechsteAktion);
    }

    /// <summary>
    /// Decides whether the real multi-station or hardware trial may begin. It checks the confirmed
    /// Praxisstart protocol, the work point, the captured radio traces and the export package, and
    /// it uses the same counting and priority scheme as ErzeugePraxisstart.
    /// </summary>
    public static FunkbrueckeBetaEchterVersuchVorbereitung ErzeugeEchterVersuchVorbereitung(
        FunkbrueckeBetaPraxisstartProtokoll praxisstartProtokoll,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung)
    {
        // An incomplete protocol has its status combined with "Sperre", so an unconfirmed
        // Praxisstart protocol is expected to block this stage.
        var protokollStatus = praxisstartProtokoll.ProtokollVollstaendig
            ? praxisstartProtokoll.Status
            : StrengsterStatus(praxisstartProtokoll.Status, "Sperre");
        // Unlike in ErzeugePraxisstart, a work point without start release is rated "Sperre" here,
        // not "Warnung".
        var arbeitspunktStatus = arbeitspunkt.StartFreigegeben ? StatusAusText(arbeitspunkt.Status) : "Sperre";
        // The check uses >=, so zero total traces count as OK. Example: 3 complete traces out of 4
        // give "Warnung"; 4 of 4 give "OK".
        var funkdatenStatus = funkdatenPruefung.VollstaendigeSpuren >= funkdatenPruefung.GesamtSpuren ? "OK" : "Warnung";
        // The order of the points again decides which open item becomes naechsteAktion. The
        // protocol comes first, so an incomplete protocol is named before every later problem.
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaEchterVersuchPruefpunkt(
                "Bestätigtes Praxisstart-Protokoll",
                protokollStatus,
                praxisstartProtokoll.Kurzfassung,
                "Vor dem echten Mehrstations-/Hardwareversuch muss das Praxisstart-Protokoll vollständig und bewusst bestätigt sein.",
                praxisstartProtokoll.ProtokollVollstaendig
                    ? "Protokollzeile vor dem ersten TX laut prüfen und im Feldtestbericht sichern."
                    : praxisstartProtokoll.NaechsteAktion),
            new FunkbrueckeBetaEchterVersuchPruefpunkt(
                "Erster echter Funkarbeitspunkt",
                arbeitspunktStatus,
                $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · {arbeitspunkt.Pflichtnachweis}",
                "Der erste Funkversuch muss ein klares Ziel, einen passenden Mehrstationsfall und eine eindeutige Pflichtspur haben.",
                arbeitspunkt.StartFreigegeben
                    ? arbeitspunkt.NaechsteAktion
                    : "Feldversuchs-Startfreigabe bestätigen und Funkarbeitspunkt neu berechnen."),
            new FunkbrueckeBetaEchterVersuchPruefpunkt(
                "Vor-TX-Kanalprüfung",
                praxisstartProtokoll.ProtokollVollstaendig ? "OK" : "Sperre",
                "Vor jedem Paket wird nicht nach RX-Pegel entschieden, sondern auf gültige FB1-Rahmen gehorcht; ein erkannter FB1-Rahmen blockiert die Aussendung.",
                "Jeder einzelne TX braucht unmittelbar vorher Horchfenster, Kanalwächter, PTT-aus-Prüfung und bewusste Bedienfreigabe.",
                praxisstartProtokoll.ProtokollVollstaendig
                    ? "Direkt vor jedem Paket Horchfenster abwarten; bei FB1-Rahmen warten, neu prüfen und erst danach senden."
                    : "Praxisstart-Protokoll zuerst vollständig machen."),
            new FunkbrueckeBetaEchterVersuchPruefpunkt(
                "Funkspur-Erfassung",
                funkdatenStatus,
                funkdatenPruefung.Kurzfassung,
                "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec, Kanalwächter und Archivnachweis müssen nach dem Versuch als echte Funkspur gesichert werden.",
                funkdatenPruefung.VollstaendigeSpuren >= funkdatenPruefung.GesamtSpuren
                    ? "Funkspuren nach dem Versuch erneut gegen den Bericht prüfen."
                    : funkdatenPruefung.NaechsteAktion),
            new FunkbrueckeBetaEchterVersuchPruefpunkt(
                "Sicherung direkt nach Versuch",
                exportpaketPruefung.Status,
                exportpaketPruefung.Kurzfassung,
                "Direkt nach dem Funkversuch müssen Bericht, Exportübersicht, Mehrstationsdaten, Protokolldokumente und Downloadpaket gesichert werden.",
                exportpaketPruefung.PaketVollstaendig
                    ? "Nach dem Versuch Exportpaket erneut erzeugen, Downloadordner prüfen und alte Dateien im old-Ordner belassen."
                    : exportpaketPruefung.NaechsteAktion)
        };

        var status = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        var warnungen = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        // Unlike ErzeugePraxisstart, warnings are tolerated here: only a block or a missing
        // protocol or work point release prevents the start. Example: a Warnung on the radio
        // traces still allows the trial.
        var darfStarten = praxisstartProtokoll.ProtokollVollstaendig &&
                          arbeitspunkt.StartFreigegeben &&
                          !IstSperre(status);
        var freigabe = sperren > 0 ? "gesperrt" : warnungen > 0 ? "warnend bereit" : "bereit";
        // A present case number is shown with two digits. For example, case 3 becomes "Fall 03:
        // …"; without a number only the phase and target are shown.
        var fallZeile = arbeitspunkt.MehrstationsFallNummer is { } fallNummer
            ? $"Fall {fallNummer:00}: {arbeitspunkt.Phase}, Ziel {arbeitspunkt.Station}"
            : $"{arbeitspunkt.Phase}, Ziel {arbeitspunkt.Station}";
        var vorTxAktion = "Vor jedem TX: Horchfenster starten, nur gültige FB1-Rahmen als Belegung werten, PTT bewusst freigeben, Paket-ID notieren.";
        var nachversuchAktion = "Direkt nach dem Versuch: Mehrstationsfall speichern, Funkspur prüfen, Feldtestbericht und Exportpaket neu sichern.";
        var wichtigsterPunkt = pruefpunkte.FirstOrDefault(punkt => IstSperre(punkt.Status)) ??
                               pruefpunkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        // When no point is open, the next action is the after-trial backup step, not a start
        // instruction, because the start instructions are already part of entscheidung.
        var naechsteAktion = wichtigsterPunkt is null
            ? nachversuchAktion
            : $"{wichtigsterPunkt.Bereich}: {wichtigsterPunkt.NaechsteAktion}";
        // A released decision joins the case line, the pre-TX steps and the after-trial steps into
        // one instruction text. A blocked one names only the most important open point.
        var entscheidung = darfStarten
            ? $"Echter Versuch freigegeben: {fallZeile}. {vorTxAktion} {nachversuchAktion}"
            : $"Echter Versuch noch gesperrt: {naechsteAktion}";
        // Example: five points with one warning and no block give "4/5 OK, 1 Warnung(en), 0
        // Sperre(n), Freigabe warnend bereit", while the start can still be allowed.
        var zusammenfassung = $"Echter Versuch: {pruefpunkte.Length - warnungen - sperren}/{pruefpunkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), Freigabe {freigabe}.";

        return new FunkbrueckeBetaEchterVersuchVorbereitung(
            status,
            darfStarten,
            freigabe,
            zusammenfassung,
            entscheidung,
            fallZeile,
            vorTxAktion,
            nachversuchAktion,
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Turns the trial preparation into a report section and builds the same per-point status line
    /// as the Praxisstart section.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeEchterVersuchVorbereitungBerichtAbschnitt(
        FunkbrueckeBetaEchterVersuchVorbereitung vorbereitung)
    {
        var pruefzeile = string.Join(
            " · ",
            vorbereitung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        // The closing action depends on the start permission: a released trial points to the
        // after-trial backup, and a blocked one points to the most important open point.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Echter Mehrstations-/Hardwareversuch",
            vorbereitung.Status,
            vorbereitung.Versuchsanweisung,
            $"Freigabe {vorbereitung.Freigabe}, Funkziel {vorbereitung.Funkziel}, Start erlaubt {(vorbereitung.VersuchDarfStarten ? "ja" : "nein")}. Prüfpunkte: {pruefzeile}.",
            vorbereitung.VersuchDarfStarten ? vorbereitung.NachversuchSicherung : vorbereitung.NaechsteAktion);
    }

}
