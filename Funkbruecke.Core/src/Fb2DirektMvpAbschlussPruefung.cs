/*
 * Turns a snapshot of seven yes/no observations from one direct FB2 exchange into a verdict of
 * finished or blocked, with a summary, an evidence line and a next action. Bewerte builds one
 * point per observation through Punkt, in a fixed order from the queued job to the return to
 * receive. The first blocked point then chooses the summary and the next action. The packet
 * frame's header supplies sequence, sender, receiver and mode for the texts.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2DirektMvpAbschlussPruefung
{
    public static Fb2DirektMvpAbschlussBewertung Bewerte(Fb2DirektMvpAbschlussLage lage)
    {
        // Both the snapshot and its packet frame must be non-null, because every evidence text
        // reads the frame header; either null throws ArgumentNullException before any point is
        // built.
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.PaketRahmen);

        // The mode is looked up once; its display name is used both in point 02 and in the
        // evidence line.
        var modus = Fb2ModusKatalog.Hole(lage.PaketRahmen.Kopf.Modus);
        // Array order is the priority order for reporting: a blocked point earlier in the list
        // hides later ones in the summary. Point 02 counts as OK only when automatic sending was
        // enabled and the audio was actually sent.
        var punkte = new[]
        {
            Punkt("01", "Warteschlangenauftrag",
                lage.StationAAuftragAusWarteschlange,
                $"Station A hat Sequenz {lage.PaketRahmen.Kopf.Sequenznummer} als FB2-Warteschlangenauftrag vorbereitet.",
                "Nachricht in die Warteschlange legen; keine manuelle PTT nutzen."),
            Punkt("02", "Automatik-TX",
                lage.StationASendeautomatikFreigegeben && lage.PaketAudioGesendet,
                $"Station A hat {modus.AnzeigeName} automatisch als Audio-TX ausgegeben.",
                "Sendeautomatik, Kanalwache und Audioausgang prüfen."),
            Punkt("03", "Gegenstations-RX",
                lage.StationBRxNutzdaten,
                "Station B hat den Paketrahmen als Nutzdaten für die eigene Station übernommen.",
                "FB2-Dauer-RX der Gegenstation prüfen."),
            Punkt("04", "Auto-OK/Wiederholen",
                lage.StationBAutoOkAusWarteschlange,
                "Station B hat die Antwort automatisch über die Warteschlange vorbereitet.",
                "Auto-OK/Wiederholen nur über Warteschlange freigeben."),
            Punkt("05", "Rückweg-Audio",
                lage.RueckwegAudioEmpfangen,
                "Station A hat den Rückweg als FB2-Steuerrahmen per Audio empfangen.",
                "Rückweg-Audio empfangen und als FB2-Steuerrahmen dekodieren."),
            Punkt("06", "QSO-Abschluss",
                lage.StationAOkAbgeschlossen,
                "Station A hat OK empfangen und das QSO als abgeschlossen markiert.",
                "Passendes OK empfangen oder Wiederholen automatisch vormerken."),
            Punkt("07", "RX nach TX",
                lage.RxNachTxWiederAktiv,
                "RX, Kanalwache und Horchfenster sind nach der Aussendung wieder aktiv.",
                "Nach jeder Aussendung automatisch in RX/Kanalwache zurückkehren.")
        };
        // The status compared here is exactly the string Punkt produces. If points 03 and 06 are
        // both blocked, the summary names "Gegenstations-RX" and 03's hint becomes the next
        // action.
        var sperre = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var fertig = sperre is null;
        var zusammenfassung = fertig
            ? "FB2-Direkt-MVP abgeschlossen."
            : $"FB2-Direkt-MVP gesperrt: {sperre!.Bereich}.";
        // Counts the OK points against all seven, e.g. two blocked points give "5/7 MVP-Punkte
        // bereit.".
        var nachweis = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} MVP-Punkte bereit. {lage.PaketRahmen.Kopf.Absender} → {lage.PaketRahmen.Kopf.Empfaenger}, Sequenz {lage.PaketRahmen.Kopf.Sequenznummer}, Modus {modus.AnzeigeName}.";
        var naechsteAktion = sperre?.NaechsteAktion ?? "QSO im Chatverlauf anzeigen, Feldnachweis sichern und nächsten Auftrag wieder über die Warteschlange einreihen.";
        return new Fb2DirektMvpAbschlussBewertung(fertig, zusammenfassung, nachweis, naechsteAktion, punkte);
    }

    /// <summary>
    /// Maps the flag to status "OK" or "Sperre" and prefixes blocked evidence with "Sperre: ". The
    /// next action is stored in both cases, but Bewerte reads it only from a blocked point.
    /// </summary>
    internal static Fb2DirektMvpAbschlussPunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
    {
        return new Fb2DirektMvpAbschlussPunkt(
            nummer,
            bereich,
            ok ? "OK" : "Sperre",
            ok ? nachweis : $"Sperre: {nachweis}",
            naechsteAktion);
    }
}
