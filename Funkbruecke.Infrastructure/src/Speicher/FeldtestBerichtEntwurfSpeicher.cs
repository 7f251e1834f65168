/*
 * Persists one field-test report draft as a JSON file in a "feldtest-berichte" subfolder, and each
 * save also puts a summary entry into a separate timeline JSON that keeps at most ten entries.
 * Loading the archive merges the current draft with the timeline entries and tags each with a
 * keyword-derived status. It then filters, removes duplicates, sorts and trims that list. The
 * timeline and an archive overview can each be exported as a timestamped JSON file plus an HTML
 * table next to it. All state lives in files in that one folder; the instance holds only the
 * folder path.
 */
using System.Runtime.Versioning;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class FeldtestBerichtEntwurfSpeicher
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    /// <summary>
    /// Applied both when the timeline is written and when it is read, so a longer file on disk
    /// still yields only the 10 newest entries.
    /// </summary>
    private const int MaximaleZeitachsenEintraege = 10;

    /// <summary>
    /// These labels also act as the Quelle and Status values stored on archive entries, and
    /// filtering compares against them exactly, so changing a text changes both matching and what
    /// is displayed.
    /// </summary>
    public const string ArchivFilterAlle = "Alle";
    public const string ArchivFilterAktuellerEntwurf = "Aktueller Entwurf";
    public const string ArchivFilterZwischenstaende = "Zwischenstände";
    public const string ArchivFilterWarnungSperre = "Warnung/Sperre";
    public const string ArchivFilterFreigabeOk = "Freigabe/OK";
    public const string ArchivSortierungNeuesteZuerst = "Neueste zuerst";
    public const string ArchivSortierungAeltesteZuerst = "Älteste zuerst";
    public const string ArchivSortierungStatus = "Status";
    public const string ArchivSortierungQuelle = "Quelle";

    private readonly string _ordner;

    public FeldtestBerichtEntwurfSpeicher(string basisOrdner)
    {
        // Every file of this class lives here; the folder is created by the writing methods, not
        // by the constructor.
        _ordner = Path.Combine(basisOrdner, "feldtest-berichte");
    }

    public string DateiPfad => Path.Combine(_ordner, "feldtestbericht-entwurf.json");

    public string ZeitachsenDateiPfad => Path.Combine(_ordner, "feldtestbericht-entwurf-zeitachse.json");

    /// <summary>
    /// Returns null when no draft file exists; a file containing JSON null also yields null.
    /// </summary>
    public FeldtestBerichtEntwurf? Lade()
    {
        if (!File.Exists(DateiPfad))
            return null;

        return JsonSerializer.Deserialize<FeldtestBerichtEntwurf>(File.ReadAllText(DateiPfad), JsonOptionen);
    }

    public FeldtestBerichtEntwurf Speichere(FunkbrueckeFeldtestNotizen notizen)
    {
        // Passes empty field-team notes so drafts saved without them still carry a non-null
        // Feldteam into the timeline and archive.
        return Speichere(notizen, new FunkbrueckeFeldteamNotizen("", "", "", ""));
    }

    public FeldtestBerichtEntwurf Speichere(FunkbrueckeFeldtestNotizen notizen, FunkbrueckeFeldteamNotizen feldteam)
    {
        // Creating an existing directory does nothing; it is needed before the first write.
        Directory.CreateDirectory(_ordner);
        // This timestamp is reused as the timeline entry's time, which lets the archive recognise
        // the pair as duplicates.
        var entwurf = new FeldtestBerichtEntwurf(DateTimeOffset.Now, notizen, feldteam);
        var json = JsonSerializer.Serialize(entwurf, JsonOptionen);
        File.WriteAllText(DateiPfad, json);
        // The draft file is written before the timeline, so if the timeline write throws, the
        // draft is already saved.
        ErgaenzeZeitachse(entwurf);
        return entwurf;
    }

    public IReadOnlyList<FeldtestBerichtEntwurfZeitachsenEintrag> LadeZeitachse()
    {
        if (!File.Exists(ZeitachsenDateiPfad))
            return Array.Empty<FeldtestBerichtEntwurfZeitachsenEintrag>();

        var eintraege = JsonSerializer.Deserialize<List<FeldtestBerichtEntwurfZeitachsenEintrag>>(File.ReadAllText(ZeitachsenDateiPfad), JsonOptionen);
        // Sorts newest first and cuts to 10 whatever order the file has; a null deserialization
        // result gives an empty list.
        return eintraege?.OrderByDescending(eintrag => eintrag.GeaendertAm).Take(MaximaleZeitachsenEintraege).ToList()
            ?? new List<FeldtestBerichtEntwurfZeitachsenEintrag>();
    }

    public FeldtestBerichtEntwurfZeitachsenExportDateien ExportiereZeitachse()
    {
        Directory.CreateDirectory(_ordner);
        var zeitachse = LadeZeitachse();
        // The name has one-second resolution, so two exports in the same second write to the same
        // paths and the later one replaces the earlier.
        var basisName = $"funkbruecke-feldtest-entwurf-zeitachse-{DateTimeOffset.Now:yyyyMMdd-HHmmss}";
        var jsonPfad = Path.Combine(_ordner, basisName + ".json");
        var htmlPfad = Path.Combine(_ordner, basisName + ".html");

        // The JSON file is written with an encoder that emits a UTF-8 byte order mark.
        File.WriteAllText(jsonPfad, JsonSerializer.Serialize(zeitachse, JsonOptionen), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        File.WriteAllText(htmlPfad, ErzeugeZeitachsenHtml(zeitachse), Encoding.UTF8);
        return new FeldtestBerichtEntwurfZeitachsenExportDateien(jsonPfad, htmlPfad);
    }

    /// <summary>
    /// Merges the current draft and the timeline, keeps entries matching the normalised filter,
    /// merges duplicates, sorts, then returns at most maximaleAnzahl entries together with the
    /// normalised filter and sorting actually used.
    /// </summary>
    public FeldtestArchivUebersicht LadeArchiv(string? filter = null, string? sortierung = null, int maximaleAnzahl = 30)
    {
        var normalisierterFilter = NormalisiereArchivFilter(filter);
        var normalisierteSortierung = NormalisiereArchivSortierung(sortierung);
        var eintraege = new List<FeldtestArchivEintrag>();

        var aktuellerEntwurf = Lade();
        if (aktuellerEntwurf != null)
        {
            // The current draft gets Quelle "Aktueller Entwurf" and a summary recomputed from its
            // present notes.
            eintraege.Add(ErzeugeArchivEintrag(aktuellerEntwurf.GeaendertAm, ArchivFilterAktuellerEntwurf, ErzeugeKurzfassung(aktuellerEntwurf.Notizen, aktuellerEntwurf.Feldteam), aktuellerEntwurf.Notizen, aktuellerEntwurf.Feldteam));
        }

        // Timeline entries keep the summary stored when they were saved and are tagged as
        // intermediate states.
        eintraege.AddRange(LadeZeitachse().Select(entwurf =>
            ErzeugeArchivEintrag(entwurf.GeaendertAm, ArchivFilterZwischenstaende, entwurf.Kurzfassung, entwurf.Notizen, entwurf.Feldteam)));

        var eintraegeListe = eintraege
            .Where(eintrag => PasstZumArchivFilter(eintrag, normalisierterFilter))
            .ToList();

        // Because Speichere gives the draft and its timeline entry the same time, the newest
        // timeline entry usually repeats the draft. Grouping by time, summary and stations,
        // ignoring case, keeps the current-draft copy. Example: a draft saved with "Empfang
        // stabil" appears once, as "Aktueller Entwurf". Under the Zwischenstände filter only
        // timeline entries remain, so grouping is skipped.
        if (normalisierterFilter != ArchivFilterZwischenstaende)
        {
            eintraegeListe = eintraegeListe
                .GroupBy(ErzeugeArchivDuplikatSchluessel, StringComparer.OrdinalIgnoreCase)
                .Select(gruppe => gruppe.OrderBy(eintrag => eintrag.Quelle == ArchivFilterAktuellerEntwurf ? 0 : 1).First())
                .ToList();
        }

        var sortiert = SortiereArchivEintraege(eintraegeListe, normalisierteSortierung);

        // A limit of 0 or below is raised to 1, so a non-empty archive always shows at least one
        // entry.
        var sichtbaresArchiv = sortiert.Take(Math.Max(1, maximaleAnzahl)).ToList();
        return new FeldtestArchivUebersicht(normalisierterFilter, normalisierteSortierung, sichtbaresArchiv);
    }

    public FeldtestArchivExportDateien ExportiereArchiv(FeldtestArchivUebersicht uebersicht)
    {
        Directory.CreateDirectory(_ordner);
        var basisName = $"funkbruecke-feldtest-archiv-{DateTimeOffset.Now:yyyyMMdd-HHmmss}";
        var jsonPfad = Path.Combine(_ordner, basisName + ".json");
        var htmlPfad = Path.Combine(_ordner, basisName + ".html");

        // Serialises the overview exactly as passed in; it is not reloaded from disk.
        File.WriteAllText(jsonPfad, JsonSerializer.Serialize(uebersicht, JsonOptionen), new UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
        File.WriteAllText(htmlPfad, ErzeugeArchivHtml(uebersicht), Encoding.UTF8);
        return new FeldtestArchivExportDateien(jsonPfad, htmlPfad);
    }

    /// <summary>
    /// Removes only the draft file; timeline entries stay and still appear in the archive as
    /// intermediate states.
    /// </summary>
    public void Loesche()
    {
        if (File.Exists(DateiPfad))
            File.Delete(DateiPfad);
    }

    /// <summary>
    /// Leaves the current draft untouched.
    /// </summary>
    public void LoescheZeitachse()
    {
        if (File.Exists(ZeitachsenDateiPfad))
            File.Delete(ZeitachsenDateiPfad);
    }

    private void ErgaenzeZeitachse(FeldtestBerichtEntwurf entwurf)
    {
        // LadeZeitachse already caps the list at 10, then the new entry is added and the list is
        // re-sorted and cut again. With 10 stored entries, the oldest is dropped.
        var eintraege = LadeZeitachse().ToList();
        eintraege.Insert(0, new FeldtestBerichtEntwurfZeitachsenEintrag(
            entwurf.GeaendertAm,
            ErzeugeKurzfassung(entwurf.Notizen, entwurf.Feldteam),
            entwurf.Notizen,
            entwurf.Feldteam));

        var json = JsonSerializer.Serialize(
            eintraege.OrderByDescending(eintrag => eintrag.GeaendertAm).Take(MaximaleZeitachsenEintraege).ToList(),
            JsonOptionen);
        File.WriteAllText(ZeitachsenDateiPfad, json);
    }

    private static string ErzeugeKurzfassung(FunkbrueckeFeldtestNotizen notizen, FunkbrueckeFeldteamNotizen feldteam)
    {
        // Takes the first non-blank field in this fixed order and falls back to a generic label
        // when every field is blank.
        var rohtext = new[]
            {
                notizen.Beobachtung,
                notizen.Ergebnis,
                notizen.BeteiligteStationen,
                feldteam?.Standort,
                feldteam?.Testfreigabe
            }
            .FirstOrDefault(wert => !string.IsNullOrWhiteSpace(wert)) ?? "Feldtestbericht-Entwurf";

        rohtext = rohtext.Replace('\r', ' ').Replace('\n', ' ').Trim();
        // Line breaks become spaces first so the summary stays on one line. Texts up to 80
        // characters stay unchanged; a 100-character text becomes its first 77 characters plus
        // "...", exactly 80.
        return rohtext.Length <= 80 ? rohtext : rohtext[..77] + "...";
    }

    private static FeldtestArchivEintrag ErzeugeArchivEintrag(DateTimeOffset geaendertAm, string quelle, string kurzfassung, FunkbrueckeFeldtestNotizen notizen, FunkbrueckeFeldteamNotizen feldteam)
    {
        var status = ErmittleArchivStatus(notizen, feldteam);
        return new FeldtestArchivEintrag(geaendertAm, quelle, status, kurzfassung, notizen, feldteam);
    }

    private static string ErmittleArchivStatus(FunkbrueckeFeldtestNotizen notizen, FunkbrueckeFeldteamNotizen feldteam)
    {
        // The temporary entry has empty source, status and summary, so only the note fields feed
        // the keyword search.
        var suchtext = ErzeugeArchivSuchtext(new FeldtestArchivEintrag(DateTimeOffset.MinValue, "", "", "", notizen, feldteam));

        // Warning words are tested first, so a text with both kinds counts as a warning. Example:
        // "stabil" alone gives Freigabe/OK, while "stabil, Antenne noch offen" gives
        // Warnung/Sperre. Matches are substrings anywhere in any field.
        if (EnthaeltEines(suchtext, "sperr", "warn", "fehler", "abbruch", "offen", "nicht", "fehl", "block"))
            return ArchivFilterWarnungSperre;

        if (EnthaeltEines(suchtext, "freigegeben", "bestätigt", "bestaetigt", "stabil", "bereit", "ok", "erledigt"))
            return ArchivFilterFreigabeOk;

        // "Notiz" matches neither status filter, so such entries show only under "Alle" or the two
        // source filters.
        return "Notiz";
    }

    private static bool PasstZumArchivFilter(FeldtestArchivEintrag eintrag, string filter)
    {
        // The two source filters test Quelle, the two status filters test Status, and "Alle" lets
        // every entry through.
        return filter switch
        {
            ArchivFilterAktuellerEntwurf => eintrag.Quelle == ArchivFilterAktuellerEntwurf,
            ArchivFilterZwischenstaende => eintrag.Quelle == ArchivFilterZwischenstaende,
            ArchivFilterWarnungSperre => eintrag.Status == ArchivFilterWarnungSperre,
            ArchivFilterFreigabeOk => eintrag.Status == ArchivFilterFreigabeOk,
            _ => true
        };
    }

    private static IEnumerable<FeldtestArchivEintrag> SortiereArchivEintraege(IReadOnlyList<FeldtestArchivEintrag> eintraege, string sortierung)
    {
        // Status and source sorts break ties newest first; the default label and any unknown value
        // sort newest first.
        return sortierung switch
        {
            ArchivSortierungAeltesteZuerst => eintraege.OrderBy(eintrag => eintrag.GeaendertAm),
            ArchivSortierungStatus => eintraege.OrderBy(eintrag => eintrag.Status, StringComparer.OrdinalIgnoreCase).ThenByDescending(eintrag => eintrag.GeaendertAm),
            ArchivSortierungQuelle => eintraege.OrderBy(eintrag => eintrag.Quelle, StringComparer.OrdinalIgnoreCase).ThenByDescending(eintrag => eintrag.GeaendertAm),
            _ => eintraege.OrderByDescending(eintrag => eintrag.GeaendertAm)
        };
    }

    /// <summary>
    /// Matching trims and ignores case, so " warnung/sperre " maps to the canonical label, while
    /// null or unknown text becomes "Alle".
    /// </summary>
    private static string NormalisiereArchivFilter(string? filter)
    {
        if (IstArchivWert(filter, ArchivFilterAktuellerEntwurf))
            return ArchivFilterAktuellerEntwurf;

        if (IstArchivWert(filter, ArchivFilterZwischenstaende))
            return ArchivFilterZwischenstaende;

        if (IstArchivWert(filter, ArchivFilterWarnungSperre))
            return ArchivFilterWarnungSperre;

        if (IstArchivWert(filter, ArchivFilterFreigabeOk))
            return ArchivFilterFreigabeOk;

        return ArchivFilterAlle;
    }

    private static string NormalisiereArchivSortierung(string? sortierung)
    {
        if (IstArchivWert(sortierung, ArchivSortierungAeltesteZuerst))
            return ArchivSortierungAeltesteZuerst;

        if (IstArchivWert(sortierung, ArchivSortierungStatus))
            return ArchivSortierungStatus;

        if (IstArchivWert(sortierung, ArchivSortierungQuelle))
            return ArchivSortierungQuelle;

        return ArchivSortierungNeuesteZuerst;
    }

    /// <summary>
    /// A null value never matches, because it trims to null.
    /// </summary>
    private static bool IstArchivWert(string? wert, string erwartung)
    {
        return string.Equals(wert?.Trim(), erwartung, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The round-trip "O" format keeps the full time precision and offset, so only entries from the
    /// same instant merge.
    /// </summary>
    private static string ErzeugeArchivDuplikatSchluessel(FeldtestArchivEintrag eintrag)
    {
        return $"{eintrag.GeaendertAm:O}|{eintrag.Kurzfassung}|{eintrag.Notizen.BeteiligteStationen}";
    }

    private static string ErzeugeArchivSuchtext(FeldtestArchivEintrag eintrag)
    {
        // Feldteam can be null in deserialised data; the empty substitute prevents a null
        // dereference below.
        var feldteam = eintrag.Feldteam ?? new FunkbrueckeFeldteamNotizen("", "", "", "");
        // string.Join treats null fields as empty strings; the result is lowercased for the
        // keyword search.
        return string.Join(" ",
            eintrag.Quelle,
            eintrag.Status,
            eintrag.Kurzfassung,
            eintrag.Notizen.Beobachtung,
            eintrag.Notizen.Ursache,
            eintrag.Notizen.Massnahme,
            eintrag.Notizen.Ergebnis,
            eintrag.Notizen.BeteiligteStationen,
            feldteam.TeilnehmerBestaetigung,
            feldteam.Standort,
            feldteam.Antenne,
            feldteam.Testfreigabe).ToLowerInvariant();
    }

    private static bool EnthaeltEines(string text, params string[] nadeln)
    {
        // True as soon as any single keyword occurs anywhere in the text, ignoring case.
        return nadeln.Any(nadel => text.Contains(nadel, StringComparison.OrdinalIgnoreCase));
    }

    private static string ErzeugeZeitachsenHtml(IReadOnlyList<FeldtestBerichtEntwurfZeitachsenEintrag> zeitachse)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke Feldtestbericht-Entwurfs-Zeitachse</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1120px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden;margin-top:18px}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.text{max-width:360px}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <h1>FunkBrücke Feldtestbericht-Entwurfs-Zeitachse</h1>");
        // The count reflects the list after the cap of 10 has been applied.
        html.AppendLine($"  <p>{zeitachse.Count} gespeicherte Zwischenstände, neuester zuerst.</p>");
        html.AppendLine("  <table><thead><tr><th>Zeit</th><th>Kurzfassung</th><th>Beobachtung</th><th>Ursache</th><th>Maßnahme</th><th>Ergebnis</th><th>Stationen</th><th>Feldteam</th><th>Testfreigabe</th></tr></thead><tbody>");

        foreach (var eintrag in zeitachse)
        {
            var feldteam = eintrag.Feldteam ?? new FunkbrueckeFeldteamNotizen("", "", "", "");
            // Times are converted to the exporting machine's local time. Every value is
            // HTML-encoded, and multi-line note fields keep their line breaks through HtmlZeilen.
            html.AppendLine($"    <tr><td class=\"mono\">{Html(eintrag.GeaendertAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</td><td>{Html(eintrag.Kurzfassung)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Beobachtung)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Ursache)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Massnahme)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Ergebnis)}</td><td>{Html(eintrag.Notizen.BeteiligteStationen)}</td><td>{Html(FormatiereFeldteam(feldteam))}</td><td>{HtmlZeilen(feldteam.Testfreigabe)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Beispiel, autor@mail.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    private static string ErzeugeArchivHtml(FeldtestArchivUebersicht uebersicht)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke Feldtest-Archiv</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1180px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden;margin-top:18px}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.text{max-width:340px}.status{font-weight:600}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <h1>FunkBrücke Feldtest-Archiv</h1>");
        // Filter and sorting shown here are the normalised values stored in the overview.
        html.AppendLine($"  <p>{uebersicht.Eintraege.Count} Ereignisse · Filter {Html(uebersicht.Filter)} · Sortierung {Html(uebersicht.Sortierung)}</p>");
        html.AppendLine("  <table><thead><tr><th>Zeit</th><th>Quelle</th><th>Status</th><th>Kurzfassung</th><th>Beobachtung</th><th>Maßnahme</th><th>Ergebnis</th><th>Stationen</th><th>Feldteam</th></tr></thead><tbody>");

        foreach (var eintrag in uebersicht.Eintraege)
        {
            // As in the timeline export, a null Feldteam is replaced so FormatiereFeldteam gets a
            // value.
            var feldteam = eintrag.Feldteam ?? new FunkbrueckeFeldteamNotizen("", "", "", "");
            html.AppendLine($"    <tr><td class=\"mono\">{Html(eintrag.GeaendertAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</td><td>{Html(eintrag.Quelle)}</td><td class=\"status\">{Html(eintrag.Status)}</td><td>{Html(eintrag.Kurzfassung)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Beobachtung)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Massnahme)}</td><td class=\"text\">{HtmlZeilen(eintrag.Notizen.Ergebnis)}</td><td>{Html(eintrag.Notizen.BeteiligteStationen)}</td><td>{Html(FormatiereFeldteam(feldteam))}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Beispiel, autor@mail.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    private static string Html(string? wert)
    {
        return System.Net.WebUtility.HtmlEncode(wert);
    }

    private static string HtmlZeilen(string? wert)
    {
        // Encoding happens before the replacement so the inserted <br> tags are not escaped
        // themselves; a null value becomes an empty string.
        return Html(wert ?? "").Replace("\n", "<br>", StringComparison.Ordinal);
    }

    private static string FormatiereFeldteam(FunkbrueckeFeldteamNotizen feldteam)
    {
        // Joins confirmation, location and antenna with " · " and skips blank parts; for example
        // "ja", "", "Dipol" gives "ja · Dipol". Testfreigabe is not included here.
        var teile = new[] {
            feldteam.TeilnehmerBestaetigung,
            feldteam.Standort,
            feldteam.Antenne
        }.Where(wert => !string.IsNullOrWhiteSpace(wert));
        return string.Join(" · ", teile);
    }
}
