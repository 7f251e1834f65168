/*
 * Grades a two-station live FB2 exchange and the app's RX/TX coupling from snapshot records. Each
 * check becomes a numbered step with the status "OK", "Bereit", "Offen", "Wartet" or "Sperre".
 * Bewerte runs seven step checks in a fixed order over one Fb2ZweiStationenLivePraxisLage. From
 * the first blocking step, the first open step and the count of satisfied steps it builds a
 * summary, a log line, a next action and a completion flag. BewerteAppRxTxKopplung does the same
 * for eight coupling points built through Punkt. The ACK/repeat step matches a decoded control
 * frame against the test TX frame through RueckmeldungPasstZumTestTx.
 */
using System;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Stateless: every method reads only its arguments, so calls can run in any order and repeat
/// freely.
/// </summary>
public static class Fb2ZweiStationenLivePraxis
{
    /// <summary>
    /// Every step is evaluated even when an earlier one blocks. The result is derived only
    /// afterwards, so one call always yields all seven steps for display.
    /// </summary>
    public static Fb2ZweiStationenLivePraxisStatus Bewerte(Fb2ZweiStationenLivePraxisLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // Array order matters: it decides which blocker or open step wins for summary and next
        // action, and the order of entries in the log line.
        var schritte = new[]
        {
            BewerteVorbereitung(lage),
            BewerteRxKette(lage),
            BewerteTestTx(lage),
            BewerteGegenstationsRx(lage),
            BewerteRueckweg(lage),
            BewerteAuftragsbindung(lage),
            BewerteMeshBeobachtung(lage)
        };
        // Only the first "Sperre" in step order is reported, so a block in step 01 hides a later
        // block in step 05.
        var blocker = schritte.FirstOrDefault(schritt => schritt.Status == "Sperre");
        // "Wartet" (only produced by the RX chain) is treated like "Offen" for choosing the next
        // action, but it does not count as satisfied below.
        var offen = schritte.FirstOrDefault(schritt => schritt.Status is "Offen" or "Wartet");
        // "Bereit" counts as satisfied, so a prepared but unsent test TX still lets the round trip
        // reach 7/7.
        var belegt = schritte.Count(schritt => schritt.Status is "OK" or "Bereit");
        // Example: statuses OK, OK, Bereit, Offen, Offen, Offen, Bereit give no blocker and belegt
        // = 4, so the text reads "4/7 Schritt(e) belegt" and the next action comes from step 04.
        var zusammenfassung = blocker is not null
            ? $"Zwei-Stationen-Livepraxis gesperrt: {blocker.Name}."
            : belegt == schritte.Length
                ? "Zwei-Stationen-Livepraxis: Rundlauf vollständig belegt."
                : $"Zwei-Stationen-Livepraxis: {belegt}/{schritte.Length} Schritt(e) belegt.";
        // Station pair, frequency, mode and then each step as number plus status, e.g. "01 OK · 02
        // Wartet", joined with " · ".
        var protokollzeile =
            $"{lage.EigeneStation} ↔ {lage.Gegenstation} · {lage.Frequenz} · {lage.Betriebsart} · Modus {lage.ModusName} · " +
            string.Join(" · ", schritte.Select(schritt => schritt.Nummer + " " + schritt.Status));
        // The fixed closing text is reached only when no step is "Sperre", "Offen" or "Wartet",
        // i.e. all seven are "OK" or "Bereit".
        var naechsteAktion = blocker?.NaechsteAktion
            ?? offen?.NaechsteAktion
            ?? "QSO-Protokoll speichern; automatische Wiederholung und Mesh-Weiterleitung nur mit eindeutigem Bezug weiterlaufen lassen.";

        // The completion flag is true only with no blocker and all seven steps counted as
        // satisfied.
        return new Fb2ZweiStationenLivePraxisStatus(
            zusammenfassung,
            protokollzeile,
            naechsteAktion,
            blocker is null && belegt == schritte.Length,
            schritte);
    }

