/*
 * Builds a Markdown report from the result of a local FB2 mesh round trip. The report has a header
 * with the timestamp, software version and pass state, then a table with one row per step, then
 * the five checkpoint results, and ends with a next step chosen by the pass flag. Step fields go
 * through Esc before entering a table cell. A blank software version goes through Bereinige and is
 * reported as "unbekannt".
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Erzeugt einen kompakten Markdown-Bericht für den FB2-Mesh-Praxisnachweis.
/// </summary>
public static class Fb2MeshPraxisbericht
{
    public static string ErzeugeText(Fb2MeshPraxisRundlaufErgebnis ergebnis, string softwareVersion, DateTimeOffset erzeugtAm)
    {
        ArgumentNullException.ThrowIfNull(ergebnis);
        var text = new System.Text.StringBuilder();
        text.AppendLine("# FunkBrücke FB2-Mesh-Praxisbericht");
        text.AppendLine();
        // The "O" format writes a round-trip ISO 8601 timestamp that includes the offset, so
        // reports from different time zones stay comparable.
        text.AppendLine($"Erstellt: {erzeugtAm:O}");
        text.AppendLine($"Software: {Bereinige(softwareVersion, "unbekannt")}");
        text.AppendLine($"Status: {(ergebnis.Bestanden ? "bestanden" : "nicht bestanden")}");
        text.AppendLine($"Kurzfassung: {ergebnis.Status}");
        text.AppendLine($"Detail: {ergebnis.Detail}");
        text.AppendLine();
        text.AppendLine("## Ziel");
        text.AppendLine();
        text.AppendLine("Dieser Bericht belegt einen lokalen FB2-Mesh-Rundlauf ohne HF: Hinweg über die geplante Stationskette, Rückweg-ACK und Abschluss am Ursprung.");
        text.AppendLine();
        text.AppendLine("## Schritte");
        text.AppendLine();
        text.AppendLine("| Nr. | Station | Richtung | Typ | Nächster Hop | Modus | Status |");
        text.AppendLine("| --- | --- | --- | --- | --- | --- | --- |");
        foreach (var schritt in ergebnis.Schritte)
        {
            // The mode column shows the catalog display name for the step's mode rather than the
            // raw mode value.
            text.AppendLine($"| {schritt.Nummer} | {Esc(schritt.Station)} | {Esc(schritt.Richtung)} | {Esc(schritt.Typ)} | {Esc(schritt.NaechsterHop)} | {Esc(Fb2ModusKatalog.Hole(schritt.Modus).AnzeigeName)} | {Esc(schritt.Status)} |");
        }
        text.AppendLine();
        text.AppendLine("## Bewertung");
        text.AppendLine();
        text.AppendLine($"- Ausgang: {ergebnis.Ausgang.Status}");
        // Relay, target and return results are nullable; a null result means the round trip never
        // reached that station and is reported as "nicht erreicht".
        text.AppendLine($"- Erster Relais-Hinweg: {ergebnis.RelaisHinweg?.Status ?? "nicht erreicht"}");
        text.AppendLine($"- Ziel: {ergebnis.ZielEmpfang?.Status ?? "nicht erreicht"}");
        text.AppendLine($"- Letzter Relais-Rückweg: {ergebnis.RelaisRueckweg?.Status ?? "nicht erreicht"}");
        text.AppendLine($"- Ursprung-Rückweg: {ergebnis.UrsprungEmpfang?.Status ?? "nicht erreicht"}");
        text.AppendLine();
        text.AppendLine("## Nächste Praxisprüfung");
        text.AppendLine();
        text.AppendLine(ergebnis.Bestanden
            ? "Nächster Schritt ist ein beaufsichtigter Funkversuch mit echten Stationen, niedriger Leistung, freier Frequenz, Kanalprüfung und gesicherten Feldnachweisen."
            : "Fehlgeschlagenen Schritt prüfen, Feldnachweise und Route ergänzen und den lokalen Rundlauf erneut starten.");
        text.AppendLine();
        text.AppendLine("© 2026 Bernd Beispiel, funker@mail.example");
        return text.ToString();
    }

    /// <summary>
    /// Null or whitespace-only input yields the fallback; anything else is trimmed, e.g. "  1.4.2 "
    /// becomes "1.4.2".
    /// </summary>
    private static string Bereinige(string? wert, string rueckfall) =>
        string.IsNullOrWhiteSpace(wert) ? rueckfall : wert.Trim();

    /// <summary>
    /// Keeps a value inside one Markdown table cell: null becomes empty, a pipe is escaped and
    /// every line ending becomes a space, e.g. "A|B\nC" becomes "A\|B C".
    /// </summary>
    private static string Esc(string? wert) => (wert ?? string.Empty).Replace("|", "\\|", StringComparison.Ordinal).ReplaceLineEndings(" ");
}
