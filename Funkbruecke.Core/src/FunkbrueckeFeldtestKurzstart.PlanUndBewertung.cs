/*
 * Builds a fixed ten-step field-test start plan and six multi-station test cases as plain data,
 * then evaluates both against entered values. Steps are checked against a situation snapshot: a
 * switch on the step number routes each step to its own rule, and the results are counted into a
 * one-line summary. Multi-station results are reduced to one per case number and scored from their
 * three free-text fields. Lock words, rework markers and copied template text are stripped or
 * detected with regular expressions, and the case status is the strictest of the success and
 * evidence statuses. Mandatory-field checks use keyword predicates per case, searching
 * Beobachtung, then Nachweis, then Abweichung.
 */
using System.Text.RegularExpressions;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Belegaktualisierung für die Nacharbeitstafel auf Grundlage gespeicherter Mehrstationsergebnisse.
/// </summary>
public sealed record FunkbrueckeMehrstationsEvidenzAbgleich(
    int Zielstandeintraege,
    int Teilfortschritt,
    int ArchivNachweis,
    bool ZielstandErfuellt,
    string Beleglage,
    string Kurzfassung,
    string RestrisikoHinweis,
    IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> AmpelErgebnisse);

/// <summary>
/// Kompakter Kurzstart für einen operativen Feldtest mit drei Stationen.
/// Der Kurzstart ist bewusst datenbasiert gehalten, damit GUI und Tests denselben Ablauf verwenden.
/// </summary>
public static class FunkbrueckeFeldtestKurzstart
{
    /// <summary>
    /// Erzeugt den Standardablauf für einen kurzen, sicherheitsorientierten Betriebsstart.
    /// </summary>
    public static FunkbrueckeFeldtestKurzstartPlan ErzeugeStandardplan() =>
        new(
            "Feldtest-Kurzstart",
            "Feldtest-Kurzstart bereit: erst Station und Kanal sichern, dann FB1, Mesh-Route, Weiterleitung, kleine Datei und Resume prüfen.",
            "Vor jeder Aussendung zählt nur ein gültiger FB1-Rahmen als Kanalbelegung; RX-Pegel allein entscheidet nicht.",
            new[]
            {
                new FunkbrueckeFeldtestKurzstartSchritt(
                    1,
                    "Vorbereitung",
                    "Stationen abgleichen",
                    "Version, Rufzeichen, Profil, Frequenz, Betriebsart, Uhrzeit, Antenne und Sendeleistung an allen Stationen prüfen.",
                    "Alle Stationen nennen denselben FB1-/Mesh-Stand und arbeiten mit einer bewusst gewählten Leistung.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    2,
                    "Sicherheit",
                    "Kanalprüfung aktivieren",
                    "Audioeingang starten, FB1-Horchfenster aktivieren, Not-Aus prüfen und erst bei freiem Kanal senden.",
                    "Ein gültiger fremder FB1-Rahmen blockiert TX; ohne prüfbaren Audioeingang bleibt TX gesperrt.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    3,
                    "Einzelstation",
                    "Betriebsstart prüfen",
                    "Im Test-Tab `Prüfen`, `Vorbereiten` und danach den Betriebs-Probelauf ausführen.",
                    "Keine Sperren offen; Warnungen sind verstanden und für den Feldtest notiert.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    4,
                    "Zwei Stationen",
                    "FB1-Kurzmeldung bestätigen",
                    "Station A sendet eine kurze ACK-pflichtige FB1-Nachricht an Station B.",
                    "Station B empfängt die Nachricht, das ACK kommt zurück und beide Archive zeigen den Vorgang.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    5,
                    "Mesh-Aufbau",
                    "Nachbarn lernen",
                    "Mesh-Automatik sparsam aktiv lassen oder eine Bake vorbereiten und die Gegenstationen empfangen lassen.",
                    "Die Mesh-Tabelle zeigt direkte Nachbarn, Erreichbarkeiten und ein frisches Link-Alter.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    6,
                    "Route",
                    "Zielroute berechnen",
                    "Zielrufzeichen setzen, Erreichbarkeiten aktualisieren und die Route im Mesh-Tab berechnen.",
                    "Die Mehrstationsdiagnose nennt eine plausible Route oder einen klaren Grund gegen den Test.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    7,
                    "Drei Stationen",
                    "Echte Weiterleitung prüfen",
                    "Station A sendet eine Mesh-Textnachricht an Station C, während Station B weiterleitet.",
                    "Station C empfängt die Nutzlast, ein Mesh-ACK läuft zurück und der Ausgangskorb wird zugestellt.",
                    true),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    8,
                    "Datei",
                    "Kleine Datei übertragen",
                    "Eine Textdatei mit 1 bis 3 KiB über die aktuelle Mesh-Route senden.",
                    "Alle Chunks werden bestätigt; keine offenen Datei-NACKs oder fehlgeschlagenen Mesh-Pakete bleiben übrig.",
                    false),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    9,
                    "Störung",
                    "NACK und Resume prüfen",
                    "Eine Unterbrechung oder RX-Lücke nachstellen und danach NACK, Wiederholung und Resume beobachten.",
                    "Nur fehlende Chunks werden gezielt nachgefordert; bereits bestätigte Chunks bleiben erledigt.",
                    false),
                new FunkbrueckeFeldtestKurzstartSchritt(
                    10,
                    "Auswertung",
                    "Ergebnisse sichern",
                    "Abnahmeprotokoll, Archivexport und Notizen zu Stationen, Frequenz, Leistung, Antennen, Wetter und Auffälligkeiten sichern.",
                    "Der Feldtest ist später reproduzierbar und die nächsten Korrekturen sind nachvollziehbar.",
                    true)
            });

    /// <summary>
    /// Erzeugt die sechs realen Mehrstationsfälle nach dem FB1-Feldtestkatalog.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeMehrstationsFeldtestfall> ErzeugeMehrstationsTestfaelle() =>
        new[]
        {
            new FunkbrueckeMehrstationsFeldtestfall(
                1,
                "Zwei Stationen FB1-ACK",
                "Station A und Station B",
                "A sendet eine kurze ACK-pflichtige FB1-Nachricht an B; B antwortet automatisch mit ACK.",
                "Beide Archive zeigen Nutzrahmen und ACK mit passender Paket-ID.",
                "Archivexport beider Stationen, Frequenz, Leistung und Audio-/CAT-Status.",
                "Fehlendes ACK, falsche Paket-ID oder blockiertes Horchfenster dokumentieren."),
            new FunkbrueckeMehrstationsFeldtestfall(
                2,
                "Zwei Stationen Mesh direkt",
                "Station A und Station B",
                "A lernt B als direkten Mesh-Nachbarn und sendet eine Mesh-Textnachricht an B.",
                "Route besteht aus A -> B, Mesh-ACK läuft zurück und Ausgangskorb wird zugestellt.",
                "Mesh-Tabelle, Route, Ausgangskorb und Paketmonitor.",
                "Alte Links, fehlende Route oder TTL-Ablauf getrennt protokollieren."),
            new FunkbrueckeMehrstationsFeldtestfall(
                3,
                "Drei Stationen Weiterleitung",
                "Station A, Station B, Station C",
                "A sendet an C, B leitet weiter; A und C müssen nicht direkt hörbar sein.",
                "C empfängt die Nutzlast, A erhält Mesh-ACK, B erscheint als Hop im Nachweis.",
                "Route, Mesh-ACK, Ausgangskorb, Archivauszug aller beteiligten Stationen.",
                "Hop-Limit, Duplikat-Merker, fehlende Gegenrichtung oder alte Nachbarn erfassen."),
            new FunkbrueckeMehrstationsFeldtestfall(
                4,
                "Mesh-Datei mit NACK/Resume",
                "mindestens zwei, besser drei Stationen",
                "Kleine Datei senden, eine RX-Lücke nachstellen, danach Datei-NACK und Resume auslösen.",
                "Nur fehlende Chunks werden wiederholt; abgeschlossene Chunks bleiben bestätigt.",
                "Datei-Arbeitsliste, Sendepuffer, Ausgangskorb, NACK-/Resume-Details.",
                "Fehlender Sendepuffer, falscher Chunkbereich oder dauerhaft offene ACKs sichern."),
            new FunkbrueckeMehrstationsFeldtestfall(
                5,
                "Kanalbelegung durch FB1",
                "zwei Stationen plus beobachtende Station",
                "Während A senden möchte, sendet B einen gültigen FB1-Rahmen; A muss TX verschieben.",
                "Der Kanalwächter sperrt nur wegen gültigem FB1-Rahmen, nicht wegen RX-Pegel.",
                "Kanalwächter-Ereignis, gehörter Rahmen und spätere automatische Fortsetzung.",
                "Sperre ohne FB1-Rahmen oder TX trotz fremdem Rahmen als Sicherheitsfehler behandeln."),
            new FunkbrueckeMehrstationsFeldtestfall(
                6,
                "Gemischte Stationsstände",
                "aktuelle Station und ältere Arbeitsfassung",
                "FB1-Chat/ACK testen, Mesh-Datei und Resume nur beobachtend bewerten.",
                "Grundrahmen bleiben kompatibel; unbekannte Nutzlasten erzeugen keine neue Steuerfunktion.",
                "Kompatibilitätsprüfung, Protokollstand und Feldtestbericht.",
                "Unbekannte Nutzlastart, fremde Version oder Laborpfad strikt dokumentieren."),
        };

    /// <summary>
    /// Erzeugt eine konkrete Ausfüllhilfe für einen Mehrstationsfall.
    /// </summary>
    public static FunkbrueckeMehrstationsFeldtestErfassungshilfe ErzeugeMehrstationsErfassungshilfe(
        FunkbrueckeMehrstationsFeldtestfall fall) =>
        fall.Nummer switch
        {
            1 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 01: FB1-ACK sauber mit Paket-ID, Gegenstation, Codec und Archiv belegen.",
                "Paket-ID, ACK, Gegenstation A/B, Codec FB1, Archivnachweis beider Stationen.",
                "Beobachtung: Wer sendete an wen, welche Paket-ID, kam ACK oder NACK zurück, welcher Codec war aktiv?",
                "Nachweis: Archiv A/B, Paketmonitor, Screenshot oder Log mit Paket-ID und ACK-Zeitstempel nennen.",
                "Abweichung: fehlendes ACK, falsche Paket-ID, Horchfenster-Sperre oder Audio/CAT-Auffälligkeit eintragen.",
                "N0CALL/P -> Q0XYZ, Paket-ID 4711, ACK nach 3 s, Codec FB1, 14.109.500 Hz.",
                "Archivexport A und B, Paketmonitor-Screenshot mit Paket-ID 4711 und ACK-Rahmen."),
            2 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 02: Direkte Mesh-Route mit Paket-ID, Mesh-ACK, Nachbar und Archiv belegen.",
                "Paket-ID, Route A -> B, Mesh-ACK, Gegenstation, Codec FB1/Mesh, Ausgangskorb- oder Archivnachweis.",
                "Beobachtung: direkte Route, Zielrufzeichen, Paket-ID, Mesh-ACK und Zustellstatus festhalten.",
                "Nachweis: Mesh-Tabelle, Route, Ausgangskorb und Archiv/Paketmonitor mit derselben Paket-ID nennen.",
                "Abweichung: alte Links, fehlende Route, TTL-Ablauf oder offener Ausgangskorb eintragen.",
                "Route N0CALL/P -> Q0XYZ, Paket-ID M-002, Mesh-ACK erhalten, Codec FB1/Mesh.",
                "Mesh-Tabelle, Ausgangskorb zugestellt, Archivauszug mit Paket-ID M-002."),
            3 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 03: Weiterleitung über Hop mit Route, Gegenstationen, Mesh-ACK und Archiv aller Stationen belegen.",
                "Paket-ID, Route A -> B -> C, Hop, Mesh-ACK, Gegenstationen, Codec, Archivnachweis aller Stationen.",
                "Beobachtung: vollständige Route, Hop, Ziel, Paket-ID, Mesh-ACK und empfangene Nutzlast nennen.",
                "Nachweis: Route, Ausgangskorb und Archivauszüge aller beteiligten Stationen zusammenführen.",
                "Abweichung: Hop-Limit, Duplikat, fehlende Gegenrichtung oder alte Nachbarn dokumentieren.",
                "N0CALL/P -> DL1ABC -> Q0XYZ, Paket-ID M-042, Hop DL1ABC, Mesh-ACK zurück.",
                "Archivauszug A/B/C, Route-Screenshot und Ausgangskorb zugestellt."),
            4 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 04: Datei, NACK und Resume mit Paket-/Datei-ID, Chunkbereich, Route und Puffern belegen.",
                "Datei-ID, Paket-ID oder Chunkbereich, NACK/Resume, Route/Hop, Gegenstation, Codec, Sendepuffer-Nachweis.",
                "Beobachtung: Datei, Chunkbereich, RX-Lücke, NACK, wiederholte Chunks und Resume-Ergebnis festhalten.",
                "Nachweis: Datei-Arbeitsliste, Sendepuffer, Ausgangskorb, NACK-/Resume-Details und Archiv nennen.",
                "Abweichung: fehlender Sendepuffer, falscher Chunkbereich oder dauerhaft offenes ACK eintragen.",
                "Datei F-17, Chunks 3-4 per NACK nachgefordert, Resume vollständig, Route A -> B -> C.",
                "Arbeitsliste vollständig, Sendepuffer vorhanden, Ausgangskorb zugestellt, NACK-Detail sichtbar."),
            5 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 05: Kanalbelegung nur mit gültigem FB1-Rahmen, Paketkennung und Sperrwirkung belegen.",
                "Fremde Paket-ID oder Sequenz, gehörter FB1-Rahmen, Gegenstation, Codec FB1, Kanalwächter-Ereignis.",
                "Beobachtung: fremde Station, Paket-ID/Sequenz, erkannter FB1-Rahmen und verschobener TX festhalten.",
                "Nachweis: Kanalwächter-Ereignis, gehörter Rahmen, Archiv/Paketmonitor und spätere Fortsetzung nennen.",
                "Abweichung: Sperre ohne FB1-Rahmen oder TX trotz fremdem Rahmen als Sicherheitsfehler eintragen.",
                "Q0XYZ sendete Seq 88, gültiger FB1-Rahmen gehört, TX wurde 12 s verschoben.",
                "Kanalwächter-Ereignis, dekodierter FB1-Rahmen und spätere automatische Fortsetzung."),
            6 => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                "Fall 06: Gemischte Stationsstände mit FB1-Paket, ACK und Kompatibilitätsgrenze belegen.",
                "Paket-ID, ACK/NACK, Gegenstation, Softwarestand, Codec FB1, Kompatibilitäts- und Archivnachweis.",
                "Beobachtung: alte und aktuelle Station, Paket-ID, ACK/NACK und bewusst gesperrte Laborpfade nennen.",
                "Nachweis: Kompatibilitätsprüfung, Protokollstand, Archiv und Feldtestbericht zusammenführen.",
                "Abweichung: unbekannte Nutzlastart, fremde Version oder versehentlich genutzter Laborpfad eintragen.",
                "N0CALL/P 0.9.46 mit Q0XYZ 0.8.x, Paket-ID K-6, FB1-ACK OK, Mesh-Datei nur beobachtet.",
                "Kompatibilitätsprüfung, Protokollstand-Screenshot und Archiv mit Paket-ID K-6."),
            _ => new FunkbrueckeMehrstationsFeldtestErfassungshilfe(
                $"Fall {fall.Nummer:00}: Ergebnis mit Paket-ID, Gegenstation, Codec und Nachweis erfassen.",
                "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis.",
                "Beobachtung: Paket-ID, ACK/NACK, Route oder Hop, Gegenstation und Codec festhalten.",
                "Nachweis: Archiv, Screenshot, Route, Ausgangskorb oder Feldtestbericht mit derselben Paket-ID nennen.",
                "Abweichung: fehlende Pflichtfelder, Sicherheitsfehler oder offene Zustellung eintragen.",
                "Paket-ID X-1, ACK erhalten, Route A -> B, Codec FB1/Mesh.",
                "Archivexport und Route-Screenshot mit Paket-ID X-1."),
        };

    /// <summary>
    /// Bewertet alle Mehrstationsfälle aus dem Protokoll.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> BewerteMehrstationsTestfaelle(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestfall> faelle,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> ergebnisse)
    {
        // Groups by case number and keeps the last result of each group in input order, so a later
        // entry for the same case replaces an earlier one. With results for case 3 at positions 0
        // and 4, only position 4 is scored. Results whose case number has no matching case in
        // faelle are ignored.
        var ergebnisseNachFall = ergebnisse
            .GroupBy(ergebnis => ergebnis.FallNummer)
            .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.Last());

        // One evaluation per supplied case, in the order of faelle, whether or not a result exists
        // for it.
        var bewertungen = new List<FunkbrueckeMehrstationsFeldtestBewertung>();
        foreach (var fall in faelle)
        {
            // When no result exists, TryGetValue leaves ergebnis null; BewerteMehrstationsTestfall
            // then produces the all-"offen" evaluation instead of failing.
            ergebnisseNachFall.TryGetValue(fall.Nummer, out var ergebnis);
            bewertungen.Add(BewerteMehrstationsTestfall(fall, ergebnis));
        }

        // An empty faelle list yields an empty list, independent of how many results were passed.
        return bewertungen;
    }

    /// <summary>
    /// Prüft, welche Pflichtfelder im Ergebnis ausgefüllt sind.
    /// </summary>
    public static FunkbrueckeMehrstationsPflichtfeldPruefung PruefeMehrstationsPflichtfelder(
        FunkbrueckeMehrstationsFeldtestfall fall,
        FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        // Every case number yields five or six definitions (case 1 has five, all others six), so
        // the array is never empty. Each entry records which free-text field, if any, satisfied
        // the definition.
        var eintraege = ErzeugePflichtfeldDefinitionen(fall)
            .Select(definition => PruefePflichtfeld(definition, ergebnis))
            .ToArray();
        // An entry counts as fulfilled only when its status is "OK"; PruefePflichtfeld sets "OK"
        // or "Warnung".
        var erfuellt = eintraege.Count(feld => feld.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        // All definitions must be fulfilled for "OK". For example, 4 of 6 fulfilled gives
        // "Warnung" and the summary "4/6 erfüllt".
        var status = erfuellt == eintraege.Length ? "OK" : "Warnung";
        // The next action comes from the first unfulfilled field in definition order. For case 1
        // with a missing Paket-ID and a missing Codec, this is "Paket-ID ergänzen und Ergebnis
        // erneut speichern."
        var naechsteAktion = eintraege
            .FirstOrDefault(feld => feld.Status != "OK")?
            .NaechsteAktion
            ?? "Pflichtfelder vollständig; Ergebnis speichern und im Feldtestpaket sichern.";

        // Carries both counts alongside the entries, so callers can show the ratio without
        // recounting.
        return new FunkbrueckeMehrstationsPflichtfeldPruefung(
            status,
            $"Pflichtfeldprüfung Fall {fall.Nummer:00}: {erfuellt}/{eintraege.Length} erfüllt.",
            naechsteAktion,
            erfuellt,
            eintraege.Length,
            eintraege);
    }

    /// <summary>
    /// Prüft, ob ein Mehrstationsergebnis noch mit dem Funkarbeitspunkt-Vorlagentext bespielt wäre.
    /// </summary>
    public static FunkbrueckeMehrstationsPlatzhalterPruefung PruefeMehrstationsPlatzhalter(
        FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        // Only the three free-text fields are checked for copied template text.
        var treffer = new[]
            {
                ("Beobachtung", ergebnis.Beobachtung),
                ("Nachweis", ergebnis.Nachweis),
                ("Abweichung", ergebnis.Abweichung)
            }
            .Where(feld => EnthaeltFunkarbeitspunktPlatzhalter(feld.Item2))
            .Select(feld => feld.Item1)
            .ToArray();

        // No free-text field contains template text, so the result may be saved; this check says
        // nothing about the mandatory fields.
        if (treffer.Length == 0)
        {
            // An empty array stands for "no hits", not null, so callers can always enumerate the
            // hit list.
            return new FunkbrueckeMehrstationsPlatzhalterPruefung(
                "OK",
                "Platzhalterprüfung: keine Funkarbeitspunkt-Vorlage im Ergebnis.",
                "Ergebnis kann gespeichert werden, wenn die Pflichtfelder stimmen.",
                Array.Empty<string>());
        }

        // The hit list names the affected fields in the fixed order Beobachtung, Nachweis,
        // Abweichung. Example: template text in Nachweis and Abweichung gives "Vorlage in
        // Nachweis, Abweichung gefunden."
        return new FunkbrueckeMehrstationsPlatzhalterPruefung(
            "Sperre",
            $"Platzhalterprüfung: Vorlage in {string.Join(", ", treffer)} gefunden.",
            "Übernommene Vorlage durch echte Funkwerte ersetzen und danach erneut speichern.",
            treffer);
    }

    /// <summary>
    /// Erstellt eine kompakte Fachfassung für die bewerteten Mehrstationsfälle.
    /// </summary>
    public static string ErzeugeMehrstationsTestfallStatus(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> bewertungen)
    {
        // Comparisons ignore case. A status outside the four known values counts toward the total
        // but toward none of the four groups.
        var ok = bewertungen.Count(bewertung =>
            bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        // Counts evaluations whose overall status is "Warnung".
        var warnungen = bewertungen.Count(bewertung =>
            bewertung.Gesamtstatus.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        // Counts evaluations whose overall status is "Sperre".
        var sperren = bewertungen.Count(bewertung =>
            bewertung.Gesamtstatus.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        // Counts evaluations whose overall status is "offen", which is the value used for cases
        // with no result.
        var offen = bewertungen.Count(bewertung =>
            bewertung.Gesamtstatus.Equals("offen", StringComparison.OrdinalIgnoreCase));

        // Only "OK" counts as completed. With six cases, two OK, one Warnung and three without a
        // result, this reads "2/6 abgeschlossen, 1 Warnung(en), 0 Sperre(n), 3 offen."
        return $"Mehrstations-Testfälle: {ok}/{bewertungen.Count} abgeschlossen, {warnungen} Warnung(en), {sperren} Sperre(n), {offen} offen.";
    }

    /// <summary>
    /// Prüft alle Schritte anhand der aktuellen technischen Lage.
    /// </summary>
    public static IReadOnlyList<FunkbrueckeFeldtestKurzstartBewertung> BewerteSchritte(
        FunkbrueckeFeldtestKurzstartPlan plan,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Each step is judged on its own against the same snapshot, and the result keeps the
        // plan's step order. ToArray materializes the list once, so later enumeration does not
        // rerun the rules.
        return plan.Schritte
            .Select(schritt => BewerteSchritt(schritt, lage))
            .ToArray();
    }

    /// <summary>
    /// Erstellt eine kompakte Fachfassung des Feldtest-Fortschritts.
    /// </summary>
    public static string ErzeugeStatusmeldung(IReadOnlyList<FunkbrueckeFeldtestKurzstartBewertung> bewertungen)
    {
        // Counted straight from the enum values; each evaluation falls into exactly one of these
        // five counts.
        var erledigt = bewertungen.Count(bewertung => bewertung.Status == FeldtestKurzstartStatus.Erledigt);
        // Counts steps whose preconditions are met but which are not yet done.
        var bereit = bewertungen.Count(bewertung => bewertung.Status == FeldtestKurzstartStatus.Bereit);
        // Counts steps that have warnings but are not locked.
        var warnungen = bewertungen.Count(bewertung => bewertung.Status == FeldtestKurzstartStatus.Warnung);
        // Counts locked steps. In the shown rules, only steps 2 and 3 can produce Sperre.
        var sperren = bewertungen.Count(bewertung => bewertung.Status == FeldtestKurzstartStatus.Sperre);
        // Counts open steps, including any step number the dispatcher does not know.
        var offen = bewertungen.Count(bewertung => bewertung.Status == FeldtestKurzstartStatus.Offen);

        // For the ten-step plan, an output such as "3/10 erledigt" counts only Erledigt as done;
        // Bereit is listed separately.
        return $"Feldtest-Kurzstart: {erledigt}/{bewertungen.Count} erledigt, {bereit} bereit, {warnungen} Warnung(en), {sperren} Sperre(n), {offen} offen.";
    }

    /// <summary>
    /// Passes its seven texts in the same order to the assistance record's constructor: short
    /// status, mandatory fields, three input hints, then two example texts.
    /// </summary>
    private static FunkbrueckeMehrstationsFeldtestErfassungshilfe NeueErfassungshilfe(
        string kurzstatus,
        string pflichtfelder,
        string beobachtungHinweis,
        string nachweisHinweis,
        string abweichungHinweis,
        string beispielBeobachtung,
        string beispielNachweis) =>
        new(
            kurzstatus,
            pflichtfelder,
            beobachtungHinweis,
            nachweisHinweis,
            abweichungHinweis,
            beispielBeobachtung,
            beispielNachweis);

    /// <summary>
    /// Selects the mandatory fields by case number. Cases 2 and 3 share one list, and any unknown
    /// number gets a generic six-field list. Each definition pairs a display name, a predicate
    /// applied to a single free-text field, and the expected content.
    /// </summary>
    private static IReadOnlyList<PflichtfeldDefinition> ErzeugePflichtfeldDefinitionen(FunkbrueckeMehrstationsFeldtestfall fall) =>
        fall.Nummer switch
        {
            1 => new[]
            {
                NeuesPflichtfeld("Paket-ID", HatPaketkennung, "Paket-ID oder Sequenz des FB1-Nutzrahmens eintragen."),
                NeuesPflichtfeld("ACK/NACK", HatAckOderNack, "ACK oder NACK mit Bezug zur Paket-ID eintragen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Rufzeichen oder Station A/B der Gegenstation nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec `FB1` oder gleichwertige Modusangabe nennen."),
                NeuesPflichtfeld("Archivnachweis", HatArchivnachweis, "Archiv, Paketmonitor, Screenshot oder Log mit Paket-ID nennen.")
            },
            2 or 3 => new[]
            {
                NeuesPflichtfeld("Paket-ID", HatPaketkennung, "Paket-ID der Mesh-Nutzlast eintragen."),
                NeuesPflichtfeld("ACK/NACK", HatAckOderNack, "Mesh-ACK oder NACK zur Paket-ID eintragen."),
                NeuesPflichtfeld("Route/Hop", HatRouteOderHop, "Route mit `->`, Route oder Hop eintragen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Rufzeichen oder Stationen der beteiligten Gegenstellen nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec `FB1/Mesh` oder gleichwertige Modusangabe nennen."),
                NeuesPflichtfeld("Archivnachweis", HatArchivnachweis, "Archiv, Ausgangskorb, Route-Screenshot oder Paketmonitor nennen.")
            },
            4 => new[]
            {
                NeuesPflichtfeld("Datei-/Paket-ID", HatPaketOderDateiKennung, "Datei-ID, Paket-ID oder Chunkbereich eintragen."),
                NeuesPflichtfeld("NACK/Resume", HatNackOderResume, "Datei-NACK, Resume oder wiederholte Chunks eintragen."),
                NeuesPflichtfeld("Route/Hop", HatRouteOderHop, "Route oder Hop für Dateiübertragung eintragen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Rufzeichen oder Station der Gegenstelle nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec oder FB1/Mesh-Modus nennen."),
                NeuesPflichtfeld("Puffer-/Archivnachweis", HatPufferOderArchivnachweis, "Sendepuffer, Arbeitsliste, Ausgangskorb oder Archiv nennen.")
            },
            5 => new[]
            {
                NeuesPflichtfeld("Paket-ID/Sequenz", HatPaketKennungOderSequenz, "Paket-ID oder Sequenz des fremden FB1-Rahmens eintragen."),
                NeuesPflichtfeld("FB1-Rahmen", HatFb1Rahmen, "Gültig dekodierten FB1-Rahmen nennen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Rufzeichen oder Station der gehörten Gegenstation nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec `FB1` nennen."),
                NeuesPflichtfeld("Sperrwirkung", HatSperrwirkung, "TX-Sperre, Verschiebung oder spätere Fortsetzung nennen."),
                NeuesPflichtfeld("Kanalwächter-/Archivnachweis", HatKanalwaechterOderArchiv, "Kanalwächter-Ereignis, Archiv oder Paketmonitor nennen.")
            },
            6 => new[]
            {
                NeuesPflichtfeld("Paket-ID", HatPaketkennung, "Paket-ID des kompatiblen FB1-Rahmens eintragen."),
                NeuesPflichtfeld("ACK/NACK", HatAckOderNack, "ACK oder NACK des Grundrahmens eintragen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Rufzeichen oder Station der Gegenstation nennen."),
                NeuesPflichtfeld("Softwarestand", HatSoftwarestand, "Softwarestand oder Arbeitsfassung der Gegenstation nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec `FB1` und gesperrte Laborpfade nennen."),
                NeuesPflichtfeld("Kompatibilitäts-/Archivnachweis", HatKompatibilitaetsOderArchivnachweis, "Kompatibilitätsprüfung, Protokollstand, Archiv oder Bericht nennen.")
            },
            _ => new[]
            {
                NeuesPflichtfeld("Paket-ID", HatPaketkennung, "Paket-ID eintragen."),
                NeuesPflichtfeld("ACK/NACK", HatAckOderNack, "ACK oder NACK eintragen."),
                NeuesPflichtfeld("Route/Hop", HatRouteOderHop, "Route oder Hop eintragen."),
                NeuesPflichtfeld("Gegenstation", HatGegenstation, "Gegenstation nennen."),
                NeuesPflichtfeld("Codec", HatCodec, "Codec nennen."),
                NeuesPflichtfeld("Archivnachweis", HatArchivnachweis, "Archivnachweis nennen.")
            }
        };

    /// <summary>
    /// The next action is derived from the name. For example, "Codec" yields "Codec ergänzen und
    /// Ergebnis erneut speichern."
    /// </summary>
    private static PflichtfeldDefinition NeuesPflichtfeld(
        string name,
        Func<string, bool> istErfuellt,
        string erwartung) =>
        new(name, istErfuellt, erwartung, $"{name} ergänzen und Ergebnis erneut speichern.");

    /// <summary>
    /// Turns one definition into an entry: status "Warnung" when no field satisfied it, otherwise
    /// "OK".
    /// </summary>
    private static FunkbrueckeMehrstationsPflichtfeldEintrag PruefePflichtfeld(
        PflichtfeldDefinition definition,
        FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        // The source field is "Beobachtung", "Nachweis", "Abweichung" or the sentinel "offen", and
        // the status below depends on that sentinel.
        var fundstelle = ErmittleFundstelle(definition, ergebnis);
        // The entry stores the source field, so the display shows where the value was found.
        return new FunkbrueckeMehrstationsPflichtfeldEintrag(
            definition.Name,
            fundstelle == "offen" ? "Warnung" : "OK",
            fundstelle,
            definition.Erwartung,
            fundstelle == "offen"
                ? definition.NaechsteAktion
                : "Pflichtfeld ist belegt.");
    }

    /// <summary>
    /// Checks the fields in a fixed order and returns the first that satisfies the predicate. A
    /// value present in several fields is therefore attributed to Beobachtung before Nachweis
    /// before Abweichung.
    /// </summary>
    private static string ErmittleFundstelle(
        PflichtfeldDefinition definition,
        FunkbrueckeMehrstationsFeldtestErgebnis ergebnis)
    {
        // Rework markers are removed before matching, so a sentence such as "erledigt: ACK
        // erhalten." becomes blank. It then satisfies no keyword predicate, because blank text
        // counts as empty.
        if (definition.IstErfuellt(EntferneNacharbeitsMarker(ergebnis.Beobachtung)))
        {
            // Found in the observation; the later fields are not examined.
            return "Beobachtung";
        }

        // Only reached when the observation, after marker removal, did not satisfy the definition.
        if (definition.IstErfuellt(EntferneNacharbeitsMarker(ergebnis.Nachweis)))
        {
            // Found in the evidence text.
            return "Nachweis";
        }

        // The deviation text is the last chance; if it also fails, "offen" marks the field as
        // missing.
        return definition.IstErfuellt(EntferneNacharbeitsMarker(ergebnis.Abweichung))
            ? "Abweichung"
            : "offen";
    }

    /// <summary>
    /// Null, empty or whitespace text is returned unchanged, so the predicates still see it as
    /// empty.
    /// </summary>
    private static string EntferneNacharbeitsMarker(string text)
    {
        // Each matched marker sentence is replaced by a space rather than removed, so the words on
        // either side do not merge into one.
        return string.IsNullOrWhiteSpace(text)
            ? text
            : NacharbeitsMarkerRegex.Replace(text, " ");
    }

    /// <summary>
    /// Removes template blocks the same way, so text made only of template content trims to empty.
    /// </summary>
    private static string EntferneFunkarbeitspunktPlatzhalter(string text)
    {
        // Blank input is returned as is; otherwise each template block becomes a single space.
        return string.IsNullOrWhiteSpace(text)
            ? text
            : FunkarbeitspunktPlatzhalterRegex.Replace(text, " ");
    }

    /// <summary>
    /// Detects template text in two ways: a complete match of the template pattern, or both key
    /// phrases appearing anywhere in the text, even when other text separates them.
    /// </summary>
    private static bool EnthaeltFunkarbeitspunktPlatzhalter(string text)
    {
        // Blank text never counts as a template hit.
        return !string.IsNullOrWhiteSpace(text) &&
               (FunkarbeitspunktPlatzhalterRegex.IsMatch(text) ||
                (text.Contains("Funkarbeitspunkt Fall", StringComparison.OrdinalIgnoreCase) &&
                 text.Contains("echten Wert für das offene Pflichtfeld", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Needs a label such as "Paket-ID 4711" or "Seq: 88", or a short form such as "M-042" or
    /// "K-6". A bare number like "4711" does not qualify.
    /// </summary>
    private static bool HatPaketkennung(string text) =>
        !IstLeerOderPlatzhalter(text) && PaketKennungRegex.IsMatch(text);

    /// <summary>
    /// Also accepts the plain words "Sequenz" or "Seq" anywhere, without a following value, as a
    /// case-insensitive substring match.
    /// </summary>
    private static bool HatPaketKennungOderSequenz(string text) =>
        HatPaketkennung(text) || Enthaelt(text, "Sequenz", "Seq");

    /// <summary>
    /// The trailing space in "Datei " accepts "Datei F-17" but not "Dateien" or
    /// "Datei-Arbeitsliste". Any mention of "Chunk" also satisfies the check.
    /// </summary>
    private static bool HatPaketOderDateiKennung(string text) =>
        HatPaketkennung(text) || Enthaelt(text, "Chunk", "Chunks", "Datei ");

    /// <summary>
    /// Substring match ignoring case: "NACK" already contains "ACK", so either word satisfies it.
    /// </summary>
    private static bool HatAckOderNack(string text) =>
        Enthaelt(text, "ACK", "NACK");

    /// <summary>
    /// Repeated chunks count as well, via "Chunk" or "wiederholt".
    /// </summary>
    private static bool HatNackOderResume(string text) =>
        Enthaelt(text, "NACK", "Resume", "Chunk", "Chunks", "wiederholt");

    /// <summary>
    /// Accepts an arrow as in "A -&gt; B -&gt; C" or one of the words Route, Hop or Weiterleitung.
    /// </summary>
    private static bool HatRouteOderHop(string text) =>
        Enthaelt(text, "->", "Route", "Hop", "Weiterleitung");

    /// <summary>
    /// A call-sign pattern or a named station satisfies this. The pattern accepts "N0CALL/P" and
    /// "DL1ABC", and because it ignores case it also accepts lowercase word forms of that shape.
    /// </summary>
    private static bool HatGegenstation(string text) =>
        !IstLeerOderPlatzhalter(text) &&
        (RufzeichenRegex.IsMatch(text) || Enthaelt(text, "Station A", "Station B", "Station C", "Gegenstation"));

    /// <summary>
    /// The word "Mesh" alone satisfies the codec field.
    /// </summary>
    private static bool HatCodec(string text) =>
        Enthaelt(text, "Codec", "FB1", "Mesh");

    /// <summary>
    /// Any one of six evidence sources is enough.
    /// </summary>
    private static bool HatArchivnachweis(string text) =>
        Enthaelt(text, "Archiv", "Log", "Screenshot", "Paketmonitor", "Ausgangskorb", "Feldtestbericht");

    /// <summary>
    /// This is the case-4 variant that also accepts buffer and worklist evidence.
    /// </summary>
    private static bool HatPufferOderArchivnachweis(string text) =>
        Enthaelt(text, "Sendepuffer", "Arbeitsliste", "Ausgangskorb", "Archiv", "NACK-Detail");

    /// <summary>
    /// A plain RX mention is not enough; the text must name a frame that was valid, decoded or
    /// heard.
    /// </summary>
    private static bool HatFb1Rahmen(string text) =>
        Enthaelt(text, "FB1-Rahmen", "gültiger FB1", "dekodierter FB1", "gehörter Rahmen");

    /// <summary>
    /// "TX wurde" covers phrasings such as "TX wurde 12 s verschoben."
    /// </summary>
    private static bool HatSperrwirkung(string text) =>
        Enthaelt(text, "gesperrt", "Sperre", "verschoben", "blockiert", "Fortsetzung", "TX wurde");

    /// <summary>
    /// Accepts both spellings of Kanalwächter.
    /// </summary>
    private static bool HatKanalwaechterOderArchiv(string text) =>
        Enthaelt(text, "Kanalwächter", "Kanalwaechter", "Archiv", "Paketmonitor", "Ereignis");

    /// <summary>
    /// Version fragments "0.8" and "v0." are plain substrings, so "Q0XYZ 0.8.x" satisfies this
    /// check.
    /// </summary>
    private static bool HatSoftwarestand(string text) =>
        Enthaelt(text, "Software", "Stand", "Version", "Arbeitsfassung", "0.8", "v0.");

    /// <summary>
    /// Accepts both spellings of the compatibility check, plus protocol state, archive or report.
    /// </summary>
    private static bool HatKompatibilitaetsOderArchivnachweis(string text) =>
        Enthaelt(text, "Kompatibilitätsprüfung", "Kompatibilitaetspruefung", "Protokollstand", "Archiv", "Bericht");

    /// <summary>
    /// Every keyword predicate goes through this method, so "-", "offen", "noch kein …" or text
    /// made only of template content never satisfies any mandatory field.
    /// </summary>
    private static bool Enthaelt(string text, params string[] suchbegriffe) =>
        !IstLeerOderPlatzhalter(text) &&
        suchbegriffe.Any(begriff => text.Contains(begriff, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Scores one case from its stored result. A lock in the observation or deviation marks success
    /// as "Sperre", and a lock in the evidence marks the evidence as "Sperre". The overall status
    /// is the stricter of the two.
    /// </summary>
    private static FunkbrueckeMehrstationsFeldtestBewertung BewerteMehrstationsTestfall(
        FunkbrueckeMehrstationsFeldtestfall fall,
        FunkbrueckeMehrstationsFeldtestErgebnis? ergebnis)
    {
        // No result at all gives "offen" for success, evidence and overall status, and a null
        // result reference.
        if (ergebnis is null)
        {
            return new FunkbrueckeMehrstationsFeldtestBewertung(
                fall,
                "offen",
                "offen",
                "offen",
                $"Fall {fall.Nummer:00}: noch kein Ergebnis erfasst.",
                "Testfall durchführen und Ergebnis/Nachweis eintragen.",
                null);
        }

        // Presence is checked on the raw text. Unlike the mandatory-field check, rework markers
        // are not removed here.
        var hatBeobachtung = !IstLeerOderPlatzhalter(ergebnis.Beobachtung);
        // Evidence counts as present when it is neither empty nor a placeholder.
        var hatNachweis = !IstLeerOderPlatzhalter(ergebnis.Nachweis);
        // A deviation text only moves the status from "offen" to "Warnung"; it cannot produce
        // "OK".
        var hatAbweichung = !IstLeerOderPlatzhalter(ergebnis.Abweichung);
        // A lock word in the observation is treated like one in the deviation. Negated phrases such
        // as "kein Fehler" do not lock, and in case 5 a named TX lock is the expected effect.
        var sperreIstWirkung = fall.Nummer == 5;
        // The deviation always counts the word "Sperre", while the observation ignores it in case
        // 5. For example, "TX-Sperre, TX wurde 12 s verschoben" in the case-5 observation is no
        // lock, but the same text in case 1 is.
        var abweichungGesperrt = IstSperreText(ergebnis.Abweichung) || IstSperreText(ergebnis.Beobachtung, sperreIstWirkung);
        // The evidence text uses the same case-5 exception as the observation.
        var nachweisGesperrt = IstSperreText(ergebnis.Nachweis, sperreIstWirkung);

        // A lock wins over everything. Otherwise "OK" needs both the success flag and a real
        // observation; any entered text gives "Warnung", and nothing gives "offen". Example: the
        // success flag is set but the observation is empty and the evidence is filled, which gives
        // "Warnung".
        var erfolgStatus = abweichungGesperrt
            ? "Sperre"
            : ergebnis.ErfolgBestaetigt && hatBeobachtung
                ? "OK"
                : hatBeobachtung || hatNachweis || hatAbweichung
                    ? "Warnung"
                    : "offen";

        // Missing evidence is "offen" only while the success part is also "offen"; once any text
        // or the success flag is present, missing evidence becomes "Warnung".
        var nachweisStatus = nachweisGesperrt
            ? "Sperre"
            : hatNachweis
                ? "OK"
                : erfolgStatus == "offen"
                    ? "offen"
                    : "Warnung";

        // Example: success "OK" and evidence "Warnung" give overall "Warnung"; any "Sperre" gives
        // "Sperre".
        var gesamtstatus = StrengsterMehrstationsStatus(erfolgStatus, nachweisStatus);

        // The original result is attached so later views can show what was entered.
        return new FunkbrueckeMehrstationsFeldtestBewertung(
            fall,
            erfolgStatus,
            nachweisStatus,
            gesamtstatus,
            ErzeugeMehrstationsKurzfassung(fall, gesamtstatus),
            ErzeugeMehrstationsNaechsteAktion(gesamtstatus, ergebnis.ErfolgBestaetigt, hatNachweis),
            ergebnis);
    }

    /// <summary>
    /// Any status other than the three named ones, including "offen", falls back to the no-result
    /// text.
    /// </summary>
    private static string ErzeugeMehrstationsKurzfassung(
        FunkbrueckeMehrstationsFeldtestfall fall,
        string gesamtstatus) =>
        gesamtstatus switch
        {
            "OK" => $"Fall {fall.Nummer:00}: Erfolg und Nachweis liegen vor.",
            "Sperre" => $"Fall {fall.Nummer:00}: Abweichung oder Nachweis enthält eine Sperre.",
            "Warnung" => $"Fall {fall.Nummer:00}: Ergebnis begonnen, aber Erfolg oder Nachweis ist noch unvollständig.",
            _ => $"Fall {fall.Nummer:00}: noch kein Ergebnis erfasst."
        };

    /// <summary>
    /// The next action is chosen from the overall status first, then from which of the two parts,
    /// success flag or evidence, is missing.
    /// </summary>
    private static string ErzeugeMehrstationsNaechsteAktion(
        string gesamtstatus,
        bool erfolgBestaetigt,
        bool nachweisVorhanden)
    {
        // A complete case only needs exporting.
        if (gesamtstatus == "OK")
        {
            return "Nachweis mit Feldtestbericht exportieren.";
        }

        // A lock always calls for stopping transmission, whatever else is present.
        if (gesamtstatus == "Sperre")
        {
            return "Aussendung stoppen, Ursache klären und Testfall erst nach Freigabe wiederholen.";
        }

        // Evidence exists but the success flag is missing.
        if (!erfolgBestaetigt && nachweisVorhanden)
        {
            return "Erfolgskriterium prüfen und Erfolgsmarkierung ergänzen.";
        }

        // The success flag is set but no usable evidence exists.
        if (erfolgBestaetigt && !nachweisVorhanden)
        {
            return "Archiv, Route oder Screenshot als Nachweis ergänzen.";
        }

        // Reached for "offen", and for "Warnung" when the success flag and the evidence are either
        // both present or both missing.
        return "Testfall durchführen und Ergebnis/Nachweis eintragen.";
    }

    /// <summary>
    /// Decides whether a field counts as unfilled. Only whole values or leading phrases are
    /// recognised, so "noch kein ACK" is empty but "ACK noch nicht da" is not.
    /// </summary>
    private static bool IstLeerOderPlatzhalter(string text)
    {
        // Null, empty or whitespace is always empty.
        if (string.IsNullOrWhiteSpace(text))
        {
            return true;
        }

        // Text that was only template content becomes blank after removal and trimming.
        var bereinigt = EntferneFunkarbeitspunktPlatzhalter(text).Trim();
        if (string.IsNullOrWhiteSpace(bereinigt))
        {
            return true;
        }

        // "-" and "offen" must match the whole trimmed text. The other three are prefixes compared
        // without regard to case.
        return bereinigt == "-"
            || bereinigt.Equals("offen", StringComparison.OrdinalIgnoreCase)
            || bereinigt.StartsWith("noch nicht", StringComparison.OrdinalIgnoreCase)
            || bereinigt.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase)
            || bereinigt.StartsWith("keine Angabe", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Null or whitespace never counts as a lock. Negated phrases are removed first, then a
    /// substring match is enough; "Sicherheitsfehler" is already covered by "Fehler".
    /// </summary>
    private static bool IstSperreText(string text) => IstSperreText(text, false);

    /// <summary>
    /// When sperreIstWirkung is true, the word "Sperre" is allowed, but error words still lock.
    /// </summary>
    private static bool IstSperreText(string text, bool sperreIstWirkung)
    {
        // Blank text returns early, before the regex runs.
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // Removes negated phrases first. "kein Fehler", "ohne Sperre" and "keine TX-Sperre"
        // vanish, but "kein echter Fehler" stays, because only the word right after the negation
        // is consumed.
        text = VerneinteSperreRegex.Replace(text, " ");
        // After that removal, a plain substring match without regard to case decides, so
        // "TX-Sperre" or "Fehlerbild" also counts.
        return (!sperreIstWirkung && text.Contains("Sperre", StringComparison.OrdinalIgnoreCase)) ||
                text.Contains("Fehler", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("fehlgeschlagen", StringComparison.OrdinalIgnoreCase) ||
                text.Contains("Sicherheitsfehler", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A negation word followed by whitespace and a single word, possibly hyphenated, that contains
    /// Sperre, Fehler or fehlgeschlagen. Because of IgnoreCase, "kein Sicherheitsfehler" matches
    /// via the lowercase "fehler".
    /// </summary>
    private static readonly Regex VerneinteSperreRegex = new(
        @"\b(?:kein(?:e|en|er|em)?|ohne|nicht)\s+[\w-]*(?:Sperre|Fehler|fehlgeschlagen)[\w-]*",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Strictness order is Sperre, then Warnung, then offen, then OK. A value matching none of
    /// these, like an unknown string, leaves the result at "OK".
    /// </summary>
    private static string StrengsterMehrstationsStatus(params string[] statuswerte)
    {
        // One lock outweighs any number of other statuses.
        if (statuswerte.Any(status => status.Equals("Sperre", StringComparison.OrdinalIgnoreCase)))
        {
            return "Sperre";
        }

        // Warnung ranks above open.
        if (statuswerte.Any(status => status.Equals("Warnung", StringComparison.OrdinalIgnoreCase)))
        {
            return "Warnung";
        }

        // Example: ("OK", "offen") returns "offen".
        if (statuswerte.Any(status => status.Equals("offen", StringComparison.OrdinalIgnoreCase)))
        {
            return "offen";
        }

        // Also returned when no values are passed.
        return "OK";
    }

    /// <summary>
    /// Dispatches each step to its rule by number alone. The plan's step numbers must stay 1 to 10,
    /// or the steps fall into the default branch.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteSchritt(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // A step number without a rule becomes Offen with a note to check the plan, instead of
        // throwing.
        return schritt.Nummer switch
        {
            1 => BewerteStationsabgleich(schritt, lage),
            2 => BewerteKanalpruefung(schritt, lage),
            3 => BewerteBetriebsstart(schritt, lage),
            4 => BewerteFb1Ack(schritt, lage),
            5 => BewerteMeshNachbarn(schritt, lage),
            6 => BewerteRoute(schritt, lage),
            7 => BewerteWeiterleitung(schritt, lage),
            8 => BewerteDatei(schritt, lage),
            9 => BewerteResume(schritt, lage),
            10 => BewerteAuswertung(schritt, lage),
            _ => NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Noch nicht bewertet.", "Schritt im Feldtestplan prüfen.")
        };
    }

    /// <summary>
    /// Evidence from a counterpart station overrides the alignment flag. One confirmed ACK, one
    /// fresh neighbour or one delivered packet marks the step done even when
    /// StationsdatenAbgeglichen is false.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteStationsabgleich(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Any of the three counters above zero is enough.
        if (lage.BestaetigteFb1Acks > 0 || lage.FrischeMeshNachbarn > 0 || lage.ZugestellteMeshPakete > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "Mindestens ein echter Gegenstationshinweis liegt vor.", "Versionen, Rufzeichen und Frequenz im Protokoll notieren.");
        }

        // Without counterpart evidence, the step is only ready when the station data are aligned.
        if (!lage.StationsdatenAbgeglichen)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Stationsdaten oder prüfbare Frequenz fehlen noch.", "Profil, Rufzeichen, Frequenz, Betriebsart und Leistung prüfen.");
        }

        // Ready means the local side is prepared; the counterpart stations are still to be
        // aligned.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Stationsprofil und prüfbare Frequenz sind vorhanden.", "Gegenstationen abgleichen und danach den Kanal prüfen.");
    }

    /// <summary>
    /// The checks run from most to least severe, and all three lock conditions come before any
    /// success. A blocking foreign frame therefore gives Sperre even after earlier ACKs.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteKanalpruefung(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // A valid foreign FB1 frame blocks transmission, and this is checked before the monitor
        // switches.
        if (lage.FremderFb1RahmenBlockiert)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Sperre, "Ein fremder gültiger FB1-Rahmen blockiert die Aussendung.", "Warten, bis das Horchfenster wieder frei ist.");
        }

        // Either switch being off locks the step; both must be on.
        if (!lage.KanalpruefungAktiv || !lage.Fb1HorchfensterAktiv)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Sperre, "Kanalprüfung oder FB1-Horchfenster ist aus.", "Kanalprüfung und FB1-Horchfenster vor jedem TX aktivieren.");
        }

        // The audio input is checked after the switches, so a locked step reports the first
        // failing reason only.
        if (!lage.AudioeingangPruefbar)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Sperre, "Der Kanal ist ohne aktiven Audioeingang nicht prüfbar.", "Audioeingang starten und erst danach senden.");
        }

        // Confirmed ACKs or delivered packets show that a transmission already passed the channel
        // check.
        if (lage.BestaetigteFb1Acks > 0 || lage.ZugestellteMeshPakete > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "Es wurde bereits nach aktiver Kanalprüfung gesendet.", "Kanalwächter weiter aktiv lassen.");
        }

        // All preconditions are met, but nothing has been sent yet.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Kanalprüfung ist aktiv und wartet auf gültige FB1-Rahmen.", "Vor der ersten Aussendung das Horchfenster laufen lassen.");
    }

    /// <summary>
    /// Takes the status of the operating start over unchanged for Erledigt, Bereit, Warnung and
    /// Sperre. Offen, or any other value, becomes Offen.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteBetriebsstart(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Only the texts differ per status; the status itself is passed through.
        return lage.BetriebsstartStatus switch
        {
            FeldtestKurzstartStatus.Erledigt => NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "Betriebsstart ist ohne Sperre geprüft.", "Mit kurzer ACK-pflichtiger FB1-Nachricht fortfahren."),
            FeldtestKurzstartStatus.Bereit => NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Betriebsstart ist bereit zur Prüfung.", "Prüfen, Vorbereiten und Probelauf ausführen."),
            FeldtestKurzstartStatus.Warnung => NeueBewertung(schritt, FeldtestKurzstartStatus.Warnung, "Betriebsstart hat Warnungen.", "Warnungen im Feldprotokoll begründen oder vorher beheben."),
            FeldtestKurzstartStatus.Sperre => NeueBewertung(schritt, FeldtestKurzstartStatus.Sperre, "Betriebsstart hat mindestens eine Sperre.", "Sperren beheben, bevor gesendet wird."),
            _ => NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Betriebsstart wurde noch nicht geprüft.", "Betriebsstart im Test-Tab prüfen.")
        };
    }

    /// <summary>
    /// Confirmed ACKs mark the step done without checking the current lock state.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteFb1Ack(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Reports the count, for example "2 FB1-ACK(s) bestätigt."
        if (lage.BestaetigteFb1Acks > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, $"{lage.BestaetigteFb1Acks} FB1-ACK(s) bestätigt.", "Archiv beider Stationen vergleichen.");
        }

        // A lock reports the step as Offen, not Sperre; the lock itself is shown on steps 2 and 3.
        if (!KeineSendesperre(lage))
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Vorherige Pflichtschritte sind noch nicht sendebereit.", "Zuerst Kanalprüfung und Betriebsstart klären.");
        }

        // No ACKs yet, but transmission is not locked.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Eine kurze ACK-pflichtige FB1-Nachricht kann vorbereitet werden.", "Kurze Nachricht an die Gegenstation senden und ACK abwarten.");
    }

    /// <summary>
    /// Fresh neighbours mark the step done regardless of the lock state; otherwise the rule mirrors
    /// step 4.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteMeshNachbarn(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Reports the number of fresh neighbours.
        if (lage.FrischeMeshNachbarn > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, $"{lage.FrischeMeshNachbarn} gelernte Mesh-Nachbarstation(en) sichtbar.", "Erreichbarkeiten prüfen und Route berechnen.");
        }

        // Same lock condition as the FB1 step.
        if (!KeineSendesperre(lage))
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Mesh-Aufbau wartet auf sendebereite Pflichtschritte.", "Erst Kanal und Betriebsstart freigeben.");
        }

        // Ready to receive or prepare beacons.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Mesh-Baken können sparsam empfangen oder vorbereitet werden.", "Nachbarbaken hören und Mesh-Tabelle aktualisieren.");
    }

    /// <summary>
    /// A ready route marks the step done. Visible neighbours without a route give a Warnung, and no
    /// neighbours give Offen.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteRoute(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // ZielrouteBereit alone decides completion; the neighbour count is not rechecked here.
        if (lage.ZielrouteBereit)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "Eine Zielroute ist über gelernte Nachbarn berechenbar.", "Drei-Stationen-Weiterleitung mit kleiner Nutzlast prüfen.");
        }

        // Neighbours are visible but no target route exists, hence the warning.
        if (lage.FrischeMeshNachbarn > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Warnung, "Nachbarn sind sichtbar, aber die Zielroute fehlt noch.", "Zielrufzeichen und Erreichbarkeiten prüfen.");
        }

        // No neighbours have been learned, so no route can be shown.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Ohne gelernte Nachbarn ist keine echte Feldroute belegbar.", "Zuerst Mesh-Nachbarn lernen.");
    }

    /// <summary>
    /// Delivered mesh packets count as proof of forwarding, even without a ready route.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteWeiterleitung(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Reports the number of delivered packets.
        if (lage.ZugestellteMeshPakete > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, $"{lage.ZugestellteMeshPakete} Mesh-Paket(e) zugestellt.", "Ausgangskorb und Mesh-ACK im Protokoll sichern.");
        }

        // Without a route and without deliveries, forwarding waits.
        if (!lage.ZielrouteBereit)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Weiterleitung wartet auf eine belastbare Route.", "Zielroute berechnen und Diagnose prüfen.");
        }

        // A route exists but nothing has been delivered yet.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Route ist bereit für eine echte Weiterleitung.", "Kurze Mesh-Textnachricht über die Route senden.");
    }

    /// <summary>
    /// A delivered file marks the step done. Otherwise the step is ready as soon as either a route
    /// exists or a packet was delivered.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteDatei(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Reports the number of completely delivered files.
        if (lage.ZugestellteMeshDateien > 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, $"{lage.ZugestellteMeshDateien} Mesh-Datei(en) vollständig zugestellt.", "Dateigröße und Chunkstand im Protokoll sichern.");
        }

        // Offen only when both are missing. Example: no route but one delivered packet gives
        // Bereit.
        if (lage.ZugestellteMeshPakete <= 0 && !lage.ZielrouteBereit)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Dateitest wartet auf Route oder bestätigte Weiterleitung.", "Erst Mesh-Text und ACK prüfen.");
        }

        // The step stays ready until a file is delivered.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Kleine Mesh-Datei kann vorbereitet werden.", "Nur 1 bis 3 KiB senden und offene NACKs beobachten.");
    }

    /// <summary>
    /// A checked NACK or resume marks the step done, even if no file count is recorded.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteResume(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // The explicit check flag takes precedence over the file count.
        if (lage.NackOderResumeGeprueft)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "NACK oder Resume wurde im Datei-Arbeitsbereich sichtbar geprüft.", "Nur fehlende Chunks erneut senden und Ergebnis sichern.");
        }

        // Without a delivered file, the fault test waits.
        if (lage.ZugestellteMeshDateien <= 0)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Resume-Test wartet auf eine kleine Mesh-Datei.", "Erst kleine Datei übertragen.");
        }

        // At least one file was delivered, so a deliberate gap can be staged.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Dateipfad ist bereit für eine gezielte Störung.", "RX-Lücke nachstellen und NACK/Resume beobachten.");
    }

    /// <summary>
    /// Only the saved-evaluation flag marks this step done. Any one field-test result makes it
    /// ready.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung BewerteAuswertung(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FunkbrueckeFeldtestKurzstartLage lage)
    {
        // Saving the report or the archive export completes the step.
        if (lage.AuswertungGesichert)
        {
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Erledigt, "Abnahmeprotokoll oder Archivexport wurde gespeichert.", "Ergebnisse mit Stationen, Antennen und Auffälligkeiten ablegen.");
        }

        // All five signals must be absent for Offen. Delivered files are not among them, so they
        // alone do not make the step ready.
        if (lage.BestaetigteFb1Acks <= 0
            && lage.FrischeMeshNachbarn <= 0
            && !lage.ZielrouteBereit
            && lage.ZugestellteMeshPakete <= 0
            && !lage.NackOderResumeGeprueft)
        {
            // No field-test data exist yet to evaluate.
            return NeueBewertung(schritt, FeldtestKurzstartStatus.Offen, "Für die Auswertung fehlen noch Feldtestdaten.", "Erst ACK, Mesh und Datei/Resume prüfen.");
        }

        // At least one of the five signals is present.
        return NeueBewertung(schritt, FeldtestKurzstartStatus.Bereit, "Es gibt bereits auswertbare Feldtestdaten.", "Abnahmeprotokoll und Archivexport sichern.");
    }

    /// <summary>
    /// Used by steps 4 and 5. It combines the three lock checks of step 2 with a lock of the
    /// operating start, while a Warnung from the operating start still allows transmission.
    /// </summary>
    private static bool KeineSendesperre(FunkbrueckeFeldtestKurzstartLage lage)
    {
        // All five conditions must hold; any single failure counts as a transmission lock.
        return lage.KanalpruefungAktiv
            && lage.Fb1HorchfensterAktiv
            && lage.AudioeingangPruefbar
            && !lage.FremderFb1RahmenBlockiert
            && lage.BetriebsstartStatus != FeldtestKurzstartStatus.Sperre;
    }

    /// <summary>
    /// Short helper that keeps the per-step rules on one line each.
    /// </summary>
    private static FunkbrueckeFeldtestKurzstartBewertung NeueBewertung(
        FunkbrueckeFeldtestKurzstartSchritt schritt,
        FeldtestKurzstartStatus status,
        string hinweis,
        string naechsteAktion) =>
        new(schritt, status, hinweis, naechsteAktion);

    /// <summary>
    /// The first branch needs a label and then a value of 1 to 32 characters from letters, digits
    /// and -._/, with an optional ":", "#" or "=". The second branch accepts M, F, K or P, a hyphen
    /// and digits, such as "F-17".
    /// </summary>
    private static readonly Regex PaketKennungRegex = new(
        @"\b(?:Paket[- ]?ID|Paketkennung|Sequenz|Seq|Datei[- ]?ID)\s*[:#=]?\s*[-A-Z0-9._/]{1,32}\b|\b(?:M|F|K|P)-\d+\b",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// One to three letters, one digit, one to four letters, then an optional "/" suffix.
    /// "N0CALL/P" and "DL1ABC" match; "Q0XYZ" matches as Q, 0, XYZ.
    /// </summary>
    private static readonly Regex RufzeichenRegex = new(
        @"\b[A-Z]{1,3}\d[A-Z]{1,4}(?:/[A-Z0-9]+)?\b",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Removes a marker sentence from its marker word through the next period, line break or text
    /// end, with an optional "Nacharbeit" prefix. Example: "in Arbeit: Route prüfen. ACK erhalten"
    /// leaves " ACK erhalten".
    /// </summary>
    private static readonly Regex NacharbeitsMarkerRegex = new(
        @"\b(?:Nacharbeit\s+)?(?:in Arbeit|erledigt|bewusst akzeptiert|akzeptiert)\s*:\s*[^.\r\n]*(?:[.\r\n]|$)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>
    /// Singleline lets the lazy .*? span line breaks up to the nearest "Ergebnis übernehmen". The
    /// case number is limited to one or two digits.
    /// </summary>
    private static readonly Regex FunkarbeitspunktPlatzhalterRegex = new(
        @"Funkarbeitspunkt\s+Fall\s+\d{1,2}\s*:\s*echten Wert für das offene Pflichtfeld\b.*?Ergebnis übernehmen\.?",
        RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// Each predicate sees a single free-text field, so one mandatory value must appear within one
    /// field to count.
    /// </summary>
    private sealed record PflichtfeldDefinition(
        string Name,
        Func<string, bool> IstErfuellt,
        string Erwartung,
        string NaechsteAktion);
}