    /// <summary>
    /// Unlike Bewerte, readiness here comes from the separate ausloesbar condition, not from
    /// counting point statuses.
    /// </summary>
    public static Fb2AppRxTxLiveBewertung BewerteAppRxTxKopplung(Fb2AppRxTxLiveLage lage)
    {
        // A null snapshot throws before any point is built.
        ArgumentNullException.ThrowIfNull(lage);

        // PTT counts as safe when it is off, or when it is on while the send-engine automation is
        // active or planned; manual PTT without automation blocks.
        var pttSicher = !lage.PttAktiv || lage.SendemotorAutomatikAktivOderGeplant;
        // Without a known TX frame this is vacuously true, so a first run is not blocked by the
        // RX-after-TX point.
        var rxNachTxBereit = !lage.LetzterTxFb2RahmenVorhanden || lage.RxNachTxWiederAktiv;
        // How a failed check is rated comes from Punkt's flags: 01–04 become "Offen"; 05 and 08
        // become "Sperre". 06 is "Bereit" before any TX. 07 is "Bereit" only while no TX frame is
        // known; after a TX a missing reply makes it "Sperre".
        var punkte = new[]
        {
            Punkt("01", "RX",
                lage.AudioRxAktiv && lage.Fb2DauerRxAktiv,
                "Audio-RX und FB2-Dauer-RX laufen.",
                "Audioeingang und FB2-Dauer-RX starten.",
                offenStattSperre: true),
            Punkt("02", "Kanalwache",
                lage.KanalwaechterAktiv,
                "Kanalwache und FB2-/FB2L-Horchfenster sind aktiv.",
                "Kanalwache und Horchfenster einschalten.",
                offenStattSperre: true),
            Punkt("03", "Warteschlange",
                lage.WarteschlangeHatFaelligenFb2Auftrag,
                "Ein sendefähiger FB2-Auftrag liegt in der Warteschlange.",
                "Nachricht an Rufzeichen oder ALLE in die Warteschlange legen.",
                offenStattSperre: true),
            Punkt("04", "Sendemotor-Automatik",
                lage.SendemotorAutomatikAktivOderGeplant,
                "Sendemotor-Automatik ist aktiv oder geplant.",
                "Automatischen Sendemotor planen oder starten.",
                offenStattSperre: true),
            Punkt("05", "PTT-Lage",
                pttSicher,
                "PTT ist aus oder wird durch die Automatik geführt.",
                "Manuelle PTT ausschalten; nur Warteschlange und Automatik nutzen.",
                offenStattSperre: false),
            Punkt("06", "TX-Nachweis",
                lage.LetzterTxFb2RahmenVorhanden,
                "Letzter TX ist als FB2-Rahmen bekannt.",
                "Ersten FB2-TX über die Warteschlange ausführen.",
                offenStattSperre: false,
                bereitStattOffen: true),
            Punkt("07", "RX-Rückmeldung",
                lage.LetzterRxRueckmeldungVorhanden,
                "Eine passende RX-Rückmeldung ist bekannt.",
                "Auf ACK/Wiederholen oder Gegenstations-RX warten.",
                offenStattSperre: false,
                bereitStattOffen: !lage.LetzterTxFb2RahmenVorhanden),
            Punkt("08", "RX nach TX",
                rxNachTxBereit,
                lage.LetzterTxFb2RahmenVorhanden
                    ? "RX, Kanalwache und Horchfenster sind nach TX wieder aktiv."
                    : "Noch kein TX-Nachweis; RX-Rückkehr ist für den nächsten TX vorgemerkt.",
                "Nach TX Audio-RX, Dauer-RX, Kanalwache und Horchfenster automatisch wieder aktivieren.")
        };
        // Only "Sperre" blocks. "Bereit" points neither block nor supply the next action, since
        // the open search below matches "Offen" only.
        var blocker = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var offen = punkte.FirstOrDefault(punkt => punkt.Status == "Offen");
        // Covers the conditions of points 01–05 and 08 but not the TX proof or RX reply, so the
        // coupling can be ready before the first transmission.
        var ausloesbar =
            lage.AudioRxAktiv &&
            lage.Fb2DauerRxAktiv &&
            lage.KanalwaechterAktiv &&
            lage.WarteschlangeHatFaelligenFb2Auftrag &&
            lage.SendemotorAutomatikAktivOderGeplant &&
            pttSicher &&
            rxNachTxBereit;
        // Both are needed: ausloesbar alone ignores a "Sperre" from point 07 after a TX without a
        // reply.
        var fertig = blocker is null && ausloesbar;
        // When there is neither a blocker nor an open point, the waiting text falls back to the
        // word "Nachweis".
        var zusammenfassung = blocker is not null
            ? $"App-RX/TX-Kopplung gesperrt: {blocker.Bereich}."
            : fertig
                ? "App-RX/TX-Kopplung bereit."
                : $"App-RX/TX-Kopplung wartet: {offen?.Bereich ?? "Nachweis"}.";
        // The count includes "Bereit" points, e.g. before any TX with everything else satisfied it
        // reads "8/8", since 06 and 07 are "Bereit".
        var protokollzeile =
            $"{punkte.Count(punkt => punkt.Status is "OK" or "Bereit")}/{punkte.Length} Kopplungspunkte bereit. " +
            "Bewertet werden RX, Kanalwache, Warteschlange, Sendemotor, PTT-Lage, TX-Nachweis und RX-Rückkehr.";
        // Without a blocker or open point, the advice depends on whether an RX reply is already
        // known.
        var naechsteAktion = blocker?.NaechsteAktion
            ?? offen?.NaechsteAktion
            ?? (lage.LetzterRxRueckmeldungVorhanden
                ? "Rundlauf dokumentieren und nächsten Auftrag wieder ausschließlich über die Warteschlange einreihen."
                : "Automatik laufen lassen und Rückmeldung dem Auftrag zuordnen.");

        return new Fb2AppRxTxLiveBewertung(
            fertig,
            zusammenfassung,
            protokollzeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// The safety condition is checked before the station names, so an active PTT or send path
    /// blocks even when the pair is unnamed. Productive FB2 TX must still be reported as blocked
    /// for this step to pass.
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteVorbereitung(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.PttAktiv || lage.SendepfadLaeuft || !lage.ProduktiverFb2TxWeiterGesperrt)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "01",
                "Sicherheit",
                "Sperre",
                "PTT, Sendepfad oder unkontrollierter produktiver FB2-TX ist nicht sicher begrenzt.",
                "PTT ausschalten, laufende Sendung beenden und nur Warteschlangen-Automatik zulassen.");
        }

