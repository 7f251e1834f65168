/*
 * Builds the ACK/NACK order binding for the two-station FB2 MVP test. It checks a received
 * feedback frame against the order, the hard release and the passive observation, then checks the
 * reception time against the observation window, the assignment made by the RX check, and the
 * local TX safety state. The results become five check points. The overall status, summary,
 * one-line record and next action are all derived from those points, and the returned record
 * carries the order's identity fields with them. The method keeps no state, so each call judges
 * only the values passed in.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Binds a received ACK/NACK control frame to exactly one test order: same order, sequence,
    /// mode and direction as the passive observation expects, received inside the observation
    /// window and assigned by the feedback RX check. Nothing here sends or repeats anything.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung ErzeugeFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag,
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe freigabe,
        FunkbrueckeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung beobachtung,
        Fb2MvpRueckmeldungRxErgebnis rueckmeldungRx,
        Fb2Rahmen? empfangenerRueckmeldungsRahmen,
        DateTimeOffset? rueckmeldungEmpfangenAm,
        DateTimeOffset jetzt,
        bool pttAktiv,
        bool irgendeinSenderLaeuft,
        bool produktiverTxBleibtGesperrt)
    {
        // Order, release and observation must name the same order and sequence; identifiers are
        // compared without regard to case, as in the observation itself.
        var auftragsBezug = auftrag.TestauftragBereit
            && string.Equals(freigabe.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            && string.Equals(beobachtung.Auftragskennung, auftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            && freigabe.Sequenznummer == auftrag.Sequenznummer
            && beobachtung.Sequenznummer == auftrag.Sequenznummer;

        // The received frame must be a control frame from the counterpart to our own station in
        // the order's mode and sequence.
        var rahmenVorhanden = empfangenerRueckmeldungsRahmen is not null;
        // The property pattern binds rahmen only when a frame exists. A missing frame therefore
        // gives false here and false for rahmenVorhanden, which point 2 shows as "Offen" rather
        // than "Sperre".
        var steuerrahmenPasst = empfangenerRueckmeldungsRahmen is { } rahmen && IstAckNackRahmenDesAuftrags(rahmen, auftrag);

        // The window starts at the test TX and lasts as long as the observation allows (5 to 300
        // s); a reception time in the future never counts.
        var fenster = TimeSpan.FromSeconds(Math.Clamp(beobachtung.BeobachtungsfensterSekunden, 5, 300));
        // Both timestamps are needed, or imFenster stays false. Example: TX sent 12:00:00, reply
        // received 12:00:40, window 30 s gives 40 s > 30 s, so point 3 shows "Warnung". With a
        // window value of 2 the clamp widens it to 5 s.
        var imFenster = beobachtung.TestTxGesendetAm is { } gesendetAm
            && rueckmeldungEmpfangenAm is { } empfangenAm
            && empfangenAm >= gesendetAm
            && empfangenAm <= jetzt
            && empfangenAm - gesendetAm <= fenster;
        // The assignment is taken as the RX check reports it; this method does not re-derive it
        // from the frame.
        var zugeordnet = rueckmeldungRx.RueckmeldungZugeordnet;
        // All three conditions must hold. An active PTT, a running sender or an unlocked
        // productive TX makes point 5 "Sperre".
        var sicherheitBereit = !pttAktiv && !irgendeinSenderLaeuft && produktiverTxBleibtGesperrt;
        // Any feedback kind other than Ack or Nack is labelled "offen". The label appears in point
        // 4, the summary, the one-line record and the result.
        var rueckmeldungTyp = rueckmeldungRx.RueckmeldungArt switch
        {
            Fb2MvpRueckmeldungArt.Ack => "ACK",
            Fb2MvpRueckmeldungArt.Nack => "NACK",
            _ => "offen"
        };

        // Points 1 and 5 can only be "OK" or "Sperre", point 2 can also be "Offen", point 3 is
        // "OK", "Warnung" or "Offen", and point 4 is "OK" or "Offen". Only points 1, 2 and 5 can
        // therefore set "Sperre".
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                1,
                "Auftragsbezug",
                auftragsBezug ? "OK" : "Sperre",
                auftragsBezug
                    ? $"Auftrag {auftrag.Auftragskennung}, Sequenz {auftrag.Sequenznummer} ist in Freigabe und Beobachtung derselbe."
                    : "Testauftrag, harte Freigabe und passive Beobachtung nennen nicht denselben Auftrag.",
                "ACK/NACK wird nur an genau den beobachteten Test-TX-Auftrag gebunden.",
                auftragsBezug ? "Empfangenen Steuerrahmen prüfen." : "Testauftrag, Freigabe und Beobachtung neu erzeugen."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                2,
                "Steuerrahmen",
                steuerrahmenPasst ? "OK" : rahmenVorhanden ? "Sperre" : "Offen",
                steuerrahmenPasst
                    ? $"FB2-Steuerrahmen {auftrag.Gegenstation} -> {auftrag.EigeneStation}, Sequenz {auftrag.Sequenznummer}, Modus {auftrag.Modus} passt zum Auftrag."
                    : rahmenVorhanden
                        ? "Empfangener Steuerrahmen passt nicht zu Richtung, Modus oder Sequenz des Auftrags."
                        : "Noch kein ACK/NACK-Steuerrahmen empfangen.",
                "Nur ein FB2-Steuerrahmen mit passender Richtung, Sequenz und Modus zählt.",
                steuerrahmenPasst ? "Empfangszeitpunkt prüfen." : rahmenVorhanden ? "Fremden Rahmen verwerfen und passiv weiter beobachten." : "Passiv auf den ACK/NACK-Steuerrahmen warten."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                3,
                "Beobachtungsfenster",
                imFenster ? "OK" : rueckmeldungEmpfangenAm.HasValue ? "Warnung" : "Offen",
                rueckmeldungEmpfangenAm is { } zeit
                    ? $"ACK/NACK empfangen um {zeit:HH:mm:ss} UTC; Fenster {beobachtung.BeobachtungsfensterSekunden:N0} s ab Test-TX."
                    : $"Fenster {beobachtung.BeobachtungsfensterSekunden:N0} s ab Test-TX; noch kein Empfang.",
                "Ein ACK/NACK außerhalb des Fensters wird nur gewarnt, nicht gebunden.",
                imFenster ? "Zuordnung der Rückmeldung prüfen." : "Timeout bewerten oder frischen Test-TX bewusst neu starten."),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                4,
                "Rückmeldung",
                zugeordnet ? "OK" : "Offen",
                zugeordnet
                    ? $"{rueckmeldungTyp} ist dem Testpaket zugeordnet: {rueckmeldungRx.Kurzfassung}"
                    : $"Rückmeldung noch nicht zugeordnet: {rueckmeldungRx.Kurzfassung}",
                "Die ACK/NACK-RX-Prüfung muss die Rückmeldung dem Testpaket zuordnen.",
                zugeordnet ? "Auftragsbindung dokumentieren." : rueckmeldungRx.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt(
                5,
                "Sicherheit/Automatik",
                sicherheitBereit ? "OK" : "Sperre",
                $"PTT {(pttAktiv ? "aktiv" : "aus")}; Sendepfad {(irgendeinSenderLaeuft ? "läuft" : "frei")}; produktiver FB2-TX {(produktiverTxBleibtGesperrt ? "gesperrt" : "offen")}; automatische Antwort nein.",
                "Die Bindung löst keine PTT, keine Antwort und keine Wiederholung aus.",
                sicherheitBereit ? "Bindung passiv auswerten." : "PTT/Sendepfad beenden und produktiven FB2-TX gesperrt halten.")
        };

        // Counts the points whose status IstSperre accepts; this count decides the overall status
        // before anything else.
        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // Confirmation needs every one of the five flags as well as zero blocking points. A reply
        // outside the window leaves bestaetigt false even when everything else matches.
        var bestaetigt = blockierend == 0 && auftragsBezug && steuerrahmenPasst && imFenster && zugeordnet && sicherheitBereit;
        // Precedence is Sperre, then OK, then Warnung, then Offen. Example: order, frame,
        // assignment and safety are fine but the reply came late, so the status becomes "Warnung"
        // if IstWarnung accepts point 3's status.
        var status = blockierend > 0
            ? "Sperre"
            : bestaetigt
                ? "OK"
                : punkte.Any(punkt => IstWarnung(punkt.Status))
                    ? "Warnung"
                    : "Offen";
        // The default branch covers "Offen", the only other status the expression above can
        // produce.
        var kurz = status switch
        {
            "OK" => $"FB2-MVP-ACK/NACK-Auftragsbindung bestätigt: {rueckmeldungTyp} gehört zu Auftrag {auftrag.Auftragskennung}, Sequenz {auftrag.Sequenznummer}.",
            "Sperre" => "FB2-MVP-ACK/NACK-Auftragsbindung gesperrt: Auftrag, Steuerrahmen oder Sicherheitslage passen nicht.",
            "Warnung" => "FB2-MVP-ACK/NACK-Auftragsbindung: Rückmeldung kam außerhalb des Beobachtungsfensters.",
            _ => "FB2-MVP-ACK/NACK-Auftragsbindung offen: noch kein passender ACK/NACK zugeordnet."
        };
        // A single line that joins status, order, station pair, sequence, feedback label and
        // window result with middle dots.
        var bindungszeile =
            $"FB2-MVP-ACK/NACK-Auftragsbindung · Status {status} · Auftrag {auftrag.Auftragskennung} · Stationen {auftrag.Stationspaar} · "
            + $"Sequenz {auftrag.Sequenznummer} · Rückmeldung {rueckmeldungTyp} · Fenster {(imFenster ? "ja" : "nein")} · Automatik nein";
        // Takes the next action of the first blocking point; otherwise the confirmation text;
        // otherwise the first warning or open point. Example: no frame yet and nothing else wrong
        // gives point 2's action, waiting passively for the ACK/NACK frame.
        var naechsteAktion = punkte.FirstOrDefault(punkt => IstSperre(punkt.Status))?.NaechsteAktion
            ?? (bestaetigt
                ? "ACK/NACK-Bindung im QSO-Protokoll festhalten und Rundlauf bewerten."
                : punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status) || punkt.Status == "Offen")?.NaechsteAktion ?? "Auftragsbindung erneut prüfen.");

        // The frame text is empty when no frame arrived. The counts come from the five points
        // built above.
        return new FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
            status,
            bestaetigt,
            steuerrahmenPasst,
            imFenster,
            zugeordnet,
            true,
            produktiverTxBleibtGesperrt,
            auftrag.EigeneStation,
            auftrag.Gegenstation,
            auftrag.Stationspaar,
            auftrag.FrequenzHz,
            auftrag.Betriebsprofil,
            auftrag.MvpModus,
            auftrag.Profil,
            auftrag.Modus,
            auftrag.Testkennung,
            auftrag.Auftragskennung,
            auftrag.Sequenznummer,
            rueckmeldungTyp,
            auftrag.ErwarteterTxRahmen,
            empfangenerRueckmeldungsRahmen?.RahmenText ?? string.Empty,
            beobachtung.TestTxGesendetAm,
            rueckmeldungEmpfangenAm,
            punkte.Length,
            blockierend,
            kurz,
            bindungszeile,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// An ACK/NACK of the order is a control frame in the order's mode and sequence, sent from the
    /// counterpart station to our own station; a frame in the reverse direction does not fit.
    /// </summary>
    private static bool IstAckNackRahmenDesAuftrags(Fb2Rahmen rahmen, FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag auftrag)
    {
        // All five header fields must match. The mode is compared with the order's MvpModus, and
        // station names ignore case, so "dk5xyz" matches "DK5XYZ".
        return rahmen.Kopf.Art == Fb2RahmenArt.Steuerung
            && rahmen.Kopf.Modus == auftrag.MvpModus
            && rahmen.Kopf.Sequenznummer == auftrag.Sequenznummer
            && string.Equals(rahmen.Kopf.Absender, auftrag.Gegenstation, StringComparison.OrdinalIgnoreCase)
            && string.Equals(rahmen.Kopf.Empfaenger, auftrag.EigeneStation, StringComparison.OrdinalIgnoreCase);
    }
}
