/*
 * Writes a given list of archive entries to a CSV file and to a printable HTML page with the same
 * base name, in an "archivexporte" subfolder. Exportiere builds that name from the current local
 * time and the search text, then renders both files from the same entries in the order they were
 * passed, without filtering or sorting them. The returned record holds both paths.
 */
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb1ArchivExportDateien(
    string CsvPfad,
    string HtmlPfad);

/// <summary>
/// Exportiert bereits gefilterte FB1-Archiveinträge in CSV und druckbares HTML.
/// </summary>
public sealed class Fb1ArchivExportSpeicher
{
  private readonly string _ordner;

  public Fb1ArchivExportSpeicher(string basisOrdner)
  {
    _ordner = Path.Combine(basisOrdner, "archivexporte");
  }

  public Fb1ArchivExportDateien Exportiere(
      IReadOnlyList<Fb1ArchivEintrag> eintraege,
      string suchtext)
  {
    Directory.CreateDirectory(_ordner);
    var basisname = ErzeugeDateiname(suchtext);
    var csvPfad = Path.Combine(_ordner, basisname + ".csv");
    var htmlPfad = Path.Combine(_ordner, basisname + ".html");

    // The CSV starts with a UTF-8 byte order mark so that readers recognise the encoding of
    // umlauts, as in the header row. The HTML declares its charset in a meta tag instead.
    File.WriteAllText(csvPfad, ErzeugeCsv(eintraege), new UTF8Encoding(
        encoderShouldEmitUTF8Identifier: true));
    File.WriteAllText(htmlPfad, ErzeugeHtml(eintraege, suchtext), Encoding.UTF8);

    return new Fb1ArchivExportDateien(csvPfad, htmlPfad);
  }

  /// <summary>
  /// Turns the search text into part of a file name: it is trimmed and lower-cased, each character
  /// that is not a letter or digit becomes '-', and outer dashes are removed. For example, "
  /// Ost/West " gives "ost-west". Empty text gives "alle", and "***" becomes "---", which trims to
  /// empty and falls back to "filter".
  /// </summary>
  private static string ErzeugeDateiname(string suchtext)
  {
    // Local time to the second, so file names sort by export time.
    var zeitstempel = DateTimeOffset.Now.ToString("yyyyMMdd-HHmmss");
    var sichererText = string.IsNullOrWhiteSpace(suchtext)
        ? "alle"
        : new string(suchtext
            .Trim()
            .ToLowerInvariant()
            .Select(zeichen => char.IsLetterOrDigit(zeichen) ? zeichen : '-')
            .ToArray())
            .Trim('-');

    if (string.IsNullOrWhiteSpace(sichererText))
    {
      sichererText = "filter";
    }

    return $"funkbruecke-fb1-archiv-{zeitstempel}-{sichererText}";
  }

  private static string ErzeugeCsv(IReadOnlyList<Fb1ArchivEintrag> eintraege)
  {
    var builder = new StringBuilder();
    builder.AppendLine("Zeitpunkt;Richtung;Typ;Priorität;Sequenz;Absender;Empfänger;Status;Nutzlast;Frequenz;Betriebsart;Rahmen");

    // Every field goes through Csv, so separators and quotes inside a value stay in one column.
    // The time is converted to local time, and the sequence number is formatted independently of
    // culture.
    foreach (var eintrag in eintraege)
    {
      builder.AppendLine(string.Join(
          ';',
          Csv(eintrag.Zeitpunkt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")),
          Csv(eintrag.Richtung),
          Csv(eintrag.Typ),
          Csv(eintrag.Prioritaet),
          Csv(eintrag.Sequenznummer.ToString(CultureInfo.InvariantCulture)),
          Csv(eintrag.Absender),
          Csv(eintrag.Empfaenger),
          Csv(eintrag.Status),
          Csv(eintrag.Nutzlast),
          Csv(eintrag.Frequenz),
          Csv(eintrag.Betriebsart),
          Csv(eintrag.RahmenText)));
    }

    return builder.ToString();
  }

  private static string ErzeugeHtml(IReadOnlyList<Fb1ArchivEintrag> eintraege, string suchtext)
  {
    var builder = new StringBuilder();
    builder.AppendLine("<!doctype html>");
    builder.AppendLine("<html lang=\"de\">");
    builder.AppendLine("<head>");
    builder.AppendLine("  <meta charset=\"utf-8\">");
    builder.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
    builder.AppendLine("  <title>FunkBrücke FB1-Meldungsarchiv</title>");
    builder.AppendLine("  <style>");
    builder.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
    builder.AppendLine("    main{max-width:1180px;margin:0 auto}");
    builder.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
    builder.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
    builder.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
    builder.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.nutzlast{max-width:360px}");
    builder.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
    builder.AppendLine("  </style>");
    builder.AppendLine("</head>");
    builder.AppendLine("<body><main>");
    builder.AppendLine("  <h1>FunkBrücke FB1-Meldungsarchiv</h1>");
    builder.AppendLine($"  <p>Export: {Html(DateTimeOffset.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))} · Filter: {Html(string.IsNullOrWhiteSpace(suchtext) ? "alle Einträge" : suchtext)} · Einträge: {eintraege.Count}</p>");
    // The HTML table shows only part of the CSV columns: priority, operating mode and raw frame
    // text are left out.
    builder.AppendLine("  <table><thead><tr><th>Zeit</th><th>Richtung</th><th>Seq</th><th>Von</th><th>An</th><th>Typ</th><th>Status</th><th>Nutzlast</th><th>Frequenz</th></tr></thead><tbody>");
    foreach (var eintrag in eintraege)
    {
      // All text fields are HTML-encoded; the sequence number is numeric and is inserted directly.
      builder.AppendLine(
          $"    <tr><td class=\"mono\">{Html(eintrag.Zeitpunkt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</td><td>{Html(eintrag.Richtung)}</td><td class=\"mono\">{eintrag.Sequenznummer}</td><td class=\"mono\">{Html(eintrag.Absender)}</td><td class=\"mono\">{Html(eintrag.Empfaenger)}</td><td>{Html(eintrag.Typ)}</td><td>{Html(eintrag.Status)}</td><td class=\"nutzlast\">{Html(eintrag.Nutzlast)}</td><td>{Html(eintrag.Frequenz)}</td></tr>");
    }

    builder.AppendLine("  </tbody></table>");
    builder.AppendLine("  <footer>© 2026 Max Beispiel, kontakt@beispiel.example</footer>");
    builder.AppendLine("</main></body></html>");
    return builder.ToString();
  }

  /// <summary>
  /// Wraps every value in double quotes and doubles any inner quotes, so a"b becomes "a""b". This
  /// keeps semicolons and line breaks inside a value from splitting the row.
  /// </summary>
  private static string Csv(string wert)
  {
    var bereinigt = wert.Replace("\"", "\"\"", StringComparison.Ordinal);
    return $"\"{bereinigt}\"";
  }

  private static string Html(string wert)
  {
    return WebUtility.HtmlEncode(wert);
  }
}
