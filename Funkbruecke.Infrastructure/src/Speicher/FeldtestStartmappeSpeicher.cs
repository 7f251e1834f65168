/*
 * Turns one finished start-folder document into two files on disk, a Markdown report and a
 * self-contained HTML page, which show the same sections in the same order. Exportiere is the only
 * public entry point: it builds both texts in memory, names them from the document's creation time
 * and writes them next to each other in one subfolder. ErzeugeMarkdown and ErzeugeHtml each call a
 * chain of per-section helpers that append to a shared StringBuilder, and each helper has a
 * Markdown and an HTML twin. Sections whose input is nullable are left out when it is null, while
 * the others always appear. Cell text goes through MarkdownTabelle or Html, and IstFokusAufgabe
 * picks the open tasks that are pulled into a separate focus table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Holds no state besides the target folder, so one instance can serve any number of exports, and
/// all rendering helpers are static.
/// </summary>
public sealed class FeldtestStartmappeSpeicher
{
    /// <summary>
    /// Full path of the export subfolder, fixed at construction; it is only created when the first
    /// export runs.
    /// </summary>
    private readonly string _ordner;

    /// <summary>
    /// The subfolder name is appended to basisOrdner, so every export from this instance ends up in
    /// the same directory.
    /// </summary>
    public FeldtestStartmappeSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "feldtest-startmappen");
    }

    /// <summary>
    /// Returns the paths of both written files so the caller can open or attach them; nothing else
    /// about the export is reported back.
    /// </summary>
    public FeldtestStartmappeDateien Exportiere(FunkbrueckeBetaStartmappenDokument dokument)
    {
        // Creating the folder here rather than in the constructor means a deleted folder is
        // recreated on the next export; the call does nothing if it already exists.
        Directory.CreateDirectory(_ordner);
        // The name has second precision, so a local time of 14:05:09 ends it in -140509, and two
        // exports within the same second give the same name and the later one overwrites the
        // earlier files.
        var basisname = $"funkbruecke-v090-startmappe-{dokument.ErstelltAm.ToLocalTime():yyyyMMdd-HHmmss}";
        var markdownPfad = Path.Combine(_ordner, basisname + ".md");
        var htmlPfad = Path.Combine(_ordner, basisname + ".html");
        // The true argument makes the encoder write a UTF-8 byte order mark, which helps editors
        // that would otherwise guess a legacy code page for the umlauts in the headings.
        File.WriteAllText(markdownPfad, ErzeugeMarkdown(dokument), new UTF8Encoding(true));
        // The HTML also declares utf-8 in its meta tag, so browsers decode it the same way whether
        // or not a byte order mark is present.
        File.WriteAllText(htmlPfad, ErzeugeHtml(dokument), Encoding.UTF8);
        // Both files share one base name and differ only in extension, so the pair can be found
        // again from either path.
        return new FeldtestStartmappeDateien(markdownPfad, htmlPfad);
    }

    /// <summary>
    /// Writes a header list of key facts, the two lead paragraphs and the start status block, then
    /// delegates each remaining section to its helper in a fixed order that matches ErzeugeHtml.
    /// </summary>
    private static string ErzeugeMarkdown(FunkbrueckeBetaStartmappenDokument dokument)
    {
        var markdown = new StringBuilder();
        markdown.AppendLine($"# {dokument.Titel}");
        markdown.AppendLine();
        // Uses the same local-time conversion as the file name, so the timestamp shown matches the
        // one in the name, with separators added.
        markdown.AppendLine($"- Erstellt: `{dokument.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss}`");
        markdown.AppendLine($"- Software: `{dokument.SoftwareVersion}`");
        markdown.AppendLine($"- Station: `{dokument.Station}`");
        markdown.AppendLine($"- Gegenstation: `{dokument.Gegenstation}`");
        markdown.AppendLine($"- Frequenz: `{dokument.Frequenz}`");
        markdown.AppendLine($"- Betriebsart: `{dokument.Betriebsart}`");
        markdown.AppendLine($"- Gesamtstatus: `{dokument.Status}`");
        markdown.AppendLine();
        markdown.AppendLine($"**Zusammenfassung:** {dokument.Kurzfassung}");
        markdown.AppendLine();
        markdown.AppendLine($"**Nächste Aktion:** {dokument.NaechsteAktion}");
        markdown.AppendLine();
        markdown.AppendLine("## Beta-Startstatus");
        markdown.AppendLine();
        markdown.AppendLine($"- Status: `{dokument.Startstatus.Status}`");
        markdown.AppendLine($"- Freigabe: `{dokument.Startstatus.Freigabe}`");
        markdown.AppendLine($"- Kurzfassung: {dokument.Startstatus.Kurzfassung}");
        markdown.AppendLine($"- Hauptgründe: {dokument.Startstatus.Hauptgruende}");
        markdown.AppendLine($"- Nächste Aktion: {dokument.Startstatus.NaechsteAktion}");
        markdown.AppendLine();
        // The first four sections and the run schedule may be null and are then skipped; the
        // start-folder table, open field-test data, export package check and probe run are always
        // rendered.
        FuegeStartprotokollHinzu(markdown, dokument.Startprotokoll);
        FuegeTechnischeStartfreigabeHinzu(markdown, dokument.TechnischeStartfreigabe);
        FuegeTechnikVorstartProbelaufHinzu(markdown, dokument.TechnikVorstartProbelauf);
        FuegeFeldtestoffenVorpruefungHinzu(markdown, dokument.FeldtestoffenVorpruefung);
        FuegeStartmappenTabelleHinzu(markdown, dokument.Startmappe.Eintraege);
        FuegeFeldversuchsAblaufHinzu(markdown, dokument.FeldversuchsAblauf);
        FuegeOffeneFeldtestdatenHinzu(markdown, dokument.OffeneFeldtestdaten);
        FuegeExportpaketHinzu(markdown, dokument.ExportpaketPruefung);
        FuegeProbelaufHinzu(markdown, dokument.Probelauf);
        // FuegeProbelaufHinzu, unlike the other helpers, ends without a blank line, so this one
        // separates its table from the footer and stops the footer line being read as a table row.
        markdown.AppendLine();
        markdown.AppendLine("© 2026 Max Beispiel, max.beispiel@funk.example");
        return markdown.ToString();
    }

    /// <summary>
    /// Renders the test leader's start record as a plain bullet list without a table.
    /// </summary>
    private static void FuegeStartprotokollHinzu(StringBuilder text, FunkbrueckeBetaStartprotokoll? startprotokoll)
    {
        // A missing record leaves no heading at all rather than an empty section.
        if (startprotokoll is null)
        {
            return;
        }

        text.AppendLine("## Testleiter-Startprotokoll");
        text.AppendLine();
        text.AppendLine($"- Status: `{startprotokoll.Status}`");
        text.AppendLine($"- Freigabe: `{startprotokoll.Freigabe}`");
        text.AppendLine($"- Testleitung: `{startprotokoll.TestleiterRufzeichen}`");
        text.AppendLine($"- Protokollzeile: {startprotokoll.Protokollzeile}");
        text.AppendLine($"- Nächste Aktion: {startprotokoll.NaechsteAktion}");
        text.AppendLine();
    }

    /// <summary>
    /// Renders the technical start release as a status line, its summary, the last blocker and a
    /// table of check points; the HTML twin is FuegeTechnischeStartfreigabeHtmlHinzu.
    /// </summary>
    private static void FuegeTechnischeStartfreigabeHinzu(
        StringBuilder text,
        FunkbrueckeBetaTechnischeStartfreigabe? freigabe)
    {
        if (freigabe is null)
        {
            return;
        }

        text.AppendLine("## Technische Startfreigabe");
        text.AppendLine();
        // The two trailing spaces are a Markdown hard line break, keeping the status and the
        // summary on separate lines of one paragraph.
        text.AppendLine($"Status: `{freigabe.Status}`  ");
        text.AppendLine(freigabe.Kurzfassung);
        text.AppendLine();
        text.AppendLine($"Letzte Sperre: {freigabe.LetzteSperre}  ");
        text.AppendLine($"Nächste Aktion: {freigabe.NaechsteAktion}");
        text.AppendLine();
        // The separator row must have as many cells as the header row, and every data row must
        // match too, or renderers drop or misalign the table.
        text.AppendLine("| Bereich | Status | Befund | Pflicht vor TX | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- |");

        // Every cell goes through MarkdownTabelle so that a pipe or line break inside a value
        // cannot split the row into extra columns.
        foreach (var pruefpunkt in freigabe.Pruefpunkte)
        {
            text.AppendLine(
                $"| {MarkdownTabelle(pruefpunkt.Bereich)} | {MarkdownTabelle(pruefpunkt.Status)} | {MarkdownTabelle(pruefpunkt.Befund)} | {MarkdownTabelle(pruefpunkt.PflichtVorTx)} | {MarkdownTabelle(pruefpunkt.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders the pre-start technical dry run with its step table; the step number uses the format
    /// 00, so step 3 shows as 03 while 12 or 123 stay as they are.
    /// </summary>
    private static void FuegeTechnikVorstartProbelaufHinzu(
        StringBuilder text,
        FunkbrueckeBetaTechnikVorstartProbelauf? probelauf)
    {
        if (probelauf is null)
        {
            return;
        }

        text.AppendLine("## Technik-Vorstart-Probelauf");
        text.AppendLine();
        text.AppendLine($"Status: `{probelauf.Status}`  ");
        text.AppendLine(probelauf.Kurzfassung);
        text.AppendLine();
        // Maps the flag to text: true gives "ohne Aussendung", false gives "prüfen", so a dry run
        // that may transmit is shown as something to check.
        text.AppendLine(
            $"Trockenlauf: `{(probelauf.TrockenlaufOhneAussendung ? "ohne Aussendung" : "prüfen")}`  ");
        text.AppendLine($"Erste Sperre: {probelauf.ErsteSperre}  ");
        text.AppendLine($"Nächste Aktion: {probelauf.NaechsteAktion}");
        text.AppendLine();
        text.AppendLine("| Nr. | Bereich | Status | Simulation | Erwartung | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- | --- |");

        foreach (var schritt in probelauf.Schritte)
        {
            text.AppendLine(
                $"| {schritt.Nummer:00} | {MarkdownTabelle(schritt.Bereich)} | {MarkdownTabelle(schritt.Status)} | {MarkdownTabelle(schritt.Simulation)} | {MarkdownTabelle(schritt.Erwartung)} | {MarkdownTabelle(schritt.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders the field-test pre-check items with target, required evidence and proof per row;
    /// skipped when the pre-check is null.
    /// </summary>
    private static void FuegeFeldtestoffenVorpruefungHinzu(
        StringBuilder text,
        FunkbrueckeProtokollFeldtestoffenVorpruefung? vorpruefung)
    {
        if (vorpruefung is null)
        {
            return;
        }

        text.AppendLine("## Feldtestoffene Einfrierpunkte");
        text.AppendLine();
        text.AppendLine($"Status: `{vorpruefung.Status}`  ");
        text.AppendLine(vorpruefung.Kurzfassung);
        text.AppendLine();
        text.AppendLine($"Nächste Aktion: {vorpruefung.NaechsteAktion}");
        text.AppendLine();
        text.AppendLine("| Bereich | Status | Ziel | Pflichtnachweis | Beleg | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- | --- |");

        foreach (var pruefpunkt in vorpruefung.Pruefpunkte)
        {
            text.AppendLine(
                $"| {MarkdownTabelle(pruefpunkt.Bereich)} | {MarkdownTabelle(pruefpunkt.Status)} | {MarkdownTabelle(pruefpunkt.Ziel)} | {MarkdownTabelle(pruefpunkt.Pflichtnachweis)} | {MarkdownTabelle(pruefpunkt.Beleg)} | {MarkdownTabelle(pruefpunkt.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders the field-trial schedule with its numbered steps and whether taking over results is
    /// released.
    /// </summary>
    private static void FuegeFeldversuchsAblaufHinzu(
        StringBuilder text,
        FunkbrueckeBetaFeldversuchsAblauf? ablauf)
    {
        if (ablauf is null)
        {
            return;
        }

        text.AppendLine("## Feldversuchs-Ablauf");
        text.AppendLine();
        text.AppendLine($"Status: `{ablauf.Status}`  ");
        text.AppendLine(ablauf.Kurzfassung);
        text.AppendLine();

        // The reference to the pre-start dry run is optional, so the line is left out when it is
        // null, empty or only whitespace instead of printing an empty label.
        if (!string.IsNullOrWhiteSpace(ablauf.TechnikVorstartProbelauf))
        {
            text.AppendLine($"Technik-Vorstart-Probelauf: {ablauf.TechnikVorstartProbelauf}  ");
        }

        // True prints "freigegeben", false prints "noch nicht freigegeben".
        text.AppendLine(
            $"Ergebnisübernahme: `{(ablauf.ErgebnisuebernahmeFreigegeben ? "freigegeben" : "noch nicht freigegeben")}`  ");
        text.AppendLine($"Nächste Aktion: {ablauf.NaechsteAktion}");
        text.AppendLine();
        text.AppendLine("| Nr. | Bereich | Status | Bezug | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- |");

        foreach (var schritt in ablauf.Schritte)
        {
            text.AppendLine(
                $"| {schritt.Nummer:00} | {MarkdownTabelle(schritt.Bereich)} | {MarkdownTabelle(schritt.Status)} | {MarkdownTabelle(schritt.Bezug)} | {MarkdownTabelle(schritt.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Takes only the entry list rather than the whole start folder; an empty list still gives the
    /// heading and an empty table with just its header rows.
    /// </summary>
    private static void FuegeStartmappenTabelleHinzu(StringBuilder text, IReadOnlyList<FunkbrueckeBetaStartmappenEintrag> eintraege)
    {
        text.AppendLine("## v0.9.0-Startmappe");
        text.AppendLine();
        text.AppendLine("| Bereich | Status | Inhalt | Pflicht | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- |");

        foreach (var eintrag in eintraege)
        {
            text.AppendLine(
                $"| {MarkdownTabelle(eintrag.Bereich)} | {MarkdownTabelle(eintrag.Status)} | {MarkdownTabelle(eintrag.Inhalt)} | {MarkdownTabelle(eintrag.Pflicht)} | {MarkdownTabelle(eintrag.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders open field-test data as a focus table of at most five blocking tasks followed by the
    /// complete list, so a task in focus appears twice.
    /// </summary>
    private static void FuegeOffeneFeldtestdatenHinzu(StringBuilder text, FunkbrueckeBetaOffeneFeldtestdaten offene)
    {
        text.AppendLine("## Offene Feldtestdaten");
        text.AppendLine();
        text.AppendLine($"Status: `{offene.Status}`  ");
        text.AppendLine(offene.Kurzfassung);
        text.AppendLine();

        // With no tasks neither subheading is written, only a short notice, and the method returns
        // early.
        if (offene.Aufgaben.Count == 0)
        {
            text.AppendLine("Keine offenen Feldtestdaten.");
            text.AppendLine();
            return;
        }

        // Keeps the list's own order and takes the first five matches; with eight matching tasks,
        // the last three appear only in the complete list below.
        var fokusAufgaben = offene.Aufgaben.Where(IstFokusAufgabe).Take(5).ToArray();
        text.AppendLine("### Fokus: Blockierende Aufgaben");
        text.AppendLine();

        // Tasks exist but none match IstFokusAufgabe, so a notice stands in for the focus table
        // while the complete list still follows.
        if (fokusAufgaben.Length == 0)
        {
            text.AppendLine("Keine blockierenden oder feldtestoffenen offenen Feldtestdaten im Fokus.");
        }
        else
        {
            text.AppendLine("| Kategorie | Station | Phase | Status | Quelle | Priorität | Nächste Aktion |");
            text.AppendLine("| --- | --- | --- | --- | --- | --- | --- |");

            foreach (var aufgabe in fokusAufgaben)
            {
                text.AppendLine(
                    $"| {MarkdownTabelle(aufgabe.Kategorie)} | {MarkdownTabelle(aufgabe.Station)} | {MarkdownTabelle(aufgabe.Phase)} | {MarkdownTabelle(aufgabe.Status)} | {MarkdownTabelle(aufgabe.Quelle)} | {MarkdownTabelle(aufgabe.Prioritaetsbegruendung)} | {MarkdownTabelle(aufgabe.NaechsteAktion)} |");
            }
        }

        text.AppendLine();
        // The complete list adds the required-evidence column that the focus table leaves out.
        text.AppendLine("### Gesamtliste");
        text.AppendLine();
        text.AppendLine("| Kategorie | Station | Phase | Status | Quelle | Pflichtnachweis | Priorität | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- | --- | --- | --- |");

        foreach (var aufgabe in offene.Aufgaben)
        {
            text.AppendLine(
                $"| {MarkdownTabelle(aufgabe.Kategorie)} | {MarkdownTabelle(aufgabe.Station)} | {MarkdownTabelle(aufgabe.Phase)} | {MarkdownTabelle(aufgabe.Status)} | {MarkdownTabelle(aufgabe.Quelle)} | {MarkdownTabelle(aufgabe.Pflichtnachweis)} | {MarkdownTabelle(aufgabe.Prioritaetsbegruendung)} | {MarkdownTabelle(aufgabe.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders one row per checked file of the export package; this section is always present.
    /// </summary>
    private static void FuegeExportpaketHinzu(StringBuilder text, FunkbrueckeBetaExportpaketPruefung pruefung)
    {
        text.AppendLine("## Exportpaket-Prüfer");
        text.AppendLine();
        text.AppendLine($"Status: `{pruefung.Status}`  ");
        text.AppendLine(pruefung.Kurzfassung);
        text.AppendLine();
        text.AppendLine("| Datei | Status | Befund | Pflicht | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- |");

        foreach (var pruefpunkt in pruefung.Pruefpunkte)
        {
            text.AppendLine(
                $"| {MarkdownTabelle(pruefpunkt.Datei)} | {MarkdownTabelle(pruefpunkt.Status)} | {MarkdownTabelle(pruefpunkt.Befund)} | {MarkdownTabelle(pruefpunkt.Pflicht)} | {MarkdownTabelle(pruefpunkt.NaechsteAktion)} |");
        }

        text.AppendLine();
    }

    /// <summary>
    /// Renders the beta probe run as the last section, with phase, role, action and expectation per
    /// step.
    /// </summary>
    private static void FuegeProbelaufHinzu(StringBuilder text, FunkbrueckeBetaProbelauf probelauf)
    {
        text.AppendLine("## Beta-Probelauf");
        text.AppendLine();
        text.AppendLine($"Status: `{probelauf.Status}`  ");
        text.AppendLine(probelauf.Kurzfassung);
        text.AppendLine();
        text.AppendLine("| Nr. | Phase | Rolle | Status | Aktion | Erwartung | Nächste Aktion |");
        text.AppendLine("| --- | --- | --- | --- | --- | --- | --- |");

        foreach (var schritt in probelauf.Schritte)
        {
            text.AppendLine(
                $"| {schritt.Nummer:00} | {MarkdownTabelle(schritt.Phase)} | {MarkdownTabelle(schritt.Rolle)} | {MarkdownTabelle(schritt.Status)} | {MarkdownTabelle(schritt.Aktion)} | {MarkdownTabelle(schritt.Erwartung)} | {MarkdownTabelle(schritt.NaechsteAktion)} |");
        }
    }

    /// <summary>
    /// Builds a single HTML page with inline styles and no external resources, so the file can be
    /// opened or mailed on its own; every value from the document passes through Html before it is
    /// inserted.
    /// </summary>
    private static string ErzeugeHtml(FunkbrueckeBetaStartmappenDokument dokument)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke v0.9.0-Startmappe</title>");
        html.AppendLine("  <style>");
        // Dark theme with shared classes: status marks the status badge, mono sets identifiers in
        // a fixed-width font, detail narrows long text columns and leer frames empty-state
        // notices.
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1180px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} h2{margin-top:26px} p{color:#c8d2cd}");
        html.AppendLine("    .status{display:inline-block;padding:5px 9px;border:1px solid #73877d;border-radius:6px;color:#fff}");
        html.AppendLine("    dl{display:grid;grid-template-columns:150px 1fr;gap:5px 14px;background:#202626;border:1px solid #42504b;border-radius:8px;padding:14px}");
        html.AppendLine("    dt{color:#b8c4bd} dd{margin:0}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden;margin-top:12px}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.detail{max-width:400px}.leer{border:1px dashed #73877d;border-radius:8px;padding:12px;color:#b8c4bd}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        // Unlike the Markdown, the overall status is shown as a badge next to the summary instead
        // of as a list entry.
        html.AppendLine($"  <h1>{Html(dokument.Titel)}</h1>");
        html.AppendLine($"  <p><span class=\"status\">{Html(dokument.Status)}</span> {Html(dokument.Kurzfassung)}</p>");
        html.AppendLine("  <dl>");
        // The formatted time is a plain string, passed through Html only for uniformity with the
        // other fields.
        html.AppendLine($"    <dt>Erstellt</dt><dd class=\"mono\">{Html(dokument.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</dd>");
        html.AppendLine($"    <dt>Software</dt><dd>{Html(dokument.SoftwareVersion)}</dd>");
        html.AppendLine($"    <dt>Station</dt><dd class=\"mono\">{Html(dokument.Station)}</dd>");
        html.AppendLine($"    <dt>Gegenstation</dt><dd class=\"mono\">{Html(dokument.Gegenstation)}</dd>");
        html.AppendLine($"    <dt>Frequenz</dt><dd>{Html(dokument.Frequenz)}</dd>");
        html.AppendLine($"    <dt>Betriebsart</dt><dd>{Html(dokument.Betriebsart)}</dd>");
        html.AppendLine($"    <dt>Nächste Aktion</dt><dd>{Html(dokument.NaechsteAktion)}</dd>");
        html.AppendLine("  </dl>");
        html.AppendLine("  <h2>Beta-Startstatus</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(dokument.Startstatus.Status)}</span> Freigabe: {Html(dokument.Startstatus.Freigabe)}</p>");
        html.AppendLine($"  <p>{Html(dokument.Startstatus.Kurzfassung)}<br>Hauptgründe: {Html(dokument.Startstatus.Hauptgruende)}<br>Nächste Aktion: {Html(dokument.Startstatus.NaechsteAktion)}</p>");

        // Same section order and same null skipping as the Markdown chain, so both files list the
        // same sections.
        FuegeStartprotokollHtmlHinzu(html, dokument.Startprotokoll);
        FuegeTechnischeStartfreigabeHtmlHinzu(html, dokument.TechnischeStartfreigabe);
        FuegeTechnikVorstartProbelaufHtmlHinzu(html, dokument.TechnikVorstartProbelauf);
        FuegeFeldtestoffenVorpruefungHtmlHinzu(html, dokument.FeldtestoffenVorpruefung);
        FuegeStartmappenHtmlHinzu(html, dokument.Startmappe.Eintraege);
        FuegeFeldversuchsAblaufHtmlHinzu(html, dokument.FeldversuchsAblauf);
        FuegeOffeneFeldtestdatenHtmlHinzu(html, dokument.OffeneFeldtestdaten);
        FuegeExportpaketHtmlHinzu(html, dokument.ExportpaketPruefung);
        FuegeProbelaufHtmlHinzu(html, dokument.Probelauf);

        html.AppendLine("  <footer>© 2026 Max Beispiel, max.beispiel@funk.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Shows status and release as a badge line and the log line in fixed-width text; the test
    /// leader call sign that the Markdown lists is not part of this section.
    /// </summary>
    private static void FuegeStartprotokollHtmlHinzu(StringBuilder html, FunkbrueckeBetaStartprotokoll? startprotokoll)
    {
        if (startprotokoll is null)
        {
            return;
        }

        html.AppendLine("  <h2>Testleiter-Startprotokoll</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(startprotokoll.Status)}</span> Freigabe: {Html(startprotokoll.Freigabe)}</p>");
        html.AppendLine($"  <p class=\"mono\">{Html(startprotokoll.Protokollzeile)}</p>");
        html.AppendLine($"  <p>Nächste Aktion: {Html(startprotokoll.NaechsteAktion)}</p>");
    }

    /// <summary>
    /// HTML twin of FuegeTechnischeStartfreigabeHinzu with the same five columns.
    /// </summary>
    private static void FuegeTechnischeStartfreigabeHtmlHinzu(
        StringBuilder html,
        FunkbrueckeBetaTechnischeStartfreigabe? freigabe)
    {
        if (freigabe is null)
        {
            return;
        }

        html.AppendLine("  <h2>Technische Startfreigabe</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(freigabe.Status)}</span> {Html(freigabe.Kurzfassung)}</p>");
        html.AppendLine($"  <p>Letzte Sperre: {Html(freigabe.LetzteSperre)}<br>Nächste Aktion: {Html(freigabe.NaechsteAktion)}</p>");
        html.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Befund</th><th>Pflicht vor TX</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var pruefpunkt in freigabe.Pruefpunkte)
        {
            // The area column is set in monospace and the finding column narrowed by the detail
            // class so long findings wrap.
            html.AppendLine($"    <tr><td class=\"mono\">{Html(pruefpunkt.Bereich)}</td><td>{Html(pruefpunkt.Status)}</td><td class=\"detail\">{Html(pruefpunkt.Befund)}</td><td>{Html(pruefpunkt.PflichtVorTx)}</td><td>{Html(pruefpunkt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeTechnikVorstartProbelaufHinzu; the dry-run flag text goes into the status
    /// line.
    /// </summary>
    private static void FuegeTechnikVorstartProbelaufHtmlHinzu(
        StringBuilder html,
        FunkbrueckeBetaTechnikVorstartProbelauf? probelauf)
    {
        if (probelauf is null)
        {
            return;
        }

        // The value is a fixed literal, so the Html call on it is only for consistency.
        var trockenlauf = probelauf.TrockenlaufOhneAussendung ? "ohne Aussendung" : "prüfen";

        html.AppendLine("  <h2>Technik-Vorstart-Probelauf</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(probelauf.Status)}</span> Trockenlauf: {Html(trockenlauf)}</p>");
        html.AppendLine($"  <p>{Html(probelauf.Kurzfassung)}<br>Erste Sperre: {Html(probelauf.ErsteSperre)}<br>Nächste Aktion: {Html(probelauf.NaechsteAktion)}</p>");
        html.AppendLine("  <table><thead><tr><th>Nr.</th><th>Bereich</th><th>Status</th><th>Simulation</th><th>Erwartung</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var schritt in probelauf.Schritte)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{schritt.Nummer:00}</td><td class=\"mono\">{Html(schritt.Bereich)}</td><td>{Html(schritt.Status)}</td><td class=\"detail\">{Html(schritt.Simulation)}</td><td>{Html(schritt.Erwartung)}</td><td>{Html(schritt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeFeldtestoffenVorpruefungHinzu with the same six columns.
    /// </summary>
    private static void FuegeFeldtestoffenVorpruefungHtmlHinzu(
        StringBuilder html,
        FunkbrueckeProtokollFeldtestoffenVorpruefung? vorpruefung)
    {
        if (vorpruefung is null)
        {
            return;
        }

        html.AppendLine("  <h2>Feldtestoffene Einfrierpunkte</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(vorpruefung.Status)}</span> {Html(vorpruefung.Kurzfassung)}</p>");
        html.AppendLine($"  <p>Nächste Aktion: {Html(vorpruefung.NaechsteAktion)}</p>");
        html.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Ziel</th><th>Pflichtnachweis</th><th>Beleg</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var pruefpunkt in vorpruefung.Pruefpunkte)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{Html(pruefpunkt.Bereich)}</td><td>{Html(pruefpunkt.Status)}</td><td class=\"detail\">{Html(pruefpunkt.Ziel)}</td><td>{Html(pruefpunkt.Pflichtnachweis)}</td><td>{Html(pruefpunkt.Beleg)}</td><td>{Html(pruefpunkt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// Like its Markdown twin, always writes the heading and table, even for an empty list.
    /// </summary>
    private static void FuegeStartmappenHtmlHinzu(StringBuilder html, IReadOnlyList<FunkbrueckeBetaStartmappenEintrag> eintraege)
    {
        html.AppendLine("  <h2>v0.9.0-Startmappe</h2>");
        html.AppendLine("  <table><thead><tr><th>Bereich</th><th>Status</th><th>Inhalt</th><th>Pflicht</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var eintrag in eintraege)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{Html(eintrag.Bereich)}</td><td>{Html(eintrag.Status)}</td><td class=\"detail\">{Html(eintrag.Inhalt)}</td><td>{Html(eintrag.Pflicht)}</td><td>{Html(eintrag.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeFeldversuchsAblaufHinzu, though here the result release sits in the status
    /// line and the summary comes after the optional dry-run reference.
    /// </summary>
    private static void FuegeFeldversuchsAblaufHtmlHinzu(
        StringBuilder html,
        FunkbrueckeBetaFeldversuchsAblauf? ablauf)
    {
        if (ablauf is null)
        {
            return;
        }

        var ergebnisuebernahme = ablauf.ErgebnisuebernahmeFreigegeben
            ? "freigegeben"
            : "noch nicht freigegeben";

        html.AppendLine("  <h2>Feldversuchs-Ablauf</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(ablauf.Status)}</span> Ergebnisübernahme: {Html(ergebnisuebernahme)}</p>");

        // Same whitespace rule as the Markdown version, so both files show or hide this line
        // together.
        if (!string.IsNullOrWhiteSpace(ablauf.TechnikVorstartProbelauf))
        {
            html.AppendLine($"  <p>Technik-Vorstart-Probelauf: {Html(ablauf.TechnikVorstartProbelauf)}</p>");
        }

        html.AppendLine($"  <p>{Html(ablauf.Kurzfassung)}<br>Nächste Aktion: {Html(ablauf.NaechsteAktion)}</p>");
        html.AppendLine("  <table><thead><tr><th>Nr.</th><th>Bereich</th><th>Status</th><th>Bezug</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var schritt in ablauf.Schritte)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{schritt.Nummer:00}</td><td class=\"mono\">{Html(schritt.Bereich)}</td><td>{Html(schritt.Status)}</td><td class=\"detail\">{Html(schritt.Bezug)}</td><td>{Html(schritt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeOffeneFeldtestdatenHinzu with the same early return, five-task focus limit
    /// and complete list.
    /// </summary>
    private static void FuegeOffeneFeldtestdatenHtmlHinzu(StringBuilder html, FunkbrueckeBetaOffeneFeldtestdaten offene)
    {
        html.AppendLine("  <h2>Offene Feldtestdaten</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(offene.Status)}</span> {Html(offene.Kurzfassung)}</p>");

        // Returns before any subheading, matching the Markdown behaviour for an empty task list.
        if (offene.Aufgaben.Count == 0)
        {
            html.AppendLine("  <div class=\"leer\">Keine offenen Feldtestdaten.</div>");
            return;
        }

        // Same selection as in the Markdown, so both files show the same focus tasks in the same
        // order.
        var fokusAufgaben = offene.Aufgaben.Where(IstFokusAufgabe).Take(5).ToArray();
        html.AppendLine("  <h3>Fokus: Blockierende Aufgaben</h3>");

        if (fokusAufgaben.Length == 0)
        {
            html.AppendLine("  <div class=\"leer\">Keine blockierenden oder feldtestoffenen offenen Feldtestdaten im Fokus.</div>");
        }
        else
        {
            html.AppendLine("  <table><thead><tr><th>Kategorie</th><th>Station</th><th>Phase</th><th>Status</th><th>Quelle</th><th>Priorität</th><th>Nächste Aktion</th></tr></thead><tbody>");

            foreach (var aufgabe in fokusAufgaben)
            {
                html.AppendLine($"    <tr><td>{Html(aufgabe.Kategorie)}</td><td class=\"mono\">{Html(aufgabe.Station)}</td><td>{Html(aufgabe.Phase)}</td><td>{Html(aufgabe.Status)}</td><td>{Html(aufgabe.Quelle)}</td><td>{Html(aufgabe.Prioritaetsbegruendung)}</td><td>{Html(aufgabe.NaechsteAktion)}</td></tr>");
            }

            html.AppendLine("  </tbody></table>");
        }

        // Written whether or not the focus table was shown, so every task always appears at least
        // once.
        html.AppendLine("  <h3>Gesamtliste</h3>");
        html.AppendLine("  <table><thead><tr><th>Kategorie</th><th>Station</th><th>Phase</th><th>Status</th><th>Quelle</th><th>Pflichtnachweis</th><th>Priorität</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var aufgabe in offene.Aufgaben)
        {
            html.AppendLine($"    <tr><td>{Html(aufgabe.Kategorie)}</td><td class=\"mono\">{Html(aufgabe.Station)}</td><td>{Html(aufgabe.Phase)}</td><td>{Html(aufgabe.Status)}</td><td>{Html(aufgabe.Quelle)}</td><td>{Html(aufgabe.Pflichtnachweis)}</td><td>{Html(aufgabe.Prioritaetsbegruendung)}</td><td>{Html(aufgabe.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeExportpaketHinzu; the file name column uses monospace.
    /// </summary>
    private static void FuegeExportpaketHtmlHinzu(StringBuilder html, FunkbrueckeBetaExportpaketPruefung pruefung)
    {
        html.AppendLine("  <h2>Exportpaket-Prüfer</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(pruefung.Status)}</span> {Html(pruefung.Kurzfassung)}</p>");
        html.AppendLine("  <table><thead><tr><th>Datei</th><th>Status</th><th>Befund</th><th>Pflicht</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var pruefpunkt in pruefung.Pruefpunkte)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{Html(pruefpunkt.Datei)}</td><td>{Html(pruefpunkt.Status)}</td><td>{Html(pruefpunkt.Befund)}</td><td>{Html(pruefpunkt.Pflicht)}</td><td>{Html(pruefpunkt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// HTML twin of FuegeProbelaufHinzu, closing its table itself before the footer is appended.
    /// </summary>
    private static void FuegeProbelaufHtmlHinzu(StringBuilder html, FunkbrueckeBetaProbelauf probelauf)
    {
        html.AppendLine("  <h2>Beta-Probelauf</h2>");
        html.AppendLine($"  <p><span class=\"status\">{Html(probelauf.Status)}</span> {Html(probelauf.Kurzfassung)}</p>");
        html.AppendLine("  <table><thead><tr><th>Nr.</th><th>Phase</th><th>Rolle</th><th>Status</th><th>Aktion</th><th>Erwartung</th><th>Nächste Aktion</th></tr></thead><tbody>");

        foreach (var schritt in probelauf.Schritte)
        {
            html.AppendLine($"    <tr><td class=\"mono\">{schritt.Nummer:00}</td><td>{Html(schritt.Phase)}</td><td>{Html(schritt.Rolle)}</td><td>{Html(schritt.Status)}</td><td>{Html(schritt.Aktion)}</td><td>{Html(schritt.Erwartung)}</td><td>{Html(schritt.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
    }

    /// <summary>
    /// The parameter accepts null so optional text fields can be passed straight through; the
    /// encoding turns characters such as angle brackets, ampersands and quotes into entities so
    /// values cannot break the markup.
    /// </summary>
    private static string Html(string? wert)
    {
        return WebUtility.HtmlEncode(wert);
    }

    /// <summary>
    /// Makes a value safe for one Markdown table cell: a pipe would start a new column and a raw
    /// line break would end the row.
    /// </summary>
    private static string MarkdownTabelle(string wert)
    {
        // Carriage returns become spaces before newlines become br tags, so "a|b" followed by CRLF
        // and "c" becomes "a\|b <br>c" with a single break instead of two.
        return wert
            .Replace("|", "\\|", StringComparison.Ordinal)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", "<br>", StringComparison.Ordinal);
    }

    /// <summary>
    /// Treats a status as blocking when it contains any of three words, ignoring case.
    /// </summary>
    private static bool IstSperre(string status)
    {
        // The separate "gesperrt" test is needed because that word does not contain "sperre"
        // ("gesperrt" ends in t after the double r), so it would be missed by the first check.
        return status.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
            || status.Contains("Fehler", StringComparison.OrdinalIgnoreCase)
            || status.Contains("gesperrt", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A task is in focus if its status is blocking, or if it comes from the field-test pre-check
    /// whatever its status.
    /// </summary>
    private static bool IstFokusAufgabe(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        // The source must equal the whole text, ignoring case only, so a source that merely
        // contains it or has added words does not count.
        return IstSperre(aufgabe.Status)
            || aufgabe.Quelle.Equals("Feldtestoffen-Vorprüfung", StringComparison.OrdinalIgnoreCase);
    }
}
