/*
 * Builds three successive checks for carrying a live field-run result into a multi-station case,
 * and a report section for each. The save check weighs the live takeover, the open target case,
 * the current entry and the start release. The closing comparison then takes that save check
 * together with the stored result. The follow-up order takes the closing comparison and turns its
 * open points into prioritised tasks. Each check builds a fixed array of numbered points, counts
 * open and blocking points from it and takes the next action from the first relevant point.
 */
namespace Funkbruecke.Core.Kern;

using System.Linq;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Decides whether the current multi-station entry may be saved from the live takeover. Six
    /// conditions each become one numbered point. The five entry conditions together make the entry
    /// save-ready, and the start release on top makes it directly savable. Point order matters,
    /// because the next action comes from the first blocking point in this order.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung ErzeugeFolgebelegFeldlaufLiveSpeicherpruefung(
        FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme,
        FunkbrueckeMehrstationsFeldtestfall? zielFall,
        FunkbrueckeMehrstationsFeldtestErgebnis? aktuellesErgebnis,
        FunkbrueckeBetaFeldversuchsStartfreigabe startfreigabe)
    {
        // Local factory for a check point. The blocking flag passed in is widened by IstSperre on
        // the status, so a status that IstSperre flags blocks the point even when the condition
        // argument is false.
        FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt Punkt(int nummer, string bereich, string status, string befund, string erwartung, string naechsteAktion, bool blockierend)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt(
                nummer,
                bereich,
                status,
                befund,
                erwartung,
                naechsteAktion,
                blockierend || IstSperre(status));
        }

        // The draft may be null; the usability test below checks it before it counts as a source.
        var entwurf = uebernahme.ErgebnisEntwurf;
        // The target fits only when a case is open and its number equals the takeover's case
        // number. A null case makes this false instead of throwing.
        var zielPasst = zielFall is not null && uebernahme.MehrstationsFallNummer == zielFall.Nummer;
        var zielbarAusgehend = uebernahme.KannFelderBefuellen && entwurf is not null;
        // Compares the draft with the entry currently shown; the outcome drives point 3 and save
        // readiness.
        var felderGeladen = SindErgebnisseGleich(entwurf!, aktuellesErgebnis);
        // The required-field check runs only with both a target case and a current result.
        // Otherwise it stays null and point 4 reports Sperre.
        var pflichtfelder = zielFall is not null && aktuellesErgebnis is not null
            ? FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(zielFall, aktuellesErgebnis)
            : null;
        // The placeholder check needs only the current result. A null here later counts as both
        // not OK and blocking.
        var platzhalter = aktuellesErgebnis is not null
            ? FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPlatzhalter(aktuellesErgebnis)
            : null;
        // Required fields pass only on the status text OK in any letter case, so a null check or
        // any other status fails.
        var pflichtfelderOk = string.Equals(pflichtfelder?.Status, "OK", StringComparison.OrdinalIgnoreCase);
        var platzhalterOk = platzhalter is not null && !platzhalter.Blockiert;
        // Start release is kept out of this value, which lets the summary below single out the
        // case where only the release is missing.
        var speicherbereit = zielPasst &&
                             zielbarAusgehend &&
                             felderGeladen &&
                             pflichtfelderOk &&
                             platzhalterOk;
        var direktSpeichern = speicherbereit && startfreigabe.StartFreigegeben;

        // Six points in fixed order: target case, takeover, field takeover, required fields,
        // placeholders, start release. Each blocking argument is the negation of that point's own
        // condition, so every failed condition blocks. Point 3 shows Warnung when the takeover is
        // usable but the shown fields differ or are missing, yet it still blocks. Point 2 passes
        // on the takeover's own status when the takeover is usable, and the factory may still turn
        // that status blocking.
        FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefpunkt[] pruefpunkte =
        [
            Punkt(
                1,
                "Ziel-Mehrstationsfall",
                zielPasst ? "OK" : "Sperre",
                zielPasst ? $"Fall {zielFall!.Nummer:00}: {zielFall.Name}" : "Ziel-Fall ist nicht geöffnet oder nicht vorhanden.",
                "Die Live-Übernahme muss auf einen vorhandenen Mehrstationsfall zeigen.",
                zielPasst ? "Ziel-Fall bleibt ausgewählt." : "Passenden Mehrstationsfall öffnen oder Live-Rückführung neu erzeugen.",
                !zielPasst),
            Punkt(
                2,
                "Live-Übernahme",
                zielbarAusgehend ? uebernahme.Status : "Sperre",
                uebernahme.Kurzfassung,
                "Die Live-Übernahme muss befüllbare Beobachtung, Nachweis, Abweichung und Erfolgsmarkierung liefern.",
                zielbarAusgehend ? "Live-Übernahme ist als Eingabequelle verwendbar." : uebernahme.NaechsteAktion,
                !zielbarAusgehend),
            Punkt(
                3,
                "Feldübernahme",
                felderGeladen ? "OK" : zielbarAusgehend ? "Warnung" : "Sperre",
                felderGeladen
                    ? "Aktuelle Mehrstationsfelder entsprechen dem Live-Entwurf."
                    : aktuellesErgebnis is null
                        ? "Noch kein aktuelles Mehrstations-Ergebnis in der Erfassung."
                        : "Aktuelle Mehrstationsfelder weichen vom Live-Entwurf ab.",
                "Die sichtbare Mehrstations-Erfassung muss den Live-Entwurf enthalten.",
                felderGeladen ? "Pflichtfeldprüfung ansehen." : "Live-Rückführung übernehmen, bevor gespeichert wird.",
                !felderGeladen),
            Punkt(
                4,
                "Pflichtfeldprüfung",
                pflichtfelder?.Status ?? "Sperre",
                pflichtfelder?.Kurzfassung ?? "Pflichtfeldprüfung nicht möglich.",
                "Alle fallabhängigen Pflichtfelder müssen erfüllt sein.",
                pflichtfelder?.NaechsteAktion ?? "Ziel-Fall und aktuelle Erfassung prüfen.",
                !pflichtfelderOk),
            Punkt(
                5,
                "Platzhalterprüfung",
                platzhalter?.Status ?? "Sperre",
                platzhalter?.Kurzfassung ?? "Platzhalterprüfung nicht möglich.",
                "Übernommene Vorlagen dürfen nicht als echte Funkwerte gespeichert werden.",
                platzhalter?.NaechsteAktion ?? "Aktuelle Erfassung prüfen.",
                platzhalter is null || platzhalter.Blockiert),
            Punkt(
                6,
                "Startfreigabe",
                startfreigabe.StartFreigegeben ? "OK" : "Sperre",
                startfreigabe.Kurzfassung,
                "Die Feldversuchs-Startfreigabe muss bestätigt sein, bevor ein Ergebnis dauerhaft gespeichert wird.",
                startfreigabe.StartFreigegeben ? "Ergebnis darf dauerhaft gespeichert werden." : startfreigabe.NaechsteAktion,
                !startfreigabe.StartFreigegeben)
        ];

        // Open counts every point whose status is not OK, warnings included. Blocking is counted
        // separately, so a usable takeover with status Warnung adds an open point without adding a
        // blocking one.
        var offenePunkte = pruefpunkte.Count(punkt => !string.Equals(punkt.Status, "OK", StringComparison.OrdinalIgnoreCase));
        var blockierendePunkte = pruefpunkte.Count(punkt => punkt.Blockierend);
        // Status is OK only when direct saving is allowed. Otherwise any blocking point makes it
        // Sperre, and Warnung covers the case with no blocking points.
        var status = direktSpeichern ? "OK" : blockierendePunkte > 0 ? "Sperre" : "Warnung";
        // Three summaries: directly savable, save-ready with only the start release missing, or
        // the open and blocking counts.
        var kurzfassung = direktSpeichern
            ? $"Feldlauf-Live-Speicherprüfung: {uebernahme.ZielMehrstationsfall}, Paket {uebernahme.PaketId}, direkt speicherbar."
            : speicherbereit
                ? $"Feldlauf-Live-Speicherprüfung: {uebernahme.ZielMehrstationsfall}, Pflichtfelder grün, Startfreigabe fehlt noch."
                : $"Feldlauf-Live-Speicherprüfung: {uebernahme.ZielMehrstationsfall}, {offenePunkte} offene Punkt(e), {blockierendePunkte} blockierend.";
        // The next action falls back in this order: first blocking point in check order, then
        // first non-OK point, then a generic rerun hint. Example: with both target case and
        // release missing, point 1's action wins because point 1 comes first.
        var naechsteAktion = direktSpeichern
            ? "Live-Ergebnis dauerhaft speichern und danach Exportpaket prüfen."
            : pruefpunkte.FirstOrDefault(punkt => punkt.Blockierend)?.NaechsteAktion ??
              pruefpunkte.FirstOrDefault(punkt => !string.Equals(punkt.Status, "OK", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion ??
              "Speicherprüfung erneut ausführen.";

        // Case number, target text and package id are copied from the takeover, not from the
        // target case.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung(
            status,
            speicherbereit,
            direktSpeichern,
            pruefpunkte.Length,
            offenePunkte,
            blockierendePunkte,
            uebernahme.MehrstationsFallNummer,
            uebernahme.ZielMehrstationsfall,
            uebernahme.PaketId,
            kurzfassung,
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Renders the save check as a report section.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveSpeicherpruefungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung pruefung)
    {
        // Each point becomes "<two-digit number> <area> <status>: <finding>", and points are
        // joined with a middle dot. For example, point 4 with status OK appears as "04
        // Pflichtfeldprüfung OK: …".
        var inhalt = string.Join(" · ", pruefung.Pruefpunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}"));

        // The detail line leads with target case and package id before the joined points. Status,
        // summary and next action are taken unchanged from the check.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Speicherprüfung",
            pruefung.Status,
            pruefung.Kurzfassung,
            $"{pruefung.ZielMehrstationsfall} · Paket {pruefung.PaketId} · {inhalt}",
            pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Compares a result already stored with the live takeover after saving. The earlier save check
    /// is taken as given rather than rerun. The stored result is read for case number, field
    /// equality with the draft, the package id in its texts and the success flag. Each condition
    /// here yields OK or Sperre, and the outcome is OK exactly when no point blocks.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich ErzeugeFolgebelegFeldlaufLiveAbschlussabgleich(
        FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme,
        FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung speicherpruefung,
        FunkbrueckeMehrstationsFeldtestErgebnis? gespeichertesErgebnis)
    {
        // Case-insensitive substring test. An empty or whitespace value never counts as contained,
        // so a blank package id cannot pass point 5.
        bool TextEnthaelt(string text, string wert) => !string.IsNullOrWhiteSpace(wert) && text.Contains(wert, StringComparison.OrdinalIgnoreCase);

        // Same IstSperre widening of the blocking flag as in the save check, with an extra
        // evidence text per point.
        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string befund,
            string erwartung,
            string nachweis,
            string naechsteAktion,
            bool blockierend)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt(
                nummer,
                bereich,
                status,
                befund,
                erwartung,
                nachweis,
                naechsteAktion,
                blockierend || IstSperre(status));
        }

        // The draft is read again here, and point 4's evidence text handles a null draft.
        var entwurf = uebernahme.ErgebnisEntwurf;
        // Requires both direct-save permission and zero blocking points from the save check, so a
        // check object with disagreeing flags still fails here.
        var speicherbereit = speicherpruefung.KannDirektSpeichern && speicherpruefung.BlockierendePunkte == 0;
        var gespeichert = gespeichertesErgebnis is not null;
        // With nothing stored this is false, and the null-forgiving access is never reached
        // because of the short-circuit.
        var mehrstationspasst = gespeichert && uebernahme.MehrstationsFallNummer == gespeichertesErgebnis!.FallNummer;
        // Field equality between draft and stored result decides point 4.
        var feldlaufspaltenPassen = SindGespeicherteErgebnisseGleich(entwurf!, gespeichertesErgebnis);
        // Observation, evidence and deviation are joined with spaces into one search text; with
        // nothing stored the text is empty.
        var nachweisText = gespeichertesErgebnis is null
            ? ""
            : $"{gespeichertesErgebnis.Beobachtung} {gespeichertesErgebnis.Nachweis} {gespeichertesErgebnis.Abweichung}";
        // Example: package id "ab12" is found in the evidence text "ACK AB12 Hop 2", since the
        // search ignores letter case.
        var paketnachweisOk = gespeichert && TextEnthaelt(nachweisText, uebernahme.PaketId);
        // Comparing with true makes a missing stored result read as not successful rather than
        // throwing.
        var erfolgOk = gespeichertesErgebnis?.ErfolgBestaetigt == true;

        // Six points in fixed order, each with status OK or Sperre; blocking follows the failed
        // condition. The evidence column records what was looked at, such as the save check's
        // flags or the draft's case number and success flag.
        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlusspruefpunkt[] pruefpunkte =
        [
            Punkt(
                1,
                "Speicherprüfung",
                speicherbereit ? "OK" : "Sperre",
                speicherpruefung.Kurzfassung,
                "Die Live-Speicherprüfung muss direkte Speicherung erlaubt haben.",
                $"Speicherbereit {(speicherpruefung.Speicherbereit ? "ja" : "nein")}, direkt speichern {(speicherpruefung.KannDirektSpeichern ? "ja" : "nein")}.",
                speicherbereit ? "Gespeichertes Ergebnis gegenprüfen." : speicherpruefung.NaechsteAktion,
                !speicherbereit),
            Punkt(
                2,
                "Gespeichertes Ergebnis",
                gespeichert ? "OK" : "Sperre",
                gespeichert ? $"Fall {gespeichertesErgebnis!.FallNummer:00} ist im lokalen Mehrstationsspeicher vorhanden." : "Kein gespeichertes Mehrstations-Ergebnis für den Live-Ziel-Fall gefunden.",
                "Nach `Live-Ergebnis speichern` muss der Ziel-Fall im lokalen Mehrstationsspeicher liegen.",
                gespeichert ? "Lokaler Mehrstationsspeicher enthält einen Eintrag." : "Kein Speicherbeleg vorhanden.",
                gespeichert ? "Ziel-Fall vergleichen." : "Live-Ergebnis speichern und Abschlussabgleich erneut ausführen.",
                !gespeichert),
            Punkt(
                3,
                "Ziel-Fall",
                mehrstationspasst ? "OK" : "Sperre",
                mehrstationspasst ? $"Gespeicherter Fall {gespeichertesErgebnis!.FallNummer:00} entspricht {uebernahme.ZielMehrstationsfall}." : "Gespeicherter Fall fehlt oder passt nicht zum Live-Ziel.",
                "Gespeicherter Fall und Live-Ziel-Fall müssen identisch sein.",
                $"Live-Ziel: {uebernahme.ZielMehrstationsfall}.",
                mehrstationspasst ? "Feldinhalt vergleichen." : "Passenden Ziel-Fall öffnen und Live-Ergebnis erneut speichern.",
                !mehrstationspasst),
            Punkt(
                4,
                "Feldinhalt",
                feldlaufspaltenPassen ? "OK" : "Sperre",
                feldlaufspaltenPassen
                    ? "Gespeicherte Beobachtung, Nachweis, Abweichung und Erfolgsmarkierung entsprechen dem Live-Entwurf."
                    : "Gespeicherte Felder weichen vom Live-Entwurf ab.",
                "Das gespeicherte Mehrstations-Ergebnis muss exakt dem freigegebenen Live-Entwurf entsprechen.",
                entwurf is null
                    ? "Kein Live-Entwurf vorhanden."
                    : $"Entwurf Fall {entwurf.FallNummer:00}: Erfolg {(entwurf.ErfolgBestaetigt ? "bestätigt" : "offen")}.",
                feldlaufspaltenPassen ? "Paketnachweis prüfen." : "Live-Rückführung erneut übernehmen und danach speichern.",
                !feldlaufspaltenPassen),
            Punkt(
                5,
                "Paketnachweis",
                paketnachweisOk ? "OK" : "Sperre",
                paketnachweisOk ? $"Paket {uebernahme.PaketId} ist im gespeicherten Ergebnis belegbar." : $"Paket {uebernahme.PaketId} fehlt im gespeicherten Ergebnis.",
                "Paket-ID aus dem Feldlauf muss im gespeicherten Nachweis wiederzufinden sein.",
                gespeichert ? "Beobachtung/Nachweis/Abweichung wurden durchsucht." : "Kein gespeicherter Text vorhanden.",
                paketnachweisOk ? "Erfolgsmarkierung prüfen." : "Paket-ID, ACK/NACK, Route/Hop und Archivnachweis im Ergebnis ergänzen.",
                !paketnachweisOk),
            Punkt(
                6,
                "Erfolgsmarkierung",
                erfolgOk ? "OK" : "Sperre",
                erfolgOk ? "Gespeicherter Ziel-Fall ist als erfolgreicher Feldlauf markiert." : "Gespeicherter Ziel-Fall ist noch nicht als erfolgreicher Feldlauf markiert.",
                "Nach vollständiger Live-Rückführung muss die Erfolgsmarkierung gesetzt sein.",
                gespeichert ? "ErfolgBestaetigt wurde gelesen." : "Kein gespeichertes Ergebnis vorhanden.",
                erfolgOk ? "Exportpaket direkt danach sichern." : "Erfolgsmarkierung nur nach vollständigem ACK/NACK-, Route- und Archivnachweis setzen.",
                !erfolgOk)
        ];

        // Open and blocking are counted in the same way as in the save check.
        var offenePunkte = pruefpunkte.Count(punkt => !string.Equals(punkt.Status, "OK", StringComparison.OrdinalIgnoreCase));
        var blockierendePunkte = pruefpunkte.Count(punkt => punkt.Blockierend);
        // Readiness depends only on blocking points; non-blocking open points would not hold back
        // the closing.
        var abschlussBereit = blockierendePunkte == 0;
        var status = abschlussBereit ? "OK" : "Sperre";
        var kurzfassung = abschlussBereit
            ? $"Feldlauf-Live-Abschlussabgleich: {uebernahme.ZielMehrstationsfall}, Paket {uebernahme.PaketId}, gespeicherter Nachweis passt."
            : $"Feldlauf-Live-Abschlussabgleich: {uebernahme.ZielMehrstationsfall}, {offenePunkte} offene Punkt(e), {blockierendePunkte} blockierend.";
        // When not ready, at least one point blocks, so First always finds one. The action comes
        // from the earliest blocking point in check order.
        var naechsteAktion = abschlussBereit
            ? "Exportpaket sichern, Downloadordner kontrollieren und echten Feldlauf auswerten."
            : pruefpunkte.First(punkt => punkt.Blockierend).NaechsteAktion;

        // Alongside readiness, the record carries whether a stored result existed at all.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich(
            status,
            abschlussBereit,
            gespeichert,
            pruefpunkte.Length,
            offenePunkte,
            blockierendePunkte,
            uebernahme.MehrstationsFallNummer,
            uebernahme.ZielMehrstationsfall,
            uebernahme.PaketId,
            kurzfassung,
            naechsteAktion,
            pruefpunkte);
    }

    /// <summary>
    /// Renders the closing comparison as a report section, in the same shape as the save check's
    /// section.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveAbschlussabgleichBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich abgleich)
    {
        var inhalt = string.Join(" · ", abgleich.Pruefpunkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Abschlussabgleich",
            abgleich.Status,
            abgleich.Kurzfassung,
            $"{abgleich.ZielMehrstationsfall} · Paket {abgleich.PaketId} · {inhalt}",
            abgleich.NaechsteAktion);
    }

    /// <summary>
    /// Turns the closing comparison into follow-up tasks. A green comparison yields one fixed
    /// closing task with zero open and blocking counts. Otherwise every non-OK point becomes a
    /// task, with blocking ones first.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag ErzeugeFolgebelegFeldlaufLiveNachversuchauftrag(
        FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich abgleich)
    {
        // Only AbschlussBereit decides that no follow-up is needed; the point list is not
        // consulted on this path.
        if (abgleich.AbschlussBereit)
        {
            // A single OK task with the closing priority label and no blocking flag, naming the
            // closing comparison as its source.
            FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt[] keinNachversuch =
            [
                ErstelleLiveNachversuchpunkt(
                    1,
                    "Feldlauf abschließen",
                    "OK",
                    "Der Live-Abschlussabgleich ist grün; kein Nachversuch aus diesem Paket nötig.",
                    "Feldlauf-Live-Abschlussabgleich",
                    "Abschlussbeleg, Feldtestbericht und Exportpaket sichern.",
                    "Exportpaket sichern, Downloadordner kontrollieren und echten Feldlauf auswerten.",
                    "P4 Abschluss",
                    false)
            ];

            return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag(
                "OK",
                false,
                true,
                keinNachversuch.Length,
                0,
                0,
                abgleich.MehrstationsFallNummer,
                abgleich.ZielMehrstationsfall,
                abgleich.PaketId,
                $"Live-Nachversuchauftrag: {abgleich.ZielMehrstationsfall}, Paket {abgleich.PaketId}, kein Nachversuch nötig.",
                "Exportpaket sichern, Downloadordner kontrollieren und echten Feldlauf auswerten.",
                keinNachversuch);
        }

        // Keeps non-OK points and orders blocking ones before the rest, by original number within
        // each group, then renumbers from 1 via the Select index. Two helper lookups map each area
        // to a task title and an evidence goal. Example: if points 2 and 5 block and point 6 is
        // open without blocking, tasks 1 and 2 become P1 blockierend and task 3 becomes P2 offen.
        var punkte = abgleich.Pruefpunkte
            .Where(punkt => !string.Equals(punkt.Status, "OK", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(punkt => punkt.Blockierend)
            .ThenBy(punkt => punkt.Nummer)
            .Select((punkt, index) => ErstelleLiveNachversuchpunkt(
                index + 1,
                NaechsteAktionFuerAbschlussBereich(punkt.Bereich),
                punkt.Blockierend ? "Sperre" : "Warnung",
                punkt.Befund,
                punkt.Bereich,
                NachweiszielFuerAbschlussBereich(punkt.Bereich),
                punkt.NaechsteAktion,
                punkt.Blockierend ? "P1 blockierend" : "P2 offen",
                punkt.Blockierend))
            .ToArray();

        // Status is Sperre with any blocking task, else Warnung. With no non-OK points the task
        // list is empty and the status is Warnung.
        var blockierendePunkte = punkte.Count(punkt => punkt.Blockierend);
        var status = blockierendePunkte > 0 ? "Sperre" : "Warnung";
        // The next action is the first task's, which is the lowest-numbered blocking task when any
        // exists. An empty task list falls back to the comparison's own next action.
        var naechsteAktion = punkte.FirstOrDefault()?.NaechsteAktion ?? abgleich.NaechsteAktion;

        // The open count equals the task count here, since every task came from a non-OK point.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag(
            status,
            true,
            false,
            punkte.Length,
            punkte.Length,
            blockierendePunkte,
            abgleich.MehrstationsFallNummer,
            abgleich.ZielMehrstationsfall,
            abgleich.PaketId,
            $"Live-Nachversuchauftrag: {abgleich.ZielMehrstationsfall}, Paket {abgleich.PaketId}, {punkte.Length} Aufgabe(n), {blockierendePunkte} blockierend.",
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Renders the follow-up order as a report section.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveNachversuchauftragBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag auftrag)
    {
        // Each task line adds priority and target before status and reason, for example "01 P1
        // blockierend <target> Sperre: <reason>".
        var inhalt = string.Join(" · ", auftrag.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Prioritaet} {punkt.Ziel} {punkt.Status}: {punkt.Grund}"));

        // The detail line states whether a follow-up is needed, read from the order's
        // NachversuchNoetig flag.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Nachversuchauftrag",
            auftrag.Status,
            auftrag.Kurzfassung,
            $"{auftrag.ZielMehrstationsfall} · Paket {auftrag.PaketId} · Nachversuch {(auftrag.NachversuchNoetig ? "nötig" : "nicht nötig")} · {inhalt}",
            auftrag.NaechsteAktion);
    }
}
