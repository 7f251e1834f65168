/*
 * Decides whether an FB2 release-candidate run may start by checking seven start conditions taken
 * from a Fb2RcBereitschaftLage. These are station address, audio, frequency, channel watch, TX
 * safety, queue and practice test. Each condition is the AND of one to three flags of the
 * situation. Bewerte counts the met conditions and reports ready only when all seven hold. For
 * failing conditions it lists their follow-up actions in numbered order and names the first one as
 * the next step.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// GesamtPunkte is always 7 from Bewerte, and Punkte keeps the same order as the numbered
/// conditions.
/// </summary>
public sealed record Fb2RcBereitschaftBewertung(
    bool IstRcBereit,
    int ErfuelltePunkte,
    int GesamtPunkte,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Fb2RcBereitschaftPunkt> Punkte);

public static class Fb2RcBereitschaftPruefung
{
    public static Fb2RcBereitschaftBewertung Bewerte(Fb2RcBereitschaftLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // The position in this array decides which open condition is reported as the next step.
        var punkte = new[]
        {
            Punkt(1, "Stationsadresse", lage.RufzeichenGueltig,
                "Das eigene Rufzeichen ist gültig und kann als FB2-/Mesh-Adresse verwendet werden.",
                "Eigenes Rufzeichen im Stationsprofil prüfen."),
            Punkt(2, "Audio", lage.AudioEingangGewaehlt && lage.AudioAusgangGewaehlt && lage.AudioRxAktiv,
                "Audioeingang, Audioausgang und Dauer-RX sind ausgewählt beziehungsweise aktiv.",
                "Audioeingang, Audioausgang und RX vor dem RC-Lauf starten."),
            Punkt(3, "Frequenz", lage.CatOderManuelleFrequenzBereit && lage.FrequenzProfilGeprueft,
                "Eine prüfbare Frequenz liegt im freigegebenen FB2-Profil; CAT darf verbunden sein, ist aber für den Startcheck nicht zwingend.",
                "Frequenzvorlage oder manuelle Frequenz prüfen und in einem erlaubten FB2-Fenster betreiben."),
            Punkt(4, "Kanalwache", lage.KanalpruefungAktiv && lage.HorchfensterAktiv,
                "Kanal-frei-Prüfung und FB2-Horchfenster sind aktiv, bevor automatisch gesendet wird.",
                "Kanalprüfung und Horchfenster einschalten."),
            Punkt(5, "TX-Sicherheit", lage.PttAus && lage.SendemotorFrei,
                "PTT ist aus und der Sendemotor ist frei; ein RC-Lauf startet nur aus der Warteschlange.",
                "PTT ausschalten und laufenden Sendemotor beenden."),
            Punkt(6, "Warteschlange", lage.WarteschlangeOderTestpaketBereit,
                "Mindestens ein FB2-Auftrag, Testpaket oder Monitor-Nachweis ist für die kontrollierte Prüfung vorhanden.",
                "Kurze FB2-Nachricht einreihen oder den Trockenlauf/Testempfang vorbereiten."),
            Punkt(7, "Praxis-Abnahme", lage.Fb2PraxisprobeBereit,
                "Die sieben FB2-Lauffähigkeitspunkte sind erfüllt und können als RC-Praxisprobe gefahren werden.",
                "FB2-Lauffähigkeitsprüfung abschließen.")
        };

        // For example, six of seven met gives the status "RC-Check offen: 6/7 Startbedingungen
        // erfüllt."
        var erfuellt = punkte.Count(punkt => punkt.Erfuellt);
        var bereit = erfuellt == punkte.Length;
        // The first open condition in array order is chosen, so a failing address hides later ones
        // from the next-step text but not from the detail.
        var naechster = punkte.FirstOrDefault(punkt => !punkt.Erfuellt);
        return new Fb2RcBereitschaftBewertung(
            bereit,
            erfuellt,
            punkte.Length,
            bereit
                ? "RC-Check bereit: alle Startbedingungen für eine kontrollierte FB2-RC-Probe sind erfüllt."
                : $"RC-Check offen: {erfuellt}/{punkte.Length} Startbedingungen erfüllt.",
            bereit
                ? "Stationsadresse, Audio, Frequenz, Kanalwache, TX-Sicherheit, Warteschlange und Praxisprobe sind bereit."
                : string.Join(" ", punkte.Where(punkt => !punkt.Erfuellt).Select(punkt => $"{punkt.Nummer}. {punkt.Bereich}: {punkt.NaechsteAktion}")),
            naechster is null ? "RC1-Paket mit kurzer Feldtestnotiz vorbereiten." : $"Nächster Schritt: {naechster.Bereich} abschließen.",
            punkte);
    }

    /// <summary>
    /// Met conditions always carry "Keine Aktion nötig." instead of the supplied action, matching
    /// the helper in the readiness check.
    /// </summary>
    private static Fb2RcBereitschaftPunkt Punkt(int nummer, string bereich, bool erfuellt, string nachweis, string naechsteAktion)
        => new(nummer, bereich, erfuellt, nachweis, erfuellt ? "Keine Aktion nötig." : naechsteAktion);
}
