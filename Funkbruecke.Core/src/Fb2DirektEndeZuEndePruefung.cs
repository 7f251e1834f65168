/*
 * Turns a snapshot of ten yes/no observations from one direct FB2 run between two stations into a
 * verdict. The run covers chat queueing, automatic transmission by station A, reception and
 * automatic reply by station B, decoding and QSO completion at A, and the absence of manual PTT.
 * Bewerte turns each flag into a numbered check point through Nachweis, and the first blocked
 * point in list order decides the status text and the next action. Sender, receiver, sequence
 * number and mode from the frame header are folded into the texts.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The run is complete only when every one of these flags is true; PaketRahmen must not be null.
/// </summary>
public sealed record Fb2DirektEndeZuEndeLage(
    Fb2Rahmen PaketRahmen,
    bool NutzerHatInChatEingereiht,
    bool StationAAutomatikVorTxBereit,
    bool StationAAudioTxErfolgreich,
    bool StationBRxHatNutzdatenAngenommen,
    bool StationBAntwortAutomatischEingereiht,
    bool StationBRueckwegAutomatischGesendet,
    bool StationAHatAntwortDekodiert,
    bool StationAQsoAbgeschlossen,
    bool StationARxNachTxWiederAktiv,
    bool KeineManuellePtt);

/// <summary>
/// Status holds either "OK" or "Sperre", as set by Nachweis.
/// </summary>
public sealed record Fb2DirektEndeZuEndePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// IstVollstaendig is true exactly when no point in Punkte has the status "Sperre".
/// </summary>
public sealed record Fb2DirektEndeZuEndeBewertung(
    bool IstVollstaendig,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2DirektEndeZuEndePunkt> Punkte);

public static class Fb2DirektEndeZuEndePruefung
{
    public static Fb2DirektEndeZuEndeBewertung Bewerte(Fb2DirektEndeZuEndeLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.PaketRahmen);

        // The mode is resolved up front because point 03 and the detail line both show its display
        // name.
        var modus = Fb2ModusKatalog.Hole(lage.PaketRahmen.Kopf.Modus);
        // Array order differs from the record's field order: point 04 (RX after TX) precedes point
        // 05. This array order decides which blocked point is reported.
        var punkte = new[]
        {
            Nachweis("01", "Chat und Warteschlange", lage.NutzerHatInChatEingereiht, "Der Nutzer hat nur den Chattext in die Warteschlange gelegt.", "Nachricht im Chat schreiben, Ziel wählen und einreihen; keine Sendetaste verwenden."),
            Nachweis("02", "Vor-TX-Automatik", lage.StationAAutomatikVorTxBereit, "Station A hat Automatik, Kanalwache, Horchfenster, Audio und Sendesicherheit vor TX grün.", "Sendeautomatik prüfen und blockierenden Punkt beheben."),
            Nachweis("03", "Audio-TX Station A", lage.StationAAudioTxErfolgreich, $"Station A hat Sequenz {lage.PaketRahmen.Kopf.Sequenznummer} als {modus.AnzeigeName} über Audio gesendet.", "Audioausgang, Modus und Sendemotor prüfen."),
            Nachweis("04", "RX nach TX", lage.StationARxNachTxWiederAktiv, "Station A ist nach der Aussendung wieder in RX, Kanalwache und Horchfenster.", "RX nach TX automatisch wieder aktivieren."),
            Nachweis("05", "RX Station B", lage.StationBRxHatNutzdatenAngenommen, "Station B hat den Rahmen als Nutzdaten für das eigene Rufzeichen angenommen.", "Audio-RX, FB2-Dauer-RX und Zielrufzeichen der Gegenstation prüfen."),
            Nachweis("06", "Auto-Antwort Station B", lage.StationBAntwortAutomatischEingereiht, "Station B hat OK oder Wiederholen automatisch in die Warteschlange gelegt.", "Auto-OK/Wiederholen darf nur über die Warteschlange vorbereitet werden."),
            Nachweis("07", "Rückweg Station B", lage.StationBRueckwegAutomatischGesendet, "Station B hat die Rückmeldung automatisch über denselben Sendepfad gesendet.", "Rückweg-Automatik, Kanalwache und Audio-TX der Gegenstation prüfen."),
            Nachweis("08", "RX Station A", lage.StationAHatAntwortDekodiert, "Station A hat den Rückweg als passende FB2-Rückmeldung dekodiert.", "Rückweg-Audio und FB2-Steuerrahmen prüfen."),
            Nachweis("09", "QSO-Abschluss", lage.StationAQsoAbgeschlossen, "Station A hat den Gesprächszustand mit passendem OK abgeschlossen.", "OK/Wiederholen auf Sequenz, Richtung, Modus und CRC prüfen."),
            Nachweis("10", "Keine manuelle PTT", lage.KeineManuellePtt, "Der gesamte Direktlauf kam ohne manuelle PTT-Eingriffe aus.", "PTT nur durch die Sendeautomatik führen lassen.")
        };
        // If, for example, points 02 and 08 are both blocked, the status names "Vor-TX-Automatik"
        // and the action comes from point 02.
        var erste = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var istVollstaendig = erste is null;
        var status = erste is null ? "FB2-Direkt-Ende-zu-Ende vollständig." : $"FB2-Direkt-Ende-zu-Ende gesperrt: {erste.Bereich}.";
        // With seven flags true this reads "7/10 Punkte bereit." followed by sender → receiver,
        // sequence and mode.
        var detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bereit. {lage.PaketRahmen.Kopf.Absender} → {lage.PaketRahmen.Kopf.Empfaenger}, Sequenz {lage.PaketRahmen.Kopf.Sequenznummer}, {modus.AnzeigeName}.";
        // The fallback text is used only when nothing is blocked.
        var aktion = erste?.NaechsteAktion ?? "QSO im Chatverlauf anzeigen, Feldnachweis prüfen und danach den nächsten Auftrag wieder nur über die Warteschlange starten.";
        return new Fb2DirektEndeZuEndeBewertung(istVollstaendig, status, detail, aktion, punkte);
    }

    /// <summary>
    /// A failed point keeps its next action unchanged but prefixes its proof text with "Sperre: ".
    /// </summary>
    internal static Fb2DirektEndeZuEndePunkt Nachweis(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion) =>
        new(nummer, bereich, ok ? "OK" : "Sperre", ok ? nachweis : $"Sperre: {nachweis}", naechsteAktion);
}
