/*
 * Writes one field test report to disk as a Markdown file and an HTML file with the same
 * timestamped base name, inside a fixed subfolder of the base folder given to the constructor.
 * Exportiere creates that folder and builds both texts from the same report object through
 * ErzeugeMarkdown and ErzeugeHtml. It writes them one after the other and returns both paths as a
 * FeldtestBerichtDateien record. The two generators emit the same sections in the same order. The
 * HTML output escapes every inserted value, while the Markdown output escapes only the cells of
 * the export overview table.
 */
using System.Text;
using System.Net;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Result of Exportiere: the full paths of the Markdown and HTML files it has just written.
/// </summary>
public sealed record FeldtestBerichtDateien(string MarkdownPfad, string HtmlPfad);

public sealed class FeldtestBerichtSpeicher
{
    /// <summary>
    /// Target folder, fixed at construction as the subfolder "feldtest-berichte" of the base
    /// folder; it is only created on disk when Exportiere runs.
    /// </summary>
    private readonly string _ordner;

    /// <summary>
    /// Only combines the paths, so a missing base folder is not detected here; Path.Combine throws
    /// ArgumentNullException if basisOrdner is null.
    /// </summary>
    public FeldtestBerichtSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "feldtest-berichte");
    }

    /// <summary>
    /// Both files are written synchronously. If the HTML write throws, the Markdown file already
    /// exists, the exception propagates and no record is returned.
    /// </summary>
    public FeldtestBerichtDateien Exportiere(FunkbrueckeFeldtestBerichtVorlage bericht)
    {
        // CreateDirectory does nothing if the folder exists and creates any missing parent
        // folders, so repeated exports need no existence check.
        Directory.CreateDirectory(_ordner);
        // The name uses the creation time converted to local time, to the second; a local time of
        // 14:05:09 ends the name in "-140509". Two reports created in the same second get the same
        // names, and File.WriteAllText overwrites the earlier files.
        var basisName = $"funkbruecke-feldtestbericht-{bericht.ErstelltAm.ToLocalTime():yyyyMMdd-HHmmss}";
        var markdownPfad = Path.Combine(_ordner, basisName + ".md");
        var htmlPfad = Path.Combine(_ordner, basisName + ".html");
        // UTF8Encoding(true) writes a byte-order mark before the text, which helps editors detect
        // the umlauts as UTF-8.
        File.WriteAllText(markdownPfad, ErzeugeMarkdown(bericht), new UTF8Encoding(true));
        // Encoding.UTF8 also writes a byte-order mark; the charset meta tag in the head declares
        // the same encoding.
        File.WriteAllText(htmlPfad, ErzeugeHtml(bericht), Encoding.UTF8);
        return new FeldtestBerichtDateien(markdownPfad, htmlPfad);
    }

    /// <summary>
    /// Values outside the export overview table are inserted unescaped, so Markdown syntax inside
    /// report fields is interpreted by the renderer. Header values are wrapped in backticks to show
    /// them as code.
    /// </summary>
    private static string ErzeugeMarkdown(FunkbrueckeFeldtestBerichtVorlage bericht)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"# {bericht.Titel}");
        builder.AppendLine();
        builder.AppendLine($"- Bericht-ID: `{bericht.BerichtId}`");
        builder.AppendLine($"- Erstellt: `{bericht.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}`");
        builder.AppendLine($"- Software: `{bericht.Uebersicht.SoftwareVersion}`");
        builder.AppendLine($"- Station: `{bericht.Uebersicht.Station}`");
        builder.AppendLine($"- Gegenstation: `{bericht.Uebersicht.Gegenstation}`");
        builder.AppendLine($"- Frequenz: `{bericht.Uebersicht.Frequenz}`");
        builder.AppendLine($"- Betriebsart: `{bericht.Uebersicht.Betriebsart}`");
        builder.AppendLine($"- Gesamtstatus: `{bericht.Gesamtstatus}`");
        builder.AppendLine();
        builder.AppendLine($"**Zusammenfassung:** {bericht.Zusammenfassung}");
        builder.AppendLine();
        builder.AppendLine($"**Nächste Aktion:** {bericht.NaechsteAktion}");
        builder.AppendLine();
        builder.AppendLine("## Abschnitte");
        // Each section becomes a level-three heading with four bullet items. With an empty list,
        // only the "## Abschnitte" heading remains.
        foreach (var abschnitt in bericht.Abschnitte)
        {
            builder.AppendLine();
            builder.AppendLine($"### {abschnitt.Titel}");
            builder.AppendLine();
            builder.AppendLine($"- Status: `{abschnitt.Status}`");
            builder.AppendLine($"- Inhalt: {abschnitt.Inhalt}");
            builder.AppendLine($"- Nachweis: {abschnitt.Nachweis}");
            builder.AppendLine($"- Nächste Aktion: {abschnitt.NaechsteAktion}");
        }

        builder.AppendLine();
        builder.AppendLine("## Anlagen");
        foreach (var anlage in bericht.Anlagen)
        {
            builder.AppendLine($"- `{anlage.Status}` {anlage.Name}: {anlage.Pfad} - {anlage.Hinweis}");
        }

        builder.AppendLine();
        builder.AppendLine("## Berichtprüfung");
        builder.AppendLine();
        // The two trailing spaces force a Markdown hard line break, so the short summary on the
        // next line is not joined to the status line.
        builder.AppendLine($"Gesamtstatus: `{bericht.Pruefung.Gesamtstatus}`  ");
        builder.AppendLine(bericht.Pruefung.Kurzfassung);
        // One bullet line per check point, in list order, directly under the short summary with no
        // blank line between them.
        foreach (var pruefpunkt in bericht.Pruefung.Pruefpunkte)
        {
            builder.AppendLine($"- `{pruefpunkt.Status}` {pruefpunkt.Bereich}: {pruefpunkt.Hinweis} - {pruefpunkt.NaechsteAktion}");
        }

        builder.AppendLine();
        builder.AppendLine("## Exportübersicht");
        builder.AppendLine();
        builder.AppendLine("| Bereich | Status | Nachweis | Detail | Nächste Aktion |");
        builder.AppendLine("| --- | --- | --- | --- | --- |");
        // Every cell goes through MarkdownTabelle, so pipes or line breaks inside a value cannot
        // split a row into extra columns or rows.
        foreach (var quelle in bericht.Uebersicht.Quellen)
        {
            builder.AppendLine($"| {MarkdownTabelle(quelle.Bereich)} | {MarkdownTabelle(quelle.Status)} | {MarkdownTabelle(quelle.Nachweis)} | {MarkdownTabelle(quelle.Detail)} | {MarkdownTabelle(quelle.NaechsteAktion)} |");
        }

        builder.AppendLine();
        builder.AppendLine("## Feldnotizen");
        builder.AppendLine();
        builder.AppendLine($"- Beobachtung: {bericht.Notizen.Beobachtung}");
        builder.AppendLine($"- Ursache: {bericht.Notizen.Ursache}");
        builder.AppendLine($"- Maßnahme: {bericht.Notizen.Massnahme}");
        builder.AppendLine($"- Ergebnis: {bericht.Notizen.Ergebnis}");
        builder.AppendLine($"- Beteiligte Stationen: {bericht.Notizen.BeteiligteStationen}");
        builder.AppendLine();
        builder.AppendLine("## Feldteam");
        builder.AppendLine();
        builder.AppendLine($"- Teilnehmerbestätigung: {bericht.Feldteam.TeilnehmerBestaetigung}");
        builder.AppendLine($"- Standort: {bericht.Feldteam.Standort}");
        builder.AppendLine($"- Antenne: {bericht.Feldteam.Antenne}");
        builder.AppendLine($"- Testfreigabe: {bericht.Feldteam.Testfreigabe}");
        builder.AppendLine();
        // Fixed footer line with the same text as the HTML footer.
        builder.AppendLine("© 2026 Max Muster, station@beispiel.example");
        return builder.ToString();
    }

    /// <summary>
    /// Builds a self-contained page with embedded CSS and no external files. Every report value
    /// passes through Html or HtmlZeilen, so markup in the data is shown as text and not
    /// interpreted.
    /// </summary>
    private static string ErzeugeHtml(FunkbrueckeFeldtestBerichtVorlage bericht)
    {
        var builder = new StringBuilder();
        builder.AppendLine("<!doctype html>");
        builder.AppendLine("<html lang=\"de\">");
        builder.AppendLine("<head>");
        builder.AppendLine("  <meta charset=\"utf-8\">");
        builder.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        builder.AppendLine("  <title>FunkBrücke Feldtestbericht</title>");
        // The styles are inline so the exported file renders the same when opened on its own, away
        // from the application.
        builder.AppendLine("  <style>");
        builder.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        builder.AppendLine("    main{max-width:1120px;margin:0 auto}");
        builder.AppendLine("    h1{font-size:28px;margin:0 0 8px} h2{margin-top:26px} p{color:#c8d2cd}");
        builder.AppendLine("    .status{display:inline-block;padding:5px 9px;border:1px solid #73877d;border-radius:6px;color:#fff}");
        builder.AppendLine("    dl{display:grid;grid-template-columns:150px 1fr;gap:5px 14px;background:#202626;border:1px solid #42504b;border-radius:8px;padding:14px}");
        builder.AppendLine("    dt{color:#b8c4bd} dd{margin:0}");
        builder.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden;margin-top:12px}");
        builder.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        builder.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.notizen{min-height:120px;border:1px dashed #73877d;border-radius:8px;padding:12px;color:#b8c4bd}");
        builder.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        builder.AppendLine("  </style>");
        builder.AppendLine("</head>");
        builder.AppendLine("<body><main>");
        builder.AppendLine($"  <h1>{Html(bericht.Titel)}</h1>");
        builder.AppendLine($"  <p><span class=\"status\">{Html(bericht.Gesamtstatus)}</span> {Html(bericht.Zusammenfassung)}</p>");
        builder.AppendLine("  <dl>");
        builder.AppendLine($"    <dt>Bericht-ID</dt><dd class=\"mono\">{Html(bericht.BerichtId)}</dd>");
        // The time is formatted first and then encoded, using the same local format as the
        // Markdown "Erstellt" line.
        builder.AppendLine($"    <dt>Erstellt</dt><dd class=\"mono\">{Html(bericht.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</dd>");
        builder.AppendLine($"    <dt>Software</dt><dd>{Html(bericht.Uebersicht.SoftwareVersion)}</dd>");
        builder.AppendLine($"    <dt>Station</dt><dd class=\"mono\">{Html(bericht.Uebersicht.Station)}</dd>");
        builder.AppendLine($"    <dt>Gegenstation</dt><dd class=\"mono\">{Html(bericht.Uebersicht.Gegenstation)}</dd>");
        builder.AppendLine($"    <dt>Frequenz</dt><dd>{Html(bericht.Uebersicht.Frequenz)}</dd>");
        builder.AppendLine($"    <dt>Betriebsart</dt><dd>{Html(bericht.Uebersicht.Betriebsart)}</dd>");
        builder.AppendLine($"    <dt>Nächste Aktion</dt><dd>{Html(bericht.NaechsteAktion)}</dd>");
        builder.AppendLine("  </dl>");
        builder.AppendLine("  <h2>Abschnitte</h2>");
        // One table row per section; an empty list leaves a table with only its header row.
        builder.AppendLine("  <table><thead><tr><th>Abschnitt</th><th>Status</th><th>Inhalt</th><th>Nachweis</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var abschnitt in bericht.Abschnitte)
        {
            builder.AppendLine($"    <tr><td>{Html(abschnitt.Titel)}</td><td>{Html(abschnitt.Status)}</td><td>{Html(abschnitt.Inhalt)}</td><td>{Html(abschnitt.Nachweis)}</td><td>{Html(abschnitt.NaechsteAktion)}</td></tr>");
        }

        builder.AppendLine("  </tbody></table>");
        builder.AppendLine("  <h2>Anlagen</h2>");
        builder.AppendLine("  <table><thead><tr><th>Name</th><th>Status</th><th>Pfad</th><th>Hinweis</th></tr></thead><tbody>");
        foreach (var anlage in bericht.Anlagen)
        {
            builder.AppendLine($"    <tr><td>{Html(anlage.Name)}</td><td>{Html(anlage.Status)}</td><td class=\"mono\">{Html(anlage.Pfad)}</td><td>{Html(anlage.Hinweis)}</td></tr>");
        }

        builder.AppendLine("  </tbody></table>");
        builder.AppendLine("  <h2>Berichtprüfung</h2>");
        builder.AppendLine($"  <p><span class=\"status\">{Html(bericht.Pruefung.Gesamtstatus)}</span> {Html(bericht.Pruefung.Kurzfassung)}</p>");
        builder.AppendLine("  <table><thead><tr><th>Prüfpunkt</th><th>Status</th><th>Hinweis</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var pruefpunkt in bericht.Pruefung.Pruefpunkte)
        {
            builder.AppendLine($"    <tr><td>{Html(pruefpunkt.Bereich)}</td><td>{Html(pruefpunkt.Status)}</td><td>{Html(pruefpunkt.Hinweis)}</td><td>{Html(pruefpunkt.NaechsteAktion)}</td></tr>");
        }

        builder.AppendLine("  </tbody></table>");
        builder.AppendLine("  <h2>Exportübersicht</h2>");
        builder.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Nachweis</th><th>Detail</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var quelle in bericht.Uebersicht.Quellen)
        {
            builder.AppendLine($"    <tr><td>{Html(quelle.Bereich)}</td><td>{Html(quelle.Status)}</td><td>{Html(quelle.Nachweis)}</td><td>{Html(quelle.Detail)}</td><td>{Html(quelle.NaechsteAktion)}</td></tr>");
        }

        builder.AppendLine("  </tbody></table>");
        builder.AppendLine("  <h2>Feldnotizen</h2>");
        // Notes go through HtmlZeilen so the line breaks typed in multi-line notes survive. The
        // labelled fields are separated by explicit <br> tags inside one block.
        builder.AppendLine("  <div class=\"notizen\"><strong>Beobachtung:</strong> " + HtmlZeilen(bericht.Notizen.Beobachtung) + "<br><strong>Ursache:</strong> " + HtmlZeilen(bericht.Notizen.Ursache) + "<br><strong>Maßnahme:</strong> " + HtmlZeilen(bericht.Notizen.Massnahme) + "<br><strong>Ergebnis:</strong> " + HtmlZeilen(bericht.Notizen.Ergebnis) + "<br><strong>Beteiligte Stationen:</strong> " + HtmlZeilen(bericht.Notizen.BeteiligteStationen) + "</div>");
        builder.AppendLine("  <h2>Feldteam</h2>");
        builder.AppendLine("  <div class=\"notizen\"><strong>Teilnehmerbestätigung:</strong> " + HtmlZeilen(bericht.Feldteam.TeilnehmerBestaetigung) + "<br><strong>Standort:</strong> " + HtmlZeilen(bericht.Feldteam.Standort) + "<br><strong>Antenne:</strong> " + HtmlZeilen(bericht.Feldteam.Antenne) + "<br><strong>Testfreigabe:</strong> " + HtmlZeilen(bericht.Feldteam.Testfreigabe) + "</div>");
        builder.AppendLine("  <footer>© 2026 Max Muster, station@beispiel.example</footer>");
        builder.AppendLine("</main></body></html>");
        return builder.ToString();
    }

    /// <summary>
    /// WebUtility.HtmlEncode escapes characters such as &lt;, &gt;, &amp; and quotes, so the result
    /// is safe to place inside element content.
    /// </summary>
    private static string Html(string wert) =>
        WebUtility.HtmlEncode(wert);

    /// <summary>
    /// Encoding runs before the replacement, because replacing first would escape the inserted
    /// &lt;br&gt; tags into visible text. "a\nb" becomes "a&lt;br&gt;b". Only \n is replaced, so
    /// "\r\n" becomes "\r&lt;br&gt;".
    /// </summary>
    private static string HtmlZeilen(string wert) =>
        Html(wert).Replace("\n", "<br>", StringComparison.Ordinal);

    /// <summary>
    /// Escapes pipes and folds line breaks for one Markdown table cell. "a|b\r\nc" becomes
    /// "a\|b\r\nc", then "a\|b \nc", then "a\|b &lt;br&gt;c". A null value throws
    /// NullReferenceException at the first Replace.
    /// </summary>
    private static string MarkdownTabelle(string wert) =>
        wert
            .Replace("|", "\\|", StringComparison.Ordinal)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", "<br>", StringComparison.Ordinal);
}
