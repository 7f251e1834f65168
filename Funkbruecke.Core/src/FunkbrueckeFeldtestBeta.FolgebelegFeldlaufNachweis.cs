/*
 * Builds a fixed five-point checklist for a field run from the start protocol, the run capture and
 * the FB2 coupling, then turns that checklist into prepared text snippets for a multi-station
 * case, and finally matches those snippets against multi-station ratings. Each stage takes the
 * previous stage's record as input, so the intended call order is checklist, then preparation,
 * then matching. Every stage derives an overall status from its points' status strings and adds a
 * short summary and a next action. A companion method per stage flattens the record into a report
 * section.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Point statuses are computed up front from three flags, so every point reflects the same
    /// start decision.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufAbhakplan ErzeugeFolgebelegFeldlaufAbhakplan(
        FunkbrueckeBetaStartprotokoll startprotokoll,
        FunkbrueckeBetaFolgebelegFeldlaufErfassung erfassung,
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung kopplung)
    {
        // Start is free only when the start protocol is released, the coupling does not block
        // FB1/Mesh, and no capture point is critical. One critical point alone sets it to false.
        var startfrei = startprotokoll.FeldversuchFreigegeben && !kopplung.BlockiertFb1MeshStart && erfassung.KritischePunkte == 0;
        // FB2 counts as included only when the supplement is marked ready and its text is not
        // blank. A ready flag with an empty supplement still leaves FB2 waiting.
        var fb2Eingebunden = kopplung.StartprotokollErgaenzungBereit && !string.IsNullOrWhiteSpace(kopplung.StartprotokollZusatz);
        var startprotokollStatus = startfrei ? "bereit" : "Sperre";
        var vorTxStatus = startfrei ? "bereit" : "wartet";
        // Critical points take precedence over an active step. With 1 critical point and an active
        // step the result is "Sperre", not "offen".
        var fb1MeshStatus = erfassung.KritischePunkte > 0
            ? "Sperre"
            : erfassung.HatAktivenSchritt
                ? "offen"
                : "OK";
        // When FB2 is not included, the coupling status is ignored and the point just waits. This
        // holds even if IstSperre would flag it.
        var fb2Status = !fb2Eingebunden
            ? "wartet"
            : IstSperre(kopplung.Status)
                ? "Sperre"
                : IstWarnung(kopplung.Status)
                    ? "Warnung"
                    : "OK";
        var berichtStatus = startfrei ? "offen" : "wartet";
        // The supplement text picks the evidence goal by the first keyword found, in the order
        // "mitführen", "zurückstellen", "nacharbeiten". A text containing both the first and
        // second keyword gets the first goal. No keyword falls back to a start without the FB2
        // annex.
        var fb2Nachweisziel = kopplung.StartprotokollZusatz.Contains("mitführen", StringComparison.OrdinalIgnoreCase)
            ? "FB2-Laboranhang als Berichtanlage markieren; keine produktive FB2-TX/RX-Freigabe setzen."
            : kopplung.StartprotokollZusatz.Contains("zurückstellen", StringComparison.OrdinalIgnoreCase)
                ? "FB2-Laboranhang zurückstellen und getrennte Nacharbeit offen lassen."
                : kopplung.StartprotokollZusatz.Contains("nacharbeiten", StringComparison.OrdinalIgnoreCase)
                    ? "FB2-Laboranhang als Nacharbeit führen; Feldlauf nur über FB1/Mesh."
                    : "Ohne FB2-Laboranhang starten; Feldlauf nur über FB1/Mesh.";

        // Numbers 1 to 5 are fixed here and appear two-digit in report lines. Later stages carry
        // them through per point.
        FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt[] punkte =
        [
            new FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
                1,
                "Startprotokoll",
                startprotokollStatus,
                "Vorlesezeile vollständig vorlesen und Testleiter-Bestätigung abhaken.",
                kopplung.Vorlesezeile,
                "Startzeit, Testleitung, Stationen und Freigabezeile im Feldtestbericht sichern.",
                fb2Eingebunden
                    ? "FB2-Laborhinweis ist Teil der Vorlesezeile; FB1/Mesh bleibt produktiv."
                    : "FB2-Laborhinweis fehlt noch in der Vorlesezeile.",
                startfrei
                    ? "Startprotokoll vorlesen und Bestätigung im Bericht notieren."
                    : "Startprotokoll-Sperre klären; Feldlauf noch nicht beginnen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
                2,
                "Vor-TX",
                vorTxStatus,
                "Vor jeder Aussendung Kanal frei prüfen und auf bekannte FB1-Rahmen horchen.",
                "Vor-TX-Regel: RX-Pegel ist nicht ausschlaggebend; nur ein dekodierter FB1-Rahmen belegt den Kanal.",
                "Kanalwächter/FB1-Horchfenster mit Ergebnis frei, belegt oder abgebrochen dokumentieren.",
                "Kein automatischer Sendestart; erst nach freiem Horchfenster darf FB1/Mesh senden.",
                startfrei
                    ? "Horchfenster durchführen und Ergebnis vor dem ersten Paket abhaken."
                    : "Horchfenster erst nach Startfreigabe durchführen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
                3,
                "FB1/Mesh-Erfassung",
                fb1MeshStatus,
                "Alle Feldlauf-Erfassungspunkte nach dem Lauf mit Ergebnis, Notiz und Nachweis bewerten.",
                $"Feldlauf-Erfassung: offen {erfassung.OffenePunkte}, wartend {erfassung.WartendePunkte}, kritisch {erfassung.KritischePunkte}.",
                "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und Archivnachweis in den passenden Mehrstationsfall übernehmen.",
                "Nur echte FB1/Mesh-Funkspuren zählen als produktiver Nachweis.",
                erfassung.HatAktivenSchritt
                    ? "Aktiven Erfassungspunkt bearbeiten und danach Folgebelege neu erzeugen."
                    : "Keine offene Feldlauf-Erfassung; Bericht und Export sichern."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
                4,
                "FB2-Laboranhang",
                fb2Status,
                fb2Nachweisziel,
                kopplung.StartprotokollZusatz,
                "Laborentscheidung als Berichtnotiz führen, aber nicht als produktive Funkfreigabe zählen.",
                "FB2 bleibt Labor, Diagnose und Planung; keine produktive FB2-TX/RX-Umschaltung.",
                fb2Eingebunden
                    ? "Laborhinweis im Startprotokoll abhaken und nach dem Lauf als Anlage/Nacharbeit sichern."
                    : "FB2-Hinweis zuerst mit der Startprotokoll-Ergänzung erzeugen."),
            new FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
                5,
                "Bericht und Export",
                berichtStatus,
                "Feldtestbericht, Exportübersicht und Download-Unterlagen nach dem Lauf neu erzeugen.",
                "v0.9.20-Feldlauf-Abhakplan mit Nachweisvorbereitung",
                "Abgehakte Punkte, offene Restpunkte und Laborentscheidung als Berichtabschnitt und Exportquelle sichern.",
                "Der Abhakplan hält Startprotokoll, Feldlauf-Erfassung und FB2-Laborhinweis zusammen.",
                startfrei
                    ? "Nach dem Lauf Bericht und Exportpaket neu erzeugen."
                    : "Bericht mit blockierendem Startstatus sichern und nach Klärung wiederholen.")
        ];

        // Counts points whose status IstSperre treats as blocking, not points that are merely
        // open. The count is returned as the plan's open-point figure.
        var offenePunkte = punkte.Count(punkt => IstSperre(punkt.Status));
        // The report point is "offen" whenever start is free, and the start point is "Sperre"
        // whenever it is not. As a result, this overall status comes out as "Warnung" or "Sperre",
        // not "OK".
        var status = offenePunkte > 0
            ? "Sperre"
            : punkte.Any(punkt => punkt.Status is "Warnung" or "offen" or "wartet")
                ? "Warnung"
                : "OK";
        var kurzfassung = $"Feldlauf-Abhakplan: {punkte.Length} Punkte, Start {(startfrei ? "frei" : "gesperrt")}, FB2-Hinweis {(fb2Eingebunden ? "eingebunden" : "offen")}; FB1/Mesh bleibt produktiv.";
        var naechsteAktion = startfrei
            ? "Vorlesezeile abhaken, Vor-TX-Horchfenster durchführen, FB1/Mesh-Feldlauf dokumentieren und Exportpaket sichern."
            : "Blockierenden Startpunkt klären; danach Startprotokoll, Vor-TX-Horchfenster und Feldlauf-Abhakplan erneut prüfen.";

        return new FunkbrueckeBetaFolgebelegFeldlaufAbhakplan(
            status,
            startfrei,
            fb2Eingebunden,
            punkte.Length,
            offenePunkte,
            kurzfassung,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Formats the checklist for the report. Each point becomes "NN section status: checkpoint …
    /// goal …", and points are joined with " · ". Number 4, for example, prints as "04".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufAbhakplanBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan abhakplan)
    {
        // An empty point list yields a fixed sentence instead of an empty string.
        var punkte = abhakplan.Punkte.Count == 0
            ? "Keine Feldlauf-Abhakpunkte vorhanden."
            : string.Join(" · ", abhakplan.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: Abhakpunkt {punkt.Abhakpunkt} Nachweisziel {punkt.Nachweisziel}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Abhakplan",
            abhakplan.Status,
            abhakplan.Kurzfassung,
            punkte,
            abhakplan.NaechsteAktion);
    }

    /// <summary>
    /// Maps each checklist point to a preparation point aimed at one multi-station case, if the
    /// current work item names one that can be opened.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung ErzeugeFolgebelegFeldlaufNachweisVorbereitung(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakplan abhakplan,
        FunkbrueckeBetaNaechsterFunkarbeitspunkt arbeitspunkt,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestfall> mehrstationsFaelle)
    {
        // The target case is looked up by number only when the work item may open a case. A
        // missing number, or a number not in the list, leaves it null.
        var zielFall = arbeitspunkt.KannMehrstationsfallOeffnen
            ? mehrstationsFaelle.FirstOrDefault(fall => fall.Nummer == arbeitspunkt.MehrstationsFallNummer)
            : null;
        // A multi-station target needs both a found case and a plan that allows the run to begin.
        // The input help below is still built whenever a case is found, even if start is blocked.
        var hatMehrstationsziel = abhakplan.FeldlaufDarfBeginnen && zielFall is not null;
        var hilfe = zielFall is null
            ? null
            : FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsErfassungshilfe(zielFall);
        var zielBeschreibung = zielFall is null
            ? "kein Mehrstationsziel"
            : $"Fall {zielFall.Nummer:00} {zielFall.Name}";

        // Every preparation point receives the same target case, help, description and target
        // flag. Per-point differences come only from the checklist point and the work item.
        var punkte = abhakplan.Punkte
            .Select(punkt => ErzeugeFolgebelegFeldlaufNachweisVorbereitungspunkt(
                punkt,
                arbeitspunkt,
                zielFall,
                hilfe,
                zielBeschreibung,
                hatMehrstationsziel))
            .ToArray();
        // Counts the points to which the per-point builder assigned a case number. This count is
        // reported as the number of prepared multi-station snippets.
        var vorbereiteteMehrstationstexte = punkte.Count(punkt => punkt.MehrstationsFallNummer is not null);
        // A blocking plan status wins. Otherwise, a missing target or any warning, open or waiting
        // point yields "Warnung", and "OK" needs a target and all points settled.
        var status = IstSperre(abhakplan.Status)
            ? "Sperre"
            : !hatMehrstationsziel || punkte.Any(punkt => punkt.Status is "Warnung" or "offen" or "wartet")
                ? "Warnung"
                : "OK";
        var kurzfassung = hatMehrstationsziel
            ? $"Feldlauf-Nachweisvorbereitung: {punkte.Length} Abhakpunkt(e), {vorbereiteteMehrstationstexte} Mehrstations-Textbaustein(e) für {zielBeschreibung}; Vor-TX und FB1/Mesh werden im Ziel-Fall vorbereitet."
            : $"Feldlauf-Nachweisvorbereitung: {punkte.Length} Abhakpunkt(e), noch kein öffnungsfähiger Mehrstationsfall; Bericht- und Exporthinweise bleiben vorbereitet.";
        // The next action follows the same priority as the status: first clear the block, then
        // open the named case, else find a work item with a target.
        var naechsteAktion = IstSperre(abhakplan.Status)
            ? "Start-/Abhakplan-Sperre klären; danach Nachweisvorbereitung neu erzeugen."
            : hatMehrstationsziel && zielFall is not null
                ? $"Fall {zielFall.Nummer:00} öffnen, vorbereiteten Text in Beobachtung/Nachweis übernehmen und danach Pflichtfeldprüfung ansehen."
                : "Nächsten Funkarbeitspunkt mit Mehrstationsziel öffnen; danach Textbausteine für Vor-TX und FB1/Mesh vorbereiten.";

        return new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung(
            status,
            hatMehrstationsziel,
            punkte.Length,
            vorbereiteteMehrstationstexte,
            kurzfassung,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufNachweisVorbereitungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung vorbereitung)
    {
        var punkte = vorbereitung.Punkte.Count == 0
            ? "Keine Feldlauf-Nachweisvorbereitung vorhanden."
            : string.Join(" · ", vorbereitung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: Ziel {punkt.ZielMehrstationsfall}, Feld {punkt.ZielEingabefeld}, Text {punkt.VorbereiteterText}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Nachweisvorbereitung",
            vorbereitung.Status,
            vorbereitung.Kurzfassung,
            punkte,
            vorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Compares each prepared point with the rating of its target case. The run counts as finished
    /// only when every point tied to a case is confirmed.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich ErzeugeFolgebelegFeldlaufNachweisAbgleich(
        FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitung vorbereitung,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung> mehrstationsBewertungen)
    {
        // Ratings are keyed by case number. ToDictionary throws an ArgumentException if two
        // ratings share the same case number, so that number must be unique in the input list.
        var bewertungenNachFall = mehrstationsBewertungen.ToDictionary(
            bewertung => bewertung.Fall.Nummer,
            bewertung => bewertung);
        var abgleichspunkte = vorbereitung.Punkte
            .Select(punkt => ErzeugeFolgebelegFeldlaufNachweisAbgleichspunkt(punkt, bewertungenNachFall))
            .ToArray();
        // Only points carrying a case number take part in confirmation counting. The others still
        // affect the overall status below.
        var mehrstationsAbgleichspunkte = abgleichspunkte
            .Where(punkt => punkt.MehrstationsFallNummer is not null)
            .ToArray();
        // A point counts as confirmed only if its status equals "OK", ignoring case. With 3 case
        // points of which 2 are "OK", confirmed is 2 and open is 1.
        var bestaetigt = mehrstationsAbgleichspunkte.Count(punkt => punkt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var offen = mehrstationsAbgleichspunkte.Length - bestaetigt;
        // Zero case points never count as finished. An empty preparation therefore stays at
        // "Warnung" rather than "OK".
        var abgeschlossen = mehrstationsAbgleichspunkte.Length > 0 && offen == 0;
        // Any blocking point gives "Sperre". When finished, the status is "OK" only if no point is
        // still warning, open or waiting, and an unfinished match is always "Warnung".
        var status = abgleichspunkte.Any(punkt => IstSperre(punkt.Status))
            ? "Sperre"
            : abgeschlossen
                ? abgleichspunkte.Any(punkt => punkt.Status is "Warnung" or "offen" or "wartet")
                    ? "Warnung"
                    : "OK"
                : "Warnung";
        var kurzfassung = abgeschlossen
            ? $"Feldlauf-Nachweisabgleich: {bestaetigt}/{mehrstationsAbgleichspunkte.Length} Mehrstations-Nachweis(e) bestätigt; Bericht und Export noch sichern."
            : $"Feldlauf-Nachweisabgleich: {bestaetigt}/{mehrstationsAbgleichspunkte.Length} Mehrstations-Nachweis(e) bestätigt, {offen} offen.";
        // Uses the computed status here, not the preparation's status. A block is therefore raised
        // by any matched point, whatever its source.
        var naechsteAktion = IstSperre(status)
            ? "Sperrenden Mehrstations- oder Nachweisbefund klären, bevor der Feldlauf als belegt gilt."
            : abgeschlossen
                ? "Bericht und Exportpaket mit bestätigten Mehrstationsnachweisen sichern."
                : "Offene Ziel-Fälle öffnen und vorbereitete Textbausteine durch echte Paket-, ACK-/Route- und Archivwerte ersetzen.";

        return new FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich(
            status,
            abgeschlossen,
            abgleichspunkte.Length,
            bestaetigt,
            offen,
            kurzfassung,
            naechsteAktion,
            abgleichspunkte);
    }

    /// <summary>
    /// Formats the matching for the report. Each point shows target case, input field, the found
    /// rating status and the matching note, joined with " · " like the other two sections.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufNachweisAbgleichBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich abgleich)
    {
        var punkte = abgleich.Punkte.Count == 0
            ? "Keine Feldlauf-Nachweise abgeglichen."
            : string.Join(" · ", abgleich.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: Ziel {punkt.ZielMehrstationsfall}, Feld {punkt.ZielEingabefeld}, Befund {punkt.GefundenerStatus}, Abgleich {punkt.Abgleichnotiz}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Nachweisabgleich",
            abgleich.Status,
            abgleich.Kurzfassung,
            punkte,
            abgleich.NaechsteAktion);
    }
}
