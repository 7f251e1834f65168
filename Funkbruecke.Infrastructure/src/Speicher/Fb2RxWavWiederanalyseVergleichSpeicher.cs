/*
 * Keeps a capped history of checked comparison entries for the FB2 RX WAV re-analysis as a JSON
 * file and writes human-readable CSV and HTML reports from it. Reading, saving and exporting all
 * pass entries through the same filter: invalid entries are dropped, only the newest entry per
 * protocol id is kept, and the result is sorted newest first and capped. An export writes a
 * comparison CSV/HTML pair. When a decision is also given and it passes its check, a second pair
 * is written next to it. All paths hang off one base folder given at construction, and folders are
 * created only when something is written.
 */
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Holds only paths derived from the base folder and no cached entries, so each load reads the file
/// again and each save replaces it completely.
/// </summary>
public sealed class Fb2RxWavWiederanalyseVergleichSpeicher
{
    /// <summary>
    /// Upper bound for entries written by Speichere and for entries taken into an export, and the
    /// default limit for LadeAlle.
    /// </summary>
    private const int MaximaleEintraege = 12;
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };
    private readonly string _ordner;
    private readonly string _exportOrdner;
    private readonly string _dateiPfad;

    /// <summary>
    /// Only combines paths here and performs no file-system access, so constructing the store never
    /// fails on a missing or unwritable folder.
    /// </summary>
    public Fb2RxWavWiederanalyseVergleichSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "fb2-rx-wav-vergleich");
        _exportOrdner = Path.Combine(_ordner, "exporte");
        _dateiPfad = Path.Combine(_ordner, "vergleichsverlauf.json");
    }

    public string DateiPfad => _dateiPfad;

    public string ExportOrdner => _exportOrdner;

    /// <summary>
    /// Returns an empty list when the file is missing, when its JSON is the literal null, or when
    /// it cannot be read or parsed. Exceptions other than I/O, access and JSON errors still
    /// propagate. Stored entries go through BegrenzeUndPruefe again, so a hand-edited file cannot
    /// bring back duplicates or invalid entries.
    /// </summary>
    public IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> LadeAlle(int maximaleAnzahl = MaximaleEintraege)
    {
        if (!File.Exists(_dateiPfad))
        {
            return Array.Empty<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag>();
        }

        try
        {
            var daten = JsonSerializer.Deserialize<Fb2RxWavWiederanalyseVergleichDaten>(File.ReadAllText(_dateiPfad, Encoding.UTF8), JsonOptionen);
            // A null entry list inside otherwise valid JSON is treated as empty, so the caller
            // gets an empty list instead of null.
            return BegrenzeUndPruefe(daten?.Eintraege ?? Array.Empty<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag>(), maximaleAnzahl);
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException or JsonException)
        {
            return Array.Empty<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag>();
        }
    }

    /// <summary>
    /// Replaces the whole history file with the filtered, deduplicated and capped set, so callers
    /// must pass the complete list they want kept, not just new entries.
    /// </summary>
    public void Speichere(IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege)
    {
        // Creates the folder first because WriteAllText does not create missing directories.
        Directory.CreateDirectory(_ordner);
        var begrenzteEintraege = BegrenzeUndPruefe(eintraege, MaximaleEintraege);
        // The save time is recorded in UTC, while the exports below format times in local time.
        var daten = new Fb2RxWavWiederanalyseVergleichDaten(1, DateTimeOffset.UtcNow, begrenzteEintraege);
        File.WriteAllText(_dateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
    }

    /// <summary>
    /// Writes the comparison pair first. The optional decision is checked only afterwards, so a
    /// decision that fails the check throws InvalidOperationException after the comparison files
    /// are already on disk. The returned record carries two paths without a decision and four paths
    /// with one.
    /// </summary>
    public Fb2RxWavWiederanalyseVergleichExportDateien Exportiere(
        IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege,
        Fb2SchmalbandRxWavRxEntscheidung? entscheidung = null)
    {
        Directory.CreateDirectory(_exportOrdner);
        // Exports use the same filter and cap as the history, so even an unsaved list yields at
        // most MaximaleEintraege rows with one row per protocol id.
        var vergleich = Fb2SchmalbandRxWavWiederanalyseEreignisCodec.ErzeugeVergleich(BegrenzeUndPruefe(eintraege, MaximaleEintraege));
        // File names carry the local time to the second, so two exports within the same second get
        // the same names and the later one replaces the earlier files.
        var zeitmarke = $"funkbruecke-fb2-rx-wav-vergleich-{DateTimeOffset.Now:yyyyMMdd-HHmmss}";
        var csvPfad = Path.Combine(_exportOrdner, zeitmarke + ".csv");
        var htmlPfad = Path.Combine(_exportOrdner, zeitmarke + ".html");
        File.WriteAllText(csvPfad, ErzeugeCsv(vergleich), new UTF8Encoding(true));
        File.WriteAllText(htmlPfad, ErzeugeHtml(vergleich), Encoding.UTF8);
        if (entscheidung is null)
        {
            return new Fb2RxWavWiederanalyseVergleichExportDateien(csvPfad, htmlPfad);
        }

        if (!Fb2SchmalbandRxWavWiederanalyseEreignisCodec.PruefeRxEntscheidung(entscheidung))
        {
            throw new InvalidOperationException("Die FB2-RX-WAV-Entscheidung ist nicht prüfbar und wird nicht exportiert.");
        }

        // Takes a fresh timestamp, so the decision files may differ by a second from the
        // comparison files written just before.
        var entscheidungsZeitmarke = $"funkbruecke-fb2-rx-wav-entscheidung-{DateTimeOffset.Now:yyyyMMdd-HHmmss}";
        var entscheidungCsvPfad = Path.Combine(_exportOrdner, entscheidungsZeitmarke + ".csv");
        var entscheidungHtmlPfad = Path.Combine(_exportOrdner, entscheidungsZeitmarke + ".html");
        File.WriteAllText(entscheidungCsvPfad, ErzeugeEntscheidungCsv(entscheidung), new UTF8Encoding(true));
        File.WriteAllText(entscheidungHtmlPfad, ErzeugeEntscheidungHtml(entscheidung), Encoding.UTF8);
        return new Fb2RxWavWiederanalyseVergleichExportDateien(csvPfad, htmlPfad, entscheidungCsvPfad, entscheidungHtmlPfad);
    }

    /// <summary>
    /// Works in four steps: drop entries the codec rejects, group by protocol id ignoring case,
    /// keep the newest entry of each group, then sort newest first and take the limit. Example with
    /// limit 1: A at 10:00, a at 11:00 and B at 09:00 give the groups {A, a} and {B}. The survivors
    /// are a and B, so the result is just a. Any limit below 1 is raised to 1, and empty input
    /// yields an empty array.
    /// </summary>
    private static IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> BegrenzeUndPruefe(
        IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege,
        int maximaleAnzahl)
    {
        return eintraege
            .Where(Fb2SchmalbandRxWavWiederanalyseEreignisCodec.PruefeVergleichEintrag)
            .GroupBy(eintrag => eintrag.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe.OrderByDescending(eintrag => eintrag.ErstelltAm).First())
            .OrderByDescending(eintrag => eintrag.ErstelltAm)
            .Take(Math.Max(1, maximaleAnzahl))
            .ToArray();
    }

    /// <summary>
    /// Emits one header line and one row per comparison entry, in the column order of the header.
    /// Every field is quoted by Csv, so semicolons inside text do not shift columns.
    /// </summary>
    private static string ErzeugeCsv(Fb2SchmalbandRxWavWiederanalyseVergleich vergleich)
    {
        var csv = new StringBuilder();
        csv.AppendLine("Zeitpunkt;Priorität;Rang;Protokoll;Audio;Auffälligkeit;Status;Bilanz-CRC;Eintrag-CRC;Nächste Aktion");
        foreach (var eintrag in vergleich.Eintraege)
        {
            // Times are converted to local time. Both checksums are printed as at least four
            // uppercase hex digits, for example 0x1A3 becomes 01A3.
            csv.AppendLine(string.Join(';',
                Csv(eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")),
                Csv(eintrag.Prioritaet),
                Csv(eintrag.Rang.ToString()),
                Csv(eintrag.ProtokollId),
                Csv(eintrag.AudioAufnahmeId),
                Csv(eintrag.Auffaelligkeit),
                Csv(eintrag.Gesamtstatus),
                Csv(eintrag.BilanzPruefsumme.ToString("X4")),
                Csv(eintrag.EintragPruefsumme.ToString("X4")),
                Csv(eintrag.NaechsteAktion)));
        }

        return csv.ToString();
    }

    /// <summary>
    /// Builds a self-contained page with inline styles and no external resources. Every text value
    /// goes through Html before it is inserted. Unlike the CSV, it has no rank column and shows
    /// both checksums in one cell.
    /// </summary>
    private static string ErzeugeHtml(Fb2SchmalbandRxWavWiederanalyseVergleich vergleich)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke FB2-WAV-RX-Vergleich</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1180px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.aktion{max-width:340px}.status{max-width:360px}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <h1>FunkBrücke FB2-WAV-RX-Vergleich</h1>");
        // The header line shows the export time, the overall status and the checksum of the whole
        // comparison. Only hex-formatted numbers are inserted without encoding.
        html.AppendLine($"  <p>Export: {Html(DateTimeOffset.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))} · {Html(vergleich.Gesamtstatus)} · Vergleich-CRC {vergleich.VergleichPruefsumme:X4}</p>");
        html.AppendLine("  <table><thead><tr><th>Zeit</th><th>Priorität</th><th>Protokoll</th><th>Audio</th><th>Auffälligkeit</th><th>Status</th><th>CRC</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var eintrag in vergleich.Eintraege)
        {
            html.AppendLine(
                $"    <tr><td class=\"mono\">{Html(eintrag.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))}</td>" +
                $"<td>{Html(eintrag.Prioritaet)}</td><td class=\"mono\">{Html(eintrag.ProtokollId)}</td>" +
                $"<td class=\"mono\">{Html(eintrag.AudioAufnahmeId)}</td><td>{Html(eintrag.Auffaelligkeit)}</td>" +
                $"<td class=\"status\">{Html(eintrag.Gesamtstatus)}</td>" +
                $"<td class=\"mono\">{eintrag.BilanzPruefsumme:X4}/{eintrag.EintragPruefsumme:X4}</td>" +
                $"<td class=\"aktion\">{Html(eintrag.NaechsteAktion)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Beispielmann, station@funk.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Writes three sections separated by blank lines, each with its own header: a single summary
    /// row for the stability history, one row per field series balance, and one row per decision
    /// entry. In each section the values follow the header columns in the same order, so adding a
    /// column means editing both the header string and the row.
    /// </summary>
    private static string ErzeugeEntscheidungCsv(Fb2SchmalbandRxWavRxEntscheidung entscheidung)
    {
        var csv = new StringBuilder();
        csv.AppendLine("Stabilitätsverlauf;Kandidaten;Stabile Kandidaten;Brauchbare Kandidaten;Feldserien;Mehrfach stabile Feldserien;Höchste Stabilität Prozent;Durchschnitt Stabilität Prozent;Führende Feldserie;Führendes Profil;Trend;Empfehlung;Verlauf-CRC");
        // The first value is the literal section name, so the one data row lines up under the
        // first header column, which also names the section.
        csv.AppendLine(string.Join(';',
            Csv("Stabilitätsverlauf"),
            Csv(entscheidung.StabilitaetsVerlauf.Kandidaten.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.StabileKandidaten.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.BrauchbareKandidaten.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.Feldserien.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.MehrfachStabileFeldserien.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.HoechsteStabilitaetProzent.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.DurchschnittStabilitaetProzent.ToString()),
            Csv(entscheidung.StabilitaetsVerlauf.FuehrendeFeldserie),
            Csv(entscheidung.StabilitaetsVerlauf.FuehrendesProfil),
            Csv(entscheidung.StabilitaetsVerlauf.Trend),
            Csv(entscheidung.StabilitaetsVerlauf.Empfehlung),
            Csv(entscheidung.StabilitaetsVerlauf.VerlaufPruefsumme.ToString("X4"))));
        csv.AppendLine();
        csv.AppendLine("Feldserien-Bilanz;Quelle;Gegenstation(en);Testort(e);Frequenz(en);Betriebsart(en);Gegenstationen-Anzahl;Testorte-Anzahl;Frequenzen-Anzahl;Betriebsarten-Anzahl;Felddatenstatus;Felddatenwarnung;Betroffene Prüfberichte;Betroffene Entscheidungen;Felddatenursachen;Gesamt;Stabil;Brauchbar;Kritisch;Offen;Gesperrt;Höchste Stabilität Prozent;Durchschnitt Stabilität Prozent;Gesamtstatus;Empfehlung;Bilanz-CRC");
        foreach (var bilanz in entscheidung.FeldserienBilanzen)
        {
            csv.AppendLine(string.Join(';',
                Csv(bilanz.FeldserienKennung),
                Csv(bilanz.IstEchteFeldserie ? "echt" : "abgeleitet"),
                Csv(bilanz.Gegenstationen),
                Csv(bilanz.Testorte),
                Csv(bilanz.Frequenzen),
                Csv(bilanz.Betriebsarten),
                Csv(bilanz.GegenstationenAnzahl.ToString()),
                Csv(bilanz.TestorteAnzahl.ToString()),
                Csv(bilanz.FrequenzenAnzahl.ToString()),
                Csv(bilanz.BetriebsartenAnzahl.ToString()),
                Csv(bilanz.FelddatenStatus),
                Csv(bilanz.FelddatenWarnung),
                Csv(bilanz.BetroffenePruefberichte),
                Csv(bilanz.BetroffeneEntscheidungen),
                Csv(bilanz.FelddatenUrsachen),
                Csv(bilanz.Gesamt.ToString()),
                Csv(bilanz.Stabil.ToString()),
                Csv(bilanz.Brauchbar.ToString()),
                Csv(bilanz.Kritisch.ToString()),
                Csv(bilanz.Offen.ToString()),
                Csv(bilanz.Gesperrt.ToString()),
                Csv(bilanz.HoechsteStabilitaetProzent.ToString()),
                Csv(bilanz.DurchschnittStabilitaetProzent.ToString()),
                Csv(bilanz.Gesamtstatus),
                Csv(bilanz.Empfehlung),
                Csv(bilanz.BilanzPruefsumme.ToString("X4"))));
        }

        csv.AppendLine();
        csv.AppendLine("Stufe;Rang;Protokoll;Profil;Feldserienkennung;Gegenstation;Testort;Frequenz;Betriebsart;Priorität;Kriterium;Empfehlung;Feldtest-Ursache;Feldtest-Beobachtung;Feldtest-Maßnahme;Feldtest-Ergebnis;Stabilität Prozent;Stabilitätsstufe;Stabilitätsbegründung;Produktive Freigabe;Bilanz-CRC;Eintrag-CRC");

        foreach (var eintrag in entscheidung.Eintraege)
        {
            csv.AppendLine(string.Join(';',
                Csv(eintrag.Stufe),
                Csv(eintrag.Rang.ToString()),
                Csv(eintrag.ProtokollId),
                Csv(eintrag.ProfilKurzname),
                Csv(eintrag.FeldserienKennung),
                Csv(eintrag.Gegenstation),
                Csv(eintrag.Testort),
                Csv(eintrag.Frequenz),
                Csv(eintrag.Betriebsart),
                Csv(eintrag.Prioritaet),
                Csv(eintrag.Kriterium),
                Csv(eintrag.Empfehlung),
                Csv(eintrag.FeldtestUrsache),
                Csv(eintrag.FeldtestBeobachtung),
                Csv(eintrag.FeldtestMassnahme),
                Csv(eintrag.FeldtestErgebnis),
                Csv(eintrag.StabilitaetProzent.ToString()),
                Csv(eintrag.Stabilitaetsstufe),
                Csv(eintrag.StabilitaetsBegruendung),
                Csv(eintrag.ProduktiveFreigabe ? "ja" : "nein"),
                Csv(eintrag.BilanzPruefsumme?.ToString("X4") ?? "-"),
                Csv(eintrag.EintragPruefsumme.ToString("X4"))));
        }

        return csv.ToString();
    }

    /// <summary>
    /// Lays out the same three parts as the decision CSV. The stability history and the field
    /// series balances appear as text blocks above a table of decision entries. Text values are
    /// HTML-encoded, and only numbers and hex checksums are inserted directly.
    /// </summary>
    private static string ErzeugeEntscheidungHtml(Fb2SchmalbandRxWavRxEntscheidung entscheidung)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine("  <title>FunkBrücke FB2-WAV-RX-Entscheidung</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:30px;line-height:1.45}");
        html.AppendLine("    main{max-width:1180px;margin:0 auto}");
        html.AppendLine("    h1{font-size:28px;margin:0 0 8px} p{color:#b8c4bd}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
        html.AppendLine("    th,td{padding:8px 9px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    .mono{font-family:Cascadia Mono,Consolas,monospace}.empfehlung{max-width:300px}.kriterium{max-width:210px}.feldtest{max-width:300px}.stabilitaet{max-width:260px}.verlauf{background:#202626;border:1px solid #42504b;border-radius:8px;padding:12px;margin:16px 0}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <h1>FunkBrücke FB2-WAV-RX-Entscheidung</h1>");
        html.AppendLine($"  <p>Export: {Html(DateTimeOffset.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"))} · {Html(entscheidung.Gesamtstatus)} · Entscheidung-CRC {entscheidung.EntscheidungsPruefsumme:X4}</p>");
        // Counts are shown as stable/total pairs, for example 3/5 stable candidates and 2/4 field
        // series that are stable more than once.
        html.AppendLine(
            $"  <div class=\"verlauf\"><b>Stabilitätsverlauf: {Html(entscheidung.StabilitaetsVerlauf.Trend)}</b><br>" +
            $"{entscheidung.StabilitaetsVerlauf.StabileKandidaten}/{entscheidung.StabilitaetsVerlauf.Kandidaten} stabile Kandidaten, " +
            $"{entscheidung.StabilitaetsVerlauf.BrauchbareKandidaten} brauchbar, {entscheidung.StabilitaetsVerlauf.MehrfachStabileFeldserien}/{entscheidung.StabilitaetsVerlauf.Feldserien} Feldserien mehrfach stabil, " +
            $"höchste Stabilität {entscheidung.StabilitaetsVerlauf.HoechsteStabilitaetProzent}%, Durchschnitt {entscheidung.StabilitaetsVerlauf.DurchschnittStabilitaetProzent}%, " +
            $"Serie {Html(entscheidung.StabilitaetsVerlauf.FuehrendeFeldserie)}, Profil {Html(entscheidung.StabilitaetsVerlauf.FuehrendesProfil)}, Verlauf-CRC {entscheidung.StabilitaetsVerlauf.VerlaufPruefsumme:X4}.<br>" +
            $"{Html(entscheidung.StabilitaetsVerlauf.Empfehlung)}</div>");
        html.AppendLine("  <div class=\"verlauf\"><b>Feldserien-Bilanz</b><br>");
        // Each field series becomes one line in the balance box, ended by a br tag, instead of a
        // table row.
        foreach (var bilanz in entscheidung.FeldserienBilanzen)
        {
            html.AppendLine(
                $"    {Html(bilanz.FeldserienKennung)} ({Html(bilanz.IstEchteFeldserie ? "echt" : "abgeleitet")}): {bilanz.Gesamt} gesamt, {bilanz.Stabil} stabil, {bilanz.Brauchbar} brauchbar, {bilanz.Kritisch} kritisch, " +
                $"{bilanz.Offen} offen, {bilanz.Gesperrt} gesperrt, Gegenstation {Html(bilanz.Gegenstationen)} ({bilanz.GegenstationenAnzahl}), " +
                $"Frequenz {Html(bilanz.Frequenzen)} ({bilanz.FrequenzenAnzahl}), Betriebsart {Html(bilanz.Betriebsarten)} ({bilanz.BetriebsartenAnzahl}), " +
                $"Testort {Html(bilanz.Testorte)} ({bilanz.TestorteAnzahl}), Felddaten {Html(bilanz.FelddatenStatus)}: {Html(bilanz.FelddatenWarnung)}, " +
                $"{Html(bilanz.BetroffenePruefberichte)}, {Html(bilanz.BetroffeneEntscheidungen)}, {Html(bilanz.FelddatenUrsachen)}, Status {Html(bilanz.Gesamtstatus)}, CRC {bilanz.BilanzPruefsumme:X4}. {Html(bilanz.Empfehlung)}<br>");
        }

        html.AppendLine("  </div>");
        html.AppendLine("  <table><thead><tr><th>Stufe</th><th>Rang</th><th>Protokoll</th><th>Profil</th><th>Feldserie</th><th>Felddaten</th><th>Priorität</th><th>Kriterium</th><th>Stabilität</th><th>Feldtestnotiz</th><th>Freigabe</th><th>CRC</th><th>Empfehlung</th></tr></thead><tbody>");
        foreach (var eintrag in entscheidung.Eintraege)
        {
            // Groups the field data for an entry (counter-station, frequency, operating mode and
            // test site) into one cell, and the field-test notes into another. The optional
            // balance checksum falls back to a dash, as in the CSV.
            html.AppendLine(
                $"    <tr><td>{Html(eintrag.Stufe)}</td><td class=\"mono\">{eintrag.Rang}</td><td class=\"mono\">{Html(eintrag.ProtokollId)}</td><td class=\"mono\">{Html(eintrag.ProfilKurzname)}</td><td class=\"mono\">{Html(eintrag.FeldserienKennung)}</td>" +
                $"<td>Gegenstation {Html(eintrag.Gegenstation)}<br>{Html(eintrag.Frequenz)} · {Html(eintrag.Betriebsart)}<br>{Html(eintrag.Testort)}</td>" +
                $"<td>{Html(eintrag.Prioritaet)}</td><td class=\"kriterium\">{Html(eintrag.Kriterium)}</td><td class=\"stabilitaet\"><b>{eintrag.StabilitaetProzent}% {Html(eintrag.Stabilitaetsstufe)}</b><br>{Html(eintrag.StabilitaetsBegruendung)}</td><td class=\"feldtest\"><b>{Html(eintrag.FeldtestUrsache)}</b><br>{Html(eintrag.FeldtestBeobachtung)}<br>{Html(eintrag.FeldtestMassnahme)}<br>Ergebnis: {Html(eintrag.FeldtestErgebnis)}</td><td>{Html(eintrag.ProduktiveFreigabe ? "ja" : "nein")}</td><td class=\"mono\">{Html(eintrag.BilanzPruefsumme?.ToString("X4") ?? "-")}/{eintrag.EintragPruefsumme:X4}</td>" +
                $"<td class=\"empfehlung\">{Html(eintrag.Empfehlung)}</td></tr>");
        }

        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Beispielmann, station@funk.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Always wraps the value in double quotes and doubles any quote inside it, so a value such as
    /// say "hi"; ok becomes "say ""hi""; ok". Semicolons and line breaks then stay inside a single
    /// field.
    /// </summary>
    private static string Csv(string wert)
    {
        var bereinigt = wert.Replace("\"", "\"\"", StringComparison.Ordinal);
        return $"\"{bereinigt}\"";
    }

    /// <summary>
    /// Escapes characters such as &lt;, &gt;, &amp; and quotes, so protocol ids, statuses and notes
    /// are shown as text and never read as markup.
    /// </summary>
    private static string Html(string wert) => WebUtility.HtmlEncode(wert);
}
