/*
 * Turns a live retry order into a tick-off checklist, checks that checklist for a renewed closing
 * run, then bundles that check with practice start, real TX/RX, run card and export checks into
 * one field-test start package. The three steps feed each other: the checklist result goes into
 * the closing check, and that result is one input of the start package. Each of the three results
 * also has a builder that flattens it into a report section. All results use the status words
 * "OK", "Warnung" and "Sperre". The next action is taken from the first blocking point.
 */
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Maps each retry point to a checklist point, then derives counts, overall status and next
    /// action from the mapped points. The source order of the points is kept, so the first open
    /// point decides the next action.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste ErzeugeFolgebelegFeldlaufLiveNachversuchAbhakliste(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag auftrag,
        IReadOnlyCollection<string>? erledigteQuellen = null)
    {
        // A null list of done sources gives an empty set. Matching ignores case, so "Quelle-A" and
        // "quelle-a" tick off the same point.
        var erledigte = new HashSet<string>(erledigteQuellen ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        var punkte = auftrag.Punkte
            .Select(punkt =>
            {
                // A point counts as done in any of three ways: its own status is "OK", its source
                // is in the done set, or its point key is in the done set.
                var istErledigt = punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase)
                    || erledigte.Contains(punkt.Quelle)
                    || erledigte.Contains(LiveNachversuchpunktSchluessel(punkt));
                // A point ticked off only through the done set is still shown as "OK", so the
                // display agrees with the tick.
                var statusFuerAnzeige = istErledigt ? "OK" : punkt.Status;
                var abhakstatus = istErledigt ? "erledigt" : "offen";
                var zielFeld = ZielEingabefeldFuerLiveNachversuchpunkt(punkt);
                var merkmale = ErwartungFuerZielEingabefeld(punkt, zielFeld);
                var eingabebeispiel = VorschlagstextFuerLiveNachversuchpunkt(punkt, zielFeld);
                // The done flag is passed in, so the completion hint can differ between done and
                // open points.
                var pruefung = FreigabehinweisFuerLiveNachversuchpunkt(punkt, zielFeld, istErledigt);
                // Done points all get the same re-check instruction; open points keep their own
                // next action with the target field added.
                var art = istErledigt
                    ? "Live-Abschlussabgleich erneut prüfen und Ergebnis im Bericht belegen."
                    : punkt.NaechsteAktion + " Ziel-Feld: " + zielFeld + ".";
                // The last argument is the blocking flag, and it is true only for points that are
                // still open, so a blocking point stops counting as blocking once it is done.
                return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakpunkt(
                    punkt.Nummer,
                    punkt.Ziel,
                    zielFeld,
                    statusFuerAnzeige,
                    abhakstatus,
                    punkt.Grund,
                    punkt.Quelle,
                    punkt.Nachweisziel,
                    eingabebeispiel,
                    merkmale,
                    pruefung,
                    art,
                    punkt.Prioritaet,
                    IstBedienbaresZielEingabefeld(zielFeld),
                    istErledigt,
                    !istErledigt && punkt.Blockierend);
            })
            .ToArray();

        var erledigtePunkte = punkte.Count(punkt => punkt.Erledigt);
        var offenePunkte = punkte.Length - erledigtePunkte;
        var blockierendePunkte = punkte.Count(punkt => punkt.Blockierend);
        // Status rule, for example with 5 points, 3 done and 1 of the 2 open ones blocking: 2 open
        // and 1 blocking gives "Sperre". With 2 open and none blocking it is "Warnung". An empty
        // point list has 0 open points and is "OK".
        var status = offenePunkte == 0 ? "OK" : blockierendePunkte > 0 ? "Sperre" : "Warnung";
        // When nothing is open, a needed retry forces the fixed re-check text and otherwise the
        // order's own next action is kept. When points are open, the first open point in list
        // order supplies the text.
        var naechsteAktion = offenePunkte == 0
            ? auftrag.NachversuchNoetig
                ? "Live-Abschlussabgleich erneut prüfen und Abschlussbeleg sichern."
                : auftrag.NaechsteAktion
            : punkte.First(punkt => !punkt.Erledigt).NaechsteAktion;

        // The third flag, re-check the closing, is only set when every point is done and the order
        // says a retry is needed.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(
            status,
            offenePunkte == 0,
            offenePunkte == 0 && auftrag.NachversuchNoetig,
            punkte.Length,
            erledigtePunkte,
            offenePunkte,
            blockierendePunkte,
            auftrag.MehrstationsFallNummer,
            auftrag.ZielMehrstationsfall,
            auftrag.PaketId,
            $"Live-Nachversuch-Abhakliste: {auftrag.ZielMehrstationsfall}, Paket {auftrag.PaketId}, {erledigtePunkte}/{punkte.Length} erledigt, {blockierendePunkte} blockierend offen.",
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveNachversuchAbhaklisteBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste abhakliste)
    {
        // Each point becomes one segment with a two-digit number, so point 3 starts as "03", and
        // the segments are joined with " · " into a single evidence line.
        var nachweis = string.Join(" · ", abhakliste.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.Prioritaet} {punkt.Ziel} {punkt.Abhakstatus}: Ziel-Feld {punkt.ZielEingabefeld}, Merkmale {punkt.Pflichtmerkmale}, Prüfung {punkt.Erledigungspruefung}, {punkt.Grund}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Nachversuch-Abhakliste",
            abhakliste.Status,
            abhakliste.Kurzfassung,
            $"{abhakliste.ZielMehrstationsfall} · Paket {abhakliste.PaketId} · erledigt {abhakliste.ErledigtePunkte}/{abhakliste.AnzahlPunkte} · offen {abhakliste.OffenePunkte} · {nachweis}",
            abhakliste.NaechsteAktion);
    }

    /// <summary>
    /// Judges whether a renewed closing run may start, from five fixed check points built only from
    /// the checklist's fields. A blocking point anywhere locks the result.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung ErzeugeFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste abhakliste)
    {
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunkt Punkt(int nummer, string bereich, string status, string befund, string naechsteAktion, bool blockierend) =>
            new(nummer, bereich, status, befund, naechsteAktion, blockierend);

        var zielFallOk = abhakliste.MehrstationsFallNummer.HasValue && !string.IsNullOrWhiteSpace(abhakliste.ZielMehrstationsfall);
        // The literal "offen" counts as a missing package ID, the same as a blank one, whatever
        // its case.
        var paketIdOk = !string.IsNullOrWhiteSpace(abhakliste.PaketId) && !abhakliste.PaketId.Equals("offen", StringComparison.OrdinalIgnoreCase);
        var keinePunkte = abhakliste.AnzahlPunkte == 0;
        var alleErledigt = abhakliste.AllePunkteErledigt;
        var blockierendeErledigt = abhakliste.BlockierendePunkte == 0;
        var abschlussNeuPruefen = abhakliste.AbschlussNeuPruefen;
        // Release needs all four conditions: every point done, nothing blocking, a known target
        // case and a real package ID.
        var abschlusslaufFreigegeben = alleErledigt && blockierendeErledigt && zielFallOk && paketIdOk;
        // An empty checklist counts as all done and gets its own wording, not "0/0 erledigt".
        var abhakBefund = !alleErledigt
            ? $"Noch offen: {abhakliste.OffenePunkte} von {abhakliste.AnzahlPunkte} Nachversuchpunkt(en)."
            : !keinePunkte
                ? $"Alle Nachversuchpunkte sind erledigt: {abhakliste.ErledigtePunkte}/{abhakliste.AnzahlPunkte}."
                : "Keine offenen Nachversuchpunkte vorhanden.";
        // Point 4 never blocks; a missing package ID only warns there. Through the release rule it
        // still locks point 5 when a closing re-check is needed. For example, all done, target
        // case known, package ID "offen" and re-check needed gives point 4 "Warnung" and point 5
        // "Sperre".
        var punkte = new[]
        {
            Punkt(1, "Abhakliste", alleErledigt ? "OK" : "Sperre", abhakBefund, alleErledigt ? "Abschlusslage prüfen." : "Offene Nachversuchpunkte öffnen, echte Paketdaten eintragen und erst danach abhaken.", !alleErledigt),
            Punkt(2, "Blockierende Punkte", blockierendeErledigt ? "OK" : "Sperre", blockierendeErledigt ? "Keine blockierenden Nachversuchpunkte offen." : $"{abhakliste.BlockierendePunkte} blockierende Nachversuchpunkt(e) sind noch offen.", blockierendeErledigt ? "Ziel-Fall und Paket-ID prüfen." : "Blockierende Punkte zuerst lösen; kein Abschlusslauf vor vollständiger Klärung.", !blockierendeErledigt),
            Punkt(3, "Ziel-Fall", zielFallOk ? "OK" : "Sperre", zielFallOk ? "Ziel-Fall bekannt: " + abhakliste.ZielMehrstationsfall + "." : "Ziel-Fall fehlt; Abschlussnachprüfung kann keinen Mehrstationsfall öffnen.", zielFallOk ? "Paket-ID gegen den gespeicherten Abschlussabgleich prüfen." : "Nachversuchauftrag neu erzeugen und Ziel-Fall öffnen.", !zielFallOk),
            Punkt(4, "Paket-ID", paketIdOk ? "OK" : "Warnung", paketIdOk ? "Paket-ID für die Nachprüfung: " + abhakliste.PaketId + "." : "Paket-ID ist noch offen; Abschlussbeleg muss nach dem echten TX/RX ergänzt werden.", paketIdOk ? "Abschlussprüfung freigeben oder als aktuell bestätigen." : "Paket-ID aus Live-Erfassungsbogen oder Paketmonitor übernehmen.", false),
            Punkt(5, "Abschlusslauf", abschlussNeuPruefen ? (abschlusslaufFreigegeben ? "OK" : "Sperre") : (abschlusslaufFreigegeben ? "OK" : "Warnung"), abschlussNeuPruefen ? (abschlusslaufFreigegeben ? "Erneuter Live-Abschlussabgleich ist freigegeben." : "Erneuter Live-Abschlussabgleich ist noch gesperrt.") : "Kein neuer Abschlusslauf nötig; die Abschlusslage bleibt aktuell.", abschlussNeuPruefen ? "Nachversuch neu prüfen und Abschlussbeleg sichern." : "Abschlusslage dokumentieren und mit Feldlauf fortfahren.", abschlussNeuPruefen && !abschlusslaufFreigegeben)
        };
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        // Blocking points win. Otherwise a needed re-check is "OK", because point 5 would block if
        // it were not released. Without a re-check the checklist status decides, so warnings on
        // points 4 or 5 do not lower an "OK" checklist.
        var status = blockierend > 0 ? "Sperre" : abschlussNeuPruefen ? "OK" : (abhakliste.Status.Equals("OK", StringComparison.OrdinalIgnoreCase) ? "OK" : "Warnung");
        // The first blocking point in numbering order supplies the next action. Without one, the
        // text depends only on whether a closing re-check is needed.
        var naechsteAktion = blockierend > 0
            ? punkte.First(punkt => punkt.Blockierend).NaechsteAktion
            : abschlussNeuPruefen
                ? "Nachversuch neu prüfen und den neuen Abschlussbeleg im Bericht sichern."
                : "Kein erneuter Abschlusslauf nötig; Abschlusslage als aktuell belegen.";
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(
            status,
            abschlusslaufFreigegeben,
            abschlussNeuPruefen,
            punkte.Length,
            blockierend,
            abhakliste.MehrstationsFallNummer,
            abhakliste.ZielMehrstationsfall,
            abhakliste.PaketId,
            $"Live-Nachversuch-Abschlussnachprüfung: {abhakliste.ZielMehrstationsfall}, Paket {abhakliste.PaketId}, Abschlusslauf {(abschlussNeuPruefen ? "neu nötig" : "nicht nötig")}, Freigabe {(abschlusslaufFreigegeben ? "ja" : "nein")}.",
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung nachpruefung)
    {
        // Lists every check point with a two-digit number, area, status and finding, joined with "
        // · ".
        var nachweis = string.Join(" · ", nachpruefung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Nachversuch-Abschlussnachprüfung",
            nachpruefung.Status,
            nachpruefung.Kurzfassung,
            $"{nachpruefung.ZielMehrstationsfall} · Paket {nachpruefung.PaketId} · Abschlusslauf {(nachpruefung.AbschlusslaufNoetig ? "neu nötig" : "nicht nötig")} · freigegeben {(nachpruefung.AbschlusslaufFreigegeben ? "ja" : "nein")} · blockierend {nachpruefung.BlockierendePunkte} · {nachweis}",
            nachpruefung.NaechsteAktion);
    }

    /// <summary>
    /// Combines five earlier results into six start steps and decides whether the field run may
    /// start. Steps 2 and 3 both hang on the same real-test readiness, so one missing release
    /// blocks two steps.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufPaket ErzeugeFeldversuchStartlaufPaket(
        FunkbrueckeBetaPraxisstart praxisstart,
        FunkbrueckeBetaEchterVersuchVorbereitung echterVersuch,
        FunkbrueckeBetaVersuchslaufkarte laufkarte,
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung nachpruefung,
        FunkbrueckeBetaExportpaketPruefung exportpaket)
    {
        FunkbrueckeBetaFeldversuchStartlaufPaketPunkt Punkt(int nummer, string schritt, string status, string ziel, string nachweis, string naechsteAktion, bool blockierend) =>
            new(nummer, schritt, status, ziel, nachweis, naechsteAktion, blockierend);

        var startVorbereitetBereit = praxisstart.EchteHardwareBereit && praxisstart.MehrstationsversuchDarfStarten && !IstSperre(praxisstart.Status);
        var echterTxRxBereit = echterVersuch.VersuchDarfStarten && !IstSperre(echterVersuch.Status);
        var laufkarteBereit = laufkarte.LaufDarfBeginnen && !IstSperre(laufkarte.Status);
        // The retry counts as open if its closing check has any blocking point, or needs a closing
        // run that is not released.
        var nachversuchOffen = nachpruefung.BlockierendePunkte > 0 || (nachpruefung.AbschlusslaufNoetig && !nachpruefung.AbschlusslaufFreigegeben);
        // The second condition already follows from the first, so this flag is simply the negation
        // of the open flag.
        var nachversuchGekoppelt = !nachversuchOffen && (!nachpruefung.AbschlusslaufNoetig || nachpruefung.AbschlusslaufFreigegeben);
        var exportBereit = exportpaket.PaketVollstaendig && !IstSperre(exportpaket.Status);

        var punkte = new[]
        {
            Punkt(1, "Startfreigabe bündeln", startVorbereitetBereit ? "OK" : "Sperre", "Praxisstart, echte Hardware, Feldteam, Kanalwächter und Exportlage werden als ein Startpunkt gelesen.", praxisstart.Kurzfassung, startVorbereitetBereit ? "Startfreigabe im Feldprotokoll vorlesen." : praxisstart.NaechsteAktion, !startVorbereitetBereit),
            Punkt(2, "Echter TX/RX-Handgriff", echterTxRxBereit ? "OK" : "Sperre", "Testleitung sieht Funkziel, Vor-TX-Regel, Paketaufgabe und Nachversuch-Sicherung in einem Bedienablauf.", echterVersuch.Versuchsanweisung, echterTxRxBereit ? "Vor dem ersten Paket Funkziel und Abbruchwort bestätigen." : echterVersuch.NaechsteAktion, !echterTxRxBereit),
            Punkt(3, "Vor-TX-Horchfenster", echterTxRxBereit ? "OK" : "Sperre", "Vor jeder Aussendung wird auf gültige FB1-Rahmen gehört; RX-Pegel allein entscheidet nicht.", echterVersuch.VorTxRegel, echterTxRxBereit ? "Horchfenster unmittelbar vor jedem Paket starten und den freien Kanal notieren." : "Echten Versuch zuerst freigeben.", !echterTxRxBereit),
            Punkt(4, "Nachversuch koppeln", nachversuchOffen ? "Sperre" : (nachpruefung.AbschlusslaufNoetig ? "OK" : nachpruefung.Status), "Offene Nachversuch-Haken, Ziel-Fall, Paket-ID und Abschlusslauf werden vor dem nächsten Feldlauf geprüft.", nachpruefung.Kurzfassung, nachversuchGekoppelt ? "Nachversuchlage mit dem nächsten Feldlauf oder Abschlussabgleich verbinden." : nachpruefung.NaechsteAktion, nachversuchOffen),
            Punkt(5, "Fehlerfallführung", laufkarteBereit ? (laufkarte.LaufAbgeschlossen ? "OK" : "Warnung") : "Sperre", "Paket-ID, ACK/NACK, Route/Hop, Kanalbeleg und Nachversuch-Sicherung bleiben als Fehlerpfad sichtbar.", laufkarte.Kopfzeile, laufkarte.LaufAbgeschlossen ? "Fehlerfallpfad archivieren." : laufkarte.NaechsteAktion, !laufkarteBereit),
            Punkt(6, "Export-Abgabe", exportBereit ? "OK" : exportpaket.Status, "EXE, Anleitung, Changelog, FB1/FB2-Dokumente, sichtbarer Downloadordner, old-Archiv und .sha256-Freiheit werden geprüft.", exportpaket.Kurzfassung, exportBereit ? "Nach dem Feldlauf Downloadordner erneut prüfen und nur aktuelle Dateien sichtbar lassen." : exportpaket.NaechsteAktion, !exportBereit)
        };
        // The overall status comes from passing all six step statuses in order to
        // StrengsterStatus.
        var status = StrengsterStatus(new[] { punkte[0].Status, punkte[1].Status, punkte[2].Status, punkte[3].Status, punkte[4].Status, punkte[5].Status });
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        // Every readiness flag already makes its own step blocking when false, and an open retry
        // blocks step 4, so starting requires zero blocking steps.
        var berechtigt = blockierend == 0
            && startVorbereitetBereit
            && echterTxRxBereit
            && laufkarteBereit
            && exportBereit;
        // Blocking steps come first, then steps with warning status, each prefixed with number and
        // step name, for example "02 Echter TX/RX-Handgriff: …". Only the first entry is used.
        // With neither, the default run instruction applies.
        var naechsteAktion = punkte.Where(punkt => punkt.Blockierend)
            .Concat(punkte.Where(punkt => IstWarnung(punkt.Status)))
            .Select(punkt => $"{punkt.Nummer:00} {punkt.Schritt}: {punkt.NaechsteAktion}")
            .FirstOrDefault()
            ?? "Startlauf mit Horchfenster, Paket-ID, ACK/NACK, Route/Hop und Abschlussnachweis durchführen.";
        // Without permission, the announcement repeats the chosen next action so the team hears
        // the reason.
        var startansage = berechtigt
            ? "Feldversuch-Startlauf freigegeben: vor jedem Paket FB1-Horchfenster abwarten, nur gültige FB1-Rahmen blockieren, danach Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Exportnachweis sichern."
            : "Feldversuch-Startlauf noch nicht frei: " + naechsteAktion;
        return new FunkbrueckeBetaFeldversuchStartlaufPaket(
            status,
            berechtigt,
            echterTxRxBereit,
            nachversuchGekoppelt,
            exportBereit,
            punkte.Length,
            warnungen,
            blockierend,
            $"Feldversuch-Startlauf-Paket: {punkte.Length - warnungen - blockierend}/{punkte.Length} OK, {warnungen} Warnung(en), {blockierend} blockierend, Start {(berechtigt ? "frei" : "gesperrt")}.",
            startansage,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Uses the start announcement as the section summary and turns the four readiness flags into
    /// yes/bereit/gekoppelt versus no/offen words ahead of the per-step evidence.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufPaketBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufPaket paket)
    {
        var nachweis = string.Join(" · ", paket.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Schritt} {punkt.Status}: {punkt.Nachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Paket",
            paket.Status,
            paket.Startansage,
            $"Start frei {(paket.FeldlaufDarfStarten ? "ja" : "nein")} · TX/RX {(paket.EchterTxRxHandgriffBereit ? "bereit" : "offen")} · Nachversuch {(paket.NachversuchGekoppelt ? "gekoppelt" : "offen")} · Export {(paket.ExportAbgabebereit ? "bereit" : "offen")} · {nachweis}",
            paket.NaechsteAktion);
    }
}
