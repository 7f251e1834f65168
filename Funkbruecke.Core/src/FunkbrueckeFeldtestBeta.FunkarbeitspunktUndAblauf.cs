/*
 * Picks the single next radio work point for a field trial, builds a five-step trial flow around
 * it, and rolls everything into a six-point v0.9.0 start candidate. The data runs one way: the
 * work point from ErzeugeNaechstenFunkarbeitspunkt feeds ErzeugeFeldversuchsAblauf, and both
 * results feed ErzeugeV090Startkandidat, so they must be built in that order. Each stage turns its
 * inputs into "OK", "Warnung" or "Sperre" texts and takes the first item that is not OK as the
 * bottleneck. Status strings are matched case-insensitively in most checks, so "ok" counts as done
 * there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Works as a priority cascade, and the first source with something open wins. The order is
    /// start release, then radio traces, then trace rework, then pre-check tasks, then test mode
    /// steps, then general tasks. When nothing is open, it returns a closing work point.
    /// </summary>
    public static FunkbrueckeBetaNaechsterFunkarbeitspunkt ErzeugeNaechstenFunkarbeitspunkt(
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaOffeneFeldtestdaten offeneFeldtestdaten)
    {
        // Until the start is released nothing else is inspected, so open traces or tasks stay
        // hidden behind this gate. It is the only branch that passes false in the second position.
        if (!startfreigabe.StartFreigegeben)
        {
            return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
                startfreigabe.Status,
                false,
                "Nächster Funkarbeitspunkt wartet auf die bewusste Feldversuchs-Startfreigabe.",
                "Testleitung",
                "Startfreigabe",
                "Feldversuchs-Startfreigabe",
                $"Startprotokoll bestätigen; Startzeit {startfreigabe.Startzeit}.",
                startfreigabe.NaechsteAktion,
                null,
                false,
                "Arbeitsanweisung: Startprotokoll prüfen, Feldversuchs-Startfreigabe bewusst bestätigen und Startzeit sichern.");
        }

        // Traces are sorted by case number, not by severity. For example, if case 7 is "Sperre"
        // and case 3 is "Warnung", case 3 is chosen. If the list is empty or every trace is OK,
        // this yields null and the cascade moves on.
        var funkspur = funkdatenPruefung.Spuren
            .Where(spur => !spur.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .OrderBy(spur => spur.FallNummer)
            .FirstOrDefault();
        if (funkspur is not null)
        {
            // Only this branch and the rework branch pass a case number and true after the next
            // action. The other branches pass null and false, and the flow later reads
            // KannMehrstationsfallOeffnen to decide whether a target case must be selected.
            return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
                StatusAusText(funkspur.Status),
                true,
                $"Nächster Funkarbeitspunkt: Fall {funkspur.FallNummer:00} {funkspur.FallName}.",
                "Station A/B/C",
                $"Fall {funkspur.FallNummer:00} {funkspur.FallName}",
                "Echte Funkspuren",
                funkspur.Pflichtfelder,
                $"Mehrstationsfall {funkspur.FallNummer:00} öffnen und echte Funkspur erfassen: {funkspur.NaechsteAktion}",
                funkspur.FallNummer,
                true,
                ErzeugeFunkarbeitspunktArbeitsanweisung(funkspur));
        }

        // A rework item counts as finished only when its Freigabestatus reads "erledigt", in any
        // letter case. Any other value, including an empty one, keeps it open, and the lowest case
        // number is chosen first.
        var funkspurNacharbeit = funkdatenPruefung.Nacharbeiten
            .Where(nacharbeit => !nacharbeit.Freigabestatus.Equals("erledigt", StringComparison.OrdinalIgnoreCase))
            .OrderBy(nacharbeit => nacharbeit.FallNummer)
            .FirstOrDefault();
        if (funkspurNacharbeit is not null)
        {
            return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
                StatusFuerNacharbeitsAufgabe(funkspurNacharbeit),
                true,
                $"Nächster Funkarbeitspunkt: Nacharbeit Fall {funkspurNacharbeit.FallNummer:00} {funkspurNacharbeit.FallName}.",
                "Testleitung",
                $"Fall {funkspurNacharbeit.FallNummer:00} {funkspurNacharbeit.FallName}",
                "Funkspur-Nacharbeit",
                $"{funkspurNacharbeit.Pflichtfeld}: {funkspurNacharbeit.Erwartung}",
                $"Mehrstationsfall {funkspurNacharbeit.FallNummer:00} öffnen und Nacharbeit ausführen: {funkspurNacharbeit.NaechsteAktion}",
                funkspurNacharbeit.FallNummer,
                true,
                ErzeugeFunkarbeitspunktArbeitsanweisung(funkspurNacharbeit));
        }

        // Pre-check tasks are taken in list order without sorting. They come before test mode
        // steps, so a pending pre-check wins even over an earlier unfinished phase.
        var feldtestoffenVorpruefAufgabe = offeneFeldtestdaten.Aufgaben
            .FirstOrDefault(IstFeldtestoffenVorpruefAufgabe);
        if (feldtestoffenVorpruefAufgabe is not null)
        {
            return ErzeugeFeldtestoffenFunkarbeitspunkt(feldtestoffenVorpruefAufgabe);
        }

        // The "Startfreigabe" phase is skipped because the gate above already covers it.
        // ErzeugeFeldversuchsAblauf uses the same filter, and both must stay identical so that the
        // work point and the flow name the same phase.
        var testmodusSchritt = testmodus
            .Where(schritt => !schritt.Phase.Equals("Startfreigabe", StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        if (testmodusSchritt is not null)
        {
            return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
                StatusAusText(testmodusSchritt.Status),
                true,
                $"Nächster Funkarbeitspunkt: {testmodusSchritt.Phase}.",
                testmodusSchritt.Rolle,
                testmodusSchritt.Phase,
                "Mehrstations-Testmodus",
                testmodusSchritt.Erfolgskriterium,
                testmodusSchritt.NaechsteAktion,
                null,
                false,
                $"Arbeitsanweisung: Testmodus-Schritt {testmodusSchritt.Nummer:00} durchführen, Rolle {testmodusSchritt.Rolle} prüfen und Erfolgskriterium dokumentieren.");
        }

        // This catches any task that is not OK, in list order. Pre-check tasks would also match
        // here, but the earlier branch has already returned them.
        var aufgabe = offeneFeldtestdaten.Aufgaben
            .FirstOrDefault(aufgabe => !aufgabe.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        if (aufgabe is not null)
        {
            return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
                StatusAusText(aufgabe.Status),
                true,
                $"Nächster Funkarbeitspunkt: {aufgabe.Phase}.",
                aufgabe.Station,
                aufgabe.Phase,
                aufgabe.Quelle,
                aufgabe.Pflichtnachweis,
                aufgabe.NaechsteAktion,
                null,
                false,
                $"Arbeitsanweisung: Aufgabe {aufgabe.Phase} für {aufgabe.Station} abarbeiten und Pflichtnachweis dokumentieren.");
        }

        // This is reached only when every trace is OK, all rework is "erledigt", no pre-check is
        // pending and every test step and task is OK.
        return new FunkbrueckeBetaNaechsterFunkarbeitspunkt(
            "OK",
            true,
            "Alle Funkarbeitspunkte sind abgearbeitet.",
            "Testleitung",
            "Abschluss",
            "Feldversuch",
            "Funkspuren, Bericht und Exportpaket sind gesichert.",
            "Feldversuch abschließen und Nachweise archivieren.",
            null,
            false,
            "Arbeitsanweisung: Abschlussbericht prüfen, Nachweise archivieren und Downloadpaket unverändert lassen.");
    }

    /// <summary>
    /// Builds the five flow steps, derives the overall status and the bottleneck text, and computes
    /// whether results may be accepted. The arbeitspunkt argument must be the result of
    /// ErzeugeNaechstenFunkarbeitspunkt for the same inputs.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchsAblauf ErzeugeFeldversuchsAblauf(
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        bool zielFallAusgewaehlt,
        bool pflichtfelderVollstaendig,
        bool platzhalterBlockiert)
    {
        var testphase = testmodus
            .Where(schritt => !schritt.Phase.Equals("Startfreigabe", StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        // This text is reused as the step 3 summary, as the suffix of the overall summary, and in
        // the "Danach" part of both the acceptance step and the bottleneck text.
        var naechsteTestphase = testphase is null
            ? "Alle Testmodus-Phasen sind abgearbeitet."
            : $"Nächste Testmodus-Phase {testphase.Nummer:00} {testphase.Phase}: {testphase.NaechsteAktion}";

        // Without a start release, step 3 reports "Warnung" even when every phase is already OK.
        // With a release and no open phase, it reports "OK".
        var testphaseStatus = startfreigabe.StartFreigegeben
            ? testphase is null ? "OK" : StatusAusText(testphase.Status)
            : "Warnung";
        var nacharbeitAktion = !startfreigabe.StartFreigegeben
            ? "Feldversuchs-Startfreigabe abschließen, bevor der Testmodus funkt."
            : testphase?.NaechsteAktion ?? "Testmodus-Nachweise archivieren und Abschluss prüfen.";
        var vorstartProbelaufStatusText = startfreigabe.TechnikVorstartProbelauf;
        // The probe text is normalised against a fallback sentence, and the step 2 status is then
        // derived from the wording of that text by StatusAusBenanntemPrueftext.
        var vorstartProbelauf = BereinigeText(
            vorstartProbelaufStatusText,
            "Technik-Vorstart-Probelauf nicht separat belegt.");
        var vorstartProbelaufStatus = StatusAusBenanntemPrueftext(vorstartProbelauf);
        // The comparison here is exact and case-sensitive, unlike most status checks in this file.
        // The release flag below uses the same exact "OK" test.
        var vorstartProbelaufAktion = vorstartProbelaufStatus == "OK"
            ? "Technik-Vorstart-Probelauf mit Ergebnisübernahme und Bericht abgleichen."
            : "Technik-Vorstart-Probelauf klären, bevor Ablauf oder Ergebnisübernahme weitergehen.";
        // This must be computed before the step array because step 5 takes its status, summary and
        // action from the returned tuple.
        var ergebnisuebernahme = ErzeugeErgebnisuebernahmeAblauf(
            startfreigabe,
            arbeitspunkt,
            vorstartProbelaufStatus,
            vorstartProbelauf,
            zielFallAusgewaehlt,
            pflichtfelderVollstaendig,
            platzhalterBlockiert,
            naechsteTestphase);

        // The array order matters: the bottleneck search below takes the first step that is not OK
        // in this order, and the step numbers 1 to 5 are fixed here.
        var schritte = new[]
        {
            new FunkbrueckeBetaFeldversuchsAblaufSchritt(
                1,
                "Startfreigabe",
                startfreigabe.StartFreigegeben ? "OK" : StatusAusText(startfreigabe.Status),
                startfreigabe.Kurzfassung,
                startfreigabe.StartFreigegeben
                    ? $"Startzeit {startfreigabe.Startzeit} ist bestätigt."
                    : startfreigabe.NaechsteAktion),
            new FunkbrueckeBetaFeldversuchsAblaufSchritt(
                2,
                "Technik-Vorstart-Probelauf",
                vorstartProbelaufStatus,
                vorstartProbelauf,
                vorstartProbelaufAktion),
            new FunkbrueckeBetaFeldversuchsAblaufSchritt(
                3,
                "Testmodus-Phase",
                testphaseStatus,
                naechsteTestphase,
                nacharbeitAktion),
            new FunkbrueckeBetaFeldversuchsAblaufSchritt(
                4,
                "Funkarbeitspunkt",
                StatusAusText(arbeitspunkt.Status),
                arbeitspunkt.Kurzfassung,
                arbeitspunkt.NaechsteAktion),
            new FunkbrueckeBetaFeldversuchsAblaufSchritt(
                5,
                "Ergebnisübernahme",
                ergebnisuebernahme.Status,
                ergebnisuebernahme.Kurzfassung,
                ergebnisuebernahme.NaechsteAktion)
        };

        // The overall flow status is derived from all five step statuses together, so a single
        // "Sperre" in any step can decide it.
        var gesamt = StrengsterStatus(schritte.Select(schritt => schritt.Status).ToArray());
        // The release flag repeats the acceptance conditions, including the exception for the
        // target case: a target case is required only when the work point can open a case.
        var ergebnisuebernahmeFreigegeben = startfreigabe.StartFreigegeben
            && vorstartProbelaufStatus == "OK"
            && (!arbeitspunkt.KannMehrstationsfallOeffnen || zielFallAusgewaehlt)
            && pflichtfelderVollstaendig
            && !platzhalterBlockiert;
        // The technical pre-start step is preferred as bottleneck even when step 1 is also open.
        // For example, with step 1 at "Warnung" and step 2 at "Sperre", step 2 is named. With step
        // 2 OK, the first open step in array order is named instead.
        var aktuellerEngpass = schritte.FirstOrDefault(schritt =>
                schritt.Bereich.Equals("Technik-Vorstart-Probelauf", StringComparison.OrdinalIgnoreCase)
                && !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            ?? schritte.FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        // When every step is OK, the text matches the OK action of the acceptance step, so both
        // point to the same next move.
        var aktuellerEngpassText = aktuellerEngpass is null
            ? $"Ergebnis übernehmen. Danach: {naechsteTestphase}"
            : $"{aktuellerEngpass.Bereich}: {aktuellerEngpass.NaechsteAktion}";

        return new FunkbrueckeBetaFeldversuchsAblauf(
            gesamt,
            ergebnisuebernahmeFreigegeben,
            $"Feldversuchs-Ablauf: Startfreigabe, Technik-Vorstart, Testmodus, Funkarbeitspunkt und Ergebnisübernahme sind gekoppelt. {naechsteTestphase}",
            aktuellerEngpassText,
            schritte,
            vorstartProbelauf);
    }

    /// <summary>
    /// Runs its checks in a fixed order and returns at the first hit. A pre-start lock comes first,
    /// then a pre-start warning, a missing start release, an unselected target case, a placeholder
    /// lock and incomplete mandatory fields. Putting the placeholder before the mandatory fields
    /// lets its "Sperre" win over their "Warnung".
    /// </summary>
    private static (string Status, string Kurzfassung, string NaechsteAktion) ErzeugeErgebnisuebernahmeAblauf(
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        string vorstartStatus,
        string vorstartText,
        bool zielFallAusgewaehlt,
        bool pflichtfelderVollstaendig,
        bool platzhalterBlockiert,
        string naechsteTestphase)
    {
        if (IstSperre(vorstartStatus))
        {
            return (
                "Sperre",
                $"Ergebnisübernahme blockiert: {vorstartText}",
                "Technik-Vorstart-Probelauf klären, bevor ein Mehrstations-Ergebnis übernommen wird.");
        }

        if (IstWarnung(vorstartStatus))
        {
            return (
                "Warnung",
                $"Ergebnisübernahme wartet auf klaren Technik-Vorstart-Probelauf: {vorstartText}",
                "Technik-Vorstart-Probelauf gegen Startfreigabe prüfen.");
        }

        if (!startfreigabe.StartFreigegeben)
        {
            return (
                "Warnung",
                $"Ergebnisübernahme wartet auf bestätigte Startfreigabe. Vorstart: {vorstartText}",
                startfreigabe.NaechsteAktion);
        }

        // Target selection matters only for work points that can open a multi-station case. For a
        // trace on case 5 without a selected target, the text reads "Ziel-Fall 05". Without a case
        // number it shows "??".
        if (arbeitspunkt.KannMehrstationsfallOeffnen && !zielFallAusgewaehlt)
        {
            return (
                "Warnung",
                $"Ziel-Fall {arbeitspunkt.MehrstationsFallNummer?.ToString("00") ?? "??"} ist noch nicht zur Ergebnisübernahme ausgewählt.",
                "Geführten Funkarbeitspunkt öffnen oder bewusst den passenden Mehrstationsfall wählen.");
        }

        if (platzhalterBlockiert)
        {
            return (
                "Sperre",
                "Übernahmehilfe-Textbaustein steht noch als Platzhalter im Ergebnis.",
                "Platzhalter durch echte Funkwerte ersetzen und Pflichtfeldprüfung erneut ansehen.");
        }

        if (!pflichtfelderVollstaendig)
        {
            return (
                "Warnung",
                "Pflichtfelder sind noch nicht vollständig belegt.",
                "Offene Pflichtfelder aus Beobachtung, Nachweis oder Abweichung ergänzen.");
        }

        return (
            "OK",
            "Ergebnisübernahme ist für den aktuellen Funkarbeitspunkt freigegeben.",
            $"Ergebnis übernehmen. Danach: {naechsteTestphase}");
    }

    /// <summary>
    /// The trace overload always lists the same observation fields and proof sources, and it adds
    /// the trace's own mandatory-field status at the end.
    /// </summary>
    private static string ErzeugeFunkarbeitspunktArbeitsanweisung(FunkbrueckeBetaFunkspur funkspur)
    {
        return $"Arbeitsanweisung: Fall {funkspur.FallNummer:00} öffnen, Beobachtung mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Codec ausfüllen und den Nachweis mit Archiv, Paketmonitor oder Screenshot belegen. Pflichtfeldstatus: {funkspur.Pflichtfelder}";
    }

    private static string ErzeugeFunkarbeitspunktArbeitsanweisung(FunkbrueckeBetaFunkspurNacharbeit nacharbeit)
    {
        // An empty or whitespace target field falls back to a field derived from the mandatory
        // field's name.
        var zielEingabefeld = string.IsNullOrWhiteSpace(nacharbeit.ZielEingabefeld)
            ? ZielEingabefeldFuerNacharbeit(nacharbeit.Pflichtfeld)
            : nacharbeit.ZielEingabefeld;
        // An empty input hint falls back to the rework item's next action, so the instruction
        // never ends without a hint text.
        var eingabehinweis = string.IsNullOrWhiteSpace(nacharbeit.Eingabehinweis)
            ? nacharbeit.NaechsteAktion
            : nacharbeit.Eingabehinweis;
        return $"Arbeitsanweisung: Fall {nacharbeit.FallNummer:00} öffnen, Eingabefeld {zielEingabefeld} prüfen und Pflichtfeld {nacharbeit.Pflichtfeld} ergänzen. {eingabehinweis}";
    }

    /// <summary>
    /// Combines the start decision, the release chain, the start release, the flow, the work point
    /// and the export package into six check points. From these it derives the overall status, the
    /// candidate label, the bottleneck and the release flag.
    /// </summary>
    public static FunkbrueckeBetaV090Startkandidat ErzeugeV090Startkandidat(
        FunkbrueckeBetaStartentscheidung startentscheidung,
        FunkbrueckeBetaFeldversuchsFreigabeLage freigabeLage,
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe,
        FunkbrueckeBetaFeldversuchsAblauf ablauf,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung)
    {
        // A release chain that is not ready becomes "Warnung" unless its own status is a lock.
        // This means a chain labelled "OK" but not ready still counts as a warning here.
        var freigabeStatus = freigabeLage.BereitFuerEchtenMehrstationsversuch
            ? "OK"
            : IstSperre(freigabeLage.Status) ? "Sperre" : "Warnung";
        // A work point that is not marked as start-released is capped at "Warnung", whatever
        // status text it carries.
        var arbeitspunktStatus = arbeitspunkt.StartFreigegeben ? StatusAusText(arbeitspunkt.Status) : "Warnung";
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Beta-Startentscheidung",
                startentscheidung.Status,
                $"{startentscheidung.Entscheidung} {startentscheidung.FreigabeBegruendung}",
                "Startmappe, Berichtprüfung, technische Freigabe, Einfrierstand, Feldtestoffen-Vorprüfung und Mehrstationsdaten müssen belegbar sein.",
                startentscheidung.FeldversuchFreigegeben
                    ? "Startentscheidung als v0.9.0-Pflichtbeleg archivieren."
                    : startentscheidung.NaechsteAktion),
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Freigabe-Kette",
                freigabeStatus,
                freigabeLage.Freigabetext,
                "Die Freigabe-Kette muss bis zum echten Mehrstationsversuch grün sein.",
                freigabeLage.BereitFuerEchtenMehrstationsversuch
                    ? "Freigabe-Kette mit nächstem Handgriff und benötigtem Nachweis übernehmen."
                    : freigabeLage.NaechsterHandgriff),
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Feldversuchs-Startfreigabe",
                startfreigabe.Status,
                $"{startfreigabe.Kurzfassung} Startzeit {startfreigabe.Startzeit}.",
                "Die Testleitung muss das Startprotokoll bewusst bestätigen und die Startzeit sichern.",
                startfreigabe.StartFreigegeben
                    ? "Startzeit mit allen Stationen ansagen und im Bericht sichern."
                    : startfreigabe.NaechsteAktion),
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Feldversuchs-Ablauf",
                ablauf.Status,
                $"{ablauf.Kurzfassung} Ergebnisübernahme {(ablauf.ErgebnisuebernahmeFreigegeben ? "freigegeben" : "noch nicht freigegeben")}.",
                "Startfreigabe, Technik-Vorstart, Testmodus, Funkarbeitspunkt und Ergebnisübernahme müssen zusammengeführt sein.",
                ablauf.ErgebnisuebernahmeFreigegeben
                    ? "Ablaufbeleg in Startmappe, Exportübersicht und Bericht übernehmen."
                    : ablauf.NaechsteAktion),
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Nächster Funkarbeitspunkt",
                arbeitspunktStatus,
                $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · {arbeitspunkt.Pflichtnachweis}",
                "Der erste echte Funkhandgriff muss eindeutig sein und bei offenen Fällen direkt zur richtigen Erfassung führen.",
                arbeitspunkt.NaechsteAktion),
            new FunkbrueckeBetaV090StartkandidatPruefpunkt(
                "Exportpaket",
                exportpaketPruefung.Status,
                exportpaketPruefung.Kurzfassung,
                "Download-Hauptordner, Bedienungsanleitung, Changelog, Protokolldokumente, old-Archiv und .sha256-Freiheit müssen passen.",
                exportpaketPruefung.PaketVollstaendig
                    ? "Downloadordner nach der Veröffentlichung kontrollieren."
                    : exportpaketPruefung.NaechsteAktion)
        };

        var gesamt = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        // Any status that matches neither a warning nor a lock is counted as OK in the summary.
        // For example, 2 warnings and 0 locks give "4/6 OK".
        var warnungenAnzahl = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        var sperreAnzahl = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        // Any lock makes the candidate "gesperrt". Otherwise any warning gives "warnend bereit".
        // For example, 1 lock and 2 warnings give "gesperrt".
        var startkandidatStatus = sperreAnzahl > 0
            ? "gesperrt"
            : warnungenAnzahl > 0 ? "warnend bereit" : "bereit";
        // Locks are searched before warnings, each in array order. So a lock on the export package
        // beats a warning on the start decision even though it comes later in the array.
        var aktuellerEngpass = pruefpunkte
            .Where(punkt => IstSperre(punkt.Status))
            .Concat(pruefpunkte.Where(punkt => IstWarnung(punkt.Status)))
            .FirstOrDefault();
        var ausstehendeEntscheidung = aktuellerEngpass is null
            ? "v0.9.0 veröffentlichen, echten Mehrstationsversuch starten und Exportpaket direkt danach sichern."
            : $"{aktuellerEngpass.Bereich}: {aktuellerEngpass.NaechsteAktion}";
        // The six-part condition here must match the release flag passed to the result below.
        // Otherwise the handling text and the flag could disagree.
        var naechsterHandgriff = gesamt.Equals("OK", StringComparison.OrdinalIgnoreCase)
            && startentscheidung.FeldversuchFreigegeben
            && freigabeLage.BereitFuerEchtenMehrstationsversuch
            && startfreigabe.StartFreigegeben
            && ablauf.ErgebnisuebernahmeFreigegeben
            && exportpaketPruefung.PaketVollstaendig
            ? "v0.9.0-Startkandidat freigegeben: Software, Feldtestführung und Downloadpaket sind startbereit."
            : startkandidatStatus == "gesperrt"
                ? $"v0.9.0-Startkandidat nicht freigeben: {ausstehendeEntscheidung}"
                : $"v0.9.0-Startkandidat nur mit Warnung: {ausstehendeEntscheidung}";

        // Release requires the overall status to be OK and all five individual readiness flags to
        // be true. An OK status alone is not enough.
        return new FunkbrueckeBetaV090Startkandidat(
            gesamt,
            gesamt.Equals("OK", StringComparison.OrdinalIgnoreCase)
                && startentscheidung.FeldversuchFreigegeben
                && freigabeLage.BereitFuerEchtenMehrstationsversuch
                && startfreigabe.StartFreigegeben
                && ablauf.ErgebnisuebernahmeFreigegeben
                && exportpaketPruefung.PaketVollstaendig,
            startkandidatStatus,
            $"v0.9.0-Startkandidat: {pruefpunkte.Length - warnungenAnzahl - sperreAnzahl}/{pruefpunkte.Length} OK, {warnungenAnzahl} Warnung(en), {sperreAnzahl} Sperre(n), Freigabe {startkandidatStatus}.",
            naechsterHandgriff,
            ausstehendeEntscheidung,
            pruefpunkte);
    }
}
