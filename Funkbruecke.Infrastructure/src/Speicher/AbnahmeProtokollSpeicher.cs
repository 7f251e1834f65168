/*
 * Saves a station acceptance record as two files in an "abnahmeprotokolle" subfolder of the given
 * base folder: indented JSON and a standalone HTML report, both UTF-8. The two files share one
 * name stem built from the record's creation time and optional trial sequence. Speichere creates
 * the folder, writes the JSON first and then the HTML, and returns both paths. The HTML is built
 * line by line in a StringBuilder, and every value it inserts is HTML-encoded first.
 */
using System.Net;
using static System.Text.Encoding;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Both paths written by one Speichere call, so a caller can open either file.
/// </summary>
public sealed record AbnahmeProtokollDateien(string JsonPfad, string HtmlPfad);

public sealed class AbnahmeProtokollSpeicher
{
    /// <summary>
    /// Built once and shared. Web defaults give camelCase property names, and the converter writes
    /// enum values as their names instead of numbers.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();

    /// <summary>
    /// Fixed at construction, but the folder is only created on the first save.
    /// </summary>
    private readonly string _ordner;

    public AbnahmeProtokollSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "abnahmeprotokolle");
    }

    public AbnahmeProtokollDateien Speichere(StationsAbnahmeProtokoll protokoll)
    {
        // CreateDirectory does nothing when the folder already exists, so repeated saves are fine.
        Directory.CreateDirectory(_ordner);
        // Two records with the same creation second and the same sequence get the same stem, and
        // WriteAllText then overwrites the earlier files.
        string stamm = ErzeugeDateiname(protokoll);
        string jsonPfad = Path.Combine(_ordner, stamm + ".json");
        string htmlPfad = Path.Combine(_ordner, stamm + ".html");
        // If this write throws, no HTML is written; if the HTML write throws, this JSON file stays
        // behind on its own.
        File.WriteAllText(jsonPfad, JsonSerializer.Serialize(protokoll, JsonOptionen), UTF8);
        File.WriteAllText(htmlPfad, ErzeugeHtml(protokoll), UTF8);
        return new AbnahmeProtokollDateien(jsonPfad, htmlPfad);
    }

    private static string ErzeugeDateiname(StationsAbnahmeProtokoll protokoll)
    {
        // Uses the machine's local time to the second, so the stem depends on the clock and time
        // zone of the saving machine.
        string zeit = protokoll.ErstelltAm.ToLocalTime().ToString("yyyyMMdd-HHmmss");
        // The pattern matches only a non-null sequence: 3 gives "-seq3", and null adds nothing.
        string sequenz = protokoll.ProbelaufSequenz is { } v ? $"-seq{v}" : "";
        return $"funkbruecke-abnahme-{zeit}{sequenz}";
    }

    private static JsonSerializerOptions ErzeugeJsonOptionen()
    {
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    private static string ErzeugeHtml(StationsAbnahmeProtokoll protokoll)
    {
        var html = new System.Text.StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine($"  <title>FunkBrücke Abnahme {Html(protokoll.ProtokollId)}</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:32px;line-height:1.45}");
        html.AppendLine("    main{max-width:1040px;margin:0 auto}");
        html.AppendLine("    h1,h2{margin:0 0 12px} h1{font-size:28px} h2{font-size:20px;margin-top:28px}");
        html.AppendLine("    .kopf{border:1px solid #42504b;background:#202626;border-radius:8px;padding:18px;margin-bottom:18px}");
        html.AppendLine("    .status{display:inline-block;border-radius:6px;padding:4px 10px;font-weight:700;background:#4dd0a8;color:#10211b}");
        // These class names equal enum names, because the status span gets Gesamtstatus.ToString()
        // as its class. Ok has no rule of its own and keeps the green default from .status.
        html.AppendLine("    .Warnung{background:#f5b64a;color:#17130a}.Sperre{background:#d95555;color:white}.Unbekannt{background:#8a9390;color:white}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
        html.AppendLine("    th,td{padding:9px 10px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    dl{display:grid;grid-template-columns:210px 1fr;gap:8px 16px} dt{color:#b8c4bd} dd{margin:0}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <section class=\"kopf\">");
        html.AppendLine("    <h1>FunkBrücke Stations-Abnahme</h1>");
        // The CSS class takes the raw enum name so the rules above match, while the visible text
        // goes through StatusText.
        html.AppendLine($"    <p><span class=\"status {Html(protokoll.Gesamtstatus.ToString())}\">{Html(StatusText(protokoll.Gesamtstatus))}</span></p>");
        html.AppendLine($"    <p>{Html(protokoll.Meldung)}</p>");
        html.AppendLine("  </section>");
        html.AppendLine("  <h2>Stationsdaten</h2>");
        html.AppendLine("  <dl>");
        SchreibeDefinition(html, "Protokoll", protokoll.ProtokollId);
        SchreibeDefinition(html, "Zeit", protokoll.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        SchreibeDefinition(html, "Software", protokoll.SoftwareVersion);
        SchreibeDefinition(html, "Station", protokoll.Station);
        SchreibeDefinition(html, "Gegenstation", protokoll.Gegenstation);
        SchreibeDefinition(html, "Gerät", protokoll.Geraet);
        // Numbers are formatted with the current culture.
        SchreibeDefinition(html, "CAT", $"{protokoll.CatPort}, {protokoll.Baudrate} Baud");
        SchreibeDefinition(html, "Frequenz", protokoll.Frequenz);
        SchreibeDefinition(html, "Betriebsart", protokoll.Betriebsart);
        SchreibeDefinition(html, "PTT-Modus", protokoll.PttModus);
        SchreibeDefinition(html, "Audio-Eingang", protokoll.AudioEingang);
        SchreibeDefinition(html, "Audio-Ausgang", protokoll.AudioAusgang);
        // The format ":0" rounds the tone frequencies to whole hertz.
        SchreibeDefinition(html, "Modem", $"{protokoll.ModemBaudrate} Baud, Mark {protokoll.MarkFrequenzHz:0} Hz, Space {protokoll.SpaceFrequenzHz:0} Hz");
        // A missing sequence is shown as "ohne".
        SchreibeDefinition(html, "Sequenz", protokoll.ProbelaufSequenz?.ToString() ?? "ohne");
        html.AppendLine("  </dl>");
        html.AppendLine("  <h2>Messwerte</h2>");
        html.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Wert</th><th>Bewertung</th></tr></thead><tbody>");
        // Rows appear in collection order. An empty list leaves a table with only its header.
        foreach (var eintrag in protokoll.AbnahmeEintraege)
        {
            html.AppendLine($"    <tr><td>{Html(eintrag.Bereich)}</td><td>{Html(StatusText(eintrag.Status))}</td><td>{Html(eintrag.Wert)}</td><td>{Html(eintrag.Bewertung)}</td></tr>");
        }
        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <h2>Probelauf</h2>");
        html.AppendLine("  <table><thead><tr><th>Nr.</th><th>Schritt</th><th>Status</th><th>Ergebnis</th></tr></thead><tbody>");
        foreach (var schritt in protokoll.ProbelaufSchritte)
        {
            // Unlike the entries above, the step status is encoded as it is and not mapped through
            // StatusText.
            html.AppendLine($"    <tr><td>{Html(schritt.Nummer)}</td><td>{Html(schritt.Name)}</td><td>{Html(schritt.Status)}</td><td>{Html(schritt.Ergebnis)}</td></tr>");
        }
        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Mustermann, kontakt@funkstation.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    private static void SchreibeDefinition(System.Text.StringBuilder html, string name, string wert)
    {
        html.AppendLine($"    <dt>{Html(name)}</dt><dd>{Html(wert)}</dd>");
    }

    /// <summary>
    /// Escapes characters such as &lt;, &gt; and &amp; so values cannot break the surrounding
    /// markup.
    /// </summary>
    private static string Html(string wert)
    {
        return WebUtility.HtmlEncode(wert);
    }

    /// <summary>
    /// Only Ok gets text that differs from its enum name. Any value not listed falls back to
    /// ToString().
    /// </summary>
    private static string StatusText(StationsAbnahmeStatus status)
    {
        return status switch
        {
            StationsAbnahmeStatus.Ok => "OK",
            StationsAbnahmeStatus.Warnung => "Warnung",
            StationsAbnahmeStatus.Sperre => "Sperre",
            StationsAbnahmeStatus.Unbekannt => "Unbekannt",
            _ => status.ToString()
        };
    }
}
