/*
 * Judges one snapshot of the transmit/receive cycle and returns a pass/block verdict for it. The
 * send-flow and send-automation snapshots each get their own evaluation. The retry rule is
 * consulted only after a NACK or timeout. Seven checkpoints are then built in cycle order, each
 * marked "OK" or "Sperre". The first blocked checkpoint sets the overall status and the next
 * action, and the result record carries the checkpoints together with the three underlying
 * evaluations.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Verdict record: IstBestanden is true only when no checkpoint is blocked, and Wiederholung stays
/// null unless the answer event was NACK or Timeout.
/// </summary>
public sealed record Fb2TxRxZustandsmaschinenAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektAutomatikAblaufStatus Ablauf,
    Fb2DirektSendeautomatikBewertung Sendeautomatik,
    Fb2DirektWiederholBewertung? Wiederholung,
    IReadOnlyList<Fb2TxRxZustandsmaschinenPunkt> Punkte);

public static class Fb2TxRxZustandsmaschine
{
    /// <summary>
    /// Prüft die geregelte TX/RX-Folge: Frequenz frei, Auftrag senden, Sendemotor,
    /// wieder RX und danach ACK/NACK/Timeout mit gezielter Wiederholung.
    /// </summary>
    public static Fb2TxRxZustandsmaschinenAbnahme Pruefe(Fb2TxRxZustandsmaschinenLage lage)
    {
        // The nested snapshots are read directly in the checkpoints, so a missing one is rejected
        // here rather than failing partway through.
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.AblaufLage);
        ArgumentNullException.ThrowIfNull(lage.SendeautomatikLage);

        var ablauf = Fb2DirektAutomatikAblaufPruefung.Bewerte(lage.AblaufLage);
        var sendeautomatik = Fb2DirektSendeautomatikPruefung.Bewerte(lage.SendeautomatikLage);
        // The retry rule runs only for NACK or Timeout; for Ack and Keine the value is null, which
        // checkpoint 07 uses to pick its evidence text.
        var wiederholung = lage.Antwortereignis is Fb2TxRxAntwortereignis.Nack or Fb2TxRxAntwortereignis.Timeout
            ? Fb2DirektWiederholregel.Bewerte(new Fb2DirektWiederholLage(
                lage.Sequenznummer,
                lage.BisherigeWiederholungen,
                lage.MaximaleWiederholungen,
                lage.WiederholauftragBereitsBereit))
            : null;

        // An ACK counts as prepared outright. For NACK or Timeout, the retry rule must either
        // allow queueing or report the retry job as already ready. Keine and any other value yield
        // false.
        var ruecksendungVorbereitet = lage.Antwortereignis switch
        {
            Fb2TxRxAntwortereignis.Ack => true,
            Fb2TxRxAntwortereignis.Nack or Fb2TxRxAntwortereignis.Timeout =>
                wiederholung?.DarfEinreihen == true
                || wiederholung?.Entscheid == Fb2DirektWiederholEntscheid.BereitsBereit,
            _ => false
        };

        // The array order matters: the first blocked entry decides the verdict. For example, with
        // audio input off and the frequency busy, checkpoint 01 "Hören" is reported even though 02
        // is blocked as well.
        var punkte = new[]
        {
            Punkt(
                "01",
                "Hören",
                lage.AblaufLage.AudioEingangAktiv && lage.AblaufLage.DauerRxAktiv,
                $"Audio-RX {(lage.AblaufLage.AudioEingangAktiv ? "aktiv" : "aus")}, Dauer-RX {(lage.AblaufLage.DauerRxAktiv ? "aktiv" : "aus")}.",
                "Audioeingang und FB2-Dauer-RX vor jeder TX-Entscheidung aktivieren."),
            Punkt(
                "02",
                "Frequenz frei",
                lage.AblaufLage.KanalFreiPruefungAktiv
                && lage.AblaufLage.FbHorchfensterAktiv
                && lage.FrequenzFrei
                && !lage.Fb2SignalVorTxErkannt,
                lage.Fb2SignalVorTxErkannt
                    ? "Bekanntes FB2-Signal im Horchfenster erkannt."
                    : $"Kanalprüfung {(lage.AblaufLage.KanalFreiPruefungAktiv ? "aktiv" : "aus")}, Horchfenster {(lage.AblaufLage.FbHorchfensterAktiv ? "aktiv" : "aus")}, Frequenz {(lage.FrequenzFrei ? "frei" : "belegt")}.",
                "Vor TX auf freie Frequenz und bekannte FB2-Rahmen hören."),
            Punkt(
                "03",
                "Vor-TX-Freigabe",
                ablauf.Phase == Fb2DirektAutomatikPhase.AuftragPruefen
                && ablauf.DarfAutomatischHandeln
                && sendeautomatik.DarfStarten,
                $"{ablauf.Status}; {sendeautomatik.Status}",
                "Auftrag erst senden, wenn Ablauf, Kanalwache, Audio, PTT und Sendesicherheit grün sind."),
            Punkt(
                "04",
                "Sendemotor",
                lage.RahmenGesendet
                && !lage.SendeautomatikLage.PttAktiv
                && !lage.SendeautomatikLage.SendemotorLaeuft,
                lage.RahmenGesendet
                    ? "Rahmen wurde durch den Sendemotor ausgegeben; PTT ist danach nicht mehr aktiv."
                    : "Noch kein gesendeter FB2-Rahmen nachgewiesen.",
                "Sendemotor muss genau einen Rahmen ausgeben und danach PTT freigeben."),
            Punkt(
                "05",
                "RX nach TX",
                lage.RxNachTxWiederAktiv,
                lage.RxNachTxWiederAktiv
                    ? "Audio-RX, Dauer-RX und Horchfenster sind nach TX wieder aktiv."
                    : "Nach TX ist RX nicht wieder vollständig aktiv.",
                "Nach jeder Aussendung automatisch zurück auf Empfang schalten."),
            Punkt(
                "06",
                "Antwortlage",
                lage.Antwortereignis != Fb2TxRxAntwortereignis.Keine,
                FormatiereAntwortlage(lage.Antwortereignis),
                "Auf ACK, NACK oder Timeout warten und das Ergebnis eindeutig dem Paket zuordnen."),
            Punkt(
                "07",
                "ACK oder Wiederholung",
                ruecksendungVorbereitet,
                lage.Antwortereignis == Fb2TxRxAntwortereignis.Ack
                    ? "ACK empfangen; keine Wiederholung nötig."
                    : wiederholung is null
                        ? "Noch keine geregelte Wiederholung vorhanden."
                        : $"{wiederholung.Status} {wiederholung.Detail}",
                "Bei ACK abschließen; bei NACK oder Timeout genau eine gezielte Wiederholung vorbereiten.")
        };

        // The checkpoint status strings are set only by Punkt, so matching the literal "Sperre"
        // finds every blocked point.
        var erstePunktSperre = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var istBestanden = erstePunktSperre == null;
        var status = istBestanden
            ? "FB2-TX/RX-Zustandsmaschine bereit."
            : $"FB2-TX/RX-Zustandsmaschine gesperrt: {erstePunktSperre!.Bereich}.";

        // The count covers OK points only; with five passing checkpoints the text reads "5/7
        // Zustände geregelt." followed by the answer event's enum name.
        var detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Zustände geregelt. Antwort: {lage.Antwortereignis}.";
        // When nothing is blocked, a fixed instruction to keep the automatic loop running is used
        // instead of a checkpoint's action.
        var naechsteAktion = erstePunktSperre?.NaechsteAktion
            ?? "Automatische TX/RX-Schleife mit Warteschlange, ACK und Timeout aktiv betreiben.";

        return new Fb2TxRxZustandsmaschinenAbnahme(
            istBestanden,
            status,
            detail,
            naechsteAktion,
            ablauf,
            sendeautomatik,
            wiederholung,
            punkte);
    }

    /// <summary>
    /// Maps the boolean to the "OK"/"Sperre" status. A passing point has its next action replaced
    /// by "Keine Aktion nötig.", so only blocked points carry an instruction.
    /// </summary>
    private static Fb2TxRxZustandsmaschinenPunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
    {
        return new Fb2TxRxZustandsmaschinenPunkt(
            nummer,
            bereich,
            ok ? "OK" : "Sperre",
            nachweis,
            ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Any event other than Ack, Nack or Timeout, including Keine, falls to the waiting text.
    /// </summary>
    private static string FormatiereAntwortlage(Fb2TxRxAntwortereignis antwort)
    {
        return antwort switch
        {
            Fb2TxRxAntwortereignis.Ack => "ACK empfangen und dem offenen Paket zugeordnet.",
            Fb2TxRxAntwortereignis.Nack => "NACK empfangen; gezielte Wiederholung prüfen.",
            Fb2TxRxAntwortereignis.Timeout => "ACK-Timeout fällig; gezielte Wiederholung prüfen.",
            _ => "Noch keine Antwort und kein Timeout."
        };
    }
}
