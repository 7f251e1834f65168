/*
 * Holds a working description of the FB2 protocol and turns it into layer lookups, short status
 * texts, fixed freeze checkpoints and freeze decisions, and a precheck of the field-test-open
 * decisions. The checkpoint and decision lists are rebuilt on each call, and every summary method
 * counts them afresh, so the record's own state is limited to its constructor values. The precheck
 * keeps only decisions marked Feldtestoffen and maps each one to a precheck point by a substring
 * of its area name. The status of each point comes from saved multi-station evaluations: cases 2
 * or 3 count for routing and case 4 for file/resume. These are judged by the external
 * mandatory-field check, keyword searches in their result text and their overall status. The
 * points are then combined into one status, a readiness flag and a single next action.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kompakte Arbeitsfassung des FB2-Protokolls.
/// </summary>
public sealed record FunkbrueckeProtokollArbeitsfassung(
    string Version,
    string Titel,
    string ProduktiverPfad,
    string LaborPfad,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeProtokollSchicht> Schichten,
    IReadOnlyList<FunkbrueckeProtokollKompatibilitaetsRegel> KompatibilitaetsRegeln,
    IReadOnlyList<FunkbrueckeProtokollFeldtestVorgabe> FeldtestVorgaben)
{
    /// <summary>
    /// Returns the first layer whose Kennung matches ignoring case, or null if none does. When
    /// identifiers are duplicated, the earlier list entry wins.
    /// </summary>
    public FunkbrueckeProtokollSchicht? FindeSchicht(string kennung) =>
        Schichten.FirstOrDefault(schicht => schicht.Kennung.Equals(kennung, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Treats both Produktiv and Arbeitsfassung as productive. An unknown identifier yields false
    /// rather than an error.
    /// </summary>
    public bool IstProduktiverPfad(string kennung)
    {
        var schicht = FindeSchicht(kennung);
        return schicht is not null
           && (schicht.Status is ProtokollBetriebsstatus.Produktiv or ProtokollBetriebsstatus.Arbeitsfassung);
    }

    public bool IstLaborPfad(string kennung)
    {
        var schicht = FindeSchicht(kennung);
        // A missing layer makes the nullable Status null, which never equals Labor, so unknown
        // identifiers give false.
        return schicht?.Status == ProtokollBetriebsstatus.Labor;
    }

    /// <summary>
    /// Only interpolates the constructor's path texts and does not check them against Schichten.
    /// </summary>
    public string ErzeugeKurzstatus() =>
        $"{Titel}: Produktiv {ProduktiverPfad}; Labor {LaborPfad}.";

    /// <summary>
    /// Fixed text that is not derived from KompatibilitaetsRegeln.
    /// </summary>
    public string ErzeugeKompatibilitaetsKurzstatus() =>
        "Kompatibilität: FB2/FB2L ist der Zielstandard; FB1 Version 1 bleibt nur noch Altbestand und darf nicht mehr erweitert werden.";

    public string ErzeugeFeldtestSpezifikationKurzstatus()
    {
        // Each count covers one status only. Entries with any other status appear in the total but
        // in none of the three counts, so the three numbers can sum to less than
        // FeldtestVorgaben.Count.
        var erlaubt = FeldtestVorgaben.Count(vorgabe => vorgabe.Status == ProtokollKompatibilitaetsStatus.Erlaubt);
        var beobachten = FeldtestVorgaben.Count(vorgabe => vorgabe.Status == ProtokollKompatibilitaetsStatus.Beobachten);
        var gesperrt = FeldtestVorgaben.Count(vorgabe => vorgabe.Status == ProtokollKompatibilitaetsStatus.Gesperrt);
        return $"Feldtest-Spezifikation: {FeldtestVorgaben.Count} Vorgaben, {erlaubt} produktiv erlaubt, {beobachten} unter Beobachtung, {gesperrt} produktiv gesperrt.";
    }

    public IReadOnlyList<FunkbrueckeProtokollEinfrierPruefpunkt> ErzeugeEinfrierPruefpunkte()
    {
        // A new array is built on every call. The status values are plain strings that
        // ErzeugeEinfrierKurzstatus matches by substring. The current five entries give one
        // "Warnung" and four "OK".
        return new[]
        {
            new FunkbrueckeProtokollEinfrierPruefpunkt(
                "FB2-Rahmen",
                "OK",
                "FB2-Umschlag, Kompression, ACK/NACK, Ping/RTT, Modus-Aushandlung und Mesh-Weiterleitung sind der neue Zielpfad.",
                "Neue Funkfunktionen nur noch in FB2 ergänzen."),
            new FunkbrueckeProtokollEinfrierPruefpunkt(
                "FB2-Mesh-Arbeitsfassung",
                "OK",
                "BAKE, Hop-Bestätigung, Ende-ACK, NACK, Topologie-Deltas, Modusprobe und Ping/Pong sind bekannte FB2-Steuerbausteine.",
                "Mesh-Funklast weiter sparsam halten."),
            new FunkbrueckeProtokollEinfrierPruefpunkt(
                "Kanalprüfung",
                "OK",
                "Audioeingang, Kanal-frei-Prüfung und Horchfenster auf gültige FunkBrücke-Rahmen sind Pflicht vor TX.",
                "Kein produktiver Sendeweg darf diese Prüfung umgehen."),
            new FunkbrueckeProtokollEinfrierPruefpunkt(
                "Nachweise",
                "Warnung",
                "Abnahme, Archiv, Feldtestbericht, Zeitachse und Mehrstationsfälle sind vorbereitet.",
                "Echte Feldtestdateien vor Protokollstand v1.0 ergänzen."),
            new FunkbrueckeProtokollEinfrierPruefpunkt(
                "FB1-Abbau",
                "OK",
                "FB1 bleibt nur noch Altbestand für Lesbarkeit, Diagnose und schrittweise Migration.",
                "Keine neuen FB1-Protokollfelder oder FB1-Sendefunktionen."),
        };
    }

    public string ErzeugeEinfrierKurzstatus()
    {
        var pruefpunkte = ErzeugeEinfrierPruefpunkte();
        var entscheidungen = ErzeugeEinfrierEntscheidungen();
        // Statuses are counted by case-insensitive substring, and everything that is neither
        // Sperre nor Warnung counts as OK. With the current lists the method yields "Warnung, 4
        // OK, 1 Warnung(en), 0 Sperre(n); 3 eingefroren, 2 feldtestoffen, 0 Labor gesperrt". The
        // Altbestand decision falls into none of the decision counts.
        var sperren = pruefpunkte.Count(punkt => punkt.Status.Contains("Sperre", StringComparison.OrdinalIgnoreCase));
        var warnungen = pruefpunkte.Count(punkt => punkt.Status.Contains("Warnung", StringComparison.OrdinalIgnoreCase));
        var ok = pruefpunkte.Count - sperren - warnungen;
        var eingefroren = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Eingefroren);
        var feldtestoffen = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Feldtestoffen);
        var gesperrt = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.LaborGesperrt);
        // A single Sperre outranks any number of warnings.
        var status = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        return $"Einfrierprüfung FB2-Zielstand: {status}, {ok} OK, {warnungen} Warnung(en), {sperren} Sperre(n); {eingefroren} eingefroren, {feldtestoffen} feldtestoffen, {gesperrt} Labor gesperrt.";
    }

    public IReadOnlyList<FunkbrueckeProtokollEinfrierEntscheidung> ErzeugeEinfrierEntscheidungen()
    {
        // Six decisions, three Eingefroren, two Feldtestoffen and one Altbestand, in the order
        // later used for the joined text and the precheck points. The precheck finds its evidence
        // rules by the substrings "Routing", "Datei" and "Resume" in Bereich. Renaming a
        // field-test-open area without these substrings sends it to the generic warning branch.
        return new[]
        {
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "FB2-Umschlag",
                ProtokollEinfrierEntscheidungStatus.Eingefroren,
                "FB2|TYP|SEQ|ABSENDER>PFAD|DATEN, Kompression, CRCs, ACK/NACK, Hop-Markierung und technische Nutzlastarten.",
                "Dieser Umschlag bildet den neuen Standardpfad für direkte Nachrichten, Mesh und Steuerpakete.",
                "Neue Paketarten nur mit Core-Test, Monitor-Darstellung und sparsamer Funklast einführen."),
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "FB2-Kanalzugriff",
                ProtokollEinfrierEntscheidungStatus.Eingefroren,
                "Kanalprüfung vor TX, Horchfenster auf gültige FunkBrücke-Rahmen, fremder gültiger Rahmen als Sperre und RX-Pegel ohne Sperrwirkung.",
                "Vor jeder Aussendung muss klar sein, dass FunkBrücke nicht blind in einen belegten FB1-Kanal sendet.",
                "Neue Sendepfade dürfen diese Prüfung nicht umgehen; Feldtestabweichungen als Sicherheitsfehler dokumentieren."),
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "FB2-Mesh-Nutzlastarten",
                ProtokollEinfrierEntscheidungStatus.Eingefroren,
                "Daten, Modusprobe, Hop-Bestätigung, Ende-ACK, NACK, Datei, Fehler, BAKE und Ping/Pong.",
                "Diese Nutzlastarten werden im FB2-Pfad verarbeitet, weitergeleitet oder als Steuerinformation genutzt.",
                "Unbekannte Nutzlastarten nur beobachten und archivieren, nicht automatisch als neue Steuerfunktion ausführen."),
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "FB2-Mesh-Routing",
                ProtokollEinfrierEntscheidungStatus.Feldtestoffen,
                "Schnellste und sicherste Route, Ersatz-Hop, Link-Alter, Hop-Limit, TTL, Retry und Duplikat-Merker.",
                "Die Regeln sind implementiert, brauchen aber echte Mehrstationsdaten mit wechselnden Nachbarn und Funkbedingungen.",
                "Im Feldtest Route, Hop, Link-Alter, ACK-Rückweg und Abweichung je Paket sichern."),
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "Datei, NACK und Resume",
                ProtokollEinfrierEntscheidungStatus.Feldtestoffen,
                "Chunkgrößen, Datei-Limit, Sendepuffer, NACK, Wiederaufnahme, Neustart und Mesh-Datei-Arbeitsliste.",
                "Der Ablauf ist bedienbar, muss aber draußen mit Unterbrechung, Neustart und fehlenden Chunks belegt werden.",
                "Keine Grenzwerte lockern, bevor echte Datei-/Resume-Nachweise im Bericht und Archiv vorliegen."),
            new FunkbrueckeProtokollEinfrierEntscheidung(
                "FB1-Altbestand",
                ProtokollEinfrierEntscheidungStatus.Altbestand,
                "FB1-Rahmen, alte Mesh-Nutzlasten und alte Feldtestunterlagen.",
                "Diese Teile bleiben vorerst lesbar, werden aber nicht mehr ausgebaut.",
                "Nach FB2-Gleichstand schrittweise aus Bedienung, Download und später Quellcode entfernen."),
        };
    }

    public string ErzeugeEinfrierEntscheidungKurzstatus()
    {
        var entscheidungen = ErzeugeEinfrierEntscheidungen();
        var eingefroren = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Eingefroren);
        var feldtestoffen = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Feldtestoffen);
        // Only the three listed statuses are counted, so the Altbestand area appears in none of
        // the numbers.
        var gesperrt = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.LaborGesperrt);
        return $"Einfrierstand: {eingefroren} FB2-Bereich(e) eingefroren, {feldtestoffen} feldtestoffen, {gesperrt} Laborbereich(e) produktiv gesperrt.";
    }

    public FunkbrueckeProtokollEinfrierNachweis ErzeugeEinfrierNachweis()
    {
        var entscheidungen = ErzeugeEinfrierEntscheidungen();
        var eingefroren = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Eingefroren);
        var feldtestoffen = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Feldtestoffen);
        var laborGesperrt = entscheidungen.Count(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.LaborGesperrt);
        // Builds one segment per decision from area, readable status and FeldtestUmgang, separated
        // by " · ".
        var bereiche = string.Join(" · ", entscheidungen.Select(entscheidung =>
            $"{entscheidung.Bereich}: {FormatiereEinfrierStatus(entscheidung.Status)} - {entscheidung.FeldtestUmgang}"));

        // The status "OK" and the flag true are fixed values here and do not depend on the counts
        // above.
        return new FunkbrueckeProtokollEinfrierNachweis(
            "OK",
            true,
            $"FB2-/Mesh-Einfrierstand: {eingefroren} eingefroren, {feldtestoffen} feldtestoffen, {laborGesperrt} Labor gesperrt.",
            bereiche,
            "Feldtestoffene Punkte im echten Mehrstationsversuch mit Route, Hop, ACK-Rückweg, Link-Alter, Datei/NACK und Resume belegen.",
            entscheidungen);
    }

    /// <summary>
    /// Without evaluations, both the routing and the file/resume points report the prepared "OK"
    /// state.
    /// </summary>
    public string ErzeugeFeldtestoffenVorpruefungKurzstatus()
    {
        var vorpruefung = ErzeugeFeldtestoffenVorpruefung();
        return $"{vorpruefung.Kurzfassung} {vorpruefung.NaechsteAktion}";
    }

    public string ErzeugeFeldtestoffenVorpruefungKurzstatus(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? mehrstationsBewertungen)
    {
        var vorpruefung = ErzeugeFeldtestoffenVorpruefung(mehrstationsBewertungen);
        return $"{vorpruefung.Kurzfassung} {vorpruefung.NaechsteAktion}";
    }

    public FunkbrueckeProtokollFeldtestoffenVorpruefung ErzeugeFeldtestoffenVorpruefung()
    {
        // Passing null, rather than an empty list, selects the "prepared" branches. An empty list
        // instead leads to the "no saved case" warnings.
        return ErzeugeFeldtestoffenVorpruefung(null);
    }

    public FunkbrueckeProtokollFeldtestoffenVorpruefung ErzeugeFeldtestoffenVorpruefung(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? mehrstationsBewertungen)
    {
        // With the current decisions this yields two points in list order: routing, then
        // file/resume.
        var punkte = ErzeugeEinfrierEntscheidungen()
            .Where(entscheidung => entscheidung.Status == ProtokollEinfrierEntscheidungStatus.Feldtestoffen)
            .Select(entscheidung => ErzeugeFeldtestoffenVorpruefpunkt(entscheidung, mehrstationsBewertungen))
            .ToArray();
        // Uses the same substring counting as the freeze summary, and every remaining point counts
        // as prepared.
        var sperren = punkte.Count(punkt => punkt.Status.Contains("Sperre", StringComparison.OrdinalIgnoreCase));
        var warnungen = punkte.Count(punkt => punkt.Status.Contains("Warnung", StringComparison.OrdinalIgnoreCase));
        var okPunkte = punkte.Length - sperren - warnungen;
        var status = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        // Warnings do not block readiness, but an empty point list does. In that case the status
        // is "OK" while bereit is false, and the summary reads "0/0".
        var bereit = punkte.Length > 0 && sperren == 0;
        var bereiche = string.Join(" · ", punkte.Select(punkt =>
            $"{punkt.Bereich}: {punkt.Ziel} Pflichtnachweis: {punkt.Pflichtnachweis} Beleg: {punkt.Beleg}"));
        // Picks the next action of the first blocking point. If none blocks, it takes the first
        // warning, and if there is neither, a fixed default text. Concat places all blocking
        // points ahead of the warnings, so a later Sperre still beats an earlier Warnung.
        var naechsteAktion = punkte
            .Where(punkt => punkt.Status.Contains("Sperre", StringComparison.OrdinalIgnoreCase))
            .Concat(punkte.Where(punkt => punkt.Status.Contains("Warnung", StringComparison.OrdinalIgnoreCase)))
            .Select(punkt => $"{punkt.Bereich}: {punkt.NaechsteAktion}")
            .FirstOrDefault()
            ?? "Feldtestoffene Punkte im ersten echten Mehrstationsversuch gezielt abhaken und mit Startmappe sowie Bericht archivieren.";

        return new FunkbrueckeProtokollFeldtestoffenVorpruefung(
            status,
            bereit,
            $"Feldtestoffen-Vorprüfung: {okPunkte}/{punkte.Length} Punkt(e) vorbereitet, {warnungen} Warnung(en), {sperren} Sperre(n).",
            bereiche,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Routing is tested first, so an area name containing both "Routing" and "Datei" takes the
    /// routing path. Any other field-test-open area becomes a fixed "Warnung" point.
    /// </summary>
    private static FunkbrueckeProtokollFeldtestoffenVorpruefpunkt ErzeugeFeldtestoffenVorpruefpunkt(
        FunkbrueckeProtokollEinfrierEntscheidung entscheidung,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? mehrstationsBewertungen)
    {
        // The evidence record supplies status, next action and the evidence text, while target and
        // mandatory proof are fixed texts for this area.
        if (entscheidung.Bereich.Contains("Routing", StringComparison.OrdinalIgnoreCase))
        {
            var routingBeleg = ErmittleRoutingBeleg(mehrstationsBewertungen);
            return new FunkbrueckeProtokollFeldtestoffenVorpruefpunkt(
                entscheidung.Bereich,
                routingBeleg.Status,
                "Route, nächster Hop, Ersatz-Hop, Link-Alter, ACK-Rückweg, TTL und Retry im echten Mehrstationsweg prüfen.",
                "Mindestens ein gespeicherter Mehrstationsfall mit Paket-ID, Route/Hop, ACK/NACK, Gegenstation, Codec, Archivnachweis und Link-Alter.",
                routingBeleg.NaechsteAktion,
                entscheidung.FeldtestUmgang,
                routingBeleg.Kurzfassung);
        }

        if (entscheidung.Bereich.Contains("Datei", StringComparison.OrdinalIgnoreCase)
            || entscheidung.Bereich.Contains("Resume", StringComparison.OrdinalIgnoreCase))
        {
            var dateiResumeBeleg = ErmittleDateiResumeBeleg(mehrstationsBewertungen);
            return new FunkbrueckeProtokollFeldtestoffenVorpruefpunkt(
                entscheidung.Bereich,
                dateiResumeBeleg.Status,
                "DateiChunk, fehlenden Chunk, NACK, Sendepuffer, Neustart und Resume im Mesh-Verbund prüfen.",
                "Mindestens ein gespeicherter Datei-/Resume-Fall mit Chunkliste, NACK, Wiederaufnahme, Neustartbezug und erfolgreicher Zustellung.",
                dateiResumeBeleg.NaechsteAktion,
                entscheidung.FeldtestUmgang,
                dateiResumeBeleg.Kurzfassung);
        }

        // The decision's GiltFuer text serves as the target. The status stays "Warnung", which
        // keeps readiness intact but shows up in the warning count.
        return new FunkbrueckeProtokollFeldtestoffenVorpruefpunkt(
            entscheidung.Bereich,
            "Warnung",
            entscheidung.GiltFuer,
            "Für diesen feldtestoffenen Einfrierpunkt fehlt noch eine konkrete Vorprüfzuordnung.",
            "Vor dem Feldversuch Pflichtnachweis, Ziel und nächste Aktion ergänzen.",
            entscheidung.FeldtestUmgang,
            "Noch keine automatische Belegprüfung vorhanden.");
    }

    /// <summary>
    /// Null evaluations report "OK" as prepared. Otherwise only cases numbered 2 or 3 are
    /// considered.
    /// </summary>
    private static FeldtestoffenBeleg ErmittleRoutingBeleg(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? mehrstationsBewertungen)
    {
        if (mehrstationsBewertungen is null)
        {
            return new FeldtestoffenBeleg(
                "OK",
                "Vorbereitet: Belegabgleich startet, sobald gespeicherte Mehrstationsfälle übergeben werden.",
                "Ersten Mehrstationsfall mit wechselndem Nachbarn starten und Route, Hop, ACK-Rückweg sowie Link-Alter mitschreiben.");
        }

        var routingFaelle = mehrstationsBewertungen
            .Where(bewertung => bewertung.Fall.Nummer is 2 or 3)
            .ToArray();
        // Any blocking routing case returns "Sperre" at once, even one without a saved result and
        // before any completeness check.
        var sperrung = routingFaelle.FirstOrDefault(bewertung => IstSperre(bewertung.Gesamtstatus));
        if (sperrung is not null)
        {
            return new FeldtestoffenBeleg(
                "Sperre",
                $"Fall {sperrung.Fall.Nummer:00} {sperrung.Fall.Name}: sperrender Mehrstationsbefund.",
                "Sperrenden Routing-Befund klären, bevor Mesh-Routing als Feldtestbeleg zählt.");
        }

        // Keeps the warning of the first incomplete case while the loop continues. The first
        // complete case returns "OK" immediately. Example: if case 2 lacks Link-Alter and case 3
        // is complete, the result is "OK" from case 3. If both are incomplete, the warning names
        // case 2.
        FeldtestoffenBeleg? wartend = null;
        foreach (var bewertung in routingFaelle.Where(bewertung => bewertung.Ergebnis is not null))
        {
            // Names of every mandatory field that the external check does not rate "OK" are
            // collected as missing.
            var pflichtfelder = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(bewertung.Fall, bewertung.Ergebnis);
            var ergebnisText = ErzeugeErgebnisText(bewertung);
            var fehlend = new List<string>();
            if (!pflichtfelder.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            {
                fehlend.AddRange(pflichtfelder.Felder
                    .Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                    .Select(feld => feld.Name));
            }

            // The three keyword checks search the joined text of case name, observation, evidence
            // and deviation.
            if (!HatLinkAlter(ergebnisText))
            {
                fehlend.Add("Link-Alter");
            }

            if (!HatAckRueckweg(ergebnisText))
            {
                fehlend.Add("ACK-Rückweg");
            }

            if (!HatTtlOderRetry(ergebnisText))
            {
                fehlend.Add("TTL/Retry");
            }

            // Needs confirmed success and an overall status of exactly "OK", ignoring case. An
            // overall "Warnung" alone therefore adds "Erfolgsbestätigung".
            if (bewertung.Ergebnis?.ErfolgBestaetigt != true
                || !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
            {
                fehlend.Add("Erfolgsbestätigung");
            }

            if (fehlend.Count == 0)
            {
                return new FeldtestoffenBeleg(
                    "OK",
                    $"Belegt durch Fall {bewertung.Fall.Nummer:00} {bewertung.Fall.Name}: Route/Hop, ACK-Rückweg, Link-Alter und TTL/Retry vollständig.",
                    "Routing-Beleg mit Startmappe, Feldtestbericht und Archivexport sichern.");
            }

            // Distinct removes repeats, for example when a mandatory field is itself named
            // "Link-Alter".
            wartend ??= new FeldtestoffenBeleg(
                "Warnung",
                $"Fall {bewertung.Fall.Nummer:00} {bewertung.Fall.Name} begonnen, offen: {string.Join(", ", fehlend.Distinct(StringComparer.OrdinalIgnoreCase))}.",
                $"Fall {bewertung.Fall.Nummer:00} ergänzen: {string.Join(", ", fehlend.Distinct(StringComparer.OrdinalIgnoreCase))}.");
        }

        // Reached when no case 2 or 3 exists or none of them has a result. A non-null empty list
        // also lands here.
        return wartend ?? new FeldtestoffenBeleg(
            "Warnung",
            "Noch kein gespeicherter Routing-Mehrstationsfall 02 oder 03 vorhanden.",
            "Fall 02 oder 03 mit Paket-ID, Route/Hop, ACK-Rückweg, Link-Alter, TTL/Retry, Gegenstation, Codec und Archivnachweis erfassen.");
    }

    /// <summary>
    /// Null evaluations report "OK" as prepared. Otherwise only the first case numbered 4 is
    /// evaluated, and further case-4 entries are ignored.
    /// </summary>
    private static FeldtestoffenBeleg ErmittleDateiResumeBeleg(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? mehrstationsBewertungen)
    {
        if (mehrstationsBewertungen is null)
        {
            return new FeldtestoffenBeleg(
                "OK",
                "Vorbereitet: Belegabgleich startet, sobald gespeicherte Datei-/Resume-Fälle übergeben werden.",
                "Kleine Datei im Mehrstationsversuch senden, einen fehlenden Chunk dokumentieren und Resume/NACK als Nachweis sichern.");
        }

        var dateiResumeFall = mehrstationsBewertungen.FirstOrDefault(bewertung => bewertung.Fall.Nummer == 4);
        // The null-conditional covers both a missing case 4 and a case 4 without a result.
        if (dateiResumeFall?.Ergebnis is null)
        {
            return new FeldtestoffenBeleg(
                "Warnung",
                "Noch kein gespeicherter Datei-/Resume-Fall 04 vorhanden.",
                "Fall 04 mit Datei-ID, Chunkliste, Datei-NACK, Resume, Neustartbezug, Route/Hop, Sendepuffer und Zustellung erfassen.");
        }

        // Unlike routing, a blocking case 4 without a result only produces the warning above,
        // because the existence check runs first.
        if (IstSperre(dateiResumeFall.Gesamtstatus))
        {
            return new FeldtestoffenBeleg(
                "Sperre",
                $"Fall {dateiResumeFall.Fall.Nummer:00} {dateiResumeFall.Fall.Name}: sperrender Datei-/Resume-Befund.",
                "Sperrenden Datei-/Resume-Befund klären, bevor NACK und Resume als Feldtestbeleg zählen.");
        }

        var pflichtfelder = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(dateiResumeFall.Fall, dateiResumeFall.Ergebnis);
        var ergebnisText = ErzeugeErgebnisText(dateiResumeFall);
        var fehlend = new List<string>();
        if (!pflichtfelder.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            fehlend.AddRange(pflichtfelder.Felder
                .Where(feld => !feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
                .Select(feld => feld.Name));
        }

        if (!HatNeustartBezug(ergebnisText))
        {
            fehlend.Add("Neustartbezug");
        }

        // A successful resume needs both a success keyword in the text and the ErfolgBestaetigt
        // flag.
        if (!HatErfolgreicheWiederaufnahme(ergebnisText) || !dateiResumeFall.Ergebnis.ErfolgBestaetigt)
        {
            fehlend.Add("erfolgreiche Wiederaufnahme");
        }

        // If nothing is missing but the overall status is not "OK", the warning below is returned
        // with an empty list of open items.
        if (fehlend.Count == 0 && dateiResumeFall.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return new FeldtestoffenBeleg(
                "OK",
                $"Belegt durch Fall {dateiResumeFall.Fall.Nummer:00} {dateiResumeFall.Fall.Name}: Chunkliste, NACK, Neustartbezug, Resume und Zustellung vollständig.",
                "Datei-/Resume-Beleg mit Startmappe, Feldtestbericht und Archivexport sichern.");
        }

        return new FeldtestoffenBeleg(
            "Warnung",
            $"Fall {dateiResumeFall.Fall.Nummer:00} {dateiResumeFall.Fall.Name} begonnen, offen: {string.Join(", ", fehlend.Distinct(StringComparer.OrdinalIgnoreCase))}.",
            $"Fall {dateiResumeFall.Fall.Nummer:00} ergänzen: {string.Join(", ", fehlend.Distinct(StringComparer.OrdinalIgnoreCase))}.");
    }

    /// <summary>
    /// Without a result, only the case name is searched. Null result fields become empty strings in
    /// string.Join.
    /// </summary>
    private static string ErzeugeErgebnisText(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        return bewertung.Ergebnis is null
            ? bewertung.Fall.Name
            : string.Join(
                " ",
                bewertung.Fall.Name,
                bewertung.Ergebnis.Beobachtung,
                bewertung.Ergebnis.Nachweis,
                bewertung.Ergebnis.Abweichung);
    }

    /// <summary>
    /// Spellings with umlauts and their transliterations are both accepted, because the text is
    /// free input.
    /// </summary>
    private static bool HatLinkAlter(string text)
    {
        return Enthaelt(
            text,
            "Link-Alter",
            "Linkalter",
            "Nachbaralter",
            "Zuletzt gehört",
            "Zuletzt gehoert",
            "frischer Link",
            "frische Links");
    }

    private static bool HatAckRueckweg(string text)
    {
        return Enthaelt(
            text,
            "ACK-Rückweg",
            "ACK-Rueckweg",
            "ACK zurück",
            "ACK zurueck",
            "Mesh-ACK zurück",
            "Mesh-ACK zurueck");
    }

    /// <summary>
    /// These are substring matches, so "Versuch" also matches inside longer words and satisfies the
    /// check.
    /// </summary>
    private static bool HatTtlOderRetry(string text)
    {
        return Enthaelt(text, "TTL", "Retry", "Versuch", "Wiederholung", "Hop-Limit");
    }

    private static bool HatNeustartBezug(string text)
    {
        // Any of these phrases anywhere in the joined text counts as a restart reference.
        return Enthaelt(text, "Neustart", "Wiederanlauf", "nach Start", "neu gestartet", "neu geladen");
    }

    private static bool HatErfolgreicheWiederaufnahme(string text)
    {
        // Broad words such as "bestätigt" or "erfolgreich" are enough on their own. The
        // ErfolgBestaetigt flag is checked separately by the caller.
        return Enthaelt(
            text,
            "Resume vollständig",
            "Resume vollstaendig",
            "Wiederaufnahme vollständig",
            "Wiederaufnahme vollstaendig",
            "zugestellt",
            "bestätigt",
            "bestaetigt",
            "erfolgreich");
    }

    private static bool Enthaelt(string text, params string[] suchbegriffe)
    {
        // Blank text never matches. Otherwise one case-insensitive ordinal substring hit among the
        // terms is enough.
        return !string.IsNullOrWhiteSpace(text)
            && suchbegriffe.Any(begriff => text.Contains(begriff, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IstSperre(string status)
    {
        // Treats "Blockiert" like "Sperre", and both are matched as case-insensitive substrings of
        // the overall status.
        return status.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
            || status.Contains("Blockiert", StringComparison.OrdinalIgnoreCase);
    }

    private static string FormatiereEinfrierStatus(ProtokollEinfrierEntscheidungStatus status)
    {
        // Any value outside the four named cases falls back to the enum name.
        return status switch
        {
            ProtokollEinfrierEntscheidungStatus.Eingefroren => "eingefroren",
            ProtokollEinfrierEntscheidungStatus.Feldtestoffen => "feldtestoffen",
            ProtokollEinfrierEntscheidungStatus.LaborGesperrt => "Labor gesperrt",
            ProtokollEinfrierEntscheidungStatus.Altbestand => "Altbestand",
            _ => status.ToString(),
        };
    }

    /// <summary>
    /// Carries the status, evidence summary and next action from the evidence checks into a
    /// precheck point.
    /// </summary>
    private sealed record FeldtestoffenBeleg(string Status, string Kurzfassung, string NaechsteAktion);
}
