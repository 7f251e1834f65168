/*
 * Builds the export overview and the field-test report for a radio link from source rows,
 * attachments, field notes and optional multi-station and start-folder checks. ErzeugeUebersicht
 * cleans the source rows and rolls their statuses into an overall status. Every report overload
 * fills its missing inputs with defaults and calls the seven-parameter ErzeugeBerichtVorlage,
 * which runs PruefeBericht, builds the sections and derives the report status. Statuses are
 * classified everywhere by case-insensitive substring tests in IstSperre and IstWarnung, and
 * StrengsterStatus reduces any set of them to "Sperre", "Warnung" or "OK". Bereinige swaps blank
 * text for fixed fallback texts, and several checks then treat those fallbacks as unfilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The class has only static methods and no fields, so calls share no state and can run in any
/// order.
/// </summary>
public static class FunkbrueckeFeldtestExport
{
    /// <summary>
    /// Returns an overview whose status and next action come only from the cleaned source rows; the
    /// station and link fields are just cleaned and passed through. An empty source list gives
    /// "OK", a summary with zero counts and the archive message as next action.
    /// </summary>
    public static FunkbrueckeFeldtestExportUebersicht ErzeugeUebersicht(
        DateTimeOffset erstelltAm,
        string softwareVersion,
        string station,
        string gegenstation,
        string frequenz,
        string betriebsart,
        IReadOnlyList<FunkbrueckeFeldtestExportQuelle> quellen)
    {
        // Each row is copied with `with` so the caller's rows are not changed. A blank Status
        // becomes "offen", and IstWarnung matches that, so a row without a status counts as a
        // warning and not as OK.
        var bereinigteQuellen = quellen
            .Select(quelle => quelle with
            {
                Bereich = Bereinige(quelle.Bereich, "Unbekannt"),
                Status = Bereinige(quelle.Status, "offen"),
                Nachweis = Bereinige(quelle.Nachweis, "kein Nachweis"),
                Detail = Bereinige(quelle.Detail, "keine Details"),
                NaechsteAktion = Bereinige(quelle.NaechsteAktion, "prüfen")
            })
            .ToArray();

        // A status is a block if it contains "Sperre", "gesperrt" or "Fehler" anywhere, in any
        // case, so "Funkfehler" counts as a block.
        var sperren = bereinigteQuellen.Count(quelle => IstSperre(quelle.Status));
        var warnungen = bereinigteQuellen.Count(quelle => IstWarnung(quelle.Status));
        // OK is whatever remains after blocks and warnings are subtracted from the row count, so a
        // status like "OK" or "erledigt" lands here.
        var ok = bereinigteQuellen.Length - sperren - warnungen;
        // A block outranks a warning: with 1 block and 3 warnings the overall status is "Sperre".
        var gesamtstatus = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        // Blocked rows are listed before warning rows, and each group keeps its input order. For
        // rows [A: offen, B: Sperre] the result is "B: <its action>", not A. FirstOrDefault gives
        // null only when no row is flagged, and that null selects the closing message.
        var naechsteAktion = bereinigteQuellen
            .Where(quelle => IstSperre(quelle.Status))
            .Concat(bereinigteQuellen.Where(quelle => IstWarnung(quelle.Status)))
            .Select(quelle => quelle.Bereich + ": " + quelle.NaechsteAktion)
            .FirstOrDefault() ?? "Feldtestpaket kann mit den aktuellen Nachweisen gesichert werden.";

        // Example summary for rows with statuses OK, offen and Fehler: "Feldtest-Export: 3
        // Nachweisbereich(e), 1 OK, 1 Warnung(en), 1 Sperre(n)."
        return new FunkbrueckeFeldtestExportUebersicht(
            erstelltAm,
            Bereinige(softwareVersion, "unbekannt"),
            Bereinige(station, "unbekannte Station"),
            Bereinige(gegenstation, "unbekannte Gegenstation"),
            Bereinige(frequenz, "unbekannte Frequenz"),
            Bereinige(betriebsart, "unbekannte Betriebsart"),
            gesamtstatus,
            $"Feldtest-Export: {bereinigteQuellen.Length} Nachweisbereich(e), {ok} OK, {warnungen} Warnung(en), {sperren} Sperre(n).",
            naechsteAktion,
            bereinigteQuellen);
    }

    /// <summary>
    /// Empty notes become "noch nicht ausgefüllt" after cleaning, so the four note checks in
    /// PruefeBericht report warnings. The neutral field-team notes pass every field-team check, and
    /// no multi-station, mesh or start-folder input is used.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen)
    {
        return ErzeugeBerichtVorlage(
            uebersicht,
            anlagen,
            new FunkbrueckeFeldtestNotizen("", "", "", "", ""),
            ErzeugeNeutraleFeldteamNotizen(),
            Array.Empty<FunkbrueckeMehrstationsFeldtestBewertung>(),
            null,
            null);
    }

    /// <summary>
    /// Same as the two-argument form, but with caller notes; the field team still uses the neutral
    /// notes that pass every check.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen)
    {
        return ErzeugeBerichtVorlage(
            uebersicht,
            anlagen,
            notizen,
            ErzeugeNeutraleFeldteamNotizen(),
            Array.Empty<FunkbrueckeMehrstationsFeldtestBewertung>(),
            null,
            null);
    }

    /// <summary>
    /// Passes multi-station ratings along; a non-empty list adds a multi-station section, a
    /// follow-up section and one check point per rating.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        return ErzeugeBerichtVorlage(
            uebersicht,
            anlagen,
            notizen,
            ErzeugeNeutraleFeldteamNotizen(),
            mehrstationsBewertungen,
            null,
            null);
    }

    /// <summary>
    /// Lets the caller supply real field-team notes, which can then block the report through a
    /// missing test release.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        FunkbrueckeFeldteamNotizen feldteam,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        return ErzeugeBerichtVorlage(
            uebersicht,
            anlagen,
            notizen,
            feldteam,
            mehrstationsBewertungen,
            null,
            null);
    }

    /// <summary>
    /// Adds the mesh restart check, which goes only to the evaluation section built in
    /// FunkbrueckeFeldtestBeta.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        MeshAusgangskorbNeustartPruefung? meshNeustartPruefung)
    {
        return ErzeugeBerichtVorlage(
            uebersicht,
            anlagen,
            notizen,
            ErzeugeNeutraleFeldteamNotizen(),
            mehrstationsBewertungen,
            meshNeustartPruefung,
            null);
    }

    /// <summary>
    /// Works in this order: clean the inputs, run PruefeBericht on the cleaned values, build nine
    /// fixed sections, append up to seven optional ones, then take the strictest status and the
    /// first flagged next action from them.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtVorlage ErzeugeBerichtVorlage(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        FunkbrueckeFeldteamNotizen feldteam,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        MeshAusgangskorbNeustartPruefung? meshNeustartPruefung,
        FunkbrueckeBetaStartmappenGegenpruefung? startmappenGegenpruefung = null)
    {
        // Attachments are cleaned before the check and the sections, so a blank Status reads
        // "offen" and counts as a warning in both places.
        var bereinigteAnlagen = anlagen
            .Select(anlage => anlage with
            {
                Name = Bereinige(anlage.Name, "Anlage"),
                Status = Bereinige(anlage.Status, "offen"),
                Pfad = Bereinige(anlage.Pfad, "noch nicht erstellt"),
                Hinweis = Bereinige(anlage.Hinweis, "Nachweis prüfen.")
            })
            .ToArray();

        // The stations fallback is built from the overview, so blank stations still name both
        // station and counterpart and pass PruefeStationen. A caller-supplied station list is kept
        // as written and may fail that check.
        var berichtNotizen = new FunkbrueckeFeldtestNotizen(
            Bereinige(notizen.Beobachtung, "noch nicht ausgefüllt"),
            Bereinige(notizen.Ursache, "noch nicht ausgefüllt"),
            Bereinige(notizen.Massnahme, "noch nicht ausgefüllt"),
            Bereinige(notizen.Ergebnis, "noch nicht ausgefüllt"),
            Bereinige(notizen.BeteiligteStationen, uebersicht.Station + ", " + uebersicht.Gegenstation));

        // The cleaned team notes are used for both the section and the check, so a blank field
        // shows up as "... offen" in both.
        var berichtFeldteam = BereinigeFeldteam(feldteam);
        var feldteamAbschnitt = ErzeugeFeldteamBerichtAbschnitt(berichtFeldteam);

        // The notes count as filled only when all four fields hold real text; the stations field
        // plays no part here.
        var notizenAusgefuellt = IstAusgefuellt(berichtNotizen.Beobachtung)
            && IstAusgefuellt(berichtNotizen.Ursache)
            && IstAusgefuellt(berichtNotizen.Massnahme)
            && IstAusgefuellt(berichtNotizen.Ergebnis);
        // The check gets the cleaned notes and attachments, so its results match the texts shown
        // in the sections.
        var berichtpruefung = PruefeBericht(uebersicht, bereinigteAnlagen, berichtNotizen, berichtFeldteam, mehrstationsBewertungen, startmappenGegenpruefung);

        // An attachment counts once if its status is a warning, a block or both, so the section
        // reports "open or notable" and not a split count.
        var anlagenWarnungen = bereinigteAnlagen.Count(anlage => IstWarnung(anlage.Status) || IstSperre(anlage.Status));
        // These counts are taken again from the overview's sources, so the deviations section
        // follows the overview and not the attachment list.
        var sperren = uebersicht.Quellen.Count(quelle => IstSperre(quelle.Status));
        var warnungen = uebersicht.Quellen.Count(quelle => IstWarnung(quelle.Status));
        // Only flagged sources are listed, each as area plus detail; an empty array picks the "no
        // open points" texts below.
        var abweichungen = uebersicht.Quellen
            .Where(quelle => IstSperre(quelle.Status) || IstWarnung(quelle.Status))
            .Select(quelle => quelle.Bereich + ": " + quelle.Detail)
            .ToArray();
        // The attachments section never blocks: blocked attachments are still shown only as
        // "Warnung" here, although the check point from PruefeAnlage is "Sperre".
        var anlagenStatus = anlagenWarnungen == 0 ? "OK" : "Warnung";
        // The follow-up evaluation is built only when at least one rating exists; null later skips
        // the follow-up section and its status.
        var mehrstationsAbschnitt = mehrstationsBewertungen.Count == 0
            ? null
            : FunkbrueckeFeldtestBeta.PruefeEchteFunkspuren(mehrstationsBewertungen);
        // The evaluation section is always built and always placed last among the fixed sections;
        // its status feeds the report status.
        var auswertungAbschnitt = FunkbrueckeFeldtestBeta.ErzeugeBerichtAuswertung(
            uebersicht,
            berichtpruefung,
            mehrstationsBewertungen,
            meshNeustartPruefung,
            mehrstationsAbschnitt);
        // Depends on the multi-station evaluation above, so it appears only when ratings were
        // given.
        var funkspurNacharbeitAbschnitt = mehrstationsAbschnitt is null
            ? null
            : FunkbrueckeFeldtestBeta.ErzeugeFunkspurNacharbeitBerichtAbschnitt(mehrstationsAbschnitt);
        // The workflow-evidence section exists only when a start-folder counter-check was passed
        // in.
        var ablaufbelegeAbschnitt = startmappenGegenpruefung is null
            ? null
            : ErzeugeAblaufbelegBerichtAbschnitt(startmappenGegenpruefung);
        // These four sections are built from sources with fixed area names and are null when no
        // such source exists in the overview.
        var technischeStartfreigabeAbschnitt = ErzeugeTechnischeStartfreigabeBerichtAbschnitt(uebersicht);
        var feldtestdatenFokusAbschnitt = ErzeugeFeldtestdatenFokusBerichtAbschnitt(uebersicht);
        var einfrierstandAbschnitt = ErzeugeEinfrierstandBerichtAbschnitt(uebersicht);
        var feldtestoffenVorpruefungAbschnitt = ErzeugeFeldtestoffenVorpruefungBerichtAbschnitt(uebersicht);
        // The nine fixed sections always come in this order, and the optional ones are appended
        // after them. The short-summary section shows the creation time converted to the machine's
        // local time.
        var abschnitteMitFunkspur = new[]
        {
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Kurzfassung",
                uebersicht.Gesamtstatus,
                uebersicht.Kurzfassung,
                $"Berichtstand {uebersicht.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}, Software {uebersicht.SoftwareVersion}.",
                uebersicht.NaechsteAktion),
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Stationen und Funkweg",
                "OK",
                $"{uebersicht.Station} nach {uebersicht.Gegenstation} auf {uebersicht.Frequenz} in {uebersicht.Betriebsart}.",
                "Station, Gegenstation, Frequenz und Betriebsart aus der laufenden Oberfläche übernommen.",
                "Bei echtem Feldtest Standort, Antenne, Leistung und Wetter ergänzen."),
            feldteamAbschnitt,
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Nachweise",
                anlagenStatus,
                $"{bereinigteAnlagen.Length} Anlage(n), {anlagenWarnungen} davon offen oder auffällig.",
                string.Join("; ", bereinigteAnlagen.Select(anlage => anlage.Name + ": " + anlage.Status)),
                anlagenWarnungen == 0 ? "Berichtspaket kann abgelegt werden." : "Offene Anlagen erzeugen und Bericht erneut exportieren."),
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Berichtprüfung",
                berichtpruefung.Gesamtstatus,
                berichtpruefung.Kurzfassung,
                string.Join("; ", berichtpruefung.Pruefpunkte.Select(punkt => punkt.Bereich + ": " + punkt.Status)),
                berichtpruefung.NaechsteAktion),
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Abweichungen",
                sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK",
                abweichungen.Length == 0 ? "Keine offenen Punkte in der Exportübersicht." : string.Join(" | ", abweichungen),
                $"{warnungen} Warnung(en), {sperren} Sperre(n) in der Exportübersicht.",
                abweichungen.Length == 0 ? "Feldtest mit Gegenstation bestätigen." : uebersicht.NaechsteAktion),
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Nächster Versuch",
                uebersicht.Gesamtstatus,
                "Dieser Abschnitt führt Beobachtung, Ursache, Maßnahme und Ergebnis des nächsten Feldversuchs zusammen.",
                notizenAusgefuellt ? "Feldnotizen sind ausgefüllt." : "Feldnotizen sind noch unvollständig.",
                notizenAusgefuellt ? "Bericht mit Gegenstation abgleichen." : "Beobachtung, Ursache, Maßnahme und Ergebnis ergänzen."),
            new FunkbrueckeFeldtestBerichtAbschnitt(
                "Feldnotizen",
                notizenAusgefuellt ? "OK" : "offen",
                $"Beobachtung: {berichtNotizen.Beobachtung} | Ursache: {berichtNotizen.Ursache} | Maßnahme: {berichtNotizen.Massnahme} | Ergebnis: {berichtNotizen.Ergebnis}",
                "Beteiligte Stationen: " + berichtNotizen.BeteiligteStationen,
                notizenAusgefuellt ? "Feldnotizen im Bericht ablegen." : "Offene Notizfelder ausfüllen."),
            auswertungAbschnitt
        };
        // Each optional section is appended only when present, in a fixed order: follow-up,
        // multi-station results, workflow evidence, technical start release, open-data focus,
        // freeze state, freeze pre-check.
        if (funkspurNacharbeitAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { funkspurNacharbeitAbschnitt })
                .ToArray();
        }
        // This section is added straight from the ratings and needs no null check: it exists
        // exactly when the list is non-empty.
        if (mehrstationsBewertungen.Count > 0)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { ErzeugeMehrstationsBerichtAbschnitt(mehrstationsBewertungen) })
                .ToArray();
        }
        if (ablaufbelegeAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { ablaufbelegeAbschnitt })
                .ToArray();
        }
        if (technischeStartfreigabeAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { technischeStartfreigabeAbschnitt })
                .ToArray();
        }
        if (feldtestdatenFokusAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { feldtestdatenFokusAbschnitt })
                .ToArray();
        }
        if (einfrierstandAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { einfrierstandAbschnitt })
                .ToArray();
        }
        if (feldtestoffenVorpruefungAbschnitt is not null)
        {
            abschnitteMitFunkspur = abschnitteMitFunkspur
                .Concat(new[] { feldtestoffenVorpruefungAbschnitt })
                .ToArray();
        }
        // Absent optional sections count as "OK", so they cannot raise the status. The
        // multi-station, notes and deviation sections are not listed separately, but the check
        // status and overview status already include the same inputs.
        var berichtStatus = StrengsterStatus(
            uebersicht.Gesamtstatus,
            anlagenWarnungen > 0 ? "Warnung" : "OK",
            berichtpruefung.Gesamtstatus,
            feldteamAbschnitt.Status,
            auswertungAbschnitt.Status,
            funkspurNacharbeitAbschnitt?.Status ?? "OK",
            ablaufbelegeAbschnitt?.Status ?? "OK",
            technischeStartfreigabeAbschnitt?.Status ?? "OK",
            feldtestdatenFokusAbschnitt?.Status ?? "OK",
            einfrierstandAbschnitt?.Status ?? "OK",
            feldtestoffenVorpruefungAbschnitt?.Status ?? "OK");
        // Takes the first flagged section in report order, without putting blocks first. If the
        // short summary is "Warnung", its action wins even when a later section is "Sperre".
        var berichtNaechsteAktion = abschnitteMitFunkspur
            .FirstOrDefault(abschnitt => IstSperre(abschnitt.Status) || IstWarnung(abschnitt.Status))
            ?.NaechsteAktion ?? "Feldtestbericht ablegen und mit der Gegenstation abgleichen.";

        // The report ID is "FB-FELD-" plus 14 digits of the creation time in its own offset. The
        // short summary shows local time, so the two times can differ.
        return new FunkbrueckeFeldtestBerichtVorlage(
            "FB-FELD-" + uebersicht.ErstelltAm.ToString("yyyyMMddHHmmss"),
            uebersicht.ErstelltAm,
            "FunkBrücke Feldtestbericht",
            berichtStatus,
            $"Feldtestbericht: {uebersicht.Kurzfassung} Anlagen offen/auffällig: {anlagenWarnungen}.",
            berichtNaechsteAktion,
            uebersicht,
            abschnitteMitFunkspur,
            bereinigteAnlagen,
            berichtpruefung,
            berichtNotizen,
            berichtFeldteam);
    }

    /// <summary>
    /// A check without field-team or multi-station input; the neutral team notes add four OK
    /// points.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtPruefung PruefeBericht(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen)
    {
        return PruefeBericht(
            uebersicht,
            anlagen,
            notizen,
            ErzeugeNeutraleFeldteamNotizen(),
            Array.Empty<FunkbrueckeMehrstationsFeldtestBewertung>());
    }

    /// <summary>
    /// Adds one check point per multi-station rating; the field team again uses the neutral notes.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtPruefung PruefeBericht(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        return PruefeBericht(
            uebersicht,
            anlagen,
            notizen,
            ErzeugeNeutraleFeldteamNotizen(),
            mehrstationsBewertungen);
    }

    /// <summary>
    /// Returns one check point per item in a fixed order: five note points, four field-team points,
    /// then attachments, sources, ratings and an optional workflow point. Notes and attachments are
    /// not cleaned here, so direct callers must pass non-null statuses, because the substring tests
    /// call Contains on them.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtPruefung PruefeBericht(
        FunkbrueckeFeldtestExportUebersicht uebersicht,
        IReadOnlyList<FunkbrueckeFeldtestBerichtAnlage> anlagen,
        FunkbrueckeFeldtestNotizen notizen,
        FunkbrueckeFeldteamNotizen feldteam,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen,
        FunkbrueckeBetaStartmappenGegenpruefung? startmappenGegenpruefung = null)
    {
        // PruefeNotizfeld cleans each field itself, but PruefeStationen gets the raw stations
        // text; when a direct caller leaves it blank, this point is "Sperre".
        var pruefpunkte = new List<FunkbrueckeFeldtestBerichtPruefpunkt>
        {
            PruefeNotizfeld("Beobachtung", notizen.Beobachtung, "Echte Empfangs- oder Sende-Beobachtung ergänzen."),
            PruefeNotizfeld("Ursache", notizen.Ursache, "Vermutete Ursache oder `keine Abweichung` eintragen."),
            PruefeNotizfeld("Maßnahme", notizen.Massnahme, "Getroffene oder geplante Maßnahme eintragen."),
            PruefeNotizfeld("Ergebnis", notizen.Ergebnis, "Ausgang des Versuchs mit ACK, Route, Datei oder Fehlerbild eintragen."),
            PruefeStationen(notizen.BeteiligteStationen, uebersicht.Station, uebersicht.Gegenstation)
        };
        // Team notes are cleaned here as well, so blank fields read as "... offen" and become
        // warnings or a block.
        pruefpunkte.AddRange(PruefeFeldteam(BereinigeFeldteam(feldteam)));
        // Each attachment and source status becomes exactly "Sperre", "Warnung" or "OK", so
        // StrengsterStatus below works on normalised values.
        pruefpunkte.AddRange(anlagen.Select(PruefeAnlage));
        pruefpunkte.AddRange(uebersicht.Quellen.Select(PruefeExportQuelle));
        pruefpunkte.AddRange(mehrstationsBewertungen.Select(PruefeMehrstationsBewertung));
        // Without a counter-check there is no workflow point at all, not even a warning.
        if (startmappenGegenpruefung is not null)
        {
            pruefpunkte.Add(PruefeAblaufbelege(startmappenGegenpruefung));
        }

        // With 12 points of which one is "Warnung" and none is a block, the overall status is
        // "Warnung".
        var gesamtstatus = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        var sperren = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        var warnungen = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        // Blocks come before warnings, unlike the report's next action, which follows section
        // order. Example: a missing station ("Sperre") beats an empty observation ("Warnung") even
        // though it comes later in the list.
        var naechsteAktion = pruefpunkte
            .Where(punkt => IstSperre(punkt.Status))
            .Concat(pruefpunkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => punkt.Bereich + ": " + punkt.NaechsteAktion)
            .FirstOrDefault() ?? "Berichtspaket mit Gegenstation abgleichen und archivieren.";

        return new FunkbrueckeFeldtestBerichtPruefung(
            gesamtstatus,
            $"Berichtprüfung: {pruefpunkte.Count} Prüfpunkt(e), {warnungen} Warnung(en), {sperren} Sperre(n).",
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Finds the workflow-evidence point by its area name, ignoring case, and takes the first
    /// match.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeAblaufbelegBerichtAbschnitt(
        FunkbrueckeBetaStartmappenGegenpruefung startmappenGegenpruefung)
    {
        var ablaufbelege = startmappenGegenpruefung.Pruefpunkte
            .FirstOrDefault(punkt => punkt.Bereich.Equals("Feldversuchs-Ablaufbelege", StringComparison.OrdinalIgnoreCase));

        // A counter-check without that point yields a warning section and not null, so the section
        // still appears and asks for a new export.
        if (ablaufbelege is null)
        {
            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Feldversuchs-Ablaufbelege",
                "Warnung",
                "Die Startmappen-Gegenprüfung enthält noch keinen Feldversuchs-Ablauf.",
                "Ablaufbelege entstehen erst, wenn die Startmappe den Feldversuchs-Ablauf enthält.",
                "Startmappe mit Feldversuchs-Ablauf exportieren und Bericht erneut erzeugen.");
        }

        // The status is copied as it is. The archive action is used only for a status exactly
        // equal to "OK" (ordinal comparison), so "ok" shows the point's own next action.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuchs-Ablaufbelege",
            ablaufbelege.Status,
            ablaufbelege.Befund,
            ablaufbelege.Erwartung,
            ablaufbelege.Status == "OK"
                ? "Ablaufbelege mit Bericht und Startprotokoll archivieren."
                : ablaufbelege.NaechsteAktion);
    }

    /// <summary>
    /// Returns null when no source is named "Technische Startfreigabe" (any case), and the caller
    /// then leaves this section out.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt? ErzeugeTechnischeStartfreigabeBerichtAbschnitt(
        FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var quelle = uebersicht.Quellen.FirstOrDefault(kandidat =>
            kandidat.Bereich.Equals("Technische Startfreigabe", StringComparison.OrdinalIgnoreCase));
        if (quelle is null)
        {
            return null;
        }

        // Evidence goes into the content slot and detail into the notes slot; the focus section
        // below uses the opposite order.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Technische Startfreigabe",
            quelle.Status,
            quelle.Nachweis,
            quelle.Detail,
            quelle.Status == "OK"
                ? "Technische Startfreigabe mit Startmappe und Startprotokoll archivieren."
                : quelle.NaechsteAktion);
    }

    /// <summary>
    /// Looks up the "Offene Feldtestdaten" source; null means the section is skipped.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt? ErzeugeFeldtestdatenFokusBerichtAbschnitt(
        FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var quelle = uebersicht.Quellen.FirstOrDefault(kandidat =>
            kandidat.Bereich.Equals("Offene Feldtestdaten", StringComparison.OrdinalIgnoreCase));
        if (quelle is null)
        {
            return null;
        }

        // Detail comes first and evidence second, the reverse of the sibling builders.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Fokus offene Feldtestdaten",
            quelle.Status,
            quelle.Detail,
            quelle.Nachweis,
            quelle.Status == "OK"
                ? "Fokuslage ohne Sperren mit Startmappe und Exportübersicht archivieren."
                : quelle.NaechsteAktion);
    }

    /// <summary>
    /// Looks up the freeze-state source; its status feeds the report status only when the source
    /// exists.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt? ErzeugeEinfrierstandBerichtAbschnitt(
        FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var quelle = uebersicht.Quellen.FirstOrDefault(kandidat =>
            kandidat.Bereich.Equals("FB2-/Mesh-Einfrierstand", StringComparison.OrdinalIgnoreCase));
        if (quelle is null)
        {
            return null;
        }

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "FB2-/Mesh-Einfrierstand",
            quelle.Status,
            quelle.Nachweis,
            quelle.Detail,
            quelle.Status == "OK"
                ? "Einfrierstand mit Startmappe, Startentscheidung und Protokolldokument archivieren."
                : quelle.NaechsteAktion);
    }

    /// <summary>
    /// Looks up the freeze pre-check source. As in the sibling builders, only a status exactly "OK"
    /// gets the archive text.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt? ErzeugeFeldtestoffenVorpruefungBerichtAbschnitt(
        FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var quelle = uebersicht.Quellen.FirstOrDefault(kandidat =>
            kandidat.Bereich.Equals("Feldtestoffene Einfrierpunkte", StringComparison.OrdinalIgnoreCase));
        if (quelle is null)
        {
            return null;
        }

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldtestoffene Einfrierpunkte",
            quelle.Status,
            quelle.Nachweis,
            quelle.Detail,
            quelle.Status == "OK"
                ? "Vorprüfung mit Startmappe, Startentscheidung und erstem Feldtestbericht archivieren."
                : quelle.NaechsteAktion);
    }

    /// <summary>
    /// Check-point version of the workflow-evidence lookup; it matches the section builder above
    /// but uses the check-point shape and the wording for a re-check.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeAblaufbelege(
        FunkbrueckeBetaStartmappenGegenpruefung startmappenGegenpruefung)
    {
        var ablaufbelege = startmappenGegenpruefung.Pruefpunkte
            .FirstOrDefault(punkt => punkt.Bereich.Equals("Feldversuchs-Ablaufbelege", StringComparison.OrdinalIgnoreCase));

        // A missing workflow point gives a warning, not a block.
        if (ablaufbelege is null)
        {
            return new FunkbrueckeFeldtestBerichtPruefpunkt(
                "Ablaufbelege",
                "Warnung",
                "Die Gegenprüfung enthält noch keinen Feldversuchs-Ablauf.",
                "Startmappe mit Feldversuchs-Ablauf exportieren und Bericht erneut prüfen.");
        }

        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            "Ablaufbelege",
            ablaufbelege.Status,
            ablaufbelege.Befund,
            ablaufbelege.Status == "OK"
                ? "Ablaufbelege sind berichtsfähig."
                : ablaufbelege.NaechsteAktion);
    }

    /// <summary>
    /// Substring test, so statuses like "gesperrt" or "Fehlerbild" count as blocks. A status can
    /// match both this and IstWarnung; every caller tests this one first.
    /// </summary>
    private static bool IstSperre(string status)
    {
        return status.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
            || status.Contains("gesperrt", StringComparison.OrdinalIgnoreCase)
            || status.Contains("Fehler", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// "offen", "bereit", "unbekannt" and "fehlt" also count as warnings, so "Sendebereit" counts
    /// as a warning and not as OK.
    /// </summary>
    private static bool IstWarnung(string status)
    {
        return status.Contains("Warnung", StringComparison.OrdinalIgnoreCase)
            || status.Contains("offen", StringComparison.OrdinalIgnoreCase)
            || status.Contains("bereit", StringComparison.OrdinalIgnoreCase)
            || status.Contains("unbekannt", StringComparison.OrdinalIgnoreCase)
            || status.Contains("fehlt", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Each text avoids "offen", "fehlt" and "nicht erfasst", and the release contains
    /// "freigegeben", so all four field-team checks on these notes give "OK".
    /// </summary>
    private static FunkbrueckeFeldteamNotizen ErzeugeNeutraleFeldteamNotizen()
    {
        return new FunkbrueckeFeldteamNotizen(
            "Feldteamdaten bei diesem Bericht nicht geprüft.",
            "Standort bei diesem Bericht nicht geprüft.",
            "Antenne bei diesem Bericht nicht geprüft.",
            "Testfreigabe für diesen Bericht freigegeben.");
    }

    /// <summary>
    /// Blank input becomes "noch nicht ausgefüllt", which IstAusgefuellt rejects, so blank and the
    /// fallback text are treated the same.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeNotizfeld(string bereich, string wert, string naechsteAktion)
    {
        var bereinigt = Bereinige(wert, "noch nicht ausgefüllt");
        // Text containing "echte Beobachtung" is taken as template text. "Hier echte Beobachtung
        // eintragen" gives a warning, while "Rauschen auf Kanal" passes.
        var platzhalter = !IstAusgefuellt(bereinigt) || bereinigt.Contains("echte Beobachtung", StringComparison.OrdinalIgnoreCase);
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            bereich,
            platzhalter ? "Warnung" : "OK",
            platzhalter ? $"{bereich} ist noch ein Platzhalter oder leer." : $"{bereich} ist ausgefüllt.",
            platzhalter ? naechsteAktion : "Keine Nacharbeit nötig.");
    }

    /// <summary>
    /// Requires both station names as case-insensitive substrings of the stations text; a blank
    /// text cleans to "" and blocks.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeStationen(string stationen, string station, string gegenstation)
    {
        var bereinigt = Bereinige(stationen, "");
        // With station "DL1" and counterpart "DL2", the text "dl1, dl2, Relais" gives OK, and
        // "DL1" alone gives "Sperre".
        var auffaellig = IstAusgefuellt(bereinigt)
            && bereinigt.Contains(station, StringComparison.OrdinalIgnoreCase)
            && bereinigt.Contains(gegenstation, StringComparison.OrdinalIgnoreCase);
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            "Beteiligte Stationen",
            auffaellig ? "OK" : "Sperre",
            auffaellig ? "Station und Gegenstation sind im Bericht genannt." : "Station oder Gegenstation fehlt in den Feldnotizen.",
            auffaellig ? "Keine Nacharbeit nötig." : "Alle beteiligten Stationen samt Weiterleiter eintragen.");
    }

    /// <summary>
    /// Each blank field gets a fallback that contains "offen", so IstFeldteamFeldOffen later treats
    /// it as missing.
    /// </summary>
    private static FunkbrueckeFeldteamNotizen BereinigeFeldteam(FunkbrueckeFeldteamNotizen feldteam)
    {
        return new FunkbrueckeFeldteamNotizen(
            Bereinige(feldteam.TeilnehmerBestaetigung, "Teilnehmerbestätigung offen"),
            Bereinige(feldteam.Standort, "Standort offen"),
            Bereinige(feldteam.Antenne, "Antenne offen"),
            Bereinige(feldteam.Testfreigabe, "Testfreigabe offen"));
    }

    /// <summary>
    /// The section status comes from BewerteFeldteamStatus, which is the same rule the check points
    /// use, so section and check agree.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldteamBerichtAbschnitt(FunkbrueckeFeldteamNotizen feldteam)
    {
        var status = BewerteFeldteamStatus(feldteam);
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldteam",
            status,
            $"Teilnehmer: {feldteam.TeilnehmerBestaetigung} | Standort: {feldteam.Standort} | Antenne: {feldteam.Antenne} | Testfreigabe: {feldteam.Testfreigabe}",
            "Feldteam-Eingaben aus dem Protokoll-Tab; Funkdaten stehen zusätzlich in Exportübersicht und Startpaket.",
            status == "OK" ? "Feldteamdaten mit allen beteiligten Stationen abgleichen." : "Teilnehmer, Standort, Antenne und ausdrückliche Testfreigabe vervollständigen.");
    }

    /// <summary>
    /// Three descriptive fields only warn; the release is checked separately and blocks.
    /// </summary>
    private static IReadOnlyList<FunkbrueckeFeldtestBerichtPruefpunkt> PruefeFeldteam(FunkbrueckeFeldteamNotizen feldteam)
    {
        return new[]
        {
            PruefeFeldteamFeld("Feldteam: Teilnehmer", feldteam.TeilnehmerBestaetigung, false, "Teilnehmer und Rollen bestätigen."),
            PruefeFeldteamFeld("Feldteam: Standort", feldteam.Standort, false, "Standort oder portable Lage ergänzen."),
            PruefeFeldteamFeld("Feldteam: Antenne", feldteam.Antenne, false, "Antenne, Aufbauhöhe oder Kopplung ergänzen."),
            PruefeTestfreigabe(feldteam.Testfreigabe)
        };
    }

    /// <summary>
    /// With sperrt false an open field gives "Warnung"; every caller in this class passes false.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeFeldteamFeld(string bereich, string wert, bool sperrt, string naechsteAktion)
    {
        var offen = IstFeldteamFeldOffen(wert);
        var status = offen ? sperrt ? "Sperre" : "Warnung" : "OK";
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            bereich,
            status,
            offen ? $"{bereich} ist noch offen." : $"{bereich} ist ausgefüllt.",
            offen ? naechsteAktion : "Keine Nacharbeit nötig.");
    }

    /// <summary>
    /// Anything not clearly confirmed blocks, including text with no recognised word.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeTestfreigabe(string testfreigabe)
    {
        var freigegeben = IstTestfreigabeBestaetigt(testfreigabe);
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            "Feldteam: Testfreigabe",
            freigegeben ? "OK" : "Sperre",
            freigegeben ? "Die Testfreigabe ist ausdrücklich bestätigt." : "Die ausdrückliche Testfreigabe fehlt oder ist noch offen.",
            freigegeben ? "Keine Nacharbeit nötig." : "Testleitung muss den Feldversuch ausdrücklich freigeben.");
    }

    /// <summary>
    /// The release is checked first: a missing release gives "Sperre" even if every other field is
    /// filled.
    /// </summary>
    private static string BewerteFeldteamStatus(FunkbrueckeFeldteamNotizen feldteam)
    {
        if (!IstTestfreigabeBestaetigt(feldteam.Testfreigabe))
        {
            return "Sperre";
        }

        // Any one open descriptive field lowers an otherwise released team to "Warnung".
        if (IstFeldteamFeldOffen(feldteam.TeilnehmerBestaetigung) || IstFeldteamFeldOffen(feldteam.Standort) || IstFeldteamFeldOffen(feldteam.Antenne))
        {
            return "Warnung";
        }

        return "OK";
    }

    /// <summary>
    /// Open means blank, a fallback text, or text with "offen", "fehlt" or "nicht erfasst".
    /// "Antenne offen" is open; "Dipol 10 m" is not.
    /// </summary>
    private static bool IstFeldteamFeldOffen(string wert)
    {
        var bereinigt = Bereinige(wert, "");
        return !IstAusgefuellt(bereinigt)
            || bereinigt.Contains("offen", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("fehlt", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("nicht erfasst", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Rejections are checked before acceptance words because "nicht freigegeben" contains
    /// "freigegeben" and would otherwise count as released.
    /// </summary>
    private static bool IstTestfreigabeBestaetigt(string wert)
    {
        var bereinigt = Bereinige(wert, "");
        // Text such as "freigegeben, Details offen" is rejected because it contains "offen".
        if (IstFeldteamFeldOffen(bereinigt)
            || bereinigt.Contains("nicht freigegeben", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("keine Freigabe", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("gesperrt", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // "ja" and "ok" must match the whole text, while the other words may appear anywhere; "Ja
        // bitte" is therefore not a release.
        return bereinigt.Contains("freigegeben", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("bestätigt", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("bestaetigt", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Equals("ok", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Equals("ja", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reduces any attachment status to "Sperre", "Warnung" or "OK"; the detail keeps the original
    /// status text and the path.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeAnlage(FunkbrueckeFeldtestBerichtAnlage anlage)
    {
        var status = IstSperre(anlage.Status) ? "Sperre" : IstWarnung(anlage.Status) ? "Warnung" : "OK";
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            "Anlage: " + anlage.Name,
            status,
            anlage.Status + ": " + anlage.Pfad,
            status == "OK" ? "Anlage mit Bericht archivieren." : anlage.Hinweis);
    }

    /// <summary>
    /// Reduces any source status to "Sperre", "Warnung" or "OK"; only non-OK points carry the
    /// source's own next action.
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeExportQuelle(FunkbrueckeFeldtestExportQuelle quelle)
    {
        var status = IstSperre(quelle.Status) ? "Sperre" : IstWarnung(quelle.Status) ? "Warnung" : "OK";
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            "Nachweis: " + quelle.Bereich,
            status,
            quelle.Nachweis + " · " + quelle.Detail,
            status == "OK" ? "Nachweis ist verwendbar." : quelle.NaechsteAktion);
    }

    /// <summary>
    /// Counts use exact status names (case-insensitive), while the overall status uses substring
    /// tests, so a status like "bereit" counts in none of the four counts. Example: OK, offen,
    /// Sperre gives "1/3 Fall/Fälle abgeschlossen, 0 Warnung(en), 1 Sperre(n), 1 offen" with status
    /// "Sperre".
    /// </summary>
    private static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeMehrstationsBerichtAbschnitt(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> bewertungen)
    {
        var gesamtstatus = StrengsterStatus(bewertungen.Select(bewertung => bewertung.Gesamtstatus).ToArray());
        var ok = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var warnungen = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        var sperren = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        var offen = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("offen", StringComparison.OrdinalIgnoreCase));
        var inhalt = string.Join(" | ", bewertungen.Select(FormatiereMehrstationsBerichtInhalt));
        var nachweise = string.Join(" | ", bewertungen.Select(FormatiereMehrstationsBerichtNachweis));
        // Takes the first rating in list order whose status is not exactly "OK", without putting
        // blocks first.
        var naechsteAktion = bewertungen.FirstOrDefault(bewertung => !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion
            ?? "Mehrstations-Nachweise mit Bericht und Anlagen archivieren.";

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Mehrstations-Ergebnisse",
            gesamtstatus,
            $"{ok}/{bewertungen.Count} Fall/Fälle abgeschlossen, {warnungen} Warnung(en), {sperren} Sperre(n), {offen} offen. {inhalt}",
            nachweise,
            naechsteAktion);
    }

    /// <summary>
    /// The area label pads the case number to two digits, so case 3 reads "Mehrstations-Fall 03".
    /// </summary>
    private static FunkbrueckeFeldtestBerichtPruefpunkt PruefeMehrstationsBewertung(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        var status = IstSperre(bewertung.Gesamtstatus) ? "Sperre" : IstWarnung(bewertung.Gesamtstatus) ? "Warnung" : "OK";
        // Without a saved result the detail says so; with one, blank fields get their own fallback
        // texts.
        var protokoll = bewertung.Ergebnis is null
            ? "noch kein gespeichertes Ergebnis"
            : $"Beobachtung: {Bereinige(bewertung.Ergebnis.Beobachtung, "keine Beobachtung")}; Nachweis: {Bereinige(bewertung.Ergebnis.Nachweis, "kein Nachweis")}; Abweichung: {Bereinige(bewertung.Ergebnis.Abweichung, "keine Abweichung")}";
        return new FunkbrueckeFeldtestBerichtPruefpunkt(
            $"Mehrstations-Fall {bewertung.Fall.Nummer:00}",
            status,
            $"{bewertung.Fall.Name}: {bewertung.Kurzfassung} {protokoll}",
            status == "OK" ? "Mehrstations-Nachweis ist berichtsfähig." : bewertung.NaechsteAktion);
    }

    /// <summary>
    /// Produces the content text for one case; "Erfolg bestätigt" depends only on the result's
    /// ErfolgBestaetigt flag.
    /// </summary>
    private static string FormatiereMehrstationsBerichtInhalt(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        if (bewertung.Ergebnis is null)
        {
            return $"Fall {bewertung.Fall.Nummer:00} {bewertung.Fall.Name}: {bewertung.Gesamtstatus}, noch kein gespeichertes Ergebnis.";
        }

        var erfolg = bewertung.Ergebnis.ErfolgBestaetigt ? "Erfolg bestätigt" : "Erfolg noch offen";
        return $"Fall {bewertung.Fall.Nummer:00} {bewertung.Fall.Name}: {bewertung.Gesamtstatus}, {erfolg}, Beobachtung: {Bereinige(bewertung.Ergebnis.Beobachtung, "keine Beobachtung")}, Abweichung: {Bereinige(bewertung.Ergebnis.Abweichung, "keine Abweichung")}";
    }

    /// <summary>
    /// Shows the saved evidence when a result exists; otherwise it shows the evidence the case
    /// expects, marked as open.
    /// </summary>
    private static string FormatiereMehrstationsBerichtNachweis(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        if (bewertung.Ergebnis is not null)
        {
            return $"Fall {bewertung.Fall.Nummer:00}: {Bereinige(bewertung.Ergebnis.Nachweis, "kein Nachweis")}";
        }

        return $"Fall {bewertung.Fall.Nummer:00}: Nachweis offen ({bewertung.Fall.Nachweis})";
    }

    /// <summary>
    /// Any blocking value gives "Sperre", then any warning value gives "Warnung"; everything else,
    /// including an empty list, gives "OK".
    /// </summary>
    private static string StrengsterStatus(params string[] statuswerte)
    {
        if (statuswerte.Any(IstSperre))
        {
            return "Sperre";
        }

        if (statuswerte.Any(IstWarnung))
        {
            return "Warnung";
        }

        return "OK";
    }

    /// <summary>
    /// Null, empty or whitespace gives the fallback; other text is trimmed, so "  DL1 " becomes
    /// "DL1".
    /// </summary>
    private static string Bereinige(string wert, string ersatz)
    {
        return string.IsNullOrWhiteSpace(wert) ? ersatz : wert.Trim();
    }

    /// <summary>
    /// Rejects blank text and three fallback texts exactly, ignoring case; a longer text that
    /// contains a fallback, such as "unbekannte Station, X", still counts as filled.
    /// </summary>
    private static bool IstAusgefuellt(string wert)
    {
        return !string.IsNullOrWhiteSpace(wert)
            && !wert.Equals("noch nicht ausgefüllt", StringComparison.OrdinalIgnoreCase)
            && !wert.Equals("unbekannte Station", StringComparison.OrdinalIgnoreCase)
            && !wert.Equals("unbekannte Gegenstation", StringComparison.OrdinalIgnoreCase);
    }
}
