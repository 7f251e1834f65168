/*
 * Turns a start-run package into a seven-point operator checklist, the checklist plus
 * caller-supplied call signs and a timestamp into a one-line start-run protocol, and that protocol
 * into a seven-point evidence reconciliation. Each of the three results has a matching method that
 * flattens it into a report section joined with " · ". Status values are plain strings such as
 * "Sperre", "Warnung" and "OK", judged through the shared helpers IstSperre, IstWarnung and
 * StrengsterStatus. The reconciliation reads marker texts that the protocol method writes into its
 * line, such as "UTC", the phase names and "Vor-TX-Horchfenster", so the three stages must run in
 * this order.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Testleitungs-Startlauf-Checkliste.
///
/// Bündelt die bereits vorhandenen Betafelder - Startfreigabe, Testleitung,
/// Stationsnamen, Vor-TX-FB1-Horchfenster, Paket-ID, ACK/NACK/TIMEOUT,
/// Abschlusslauf, Nachversuch und Exportfolge - in eine gemeinsame,
/// operative Prüfliste für den echten Feldlauf. Keine neue Protokolldeutung,
/// kein neuer Außenzustand: ein fehlender Nachweis bedeutet Sperre und niemals OK.
/// </summary>
public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Erzeugt eine abhakbare Bediener-Checkliste aus dem Beta-Paket.
    ///
    /// Stützt sich auf die vorhandenen Statusfelder: Startfreigabe,
    /// TX/RX-Stationsnamen, Horchfenster-FB1, Paket-ID, NACK/Timeout,
    /// Nachversuch- und Abschlusshinweise sowie den Exporthinweis.
    /// Eine nicht nachweisbar freigabereife Lage erzeugt immer blockierende
    /// Punkte, niemals ein OK auf einer unsicheren Grundlage.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufCheckliste
        ErzeugeFeldversuchStartlaufCheckliste(
            FunkbrueckeBetaFeldversuchStartlaufPaket paket)
    {
        // --- Phasen-Finder ---
        FunkbrueckeBetaFeldversuchStartlaufPaketPunkt FindePunkt(
            FunkbrueckeBetaFeldversuchStartlaufPaket p,
            string schritt) =>
            p.Punkte.FirstOrDefault(punkt =>
                punkt.Schritt.Contains(schritt, StringComparison.OrdinalIgnoreCase))
            ?? p.Punkte.First();

        // Local factory for checklist points: Abhakbereit and Blockierend are always set as exact
        // opposites from one IstSperre check on the final status, so a point is never both or
        // neither.
        FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt Punkt(
            int nummer, string phase, string status,
            string bedienhandlung, string pflichtnachweis,
            string abbruchregel, string naechsteAktion)
        {
            // The status passed in is already the adjusted one; for most phases a blocking package
            // point has been replaced by "Sperre" before it reaches this check.
            var hop = IstSperre(status);
            return new FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt(
                nummer, phase, status,
                bedienhandlung, pflichtnachweis, abbruchregel, naechsteAktion,
                Abhakbereit: !hop, Blockierend: hop);
        }

        // --- Paketpunkte auflösen ---
        var freigabe  = FindePunkt(paket, "Startfreigabe");
        // FindePunkt matches Schritt by case-insensitive substring and, if no package point
        // matches, falls back to the package's first point, so a missing phase quietly inherits
        // that point's status; with an empty Punkte list, First throws InvalidOperationException.
        var station   = FindePunkt(paket, "TX/RX");
        var horchfenster = FindePunkt(paket, "Horchfenster");
        var nachversuch  = FindePunkt(paket, "Nachversuch");
        var fehlerfall   = FindePunkt(paket, "Fehlerfall");
        var export       = FindePunkt(paket, "Export");

        // --- Checklistenpunkte in Reihenfolge ---
        var senden = paket.FeldlaufDarfStarten ? station.Status : "Sperre";

        // Order in this array is significant, because the next-action texts pick the first
        // blocking or warning point by position. Points 1-3 and 5-7 follow one pattern: a blocking
        // package point becomes "Sperre" with that point's own next action, otherwise its status
        // is taken over with a fixed hint. Point 4 instead uses FeldlaufDarfStarten: when starting
        // is allowed it mirrors the station point's status, otherwise it is "Sperre" and the
        // package's next action is shown.
        var punkte = new[]
        {
            Punkt(1, "Startfreigabe",
                status: freigabe.Blockierend ? "Sperre" : freigabe.Status,
                bedienhandlung: "Startlauf-Ansage laut vorlesen und Freigabe der Testleitung abwarten.",
                pflichtnachweis: freigabe.Nachweis,
                abbruchregel: "Bei Sperre oder unklarer Freigabe keinen TX vorbereiten.",
                naechsteAktion: freigabe.Blockierend
                    ? freigabe.NaechsteAktion
                    : "Startfreigabe abhaken und Stationen bestätigen lassen."),

            Punkt(2, "Stationen bestätigen",
                status: station.Blockierend ? "Sperre" : station.Status,
                bedienhandlung: "Eigene Station, Zielstation, Frequenz, Betriebsart, Abbruchwort und erstes Paket laut bestätigen.",
                pflichtnachweis: station.Nachweis,
                abbruchregel: "Bei falscher Station, falscher Frequenz oder offenem Abbruchwort abbrechen.",
                naechsteAktion: station.Blockierend
                    ? station.NaechsteAktion
                    : "Stationen bestätigen und Horchfenster vorbereiten."),

            Punkt(3, "Vor-TX-Horchfenster",
                status: horchfenster.Blockierend ? "Sperre" : horchfenster.Status,
                bedienhandlung: "Unmittelbar vor dem Paket auf bekannte FB1-Signale hören.",
                pflichtnachweis: "Nur ein gültiger FB1-Rahmen blockiert; RX-Pegel allein ist kein Beleg.",
                abbruchregel: "Bei gültigem FB1-Rahmen warten, neu horchen und erst danach erneut freigeben.",
                naechsteAktion: horchfenster.Blockierend
                    ? horchfenster.NaechsteAktion
                    : "Freies Horchfenster abhaken und Paket bewusst senden."),

            Punkt(4, "Paket senden",
                status: senden,
                bedienhandlung: "Paket erst nach freiem Horchfenster senden und Paket-ID sofort sichern.",
                pflichtnachweis: "Paket-ID, Ziel, Codec, Uhrzeit und Bedienfreigabe müssen später zusammenpassen.",
                abbruchregel: "Bei fehlender Paket-ID oder gesperrtem Horchfenster nicht senden.",
                naechsteAktion: paket.FeldlaufDarfStarten
                    ? "Paket-ID notieren und auf ACK/NACK oder Timeout warten."
                    : paket.NaechsteAktion),

            Punkt(5, "Nachlauf dokumentieren",
                status: fehlerfall.Blockierend ? "Sperre" : fehlerfall.Status,
                bedienhandlung: "ACK/NACK, Timeout, Route/Hop, Gegenstation und Kanalbeleg direkt nachtragen.",
                pflichtnachweis: fehlerfall.Nachweis,
                abbruchregel: "Bei Timeout, NACK oder abweichender Route Nachversuch nicht überspringen.",
                naechsteAktion: fehlerfall.Blockierend
                    ? fehlerfall.NaechsteAktion
                    : "Nachlauf abhaken und Nachversuchlage prüfen."),

            Punkt(6, "Nachversuch prüfen",
                status: nachversuch.Blockierend ? "Sperre" : nachversuch.Status,
                bedienhandlung: "Nachversuch-Haken, Ziel-Fall, Paket-ID und Abschlusslauf gegen den gerade geführten Funklauf prüfen.",
                pflichtnachweis: nachversuch.Nachweis,
                abbruchregel: "Bei blockierend offenem Nachversuch keinen Abschluss behaupten.",
                naechsteAktion: nachversuch.Blockierend
                    ? nachversuch.NaechsteAktion
                    : "Nachversuch abhaken oder erneuten Abschlussabgleich starten."),

            Punkt(7, "Export abgeben",
                status: export.Blockierend ? "Sperre" : export.Status,
                bedienhandlung: "Bericht, Exportübersicht, Bedienungsanleitung, EXE, Changelog und Downloadordner nach dem Lauf sichern.",
                pflichtnachweis: export.Nachweis,
                abbruchregel: "Ohne vollständiges Exportpaket keine Feldfreigabe als abgeschlossen markieren.",
                naechsteAktion: export.Blockierend
                    ? export.NaechsteAktion
                    : "Export ablegen und sichtbaren Downloadordner kontrollieren."),
        };

        // --- Rollup ---
        var staerksterStatus = StrengsterStatus(punkte.Select(p => p.Status).ToArray());
        // Because every point is either blocking or checkable, these two counts always add up to
        // the seven points.
        var blockierende = punkte.Count(p => p.Blockierend);
        // Counted separately so the summary text can show both the checkable count and the total.
        var abhakbereite = punkte.Count(p => p.Abhakbereit);
        var checklisteStartklar =
            paket.FeldlaufDarfStarten && blockierende == 0;

        // Nächste Handlung: erste blockierende oder erste Warnung, sonst Abhakhinweis.
        var erwarteteHandlung =
            punkte.FirstOrDefault(p => p.Blockierend) is { } ersterBlockierer
                ? $"{ersterBlockierer.Nummer:00} {ersterBlockierer.Phase}: " +
                  ersterBlockierer.NaechsteAktion
            : punkte.FirstOrDefault(p => IstWarnung(p.Status)) is { } ersteWarnung
                ? $"{ersteWarnung.Nummer:00} {ersteWarnung.Phase}: " +
                  ersteWarnung.NaechsteAktion
            : "Checkliste im Feldlauf Punkt für Punkt abhaken und danach Exportpaket neu prüfen.";

        // The expected action above prefers the first blocking point in array order, then the
        // first warning, then a generic hint; for example, with points 3 and 6 blocking it starts
        // with "03 Vor-TX-Horchfenster: " followed by point 3's next action. Being start-ready
        // also requires FeldlaufDarfStarten, not only zero blocking points.
        var leittext = checklisteStartklar
            ? "Startlauf-Checkliste startklar: Schritt 01 bis 07 nacheinander abhaken; vor jedem Paket das FB1-Horchfenster erneut starten."
            : "Startlauf-Checkliste noch blockiert: " + erwarteteHandlung;

        // Example: two blocking points give "5/7 abhakbereit, 2 blockierend, Start gesperrt."
        var kurzfassung =
            $"Feldversuch-Startlauf-Checkliste: {abhakbereite}/{punkte.Length} abhakbereit, " +
            $"{blockierende} blockierend, Start {(checklisteStartklar ? "bereit" : "gesperrt")}.";

        // The overall Status is the StrengsterStatus reduction of all seven point statuses, not
        // the package's own status.
        return new FunkbrueckeBetaFeldversuchStartlaufCheckliste(
            Status: staerksterStatus,
            ChecklisteStartklar: checklisteStartklar,
            AnzahlPunkte: punkte.Length,
            AbhakbereitePunkte: abhakbereite,
            BlockierendePunkte: blockierende,
            Kurzfassung: kurzfassung,
            NaechsteAktion: erwarteteHandlung,
            Leittext: leittext,
            Punkte: punkte);
    }

    /// <summary>
    /// Berichtabschnitt aus der Startlauf-Checkliste.
    /// Kompakt genug für Bericht, Export und Direktzugriff.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt
        ErzeugeFeldversuchStartlaufChecklisteBerichtAbschnitt(
            FunkbrueckeBetaFeldversuchStartlaufCheckliste checkliste)
    {
        // Each point is rendered as two-digit number, phase, status and the operator action, e.g.
        // "02 Stationen bestätigen OK: Eigene Station, ...".
        var changes = string.Join(" · ",
            checkliste.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Status}: " +
                punkt.Bedienhandlung));

        // Passes title, overall status, guide text, a details line that starts with the counts and
        // ends with the per-point texts, and the next action.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Checkliste",
            checkliste.Status,
            checkliste.Leittext,
            $"Startklar {(checkliste.ChecklisteStartklar ? "ja" : "nein")} · " +
            $"abhakbereit {checkliste.AbhakbereitePunkte}/{checkliste.AnzahlPunkte} · " +
            $"blockierend {checkliste.BlockierendePunkte} · {changes}",
            checkliste.NaechsteAktion);
    }

    /// <summary>
    /// Erzeugt ein protokollierfähiges Startlauf-Protokoll aus der Checkliste.
    /// Das Protokoll führt Testleitung, Stationen, Zeitstempel, Freigabe,
    /// Prüfpunkte und nächste Aktion in einer gemeinsamen Zeile zusammen.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufProtokoll
        ErzeugeFeldversuchStartlaufProtokoll(
            FunkbrueckeBetaFeldversuchStartlaufCheckliste checkliste,
            DateTimeOffset erstelltAm,
            string? testleiterRufzeichen,
            string? station,
            string? gegenstation)
    {
        // Cleaned names with fallback labels are only for display; the status checks below use the
        // raw arguments, so an empty call sign still affects the status even though the line shows
        // a placeholder.
        var cleanTestleiter = BereinigeText(testleiterRufzeichen,
            "unbekannte Testleitung");
        var cleanStation = BereinigeText(station, "unbekannte Station");
        var cleanGegenstation = BereinigeText(gegenstation,
            "unbekannte Gegenstation");
        // Combines the checklist status with one required-field status per name into a single
        // status for the protocol.
        var sperrenStatus = StrengsterStatus(new[]
        {
            checkliste.Status,
            StatusFuerPflichtangabe(testleiterRufzeichen),
            StatusFuerPflichtangabe(station),
            StatusFuerPflichtangabe(gegenstation),
        });
        // These exact texts are compared again in the reconciliation's release check, so renaming
        // them changes how that check judges the release.
        var freigabe = IstSperre(sperrenStatus)
            ? "gesperrt"
            : IstWarnung(sperrenStatus)
            ? "warnend bereit"
            : "bereit";
        // Needs both a start-ready checklist and a combined status that is not a block; a missing
        // station name alone can therefore lock an otherwise ready protocol.
        var protokollBereit =
            checkliste.ChecklisteStartklar && !IstSperre(sperrenStatus);
        // Unlike the checklist, this takes the first point that is either blocking or warning in a
        // single pass, so a warning at point 2 is chosen ahead of a block at point 5.
        var naechsteAktion = checkliste.Punkte
            .FirstOrDefault(punkt =>
                punkt.Blockierend || IstWarnung(punkt.Status)) is { } punkt
            ? $"{punkt.Nummer:00} {punkt.Phase}: {punkt.NaechsteAktion}"
            : protokollBereit
            ? "Startlauf mit Vor-TX-FB1-Horchfenster durchführen und Ergebnis " +
              "direkt dokumentieren."
            : checkliste.NaechsteAktion;

        // Used both in the protocol record and inside the protocol line itself.
        var entscheidung = protokollBereit
            ? "Startlauf-Protokoll bereit: Checkliste ist startklar und " +
              "Stationen sind benannt."
            : "Startlauf-Protokoll gesperrt: " + naechsteAktion;

        // Converted to UTC with a literal " UTC" suffix; the reconciliation's timestamp check
        // looks for that substring in the line.
        var zeitstempel = $"{erstelltAm.ToUniversalTime():yyyy-MM-dd HH:mm:ss} UTC";
        // Every phase name ends up in the line through this list, which is what the
        // reconciliation's check-point test searches for; point 3 also supplies the text
        // "Vor-TX-Horchfenster" that the FB1 rule check needs.
        var punktergebnisse = string.Join(" · ",
            checkliste.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase}: {punkt.Status}"));
        // Everything is kept on one line, so the reconciliation can test the whole protocol with
        // substring searches.
        var protokollzeile =
            $"{zeitstempel} · Startlauf · Testleitung {cleanTestleiter} · " +
            $"{cleanStation} -> {cleanGegenstation} · Freigabe {freigabe} · " +
            $"{entscheidung} · Prüfpunkte: {punktergebnisse} · " +
            $"Nächster Schritt: {naechsteAktion}";

        // Status here is the combined status including the name checks, so it can be stricter than
        // the checklist's own status.
        return new FunkbrueckeBetaFeldversuchStartlaufProtokoll(
            ErstelltAm: erstelltAm,
            TestleiterRufzeichen: cleanTestleiter,
            Station: cleanStation,
            Gegenstation: cleanGegenstation,
            Status: sperrenStatus,
            Freigabe: freigabe,
            ProtokollBereit: protokollBereit,
            AbhakbereitePunkte: checkliste.AbhakbereitePunkte,
            BlockierendePunkte: checkliste.BlockierendePunkte,
            Kurzfassung: $"Feldversuch-Startlauf-Protokoll: Freigabe {freigabe}, " +
                $"{checkliste.AbhakbereitePunkte}/{checkliste.AnzahlPunkte} " +
                $"Punkte abhakbereit, {checkliste.BlockierendePunkte} blockierend.",
            Entscheidung: entscheidung,
            NaechsteAktion: naechsteAktion,
            Protokollzeile: protokollzeile,
            Punkte: checkliste.Punkte);
    }

    /// <summary>
    /// Bericht- und Exportabschnitt für das Startlauf-Protokoll.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt
        ErzeugeFeldversuchStartlaufProtokollBerichtAbschnitt(
            FunkbrueckeBetaFeldversuchStartlaufProtokoll protokoll)
    {
        // Unlike the checklist section, this details line lists each point's required evidence
        // instead of the operator action.
        var details = string.Join(" · ",
            protokoll.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Status}: " +
                $"{punkt.Pflichtnachweis}"));
        // The summary slot takes the protocol's short summary, and the details slot gets the full
        // protocol line followed by the per-point evidence.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Protokoll",
            protokoll.Status,
            protokoll.Kurzfassung,
            $"{protokoll.Protokollzeile} · Details: {details}",
            protokoll.NaechsteAktion);
    }

    /// <summary>
    /// Prüft, ob das Startlauf-Protokoll wirklich für den Feldabschluss taugt.
    /// Der Abgleich ist bewusst rein textbasiert und sendet nichts.
    /// Er macht aus "Protokoll ist gespeichert" einen belastbaren Teilnachweis:
    /// Stationen, UTC-Zeitstempel, Freigabe, Prüfpunkte, Vor-TX-Regel und
    /// nächste Aktion müssen zusammen erkennbar sein.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich
        ErzeugeFeldversuchStartlaufNachweisabgleich(
            FunkbrueckeBetaFeldversuchStartlaufProtokoll protokoll)
    {
        // Local factory for reconciliation points; only the blocking flag is stored here, derived
        // from IstSperre on the given status.
        FunkbrueckeBetaFeldversuchStartlaufNachweisabgleichPruefpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string befund,
            string erwartung,
            string naechsteAktion)
        {
            var hop = IstSperre(status);
            return new FunkbrueckeBetaFeldversuchStartlaufNachweisabgleichPruefpunkt(
                nummer, bereich, status, befund, erwartung, naechsteAktion, hop);
        }

        // Checks the names stored in the protocol, which are the already cleaned values, while the
        // protocol method checked the raw inputs.
        var stationsstatus = StrengsterStatus(new[]
        {
            StatusFuerPflichtangabe(protokoll.TestleiterRufzeichen),
            StatusFuerPflichtangabe(protokoll.Station),
            StatusFuerPflichtangabe(protokoll.Gegenstation),
        });
        // A default DateTimeOffset blocks; otherwise any case-insensitive "UTC" anywhere in the
        // line counts as OK, which a line built by the protocol method always contains.
        var zeitstempelStatus = protokoll.ErstelltAm == default
            ? "Sperre"
            : protokoll.Protokollzeile.Contains(
                "UTC", StringComparison.OrdinalIgnoreCase)
            ? "OK"
            : "Warnung";
        // Mirrors the release texts written by the protocol method; any other text, including an
        // empty one, counts as "OK".
        var freigabeStatus = protokoll.Freigabe.Equals(
            "gesperrt", StringComparison.OrdinalIgnoreCase)
            ? "Sperre"
            : protokoll.Freigabe.Equals(
                "warnend bereit", StringComparison.OrdinalIgnoreCase)
            ? "Warnung"
            : "OK";
        // Requires at least seven points and every phase name somewhere in the line, then reduces
        // the point statuses; failing either test blocks. Example: a line without "Export abgeben"
        // gives "Sperre" even if all points are OK.
        var pruefpunkteStatus = protokoll.Punkte.Count >= 7 &&
            protokoll.Punkte.All(punkt =>
                protokoll.Protokollzeile.Contains(
                    punkt.Phase, StringComparison.OrdinalIgnoreCase))
            ? StrengsterStatus(protokoll.Punkte.Select(punkt =>
                punkt.Status).ToArray())
            : "Sperre";
        // Satisfied by checklist point 3, whose phase contains "Horchfenster" and whose fixed
        // evidence text contains "gültiger FB1-Rahmen", together with that phase name in the line;
        // if either is missing, only a warning results, not a block.
        var vorTxRegelStatus = protokoll.Punkte.Any(punkt =>
            punkt.Phase.Contains(
                "Horchfenster", StringComparison.OrdinalIgnoreCase) &&
            punkt.Pflichtnachweis.Contains(
                "gültiger FB1-Rahmen", StringComparison.OrdinalIgnoreCase)) &&
            protokoll.Protokollzeile.Contains(
                "Vor-TX-Horchfenster", StringComparison.OrdinalIgnoreCase)
            ? "OK"
            : "Warnung";
        // The next action is treated like a required entry, judged by the same helper as the call
        // signs.
        var naechsteAktionStatus = StatusFuerPflichtangabe(
            protokoll.NaechsteAktion);

        // Point 1 keeps the protocol status only when the protocol is ready and not blocked;
        // otherwise it is forced to "Sperre", with the protocol's own next action as the remedy.
        var punkte = new[]
        {
            Punkt(1, "Protokollfreigabe",
                protokoll.ProtokollBereit && !IstSperre(protokoll.Status)
                    ? protokoll.Status
                    : "Sperre",
                protokoll.Entscheidung,
                "Das Startlauf-Protokoll muss aus einer startklaren Checkliste entstehen.",
                protokoll.ProtokollBereit
                    ? "Protokoll in Feldnotiz, Bericht und Export übernehmen."
                    : protokoll.NaechsteAktion),
            Punkt(2, "Stationen", stationsstatus,
                $"Testleitung {protokoll.TestleiterRufzeichen}, Station " +
                $"{protokoll.Station}, Gegenstation {protokoll.Gegenstation}.",
                "Testleitung, eigene Station und Gegenstation müssen benannt sein.",
                stationsstatus == "OK"
                    ? "Stationen beim Vorlesen noch einmal bestätigen."
                    : "Rufzeichen für Testleitung, eigene Station und Gegenstation eintragen."),
            Punkt(3, "Zeitstempel", zeitstempelStatus,
                $"Erstellt am {protokoll.ErstelltAm.ToUniversalTime():yyyy-MM-dd HH:mm:ss} UTC.",
                "Die Protokollzeile muss einen eindeutigen UTC-Zeitstempel enthalten.",
                zeitstempelStatus == "OK"
                    ? "Zeitstempel mit Feldnotiz abgleichen."
                    : "Startlauf-Protokoll mit aktuellem Zeitstempel neu erzeugen."),
            Punkt(4, "Freigabe", freigabeStatus,
                $"Freigabe {protokoll.Freigabe}.",
                "Gesperrte Protokolle dürfen nicht als abgabebereiter Startnachweis gelten.",
                freigabeStatus == "OK"
                    ? "Freigabe vor dem Senden laut bestätigen."
                    : protokoll.NaechsteAktion),
            Punkt(5, "Prüfpunkte", pruefpunkteStatus,
                $"{protokoll.AbhakbereitePunkte}/{protokoll.Punkte.Count} " +
                $"Prüfpunkte abhakbereit, {protokoll.BlockierendePunkte} blockierend.",
                "Alle sieben Startlauf-Punkte müssen in der Protokollzeile wiederauffindbar sein.",
                pruefpunkteStatus == "OK"
                    ? "Prüfpunkte Punkt für Punkt abarbeiten."
                    : "Startlauf-Checkliste vollständig erzeugen und Protokoll neu prüfen."),
            Punkt(6, "Vor-TX-FB1-Regel", vorTxRegelStatus,
                "Vor jeder Aussendung zählt nur ein gültiger FB1-Rahmen als belegter Kanal.",
                "Der Startnachweis muss die Vor-TX-Horchfenster-Regel ausdrücklich mitführen.",
                vorTxRegelStatus == "OK"
                    ? "Vor jedem Paket erneut auf gültige FB1-Rahmen hören."
                    : "Vor-TX-Horchfenster-Regel im Startlauf-Protokoll ergänzen."),
            Punkt(7, "Nächste Aktion", naechsteAktionStatus,
                protokoll.NaechsteAktion,
                "Die nächste Handlung muss für Testleitung und Bediener eindeutig sein.",
                naechsteAktionStatus == "OK"
                    ? "Nächste Aktion nach dem Startlauf direkt abarbeiten."
                    : "Konkrete nächste Aktion eintragen."),
        };

        // Overall status comes from the seven reconciliation statuses, not from the protocol
        // status directly.
        var status = StrengsterStatus(punkte.Select(punkt => punkt.Status).ToArray());
        // Counted so the summary and the report section can report warnings apart from blocking
        // points.
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var blockierende = punkte.Count(punkt => punkt.Blockierend);
        // All three conditions are needed; the status test adds a further guard beyond the count
        // of blocking points.
        var abgabebereit = protokoll.ProtokollBereit &&
            blockierende == 0 &&
            !IstSperre(status);
        // Here blocking points take priority over warnings, unlike the single-pass choice in the
        // protocol method.
        var erstePflichtaktion = punkte.FirstOrDefault(punkt => punkt.Blockierend) ??
            punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        // The number is formatted with two digits and followed by the area name, e.g. "05
        // Prüfpunkte: ...".
        var naechsteAktion = erstePflichtaktion is not null
            ? $"{erstePflichtaktion.Nummer:00} {erstePflichtaktion.Bereich}: " +
              erstePflichtaktion.NaechsteAktion
            : "Startlauf-Nachweis abgeben und nach dem Feldlauf Exportpaket erneut prüfen.";
        // The not-ready text repeats the chosen next action, so the hint alone tells the operator
        // what to do.
        var abgabehinweis = abgabebereit
            ? "Startlauf-Nachweis abgabebereit: Protokollzeile, Stationen, " +
              "Freigabe, Prüfpunkte und Vor-TX-FB1-Regel passen zusammen."
            : "Startlauf-Nachweis noch nicht abgabebereit: " + naechsteAktion;

        // The OK count is derived, not counted: with seven points, one warning and two blocking
        // points the summary reads "4/7 OK, 1 Warnung(en), 2 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich(
            Status: status,
            NachweisAbgabebereit: abgabebereit,
            AnzahlPunkte: punkte.Length,
            WarnendePunkte: warnungen,
            BlockierendePunkte: blockierende,
            Kurzfassung: $"Feldversuch-Startlauf-Nachweisabgleich: " +
                $"{punkte.Length - warnungen - blockierende}/{punkte.Length} OK, " +
                $"{warnungen} Warnung(en), {blockierende} blockierend, " +
                $"Abgabe {(abgabebereit ? "bereit" : "gesperrt")}.",
            Abgabehinweis: abgabehinweis,
            NaechsteAktion: naechsteAktion,
            Punkte: punkte);
    }

    /// <summary>
    /// Bericht- und Exportabschnitt für den Startlauf-Nachweisabgleich.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt
        ErzeugeFeldversuchStartlaufNachweisabgleichBerichtAbschnitt(
            FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich nachweisabgleich)
    {
        // Each reconciliation point is rendered with its finding, e.g. "03 Zeitstempel OK:
        // Erstellt am ... UTC.".
        var details = string.Join(" · ",
            nachweisabgleich.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: " +
                punkt.Befund));
        // The hand-in hint serves as the section text, and the details start with readiness and
        // counts before the per-point findings.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Nachweisabgleich",
            nachweisabgleich.Status,
            nachweisabgleich.Abgabehinweis,
            $"Abgabebereit {(nachweisabgleich.NachweisAbgabebereit ? "ja" : "nein")} · " +
            $"blockierend {nachweisabgleich.BlockierendePunkte} · " +
            $"warnend {nachweisabgleich.WarnendePunkte} · {details}",
            nachweisabgleich.NaechsteAktion);
    }
}
