/*
 * Persists a finished QSO test protocol as an indented JSON file and a matching HTML report in one
 * fixed subfolder, and reads them back for display. Speichere checks the completeness and lock
 * flags, stamps a CRC-16 computed over the JSON with the checksum field zeroed, then writes both
 * files under a name cleaned from the protocol id. LadeProtokoll turns missing, unreadable or
 * malformed files into null, and LadeUebersicht uses it to list the newest protocols, skipping
 * files that fail to load. Saving, checksumming and loading share one static options instance, so
 * all three see the same JSON shape.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class Fb2MvpQsoProtokollSpeicher
{
    private readonly string _ordner;
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, and the enum
    /// converter writes enum values as their names rather than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();

    public Fb2MvpQsoProtokollSpeicher(string basisOrdner)
    {
        // Only the path is fixed here; the folder is created on the first save, and LadeUebersicht
        // returns an empty list until then.
        _ordner = Path.Combine(basisOrdner, "fb2-mvp-qso-protokolle");
    }

    public string Ordner => _ordner;

    public Fb2MvpQsoProtokollDateien Speichere(Fb2MvpQsoProtokoll protokoll)
    {
        ArgumentNullException.ThrowIfNull(protokoll);
        // All four guards run before any directory or file is touched, so a rejected protocol
        // leaves nothing on disk.
        if (!protokoll.QsoVollstaendig)
        {
            throw new InvalidOperationException("FB2-MVP-QSO-Protokolle werden erst gespeichert, wenn alle QSO-Schritte vollständig bereit sind.");
        }
        if (!protokoll.ProduktiverFb2TxGesperrt)
        {
            throw new InvalidOperationException("FB2-MVP-QSO-Protokolle dürfen nur mit weiter gesperrtem produktivem FB2-TX gespeichert werden.");
        }
        if (!protokoll.AutomatikGesperrt)
        {
            throw new InvalidOperationException("FB2-MVP-QSO-Protokolle dürfen nur ohne automatische Antwort, Wiederholung, Warteschlange und Mesh-Weiterleitung gespeichert werden.");
        }
        if (protokoll.Schritte.Count == 0)
        {
            throw new InvalidOperationException("Das FB2-MVP-QSO-Protokoll enthält keine Prüfschritte.");
        }

        Directory.CreateDirectory(_ordner);
        // The stamped copy is what gets written, so the stored JSON carries the checksum; a reader
        // can verify it by zeroing that field again and re-serializing with the same options.
        var mitPruefsumme = protokoll with { ProtokollPruefsumme = BerechneProtokollPruefsumme(protokoll) };
        // The same id always maps to the same pair of names, so saving a protocol again overwrites
        // its earlier JSON and HTML files.
        var dateiBasis = BereinigeDateiname(mitPruefsumme.ProtokollId);
        var jsonPfad = Path.Combine(_ordner, dateiBasis + ".json");
        var htmlPfad = Path.Combine(_ordner, dateiBasis + ".html");
        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(mitPruefsumme, JsonOptionen);
        // JSON is written before HTML, so if the HTML write throws, the JSON file is already on
        // disk.
        File.WriteAllBytes(jsonPfad, jsonBytes);
        File.WriteAllText(htmlPfad, ErzeugeHtml(mitPruefsumme), Encoding.UTF8);
        // The last value is a second CRC over the bytes actually written, which include the
        // stamped protocol checksum, so it generally differs from ProtokollPruefsumme.
        return new Fb2MvpQsoProtokollDateien(
            mitPruefsumme.ProtokollId,
            jsonPfad,
            htmlPfad,
            mitPruefsumme.ProtokollPruefsumme,
            FunkbrueckePaketCodec.Crc16Ccitt(jsonBytes));
    }

    public Fb2MvpQsoProtokoll? LadeProtokoll(string jsonPfad)
    {
        // A blank path, a missing file, malformed JSON and IOException all yield null instead of
        // an exception; other exceptions, such as UnauthorizedAccessException, still reach the
        // caller.
        if (string.IsNullOrWhiteSpace(jsonPfad) || !File.Exists(jsonPfad))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Fb2MvpQsoProtokoll>(File.ReadAllText(jsonPfad, Encoding.UTF8), JsonOptionen);
        }
        catch (JsonException)
        {
            return null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    public IReadOnlyList<Fb2MvpQsoProtokollUebersichtEintrag> LadeUebersicht(int maximaleAnzahl = 20)
    {
        if (!Directory.Exists(_ordner))
        {
            return Array.Empty<Fb2MvpQsoProtokollUebersichtEintrag>();
        }

        // Only names starting with "fb2-mvp-qso-" are listed, which includes the unnamed fallback
        // name; every matching file is fully deserialized before sorting.
        return Directory.EnumerateFiles(_ordner, "fb2-mvp-qso-*.json")
            .Select(ErzeugeUebersichtEintrag)
            .Where(eintrag => eintrag is not null)
            .Select(eintrag => eintrag!)
            .OrderByDescending(eintrag => eintrag.ErstelltAm)
            .ThenBy(eintrag => eintrag.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Take(Math.Max(1, maximaleAnzahl))
            .ToArray();
    }

    private Fb2MvpQsoProtokollUebersichtEintrag? ErzeugeUebersichtEintrag(string jsonPfad)
    {
        var protokoll = LadeProtokoll(jsonPfad);
        if (protokoll is null)
        {
            return null;
        }

        // The HTML path is derived from the JSON name, not checked for existence.
        var htmlPfad = Path.ChangeExtension(jsonPfad, ".html");
        return new Fb2MvpQsoProtokollUebersichtEintrag(
            protokoll.ProtokollId,
            protokoll.ErstelltAm,
            jsonPfad,
            htmlPfad,
            protokoll.Stationspaar,
            protokoll.FrequenzText,
            protokoll.ModusName,
            protokoll.Auftragskennung,
            protokoll.Sequenznummer,
            protokoll.Status,
            protokoll.RueckmeldungTyp,
            protokoll.RundlaufAmpel,
            protokoll.TimeoutAmpel,
            protokoll.ProtokollPruefsumme);
    }

    private static ushort BerechneProtokollPruefsumme(Fb2MvpQsoProtokoll protokoll)
    {
        // Zeroing the field makes the result independent of any checksum already stored, so
        // re-saving a loaded, unchanged protocol reproduces the same value.
        var berechnungsbasis = protokoll with { ProtokollPruefsumme = 0 };
        var json = JsonSerializer.SerializeToUtf8Bytes(berechnungsbasis, JsonOptionen);
        return FunkbrueckePaketCodec.Crc16Ccitt(json);
    }

    private static string BereinigeDateiname(string wert)
    {
        // Blank input uses the fallback; otherwise the value is trimmed, lowercased and every
        // character other than a letter, digit, '-' or '_' becomes '-'. Example: " QSO 17/A "
        // gives "qso 17/a", then "qso-17-a"; an id like "///" becomes "---", trims to empty and
        // falls back too.
        var benutzt = new string((string.IsNullOrWhiteSpace(wert) ? "fb2-mvp-qso-unbenannt" : wert.Trim().ToLowerInvariant())
            .Select(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '_' ? zeichen : '-')
            .ToArray()).Trim('-');
        return string.IsNullOrWhiteSpace(benutzt) ? "fb2-mvp-qso-unbenannt" : benutzt;
    }

    private static JsonSerializerOptions ErzeugeJsonOptionen()
    {
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
        };
    }

    private static string ErzeugeHtml(Fb2MvpQsoProtokoll protokoll)
    {
        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"de\">");
        html.AppendLine("<head>");
        html.AppendLine("  <meta charset=\"utf-8\">");
        html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
        html.AppendLine($"  <title>FunkBrücke FB2-QSO {Html(protokoll.ProtokollId)}</title>");
        html.AppendLine("  <style>");
        html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111817;color:#eef4f0;margin:0;padding:32px;line-height:1.45}");
        html.AppendLine("    main{max-width:1080px;margin:0 auto}");
        html.AppendLine("    h1,h2{margin:0 0 12px} h1{font-size:28px} h2{font-size:20px;margin-top:28px}");
        html.AppendLine("    .kopf{border:1px solid #42504b;background:#202928;border-radius:8px;padding:18px;margin-bottom:18px}");
        html.AppendLine("    .status{display:inline-block;border-radius:6px;padding:4px 10px;font-weight:700;background:#4dd0a8;color:#10211b}");
        html.AppendLine("    .warnung{background:#f5b64a;color:#17130a}.sperre{background:#d95555;color:white}");
        html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202928;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
        html.AppendLine("    th,td{padding:9px 10px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
        html.AppendLine("    dl{display:grid;grid-template-columns:220px 1fr;gap:8px 16px} dt{color:#b8c4bd} dd{margin:0}");
        html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
        html.AppendLine("  </style>");
        html.AppendLine("</head>");
        html.AppendLine("<body><main>");
        html.AppendLine("  <section class=\"kopf\">");
        html.AppendLine("    <h1>FunkBrücke FB2-MVP-QSO-Protokoll</h1>");
        html.AppendLine($"    <p><span class=\"status\">{Html(protokoll.Status)}</span></p>");
        html.AppendLine($"    <p>{Html(protokoll.Kurzfassung)}</p>");
        html.AppendLine("  </section>");
        html.AppendLine("  <h2>QSO-Daten</h2>");
        html.AppendLine("  <dl>");
        SchreibeDefinition(html, "Protokoll", protokoll.ProtokollId);
        // Times are shown in the machine's local time zone, while the JSON keeps the original
        // offset.
        SchreibeDefinition(html, "Zeit", protokoll.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
        SchreibeDefinition(html, "Software", protokoll.SoftwareVersion);
        SchreibeDefinition(html, "Stationen", protokoll.Stationspaar);
        SchreibeDefinition(html, "Frequenz", protokoll.FrequenzText);
        SchreibeDefinition(html, "Profil", protokoll.Profil);
        SchreibeDefinition(html, "Modus", protokoll.ModusName);
        SchreibeDefinition(html, "Auftrag", protokoll.Auftragskennung);
        SchreibeDefinition(html, "Sequenz", protokoll.Sequenznummer.ToString());
        SchreibeDefinition(html, "ACK/NACK", protokoll.RueckmeldungTyp);
        SchreibeDefinition(html, "Rundlauf", protokoll.RundlaufAmpel);
        SchreibeDefinition(html, "Timeout", protokoll.TimeoutAmpel);
        // Four uppercase hex digits with leading zeros, e.g. 499 prints as "01F3".
        SchreibeDefinition(html, "Protokoll-CRC", protokoll.ProtokollPruefsumme.ToString("X4"));
        html.AppendLine("  </dl>");
        html.AppendLine("  <h2>Zeitpunkte</h2>");
        html.AppendLine("  <dl>");
        SchreibeDefinition(html, "Test-TX", FormatiereZeit(protokoll.TestTxGesendetAm));
        SchreibeDefinition(html, "Gegenstations-RX", FormatiereZeit(protokoll.GegenstationsRxAm));
        SchreibeDefinition(html, "ACK/NACK gesendet", FormatiereZeit(protokoll.AckNackGesendetAm));
        SchreibeDefinition(html, "ACK/NACK empfangen", FormatiereZeit(protokoll.AckNackEmpfangenAm));
        SchreibeDefinition(html, "Auftragsbindung", FormatiereZeit(protokoll.AuftragsbindungAm));
        html.AppendLine("  </dl>");
        html.AppendLine("  <h2>Sicherheitsgrenzen</h2>");
        html.AppendLine("  <dl>");
        SchreibeDefinition(html, "QSO vollständig", protokoll.QsoVollstaendig ? "ja" : "nein");
        SchreibeDefinition(html, "Produktiver FB2-TX", protokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen");
        SchreibeDefinition(html, "Automatik", protokoll.AutomatikGesperrt ? "gesperrt" : "offen");
        SchreibeDefinition(html, "Nächste Aktion", protokoll.NaechsteAktion);
        html.AppendLine("  </dl>");
        html.AppendLine("  <h2>Prüfschritte</h2>");
        html.AppendLine("  <table><thead><tr><th>Nr.</th><th>Schritt</th><th>Status</th><th>Ergebnis</th><th>Nächste Aktion</th></tr></thead><tbody>");
        foreach (var schritt in protokoll.Schritte)
        {
            // Each cell is HTML-encoded, so characters like < and & in step texts appear as text
            // rather than markup.
            html.AppendLine($"    <tr><td>{Html(schritt.Nummer)}</td><td>{Html(schritt.Schritt)}</td><td>{Html(schritt.Status)}</td><td>{Html(schritt.Ergebnis)}</td><td>{Html(schritt.NaechsteAktion)}</td></tr>");
        }
        html.AppendLine("  </tbody></table>");
        html.AppendLine("  <footer>© 2026 Max Mustermann, kontakt@funkstation.example</footer>");
        html.AppendLine("</main></body></html>");
        return html.ToString();
    }

    private static void SchreibeDefinition(StringBuilder html, string name, string wert)
    {
        html.AppendLine($"    <dt>{Html(name)}</dt><dd>{Html(wert)}</dd>");
    }

    private static string FormatiereZeit(DateTimeOffset? zeit)
    {
        // A missing timestamp is shown as "offen" instead of an empty cell.
        return zeit is { } vorhanden
            ? vorhanden.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss")
            : "offen";
    }

    private static string Html(string wert) => WebUtility.HtmlEncode(wert);
}
