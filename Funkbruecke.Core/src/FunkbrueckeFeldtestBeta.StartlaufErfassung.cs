/*
 * Builds the start-run paperwork for a field trial as a chain of steps. Each step takes the
 * previous step's result and a creation time. The chain runs from a proof check to a hand-in
 * order, a feedback order, a capture form, a check of that form and a transfer aid. Each step is
 * ready only if the step before it was ready and its status is not a block. It carries the
 * previous step's one-line summary forward as its basis, so each later line contains all earlier
 * ones. For each step, a companion method turns the result into a report section that joins its
 * numbered points into one text.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Derives the hand-in order from the proof check. Readiness, the release word and the
    /// next-step text all hinge on one boolean. The check's points are passed through unchanged.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag ErzeugeFeldversuchStartlaufAbgabeauftrag(
        FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich nachweisabgleich,
        DateTimeOffset erstelltAm)
    {
        // Only the text lines use the UTC value; the record keeps the caller's original offset.
        // For example, 14:00 at +02:00 prints as 12:00:00 UTC.
        var erstelltAmUtc = erstelltAm.ToUniversalTime();
        // All three conditions must hold. A check marked hand-in ready but with one blocking
        // point, or with a status that IstSperre flags, still yields a blocked order.
        var abgabebereit = nachweisabgleich.NachweisAbgabebereit
            && nachweisabgleich.BlockierendePunkte == 0
            && !IstSperre(nachweisabgleich.Status);
        // The nested conditional groups as ready ? (warning ? "warnend abgeben" : "abgabebereit")
        // : "gesperrt". A warning therefore only changes the wording when the order is otherwise
        // ready.
        var freigabe = abgabebereit
            ? IstWarnung(nachweisabgleich.Status) ? "warnend abgeben" : "abgabebereit"
            : "gesperrt";
        const string ablage = "Feldnotiz, Feldtestbericht, Exportübersicht und Downloadprüfung";
        // When blocked, the check's own next action is passed through, so the operator sees the
        // cause that stopped the chain.
        var naechsteAktion = abgabebereit
            ? "Startlauf-Auftrag vorlesen, Protokollzeile ablegen und nach dem Feldlauf Exportpaket erneut prüfen."
            : nachweisabgleich.NaechsteAktion;
        // InvariantCulture keeps the timestamp format stable whatever the machine locale. The
        // resulting line reads timestamp · Startlauf-Abgabe · Freigabe · hint · target · next
        // step.
        var vorlesezeile = erstelltAmUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture)
            + $" · Startlauf-Abgabe · Freigabe {freigabe} · {nachweisabgleich.Abgabehinweis}"
            + $" · Ziel: {ablage} · Nächster Schritt: {naechsteAktion}";
        // The blocked variant embeds the same next action chosen above, so the filing hint and the
        // next step never disagree.
        var ablagehinweis = abgabebereit
            ? "Startlauf-Nachweis in Feldnotiz, Bericht und Export sichern; nach dem Lauf Downloadordner und Exportpaket erneut prüfen."
            : $"Abgabe gesperrt: {naechsteAktion}";

        // The summary repeats the blocking count from the check, so a blocked order shows, for
        // example, "2 blockierend" even when the release is only refused for that reason.
        return new FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag(
            erstelltAm,
            nachweisabgleich.Status,
            abgabebereit,
            freigabe,
            $"Feldversuch-Startlauf-Abgabeauftrag: Freigabe {freigabe}, Nachweis {(abgabebereit ? "abgabebereit" : "gesperrt")}, {nachweisabgleich.BlockierendePunkte} blockierend.",
            ablage,
            vorlesezeile,
            ablagehinweis,
            naechsteAktion,
            nachweisabgleich.Punkte);
    }

    /// <summary>
    /// Turns a hand-in order into a report section. The detail text is the read-aloud line, the
    /// filing hint and every point joined with " · ". An empty point list leaves the part after
    /// "Prüfpunkte:" empty.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufAbgabeauftragBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag auftrag)
    {
        // The format specifier 00 pads point numbers to two digits, so point 3 reads "03".
        var pruefpunkte = string.Join(
            " · ",
            auftrag.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.NaechsteAktion}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Abgabeauftrag",
            auftrag.Status,
            auftrag.Kurzfassung,
            $"{auftrag.Vorlesezeile} · Ablage: {auftrag.Ablagehinweis} · Prüfpunkte: {pruefpunkte}",
            auftrag.NaechsteAktion);
    }

    /// <summary>
    /// Derives the feedback order from a hand-in order. It builds six fixed feedback points whose
    /// status and next actions all follow from one readiness flag.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag ErzeugeFeldversuchStartlaufRueckmeldeauftrag(
        FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag auftrag,
        DateTimeOffset erstelltAm)
    {
        var erstelltAmUtc = erstelltAm.ToUniversalTime();
        // Requires both the hand-in flag and a status that IstSperre does not flag. A warning
        // status on the order is carried into the result as "Warnung" rather than blocking it.
        var rueckmeldungVorbereitet = auftrag.AuftragAbgabebereit && !IstSperre(auftrag.Status);
        var status = rueckmeldungVorbereitet
            ? IstWarnung(auftrag.Status) ? "Warnung" : "OK"
            : "Sperre";
        const string ziel = "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Vor-TX-FB1-Beleg, Exportpfad und Abweichung";
        var naechsteAktion = rueckmeldungVorbereitet
            ? "Nach dem ersten Lauf Rückmeldezeile mit Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Kanalbeleg und Exportpfad füllen."
            : auftrag.NaechsteAktion;

        // The local factory captures the shared status. All six points therefore get the same
        // status and the same blocking flag, and they count as blocking either all together or not
        // at all.
        FunkbrueckeBetaFeldversuchStartlaufRueckmeldepunkt Punkt(
            int nummer,
            string feld,
            string erwartung,
            string rueckmeldung,
            string pflichtnachweis,
            string punktNaechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufRueckmeldepunkt(
                nummer,
                feld,
                status,
                erwartung,
                rueckmeldung,
                pflichtnachweis,
                punktNaechsteAktion,
                IstSperre(status));
        }

        // Each point's next action is either its own field-specific instruction or, when not
        // prepared, the order's next action. This repeats the blocking cause on every point.
        var punkte = new[]
        {
            Punkt(
                1,
                "Startzeit und Bediener",
                "UTC-Startzeit, Bediener und Testleitung werden direkt nach dem Lauf notiert.",
                "Startzeit, Bediener, Testleitung.",
                "Zeitstempel und Rufzeichen in Feldnotiz oder Feldtestbericht.",
                rueckmeldungVorbereitet ? "Startzeit nach dem ersten Paket sofort eintragen." : auftrag.NaechsteAktion),
            Punkt(
                2,
                "Paket-ID",
                "Die tatsächlich gesendete Paketkennung wird aus TX-Anzeige oder Archiv übernommen.",
                "Paket-ID oder Sequenznummer.",
                "Paket-ID im Mehrstationsfall, Bericht und Export.",
                rueckmeldungVorbereitet ? "Paket-ID nach TX notieren und in den Ziel-Fall übernehmen." : auftrag.NaechsteAktion),
            Punkt(
                3,
                "ACK/NACK",
                "Die Gegenstation bestätigt ACK, NACK oder keine Antwort.",
                "ACK/NACK und Antwortzeit.",
                "Empfangsbeleg oder fehlende Antwort mit Uhrzeit.",
                rueckmeldungVorbereitet ? "ACK/NACK-Befund erfassen und Nachversuch nur bei offenem Nachweis vorbereiten." : auftrag.NaechsteAktion),
            Punkt(
                4,
                "Route/Hop/Gegenstation",
                "Mesh-Weg, Hop-Zahl und Gegenstation werden nach dem Lauf abgeglichen.",
                "Route, Hop-Zahl, Gegenstation.",
                "Mesh-Route oder direkte Gegenstation im Export.",
                rueckmeldungVorbereitet ? "Route, Hop-Zahl und Gegenstation im Ziel-Fall sichern." : auftrag.NaechsteAktion),
            Punkt(
                5,
                "Vor-TX-FB1-Beleg",
                "Vor jeder Aussendung war kein gültiger FB1-Rahmen im Horchfenster zu hören.",
                "Vor-TX-Horchfenster frei oder belegender FB1-Rahmen.",
                "Kanalbeleg mit gültigem FB1-Rahmen, nicht RX-Pegel.",
                rueckmeldungVorbereitet ? "Vor-TX-FB1-Beleg gemeinsam mit Paketdaten sichern." : auftrag.NaechsteAktion),
            Punkt(
                6,
                "Export und Abweichung",
                "Nach dem Lauf werden Exportpfad, Abweichung und Nachversuchbedarf festgehalten.",
                "Exportpfad, Abweichung, Nachversuch ja/nein.",
                "Aktualisierte Exportübersicht und Feldtestbericht.",
                rueckmeldungVorbereitet ? "Exportpaket neu erzeugen und Abweichungen sofort beschreiben." : auftrag.NaechsteAktion)
        };
        // The result is either zero or six, because every point was built from the same status.
        var blockierendePunkte = punkte.Count(punkt => punkt.Blockierend);
        // The hand-in order's read-aloud line is embedded as the basis, so this line includes the
        // earlier timestamp and release as well.
        var rueckmeldezeile = erstelltAmUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture)
            + $" · Startlauf-Rückmeldeauftrag · Auftrag {auftrag.Freigabe} · Ziel: {ziel}"
            + $" · Grundlage: {auftrag.Vorlesezeile} · Nächster Schritt: {naechsteAktion}";

        // The summary counts prepared points as total minus blocking. Ready gives "6/6
        // vorbereitet, 0 blockierend"; blocked gives "0/6 vorbereitet, 6 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag(
            erstelltAm,
            status,
            rueckmeldungVorbereitet,
            punkte.Length,
            blockierendePunkte,
            $"Feldversuch-Startlauf-Rückmeldeauftrag: {punkte.Length - blockierendePunkte}/{punkte.Length} vorbereitet, {blockierendePunkte} blockierend.",
            rueckmeldezeile,
            "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Vor-TX-FB1-Beleg, Exportpfad und Abweichung",
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Report section for the feedback order. Each point is listed with its required proof rather
    /// than its next action.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufRueckmeldeauftragBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag rueckmeldeauftrag)
    {
        var pruefpunkte = string.Join(
            " · ",
            rueckmeldeauftrag.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Feld} {punkt.Status}: {punkt.Pflichtnachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Rückmeldeauftrag",
            rueckmeldeauftrag.Status,
            rueckmeldeauftrag.Kurzfassung,
            $"{rueckmeldeauftrag.Rueckmeldezeile} · Prüfpunkte: {pruefpunkte}",
            rueckmeldeauftrag.NaechsteAktion);
    }

    /// <summary>
    /// Builds the capture form that the operator fills in during the first run. It has nine fixed
    /// fields, and their names are checked by substring in
    /// ErzeugeFeldversuchStartlaufErfassungspruefung.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen ErzeugeFeldversuchStartlaufErfassungsbogen(
        FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag rueckmeldeauftrag,
        DateTimeOffset erstelltAm)
    {
        var erstelltAmUtc = erstelltAm.ToUniversalTime();
        // Readiness mirrors the feedback order, so a blocked feedback order always yields a
        // blocked form.
        var bogenBereit = rueckmeldeauftrag.RueckmeldungVorbereitet && !IstSperre(rueckmeldeauftrag.Status);
        // Only "OK" or "Sperre" is possible here: a warning on the feedback order is not carried
        // into the form.
        var status = bogenBereit ? "OK" : "Sperre";
        var naechsteAktion = bogenBereit
            ? "Erfassungsbogen beim Feldlauf offen halten und nach dem ersten Paket vollständig ausfüllen."
            : rueckmeldeauftrag.NaechsteAktion;

        // Like the feedback points, every field captures the one shared status, so field blocking
        // is all or nothing.
        FunkbrueckeBetaFeldversuchStartlaufErfassungsfeld Feld(
            int nummer,
            string feld,
            string pflichtwert,
            string beispiel,
            string eingabehinweis,
            bool pflichtfeld)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufErfassungsfeld(
                nummer,
                feld,
                status,
                pflichtwert,
                beispiel,
                eingabehinweis,
                pflichtfeld,
                IstSperre(status));
        }

        // Eight fields are mandatory and the ninth, deviation and retry, is optional. This gives
        // exactly the 9 fields and 8 mandatory fields that the later check demands. Renaming
        // labels such as "Paket-ID", "Route/Hop", "Exportpfad" or "Vor-TX-FB1-Beleg" would make
        // that check fail.
        var felder = new[]
        {
            Feld(
                1,
                "Startzeit UTC",
                "UTC-Zeitpunkt des ersten Startlauf-Pakets",
                "2026-06-03 12:15:00 UTC",
                bogenBereit ? "Zeit unmittelbar nach dem ersten Paket notieren." : naechsteAktion,
                true),
            Feld(
                2,
                "Bediener und Testleitung",
                "Rufzeichen der Bedienung und Testleitung",
                "DN9QQQ/P, DB0QQQ",
                bogenBereit ? "Rufzeichen so übernehmen, wie sie im Feld gelesen wurden." : naechsteAktion,
                true),
            Feld(
                3,
                "Paket-ID",
                "Tatsächlich gesendete Paketkennung",
                "FB2-0001",
                bogenBereit ? "Paket-ID aus TX-Anzeige oder Archiv übernehmen." : naechsteAktion,
                true),
            Feld(
                4,
                "ACK/NACK",
                "ACK, NACK oder keine Antwort mit Uhrzeit",
                "ACK nach 8 s",
                bogenBereit ? "Antwortstatus nicht interpretieren, sondern wörtlich erfassen." : naechsteAktion,
                true),
            Feld(
                5,
                "Route/Hop",
                "Mesh-Weg und Hop-Zahl",
                "direkt, 0 Hops oder DO1ABC -> DO2XYZ, 2 Hops",
                bogenBereit ? "Route aus Mesh-Anzeige, Gegenstation oder Feldnotiz übernehmen." : naechsteAktion,
                true),
            Feld(
                6,
                "Gegenstation",
                "Gegenstation oder Zielstation",
                "DB0QQQ",
                bogenBereit ? "Gegenstation eindeutig als Rufzeichen notieren." : naechsteAktion,
                true),
            Feld(
                7,
                "Vor-TX-FB1-Beleg",
                "Kein gültiger FB1-Rahmen im Horchfenster oder belegender FB1-Rahmen",
                "frei, kein gültiger FB1-Rahmen",
                bogenBereit ? "Nur gültige FB1-Rahmen zählen, RX-Pegel allein nicht." : naechsteAktion,
                true),
            Feld(
                8,
                "Exportpfad",
                "Pfad oder Dateiname des nach dem Lauf erzeugten Exports",
                @"%APPDATA%\FunkBruecke\feldtest-exporte\...",
                bogenBereit ? "Export nach dem Lauf neu erzeugen und Dateiname übernehmen." : naechsteAktion,
                true),
            Feld(
                9,
                "Abweichung und Nachversuch",
                "Abweichung, Ursache und Nachversuch ja/nein",
                "keine Abweichung, Nachversuch nein",
                bogenBereit ? "Abweichungen kurz beschreiben und Nachversuchbedarf festlegen." : naechsteAktion,
                false)
        };
        // Both counts come from the fields themselves, so adding or changing a field's mandatory
        // flag changes the reported numbers and the later threshold check.
        var blockierendeFelder = felder.Count(feld => feld.Blockierend);
        var pflichtfelder = felder.Count(feld => feld.Pflichtfeld);
        // Field names are listed in array order, comma separated.
        var feldnamen = string.Join(", ", felder.Select(feld => feld.Feld));
        // The feedback line is embedded as the basis, so the form line nests the feedback and
        // hand-in lines too.
        var formularzeile = erstelltAmUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture)
            + $" · Startlauf-Erfassungsbogen · Felder: {feldnamen} · Grundlage: {rueckmeldeauftrag.Rueckmeldezeile}"
            + $" · Nächster Schritt: {naechsteAktion}";

        // When ready, the summary reads "9/9 Felder bereit, 8 Pflichtfelder, 0 blockierend". When
        // blocked, it reads "0/9 Felder bereit, 8 Pflichtfelder, 9 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen(
            erstelltAm,
            status,
            bogenBereit,
            felder.Length,
            pflichtfelder,
            blockierendeFelder,
            $"Feldversuch-Startlauf-Erfassungsbogen: {felder.Length - blockierendeFelder}/{felder.Length} Felder bereit, {pflichtfelder} Pflichtfelder, {blockierendeFelder} blockierend.",
            formularzeile,
            naechsteAktion,
            felder);
    }

    /// <summary>
    /// Report section for the form. Each field is listed with its required value.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufErfassungsbogenBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen bogen)
    {
        var felder = string.Join(
            " · ",
            bogen.Felder.Select(feld => $"{feld.Nummer:00} {feld.Feld} {feld.Status}: {feld.Pflichtwert}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Erfassungsbogen",
            bogen.Status,
            bogen.Kurzfassung,
            $"{bogen.Formularzeile} · Felder: {felder}",
            bogen.NaechsteAktion);
    }

    /// <summary>
    /// Checks a capture form against five rules that match field names and counts. Unlike the
    /// earlier steps, each point here has its own pass condition, so points can block individually.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung ErzeugeFeldversuchStartlaufErfassungspruefung(
        FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen bogen,
        DateTimeOffset erstelltAm)
    {
        // The match is a case-insensitive substring test on field names. "Paket" therefore finds
        // "Paket-ID", and "Export" finds "Exportpfad".
        bool HatFeld(FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen quelle, string feldname)
        {
            return quelle.Felder.Any(feld => feld.Feld.Contains(feldname, StringComparison.OrdinalIgnoreCase));
        }

        var erstelltAmUtc = erstelltAm.ToUniversalTime();
        var pruefungBereit = bogen.BogenBereit && !IstSperre(bogen.Status);
        // The standard form passes with exactly 8 mandatory of 9 fields. It fails if any field
        // blocks, which happens whenever the form itself was blocked.
        var pflichtfelderBereit = bogen.Pflichtfelder >= 8
            && bogen.AnzahlFelder >= 9
            && bogen.BlockierendeFelder == 0;
        // With the standard form these match "Paket-ID", "ACK/NACK", "Route/Hop" and
        // "Gegenstation"; a substring may also match another field's name.
        var paketketteBereit = HatFeld(bogen, "Paket")
            && HatFeld(bogen, "ACK")
            && HatFeld(bogen, "Route")
            && HatFeld(bogen, "Gegenstation");
        // Needs a field named Vor-TX-FB1 whose input hint mentions RX-Pegel. In the standard form
        // that hint text only appears when the form was ready. Otherwise the hint is the
        // passed-through next action, and the result depends on that text.
        var fbOne = bogen.Felder.Any(feld =>
            feld.Feld.Contains("Vor-TX-FB1", StringComparison.OrdinalIgnoreCase)
            && feld.Eingabehinweis.Contains("RX-Pegel", StringComparison.OrdinalIgnoreCase));
        var exportBereit = HatFeld(bogen, "Export");
        // Both words appear in the single field "Abweichung und Nachversuch", so one field
        // satisfies both tests.
        var abweichungBereit = HatFeld(bogen, "Abweichung") && HatFeld(bogen, "Nachversuch");
        var naechsteAktion = pruefungBereit
            ? "Erfassungsbogen beim Feldlauf offen halten und nach dem ersten Paket gegen diese Prüfung abhaken."
            : bogen.NaechsteAktion;

        FunkbrueckeBetaFeldversuchStartlaufErfassungspruefpunkt Punkt(
            int nummer,
            string bereich,
            bool erfuellt,
            string pruefung,
            string befund,
            string punktNaechsteAktion)
        {
            // A point is "OK" only if the form was checkable and the point's own condition holds.
            // A blocked form therefore blocks all five points regardless of their conditions.
            var punktStatus = pruefungBereit && erfuellt ? "OK" : "Sperre";
            return new FunkbrueckeBetaFeldversuchStartlaufErfassungspruefpunkt(
                nummer,
                bereich,
                punktStatus,
                pruefung,
                befund,
                punktNaechsteAktion,
                IstSperre(punktStatus));
        }

        // All five points share the same next action; only their finding text differs by outcome.
        var punkte = new[]
        {
            Punkt(
                1,
                "Pflichtfelder",
                pflichtfelderBereit,
                "Mindestens acht Pflichtfelder und ein Nachversuch-/Abweichungsfeld sind bereit.",
                $"Felder {bogen.AnzahlFelder}, Pflichtfelder {bogen.Pflichtfelder}, blockierend {bogen.BlockierendeFelder}.",
                naechsteAktion),
            Punkt(
                2,
                "Paket- und Antwortkette",
                paketketteBereit,
                "Paket-ID, ACK/NACK, Route/Hop und Gegenstation sind als zusammengehörige Nachlaufkette vorhanden.",
                paketketteBereit ? "Paketkette vollständig vorbereitet." : "Paketkette unvollständig.",
                naechsteAktion),
            Punkt(
                3,
                "Vor-TX-FB1-Regel",
                fbOne,
                "Der Bogen prüft gültige FB1-Rahmen im Horchfenster und nicht den RX-Pegel allein.",
                fbOne ? "FB1-Horchfensterregel ist im Eingabehinweis enthalten." : "FB1-Horchfensterregel fehlt.",
                naechsteAktion),
            Punkt(
                4,
                "Exportnachweis",
                exportBereit,
                "Der nach dem Lauf erzeugte Exportpfad ist als Pflichtnachweis vorhanden.",
                exportBereit ? "Exportpfad ist vorbereitet." : "Exportpfad fehlt.",
                naechsteAktion),
            Punkt(
                5,
                "Abweichung und Nachversuch",
                abweichungBereit,
                "Abweichungen und Nachversuchbedarf bleiben als eigener Prüfpunkt sichtbar.",
                abweichungBereit ? "Nachversuchentscheidung ist vorbereitet." : "Nachversuchentscheidung fehlt.",
                naechsteAktion)
        };
        var blockierendePunkte = punkte.Count(punkt => punkt.Blockierend);
        // Any single blocking point sets the whole check to "Sperre"; there is no warning level.
        var status = blockierendePunkte == 0 ? "OK" : "Sperre";
        // On a block, the form's next action is shown rather than the check's own. A check blocked
        // only by a failed rule thus repeats the form's instruction.
        var abschlussAktion = status == "OK"
            ? "Erfassungsprüfung beim Feldlauf abhaken und danach den ausgefüllten Bogen in Bericht und Export übernehmen."
            : bogen.NaechsteAktion;
        // Shows mandatory fields against total fields, for example "8/9", before the blocking
        // count. It embeds the form line as its basis.
        var pruefzeile = erstelltAmUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture)
            + $" · Startlauf-Erfassungsprüfung · Pflichtfelder: {bogen.Pflichtfelder}/{bogen.AnzahlFelder}"
            + $" · Blockierend: {blockierendePunkte} · Grundlage: {bogen.Formularzeile} · Nächster Schritt: {abschlussAktion}";

        // The ready flag is derived directly from the status string rather than from
        // pruefungBereit.
        return new FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung(
            erstelltAm,
            status,
            status == "OK",
            punkte.Length,
            blockierendePunkte,
            $"Feldversuch-Startlauf-Erfassungsprüfung: {punkte.Length - blockierendePunkte}/{punkte.Length} Prüfpunkte bereit, {blockierendePunkte} blockierend.",
            pruefzeile,
            abschlussAktion,
            punkte);
    }

    /// <summary>
    /// Report section for the form check. Each point is listed with its finding.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufErfassungspruefungBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung pruefung)
    {
        var punkte = string.Join(
            " · ",
            pruefung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Befund}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Erfassungsprüfung",
            pruefung.Status,
            pruefung.Kurzfassung,
            $"{pruefung.Pruefzeile} · Prüfpunkte: {punkte}",
            pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Builds the transfer aid that lists three places where the checked values must be entered.
    /// Its readiness follows the form check alone.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe ErzeugeFeldversuchStartlaufUebernahmehilfe(
        FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung pruefung,
        DateTimeOffset erstelltAm)
    {
        var erstelltAmUtc = erstelltAm.ToUniversalTime();
        // Requires both the check's ready flag and a status that IstSperre does not flag.
        var hilfeBereit = pruefung.PruefungBereit && !IstSperre(pruefung.Status);
        var naechsteAktion = hilfeBereit
            ? "Übernahmeziel öffnen und Text unverändert als Ausgangspunkt nutzen."
            : pruefung.NaechsteAktion;

        FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel Ziel(
            int nummer,
            string ziel,
            string quelle,
            string uebernahmetext,
            string pflichtnachweis,
            string punktNaechsteAktion)
        {
            // Every target gets the same status from the one readiness flag, so the three targets
            // block together.
            var zielStatus = hilfeBereit ? "OK" : "Sperre";
            return new FunkbrueckeBetaFeldversuchStartlaufUebernahmeziel(
                nummer,
                ziel,
                zielStatus,
                quelle,
                uebernahmetext,
                pflichtnachweis,
                punktNaechsteAktion,
                IstSperre(zielStatus));
        }

        // Each target names the earlier step it draws from and the proof it must show afterwards.
        var ziele = new[]
        {
            Ziel(
                1,
                "Feldtestbericht",
                "Startlauf-Erfassungsprüfung",
                "Startzeit, Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Vor-TX-FB1-Beleg, Exportpfad sowie Abweichung/Nachversuch als Nachlaufabschnitt übernehmen.",
                "Berichtabschnitt enthält geprüfte Startlauf-Erfassungsprüfung und ausgefüllten Bogen.",
                naechsteAktion),
            Ziel(
                2,
                "Mehrstationsfall",
                "Startlauf-Erfassungsbogen",
                "Passenden Mehrstationsfall öffnen und Beobachtung, Nachweis, Abweichung sowie Erfolgsmarkierung mit den Startlaufwerten füllen.",
                "Mehrstations-Ergebnis nennt Paket-ID, ACK/NACK, Route/Hop und Gegenstation.",
                naechsteAktion),
            Ziel(
                3,
                "Nachversuch-Auswertung",
                "Startlauf-Rückmeldung",
                "ACK/NACK, Route/Hop, Gegenstation, Vor-TX-FB1-Beleg und Abweichung in die Nachversuchlage zurückführen.",
                "Nachversuch-Auswertung zeigt klar, ob der erste Feldlauf bestanden, offen oder nachzuarbeiten ist.",
                naechsteAktion)
        };
        // The result is zero or three, since all targets share one status.
        var blockierendeZiele = ziele.Count(ziel => ziel.Blockierend);
        var status = blockierendeZiele == 0 ? "OK" : "Sperre";
        // When blocked, the check's next action is passed through.
        var abschlussAktion = status == "OK"
            ? "Übernahmeziele nacheinander öffnen, geprüfte Startlaufwerte eintragen und danach Exportpaket neu erzeugen."
            : pruefung.NaechsteAktion;
        // Target names are joined in array order for the summary line.
        var zieleNamen = string.Join(", ", ziele.Select(ziel => ziel.Ziel));
        var uebernahmezeile = erstelltAmUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture)
            + $" · Startlauf-Übernahmehilfe · Ziele: {zieleNamen} · Grundlage: {pruefung.Pruefzeile}"
            + $" · Nächster Schritt: {abschlussAktion}";

        // When ready, the summary reads "3/3 Ziele bereit, 0 blockierend".
        return new FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe(
            erstelltAm,
            status,
            status == "OK",
            ziele.Length,
            blockierendeZiele,
            $"Feldversuch-Startlauf-Übernahmehilfe: {ziele.Length - blockierendeZiele}/{ziele.Length} Ziele bereit, {blockierendeZiele} blockierend.",
            uebernahmezeile,
            abschlussAktion,
            ziele);
    }

    /// <summary>
    /// Report section for the transfer aid. Each target is listed with its required proof.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufUebernahmehilfeBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe)
    {
        var ziele = string.Join(
            " · ",
            hilfe.Ziele.Select(ziel => $"{ziel.Nummer:00} {ziel.Ziel} {ziel.Status}: {ziel.Pflichtnachweis}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Übernahmehilfe",
            hilfe.Status,
            hilfe.Kurzfassung,
            $"{hilfe.Uebernahmezeile} · Ziele: {ziele}",
            hilfe.NaechsteAktion);
    }
}
