/*
 * Turns the preparation, radio-data check and export-package check of a real field trial into a
 * chain of report results: a post-trial evaluation, then a seven-step run card built from it, then
 * follow-up evidence entries for every run-card step that is not "OK", then a start order that
 * sorts those entries by priority. Each stage has a matching method that renders its result as a
 * report section with heading, status, summary, detail text and next action. The run card finds
 * evaluation check points by their area text, so those strings must stay identical in both
 * methods. Statuses are strings, with "OK", "Warnung" and "Sperre" the ones set directly here.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Picks the first usable ACK, route and channel-guard trace, builds six check points in a
    /// fixed order, and derives the overall status, counts, passed flag and report lines from them.
    /// Passing needs more than an "OK" overall status: all three traces must exist, the export
    /// package must be complete and no rework item may count as blocking.
    /// </summary>
    public static FunkbrueckeBetaNachversuchAuswertung ErzeugeNachversuchAuswertung(
        FunkbrueckeBetaEchterVersuchVorbereitung vorbereitung,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung,
        FunkbrueckeBetaExportpaketPruefung exportpaketPruefung)
    {
        // FirstOrDefault keeps the first matching trace in list order; null means no trace
        // qualified, which turns the matching check point into "Warnung" and its report field into
        // "offen".
        var ackSpur = funkdatenPruefung.Spuren.FirstOrDefault(IstBrauchbareAckSpur);
        var routeSpur = funkdatenPruefung.Spuren.FirstOrDefault(IstBrauchbareRouteSpur);
        var kanalwaechterSpur = funkdatenPruefung.Spuren.FirstOrDefault(IstBrauchbareKanalwaechterSpur);
        // This status is used twice below: as the rework point's status, and to pick the next
        // action, where only the exact value "OK" gets the archive text.
        var nacharbeitenStatus = StatusFuerNacharbeiten(funkdatenPruefung.Nacharbeiten);
        // The array order matters: the blocking point chosen below is the first "Sperre" (or,
        // failing that, the first "Warnung") in this order, and the run card looks points up by
        // these area strings. The preparation point uses "Sperre" whenever the start was not
        // allowed, whatever its own status says.
        var pruefpunkte = new[]
        {
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Versuchsvorbereitung",
                vorbereitung.VersuchDarfStarten ? vorbereitung.Status : "Sperre",
                vorbereitung.Kurzfassung,
                "Der echte Versuch muss vor der Nachwertung bewusst freigegeben gewesen sein.",
                vorbereitung.VersuchDarfStarten ? "Vorbereitungsfreigabe zusammen mit der Nachversuch-Auswertung archivieren." : vorbereitung.NaechsteAktion),
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Paket-ID und ACK/NACK",
                ackSpur is null ? "Warnung" : "OK",
                ackSpur is null
                    ? funkdatenPruefung.Kurzfassung
                    : $"Fall {ackSpur.FallNummer:00}: Paket-ID {ackSpur.PaketId}, {ackSpur.Ack}, Codec {ackSpur.Codec}.",
                "Nach dem Versuch muss mindestens ein echtes Paket mit Paket-ID und ACK/NACK belegt sein.",
                ackSpur is null
                    ? "Echten FB1-/FB2-Paketdurchlauf mit Paket-ID, ACK/NACK, Gegenstation und Archivnachweis nachtragen."
                    : "ACK/NACK-Beleg mit Feldtestbericht und Archivexport sichern."),
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Route/Hop und Gegenstation",
                routeSpur is null ? "Warnung" : "OK",
                routeSpur is null
                    ? "Noch keine vollständige Route-/Hop-Spur mit Gegenstation gefunden."
                    : $"Fall {routeSpur.FallNummer:00}: {routeSpur.Route}, Gegenstation {routeSpur.Gegenstation}.",
                "Mesh- und Mehrstationsversuche müssen Route oder Hop sowie die erreichte Gegenstation nennen.",
                routeSpur is null
                    ? "Route/Hop und Gegenstation im passenden Mehrstationsfall nachtragen."
                    : "Route-/Hop-Beleg als Mesh-Nachweis im Bericht belassen."),
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Kanalwächter/FB1-Horchfenster",
                kanalwaechterSpur is null ? "Warnung" : "OK",
                kanalwaechterSpur is null
                    ? "Noch kein Funkspurtext nennt Kanalwächter, Horchfenster oder FB1-Rahmenprüfung."
                    : $"Fall {kanalwaechterSpur.FallNummer:00}: {kanalwaechterSpur.Archivnachweis}; {kanalwaechterSpur.Befund}",
                "Bewertet wird nur, ob vor TX auf gültige FB1-Rahmen gehört wurde; RX-Pegel allein zählt nicht.",
                kanalwaechterSpur is null
                    ? "FB1-Horchfenster-/Kanalwächter-Beleg in der Funkspur ergänzen."
                    : "Kanalwächter-Beleg mit der Vor-TX-Regel im Bericht sichern."),
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Funkspur-Nacharbeit",
                nacharbeitenStatus,
                funkdatenPruefung.Nacharbeiten.Count == 0
                    ? "Keine offenen Pflichtfeld-Nacharbeiten vorhanden."
                    : FormatiereNacharbeitKurzfassung(funkdatenPruefung.Nacharbeiten),
                "Blockierend offene Pflichtfelder müssen erledigt oder bewusst mit Begründung akzeptiert sein.",
                nacharbeitenStatus == "OK"
                    ? "Nacharbeitslage mit Exportübersicht archivieren."
                    : NaechsteAktionFuerNacharbeiten(funkdatenPruefung.Nacharbeiten)),
            new FunkbrueckeBetaNachversuchPruefpunkt(
                "Exportpaket nach Versuch",
                exportpaketPruefung.Status,
                exportpaketPruefung.Kurzfassung,
                "Nach dem Versuch müssen EXE, Bedienungsanleitung, Changelog, FB1/FB2-Dokumente und Downloadordner geprüft sein.",
                exportpaketPruefung.PaketVollstaendig
                    ? "Download-Hauptordner prüfen: nur aktuelle Dateien sichtbar, alte Versionen im old-Ordner."
                    : exportpaketPruefung.NaechsteAktion)
        };

        // The overall status comes from StrengsterStatus over all six point statuses, in point
        // order.
        var gesamtstatus = StrengsterStatus(pruefpunkte.Select(punkt => punkt.Status).ToArray());
        // The OK figure in the summary is the length minus warnings minus blocks, so any status
        // that is neither a warning nor a block counts as OK; one warning and one block give "4/6
        // OK".
        var warnungen = pruefpunkte.Count(punkt => IstWarnung(punkt.Status));
        var sperren = pruefpunkte.Count(punkt => IstSperre(punkt.Status));
        // The blocking-rework test runs on the raw rework list, independently of the status
        // StatusFuerNacharbeiten derived for the rework point.
        var bestanden = gesamtstatus == "OK"
                        && vorbereitung.VersuchDarfStarten
                        && ackSpur is not null
                        && routeSpur is not null
                        && kanalwaechterSpur is not null
                        && exportpaketPruefung.PaketVollstaendig
                        && !funkdatenPruefung.Nacharbeiten.Any(IstBlockierendeNacharbeit);
        // A block wins over an earlier warning: with a missing ACK trace (second point, "Warnung")
        // and an export "Sperre" (sixth point), the export point is chosen.
        var blockierungspunkt = pruefpunkte.FirstOrDefault(punkt => IstSperre(punkt.Status))
                                ?? pruefpunkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        // With no warning or block, the fixed archive instruction is used; otherwise the chosen
        // area is prefixed, e.g. "Exportpaket nach Versuch: " plus its own next action.
        var naechsteAktion = blockierungspunkt is null
            ? "Nachversuch-Auswertung im Feldtestbericht, Exportpaket und Downloadordner als v0.9.4-Beleg sichern."
            : blockierungspunkt.Bereich + ": " + blockierungspunkt.NaechsteAktion;
        // Three outcomes: passed, not passed with a blocking overall status, or every other
        // not-passed case, which gets the warning prefix.
        var nachweiszeile = bestanden
            ? "Echter Versuch bestanden: ACK/NACK, Route/Hop, FB1-Horchfenster, Nacharbeit und Exportpaket sind belegt."
            : IstSperre(gesamtstatus)
                ? "Echter Versuch noch nicht bestanden: " + naechsteAktion
                : "Echter Versuch mit Warnung: " + naechsteAktion;
        // Trace counts are copied from the radio-data check as complete/total; each evidence flag
        // shows only "belegt" or "offen".
        var berichtzeile = $"Nachversuch · Ergebnis {(bestanden ? "bestanden" : "offen")} · Funkspuren {funkdatenPruefung.VollstaendigeSpuren}/{funkdatenPruefung.GesamtSpuren} · ACK {(ackSpur is null ? "offen" : "belegt")} · Route {(routeSpur is null ? "offen" : "belegt")} · Kanalwächter {(kanalwaechterSpur is null ? "offen" : "belegt")} · Exportpaket {(exportpaketPruefung.PaketVollstaendig ? "vollständig" : "prüfen")}.";
        FunkbrueckeBetaNachversuchAuswertung auswertung = new(
            gesamtstatus,
            bestanden,
            $"Nachversuch-Auswertung: {pruefpunkte.Length - warnungen - sperren}/{pruefpunkte.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n), Ergebnis {(bestanden ? "bestanden" : "offen")}.",
            nachweiszeile,
            naechsteAktion,
            berichtzeile,
            pruefpunkte);
        return auswertung;
    }

    /// <summary>
    /// Renders the evaluation as a report section; the detail text lists every check point as
    /// "area: status" in evaluation order.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeNachversuchAuswertungBerichtAbschnitt(FunkbrueckeBetaNachversuchAuswertung auswertung)
    {
        var pruefpunktText = string.Join(" · ", auswertung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Nachversuch-Auswertung",
            auswertung.Status,
            auswertung.Berichtzeile + " " + auswertung.Ergebnis,
            $"Bestanden {(auswertung.VersuchBestanden ? "ja" : "nein")}. Prüfpunkte: {pruefpunktText}.",
            auswertung.NaechsteAktion);
    }

    /// <summary>
    /// Builds seven numbered run-card steps from the start release and the evaluation. Steps 1 and
    /// 2 depend only on whether the start is allowed, steps 3 to 6 on the matching evaluation point
    /// via StatusFuerLaufkartenNachweis, and step 7 and the card status on start release and passed
    /// flag.
    /// </summary>
    public static FunkbrueckeBetaVersuchslaufkarte ErzeugeVersuchslaufkarte(
        FunkbrueckeBetaEchterVersuchVorbereitung vorbereitung,
        FunkbrueckeBetaNachversuchAuswertung nachversuch)
    {
        var startFrei = vorbereitung.VersuchDarfStarten;
        var laufAbgeschlossen = nachversuch.VersuchBestanden;
        // Lookup is by exact area text; a renamed area yields null here, and the null-conditional
        // accesses below then fall back to the built-in placeholder texts.
        var ackPruefung = SucheNachversuchPruefpunkt(nachversuch, "Paket-ID und ACK/NACK");
        var routePruefung = SucheNachversuchPruefpunkt(nachversuch, "Route/Hop und Gegenstation");
        var kanalwaechterPruefung = SucheNachversuchPruefpunkt(nachversuch, "Kanalwächter/FB1-Horchfenster");
        var nacharbeitPruefung = SucheNachversuchPruefpunkt(nachversuch, "Funkspur-Nacharbeit");
        var exportPruefung = SucheNachversuchPruefpunkt(nachversuch, "Exportpaket nach Versuch");
        // Only the start flag counts here, so a preparation whose own status is a warning but
        // which allows the start still shows "OK" for steps 1 and 2.
        var vorbereitungsStatus = startFrei ? "OK" : "Sperre";
        var schritte = new[]
        {
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                1,
                "Startfreigabe",
                vorbereitungsStatus,
                "Praxisstart-Protokoll, Funkziel und Versuchsanweisung laut mit allen Stationen abgleichen.",
                vorbereitung.Versuchsanweisung,
                "Alle Stationen kennen Ziel, Rufzeichen, Frequenz, Abbruchwort und erste Paketaufgabe.",
                startFrei ? "Startfreigabe verlesen und ersten TX noch nicht auslösen." : vorbereitung.NaechsteAktion),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                2,
                "Vor-TX-Horchfenster",
                vorbereitungsStatus,
                "Direkt vor jedem Paket Kanalwächter und FB1-Horchfenster laufen lassen.",
                "Nur ein gültiger FB1-Rahmen blockiert die Aussendung; RX-Pegel allein zählt nicht.",
                "Bei gehörtem FB1-Rahmen warten, neu horchen und erst danach senden.",
                startFrei ? "Horchfenster unmittelbar vor dem Paket starten und Ergebnis notieren." : "Praxisstart zuerst freigeben."),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                3,
                "Paket senden",
                StatusFuerLaufkartenNachweis(startFrei, ackPruefung),
                "Paket erst nach freiem Horchfenster senden und Paket-ID sofort notieren.",
                ackPruefung?.Befund ?? "Paket-ID, Codec, Station und Archivnachweis fehlen noch.",
                "Paket-ID steht in Funkspur, Archiv und späterer Auswertung identisch.",
                ackPruefung?.Status == "OK" ? "Paket-ID-Beleg im Bericht belassen." : "Paket-ID direkt im passenden Mehrstationsfall eintragen."),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                4,
                "ACK/NACK hören",
                StatusFuerLaufkartenNachweis(startFrei, ackPruefung),
                "Nach dem Paket auf ACK, NACK oder Timeout warten und Ergebnis eintragen.",
                ackPruefung?.PflichtNachVersuch ?? "ACK/NACK oder Timeout mit Paket-ID erfassen.",
                "ACK/NACK-Beleg passt zur gesendeten Paket-ID.",
                ackPruefung?.NaechsteAktion ?? "ACK/NACK im Nachweisfeld ergänzen."),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                5,
                "Route und Gegenstation",
                StatusFuerLaufkartenNachweis(startFrei, routePruefung),
                "Bei Mesh- oder Mehrstationsfall Route, Hop und erreichte Gegenstation notieren.",
                routePruefung?.Befund ?? "Route/Hop und Gegenstation fehlen noch.",
                "Route/Hop, Ziel und Gegenstation sind im selben Funkfall nachvollziehbar.",
                routePruefung?.NaechsteAktion ?? "Route/Hop und Gegenstation nachtragen."),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                6,
                "Kanalbeleg sichern",
                StatusFuerLaufkartenNachweis(startFrei, kanalwaechterPruefung),
                "Kanalwächter-/FB1-Horchfenster-Beleg zusammen mit der Paketspur sichern.",
                kanalwaechterPruefung?.PflichtNachVersuch ?? "Vor-TX-Horchfenster und erkannte FB1-Rahmen dokumentieren.",
                "Der Beleg zeigt, dass vor TX auf gültige FB1-Rahmen gehört wurde.",
                kanalwaechterPruefung?.NaechsteAktion ?? "Kanalwächter-Beleg ergänzen."),
            new FunkbrueckeBetaVersuchslaufkarteSchritt(
                7,
                "Nachversuch sichern",
                !startFrei ? "Sperre" : laufAbgeschlossen ? "OK" : "Warnung",
                "Nach dem letzten Paket Funkspuren, Nacharbeit, Bericht und Exportpaket aktualisieren.",
                (nacharbeitPruefung?.Befund ?? "Nacharbeitslage offen.") + " " + (exportPruefung?.Befund ?? "Exportpaket offen."),
                "Nachversuch-Auswertung ist bestanden oder offene Punkte sind eindeutig benannt.",
                laufAbgeschlossen ? "Nachversuch-Auswertung als v0.9.5-Laufkarte mit Bericht und Export sichern." : nachversuch.NaechsteAktion)
        };
        // The card status uses the same rule as step 7: blocked without start release, "OK" only
        // when the evaluation passed, otherwise "Warnung"; the statuses of steps 3 to 6 do not
        // enter it.
        var status = !startFrei ? "Sperre" : laufAbgeschlossen ? "OK" : "Warnung";
        // Same block-before-warning choice as in the evaluation; the next action is prefixed with
        // a two-digit step number and phase, e.g. "03 Paket senden: ...".
        var blockierung = schritte.FirstOrDefault(schritt => IstSperre(schritt.Status))
                          ?? schritte.FirstOrDefault(schritt => IstWarnung(schritt.Status));
        var naechsteAktion = blockierung is null
            ? "Laufkarte, Funkspuren, Bericht und Exportpaket archivieren."
            : $"{blockierung.Nummer:00} {blockierung.Phase}: {blockierung.NaechsteAktion}";
        var berichtzeile = $"v0.9.5-Laufkarte · {vorbereitung.Funkziel} · Start {(startFrei ? "freigegeben" : "gesperrt")} · Nachversuch {(laufAbgeschlossen ? "bestanden" : "offen")} · Vor-TX: gültiger FB1-Rahmen blockiert, RX-Pegel allein nicht.";
        // The summary counts only steps whose status is exactly "OK".
        FunkbrueckeBetaVersuchslaufkarte laufkarte = new(
            status,
            startFrei,
            laufAbgeschlossen,
            $"Versuchslaufkarte: {schritte.Count(schritt => schritt.Status == "OK")}/{schritte.Length} OK, Start {(startFrei ? "frei" : "gesperrt")}, Lauf {(laufAbgeschlossen ? "abgeschlossen" : "offen")}.",
            berichtzeile,
            naechsteAktion,
            schritte);
        return laufkarte;
    }

    /// <summary>
    /// Renders the run card as a report section, listing every step as a two-digit number, phase
    /// and status.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeVersuchslaufkarteBerichtAbschnitt(FunkbrueckeBetaVersuchslaufkarte laufkarte)
    {
        var schrittetext = string.Join(" · ", laufkarte.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Status}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Versuchslaufkarte",
            laufkarte.Status,
            laufkarte.Kopfzeile,
            $"Start erlaubt {(laufkarte.LaufDarfBeginnen ? "ja" : "nein")}, Lauf abgeschlossen {(laufkarte.LaufAbgeschlossen ? "ja" : "nein")}. Schritte: {schrittetext}.",
            laufkarte.NaechsteAktion);
    }

    /// <summary>
    /// Creates one follow-up entry for each run-card step whose status is not exactly "OK", keeping
    /// step order. The index passed to the priority helper is the position among those entries, not
    /// the step number: if steps 3, 4 and 7 are open they get indices 0, 1 and 2.
    /// </summary>
    public static FunkbrueckeBetaVersuchslaufkarteFolgebelege ErzeugeVersuchslaufkarteFolgebelege(FunkbrueckeBetaVersuchslaufkarte laufkarte)
    {
        var belege = laufkarte.Schritte
            .Where(schritt => schritt.Status != "OK")
            .Select((schritt, index) =>
            {
                // Target case and input field are derived from the phase text alone and also feed
                // the entry's next action.
                var ziel = ZielMehrstationsfallFuerLaufkartenschritt(schritt.Phase);
                var eingabefeld = ZielEingabefeldFuerLaufkartenschritt(schritt.Phase);
                return new FunkbrueckeBetaVersuchslaufkarteFolgebeleg(
                    schritt.Nummer,
                    $"Laufkartenschritt {schritt.Nummer:00}: {schritt.Phase}",
                    schritt.Status,
                    PrioritaetFuerFolgebeleg(schritt.Status, index),
                    schritt.Pflichtnotiz,
                    schritt.Erfolgskriterium,
                    ziel,
                    eingabefeld,
                    NaechsteAktionFuerFolgebeleg(schritt, ziel, eingabefeld));
            })
            .ToArray();
        var sperren = belege.Count(beleg => IstSperre(beleg.Status));
        var warnungen = belege.Count(beleg => IstWarnung(beleg.Status));
        // Counts entries whose target case begins with "Fall", ignoring case, as multi-station
        // couplings.
        var mehrstationskopplungen = belege.Count(beleg => beleg.ZielMehrstationsfall.StartsWith("Fall", StringComparison.OrdinalIgnoreCase));
        // A block anywhere makes the whole result "Sperre", otherwise any warning makes it
        // "Warnung"; entries with neither status, or no entries at all, leave it "OK".
        var status = belege.Any(beleg => IstSperre(beleg.Status))
            ? "Sperre"
            : belege.Any(beleg => IstWarnung(beleg.Status)) ? "Warnung" : "OK";
        // The first entry is read only when the list is not empty, so the empty case needs its own
        // next-action text.
        var fertig = belege.Length == 0;
        var naechsteAktion = fertig
            ? "Alle Laufkartenbelege sind vorhanden; Bericht, Exportpaket und Archiv sichern."
            : $"{belege[0].Quelle}: {belege[0].NaechsteAktion}";
        return new FunkbrueckeBetaVersuchslaufkarteFolgebelege(
            status,
            fertig,
            sperren,
            warnungen,
            mehrstationskopplungen,
            fertig
                ? $"Folgebelege: alle {laufkarte.Schritte.Count} Laufkartenschritte sind belegt."
                : $"Folgebelege: {belege.Length}/{laufkarte.Schritte.Count} Laufkartenschritte brauchen noch Belege, davon {mehrstationskopplungen} mit Mehrstations-Ziel.",
            naechsteAktion,
            belege);
    }

    /// <summary>
    /// Renders the follow-ups as a report section; an empty list gets a fixed sentence instead of
    /// an empty join.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeVersuchslaufkarteFolgebelegeBerichtAbschnitt(FunkbrueckeBetaVersuchslaufkarteFolgebelege folgebelege)
    {
        var belegetext = folgebelege.Belege.Count == 0
            ? "Keine offenen Folgebelege."
            : string.Join(" · ", folgebelege.Belege.Select(beleg => $"{beleg.Nummer:00} {beleg.Status} {beleg.Prioritaet}: {beleg.FehlenderBeleg} Ziel {beleg.ZielMehrstationsfall}/{beleg.ZielEingabefeld}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt("Versuchslaufkarte-Folgebelege", folgebelege.Status, folgebelege.Kurzfassung, belegetext, folgebelege.NaechsteAktion);
    }

    /// <summary>
    /// Orders follow-up entries by priority rank and then by step number and renumbers them from 1.
    /// The first step in this order supplies the summary's target and the overall next action.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegStartreihenfolge ErzeugeFolgebelegStartreihenfolge(FunkbrueckeBetaVersuchslaufkarteFolgebelege folgebelege)
    {
        var schritte = folgebelege.Belege
            .OrderBy(beleg => PrioritaetsRangFuerFolgebeleg(beleg.Prioritaet))
            .ThenBy(beleg => beleg.Nummer)
            .Select((beleg, index) =>
            {
                // Only the kind "Funk" counts as a radio step; every other kind from
                // ArtFuerFolgebeleg is counted as documentation.
                var art = ArtFuerFolgebeleg(beleg);
                // Target reads "case/field" and is also the prefix of each step's next action.
                var ziel = beleg.ZielMehrstationsfall + "/" + beleg.ZielEingabefeld;
                return new FunkbrueckeBetaFolgebelegStartschritt(
                    index + 1,
                    beleg.Prioritaet,
                    beleg.Quelle,
                    ziel,
                    art,
                    VorDemStartFuerFolgebeleg(beleg, art),
                    beleg.FehlenderBeleg,
                    ziel + ": " + beleg.NaechsteAktion);
            })
            .ToArray();
        var funkschritte = schritte.Count(schritt => schritt.Art == "Funk");
        var dokumentation = schritte.Length - funkschritte;
        // With no entries the result is "OK" with zero counts, whatever status the follow-ups
        // carried; otherwise their status is taken over unchanged and schritte[0] is safe to read.
        if (schritte.Length == 0)
        {
            return new FunkbrueckeBetaFolgebelegStartreihenfolge(
                "OK",
                0,
                0,
                "Startreihenfolge: keine offenen Folgebelege; Feldtestbericht, Exportpaket und Archiv sichern.",
                "Alle Laufkartenbelege sind vorhanden; Bericht, Exportpaket und Archiv sichern.",
                schritte);
        }

        return new FunkbrueckeBetaFolgebelegStartreihenfolge(
            folgebelege.Status,
            funkschritte,
            dokumentation,
            $"Startreihenfolge: {schritte.Length} Schritt(e), {funkschritte} Funk, {dokumentation} Dokumentation; zuerst {schritte[0].Ziel}.",
            schritte[0].NaechsteAktion,
            schritte);
    }

    /// <summary>
    /// Renders the start order as a report section, each step as number, kind, priority, target and
    /// required evidence.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegStartreihenfolgeBerichtAbschnitt(FunkbrueckeBetaFolgebelegStartreihenfolge startreihenfolge)
    {
        var schritttext = startreihenfolge.Schritte.Count == 0
            ? "Keine offenen Startschritte."
            : string.Join(" · ", startreihenfolge.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Art} {schritt.Prioritaet}: {schritt.Ziel}, {schritt.Nachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Startreihenfolge",
            startreihenfolge.Status,
            startreihenfolge.Kurzfassung,
            schritttext,
            startreihenfolge.NaechsteAktion);
    }
}
