/*
 * Turns a handover helper into four chained stages: a check, an order, a feedback and a follow-up
 * release. Each stage takes the previous stage's result and builds numbered points, a blocking
 * count, an "OK"/"Sperre" status, a summary and a next step. It also builds a line that starts
 * with a UTC timestamp and embeds the previous stage's line as its "Grundlage", so each later line
 * contains every earlier one. The stages must be called in that order, and each has a matching
 * function that flattens its result into a report section. In the check, each point is judged on
 * its own; in the later stages, the previous stage's readiness sets the status of every point at
 * once.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Builds the first stage from the helper, with five points: the helper's overall state, three
    /// named handover targets and the helper's handover line. The result's status, counts and next
    /// step all come from the blocking flags of these points.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung ErzeugeFeldversuchStartlaufUebernahmepruefung(FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe, DateTimeOffset erstelltAm)
    {
        // Any of these lookups may yield null. The points below test for null before reading
        // fields and fall back to fixed texts such as "Übernahmeziel Feldtestbericht fehlt.".
        var feldtestbericht = SucheUebernahmeziel(hilfe, "Feldtestbericht");
        var mehrstationsfall = SucheUebernahmeziel(hilfe, "Mehrstationsfall");
        var nachversuch = SucheUebernahmeziel(hilfe, "Nachversuch-Auswertung");
        // Checks that every term appears somewhere in the text, as a substring and ignoring case.
        // An empty term list passes, because All over no items is true.
        static bool EnthaeltAlle(string text, string[] begriffe) => begriffe.All(begriff => text.Contains(begriff, StringComparison.OrdinalIgnoreCase));
        // Maps the pass/fail result to "OK" or "Sperre" and sets the blocking flag from IstSperre
        // on that same word, so the flag and the status text of a point cannot disagree.
        FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefpunkt Punkt(int nummer, string ziel, bool bereit, string pruefung, string befund, string naechsteAktion)
        {
            var art = bereit ? "OK" : "Sperre";
            return new(nummer, ziel, art, pruefung, befund, naechsteAktion, IstSperre(art));
        }
        // The base needs the helper's ready flag, a status that IstSperre does not reject, exactly
        // three targets and zero blocking targets. For example, a ready helper with AnzahlZiele 4
        // still fails here, and so do points 1 and 5.
        var grundlageBereit = hilfe.UebernahmeBereit && !IstSperre(hilfe.Status) && hilfe.AnzahlZiele == 3 && hilfe.BlockierendeZiele == 0;
        // In points 2 to 4, the `is not null` test must stay before the EnthaeltAlle calls, since
        // those read the target's fields. The report and evidence texts are both searched for
        // their own term lists. The check text, the finding and the next action are fixed at
        // creation, whatever the outcome.
        var punkte = new[]
        {
            Punkt(1, "Grundlage", grundlageBereit, "Übernahmehilfe ist freigegeben und enthält genau die drei Startlauf-Ziele.", grundlageBereit ? "Übernahmehilfe ist bereit und ohne blockierende Ziele." : hilfe.NaechsteAktion, grundlageBereit ? "Einzelziele prüfen." : hilfe.NaechsteAktion),
            Punkt(2, "Feldtestbericht", IstUebernahmezielBereit(hilfe, feldtestbericht) && feldtestbericht is not null && EnthaeltAlle(feldtestbericht.Uebernahmetext, ["Startzeit", "Paket-ID", "ACK/NACK", "Route/Hop", "Exportpfad"]) && EnthaeltAlle(feldtestbericht.Pflichtnachweis, ["Berichtabschnitt", "Erfassungsprüfung"]), "Berichtziel enthält Startzeit, Paket-ID, ACK/NACK, Route/Hop, Exportpfad und Pflichtnachweis.", feldtestbericht is null ? "Übernahmeziel Feldtestbericht fehlt." : $"Berichtziel aus {feldtestbericht.Quelle}: {feldtestbericht.Pflichtnachweis}", feldtestbericht?.NaechsteAktion ?? "Feldtestbericht-Ziel neu erzeugen."),
            Punkt(3, "Mehrstationsfall", IstUebernahmezielBereit(hilfe, mehrstationsfall) && mehrstationsfall is not null && EnthaeltAlle(mehrstationsfall.Uebernahmetext, ["Beobachtung", "Nachweis", "Abweichung", "Erfolgsmarkierung"]) && EnthaeltAlle(mehrstationsfall.Pflichtnachweis, ["Paket-ID", "ACK/NACK", "Route/Hop", "Gegenstation"]), "Mehrstationsziel enthält Eingabefelder und Funknachweise.", mehrstationsfall is null ? "Übernahmeziel Mehrstationsfall fehlt." : $"Mehrstationsziel aus {mehrstationsfall.Quelle}: {mehrstationsfall.Pflichtnachweis}", mehrstationsfall?.NaechsteAktion ?? "Mehrstationsziel neu erzeugen."),
            Punkt(4, "Nachversuch-Auswertung", IstUebernahmezielBereit(hilfe, nachversuch) && nachversuch is not null && EnthaeltAlle(nachversuch.Uebernahmetext, ["ACK/NACK", "Route/Hop", "Gegenstation", "Vor-TX-FB1-Beleg"]) && EnthaeltAlle(nachversuch.Pflichtnachweis, ["bestanden", "offen", "nachzuarbeiten"]), "Nachversuchziel enthält Antwortlage, Route, Gegenstation, Vor-TX-FB1-Beleg und Ergebnisentscheidung.", nachversuch is null ? "Übernahmeziel Nachversuch-Auswertung fehlt." : $"Nachversuchziel aus {nachversuch.Quelle}: {nachversuch.Pflichtnachweis}", nachversuch?.NaechsteAktion ?? "Nachversuch-Ziel neu erzeugen."),
            Punkt(5, "Exportnachweis", grundlageBereit && EnthaeltAlle(hilfe.Uebernahmezeile, ["Startlauf-Übernahmehilfe", "Feldtestbericht", "Mehrstationsfall", "Nachversuch-Auswertung", "Nächster Schritt"]), "Übernahmezeile nennt alle Ziele und den nächsten Arbeitsschritt.", EnthaeltAlle(hilfe.Uebernahmezeile, ["Feldtestbericht", "Mehrstationsfall", "Nachversuch-Auswertung"]) ? "Übernahmezeile ist exportierbar." : "Übernahmezeile ist unvollständig.", grundlageBereit ? "Übernahmeprüfung in Bericht und Export übernehmen." : hilfe.NaechsteAktion)
        };
        // With five points, this count runs from 0 to 5, and the Kurzfassung below reports it as,
        // for example, "4/5 Prüfpunkte bereit, 1 blockierend".
        var blockierende = punkte.Count(punkt => punkt.Blockierend);
        var status = blockierende == 0 ? "OK" : "Sperre";
        // First cannot fail here, because "Sperre" is chosen only when at least one point blocks.
        // Array order decides which action wins, so a failed base (point 1) hides the actions of
        // later points.
        var naechsterSchritt = status == "OK" ? "Geprüfte Übernahme im Feldtestbericht, Mehrstationsfall und Nachversuch speichern; danach Exportpaket und Downloadordner erneut prüfen." : punkte.First(punkt => punkt.Blockierend).NaechsteAktion;
        var zusammenfassung = string.Join(", ", punkte.Select(punkt => punkt.Ziel));
        // Converts to UTC before formatting and uses the invariant culture. For example, 14:00 at
        // an offset of +02:00 is written as 12:00:00 UTC, whatever the machine's culture.
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        var pruefzeile = $"{zeit} · Startlauf-Übernahmeprüfung · Prüfpunkte: {zusammenfassung} · Grundlage: {hilfe.Uebernahmezeile} · Nächster Schritt: {naechsterSchritt}";
        // The ready flag is true only when the status is "OK". The original erstelltAm, not the
        // UTC form, is stored with the result.
        return new(erstelltAm, status, status == "OK", punkte.Length, blockierende, $"Feldversuch-Startlauf-Übernahmeprüfung: {punkte.Length - blockierende}/{punkte.Length} Prüfpunkte bereit, {blockierende} blockierend.", pruefzeile, naechsterSchritt, punkte);
    }

    /// <summary>
    /// Flattens the check into a report section. Each point becomes "number target status:
    /// finding", with the number padded to two digits (1 becomes "01") and the points joined by " ·
    /// ".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufUebernahmepruefungBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung pruefung)
    {
        var punkte = string.Join(" · ", pruefung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Ziel} {punkt.Status}: {punkt.Befund}"));
        return new("Feldversuch-Startlauf-Übernahmeprüfung", pruefung.Status, pruefung.Kurzfassung, $"{pruefung.Pruefzeile} · Prüfpunkte: {punkte}", pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Builds the second stage: four tasks whose status all comes from the check. If the check is
    /// ready, every task is "OK"; if not, every task is "Sperre", so the blocking count is always 0
    /// or 4.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag ErzeugeFeldversuchStartlaufUebernahmeauftrag(FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung pruefung, DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufUebernahmeaufgabe Aufgabe(int nummer, string aufgabe, string ziel, string status, string arbeitsregel, string pflichtnachweis, string naechsteAktion) => new(nummer, aufgabe, ziel, status, arbeitsregel, pflichtnachweis, naechsteAktion, IstSperre(status));
        // Requires both the check's ready flag and a status that IstSperre accepts, so a ready
        // flag alone cannot release the tasks.
        var pruefungBereit = pruefung.PruefungBereit && !IstSperre(pruefung.Status);
        var punktStatus = pruefungBereit ? "OK" : "Sperre";
        // When the check is blocked, every task carries the check's next action, which passes the
        // original reason forward unchanged.
        var aktion = pruefungBereit ? "Aufgabe ausführen, Nachweis speichern und zum nächsten Ziel wechseln." : pruefung.NaechsteAktion;
        var aufgaben = new[]
        {
            Aufgabe(1, "Feldtestbericht aktualisieren", "Feldtestbericht", punktStatus, "Startlauf-Übernahmeprüfung als eigenen Berichtabschnitt übernehmen und die Startlaufwerte nicht umformulieren.", "Bericht enthält Übernahmehilfe, Übernahmeprüfung, UTC-Zeitpunkt und nächsten Schritt.", aktion),
            Aufgabe(2, "Mehrstationsfall befüllen", "Mehrstationsfall", punktStatus, "Passenden Mehrstationsfall öffnen und Beobachtung, Nachweis, Abweichung sowie Erfolg mit den Startlaufwerten füllen.", "Mehrstationsfall nennt Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Vor-TX-FB1-Beleg.", aktion),
            Aufgabe(3, "Nachversuch-Auswertung nachführen", "Nachversuch-Auswertung", punktStatus, "ACK/NACK, Route/Hop, Gegenstation, Vor-TX-FB1-Beleg und Abweichung in die Nachversuchlage übernehmen.", "Nachversuch-Auswertung entscheidet bestanden, offen oder nachzuarbeiten.", aktion),
            Aufgabe(4, "Exportpaket erneuern", "Exportübersicht", punktStatus, "Nach Bericht, Mehrstationsfall und Nachversuch Exportübersicht, Bedienungsanleitung und Downloadordner erneut prüfen.", "Export enthält vollen Startlauf-Nachweis und sichtbarer Downloadordner bleibt auf die neueste Version beschränkt.", aktion)
        };
        var blockierende = aufgaben.Count(aufgabe => aufgabe.Blockierend);
        var status = blockierende == 0 ? "OK" : "Sperre";
        // On a block, the next step comes from the check, and the check may in turn have taken it
        // from the helper. This is how one failing point's action reaches the end of the chain.
        var naechsterSchritt = status == "OK" ? "Übernahmeauftrag abarbeiten, Feldtestbericht speichern und Exportpaket neu erzeugen." : pruefung.NaechsteAktion;
        var zusammenfassung = string.Join(", ", aufgaben.Select(aufgabe => aufgabe.Aufgabe));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The task line embeds the full check line, and the check line embeds the helper's
        // handover line, so each line holds all earlier ones.
        var auftragszeile = $"{zeit} · Startlauf-Übernahmeauftrag · Aufgaben: {zusammenfassung} · Grundlage: {pruefung.Pruefzeile} · Nächster Schritt: {naechsterSchritt}";
        return new(erstelltAm, status, status == "OK", aufgaben.Length, blockierende, $"Feldversuch-Startlauf-Übernahmeauftrag: {aufgaben.Length - blockierende}/{aufgaben.Length} Aufgaben bereit, {blockierende} blockierend.", auftragszeile, naechsterSchritt, aufgaben);
    }

    /// <summary>
    /// Flattens the order into a report section. Each task shows its evidence text rather than its
    /// working rule, and the number is padded to two digits.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufUebernahmeauftragBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag auftrag)
    {
        var aufgaben = string.Join(" · ", auftrag.Aufgaben.Select(aufgabe => $"{aufgabe.Nummer:00} {aufgabe.Aufgabe} {aufgabe.Status}: {aufgabe.Pflichtnachweis}"));
        return new("Feldversuch-Startlauf-Übernahmeauftrag", auftrag.Status, auftrag.Kurzfassung, $"{auftrag.Auftragszeile} · Aufgaben: {aufgaben}", auftrag.NaechsteAktion);
    }

    /// <summary>
    /// Builds the third stage: five feedback points that all share one status taken from the order.
    /// The result is all "OK" with zero blocking, or all "Sperre" with five blocking.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung ErzeugeFeldversuchStartlaufUebernahmerueckmeldung(FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag auftrag, DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldepunkt Punkt(int nummer, string bereich, string status, string rueckmelderegel, string pflichtnachweis, string naechsteAktion) => new(nummer, bereich, status, rueckmelderegel, pflichtnachweis, naechsteAktion, IstSperre(status));
        // Uses the same double gate as the order stage: the previous stage's ready flag and its
        // status must both pass.
        var auftragBereit = auftrag.AuftragBereit && !IstSperre(auftrag.Status);
        var status = auftragBereit ? "OK" : "Sperre";
        var aktion = auftragBereit ? "Nach Ausführung mit echtem Zeitpunkt, Bediener und Speicherort bestätigen." : auftrag.NaechsteAktion;
        var punkte = new[]
        {
            Punkt(1, "Feldtestbericht", status, "Berichtabschnitt zur Startlauf-Übernahme übernehmen und nach dem Speichern als erledigt markieren.", "Bericht enthält Übernahmehilfe, Übernahmeprüfung, Übernahmeauftrag und diese Rückmeldezeile.", aktion),
            Punkt(2, "Mehrstationsfall", status, "Befüllten Mehrstationsfall gegen Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Vor-TX-FB1-Beleg zurücklesen.", "Mehrstationsfall ist gespeichert und enthält keine Platzhalterwerte.", aktion),
            Punkt(3, "Nachversuch-Auswertung", status, "Nachversuchlage nach der Übernahme auf bestanden, offen oder nachzuarbeiten festlegen.", "Nachversuch-Auswertung nennt Entscheidung, Abweichung und nächste Aktion.", aktion),
            Punkt(4, "Exportpaket", status, "Exportübersicht und Bedienungsanleitung neu erzeugen und den sichtbaren Downloadordner prüfen.", "Downloadkontrolle zeigt aktuelle EXE/PDF, Latest-Aliase und keine .sha256-Dateien.", aktion),
            Punkt(5, "Testleitung", status, "Rückmeldung an die Testleitung mit UTC-Zeit, Bediener, erfüllten Aufgaben und offener Nacharbeit abgeben.", "Testleitung kann anhand einer Zeile entscheiden, ob der nächste Feldlauf starten darf.", aktion)
        };
        var blockierende = punkte.Count(punkt => punkt.Blockierend);
        var gesamtstatus = blockierende == 0 ? "OK" : "Sperre";
        // A blocked feedback passes on the order's next action, which itself may come from the
        // check. A block found early therefore keeps its wording through every stage.
        var naechsterSchritt = gesamtstatus == "OK" ? "Übernahme ausführen, Rückmeldezeile nach dem Speichern bestätigen und danach den nächsten Feldlauf vorbereiten." : auftrag.NaechsteAktion;
        var zusammenfassung = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The feedback line nests the order line and, through it, the check and helper lines.
        var rueckmeldezeile = $"{zeit} · Startlauf-Übernahmerückmeldung · Punkte: {zusammenfassung} · Grundlage: {auftrag.Auftragszeile} · Nächster Schritt: {naechsterSchritt}";
        return new(erstelltAm, gesamtstatus, gesamtstatus == "OK", punkte.Length, blockierende, $"Feldversuch-Startlauf-Übernahmerückmeldung: {punkte.Length - blockierende}/{punkte.Length} Rückmeldepunkte bereit, {blockierende} blockierend.", rueckmeldezeile, naechsterSchritt, punkte);
    }

    /// <summary>
    /// Flattens the feedback into a report section. Each point is listed with its evidence text,
    /// and the heading is "Rückmeldepunkte".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufUebernahmerueckmeldungBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung rueckmeldung)
    {
        var punkte = string.Join(" · ", rueckmeldung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));
        return new("Feldversuch-Startlauf-Übernahmerückmeldung", rueckmeldung.Status, rueckmeldung.Kurzfassung, $"{rueckmeldung.Rueckmeldezeile} · Rückmeldepunkte: {punkte}", rueckmeldung.NaechsteAktion);
    }

    /// <summary>
    /// Builds the last stage: five release points that share one status taken from the feedback. It
    /// adds a decision text that the earlier stages do not have.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe ErzeugeFeldversuchStartlaufFolgefreigabe(FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung rueckmeldung, DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgefreigabepunkt Punkt(int nummer, string bereich, string status, string entscheidung, string pflichtnachweis, string naechsteAktion) => new(nummer, bereich, status, entscheidung, pflichtnachweis, naechsteAktion, IstSperre(status));
        // Uses the same double gate as before, here on the feedback's ready flag and status.
        var rueckmeldungBereit = rueckmeldung.RueckmeldungBereit && !IstSperre(rueckmeldung.Status);
        var status = rueckmeldungBereit ? "OK" : "Sperre";
        var aktion = rueckmeldungBereit ? "Freigabepunkt mit der Testleitung prüfen und nächste Feldlauf-Unterlage vorbereiten." : rueckmeldung.NaechsteAktion;
        var punkte = new[]
        {
            Punkt(1, "Berichtlage", status, "Bericht- und Rückmeldeabschnitte sind als Grundlage für den nächsten Lauf vorhanden.", "Feldtestbericht enthält Startlauf-Übernahmerückmeldung und nennt offene Nacharbeit.", aktion),
            Punkt(2, "Funkdatenlage", status, "Mehrstationsfall und Nachversuch-Auswertung sind nachvollziehbar zurückgeführt.", "Paket-ID, ACK/NACK, Route/Hop, Gegenstation und Vor-TX-FB1-Beleg sind wiederauffindbar.", aktion),
            Punkt(3, "Exportlage", status, "Exportpaket und Downloadkontrolle sind nach der Übernahme erneut erzeugt oder als nächster Pflichtschritt markiert.", "Downloadordner zeigt nur aktuelle Dateien, Latest-Aliase und keine .sha256-Dateien.", aktion),
            Punkt(4, "Nacharbeitslage", status, "Offene Abweichungen sind entweder erledigt, bewusst akzeptiert oder als Sperre für den nächsten Lauf benannt.", "Nachversuch-Auswertung enthält Entscheidung bestanden, offen oder nachzuarbeiten.", aktion),
            Punkt(5, "Testleitung", status, "Die Testleitung kann den nächsten Feldlauf vorbereiten, aber erst nach echter Bestätigung starten.", "Freigabezeile enthält UTC-Zeit, Grundlage, Folgeentscheidung und nächsten Schritt.", aktion)
        };
        var blockierende = punkte.Count(punkt => punkt.Blockierend);
        var gesamtstatus = blockierende == 0 ? "OK" : "Sperre";
        // A blocked release repeats the feedback's next action. The "OK" text allows preparing the
        // next run but keeps its start tied to a confirmed release.
        var naechsterSchritt = gesamtstatus == "OK" ? "Nächsten Feldlauf vorbereiten, Start aber erst nach bestätigter Testleitungsfreigabe ausführen." : rueckmeldung.NaechsteAktion;
        // The decision follows only the overall status: "Folgelauf vorbereitbar" when nothing
        // blocks, otherwise "Folgelauf gesperrt".
        var entscheidung = gesamtstatus == "OK" ? "Folgelauf vorbereitbar" : "Folgelauf gesperrt";
        var zusammenfassung = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // Unlike the earlier lines, this one places the decision before the list of points, and it
        // nests the full feedback line as its Grundlage.
        var freigabezeile = $"{zeit} · Startlauf-Folgefreigabe · Entscheidung: {entscheidung} · Prüfpunkte: {zusammenfassung} · Grundlage: {rueckmeldung.Rueckmeldezeile} · Nächster Schritt: {naechsterSchritt}";
        return new(erstelltAm, gesamtstatus, gesamtstatus == "OK", punkte.Length, blockierende, $"Feldversuch-Startlauf-Folgefreigabe: {punkte.Length - blockierende}/{punkte.Length} Freigabepunkte bereit, {blockierende} blockierend.", freigabezeile, naechsterSchritt, punkte);
    }

    /// <summary>
    /// Flattens the release into a report section in the same form as the feedback section, under
    /// the heading "Freigabepunkte".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgefreigabeBerichtAbschnitt(FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe freigabe)
    {
        var punkte = string.Join(" · ", freigabe.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));
        return new("Feldversuch-Startlauf-Folgefreigabe", freigabe.Status, freigabe.Kurzfassung, $"{freigabe.Freigabezeile} · Freigabepunkte: {punkte}", freigabe.NaechsteAktion);
    }
}
