/*
 * Turns a start order into a chain of follow-up stages: execution plan, field-run guidance,
 * capture, retry update and return flow. Each stage method takes the previous stage's result, and
 * each has a matching method that renders it as a report section. An empty or inactive input
 * short-circuits to an "OK" result with the flag false and an empty point list, so every later
 * stage short-circuits too. Statuses are plain strings compared literally. Where several statuses
 * are counted, "Sperre" outranks "Warnung", which outranks the fallback status.
 */
using System;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Maps each start step to an execution step in the same order. Only the step at index 0 is
    /// marked ready; all later steps wait. The summary and next action are taken from that first
    /// step.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegDurchfuehrungsplan ErzeugeFolgebelegDurchfuehrungsplan(
        FunkbrueckeBetaFolgebelegStartreihenfolge startreihenfolge)
    {
        // Position alone decides the status, so "bereit" lands on index 0 whatever the step's
        // content. ErzeugeFolgebelegFeldlaufBegleitung finds the active step by searching for that
        // "bereit".
        var schritte = startreihenfolge.Schritte
            .Select((schritt, index) =>
            {
                var status = index == 0 ? "bereit" : "wartet";
                // Computed once because it is used twice: as the step's own result goal, and
                // appended to the first step's next action.
                var ergebnisziel = ErgebniszielFuerDurchfuehrungsschritt(schritt);
                return new FunkbrueckeBetaFolgebelegDurchfuehrungsschritt(
                    schritt.Nummer,
                    status,
                    schritt.Art,
                    schritt.Ziel,
                    $"Abhaken: {schritt.Ziel} durchgeführt und `{schritt.Nachweis}` belegt.",
                    ergebnisziel,
                    NachversuchVorbereitungFuerDurchfuehrungsschritt(schritt),
                    index == 0 ? schritt.NaechsteAktion + " Danach: " + ergebnisziel : "Nach vorherigem Schritt: " + schritt.NaechsteAktion);
            })
            .ToArray();
        // Any step whose Art is not exactly "Funk" falls into the second count. For example, 3
        // steps with 2 of Art "Funk" give 2 and 1.
        var funk = schritte.Count(schritt => schritt.Art == "Funk");
        var ollama = schritte.Length - funk;

        // This check must come before the return below, which reads schritte[0] and would throw on
        // an empty array. The empty plan reports "OK" and false whatever status the start order
        // carried.
        if (schritte.Length == 0)
        {
            return new FunkbrueckeBetaFolgebelegDurchfuehrungsplan(
                "OK",
                false,
                0,
                0,
                "Durchführungsplan: keine offenen Startschritte; Abschlussunterlagen sichern.",
                "Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                schritte);
        }

        return new FunkbrueckeBetaFolgebelegDurchfuehrungsplan(
            startreihenfolge.Status,
            true,
            funk,
            ollama,
            $"Durchführungsplan: {schritte.Length} Schritt(e), erster Schritt {schritte[0].Status}, Ziel {schritte[0].Ziel}.",
            schritte[0].NaechsteAktion,
            schritte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegDurchfuehrungsplanBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegDurchfuehrungsplan durchfuehrungsplan)
    {
        // Each step becomes one segment, joined with " · ". The number uses two digits, so step 3
        // prints as "03".
        var details = durchfuehrungsplan.Schritte.Count == 0
            ? "Keine offenen Durchführungsschritte."
            : string.Join(" · ", durchfuehrungsplan.Schritte.Select(schritt =>
                $"{schritt.Nummer:00} {schritt.Status} {schritt.Art}: {schritt.Abhakpunkt} Ergebnisziel {schritt.Ergebnisziel}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Durchführungsplan",
            durchfuehrungsplan.Status,
            durchfuehrungsplan.Kurzfassung,
            details,
            durchfuehrungsplan.NaechsteAktion);
    }

    /// <summary>
    /// Picks one active step and builds four fixed checkpoints for it: start, execution, result and
    /// retry. The next action also names the first waiting step, if there is one.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufBegleitung ErzeugeFolgebelegFeldlaufBegleitung(
        FunkbrueckeBetaFolgebelegDurchfuehrungsplan durchfuehrungsplan)
    {
        // With plans from ErzeugeFolgebelegDurchfuehrungsplan the first match is index 0. The
        // fallback covers plans that have no "bereit" step. The result is null only when Schritte
        // is empty.
        var aktiv = durchfuehrungsplan.Schritte.FirstOrDefault(schritt => schritt.Status == "bereit")
            ?? durchfuehrungsplan.Schritte.FirstOrDefault();
        if (aktiv is null)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufBegleitung(
                "OK",
                false,
                "kein aktiver Schritt",
                "Feldlauf-Begleitung: keine offenen Durchführungsschritte.",
                "Keine Startprüfung nötig.",
                "Keine Ergebnisübernahme offen.",
                "Nachversuch-Auswertung unverändert lassen.",
                "Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                Array.Empty<FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt>());
        }

        var startPruefung = StartPruefungFuerFeldlaufBegleitung(aktiv);
        var ergebnisPruefung = "Ergebnis übernehmen: " + aktiv.Ergebnisziel;
        var nachversuchPruefung = "Nachversuch aktualisieren: " + aktiv.NachversuchVorbereitung;
        // Decides the wording of the next action. With no waiting step, it ends with securing the
        // export package instead of naming the next step.
        var folgebelegSchritt = durchfuehrungsplan.Schritte.FirstOrDefault(schritt => schritt.Status == "wartet");
        var naechsteAktion = folgebelegSchritt is null
            ? "Aktiven Schritt abschließen: " + aktiv.NaechsteAktion + " Danach Nachversuch-Auswertung neu erzeugen und Exportpaket sichern."
            : $"Aktiven Schritt abschließen: {aktiv.NaechsteAktion} Danach Nachversuch-Auswertung neu erzeugen; nächster Warteschritt {folgebelegSchritt.Ziel}.";
        // Always four points, so the summary below always reports 4. Points 1 and 2 carry the
        // active step's status, while 3 and 4 are fixed to "wartet". A "Funk" step gets an extra
        // listening-window precondition on the start point.
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt(
                1,
                "Start",
                aktiv.Status,
                startPruefung,
                aktiv.Abhakpunkt,
                aktiv.Art == "Funk"
                    ? "Erst nach freiem FB1-Horchfenster und bewusster Bedienfreigabe fortfahren."
                    : "Ohne PTT und ohne Funk-Audio fortfahren."),
            new FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt(
                2,
                "Durchführung",
                aktiv.Status,
                aktiv.Abhakpunkt,
                aktiv.Ergebnisziel,
                aktiv.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt(
                3,
                "Ergebnis",
                "wartet",
                ergebnisPruefung,
                aktiv.Ergebnisziel,
                "Nach Ergebnisübernahme Folgebelege und Startreihenfolge neu bewerten."),
            new FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt(
                4,
                "Nachversuch",
                "wartet",
                nachversuchPruefung,
                aktiv.NachversuchVorbereitung,
                "Nachversuch-Auswertung neu erzeugen und Exportpaket sichern."),
        };

        return new FunkbrueckeBetaFolgebelegFeldlaufBegleitung(
            durchfuehrungsplan.Status,
            true,
            $"{aktiv.Nummer:00} {aktiv.Art}: {aktiv.Ziel}",
            $"Feldlauf-Begleitung: aktiver Schritt {aktiv.Ziel}, {pruefpunkte.Length} Prüfpunkte bis zur Nachversuch-Aktualisierung.",
            startPruefung,
            ergebnisPruefung,
            nachversuchPruefung,
            naechsteAktion,
            pruefpunkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufBegleitungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufBegleitung feldlauf)
    {
        // An empty checkpoint list happens for the inactive guidance returned above.
        var details = feldlauf.Pruefpunkte.Count == 0
            ? "Keine aktive Feldlauf-Begleitung nötig."
            : string.Join(" · ", feldlauf.Pruefpunkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Status}: {punkt.Aufgabe} Nachweis {punkt.Nachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Begleitung",
            feldlauf.Status,
            feldlauf.Kurzfassung,
            details,
            feldlauf.NaechsteAktion);
    }

    /// <summary>
    /// Turns each checkpoint into a capture entry. The entries are counted by capture status, and
    /// the counts decide the overall status.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufErfassung ErzeugeFolgebelegFeldlaufErfassung(
        FunkbrueckeBetaFolgebelegFeldlaufBegleitung feldlauf)
    {
        // Either condition short-circuits, so guidance flagged active but without checkpoints is
        // still treated as nothing to capture.
        if (!feldlauf.HatAktivenSchritt || feldlauf.Pruefpunkte.Count == 0)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufErfassung(
                "OK",
                false,
                0,
                0,
                0,
                "Feldlauf-Erfassung: keine offenen Prüfpunkte.",
                "Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                Array.Empty<FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt>());
        }

        // Keeps the checkpoint's number and phase. The status and all templates are derived per
        // point by the helper methods, and the result-choice text is the same for every point.
        var punkte = feldlauf.Pruefpunkte
            .Select(punkt => new FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt(
                punkt.Nummer,
                punkt.Phase,
                ErfassungsstatusFuerFeldlaufPruefpunkt(punkt),
                "Ergebnis eintragen: erledigt, offen, Warnung oder Sperre.",
                NotizVorlageFuerFeldlaufErfassung(punkt),
                NachweisVorlageFuerFeldlaufErfassung(punkt),
                AuswirkungFuerFeldlaufErfassung(punkt),
                NaechsteAktionFuerFeldlaufErfassung(punkt)))
            .ToArray();
        // Only the exact strings "offen", "wartet" and "Sperre" are counted. A point with any
        // other status adds to none of the three counts.
        var offen = punkte.Count(punkt => punkt.Erfassungsstatus == "offen");
        var wartet = punkte.Count(punkt => punkt.Erfassungsstatus == "wartet");
        var gesperrt = punkte.Count(punkt => punkt.Erfassungsstatus == "Sperre");
        // One "Sperre" point blocks the whole capture. Otherwise any open or waiting point yields
        // "Warnung". Only when none of these occur is the guidance's status passed through.
        // Example: counts offen=1, wartet=3, Sperre=0 give "Warnung".
        var status = gesperrt > 0
            ? "Sperre"
            : offen > 0 || wartet > 0
                ? "Warnung"
                : feldlauf.Status;

        return new FunkbrueckeBetaFolgebelegFeldlaufErfassung(
            status,
            true,
            offen,
            wartet,
            gesperrt,
            $"Feldlauf-Erfassung: {punkte.Length} Prüfpunkte vorbereitet, {offen} offen, {wartet} warten.",
            "Nach dem Feldlauf jeden Prüfpunkt bewerten, Notiz und Nachweis eintragen, danach Nachversuch-Auswertung und Exportpaket neu erzeugen.",
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufErfassungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufErfassung erfassung)
    {
        // Each segment shows the point's status, the result choices and the note and evidence
        // templates, joined with " · ".
        var details = erfassung.Erfassungspunkte.Count == 0
            ? "Keine Feldlauf-Erfassung nötig."
            : string.Join(" · ", erfassung.Erfassungspunkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Erfassungsstatus}: {punkt.ErgebnisAuswahl} Notiz {punkt.NotizVorlage} Nachweis {punkt.NachweisVorlage}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Erfassung",
            erfassung.Status,
            erfassung.Kurzfassung,
            details,
            erfassung.NaechsteAktion);
    }

    /// <summary>
    /// Derives one retry write-back per capture point, counts the points by status, and reduces the
    /// counts to a stage status.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung ErzeugeFolgebelegFeldlaufNachversuchAktualisierung(
        FunkbrueckeBetaFolgebelegFeldlaufErfassung erfassung)
    {
        // The flag and the list are both carried over from the capture stage, so an inactive
        // capture ends the chain here as well.
        if (!erfassung.HatAktivenSchritt || erfassung.Erfassungspunkte.Count == 0)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung(
                "OK",
                false,
                0,
                0,
                0,
                "Feldlauf-Nachversuch: keine Rückwirkung nötig.",
                "Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                Array.Empty<FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt>());
        }

        var punkte = erfassung.Erfassungspunkte
            .Select(punkt => new FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt(
                punkt.Nummer,
                punkt.Phase,
                RueckwirkungsstatusFuerFeldlaufNachversuch(punkt),
                NachversuchFeldFuerFeldlaufErfassung(punkt),
                UebernahmeRegelFuerFeldlaufNachversuch(punkt),
                OffeneNacharbeitFuerFeldlaufNachversuch(punkt),
                NaechsteAktionFuerFeldlaufNachversuch(punkt)))
            .ToArray();
        var uebernahmebereit = punkte.Count(punkt => punkt.Rueckwirkungsstatus == "übernahmebereit");
        var wartet = punkte.Count(punkt => punkt.Rueckwirkungsstatus == "wartet");
        var blockiert = punkte.Count(punkt => punkt.Rueckwirkungsstatus == "blockiert");
        // Unlike the capture stage, nothing is inherited: with no blocked or waiting point the
        // status is "OK". The ready count appears only in the summary and does not affect the
        // status.
        var status = blockiert > 0
            ? "Sperre"
            : wartet > 0
                ? "Warnung"
                : "OK";

        return new FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung(
            status,
            true,
            uebernahmebereit,
            wartet,
            blockiert,
            $"Feldlauf-Nachversuch: {punkte.Length} Rückwirkung(en), {uebernahmebereit} übernahmebereit, {wartet} warten, {blockiert} blockieren.",
            "Nach Erfassung erledigter Prüfpunkte Nachversuch-Auswertung neu erzeugen; offene oder blockierende Punkte bleiben als Folgebelege erhalten.",
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufNachversuchAktualisierungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung aktualisierung)
    {
        // Lists the field, the transfer rule and the open follow-up work for each write-back.
        var details = aktualisierung.Rueckwirkungen.Count == 0
            ? "Keine Nachversuch-Rückwirkung nötig."
            : string.Join(" · ", aktualisierung.Rueckwirkungen.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Rueckwirkungsstatus}: Feld {punkt.NachversuchFeld}, Regel {punkt.UebernahmeRegel}, offen {punkt.OffeneNacharbeit}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Nachversuch",
            aktualisierung.Status,
            aktualisierung.Kurzfassung,
            details,
            aktualisierung.NaechsteAktion);
    }

    /// <summary>
    /// Classifies each write-back into a return decision and picks the single most urgent point for
    /// the next action.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegNachversuchRuecklauf ErzeugeFolgebelegNachversuchRuecklauf(
        FunkbrueckeBetaFolgebelegFeldlaufNachversuchAktualisierung aktualisierung)
    {
        if (!aktualisierung.HatAktivenSchritt || aktualisierung.Rueckwirkungen.Count == 0)
        {
            return new FunkbrueckeBetaFolgebelegNachversuchRuecklauf(
                "OK",
                false,
                0,
                0,
                0,
                "Nachversuch-Rücklauf: keine offenen Folgebelege.",
                "Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                Array.Empty<FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt>());
        }

        // Keeps the write-back status beside the new return status, so a report can show both for
        // the same point.
        var punkte = aktualisierung.Rueckwirkungen
            .Select(punkt => new FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt(
                punkt.Nummer,
                punkt.Phase,
                punkt.Rueckwirkungsstatus,
                RuecklaufstatusFuerNachversuchRuecklauf(punkt),
                FolgebelegZielFuerNachversuchRuecklauf(punkt),
                EntscheidungFuerNachversuchRuecklauf(punkt),
                BelegregelFuerNachversuchRuecklauf(punkt),
                NaechsteAktionFuerNachversuchRuecklauf(punkt)))
            .ToArray();
        // The count named wartet counts the string "bleibt offen", not "wartet".
        var erledigt = punkte.Count(punkt => punkt.Ruecklaufstatus == "erledigt");
        var wartet = punkte.Count(punkt => punkt.Ruecklaufstatus == "bleibt offen");
        var blockiert = punkte.Count(punkt => punkt.Ruecklaufstatus == "blockiert");
        var status = blockiert > 0
            ? "Sperre"
            : wartet > 0
                ? "Warnung"
                : "OK";
        // Blocked points come before open ones, each group in list order, and the first of them
        // supplies the next action prefixed with its phase. Example: point 1 "bleibt offen" and
        // point 3 "blockiert" give point 3's action. The generic text applies only when neither
        // status occurs.
        var naechsteAktion = punkte.Where(punkt => punkt.Ruecklaufstatus == "blockiert")
                               .Concat(punkte.Where(punkt => punkt.Ruecklaufstatus == "bleibt offen"))
                               .FirstOrDefault() is { } naechster
            ? naechster.Phase + ": " + naechster.NaechsteAktion
            : "Alle Rückwirkungen in die Nachversuch-Auswertung übernehmen, Folgebelege neu erzeugen und Bericht/Export sichern.";

        return new FunkbrueckeBetaFolgebelegNachversuchRuecklauf(
            status,
            true,
            erledigt,
            wartet,
            blockiert,
            $"Nachversuch-Rücklauf: {punkte.Length} Punkt(e), {erledigt} erledigt, {wartet} bleiben offen, {blockiert} blockieren.",
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegNachversuchRuecklaufBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegNachversuchRuecklauf ruecklauf)
    {
        // The empty case matches the inactive return flow built by
        // ErzeugeFolgebelegNachversuchRuecklauf.
        var details = ruecklauf.Punkte.Count == 0
            ? "Keine Rücklaufentscheidung nötig."
            : string.Join(" · ", ruecklauf.Punkte.Select(punkt =>
                $"{punkt.Nummer:00} {punkt.Phase} {punkt.Ruecklaufstatus}: Ziel {punkt.FolgebelegZiel}, Entscheidung {punkt.Entscheidung}, Regel {punkt.Belegregel}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Nachversuch-Rücklauf",
            ruecklauf.Status,
            ruecklauf.Kurzfassung,
            details,
            ruecklauf.NaechsteAktion);
    }
}
