/*
 * Decides whether a trial run may transmit from a set of preconditions, and supplies a fixed
 * checklist of nine trial steps. Bewerte runs its checks in a fixed order and returns at the first
 * one that applies, each result carrying a readiness level, a German message and a send flag. A
 * missing safety clearance or audio output blocks the run, while missing CAT or real PTT only
 * drops it to simulation.
 */
namespace Funkbruecke.Core.Kern;

public static class BetriebsProbelaufPlan
{
    public static BetriebsProbelaufBewertung Bewerte(BetriebsProbelaufVoraussetzungen voraussetzungen)
    {
        // Safety is checked before anything else, so a blocked safety profile wins even when every
        // other condition holds.
        if (!voraussetzungen.SendesicherheitOk)
        {
            return new(
                BetriebsProbelaufBereitschaft.Gesperrt,
                "Das Sicherheitsprofil sperrt den Probelauf.",
                DarfSenden: false);
        }

        if (!voraussetzungen.AudioAusgangVorhanden)
        {
            return new(
                BetriebsProbelaufBereitschaft.Gesperrt,
                "Es ist kein Audioausgang für den 2-FSK-Sendepfad ausgewählt.",
                DarfSenden: false);
        }

        // Either gap is enough for simulation: CAT connected but real PTT not released still gives
        // Simulation, with DarfSenden true because the audio path works.
        if (!voraussetzungen.CatVerbunden || !voraussetzungen.EchtePttFreigegeben)
        {
            return new(
                BetriebsProbelaufBereitschaft.Simulation,
                "Der Probelauf nutzt simulierte PTT und echten 2-FSK-Audioausgang.",
                DarfSenden: true);
        }

        return new(
            BetriebsProbelaufBereitschaft.Bereit,
            "Der Probelauf darf CAT-PTT und 2-FSK-Audio verwenden.",
            DarfSenden: true);
    }

    /// <summary>
    /// Created once and shared by all callers; step numbers are strings "1" to "9" in run order.
    /// </summary>
    public static IReadOnlyList<BetriebsProbelaufSchrittDefinition> StandardSchritte { get; } =
    [
        new("1", "Sicherheitsprofil prüfen", "Frequenz, Leistung, Audiopegel und PTT-Sperre sind unauffällig"),
        new("2", "CAT- und PTT-Modus prüfen", "FT-991A wird gelesen oder PTT läuft bewusst in Simulation"),
        new("3", "Audio-Weg prüfen", "Ein Ausgang ist gewählt, Eingang und Live-RX sind vorbereitet"),
        new("4", "FB1-Testpaket einreihen", "Ein ACK-pflichtiger Rahmen liegt in der TX-Warteschlange"),
        new("5", "Sendemotor ausführen", "PTT, Umschaltpause, 2-FSK-Audio und PTT-Aus laufen automatisch"),
        new("6", "Loopback-Demodulation prüfen", "Der gesendete Rahmen ist aus generiertem Audio wieder lesbar"),
        new("7", "ACK simulieren", "Das ARQ-Fenster wird durch eine Leitstations-Bestätigung geschlossen"),
        new("8", "RX-Bereitschaft herstellen", "Live-RX, Protokoll und Statusanzeigen sind nach TX wieder bereit"),
        new("9", "Stations-Abnahme bewerten", "Messwerte werden als OK, Warnung oder Sperre zusammengefasst")
    ];
}
