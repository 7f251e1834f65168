/*
 * Builds a chain of field-test documents for a follow-up run, where each step takes the previous
 * step's result and produces the next one: Folgefreigabe, then start order, listening-window
 * record, transmit release, transmit record and finally follow-up record. Every step sets the same
 * status on five fixed checklist points, counts how many points block, and stores a UTC-stamped
 * summary line that embeds the previous step's line under "Grundlage". When a step is blocked it
 * takes over the previous step's NaechsteAktion, so the action text from the first blocked step is
 * carried forward. The BerichtAbschnitt methods turn a finished step into a report section whose
 * detail text lists each point with its required evidence.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Creates the start order from a Folgefreigabe. The order is ready only when the release is
    /// marked ready and its status does not count as a block.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag ErzeugeFeldversuchStartlaufFolgelaufStartauftrag(
        FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe freigabe,
        DateTimeOffset erstelltAm)
    {
        // Local factory that derives each point's Blockierend flag from its status through
        // IstSperre. The flag therefore always matches the status text passed in.
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftragpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string startregel,
            string pflichtnachweis,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftragpunkt(
                nummer,
                bereich,
                status,
                startregel,
                pflichtnachweis,
                naechsteAktion,
                IstSperre(status));
        }

        // Both conditions must hold. A release that is flagged ready but whose status IstSperre
        // treats as a block still locks every point, and so does an unflagged release with an OK
        // status.
        var freigabeOk = freigabe.FreigabeBereit && !IstSperre(freigabe.Status);
        var statusBezeichnung = freigabeOk ? "OK" : "Sperre";
        // In the blocked case the release's own next action is reused, so the operator sees what
        // is holding things up upstream and not a generic text.
        var naechsteAktion = freigabeOk
            ? "Folgelauf-Unterlage vorbereiten; echte Aussendung erst nach freiem Kanal und Testleitungsbestätigung."
            : freigabe.NaechsteAktion;
        // All five points get the same statusBezeichnung and the same naechsteAktion. Only the
        // area, rule and required evidence differ, and the fixed order sets the numbers 01 to 05
        // in the report.
        var punkte = new[]
        {
            Punkt(1, "Testleitung", statusBezeichnung, "Folgefreigabe vor dem nächsten Feldlauf bewusst bestätigen.", "Testleitung nennt Startzeit, verantwortliche Station und bestätigte Folgefreigabe.", naechsteAktion),
            Punkt(2, "Technikstartcheck", statusBezeichnung, "CAT/PTT, Audio/RX, Kanalwächter und TX-Sperren vor dem Folgelauf erneut prüfen.", "Technischer Startcheck ist bereit und enthält keine blockierende Vorstart-Sperre.", naechsteAktion),
            Punkt(3, "Vor-TX-FB1-Horchfenster", statusBezeichnung, "Vor jeder Aussendung erst Frequenz frei prüfen und anschließend auf gültige FB1-Rahmen hören.", "Horchfensterbeleg nennt freien Kanal, gehörten oder nicht gehörten FB1-Rahmen und UTC-Zeit.", naechsteAktion),
            Punkt(4, "Stationsdaten", statusBezeichnung, "Eigene Station, Gegenstation, Frequenz, Betriebsart, Leistung und Paketkennung vor dem Start abgleichen.", "Startunterlage enthält Rufzeichen, Zielstation, Frequenzband, Modus und Paket-ID.", naechsteAktion),
            Punkt(5, "Rückfallplan", statusBezeichnung, "ACK/NACK, Nachversuch, Exportpaket und Abbruchregel vor dem ersten Paket festlegen.", "Rückfallplan nennt Nachversuch-Auswertung, Exportziel und Verhalten bei Kanalbelegung.", naechsteAktion)
        };
        // Each point is given the same status string, so a deterministic IstSperre makes this
        // count 0 or 5 here, never a mix.
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        // The overall status comes from the count and not from freigabeOk directly. A single
        // blocking point is enough to make the whole order "Sperre".
        var statusArt = blockierend == 0 ? "OK" : "Sperre";
        // This is a second text, separate from the points' naechsteAktion. Once ready, the
        // record's next action describes the whole follow-up step, while each point keeps the
        // shorter preparation text.
        var folgeAktion = statusArt == "OK"
            ? "Folgelauf-Unterlage vorbereiten; danach Kanal frei prüfen, FB1-Horchfenster abwarten und Testleitung bestätigen lassen."
            : freigabe.NaechsteAktion;
        var entscheidung = statusArt == "OK"
            ? "Folgelauf-Startauftrag bereit"
            : "Folgelauf-Startauftrag gesperrt";
        // Lists the point areas in order and separated by commas, for example "Testleitung,
        // Technikstartcheck, …", for the Startpunkte part of the summary line.
        var bereich = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        // Converts to UTC before formatting, so an erstelltAm of 14:30 at +02:00 becomes "…
        // 12:30:00 UTC". The invariant culture keeps the digits and separators independent of the
        // machine's locale.
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The previous step's Freigabezeile is embedded in full. Because every later step embeds
        // this line in turn, the lines get longer along the chain.
        var startauftragszeile = $"{zeit} · Startlauf-Folgelauf-Startauftrag · Entscheidung: {entscheidung} · Startpunkte: {bereich} · Grundlage: {freigabe.Freigabezeile} · Nächster Schritt: {folgeAktion}";

        // The ready flag is set from statusArt, so it is true exactly when no point blocks. The
        // original erstelltAm is stored unconverted, and only the text line uses UTC. The short
        // summary reads "5/5 Startpunkte bereit, 0 blockierend." when ready and "0/5 Startpunkte
        // bereit, 5 blockierend." when blocked.
        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag(
            erstelltAm,
            statusArt,
            statusArt == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Startauftrag: {punkte.Length - blockierend}/{punkte.Length} Startpunkte bereit, {blockierend} blockierend.",
            startauftragszeile,
            folgeAktion,
            punkte);
    }

    /// <summary>
    /// Turns a start order into a report section with a fixed title. Status, short summary and next
    /// action are copied over unchanged.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufStartauftragBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag auftrag)
    {
        // "00" pads the number to two digits, so point 1 is shown as "01 Testleitung OK: …".
        // Points are separated by " · ", the same separator the summary line uses.
        var startpunkte = string.Join(" · ", auftrag.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));

        // The detail text is the full start-order line followed by the point list. This repeats
        // the area names, now with each point's status and required evidence.
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Startauftrag",
            auftrag.Status,
            auftrag.Kurzfassung,
            auftrag.Startauftragszeile + " · Startpunkte: " + startpunkte,
            auftrag.NaechsteAktion);
    }

    /// <summary>
    /// Creates the listening-window record from a start order. It is the second link in the chain
    /// and follows the same pattern: input check, five points, count, summary line.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg ErzeugeFeldversuchStartlaufFolgelaufHorchfensterbeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag auftrag,
        DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string horchregel,
            string pflichtnachweis,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterpunkt(
                nummer,
                bereich,
                status,
                horchregel,
                pflichtnachweis,
                naechsteAktion,
                IstSperre(status));
        }

        // Checks the order's AuftragBereit flag and its status. Either one being negative sets all
        // five listening points to "Sperre".
        var startauftragOk = auftrag.AuftragBereit && !IstSperre(auftrag.Status);
        var statusBezeichnung = startauftragOk ? "OK" : "Sperre";
        var naechsteAktion = startauftragOk
            ? "Folgelauf-Horchfenster durchführen; erst freien Kanal prüfen, dann auf gültige FB1-Rahmen hören und alles mit UTC-Zeit belegen."
            : auftrag.NaechsteAktion;
        // The point texts set a fixed order: first check that the frequency is free, then listen
        // for FB1 frames, and stop on any collision. The points do not compute anything; they only
        // record which evidence is required.
        var punkte = new[]
        {
            Punkt(1, "Freie Frequenz", statusBezeichnung, "Vor jedem Folgelauf zuerst prüfen, ob die Frequenz frei ist; der RX-Pegel allein ist kein Freigabekriterium.", "Beleg enthält Frequenz, UTC-Zeit, Bediener und den getrennten Freikanalvermerk.", naechsteAktion),
            Punkt(2, "FB1-Horchfenster", statusBezeichnung, "Nach freier Frequenz auf bekannte FB1-Signale hören; nur ein gültiger FB1-Rahmen zählt als Funkrahmen-Nachweis.", "Horchfenster nennt gehört, nicht gehört oder kollidierend und verweist auf den gültigen FB1-Rahmen.", naechsteAktion),
            Punkt(3, "Kollisionsschutz", statusBezeichnung, "Bei gehörtem FB1-Rahmen, fremder Belegung oder unklarer Lage den Folgelauf stoppen und nicht senden.", "Beleg nennt Sperrgrund, betroffene Station oder Paketkennung und nächste Abstimmung.", naechsteAktion),
            Punkt(4, "Testleitungsnotiz", statusBezeichnung, "Die Testleitung übernimmt das Horchfensterergebnis vor der nächsten Sendefreigabe.", "Notiz enthält Entscheidung der Testleitung und Bezug auf den Folgelauf-Startauftrag.", naechsteAktion),
            Punkt(5, "Exportbeleg", statusBezeichnung, "Das Horchfensterergebnis wird in Exportübersicht und Feldtestbericht als eigener Beleg geführt.", "Exportzeile nennt Startauftrag, Horchfensterstatus, FB1-Nachweis und nächste Aktion.", naechsteAktion)
        };
        // As in the start order, shared status means the count is 0 or 5. The output status
        // therefore follows the input status.
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        var statusArt = blockierend == 0 ? "OK" : "Sperre";
        var folgeAktion = statusArt == "OK"
            ? "Horchfensterbeleg ausfüllen; bei freiem Kanal und ohne kollidierenden FB1-Rahmen kann danach die Folgelauf-Sendefreigabe vorbereitet werden."
            : auftrag.NaechsteAktion;
        var entscheidung = statusArt == "OK"
            ? "Folgelauf-Horchfensterbeleg bereit"
            : "Folgelauf-Horchfensterbeleg gesperrt";
        var bereich = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // Embeds the start order's Startauftragszeile as the basis, so this line also contains the
        // release line nested inside that one.
        var belegzeile = $"{zeit} · Startlauf-Folgelauf-Horchfensterbeleg · Entscheidung: {entscheidung} · Horchpunkte: {bereich} · Grundlage: {auftrag.Startauftragszeile} · Nächster Schritt: {folgeAktion}";

        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(
            erstelltAm,
            statusArt,
            statusArt == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Horchfensterbeleg: {punkte.Length - blockierend}/{punkte.Length} Horchpunkte bereit, {blockierend} blockierend.",
            belegzeile,
            folgeAktion,
            punkte);
    }

    /// <summary>
    /// Report section for the listening-window record, built the same way as for the start order,
    /// but with the label "Horchpunkte" and the record's Belegzeile.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufHorchfensterbelegBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg beleg)
    {
        var horchpunkte = string.Join(" · ", beleg.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Horchfensterbeleg",
            beleg.Status,
            beleg.Kurzfassung,
            beleg.Belegzeile + " · Horchpunkte: " + horchpunkte,
            beleg.NaechsteAktion);
    }

    /// <summary>
    /// Creates the transmit release from a listening-window record. The point texts state that this
    /// release does not key PTT automatically; it only prepares the release.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe ErzeugeFeldversuchStartlaufFolgelaufSendefreigabe(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg beleg,
        DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabepunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string freigaberegel,
            string pflichtnachweis,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabepunkt(
                nummer,
                bereich,
                status,
                freigaberegel,
                pflichtnachweis,
                naechsteAktion,
                IstSperre(status));
        }

        // The input is read through BelegBereit and Status. A blocked listening record passes its
        // NaechsteAktion on to every release point.
        var belegOk = beleg.BelegBereit && !IstSperre(beleg.Status);
        var statusBezeichnung = belegOk ? "OK" : "Sperre";
        var naechsteAktion = belegOk
            ? "Folgelauf-Sendefreigabe vorbereiten; echte PTT bleibt bis zur Testleitungsbestätigung und erneuten Vor-TX-Prüfung gesperrt."
            : beleg.NaechsteAktion;
        // Five release points with the same status. "PTT-Sperre" and "Abbruchregel" only set out
        // the rules for handling; nothing here switches the transmitter.
        var punkte = new[]
        {
            Punkt(1, "Horchfenster bestätigt", statusBezeichnung, "Die Sendefreigabe darf nur aus einem bereiten Folgelauf-Horchfensterbeleg entstehen.", "Horchfensterbeleg nennt freie Frequenz, gültigen FB1-Rahmen-Nachweis und keinen Kollisionssperrgrund.", naechsteAktion),
            Punkt(2, "Testleitung bestätigt", statusBezeichnung, "Die Testleitung muss die nächste Aussendung ausdrücklich als vorbereitbar bestätigen.", "Freigabezeile nennt Verantwortlichen, UTC-Zeit, Folgelauf-Startauftrag und Horchfensterbeleg.", naechsteAktion),
            Punkt(3, "Paketprüfung", statusBezeichnung, "Paketkennung, Zielstation, Betriebsart, Frequenz, Leistung und Übertragungsweg werden vor PTT abgeglichen.", "Startunterlage enthält Paket-ID, Absender, Empfänger, Frequenzband, Betriebsart und geplanten Funkpfad.", naechsteAktion),
            Punkt(4, "PTT-Sperre", statusBezeichnung, "Diese Freigabe ist noch keine automatische PTT-Auslösung; vor echter Aussendung wird erneut geprüft.", "Bedienoberfläche nennt Sendefreigabe als vorbereitet und hält den realen TX-Handgriff getrennt.", naechsteAktion),
            Punkt(5, "Abbruchregel", statusBezeichnung, "Bei neuem gültigem FB1-Rahmen, fremder Belegung, unklarer Lage oder Testleitungsstopp wird nicht gesendet.", "Abbruchregel nennt Sperrwort, Wartezeit, Nachversuch und Exportnotiz.", naechsteAktion)
        };
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        var statusArt = blockierend == 0 ? "OK" : "Sperre";
        var folgeAktion = statusArt == "OK"
            ? "Folgelauf-Sendebeleg vorbereiten; unmittelbar vor echter PTT erneut Frequenz frei prüfen und auf gültige FB1-Rahmen hören."
            : beleg.NaechsteAktion;
        var entscheidung = statusArt == "OK"
            ? "Folgelauf-Sendefreigabe vorbereitet"
            : "Folgelauf-Sendefreigabe gesperrt";
        var bereich = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The result is stored as Freigabezeile and becomes the basis line of the transmit record
        // that follows.
        var freigabezeile = $"{zeit} · Startlauf-Folgelauf-Sendefreigabe · Entscheidung: {entscheidung} · Freigabepunkte: {bereich} · Grundlage: {beleg.Belegzeile} · Nächster Schritt: {folgeAktion}";

        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe(
            erstelltAm,
            statusArt,
            statusArt == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Sendefreigabe: {punkte.Length - blockierend}/{punkte.Length} Freigabepunkte bereit, {blockierend} blockierend.",
            freigabezeile,
            folgeAktion,
            punkte);
    }

    /// <summary>
    /// Report section for the transmit release, labelled "Freigabepunkte" and built from the
    /// Freigabezeile.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufSendefreigabeBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe freigabe)
    {
        var freigabepunkte = string.Join(" · ", freigabe.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Sendefreigabe",
            freigabe.Status,
            freigabe.Kurzfassung,
            freigabe.Freigabezeile + " · Freigabepunkte: " + freigabepunkte,
            freigabe.NaechsteAktion);
    }

    /// <summary>
    /// Creates the transmit record from a transmit release. Its points describe what must be
    /// written down after the real transmit action: packet frame, response, abort case and export.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg ErzeugeFeldversuchStartlaufFolgelaufSendebeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe freigabe,
        DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebelegpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string belegregel,
            string pflichtnachweis,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebelegpunkt(
                nummer,
                bereich,
                status,
                belegregel,
                pflichtnachweis,
                naechsteAktion,
                IstSperre(status));
        }

        // Uses FreigabeBereit from the release. A blocked release leaves the record blocked and
        // keeps the release's next action.
        var freigabeOk = freigabe.FreigabeBereit && !IstSperre(freigabe.Status);
        var statusBezeichnung = freigabeOk ? "OK" : "Sperre";
        var naechsteAktion = freigabeOk
            ? "Folgelauf-Sendebeleg vorbereiten; echten TX-Handgriff nur nach erneuter Vor-TX-Prüfung ausführen und danach sofort dokumentieren."
            : freigabe.NaechsteAktion;
        // "Abbruchfall" provides for marking the record as not sent when the transmission is
        // aborted. The record therefore covers both the sent case and the aborted case.
        var punkte = new[]
        {
            Punkt(1, "PTT-Handgriff", statusBezeichnung, "Der Sendebeleg dokumentiert den bewussten Bedienhandgriff; er löst keine automatische PTT aus.", "Beleg enthält Bediener, UTC-Zeit, Testleitungsfreigabe und erneute Vor-TX-Prüfung.", naechsteAktion),
            Punkt(2, "Paketrahmen", statusBezeichnung, "Der tatsächlich verwendete FB1-/Mesh-Paketrahmen wird mit Kennung, Sequenz, Typ, Absender und Empfänger festgehalten.", "Paket-ID, Sequenz, Rahmentyp, Absender, Empfänger und Zielstation sind notiert.", naechsteAktion),
            Punkt(3, "Antwortlage", statusBezeichnung, "ACK, NACK oder offene Antwort werden direkt mit Route/Hop und Gegenstation verknüpft.", "Antwortnachweis nennt ACK/NACK/offen, Gegenstation, Route/Hop und Empfangszeit.", naechsteAktion),
            Punkt(4, "Abbruchfall", statusBezeichnung, "Wenn vor oder während des Sendeschritts ein gültiger FB1-Rahmen, fremde Belegung oder Testleitungsstopp auftritt, wird der Sendebeleg als nicht gesendet markiert.", "Abbruchnotiz nennt Sperrgrund, letzten Horchfensterbefund und nächsten Nachversuch.", naechsteAktion),
            Punkt(5, "Exportübergabe", statusBezeichnung, "Der Sendebeleg wird nach dem Versuch in Feldtestbericht, Exportübersicht und Nachversuch-Auswertung übernommen.", "Exportzeile nennt Sendefreigabe, Paketnachweis, Antwortlage, Abbruchfall und nächste Aktion.", naechsteAktion)
        };
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        var statusArt = blockierend == 0 ? "OK" : "Sperre";
        var folgeAktion = statusArt == "OK"
            ? "Folgelauf durchführen und Sendebeleg danach mit Paketrahmen, Antwortlage, Abbruchfall und Exportübergabe ausfüllen."
            : freigabe.NaechsteAktion;
        var entscheidung = statusArt == "OK"
            ? "Folgelauf-Sendebeleg vorbereitbar"
            : "Folgelauf-Sendebeleg gesperrt";
        var bereich = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        // The basis line is the transmit release's Freigabezeile. The entscheidung says
        // "vorbereitbar" rather than "bereit", because the record is filled in only after the run.
        var belegzeile = $"{zeit} · Startlauf-Folgelauf-Sendebeleg · Entscheidung: {entscheidung} · Belegpunkte: {bereich} · Grundlage: {freigabe.Freigabezeile} · Nächster Schritt: {folgeAktion}";

        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg(
            erstelltAm,
            statusArt,
            statusArt == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Sendebeleg: {punkte.Length - blockierend}/{punkte.Length} Belegpunkte bereit, {blockierend} blockierend.",
            belegzeile,
            folgeAktion,
            punkte);
    }

    /// <summary>
    /// Report section for the transmit record, labelled "Belegpunkte" and built from the record's
    /// Belegzeile.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFeldversuchStartlaufFolgelaufSendebelegBerichtAbschnitt(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg beleg)
    {
        var belegpunkte = string.Join(" · ", beleg.Punkte.Select(
            punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: {punkt.Pflichtnachweis}"));

        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Feldversuch-Startlauf-Folgelauf-Sendebeleg",
            beleg.Status,
            beleg.Kurzfassung,
            beleg.Belegzeile + " · Belegpunkte: " + belegpunkte,
            beleg.NaechsteAktion);
    }

    /// <summary>
    /// Last link in the chain: creates the follow-up record from the transmit record. It evaluates
    /// the response and prepares the decision on whether to close, retry or block.
    /// </summary>
    public static FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg ErzeugeFeldversuchStartlaufFolgelaufNachlaufbeleg(
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg sendebeleg,
        DateTimeOffset erstelltAm)
    {
        FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufpunkt Punkt(
            int nummer,
            string bereich,
            string status,
            string nachlaufregel,
            string pflichtnachweis,
            string naechsteAktion)
        {
            return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufpunkt(
                nummer,
                bereich,
                status,
                nachlaufregel,
                pflichtnachweis,
                naechsteAktion,
                IstSperre(status));
        }

        // Checks the transmit record's BelegBereit flag and status. If either blocks, the
        // follow-up record is blocked as well and keeps the transmit record's NaechsteAktion.
        var belegOk = sendebeleg.BelegBereit && !IstSperre(sendebeleg.Status);
        var statusBezeichnung = belegOk ? "OK" : "Sperre";
        var naechsteAktion = belegOk
            ? "Folgelauf-Nachlaufbeleg nach dem echten Sendeschritt ausfüllen und mit Export sowie Testleitung abgleichen."
            : sendebeleg.NaechsteAktion;
        // The points move from evaluating the response to the retry decision, then export,
        // Testleitung feedback and the next run. The last point decides what follows this chain.
        var punkte = new[]
        {
            Punkt(1, "Antwortauswertung", statusBezeichnung, "ACK, NACK oder offene Antwort werden nach dem Sendebeleg bewertet.", "Nachlauf enthält ACK/NACK/offen, Gegenstation, Route/Hop, UTC-Zeit und Paket-ID.", naechsteAktion),
            Punkt(2, "Nachversuchentscheidung", statusBezeichnung, "Aus Antwortlage und Abbruchfall entsteht eine klare Entscheidung: erledigt, nachversuchen oder sperren.", "Entscheidung nennt Nachversuchgrund, Wartezeit, Zielstation und nächste Testleitungsaktion.", naechsteAktion),
            Punkt(3, "Exportabschluss", statusBezeichnung, "Sendebeleg, Antwortlage und Nachversuchentscheidung werden gemeinsam exportierbar gemacht.", "Exportzeile nennt Sendebeleg, Antwortauswertung, Nachversuchentscheidung und Downloadstatus.", naechsteAktion),
            Punkt(4, "Testleitungsrückmeldung", statusBezeichnung, "Die Testleitung bestätigt, ob der Folgelauf abgeschlossen, nachzuarbeiten oder zu wiederholen ist.", "Rückmeldung enthält Freitext, Verantwortlichen, UTC-Zeit und Bezug zur Sendefreigabe.", naechsteAktion),
            Punkt(5, "Nächster Lauf", statusBezeichnung, "Der Nachlauf nennt, ob ein weiterer Folgelauf, ein Nachversuch oder ein Abschlussbeleg folgt.", "Nächste Aktion benennt Folgelauf, Nachversuch, Abschluss oder Sperrenauflösung.", naechsteAktion)
        };
        var blockierend = punkte.Count(punkt => punkt.Blockierend);
        // Because a blocked input gives "Sperre" here too, the next action of the first blocked
        // step reaches this far through every intermediate step.
        var statusArt = blockierend == 0 ? "OK" : "Sperre";
        var folgeAktion = statusArt == "OK"
            ? "Nachlauf nach dem echten Folgelauf ausfüllen; danach Abschluss- oder Nachversuchentscheidung vorbereiten."
            : sendebeleg.NaechsteAktion;
        var entscheidung = statusArt == "OK"
            ? "Folgelauf-Nachlaufbeleg bereit"
            : "Folgelauf-Nachlaufbeleg gesperrt";
        var bereich = string.Join(", ", punkte.Select(punkt => punkt.Bereich));
        var zeit = erstelltAm.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
        var nachlaufzeile = $"{zeit} · Startlauf-Folgelauf-Nachlaufbeleg · Entscheidung: {entscheidung} · Nachlaufpunkte: {bereich} · Grundlage: {sendebeleg.Belegzeile} · Nächster Schritt: {folgeAktion}";

        // Put together like the other steps. The summary line embeds the transmit record's
        // Belegzeile, so it contains all five earlier step lines nested inside one another.
        return new FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(
            erstelltAm,
            statusArt,
            statusArt == "OK",
            punkte.Length,
            blockierend,
            $"Feldversuch-Startlauf-Folgelauf-Nachlaufbeleg: {punkte.Length - blockierend}/{punkte.Length} Nachlaufpunkte bereit, {blockierend} blockierend.",
            nachlaufzeile,
            folgeAktion,
            punkte);
    }
}
