/*
 * Writes a field-test summary as a CSV file and an HTML file side by side in a "feldtest-exporte"
 * subfolder of the base folder. Exportiere creates the folder, derives one shared file stem from
 * the summary's creation time, then builds each document with its own static builder and returns
 * both paths together. Both builders read the same summary fields and the same Quellen list in the
 * same column order, so a new field has to be added to each of them. CSV values pass through Csv
 * quoting and HTML values through Html encoding.
 */
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class FeldtestExportSpeicher
{
    private readonly string _ordner;

    public FeldtestExportSpeicher(string basisOrdner)
    {
        // The folder is only combined here; it is created on each export, so a missing base folder
        // surfaces at export time rather than at construction.
        _ordner = Path.Combine(basisOrdner, "feldtest-exporte");
    }

    public FeldtestExportDateien Exportiere(FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        // CreateDirectory does nothing when the folder already exists, and both WriteAllText calls
        // below need it present.
        Directory.CreateDirectory(_ordner);

        // The stem has one-second resolution in local time, and WriteAllText overwrites, so two
        // exports whose ErstelltAm falls in the same second share both file names and the later
        // one replaces the earlier.
        var stempel = $"funkbruecke-feldtest-export-{uebersicht.ErstelltAm.ToLocalTime():yyyyMMdd-HHmmss}";
        var csvPfad = Path.Combine(_ordner, stempel + ".csv");
        var htmlPfad = Path.Combine(_ordner, stempel + ".html");

        // The UTF-8 encoder is told to emit a byte order mark, so readers that look for one
        // recognise UTF-8 and show umlauts such as "Nächste" correctly.
        File.WriteAllText(csvPfad, ErzeugeCsv(uebersicht), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        File.WriteAllText(htmlPfad, ErzeugeHtml(uebersicht), Encoding.UTF8);

        return new FeldtestExportDateien(csvPfad, htmlPfad);
    }

    /// <summary>
    /// Produces two semicolon-separated blocks split by one blank line: field/value pairs for the
    /// summary, then one row per source; header rows are written unquoted, data values quoted.
    /// </summary>
    private static string ErzeugeCsv(FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var csv = new StringBuilder();
        csv.AppendLine("Feld;Wert");
        // Uses the same local-time conversion as the file name, so the stamp inside matches the
        // file stem.
        csv.AppendLine(string.Join(';', Csv("Erstellt"), Csv(uebersicht.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))));
        csv.AppendLine(string.Join(';', Csv("Software"), Csv(uebersicht.SoftwareVersion)));
        csv.AppendLine(string.Join(';', Csv("Station"), Csv(uebersicht.Station)));
        csv.AppendLine(string.Join(';', Csv("Gegenstation"), Csv(uebersicht.Gegenstation)));
        csv.AppendLine(string.Join(';', Csv("Frequenz"), Csv(uebersicht.Frequenz)));
        csv.AppendLine(string.Join(';', Csv("Betriebsart"), Csv(uebersicht.Betriebsart)));
        csv.AppendLine(string.Join(';', Csv("Gesamtstatus"), Csv(uebersicht.Gesamtstatus)));
        csv.AppendLine(string.Join(';', Csv("Kurzfassung"), Csv(uebersicht.Kurzfassung)));
        csv.AppendLine(string.Join(';', Csv("Nächste Aktion"), Csv(uebersicht.NaechsteAktion)));
        csv.AppendLine();
        csv.AppendLine("Bereich;Status;Nachweis;Detail;Nächste Aktion");
        // With an empty Quellen list the second block consists of its header row only.
        foreach (var quelle in uebersicht.Quellen)
        {
            csv.AppendLine(string.Join(';',
                Csv(quelle.Bereich),
                Csv(quelle.Status),
                Csv(quelle.Nachweis),
                Csv(quelle.Detail),
                Csv(quelle.NaechsteAktion)));
        }

        return csv.ToString();
    }

    /// <summary>
    /// Builds a single self-contained page with inline CSS and no external resources; every summary
    /// and source value passes through Html before it is inserted.
    /// </summary>
    private static string ErzeugeHtml(FunkbrueckeFeldtestExportUebersicht uebersicht)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke Feldtest-Exportübersicht</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1120px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
        html.AppendLine("    .status{display:inline-block;padding:5px 9px;border:1px solid #73877d;border-radius:6px;color:#fff}");
        html.AppendLine("    dl{display:grid;grid-template-columns:150px 1fr;gap:5px 14px;background:#202626;border:1px solid #42504b;border-radius:8px;padding:14px}");
        html.AppendLine("    dt{color:#b8c4bd} dd{margin:0}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden;margin-top:18px}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.detail{max-width:360px}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <h1>FunkBrücke Feldtest-Exportübersicht</h1>");
        // Gesamtstatus appears as a badge beside the Kurzfassung text instead of in the definition
        // list below.
        html.AppendLine($"  <p><span class=\"status\">{Html(uebersicht.Gesamtstatus)}</span> {Html(uebersicht.Kurzfassung)}</p>");
        html.AppendLine("  <dl>");
        html.AppendLine($"    <dt>Erstellt</dt><dd class=\"mono\">{Html(uebersicht.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</dd>");
        html.AppendLine($"    <dt>Software</dt><dd>{Html(uebersicht.SoftwareVersion)}</dd>");
        html.AppendLine($"    <dt>Station</dt><dd class=\"mono\">{Html(uebersicht.Station)}</dd>");
        html.AppendLine($"    <dt>Gegenstation</dt><dd class=\"mono\">{Html(uebersicht.Gegenstation)}</dd>");
        html.AppendLine($"    <dt>Frequenz</dt><dd>{Html(uebersicht.Frequenz)}</dd>");
        html.AppendLine($"    <dt>Betriebsart</dt><dd>{Html(uebersicht.Betriebsart)}</dd>");
        html.AppendLine($"    <dt>Nächste Aktion</dt><dd>{Html(uebersicht.NaechsteAktion)}</dd>");
        html.AppendLine("  </dl>");
        html.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Nachweis</th><th>Detail</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var quelle in uebersicht.Quellen)
        {
            // Columns follow the CSV source table: Bereich, Status, Nachweis, Detail, Nächste
            // Aktion.
            html.AppendLine("    <tr><td class=\"mono\">" + Html(quelle.Bereich) + "</td><td>" + Html(quelle.Status) + "</td><td>" + Html(quelle.Nachweis) + "</td><td class=\"detail\">" + Html(quelle.Detail) + "</td><td>" + Html(quelle.NaechsteAktion) + "</td></tr>");
        }
        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Beispiel, funk@beispiel.example</footer>");
        html.AppendLine("</main></body></html>");

        return html.ToString();
    }

    /// <summary>
    /// Doubles each quote and wraps the value in quotes, so semicolons and line breaks stay inside
    /// one field; for example ab"c becomes "ab""c". The value must not be null, since Replace is
    /// called on it.
    /// </summary>
    private static string Csv(string wert)
    {
        var maskiert = wert.Replace("\"", "\"\"", StringComparison.Ordinal);
        return "\"" + maskiert + "\"";
    }

    private static string Html(string wert) => System.Net.WebUtility.HtmlEncode(wert);
}
