/*
 * Turns a live operating mask and its follow-up record into a chain of field-run records. The
 * chain runs from capture sheet to return into a multi-station test case, then to takeover into an
 * existing result, and each stage has a matching report section. Each stage feeds the next: the
 * capture sheet comes from the mask and follow-up record, the return reads the sheet's fields by
 * name, and the takeover reads the return's result draft. Every stage reduces its rows to
 * "Sperre", "Warnung" or "OK" (blocks ranking first), counts open and critical rows, and picks one
 * next action. Field names in the capture sheet double as lookup keys for the return stage.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Flattens the mask into a report section, appending one summary per mask field joined with "
    /// · ".
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveBedienmaskeBerichtAbschnitt(FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske maske)
    {
        // The "00" format pads each field number to two digits, so field 3 prints as "03".
        var feldkurzfassungen = string.Join(" · ", maske.Felder.Select(feld =>
            $"{feld.Nummer:00} {feld.Feld} {feld.Status}: {feld.Wert}, Hinweis {feld.Bedienhinweis}, Nachweis {feld.Nachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Bedienmaske",
            maske.Status,
            maske.Kurzfassung,
            $"Zielstation {maske.Zielstation} · Paket {maske.PaketId} · Sendefreigabe {maske.Sendefreigabe} · ACK/NACK {maske.AckNack} · Route {maske.Route} · {feldkurzfassungen}",
            maske.NaechsteAktion);
    }

    /// <summary>
    /// Builds the seven-row capture sheet from the mask and the follow-up record, deriving each
    /// row's status and target value from three flags: live block, follow-up secured and package ID
    /// valid.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen ErzeugeFolgebelegFeldlaufLiveErfassungsbogen(
        FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske maske,
        FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg nachlaufbeleg)
    {
        // Blank target values become "offen", and a row is critical exactly when IstSperre accepts
        // its status, so the critical count below depends only on the status strings chosen here.
        static FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsfeld Feld(
            int nummer,
            string feld,
            string status,
            string sollwert,
            string erfassungsanweisung,
            string pflichtnachweis,
            string textbaustein)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsfeld(
                Nummer: nummer,
                Feld: feld,
                Status: status,
                Sollwert: string.IsNullOrWhiteSpace(sollwert) ? "offen" : sollwert,
                Erfassungsanweisung: erfassungsanweisung,
                Pflichtnachweis: pflichtnachweis,
                Textbaustein: textbaustein,
                Kritisch: IstSperre(status));
        }

        // A send key that is not released blocks the live run even when the mask status itself
        // passes IstSperre's test.
        var liveSperre = IstSperre(maske.Status) || !maske.SendetasteFreigegeben;
        // A secured follow-up attempt counts only while the follow-up record's own status does not
        // pass IstSperre, so a blocked follow-up record falls back to the "enter after the run"
        // texts.
        var nachlaufGesichert = nachlaufbeleg.VersuchGesichert && !IstSperre(nachlaufbeleg.Status);
        var nachlaufBelegbar = nachlaufbeleg.NachlaufBelegbar && !IstSperre(nachlaufbeleg.Status);
        // Readiness needs no live block plus either a released send key or a record-ready
        // follow-up.
        var erfassungBereit = !liveSperre && (maske.SendetasteFreigegeben || nachlaufBelegbar);
        // Shared status for rows 3 to 7: a live block gives "Sperre", a secured follow-up "OK",
        // anything else "Warnung".
        var archivStatus = liveSperre ? "Sperre" : nachlaufGesichert ? "OK" : "Warnung";
        // A valid package ID gives "OK" even under a live block, so row 1 can pass while rows 2 to
        // 7 are blocked; only an invalid ID under a live block makes row 1 "Sperre".
        var paketStatus = IstGueltigePaketId(maske.PaketId) ? "OK" : liveSperre ? "Sperre" : "Warnung";
        // An invalid ID is replaced by an instruction text, which then also appears in the row's
        // text block as "Paket-ID " plus that instruction.
        var paketkuerzel = IstGueltigePaketId(maske.PaketId) ? maske.PaketId : "Paket-ID nach gültigem FB1-Rahmen eintragen";
        var ereignisStatus = liveSperre ? "Sperre" : "OK";
        // Under a live block the event target shows the mask's send-release text, so the reader
        // sees why sending is stopped.
        var ereignisSoll = liveSperre ? maske.Sendefreigabe : "TX-/RX-Ereignis gehört zum freigegebenen Live-Feldlauf.";
        // Rows 3 to 5 copy the mask's ACK/NACK, route and target station only once the follow-up
        // is secured; before that they carry what to enter after the run.
        var ackNachlaufSoll = nachlaufGesichert ? maske.AckNack : "ACK, NACK oder Timeout nach dem Lauf eintragen.";
        var routeSoll = nachlaufGesichert ? maske.Route : "Direktverbindung oder Mesh-Route/Hop nach dem Lauf eintragen.";
        var gegenstationSoll = nachlaufGesichert ? maske.Zielstation : "Gegenstation aus RX, ACK oder Ziel-Fall eintragen.";
        var nachweisSoll = nachlaufGesichert ? "Archiv- und Exportnachweis gesichert." : "Archivexport, Paketmonitor oder Screenshot nach dem Lauf eintragen.";
        var abschlussSoll = nachlaufGesichert ? "Nachlauf gesichert; Abschlussanlage darf geprüft werden." : "Nachlauf noch offen; Abschlussanlage bleibt Entwurf.";
        // The "Feld" names below are looked up by name in
        // ErzeugeFolgebelegFeldlaufLiveRueckfuehrung through WertFuerLiveErfassungsfeld and
        // FeldStatusFuerLiveErfassungsfeld, so renaming one here breaks that lookup.
        var felder = new[]
        {
            Feld(
                1,
                "Paket-ID",
                paketStatus,
                paketkuerzel,
                "Paket-ID exakt aus Sendebeleg oder empfangenem FB1-Rahmen übernehmen.",
                "Dieselbe Paket-ID muss in ACK/NACK, Route/Hop, Archiv und Bericht stehen.",
                "Paket-ID " + paketkuerzel),
            Feld(
                2,
                "TX-/RX-Ereignis",
                ereignisStatus,
                ereignisSoll,
                liveSperre ? "Nicht senden; Live-Bedienmaske zuerst entsperren." : "Zeitpunkt, Richtung und beteiligte Stationen direkt nach dem Ereignis notieren.",
                "Horchfenster, Sendefreigabe und tatsächliches TX-/RX-Ereignis müssen zusammenpassen.",
                liveSperre ? "TX gesperrt, kein Ereignis erfassen." : $"Ereignis für {maske.Zielstation}, Paket {maske.PaketId} erfasst."),
            Feld(
                3,
                "ACK/NACK",
                archivStatus,
                ackNachlaufSoll,
                nachlaufGesichert ? "ACK/NACK-Beleg unverändert sichern." : "ACK, NACK oder Timeout mit Paket-ID und Gegenstation eintragen.",
                "Ohne ACK/NACK oder Timeout ist der echte Lauf nicht vollständig bewertbar.",
                "ACK/NACK: " + ackNachlaufSoll),
            Feld(
                4,
                "Route/Hop",
                archivStatus,
                routeSoll,
                nachlaufGesichert ? "Route-/Hop-Beleg unverändert sichern." : "Direkt, nächster Hop oder vollständige Mesh-Route mit Paket-ID erfassen.",
                "Route/Hop muss zum Paket und zur Gegenstation passen.",
                "Route/Hop: " + routeSoll),
            Feld(
                5,
                "Gegenstation",
                archivStatus,
                gegenstationSoll,
                nachlaufGesichert ? "Gegenstationsangabe mit Ziel-Fall und Archiv abgleichen." : "Gegenstation aus Sendebeleg, ACK/NACK oder empfangenem Rahmen übernehmen.",
                "Die Gegenstation muss zum Ziel-Fall und zur Route passen.",
                "Gegenstation: " + gegenstationSoll),
            Feld(
                6,
                "Archivnachweis",
                archivStatus,
                nachweisSoll,
                nachlaufGesichert ? "Archiv- und Exportnachweis ablegen." : "Meldungsarchiv, Exportdatei oder Screenshot direkt nach dem Lauf sichern.",
                "Ohne Archivnachweis bleibt der Feldlauf nur beobachtet, nicht belegt.",
                "Archivnachweis: " + nachweisSoll),
            Feld(
                7,
                "Abschluss",
                archivStatus,
                abschlussSoll,
                nachlaufGesichert ? "Abschlussentscheidung, Nacharbeit und Abschlussprotokoll neu prüfen." : "Nachlaufwerte ergänzen, danach Abschlussentscheidung neu erzeugen.",
                "Abschluss erst final ablegen, wenn Nachlauf und Pflichtfelder belegt sind.",
                "Abschluss: " + abschlussSoll)
        };

        // Open rows are those whose status IstFreigabe rejects; critical rows are counted
        // separately, so a blocked row can count in both.
        var offeneFelder = felder.Count(feld => !IstFreigabe(feld.Status));
        var kritischeFelder = felder.Count(feld => feld.Kritisch);
        // Any critical row blocks the whole sheet; otherwise any open row makes it a warning.
        var erfassungsStatus = kritischeFelder > 0
            ? "Sperre"
            : offeneFelder > 0
                ? "Warnung"
                : "OK";
        // Complete only with an "OK" sheet and a secured follow-up, so an "OK" sheet whose
        // follow-up is not secured still stays incomplete.
        var belegbar = erfassungsStatus.Equals("OK", StringComparison.OrdinalIgnoreCase) && nachlaufGesichert;
        // Picks the first entry to make: critical rows come before others, then the lowest row
        // number. Example: no live block, valid ID, follow-up not secured gives rows 3 to 7
        // "Warnung", so if IstFreigabe rejects "Warnung" the ACK/NACK instruction of row 3 is
        // chosen.
        var ersteEingabe = felder
            .Where(feld => !IstFreigabe(feld.Status))
            .OrderByDescending(feld => feld.Kritisch)
            .ThenBy(feld => feld.Nummer)
            .Select(feld => feld.Feld + ": " + feld.Erfassungsanweisung)
            .FirstOrDefault() ?? "Alle Live-Erfassungsfelder sind belegt; Abschlussanlage prüfen.";
        // The text blocks of all seven rows, joined, become the target text block that the return
        // stage repeats inside its evidence text.
        var textbausteine = string.Join(" · ", felder.Select(feld => feld.Textbaustein));
        // A complete sheet is summarised first; otherwise a live block reports the critical count
        // and anything else reports the open count.
        var kurzfassung = belegbar
            ? $"Feldlauf-Live-Erfassungsbogen: Paket {maske.PaketId}, Ziel {maske.ZielMehrstationsfall}, alle {felder.Length} Felder belegt."
            : liveSperre
                ? $"Feldlauf-Live-Erfassungsbogen: TX gesperrt, {kritischeFelder} kritische Feld(er), keine Erfassung für neuen Lauf."
                : $"Feldlauf-Live-Erfassungsbogen: Paket {maske.PaketId}, {offeneFelder} offene Feld(er) nach TX/RX erfassen.";
        // Unlike the summary, the live block is checked first here, so a blocked run always says
        // not to send, before the complete and first-entry cases.
        var naechsteAktion = liveSperre
            ? "Nicht senden; Live-Bedienmaske entsperren und Erfassungsbogen danach neu erzeugen."
            : belegbar
                ? "Live-Erfassung in Ziel-Fall, Bericht und Export sichern."
                : ersteEingabe;

        return new FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen(
            Status: erfassungsStatus,
            ErfassungBereit: erfassungBereit,
            Vollstaendig: belegbar,
            AnzahlFelder: felder.Length,
            OffeneFelder: offeneFelder,
            KritischeFelder: kritischeFelder,
            ZielMehrstationsfall: maske.ZielMehrstationsfall,
            PaketId: maske.PaketId,
            Kurzfassung: kurzfassung,
            ErsteEingabe: ersteEingabe,
            ZielTextbaustein: textbausteine,
            NaechsteAktion: naechsteAktion,
            Felder: felder);
    }

    /// <summary>
    /// Flattens the capture sheet into a report section: the joined text blocks come first, then
    /// one summary per row with target value, entry instruction and required evidence.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveErfassungsbogenBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen bogen)
    {
        var feldkurzfassungen = string.Join(" · ", bogen.Felder.Select(feld =>
            $"{feld.Nummer:00} {feld.Feld} {feld.Status}: Soll {feld.Sollwert}, Eingabe {feld.Erfassungsanweisung}, Nachweis {feld.Pflichtnachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Erfassungsbogen",
            bogen.Status,
            bogen.Kurzfassung,
            bogen.ZielTextbaustein + " · " + feldkurzfassungen,
            bogen.NaechsteAktion);
    }

    /// <summary>
    /// Maps a capture sheet back onto a multi-station test case, builds a result draft and runs the
    /// case's required-field check on it, then rates six return points.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung ErzeugeFolgebelegFeldlaufLiveRueckfuehrung(
        FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen bogen,
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestfall> mehrstationsFaelle)
    {
        // The case number is parsed from the sheet's target case text; when none is parsed, or no
        // case in the list carries that number, the case stays null and the return is blocked.
        var fallNummer = ErmittleMehrstationsFallNummer(bogen.ZielMehrstationsfall);
        var fall = fallNummer is null
            ? null
            : mehrstationsFaelle.FirstOrDefault(kandidat => kandidat.Nummer == fallNummer.Value);

        // Same pattern as the capture-sheet helper: blank target value becomes "offen" and
        // criticality follows IstSperre on the status.
        static FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrungspunkt Punkt(
            int nummer,
            string zielFeld,
            string status,
            string quelle,
            string zielwert,
            string pruefregel,
            string uebernahmetext,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrungspunkt(
                nummer,
                zielFeld,
                status,
                quelle,
                string.IsNullOrWhiteSpace(zielwert) ? "offen" : zielwert,
                pruefregel,
                uebernahmetext,
                naechsteAktion,
                IstSperre(status));
        }

        var fallStatus = fall is null ? "Sperre" : "OK";
        var fallText = fall is null ? "Kein passender Mehrstationsfall gefunden." : $"Fall {fall.Nummer:00}: {fall.Name}";
        // Values are read from the sheet by row name, so they match the row names set in
        // ErzeugeFolgebelegFeldlaufLiveErfassungsbogen.
        var paketId = WertFuerLiveErfassungsfeld(bogen, "Paket-ID");
        var ereignis = WertFuerLiveErfassungsfeld(bogen, "TX-/RX-Ereignis");
        var ackNack = WertFuerLiveErfassungsfeld(bogen, "ACK/NACK");
        var route = WertFuerLiveErfassungsfeld(bogen, "Route/Hop");
        var gegenstation = WertFuerLiveErfassungsfeld(bogen, "Gegenstation");
        var archivnachweis = WertFuerLiveErfassungsfeld(bogen, "Archivnachweis");
        var abschluss = WertFuerLiveErfassungsfeld(bogen, "Abschluss");
        // The return treats the sheet as blocked if any row was critical or the sheet status
        // itself passes IstSperre.
        var liveSperre = bogen.KritischeFelder > 0 || IstSperre(bogen.Status);
        // Ready for return only with a known case, a ready sheet and no block.
        var rueckfuehrungBereit = fall is not null && bogen.ErfassungBereit && !liveSperre;
        var beobachtung = $"Live-Erfassung {bogen.ZielMehrstationsfall}: Paket-ID {paketId}; Ereignis {ereignis}; ACK/NACK {ackNack}; Route/Hop {route}; Gegenstation {gegenstation}; Codec FB1/Mesh.";
        var nachweis = $"Archivnachweis: {archivnachweis}; Pflichtnachweise aus Live-Erfassungsbogen: {bogen.ZielTextbaustein}; Abschluss: {abschluss}.";
        // The deviation text is neutral for a complete sheet, repeats the sheet summary under a
        // block, and otherwise names the sheet's first open entry.
        var abweichung = bogen.Vollstaendig
            ? "Keine Abweichung aus dem Live-Erfassungsbogen."
            : liveSperre
                ? "Sperre aus Live-Erfassungsbogen: " + bogen.Kurzfassung
                : "Offene Live-Erfassungsfelder: " + bogen.ErsteEingabe;
        // Success is confirmed in the draft only when the sheet is complete and the return is
        // ready, so a complete sheet without a matching case never confirms success.
        var erfolgBestaetigt = bogen.Vollstaendig && rueckfuehrungBereit;
        // The result draft, and with it the required-field check, exists only for a known case;
        // with no case both stay null and every check on the check's status below compares false.
        var ergebnisEntwurf = fall is null
            ? null
            : new FunkbrueckeMehrstationsFeldtestErgebnis(
                FallNummer: fall.Nummer,
                Beobachtung: beobachtung,
                Nachweis: nachweis,
                Abweichung: abweichung,
                ErfolgBestaetigt: erfolgBestaetigt);
        FunkbrueckeMehrstationsPflichtfeldPruefung? pflichtfeldpruefung = fall is not null && ergebnisEntwurf is not null
            ? FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPflichtfelder(fall, ergebnisEntwurf)
            : null;
        // With no case the required-field status is "Sperre"; otherwise "OK" needs both a complete
        // sheet and a passing required-field check, and a failing one falls to "Sperre" or
        // "Warnung" by the live block.
        var pflichtfeldStatus = fall is null
            ? "Sperre"
            : bogen.Vollstaendig && pflichtfeldpruefung?.Status == "OK"
                ? "OK"
                : liveSperre
                    ? "Sperre"
                    : "Warnung";
        // Storable needs readiness, a complete sheet and a passing required-field check together.
        var belegbar = rueckfuehrungBereit && bogen.Vollstaendig && pflichtfeldpruefung?.Status == "OK";

        // Point 2 is "Sperre" whenever the return is not ready, even without a live block, for
        // example with no matching case. Point 3 compares the archive row status to the exact
        // string "OK". Point 5 is "OK" exactly when the result is storable.
        var punkte = new[]
        {
            Punkt(
                1,
                "Mehrstationsfall",
                fallStatus,
                bogen.ZielMehrstationsfall,
                fallText,
                "Die Live-Erfassung muss einem vorhandenen Mehrstationsfall zugeordnet sein.",
                fallText,
                fall is null
                    ? "Ziel-Mehrstationsfall öffnen oder Startauftrag neu erzeugen."
                    : "Ziel-Fall ist bekannt; Beobachtung, Nachweis und Abweichung vorbereiten."),
            Punkt(
                2,
                "Beobachtung",
                rueckfuehrungBereit ? bogen.Vollstaendig ? "OK" : "Warnung" : "Sperre",
                "Live-Erfassungsbogen",
                beobachtung,
                "Beobachtung braucht Paket-ID, Ereignis, ACK/NACK, Route/Hop, Gegenstation und Codec.",
                beobachtung,
                bogen.Vollstaendig ? "Beobachtung in den Ziel-Fall übernehmen." : "Offene Live-Felder ergänzen, bevor die Beobachtung als abgeschlossen gilt."),
            Punkt(
                3,
                "Nachweis",
                rueckfuehrungBereit && FeldStatusFuerLiveErfassungsfeld(bogen, "Archivnachweis") == "OK" ? "OK" : liveSperre ? "Sperre" : "Warnung",
                "Archivnachweis",
                nachweis,
                "Nachweis muss Archiv, Paketmonitor, Screenshot, Ausgangskorb oder Bericht nennen.",
                nachweis,
                bogen.Vollstaendig ? "Nachweis in den Ziel-Fall übernehmen." : "Archiv- oder Paketmonitorbeleg nachtragen."),
            Punkt(
                4,
                "Abweichung",
                bogen.Vollstaendig ? "OK" : liveSperre ? "Sperre" : "Warnung",
                "Live-Erfassungsstatus",
                abweichung,
                "Abweichung bleibt neutral, solange keine Sperre oder offene Pflichtspur vorliegt.",
                abweichung,
                bogen.Vollstaendig ? "Abweichung als geprüft übernehmen." : "Offene oder gesperrte Live-Lage klären."),
            Punkt(
                5,
                "Erfolgsmarkierung",
                belegbar ? "OK" : liveSperre ? "Sperre" : "Warnung",
                "Live-Erfassungsbogen",
                erfolgBestaetigt ? "Erfolg bestätigt" : "Erfolg noch nicht bestätigen",
                "Erfolg darf erst mit vollständigem Live-Erfassungsbogen und erfüllten Pflichtfeldern gesetzt werden.",
                erfolgBestaetigt ? "ErfolgBestaetigt = true" : "ErfolgBestaetigt = false",
                belegbar ? "Erfolgsmarkierung setzen und Ergebnis speichern." : "Erfolg erst nach vollständigem ACK/NACK-, Route- und Archivnachweis bestätigen."),
            Punkt(
                6,
                "Pflichtfeldprüfung",
                pflichtfeldStatus,
                "Mehrstations-Pflichtfelder",
                pflichtfeldpruefung?.Kurzfassung ?? "kein Ziel-Fall",
                "Der Ergebnisentwurf muss die fallabhängigen Pflichtfelder erfüllen.",
                ergebnisEntwurf is null ? "Kein Ergebnisentwurf erzeugt." : $"Fall {ergebnisEntwurf.FallNummer:00}: Beobachtung/Nachweis/Abweichung vorbereitet.",
                pflichtfeldpruefung?.NaechsteAktion ?? "Mehrstationsfall zuordnen und Rückführung neu erzeugen.")
        };

        // Open points are counted with IstPruefungOk, while critical points follow IstSperre
        // through the Punkt helper.
        var offeneFelder = punkte.Count(punkt => !IstPruefungOk(punkt.Status));
        var kritischeFelder = punkte.Count(punkt => punkt.Kritisch);
        // A critical point blocks the return; otherwise only a storable result gives "OK".
        var status = kritischeFelder > 0
            ? "Sperre"
            : belegbar
                ? "OK"
                : "Warnung";
        var kurzfassung = belegbar
            ? $"Feldlauf-Live-Rückführung: {bogen.ZielMehrstationsfall}, Paket {bogen.PaketId}, Ergebnisentwurf ist speicherbar."
            : kritischeFelder > 0
                ? $"Feldlauf-Live-Rückführung: {bogen.ZielMehrstationsfall}, {kritischeFelder} kritische Punkt(e), nicht übernehmen."
                : $"Feldlauf-Live-Rückführung: {bogen.ZielMehrstationsfall}, {offeneFelder} offene Punkt(e), Entwurf bleibt Vorprüfung.";
        // Without storability or a critical point, the next action comes from the first point in
        // number order whose status IstPruefungOk rejects; point 5 is then not "OK".
        var naechsteAktion = belegbar
            ? "Ergebnisentwurf in den Mehrstationsfall übernehmen, speichern und Pflichtfeldprüfung erneut ansehen."
            : kritischeFelder > 0
                ? "Nicht übernehmen; Live-Erfassungsbogen oder Ziel-Mehrstationsfall zuerst klären."
                : punkte.First(punkt => !IstPruefungOk(punkt.Status)).NaechsteAktion;

        return new FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung(
            Status: status,
            RueckfuehrungBereit: rueckfuehrungBereit,
            ErgebnisSpeicherbar: belegbar,
            AnzahlPunkte: punkte.Length,
            OffenePunkte: offeneFelder,
            KritischePunkte: kritischeFelder,
            MehrstationsFallNummer: fall?.Nummer,
            ZielMehrstationsfall: bogen.ZielMehrstationsfall,
            PaketId: bogen.PaketId,
            Beobachtung: beobachtung,
            Nachweis: nachweis,
            Abweichung: abweichung,
            ErfolgBestaetigt: erfolgBestaetigt,
            Kurzfassung: kurzfassung,
            NaechsteAktion: naechsteAktion,
            ErgebnisEntwurf: ergebnisEntwurf,
            Punkte: punkte);
    }

    /// <summary>
    /// Flattens the return into a report section: observation, evidence and deviation texts, then
    /// one summary per point with target value and check rule.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveRueckfuehrungBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung rueckfuehrung)
    {
        var punktkurzfassungen = string.Join(" · ", rueckfuehrung.Punkte.Select(punkt =>
            $"{punkt.Nummer:00} {punkt.ZielFeld} {punkt.Status}: Ziel {punkt.Zielwert}, Regel {punkt.Pruefregel}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Rückführung",
            rueckfuehrung.Status,
            rueckfuehrung.Kurzfassung,
            $"Beobachtung: {rueckfuehrung.Beobachtung} · Nachweis: {rueckfuehrung.Nachweis} · Abweichung: {rueckfuehrung.Abweichung} · {punktkurzfassungen}",
            rueckfuehrung.NaechsteAktion);
    }

    /// <summary>
    /// Compares the return's result draft with an existing result field by field and rates whether
    /// each field can be filled, overwritten or is blocked.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme ErzeugeFolgebelegFeldlaufLiveUebernahme(
        FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung rueckfuehrung,
        FunkbrueckeMehrstationsFeldtestErgebnis? vorhandenesErgebnis)
    {
        // Blank or null texts show as "leer" in the report; other texts are trimmed.
        static string Bereinige(string? text)
        {
            return string.IsNullOrWhiteSpace(text) ? "leer" : text.Trim();
        }

        // A previous value counts as conflicting only when it is non-blank and differs after
        // trimming, ignoring case; an empty previous value never causes a warning.
        static bool HatAbweichendenVorwert(string? bisherigerWert, string neuerWert)
        {
            return !string.IsNullOrWhiteSpace(bisherigerWert)
                && !bisherigerWert.Trim().Equals(neuerWert.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        var entwurf = rueckfuehrung.ErgebnisEntwurf;
        // Filling is allowed only with a storable return and an existing draft, and this one flag
        // applies to every field.
        var kannFelderBefuellen = rueckfuehrung.ErgebnisSpeicherbar && entwurf is not null;
        // Not static because it reads kannFelderBefuellen and the return's next action. Blocked
        // fields take the return's next action, conflicting fields get a warning, all others are
        // fillable.
        FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahmefeld Feld(int nummer, string zielFeld, string bisherigerWert, string neuerWert)
        {
            var ueberschreibt = HatAbweichendenVorwert(bisherigerWert, neuerWert);
            var status = !kannFelderBefuellen
                ? "Sperre"
                : ueberschreibt
                    ? "Warnung"
                    : "OK";
            var pruefung = !kannFelderBefuellen
                ? "Die Live-Rückführung muss speicherbar sein, bevor Felder befüllt werden."
                : ueberschreibt
                    ? "Vorhandener Feldinhalt wird bewusst durch Live-Werte ersetzt."
                    : "Feld kann ohne Konflikt mit Live-Werten befüllt werden.";
            var aktion = !kannFelderBefuellen
                ? rueckfuehrung.NaechsteAktion
                : ueberschreibt
                    ? zielFeld + " prüfen und Live-Wert nur bewusst übernehmen."
                    : zielFeld + " aus Live-Rückführung übernehmen.";

            return new FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahmefeld(
                Nummer: nummer,
                ZielFeld: zielFeld,
                Status: status,
                BisherigerWert: Bereinige(bisherigerWert),
                NeuerWert: Bereinige(neuerWert),
                Pruefregel: pruefung,
                NaechsteAktion: aktion,
                Blockierend: IstSperre(status));
        }

        // Without an existing result every previous value is empty, so no field can warn. Without
        // a draft the return's own texts fill in as new values, but then the fields are blocked
        // anyway.
        var felder = new[]
        {
            Feld(1, "Beobachtung", vorhandenesErgebnis?.Beobachtung ?? "", entwurf?.Beobachtung ?? rueckfuehrung.Beobachtung),
            Feld(2, "Nachweis", vorhandenesErgebnis?.Nachweis ?? "", entwurf?.Nachweis ?? rueckfuehrung.Nachweis),
            Feld(3, "Abweichung", vorhandenesErgebnis?.Abweichung ?? "", entwurf?.Abweichung ?? rueckfuehrung.Abweichung),
            Feld(
                4,
                "Erfolgsmarkierung",
                vorhandenesErgebnis is null
                    ? ""
                    : vorhandenesErgebnis.ErfolgBestaetigt ? "Erfolg bestätigt" : "Erfolg offen",
                entwurf?.ErfolgBestaetigt is true ? "Erfolg bestätigt" : "Erfolg offen")
        };

        // Blocking fields are those whose status IstSperre accepts; warnings are matched
        // case-insensitively against "Warnung".
        var blockierend = felder.Count(feld => feld.Blockierend);
        var warnungen = felder.Count(feld => feld.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        // Block wins over warning. Warnfelder counts only the warnings, which can only
        // appear when nothing is blocked, because kannFelderBefuellen applies to all fields alike.
        var status = blockierend > 0
            ? "Sperre"
            : warnungen > 0
                ? "Warnung"
                : "OK";
        // Summary and next action switch on the derived status, and any status other than "OK" or
        // "Warnung" falls to the blocked texts.
        var kurzfassung = status switch
        {
            "OK" => $"Feldlauf-Live-Übernahme: {rueckfuehrung.ZielMehrstationsfall}, Paket {rueckfuehrung.PaketId}, alle Felder direkt befüllbar.",
            "Warnung" => $"Feldlauf-Live-Übernahme: {rueckfuehrung.ZielMehrstationsfall}, {warnungen} vorhandene Feld(er) werden ersetzt.",
            _ => $"Feldlauf-Live-Übernahme: {rueckfuehrung.ZielMehrstationsfall}, Übernahme gesperrt."
        };
        var naechsteAktion = status switch
        {
            "OK" => "Live-Werte in die Mehrstations-Erfassung übernehmen und danach speichern.",
            "Warnung" => "Vorhandene Feldinhalte prüfen, Live-Übernahme bewusst ausführen und danach speichern.",
            _ => rueckfuehrung.NaechsteAktion
        };

        // The takeover readiness copies the return readiness, while the fill permission is
        // reported separately in KannFelderBefuellen.
        return new FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme(
            Status: status,
            UebernahmeBereit: rueckfuehrung.RueckfuehrungBereit,
            KannFelderBefuellen: kannFelderBefuellen,
            AnzahlFelder: felder.Length,
            Warnfelder: warnungen,
            BlockierendeFelder: blockierend,
            MehrstationsFallNummer: rueckfuehrung.MehrstationsFallNummer,
            ZielMehrstationsfall: rueckfuehrung.ZielMehrstationsfall,
            PaketId: rueckfuehrung.PaketId,
            Kurzfassung: kurzfassung,
            NaechsteAktion: naechsteAktion,
            ErgebnisEntwurf: entwurf,
            Felder: felder);
    }

    /// <summary>
    /// Flattens the takeover into a report section with target case, package and one previous/new
    /// pair per field.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFeldlaufLiveUebernahmeBerichtAbschnitt(
        FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme)
    {
        var feldkurzfassungen = string.Join(" · ", uebernahme.Felder.Select(feld =>
            $"{feld.Nummer:00} {feld.ZielFeld} {feld.Status}: bisher {feld.BisherigerWert}, neu {feld.NeuerWert}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-Feldlauf-Live-Übernahme",
            uebernahme.Status,
            uebernahme.Kurzfassung,
            $"{uebernahme.ZielMehrstationsfall} · Paket {uebernahme.PaketId} · {feldkurzfassungen}",
            uebernahme.NaechsteAktion);
    }
}
