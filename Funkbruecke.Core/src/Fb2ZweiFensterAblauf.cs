/*
 * Describes the four-step manual exchange test between two stations and evaluates how far it has
 * got. Schritte holds the fixed sequence. Status and Detail describe the next pending step for a
 * count of finished steps, and BewerteAbnahme turns that count, the answer read and an optional
 * error into an acceptance verdict. Every method clamps the step count into 0..Schritte.Count
 * before indexing.
 */
namespace Funkbruecke.Core.Kern;
public sealed record Fb2ZweiFensterSchritt(
    int Nummer,
    string Titel,
    string Bedienung,
    string Erwartung);

public static class Fb2ZweiFensterAblauf
{
    /// <summary>
    /// The step texts in Status and BewerteAbnahme write the total as 4 rather than using
    /// Schritte.Count, so changing this list also means changing those strings.
    /// </summary>
    public static IReadOnlyList<Fb2ZweiFensterSchritt> Schritte { get; } =
    [
        new(1, "A legt Nachricht ab", "Station A klickt `Als Sender ablegen`.", "Station B muss diese Datei lesen."),
        new(2, "B liest Nachricht", "Station B klickt `Als Empfänger lesen`.", "Station B prüft den Text und wählt OK oder Wiederholen."),
        new(3, "B legt Antwort ab", "Station B klickt `Als Sender ablegen`.", "Station A muss die Antwortdatei lesen."),
        new(4, "A liest Antwort", "Station A klickt `Als Empfänger lesen`.", "Das Gespräch ist bei OK abgeschlossen; bei Wiederholen sendet A bewusst erneut.")
    ];

    public static string Kurztext(string stationA = "Station A", string stationB = "Station B")
    {
        return $"{stationA}: Nachricht schreiben → {stationB}: Nachricht lesen → {stationB}: OK/Wiederholen schreiben → {stationA}: Antwort lesen.";
    }

    public static string Status(int abgeschlosseneSchritte)
    {
        // The count is clamped so it always indexes a valid step, e.g. 2 yields "Rundlauf 2/4:
        // nächster Schritt B legt Antwort ab.", -3 behaves like 0 and 9 like 4.
        var fertig = Math.Clamp(abgeschlosseneSchritte, 0, Schritte.Count);
        return fertig == Schritte.Count
            ? $"Rundlauf 4/4: abgeschlossen."
            : $"Rundlauf {fertig}/4: nächster Schritt {Schritte[fertig].Titel}.";
    }

    public static string Detail(int abgeschlosseneSchritte)
    {
        var fertig = Math.Clamp(abgeschlosseneSchritte, 0, Schritte.Count);
        if (fertig == Schritte.Count)
        {
            // Once all steps are done, the detail is the expectation text of the last step.
            return Schritte[^1].Erwartung;
        }

        var schritt = Schritte[fertig];
        return $"{schritt.Bedienung} {schritt.Erwartung}";
    }

    public static Fb2ZweiFensterAbnahme BewerteAbnahme(
        int abgeschlosseneSchritte,
        Fb2ZweiFensterAntwort antwort = Fb2ZweiFensterAntwort.Offen,
        string? fehler = null)
    {
        // A non-blank error message takes priority over the step count and the answer.
        if (!string.IsNullOrWhiteSpace(fehler))
        {
            return new Fb2ZweiFensterAbnahme(
                Fb2ZweiFensterAbnahmeStatus.Fehlgeschlagen,
                "Abnahme: fehlgeschlagen.",
                fehler,
                "Fehler beheben, Protokoll sichern und den Vier-Schritt-Lauf neu starten.");
        }

        var fertig = Math.Clamp(abgeschlosseneSchritte, 0, Schritte.Count);
        // While steps remain, the answer is ignored and the run is reported as still in progress.
        if (fertig < Schritte.Count)
        {
            return new Fb2ZweiFensterAbnahme(
                Fb2ZweiFensterAbnahmeStatus.Laeuft,
                $"Abnahme: läuft ({fertig}/4).",
                Detail(fertig),
                $"Nächster Schritt: {Schritte[fertig].Titel}.");
        }

        // With all four steps done, only an Ok answer passes; Wiederholen and any other value,
        // including Offen, count as failed, each with its own explanation.
        return antwort switch
        {
            Fb2ZweiFensterAntwort.Ok => new Fb2ZweiFensterAbnahme(
                Fb2ZweiFensterAbnahmeStatus.Bestanden,
                "Abnahme: bestanden.",
                "Station A hat die OK-Antwort gelesen; Nachricht, Antwortweg und Sequenz passen zusammen.",
                "Protokoll speichern und erst danach den nächsten Test starten."),
            Fb2ZweiFensterAntwort.Wiederholen => new Fb2ZweiFensterAbnahme(
                Fb2ZweiFensterAbnahmeStatus.Fehlgeschlagen,
                "Abnahme: fehlgeschlagen.",
                "Station A hat Wiederholen gelesen; der Lauf zählt nicht als bestanden.",
                "Ursache prüfen und dieselbe Sequenz bewusst erneut senden."),
            _ => new Fb2ZweiFensterAbnahme(
                Fb2ZweiFensterAbnahmeStatus.Fehlgeschlagen,
                "Abnahme: fehlgeschlagen.",
                "Der Vier-Schritt-Lauf ist vollständig, aber die Antwort ist kein auswertbares OK.",
                "Antwortdatei prüfen und den Lauf wiederholen.")
        };
    }
}
