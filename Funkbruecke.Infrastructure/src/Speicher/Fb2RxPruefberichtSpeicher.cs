/*
 * Persists narrowband RX test report protocols as pairs of UTF-8 files in a fixed subfolder of a
 * given base directory: an indented JSON document and a self-contained HTML page. Saving builds
 * one base name from the protocol's local timestamp, sequence number and report checksum, so the
 * two files differ only by extension. All reading goes through the JSON file. The overview listing
 * deserializes every JSON file it finds. Linking audio reloads a protocol, lets the codec attach
 * the recording, then rewrites both files in place. The HTML is regenerated from the protocol on
 * each write and is never parsed back.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher
{
    /// <summary>
    /// Schreibt und liest FB2-RX-Prüfberichtprotokolle im JSON- und HTML-Format.
    /// </summary>
    public sealed class Fb2RxPruefberichtSpeicher
    {
        /// <summary>
        /// Saving and loading share these options, so written files deserialize with the same
        /// naming and enum handling; the static initializer calls ErzeugeJsonOptionen once per
        /// process.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();

        private readonly string _ordner;

        /// <summary>
        /// Legt den Berichtordner unter dem übergebenen Anwendungsdatenordner fest.
        /// </summary>
        /// <param name="basisOrdner">Anwendungsdatenordner.</param>
        public Fb2RxPruefberichtSpeicher(string basisOrdner)
        {
            // Only the path is computed here. The folder is created on the first save, so the
            // loading methods must cope with it not existing yet.
            _ordner = Path.Combine(basisOrdner, "fb2-rx-pruefberichte");
        }

        /// <summary>
        /// Liefert den vollständigen Berichtordner.
        /// </summary>
        public string Ordner => _ordner;

        /// <summary>
        /// Speichert JSON- und HTML-Protokoll mit einem eindeutigen Namen.
        /// </summary>
        /// <param name="protokoll">Zu speicherndes Protokoll.</param>
        /// <returns>Erzeugte Dateipfade.</returns>
        public Fb2RxPruefberichtDateien Speichere(Fb2SchmalbandRxPruefberichtProtokoll protokoll)
        {
            ArgumentNullException.ThrowIfNull(protokoll);
            // CreateDirectory does nothing when the folder already exists, so calling it on every
            // save is harmless.
            Directory.CreateDirectory(_ordner);
            // Two protocols with the same local second, sequence number and report checksum get
            // the same name. The later save then replaces the earlier files, because WriteAllText
            // overwrites existing content.
            var basisname = ErzeugeDateiname(protokoll);
            var jsonPfad = Path.Combine(_ordner, basisname + ".json");
            var htmlPfad = Path.Combine(_ordner, basisname + ".html");
            SchreibeDateien(protokoll, jsonPfad, htmlPfad);
            return new Fb2RxPruefberichtDateien(jsonPfad, htmlPfad);
        }

        /// <summary>
        /// Lädt vorhandene Prüfberichtübersichten neueste zuerst.
        /// </summary>
        /// <param name="maximaleAnzahl">Maximale Anzahl geladener Übersichten.</param>
        /// <returns>Neueste Prüfberichtübersichten zuerst.</returns>
        public IReadOnlyList<Fb2RxPruefberichtUebersicht> LadeUebersicht(int maximaleAnzahl = 25)
        {
            // Before the first save the folder does not exist, and EnumerateFiles would throw
            // DirectoryNotFoundException; an empty list is returned instead.
            if (!Directory.Exists(_ordner))
            {
                return Array.Empty<Fb2RxPruefberichtUebersicht>();
            }

            // Sorting puts the newest creation time first and breaks ties by JSON path, descending
            // and case-insensitive, so equal timestamps list in a fixed order. Math.Max clamps the
            // limit: maximaleAnzahl 0 or -5 becomes Take(1), so at most one entry still comes
            // back.
            return Directory.EnumerateFiles(_ordner, "*.json")
                .Select(LadeUebersichtAusDatei)
                .Where(uebersicht => uebersicht is not null)
                .Select(uebersicht => uebersicht!)
                .OrderByDescending(uebersicht => uebersicht.ErstelltAm)
                .ThenByDescending(uebersicht => uebersicht.JsonPfad, StringComparer.OrdinalIgnoreCase)
                .Take(Math.Max(1, maximaleAnzahl))
                .ToArray();
        }

        /// <summary>
        /// Lädt das vollständige Protokoll aus einem JSON-Prüfbericht.
        /// </summary>
        /// <param name="jsonPfad">Absoluter oder relativer JSON-Pfad.</param>
        /// <returns>Geladenes Protokoll oder <c>null</c>, wenn die Datei nicht lesbar ist.</returns>
        public Fb2SchmalbandRxPruefberichtProtokoll? LadeProtokoll(string jsonPfad)
        {
            // Blank or missing paths yield null instead of an exception. A relative path is
            // resolved against the process's current directory.
            if (string.IsNullOrWhiteSpace(jsonPfad) || !File.Exists(jsonPfad))
            {
                return null;
            }

            // Only malformed JSON is turned into null. Read errors such as a locked or
            // inaccessible file still propagate to the caller, and a file containing the JSON
            // literal null also deserializes to null.
            try
            {
                var json = File.ReadAllText(jsonPfad, System.Text.Encoding.UTF8);
                return JsonSerializer.Deserialize<Fb2SchmalbandRxPruefberichtProtokoll>(
                    json,
                    JsonOptionen);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Ergänzt die JSON- und HTML-Datei um die spätere atomare Audio-2/3-Zuordnung.
        /// </summary>
        /// <param name="jsonPfad">JSON-Pfad des bestehenden Prüfberichts.</param>
        /// <param name="audioAufnahmeId">Eindeutige Aufnahme-ID.</param>
        /// <param name="audioAufnahmePfad">Vollständiger Pfad der WAV-Aufnahme.</param>
        /// <returns>Aktualisierte Dateiübersicht.</returns>
        public Fb2RxPruefberichtDateien AktualisiereAudioZuordnung(
            string jsonPfad,
            string audioAufnahmeId,
            string audioAufnahmePfad)
        {
            // Unlike LadeProtokoll, an absent or unparsable report is treated as an error here. It
            // is raised as FileNotFoundException carrying the path.
            var protokoll = LadeProtokoll(jsonPfad)
                ?? throw new FileNotFoundException(
                    "Das FB2-RX-Prüfberichtprotokoll wurde nicht gefunden.",
                    jsonPfad);
            // The codec returns the updated protocol object, and that object is what gets written.
            // Which fields besides the audio reference change is decided inside the codec.
            var aktualisiert = Fb2SchmalbandRxPruefberichtProtokollCodec.VerknuepfeAudioAufnahme(
                protokoll,
                audioAufnahmeId,
                audioAufnahmePfad);
            // The HTML path is found by swapping the extension, which matches the pairing
            // Speichere creates from a shared base name.
            var htmlPfad = Path.ChangeExtension(jsonPfad, ".html");
            SchreibeDateien(aktualisiert, jsonPfad, htmlPfad);
            return new Fb2RxPruefberichtDateien(jsonPfad, htmlPfad);
        }

        private static void SchreibeDateien(
            Fb2SchmalbandRxPruefberichtProtokoll protokoll,
            string jsonPfad,
            string htmlPfad)
        {
            // The JSON is written before the HTML. Each call replaces any existing file, which is
            // how AktualisiereAudioZuordnung updates a report in place.
            File.WriteAllText(
                jsonPfad,
                JsonSerializer.Serialize(protokoll, JsonOptionen),
                System.Text.Encoding.UTF8);
            File.WriteAllText(htmlPfad, ErzeugeHtml(protokoll), System.Text.Encoding.UTF8);
        }

        private static string ErzeugeDateiname(Fb2SchmalbandRxPruefberichtProtokoll protokoll)
        {
            // The timestamp is converted to local time and truncated to seconds, so the name
            // depends on the machine's time zone. With sequence number 7 and checksum 0x1A2B the
            // name ends in "-seq7-crc1A2B"; X4 pads to at least four hex digits and prints more
            // for larger values.
            var zeitstempel = protokoll.ErstelltAm.ToLocalTime().ToString("yyyyMMdd-HHmmss");
            return
                $"funkbruecke-fb2-rx-{zeitstempel}-seq{protokoll.Sequenznummer}-crc{protokoll.BerichtPruefsumme:X4}";
        }

        private static JsonSerializerOptions ErzeugeJsonOptionen()
        {
            // Web defaults give camelCase property names and case-insensitive matching when
            // reading. The enum converter stores enum values as their names rather than numbers,
            // and indentation keeps the files readable.
            return new JsonSerializerOptions(JsonSerializerDefaults.Web)
            {
                WriteIndented = true,
                Converters =
                {
                    new JsonStringEnumConverter()
                }
            };
        }

        /// <summary>
        /// Never returns null. An unreadable file still yields a row named after the file and dated
        /// by its last write time, with placeholder texts, zero checksums and the final flag false,
        /// so broken reports stay visible in the listing.
        /// </summary>
        private Fb2RxPruefberichtUebersicht LadeUebersichtAusDatei(string jsonPfad)
        {
            var protokoll = LadeProtokoll(jsonPfad);
            if (protokoll is null)
            {
                return new Fb2RxPruefberichtUebersicht(
                    Path.GetFileNameWithoutExtension(jsonPfad),
                    File.GetLastWriteTime(jsonPfad),
                    "unbekannt",
                    "unbekannt",
                    "unbekannt",
                    "unbekannt",
                    "nicht erfasst",
                    "unbekannt",
                    "unbekannt",
                    "nicht gesetzt",
                    0,
                    "nicht lesbar",
                    "-",
                    "-",
                    "ohne",
                    "nicht verknüpft",
                    0,
                    0,
                    jsonPfad,
                    Path.ChangeExtension(jsonPfad, ".html"),
                    false);
            }

            // Missing field metadata are replaced by the same placeholder texts the
            // unreadable-file row uses, so both cases look alike in the listing.
            var feldmetadaten = ErmittleFeldmetadaten(protokoll);
            // The last argument is the codec's PruefeProtokoll result for the loaded protocol. It
            // takes the place of the false used for unreadable files, so a parsable but
            // inconsistent report can still be told apart.
            return new Fb2RxPruefberichtUebersicht(
                protokoll.ProtokollId,
                protokoll.ErstelltAm,
                protokoll.SoftwareVersion,
                protokoll.Station,
                protokoll.ProfilKurzname,
                feldmetadaten.Gegenstation,
                feldmetadaten.Testort,
                feldmetadaten.Frequenz,
                feldmetadaten.Betriebsart,
                feldmetadaten.FeldserienKennung,
                protokoll.Sequenznummer,
                protokoll.Gesamtstatus,
                protokoll.HauptStufe,
                protokoll.HauptStatus,
                protokoll.AudioAufnahmeId,
                protokoll.AudioAufnahmePfad,
                protokoll.BerichtPruefsumme,
                protokoll.ProtokollPruefsumme,
                jsonPfad,
                Path.ChangeExtension(jsonPfad, ".html"),
                Fb2SchmalbandRxPruefberichtProtokollCodec.PruefeProtokoll(protokoll));
        }

        /// <summary>
        /// Text values are encoded through Html, directly or via SchreibeDefinition. The measure
        /// priority and the checksums are interpolated without encoding, and the checksums are
        /// formatted as hex.
        /// </summary>
        private static string ErzeugeHtml(Fb2SchmalbandRxPruefberichtProtokoll protokoll)
        {
            var feldmetadaten = ErmittleFeldmetadaten(protokoll);
            var html = new System.Text.StringBuilder();
            html.AppendLine("<!doctype html>");
            html.AppendLine("<html lang=\"de\">");
            html.AppendLine("<head>");
            html.AppendLine("  <meta charset=\"utf-8\">");
            html.AppendLine("  <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">");
            html.AppendLine($"  <title>FunkBrücke FB2-RX-Prüfbericht {Html(protokoll.ProtokollId)}</title>");
            html.AppendLine("  <style>");
            html.AppendLine("    body{font-family:Segoe UI,Arial,sans-serif;background:#111315;color:#f1f4f1;margin:0;padding:32px;line-height:1.45}");
            html.AppendLine("    main{max-width:1040px;margin:0 auto}");
            html.AppendLine("    h1,h2{margin:0 0 12px} h1{font-size:28px} h2{font-size:20px;margin-top:28px}");
            html.AppendLine("    .kopf{border:1px solid #42504b;background:#202626;border-radius:8px;padding:18px;margin-bottom:18px}");
            html.AppendLine("    .status{display:inline-block;border-radius:6px;padding:4px 10px;font-weight:700;background:#4dd0a8;color:#10211b}");
            // These class names are matched against the overall status written into the badge's
            // class attribute. Any other status value keeps the default green badge.
            html.AppendLine("    .Sperre{background:#d95555;color:white}.Hinweis{background:#f5b64a;color:#17130a}.Bereit{background:#67c6ff;color:#081923}");
            html.AppendLine("    table{width:100%;border-collapse:collapse;background:#202626;border:1px solid #42504b;border-radius:8px;overflow:hidden}");
            html.AppendLine("    th,td{padding:9px 10px;border-bottom:1px solid #42504b;text-align:left;vertical-align:top} th{color:#b8c4bd;font-size:12px;text-transform:uppercase}");
            html.AppendLine("    dl{display:grid;grid-template-columns:230px 1fr;gap:8px 16px} dt{color:#b8c4bd} dd{margin:0}");
            html.AppendLine("    footer{margin-top:30px;color:#b8c4bd;font-size:12px}");
            html.AppendLine("  </style>");
            html.AppendLine("</head>");
            html.AppendLine("<body><main>");
            html.AppendLine("  <section class=\"kopf\">");
            html.AppendLine("    <h1>FunkBrücke FB2-RX-Prüfbericht</h1>");
            // The overall status serves both as an extra CSS class and as the visible label.
            // Encoding it also escapes quotes, so a value cannot break out of the class attribute.
            html.AppendLine($"    <p><span class=\"status {Html(protokoll.Gesamtstatus)}\">{Html(protokoll.Gesamtstatus)}</span></p>");
            html.AppendLine($"    <p>{Html(protokoll.Kurzbericht)}</p>");
            html.AppendLine("  </section>");
            html.AppendLine("  <h2>Zuordnung</h2>");
            html.AppendLine("  <dl>");
            SchreibeDefinition(html, "Protokoll", protokoll.ProtokollId);
            // Uses the same local-time conversion as the file name, so the displayed time matches
            // the timestamp in the file name.
            SchreibeDefinition(html, "Zeit", protokoll.ErstelltAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            SchreibeDefinition(html, "Software", protokoll.SoftwareVersion);
            SchreibeDefinition(html, "Station", protokoll.Station);
            SchreibeDefinition(html, "Profil", protokoll.ProfilKurzname);
            SchreibeDefinition(html, "Gegenstation", feldmetadaten.Gegenstation);
            SchreibeDefinition(html, "Testort", feldmetadaten.Testort);
            SchreibeDefinition(html, "Frequenz", feldmetadaten.Frequenz);
            SchreibeDefinition(html, "Betriebsart", feldmetadaten.Betriebsart);
            SchreibeDefinition(html, "Feldserie", feldmetadaten.FeldserienKennung);
            // When the protocol has no field metadata, this shows 0000, taken from the fallback
            // built in ErmittleFeldmetadaten.
            SchreibeDefinition(html, "Metadaten-CRC", feldmetadaten.MetadatenPruefsumme.ToString("X4"));
            SchreibeDefinition(html, "Sequenz", protokoll.Sequenznummer.ToString());
            SchreibeDefinition(html, "Audioaufnahme", protokoll.AudioAufnahmeId);
            SchreibeDefinition(html, "Audio-Pfad", protokoll.AudioAufnahmePfad);
            html.AppendLine("  </dl>");
            html.AppendLine("  <h2>Bericht</h2>");
            html.AppendLine("  <dl>");
            SchreibeDefinition(html, "Bericht", protokoll.BerichtId);
            SchreibeDefinition(html, "Hauptstufe", protokoll.HauptStufe + " / " + protokoll.HauptStatus);
            SchreibeDefinition(html, "Sperren", protokoll.Sperren.ToString());
            SchreibeDefinition(html, "Hinweise", protokoll.Hinweise.ToString());
            SchreibeDefinition(html, "Übergaben bereit", protokoll.BereiteUebergaben.ToString());
            SchreibeDefinition(html, "OK-Stufen", protokoll.OkStufen.ToString());
            SchreibeDefinition(html, "Nächste Aktion", protokoll.NaechsteAktion);
            SchreibeDefinition(html, "Bericht-CRC", protokoll.BerichtPruefsumme.ToString("X4"));
            SchreibeDefinition(html, "Protokoll-CRC", protokoll.ProtokollPruefsumme.ToString("X4"));
            html.AppendLine("  </dl>");
            html.AppendLine("  <h2>RX-Ereignis</h2>");
            html.AppendLine("  <dl>");
            SchreibeDefinition(html, "Status", protokoll.EreignisStatus);
            SchreibeDefinition(html, "Meldung", protokoll.EreignisMeldung);
            SchreibeDefinition(html, "Nächste Aktion", protokoll.EreignisNaechsteAktion);
            SchreibeDefinition(html, "Ereignis-CRC", protokoll.EreignisPruefsumme.ToString("X4"));
            html.AppendLine("  </dl>");
            html.AppendLine("  <h2>Maßnahmen</h2>");
            html.AppendLine("  <table><thead><tr><th>Stufe</th><th>Status</th><th>Priorität</th><th>Meldung</th><th>Nächste Aktion</th><th>CRC</th></tr></thead><tbody>");
            // Writes one row per measure, in list order. An empty list leaves just the header row
            // and an empty table body.
            foreach (var massnahme in protokoll.Massnahmen)
            {
                html.AppendLine(
                    $"    <tr><td>{Html(massnahme.Kurzname)}</td><td>{Html(massnahme.Status)}</td><td>{massnahme.Prioritaet}</td><td>{Html(massnahme.Meldung)}</td><td>{Html(massnahme.NaechsteAktion)}</td><td>{massnahme.MassnahmePruefsumme:X4}</td></tr>");
            }

            html.AppendLine("  </tbody></table>");
            html.AppendLine("  <footer>© 2026 Max Beispiel, station@funkstelle.example</footer>");
            html.AppendLine("</main></body></html>");
            return html.ToString();
        }

        private static Fb2SchmalbandRxFeldmetadaten ErmittleFeldmetadaten(
            Fb2SchmalbandRxPruefberichtProtokoll protokoll)
        {
            // The fallback texts match the placeholder texts used for unreadable files, and the
            // metadata checksum is 0. Callers therefore never have to handle missing metadata
            // themselves.
            return protokoll.Feldmetadaten ?? new Fb2SchmalbandRxFeldmetadaten(
                "unbekannt",
                "nicht erfasst",
                "unbekannt",
                "unbekannt",
                "nicht gesetzt",
                0);
        }

        private static void SchreibeDefinition(System.Text.StringBuilder html, string name, string wert)
        {
            // Both the label and the value are encoded, so protocol text containing markup appears
            // literally inside the definition list.
            html.AppendLine($"    <dt>{Html(name)}</dt><dd>{Html(wert)}</dd>");
        }

        private static string Html(string wert)
        {
            // WebUtility.HtmlEncode escapes angle brackets, ampersands and quotes. Every text
            // value placed in element content or attributes goes through this one helper.
            return System.Net.WebUtility.HtmlEncode(wert);
        }
    }
}