        // Whitespace-only call signs count as missing and leave the step open rather than blocked.
        if (string.IsNullOrWhiteSpace(lage.EigeneStation) || string.IsNullOrWhiteSpace(lage.Gegenstation))
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "01",
                "Sicherheit",
                "Offen",
                "Stationspaar ist noch nicht vollständig benannt.",
                "Eigenes Rufzeichen und Gegenstation prüfen.");
        }

        return new Fb2ZweiStationenLivePraxisSchritt(
            "01",
            "Sicherheit",
            "OK",
            "Stationspaar ist benannt, PTT ist aus und unkontrollierter FB2-TX bleibt gesperrt.",
            "RX-Kette prüfen.");
    }

    /// <summary>
    /// Checks run in chain order and report only the first gap. Missing audio or continuous RX
    /// gives "Offen"; a missing channel check or FB1 listen window gives "Wartet".
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteRxKette(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (!lage.AudioEingangAktiv)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "02",
                "RX-Kette",
                "Offen",
                "Audioeingang ist nicht aktiv.",
                "Audioeingang starten.");
        }

        if (!lage.DauerRxAktiv)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "02",
                "RX-Kette",
                "Offen",
                "FB2-Dauer-RX ist noch nicht aktiv.",
                "FB2-Dauer-RX starten.");
        }

        if (!lage.KanalpruefungAktiv || !lage.Fb1HorchfensterAktiv)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "02",
                "RX-Kette",
                "Wartet",
                "Kanalprüfung oder FB1-Horchfenster ist nicht aktiv.",
                "Kanalprüfung und FB1-Horchfenster einschalten.");
        }

        return new Fb2ZweiStationenLivePraxisSchritt(
            "02",
            "RX-Kette",
            "OK",
            "Audioeingang, Dauer-RX, Kanalprüfung und FB1-Horchfenster sind aktiv.",
            "Nachricht in die Warteschlange legen und Automatiklauf beobachten.");
    }

    /// <summary>
    /// Three stages: no frame gives "Offen", a frame without a send time gives "Bereit", and a
    /// frame with a send time gives "OK".
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteTestTx(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.TestTxRahmen is null)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "03",
                "Automatik-TX",
                "Offen",
                "Noch kein FB2-Nutzdatenrahmen für den Automatiklauf ist vorbereitet.",
                "Nachricht in die Warteschlange legen oder Zwei-Stationen-Testauftrag koppeln.");
        }

        // The mode's definition is looked up only to show its Kurzname in the evidence text.
        var definition = Fb2ModusKatalog.Hole(lage.TestTxRahmen.Kopf.Modus);
        var rahmen = $"{definition.Kurzname}, Sequenz {lage.TestTxRahmen.Kopf.Sequenznummer}, {lage.TestTxRahmen.Kopf.Absender} → {lage.TestTxRahmen.Kopf.Empfaenger}.";
        if (lage.TestTxGesendetAm is null)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "03",
                "Automatik-TX",
                "Bereit",
                "Automatik-TX ist vorbereitet: " + rahmen,
                "Sendeautomatik mit Kanalwächter laufen lassen.");
        }

        return new Fb2ZweiStationenLivePraxisSchritt(
            "03",
            "Automatik-TX",
            "OK",
            $"Automatik-TX wurde gesendet: {rahmen} Zeit {FormatiereZeit(lage.TestTxGesendetAm)}.",
            "Gegenstation muss den FB2-Rahmen im Live-RX sehen.");
    }

    /// <summary>
    /// A missing frame leaves the step open, a wrong frame kind or a mismatch blocks it, and
    /// otherwise it passes.
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteGegenstationsRx(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.GegenstationsRxRahmen is null)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "04",
                "Gegenstations-RX",
                "Offen",
                "Noch kein FB2-Paketrahmen als Gegenstations-RX belegt.",
                "Gegenstation hört mit FB2-Dauer-RX und bestätigt den Paketrahmen.");
        }

        // Only packet frames are accepted as the remote station's reception of the test TX.
        if (lage.GegenstationsRxRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "04",
                "Gegenstations-RX",
                "Sperre",
                "Der gemerkte Rahmen ist kein FB2-Paketrahmen.",
                "Erneut auf einen gültigen FB2-Paketrahmen hören.");
        }

        // Sender and receiver are compared case-insensitively but without the trimming
        // IstGleichesRufzeichen applies. Sequence, mode and payload checksum must match exactly.
        // Without a test TX frame this is always false.
        var passt =
            lage.TestTxRahmen is not null &&
            lage.GegenstationsRxRahmen.Kopf.Sequenznummer == lage.TestTxRahmen.Kopf.Sequenznummer &&
            lage.GegenstationsRxRahmen.Kopf.Modus == lage.TestTxRahmen.Kopf.Modus &&
            lage.GegenstationsRxRahmen.Kopf.Absender.Equals(lage.TestTxRahmen.Kopf.Absender, StringComparison.OrdinalIgnoreCase) &&
            lage.GegenstationsRxRahmen.Kopf.Empfaenger.Equals(lage.TestTxRahmen.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase) &&
            lage.GegenstationsRxRahmen.Kopf.NutzdatenPruefsumme == lage.TestTxRahmen.Kopf.NutzdatenPruefsumme;
        // Without a test TX frame, the mismatch check is skipped, so any received packet frame
        // passes this step.
        if (lage.TestTxRahmen is not null && !passt)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "04",
                "Gegenstations-RX",
                "Sperre",
                "Gegenstations-RX passt nicht zu Sequenz, Richtung, Modus oder Nutzdaten-CRC des Automatik-TX.",
                "Wiederholung über Warteschlange prüfen oder RX-Zuordnung korrigieren.");
        }

        // A missing receive time does not fail the step; it only changes the wording.
        var zeit = lage.GegenstationsRxAm is null ? "ohne Zeitstempel" : "Zeit " + FormatiereZeit(lage.GegenstationsRxAm);
        return new Fb2ZweiStationenLivePraxisSchritt(
            "04",
            "Gegenstations-RX",
            "OK",
            $"FB2-Paketrahmen Sequenz {lage.GegenstationsRxRahmen.Kopf.Sequenznummer} passt; {zeit}.",
            "Auto-OK oder Wiederholen-Rückweg beobachten.");
    }

    /// <summary>
    /// The order is: presence, frame kind, decoding, then binding to the test TX. The first failing
    /// check decides the result.
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteRueckweg(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.RueckmeldungRxRahmen is null)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "05",
                "ACK/Wiederholen-RX",
                "Offen",
                "Noch kein FB2-Steuerrahmen für OK/Wiederholen empfangen.",
                "Gegenstation lässt Auto-OK oder Wiederholen über die Warteschlange laufen.");
        }

        // ACK/repeat replies must arrive as control frames; any other frame kind blocks.
        if (lage.RueckmeldungRxRahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "05",
                "ACK/Wiederholen-RX",
                "Sperre",
                "Der Rückweg-Rahmen ist kein FB2-Steuerrahmen.",
                "ACK/Wiederholen erneut als Steuerrahmen empfangen.");
        }

        // Decoding failure or a null decoded content both block, and the decoder's error text is
        // appended to the evidence.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(
                lage.RueckmeldungRxRahmen,
                out var inhalt,
                out var dekodierfehler) ||
            inhalt is null)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "05",
                "ACK/Wiederholen-RX",
                "Sperre",
                "Steuerrahmen ist kein gültiges OK/Wiederholen: " + dekodierfehler,
                "Gültigen FB2-ACK/NACK-Steuerrahmen empfangen.");
        }

        // Binding is checked only when a test TX frame exists; without one, any validly decoded
        // ACK/NACK passes.
        if (lage.TestTxRahmen is not null && !RueckmeldungPasstZumTestTx(lage.TestTxRahmen, lage.RueckmeldungRxRahmen, inhalt, out var zuordnungsfehler))
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "05",
                "ACK/Wiederholen-RX",
                "Sperre",
                "ACK/Wiederholen passt nicht zum Test-TX: " + zuordnungsfehler,
                "Auf den ACK/NACK-Rahmen zum richtigen Test-TX warten; falsche Rückmeldung nicht als Rundlauf werten.");
        }

        // Every kind other than Ack is shown as "Wiederholen".
        var art = inhalt.Art == Fb2MvpRueckmeldungArt.Ack ? "OK" : "Wiederholen";
        var zeit = lage.RueckmeldungRxAm is null ? "ohne Zeitstempel" : "Zeit " + FormatiereZeit(lage.RueckmeldungRxAm);
        return new Fb2ZweiStationenLivePraxisSchritt(
            "05",
            "ACK/Wiederholen-RX",
            "OK",
            $"{art} für Sequenz {inhalt.Sequenznummer}, Nutzdaten-CRC {inhalt.NutzdatenPruefsumme:X4}; {zeit}.",
            "ACK/Wiederholen dem Testauftrag zuordnen.");
    }

    /// <summary>
    /// The blocked flag is checked first, so it wins even when the binding is also marked
    /// confirmed.
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteAuftragsbindung(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.AckNackAuftragsbindungGesperrt)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "06",
                "Auftragsbindung",
                "Sperre",
                "ACK/Wiederholen wurde empfangen, passt aber nicht sicher zum Testauftrag.",
                "Sequenz, Originalrichtung, Beobachtungsfenster und CRC prüfen.");
        }

        if (!lage.AckNackAuftragsbindungBestaetigt)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "06",
                "Auftragsbindung",
                "Offen",
                "ACK/Wiederholen ist noch nicht gegen den Testauftrag bestätigt.",
                "ACK/NACK-Auftragsbindung prüfen.");
        }

        return new Fb2ZweiStationenLivePraxisSchritt(
            "06",
            "Auftragsbindung",
            "OK",
            "ACK/Wiederholen passt zu Auftrag, Sequenz, Richtung, Zeitfenster und Nutzdaten-CRC.",
            "Rundlauf dokumentieren.");
    }

    /// <summary>
    /// Matches the status text case-insensitively for either marker; the text must not be null, or
    /// Contains throws NullReferenceException.
    /// </summary>
    private static Fb2ZweiStationenLivePraxisSchritt BewerteMeshBeobachtung(Fb2ZweiStationenLivePraxisLage lage)
    {
        if (lage.MeshAndockStatus.Contains("FB2-Rahmen", StringComparison.OrdinalIgnoreCase) ||
            lage.MeshAndockStatus.Contains("FB2L", StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "07",
                "Mesh-Beobachtung",
                "OK",
                lage.MeshAndockStatus + " Keine automatische Nutzdaten-Weiterleitung.",
                "Mesh-Beobachtung dokumentieren; Weiterleitung bleibt gesperrt.");
        }

        // Without a marker hit, the step is "Bereit" as long as continuous RX runs, since that RX
        // is what would produce hits.
        if (lage.DauerRxAktiv)
        {
            return new Fb2ZweiStationenLivePraxisSchritt(
                "07",
                "Mesh-Beobachtung",
                "Bereit",
                "FB2-Live-RX kann FB2-/FB2L-Treffer als Mesh-Andockpunkt beobachten.",
                "Auf FB2-/FB2L-Treffer warten; keine Weiterleitung starten.");
        }

        return new Fb2ZweiStationenLivePraxisSchritt(
            "07",
            "Mesh-Beobachtung",
            "Offen",
            "Mesh-Beobachtung wartet auf aktiven FB2-Live-RX.",
            "FB2-Dauer-RX starten.");
    }

    /// <summary>
    /// Converts to the machine's local time zone with a 24-hour clock; null gives "-".
    /// </summary>
    private static string FormatiereZeit(DateTimeOffset? zeit)
    {
        return zeit?.ToLocalTime().ToString("HH:mm:ss") ?? "-";
    }

    /// <summary>
    /// Checks run in a fixed order and stop at the first mismatch, whose text is returned in
    /// fehler. Example: for a test TX from A to B, the reply frame must travel B → A, and its
    /// content must name A → B as the original direction.
    /// </summary>
    private static bool RueckmeldungPasstZumTestTx(
        Fb2Rahmen testTxRahmen,
        Fb2Rahmen rueckmeldungRahmen,
        Fb2MvpRueckmeldungInhalt inhalt,
        out string fehler)
    {
        // The expected mode is resolved up front because the decoded content carries the mode as a
        // short name, not as a mode value.
        var erwarteterModus = Fb2ModusKatalog.Hole(testTxRahmen.Kopf.Modus);
        if (inhalt.Sequenznummer != testTxRahmen.Kopf.Sequenznummer)
        {
            fehler = $"Sequenz {inhalt.Sequenznummer} statt {testTxRahmen.Kopf.Sequenznummer}.";
            return false;
        }

        if (!IstGleichesRufzeichen(inhalt.OriginalAbsender, testTxRahmen.Kopf.Absender) ||
            !IstGleichesRufzeichen(inhalt.OriginalEmpfaenger, testTxRahmen.Kopf.Empfaenger))
        {
            fehler = $"ORIG {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger} passt nicht zu {testTxRahmen.Kopf.Absender} → {testTxRahmen.Kopf.Empfaenger}.";
            return false;
        }

        // The reply's own header must be the reverse of the test TX direction, checked separately
        // from the original direction inside the content.
        if (!IstGleichesRufzeichen(rueckmeldungRahmen.Kopf.Absender, testTxRahmen.Kopf.Empfaenger) ||
            !IstGleichesRufzeichen(rueckmeldungRahmen.Kopf.Empfaenger, testTxRahmen.Kopf.Absender))
        {
            fehler = $"Rückweg {rueckmeldungRahmen.Kopf.Absender} → {rueckmeldungRahmen.Kopf.Empfaenger} passt nicht zum erwarteten Rückweg {testTxRahmen.Kopf.Empfaenger} → {testTxRahmen.Kopf.Absender}.";
            return false;
        }

        // The mode short names are compared case-insensitively.
        if (!inhalt.ModusKurzname.Equals(erwarteterModus.Kurzname, StringComparison.OrdinalIgnoreCase))
        {
            fehler = $"Modus {inhalt.ModusKurzname} statt {erwarteterModus.Kurzname}.";
            return false;
        }

        // A null checksum in the content would compare unequal and be printed as "fehlt".
        if (inhalt.KopfPruefsumme != testTxRahmen.Kopf.KopfPruefsumme)
        {
            fehler = $"Kopf-CRC {FormatierePruefsumme(inhalt.KopfPruefsumme)} statt {testTxRahmen.Kopf.KopfPruefsumme:X4}.";
            return false;
        }

        if (inhalt.NutzdatenPruefsumme != testTxRahmen.Kopf.NutzdatenPruefsumme)
        {
            fehler = $"Nutzdaten-CRC {FormatierePruefsumme(inhalt.NutzdatenPruefsumme)} statt {testTxRahmen.Kopf.NutzdatenPruefsumme:X4}.";
            return false;
        }

        // On success fehler is empty rather than null.
        fehler = string.Empty;
        return true;
    }

    /// <summary>
    /// Matches after normalising both sides, so "ab1cd " equals "AB1CD"; two null or blank values
    /// count as equal.
    /// </summary>
    private static bool IstGleichesRufzeichen(string links, string rechts)
    {
        return NormalisiereRufzeichen(links).Equals(NormalisiereRufzeichen(rechts), StringComparison.OrdinalIgnoreCase);
    }

    private static string NormalisiereRufzeichen(string text)
    {
        // Null becomes empty, so callers never see an exception for a missing call sign.
        return (text ?? string.Empty).Trim().ToUpperInvariant();
    }

    private static string FormatierePruefsumme(ushort? pruefsumme)
    {
        // Four uppercase hex digits with zero padding, e.g. 255 becomes "00FF"; null becomes
        // "fehlt".
        return pruefsumme?.ToString("X4") ?? "fehlt";
    }

    /// <summary>
    /// Internal so other classes in the assembly can build points with the same rating rules.
    /// </summary>
    internal static Fb2AppRxTxLivePunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion,
        bool offenStattSperre = false,
        bool bereitStattOffen = false)
    {
        // Precedence when not ok: bereitStattOffen wins over offenStattSperre, and with neither
        // set the point blocks.
        var status = ok ? "OK" : bereitStattOffen ? "Bereit" : offenStattSperre ? "Offen" : "Sperre";
        // Failed points get their status prefixed to the evidence, e.g. "Offen: Kanalwache und …",
        // while OK points keep the text unchanged.
        return new Fb2AppRxTxLivePunkt(
            nummer,
            bereich,
            status,
            ok ? nachweis : status + ": " + nachweis,
            naechsteAktion);
    }
}
