/*
 * Writes a ready artifact record as a pair of files in one fixed subfolder: a mono 16-bit PCM WAV
 * whose samples are synthesized from the record's checksums, and an indented JSON metadata file
 * that stores the CRC-16 of those samples. Speichere reuses a matching existing pair; otherwise it
 * writes the WAV first and then the JSON. ErzeugeWiederanalyseBilanz reads a JSON file back, finds
 * its WAV in the same folder, parses the RIFF chunks and rates each expected-versus-read value as
 * OK, Abweichung or Sperre. LadeUebersicht runs that check for each JSON file in the folder. The
 * only instance state is the folder path; the sine table and JSON options are static.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Schreibt den FB2-MVP-RX-Laborereignisbeleg als lokale WAV-/JSON-Artefakte.
/// Die eingebaute Diagnose-Samples sind bewusst kein TX-Signal oder PTT-Ausloeser.
/// </summary>
public sealed class Fb2MvpArtefaktSpeicher
{
    /// <summary>
    /// Peak value for the sine table. After rounding, table entries run from -32767 to 32767.
    /// </summary>
    private const short MaximaleAmplitude = short.MaxValue;
    /// <summary>
    /// One full sine period in 256 entries, built once. ErzeugeDiagnosePcmSamples wraps its indexes
    /// with &amp; 0xFF, which only works because the length is exactly 256.
    /// </summary>
    private static readonly short[] DiagnoseSinustabelle = ErzeugeDiagnoseSinustabelle();
    /// <summary>
    /// Writing and reading use these same options, so property names round-trip. Web defaults mean
    /// camelCase names and case-insensitive reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();
    /// <summary>
    /// All artifact files sit directly in this subfolder. The constructor does not create it;
    /// Speichere creates it on its first write.
    /// </summary>
    private readonly string _ordner;

    public Fb2MvpArtefaktSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "fb2-mvp-rx-laborereignisse");
    }

    public string Ordner => _ordner;

    /// <summary>
    /// Throws if the record is not ready or the sample rate is not positive. erstelltAm goes only
    /// into the JSON. The returned result also carries the CRC of the JSON bytes exactly as
    /// written, a value that is not stored in the JSON itself.
    /// </summary>
    public Fb2MvpArtefaktDateien Speichere(
        FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg,
        DateTimeOffset erstelltAm,
        int abtastrateHz = 48000)
    {
        ArgumentNullException.ThrowIfNull(artefaktbeleg);
        if (!artefaktbeleg.ArtefaktBereit)
        {
            throw new InvalidOperationException("FB2-MVP-Artefakte werden nur für bereite Artefaktbelege geschrieben.");
        }

        if (abtastrateHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(abtastrateHz), "Der FB2-MVP-Artefaktspeicher benötigt eine gültige Abtastrate.");
        }

        // This call does nothing if the folder already exists, so repeated saves are fine.
        Directory.CreateDirectory(_ordner);
        // Both names are cut to their last path component and must end in the expected extension.
        // For example, "../x.json" becomes "x.json" inside the folder. An invalid name throws
        // InvalidOperationException, which this method does not catch.
        var jsonDateiname = BereinigeDateiname(artefaktbeleg.JsonDateiname, ".json");
        var wavDateiname = BereinigeDateiname(artefaktbeleg.WavDateiname, ".wav");
        var jsonPfad = Path.Combine(_ordner, jsonDateiname);
        var wavPfad = Path.Combine(_ordner, wavDateiname);

        // Die Artefakt-CRC gilt ausschließlich für das eingebaute Diagnose-PCM. Bereits vorhandene Dateien mit gleichem
        // Inhalt dürfen daher nicht mit der nochmals gezeichneten Timestampangabe überschrieben werden.
        var vorhandene = LadeVorhandeneArtefakteWennPassend(
            artefaktbeleg,
            jsonPfad,
            wavPfad,
            jsonDateiname,
            wavDateiname,
            abtastrateHz);
        // A matching pair already on disk is returned unchanged, so the earlier erstelltAm and the
        // existing files stay in place.
        if (vorhandene is not null)
        {
            return vorhandene;
        }

        // The samples depend only on the record's checksums and sample count. The same record
        // therefore always yields the same bytes, which is what makes the stored WAV CRC
        // reproducible.
        var sampleBytes = ErzeugeDiagnosePcmSamples(artefaktbeleg, abtastrateHz);
        // The CRC covers only the sample bytes, not the 44-byte header. The recheck compares it
        // against the CRC of the parsed data chunk.
        var wavPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(sampleBytes);
        // The WAV is written before the JSON. If the JSON write then fails, only a WAV remains.
        // Reuse requires both files, so the next call writes both again.
        SchreibeWav(wavPfad, sampleBytes, abtastrateHz);

        // Worked example: 24,000 samples at 48,000 Hz give 0.5 s.
        var dauerSekunden = (double)artefaktbeleg.SampleAnzahl / abtastrateHz;
        // Schema version 1 is the only version the recheck rates OK.
        var metadaten = new Fb2MvpArtefaktMetadaten(
            1,
            erstelltAm,
            artefaktbeleg.Ereigniskennung,
            artefaktbeleg.Status,
            artefaktbeleg.MvpModus,
            artefaktbeleg.SampleAnzahl,
            abtastrateHz,
            dauerSekunden,
            jsonDateiname,
            wavDateiname,
            artefaktbeleg.EreignisPruefsumme,
            artefaktbeleg.ArtefaktPruefsumme,
            artefaktbeleg.MetadatenPruefsumme,
            wavPruefsumme,
            artefaktbeleg.ProduktiverFb2TxWeiterGesperrt,
            "Lokaler FB2-MVP-Artefaktspeicher: keine PTT, keine Wiedergabe, kein Sendemotor, keine Mesh-Weiterleitung.",
            artefaktbeleg.Kurzfassung,
            "Artefakte prüfen und später mit echter RX-Wiederanalyse verknüpfen; produktiver FB2-TX bleibt gesperrt.");

        // The CRC is taken over exactly the bytes written to disk. ErzeugeUebersichtEintrag
        // recomputes it the same way from the file.
        var metadatenBytes = JsonSerializer.SerializeToUtf8Bytes(metadaten, JsonOptionen);
        var metadatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(metadatenBytes);
        File.WriteAllBytes(jsonPfad, metadatenBytes);

        return new Fb2MvpArtefaktDateien(
            artefaktbeleg.Ereigniskennung,
            jsonPfad,
            wavPfad,
            artefaktbeleg.SampleAnzahl,
            abtastrateHz,
            dauerSekunden,
            metadatenPruefsumme,
            wavPruefsumme,
            artefaktbeleg.ArtefaktPruefsumme,
            artefaktbeleg.MetadatenPruefsumme);
    }

    /// <summary>
    /// Returns null for a blank path, a missing file, malformed JSON or an IOException. It also
    /// returns null when the file holds the JSON literal null. Other exceptions, such as
    /// UnauthorizedAccessException, propagate.
    /// </summary>
    public Fb2MvpArtefaktMetadaten? LadeMetadaten(string jsonPfad)
    {
        if (string.IsNullOrWhiteSpace(jsonPfad) || !File.Exists(jsonPfad))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(jsonPfad, Encoding.UTF8);
            return JsonSerializer.Deserialize<Fb2MvpArtefaktMetadaten>(json, JsonOptionen);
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

    /// <summary>
    /// Every JSON file gets a full recheck, including reading its WAV, before sorting and Take. So
    /// the cost grows with the folder size, not with maximaleAnzahl. Files that fail to parse are
    /// dropped. The newest entries come first, with ties ordered by event identifier, ignoring
    /// case. A maximaleAnzahl below 1 is treated as 1.
    /// </summary>
    public IReadOnlyList<Fb2MvpArtefaktUebersichtEintrag> LadeUebersicht(int maximaleAnzahl = 20)
    {
        if (!Directory.Exists(_ordner))
        {
            return Array.Empty<Fb2MvpArtefaktUebersichtEintrag>();
        }

        // The file pattern is not recursive, so JSON files in subfolders are not listed.
        return Directory.EnumerateFiles(_ordner, "*.json")
            .Select(ErzeugeUebersichtEintrag)
            .Where(eintrag => eintrag is not null)
            .Select(eintrag => eintrag!)
            .OrderByDescending(eintrag => eintrag.ErstelltAm)
            .ThenBy(eintrag => eintrag.Ereigniskennung, StringComparer.OrdinalIgnoreCase)
            .Take(Math.Max(1, maximaleAnzahl))
            .ToArray();
    }

    /// <summary>
    /// Returns a balance instead of throwing for the four caught exception types. A blank path
    /// yields an empty identifier; a missing or unreadable file yields "unbekannt".
    /// </summary>
    public Fb2MvpArtefaktWiederanalyseBilanz ErzeugeWiederanalyseBilanz(string jsonPfad)
    {
        if (string.IsNullOrWhiteSpace(jsonPfad))
        {
            return ErzeugeFehlerBilanz(
                ereigniskennung: string.Empty,
                jsonPfad: string.Empty,
                wavPfad: string.Empty,
                kurzfassung: "Kein JSON-Artefakt ausgewählt.",
                naechsteAktion: "Ein gespeichertes FB2-MVP-Artefakt auswählen.");
        }

        if (!File.Exists(jsonPfad))
        {
            return ErzeugeFehlerBilanz(
                ereigniskennung: "unbekannt",
                jsonPfad: jsonPfad,
                wavPfad: string.Empty,
                kurzfassung: "JSON-Artefakt fehlt.",
                naechsteAktion: "Artefaktübersicht aktualisieren oder FB2-MVP-Artefakt neu speichern.");
        }

        try
        {
            // Reading raw bytes keeps the JSON-CRC row over the exact file content, matching the
            // CRC that Speichere computes.
            var json = File.ReadAllBytes(jsonPfad);
            var metadaten = JsonSerializer.Deserialize<Fb2MvpArtefaktMetadaten>(json, JsonOptionen);
            if (metadaten is null)
            {
                return ErzeugeFehlerBilanz(
                    ereigniskennung: "unbekannt",
                    jsonPfad: jsonPfad,
                    wavPfad: string.Empty,
                    kurzfassung: "JSON-Metadaten sind leer oder ungültig.",
                    naechsteAktion: "Artefakt neu erzeugen.");
            }

            // The WAV name from the JSON is cleaned again, so a path inside the metadata cannot
            // point outside the JSON's folder. A bad name throws InvalidOperationException, which
            // turns into an error balance below.
            var wavDateiname = BereinigeDateiname(metadaten.WavDateiname, ".wav");
            // The WAV is expected next to the JSON, which need not be _ordner. The field is used
            // only when GetDirectoryName returns null.
            var wavPfad = Path.Combine(Path.GetDirectoryName(jsonPfad) ?? _ordner, wavDateiname);
            // The JSON-CRC row is always OK and only records the value. A schema other than 1 or
            // an unlocked TX flag is rated Sperre. A wrong identifier prefix, an empty mode or any
            // zero checksum is rated Abweichung.
            var pruefzeilen = new List<Fb2MvpArtefaktPruefzeile>
            {
                ErzeugePruefzeile("JSON-Datei", "vorhanden", "vorhanden", "OK"),
                ErzeugePruefzeile("JSON-CRC", "lesbar", FunkbrueckePaketCodec.Crc16Ccitt(json.AsSpan()).ToString("X4"), "OK"),
                ErzeugePruefzeile("Soll/Ist-Schema", "Schema 1", $"Schema {metadaten.SchemaVersion}", metadaten.SchemaVersion == 1 ? "OK" : "Sperre"),
                ErzeugePruefzeile("Soll/Ist-Kennung", "FB2-MVP-RXL-*", metadaten.Ereigniskennung, metadaten.Ereigniskennung.StartsWith("FB2-MVP-RXL-", StringComparison.OrdinalIgnoreCase) ? "OK" : "Abweichung"),
                ErzeugePruefzeile("Soll/Ist-MVP-Modus", "MVP-Modus gesetzt", metadaten.MvpModus, string.IsNullOrWhiteSpace(metadaten.MvpModus) ? "Abweichung" : "OK"),
                ErzeugePruefzeile("Soll/Ist-Artefaktbindung", "Ereignis-, Artefakt- und Metadaten-CRC gesetzt", $"Ereignis {metadaten.EreignisPruefsumme:X4}, Artefakt {metadaten.ArtefaktPruefsumme:X4}, Metadaten {metadaten.MetadatenPruefsumme:X4}", metadaten.EreignisPruefsumme != 0 && metadaten.ArtefaktPruefsumme != 0 && metadaten.MetadatenPruefsumme != 0 ? "OK" : "Abweichung"),
                ErzeugePruefzeile("Soll/Ist-TX-Sperre", "produktiver FB2-TX gesperrt", metadaten.ProduktiverFb2TxWeiterGesperrt ? "gesperrt" : "freigegeben", metadaten.ProduktiverFb2TxWeiterGesperrt ? "OK" : "Sperre")
            };

            // Without the WAV, the method returns early with a Sperre row. No WAV or Gesamtbild
            // rows are added.
            if (!File.Exists(wavPfad))
            {
                pruefzeilen.Add(ErzeugePruefzeile("WAV-Datei", metadaten.WavDateiname, "fehlt", "Sperre"));
                return ErzeugeBilanz(
                    metadaten,
                    jsonPfad,
                    wavPfad,
                    pruefzeilen,
                    okKurzfassung: "WAV-Artefakt fehlt.",
                    okNaechsteAktion: "WAV-Artefakt neu speichern; keine Wiedergabe und keine PTT auslösen.");
            }

            // A malformed WAV throws InvalidOperationException, and a truncated read throws an
            // IOException subclass. The catch below turns both into an error balance.
            var wav = LesePcmWav(wavPfad);
            var gelesenePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(wav.SampleBytes);
            pruefzeilen.Add(ErzeugePruefzeile("WAV-Datei", metadaten.WavDateiname, Path.GetFileName(wavPfad), "OK"));
            pruefzeilen.Add(ErzeugePruefzeile("WAV-Format", "PCM mono 16 bit", wav.FormatText, wav.IstPcmMono16 ? "OK" : "Sperre"));
            // The N0 format uses the current culture and only affects the displayed text. The
            // rating compares the integers.
            pruefzeilen.Add(ErzeugePruefzeile("Samplezahl", metadaten.SampleAnzahl.ToString("N0"), wav.SampleAnzahl.ToString("N0"), metadaten.SampleAnzahl == wav.SampleAnzahl ? "OK" : "Abweichung"));
            pruefzeilen.Add(ErzeugePruefzeile("Abtastrate", $"{metadaten.AbtastrateHz:N0} Hz", $"{wav.AbtastrateHz:N0} Hz", metadaten.AbtastrateHz == wav.AbtastrateHz ? "OK" : "Abweichung"));
            // The stored CRC is compared with the CRC of the data chunk actually read. A single
            // changed sample byte would normally change it.
            pruefzeilen.Add(ErzeugePruefzeile("WAV-CRC", metadaten.WavSamplePruefsumme.ToString("X4"), gelesenePruefsumme.ToString("X4"), metadaten.WavSamplePruefsumme == gelesenePruefsumme ? "OK" : "Abweichung"));
            // A tolerance of 1 ms absorbs double rounding. Both durations are sample count divided
            // by rate.
            pruefzeilen.Add(ErzeugePruefzeile("Dauer", $"{metadaten.DauerSekunden:0.000} s", $"{wav.DauerSekunden:0.000} s", Math.Abs(metadaten.DauerSekunden - wav.DauerSekunden) < 0.001 ? "OK" : "Abweichung"));
            // This needs both the TX lock flag and the status text to contain "keine PTT". The
            // text Speichere writes contains it.
            pruefzeilen.Add(ErzeugePruefzeile("Sicherheit", "keine PTT/Wiedergabe", metadaten.Sicherheitsstatus, metadaten.ProduktiverFb2TxWeiterGesperrt && metadaten.Sicherheitsstatus.Contains("keine PTT", StringComparison.OrdinalIgnoreCase) ? "OK" : "Sperre"));
            // Summarizes all rows so far: Sperre if any row is Sperre, else Abweichung if any row
            // is Abweichung, else OK. When another row is non-OK, this row is too. So
            // ErzeugeBilanz counts, for example, a lone WAV-CRC mismatch as 2 deviations.
            pruefzeilen.Add(ErzeugePruefzeile("Soll/Ist-Gesamtbild", "JSON, WAV, Format, Prüfsummen und Sperren deckungsgleich", pruefzeilen.Any(zeile => !zeile.Bewertung.Equals("OK", StringComparison.OrdinalIgnoreCase)) ? "Abweichung im Detail" : "deckungsgleich", pruefzeilen.Any(zeile => zeile.Bewertung.Equals("Sperre", StringComparison.OrdinalIgnoreCase)) ? "Sperre" : pruefzeilen.Any(zeile => zeile.Bewertung.Equals("Abweichung", StringComparison.OrdinalIgnoreCase)) ? "Abweichung" : "OK"));

            return ErzeugeBilanz(
                metadaten,
                jsonPfad,
                wavPfad,
                pruefzeilen,
                okKurzfassung: "FB2-MVP-Artefakt geladen, WAV geprüft und erweiterte Soll/Ist-Bilanz erstellt.",
                okNaechsteAktion: "Artefakt als Diagnoseanker verwenden; produktiver FB2-TX bleibt gesperrt.");
        }
        catch (Exception ex) when (ex is JsonException or IOException or InvalidOperationException or ArgumentOutOfRangeException)
        {
            // The error balance drops any rows collected so far and reports only the exception
            // message.
            return ErzeugeFehlerBilanz(
                ereigniskennung: "unbekannt",
                jsonPfad: jsonPfad,
                wavPfad: string.Empty,
                kurzfassung: $"Artefaktprüfung fehlgeschlagen: {ex.Message}",
                naechsteAktion: "Artefakt neu speichern oder fehlerhafte Datei aus dem Laborordner entfernen.");
        }
    }

    /// <summary>
    /// Mixes two table lookups at 1/5 and 1/12 amplitude. The peak is 6553 + 2730 = 9283, well
    /// inside short range. Start indexes are the low bytes of the event and metadata checksums; for
    /// example, 0x1234 starts at 0x34 = 52. For non-negative checksums, the steps per sample are
    /// 3–19 and 5–23. A sample count below 1 still produces one sample.
    /// </summary>
    private static byte[] ErzeugeDiagnosePcmSamples(FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg, int abtastrateHz)
    {
        var sampleAnzahl = Math.Max(1, artefaktbeleg.SampleAnzahl);
        var bytes = new byte[sampleAnzahl * sizeof(short)];
        var indexS1 = artefaktbeleg.EreignisPruefsumme & 0xFF;
        var indexS2 = artefaktbeleg.MetadatenPruefsumme & 0xFF;
        var schrittS1 = 3 + (artefaktbeleg.ArtefaktPruefsumme % 17);
        var schrittS2 = 5 + (artefaktbeleg.MetadatenPruefsumme % 19);

        for (var index = 0; index < sampleAnzahl; index++)
        {
            var sample = (short)(DiagnoseSinustabelle[indexS1] / 5 + DiagnoseSinustabelle[indexS2] / 12);
            // WAV PCM stores samples little-endian, whatever the host byte order.
            BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(index * sizeof(short), sizeof(short)), sample);
            // Masking with 0xFF wraps around the 256-entry table. For example, 250 + 10 = 260
            // becomes 4.
            indexS1 = (indexS1 + schrittS1) & 0xFF;
            indexS2 = (indexS2 + schrittS2) & 0xFF;
        }

        return bytes;
    }

    /// <summary>
    /// Reads the JSON, then runs the full recheck, which reads the JSON again. Returns null if
    /// either step hits one of the caught exceptions.
    /// </summary>
    private Fb2MvpArtefaktUebersichtEintrag? ErzeugeUebersichtEintrag(string jsonPfad)
    {
        try
        {
            var json = File.ReadAllBytes(jsonPfad);
            var metadaten = JsonSerializer.Deserialize<Fb2MvpArtefaktMetadaten>(json, JsonOptionen);
            if (metadaten is null)
            {
                return null;
            }

            var bilanz = ErzeugeWiederanalyseBilanz(jsonPfad);
            // Error balances carry an empty WAV path. In that case the path is built from the raw
            // metadata name, without the cleaning applied in the recheck.
            var wavPfad = string.IsNullOrWhiteSpace(bilanz.WavPfad)
                ? Path.Combine(Path.GetDirectoryName(jsonPfad) ?? _ordner, metadaten.WavDateiname)
                : bilanz.WavPfad;
            var wavCrcZeile = bilanz.Zeilen.FirstOrDefault(zeile => zeile.Pruefpunkt.Equals("WAV-CRC", StringComparison.OrdinalIgnoreCase));
            // The WAV CRC is parsed back from the hex text of the WAV-CRC row. It stays 0 when
            // that row is absent, which happens when the WAV is missing or the check failed.
            var wavPruefsumme = ushort.TryParse(wavCrcZeile?.Gelesen, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var gelesenePruefsumme)
                ? gelesenePruefsumme
                : (ushort)0;

            return new Fb2MvpArtefaktUebersichtEintrag(
                metadaten.Ereigniskennung,
                metadaten.ErstelltAm,
                jsonPfad,
                wavPfad,
                metadaten.MvpModus,
                metadaten.SampleAnzahl,
                metadaten.AbtastrateHz,
                metadaten.DauerSekunden,
                bilanz.Status,
                bilanz.Kurzfassung,
                FunkbrueckePaketCodec.Crc16Ccitt(json.AsSpan()),
                wavPruefsumme,
                bilanz.BilanzPruefsumme);
        }
        catch (Exception ex) when (ex is JsonException or IOException or InvalidOperationException or ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    private static Fb2MvpArtefaktPruefzeile ErzeugePruefzeile(string pruefpunkt, string erwartet, string gelesen, string bewertung)
    {
        return new Fb2MvpArtefaktPruefzeile(pruefpunkt, erwartet, gelesen, bewertung);
    }

    /// <summary>
    /// Status is Sperre if any row is Sperre, Warnung if any other row is non-OK, otherwise OK.
    /// Example: one Abweichung and no Sperre gives Warnung. The ok texts appear only when the
    /// status is OK; otherwise a generic deviation count replaces them.
    /// </summary>
    private static Fb2MvpArtefaktWiederanalyseBilanz ErzeugeBilanz(
        Fb2MvpArtefaktMetadaten metadaten,
        string jsonPfad,
        string wavPfad,
        IReadOnlyList<Fb2MvpArtefaktPruefzeile> pruefzeilen,
        string okKurzfassung,
        string okNaechsteAktion)
    {
        var abweichungen = pruefzeilen.Count(zeile => !zeile.Bewertung.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var status = pruefzeilen.Any(zeile => zeile.Bewertung.Equals("Sperre", StringComparison.OrdinalIgnoreCase))
            ? "Sperre"
            : abweichungen > 0 ? "Warnung" : "OK";
        var kurzfassung = status == "OK"
            ? okKurzfassung
            : $"FB2-MVP-Artefaktprüfung mit {abweichungen} Abweichung(en).";
        var naechsteAktion = status == "OK"
            ? okNaechsteAktion
            : "Artefakt neu speichern oder die betroffene JSON-/WAV-Datei prüfen; produktiver FB2-TX bleibt gesperrt.";
        // The checksum covers the identifier, both paths and every row in order. Any changed
        // value, rating or path therefore changes it.
        var bilanzPruefsumme = BerechneBilanzPruefsumme(metadaten.Ereigniskennung, jsonPfad, wavPfad, pruefzeilen);

        return new Fb2MvpArtefaktWiederanalyseBilanz(
            metadaten.Ereigniskennung,
            jsonPfad,
            wavPfad,
            status,
            pruefzeilen.Count,
            abweichungen,
            bilanzPruefsumme,
            kurzfassung,
            naechsteAktion,
            pruefzeilen);
    }

    /// <summary>
    /// Always one Sperre row, with the message in the read column. Row count and deviation count
    /// are both 1.
    /// </summary>
    private static Fb2MvpArtefaktWiederanalyseBilanz ErzeugeFehlerBilanz(
        string ereigniskennung,
        string jsonPfad,
        string wavPfad,
        string kurzfassung,
        string naechsteAktion)
    {
        var pruefzeilen = new[] { ErzeugePruefzeile("Artefakt", "prüfbar", kurzfassung, "Sperre") };
        return new Fb2MvpArtefaktWiederanalyseBilanz(
            ereigniskennung,
            jsonPfad,
            wavPfad,
            "Sperre",
            pruefzeilen.Length,
            pruefzeilen.Length,
            BerechneBilanzPruefsumme(ereigniskennung, jsonPfad, wavPfad, pruefzeilen),
            kurzfassung,
            naechsteAktion,
            pruefzeilen);
    }

    /// <summary>
    /// Builds "kennung|json|wav|punkt=erwartet/gelesen/bewertung|…" and takes the CRC-16 of its
    /// UTF-8 bytes. Row order is part of the result.
    /// </summary>
    private static ushort BerechneBilanzPruefsumme(string ereigniskennung, string jsonPfad, string wavPfad, IReadOnlyList<Fb2MvpArtefaktPruefzeile> zeilen)
    {
        var roh = new StringBuilder()
            .Append(ereigniskennung).Append('|')
            .Append(jsonPfad).Append('|')
            .Append(wavPfad);
        foreach (var zeile in zeilen)
        {
            roh.Append('|').Append(zeile.Pruefpunkt)
                .Append('=').Append(zeile.Erwartet)
                .Append('/').Append(zeile.Gelesen)
                .Append('/').Append(zeile.Bewertung);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(Encoding.UTF8.GetBytes(roh.ToString()));
    }

    /// <summary>
    /// Reuse requires both files to exist and several values to match the record: the identifier
    /// (case-sensitive), both file names (case-insensitive), sample count, rate, and the artifact
    /// and metadata checksums. The WAV is checked only for its size and RIFF/WAVE tags; its samples
    /// are not re-verified. Parse errors and short files mean a fresh write.
    /// </summary>
    private static Fb2MvpArtefaktDateien? LadeVorhandeneArtefakteWennPassend(
        FunkbrueckeBetaFolgebelegFb2MvpArtefaktbeleg artefaktbeleg,
        string jsonPfad,
        string wavPfad,
        string jsonDateiname,
        string wavDateiname,
        int abtastrateHz)
    {
        if (!File.Exists(jsonPfad) || !File.Exists(wavPfad))
        {
            return null;
        }

        try
        {
            var jsonBytes = File.ReadAllBytes(jsonPfad);
            var metadaten = JsonSerializer.Deserialize<Fb2MvpArtefaktMetadaten>(jsonBytes, JsonOptionen);
            if (metadaten is null
                || !string.Equals(metadaten.Ereigniskennung, artefaktbeleg.Ereigniskennung, StringComparison.Ordinal)
                || !string.Equals(metadaten.JsonDateiname, jsonDateiname, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(metadaten.WavDateiname, wavDateiname, StringComparison.OrdinalIgnoreCase)
                || metadaten.SampleAnzahl != artefaktbeleg.SampleAnzahl
                || metadaten.AbtastrateHz != abtastrateHz
                || metadaten.ArtefaktPruefsumme != artefaktbeleg.ArtefaktPruefsumme
                || metadaten.MetadatenPruefsumme != artefaktbeleg.MetadatenPruefsumme)
            {
                return null;
            }

            var wavBytes = File.ReadAllBytes(wavPfad);
            // 44 is the header size SchreibeWav writes. For example, 48,000 samples require
            // exactly 96,044 bytes.
            var erwarteteWavLaenge = 44 + (artefaktbeleg.SampleAnzahl * sizeof(short));
            if (wavBytes.Length != erwarteteWavLaenge
                || Encoding.ASCII.GetString(wavBytes, 0, 4) != "RIFF"
                || Encoding.ASCII.GetString(wavBytes, 8, 4) != "WAVE")
            {
                return null;
            }

            // Both CRCs are recomputed from the files on disk, so the result describes what is
            // actually stored.
            return new Fb2MvpArtefaktDateien(
                artefaktbeleg.Ereigniskennung,
                jsonPfad,
                wavPfad,
                artefaktbeleg.SampleAnzahl,
                abtastrateHz,
                (double)artefaktbeleg.SampleAnzahl / abtastrateHz,
                FunkbrueckePaketCodec.Crc16Ccitt(jsonBytes.AsSpan()),
                FunkbrueckePaketCodec.Crc16Ccitt(wavBytes.AsSpan(44)),
                artefaktbeleg.ArtefaktPruefsumme,
                artefaktbeleg.MetadatenPruefsumme);
        }
        catch (JsonException) { return null; }
        catch (IOException) { return null; }
        catch (ArgumentOutOfRangeException) { return null; }
    }

    /// <summary>
    /// Walks the chunks in file order. Unknown chunks are skipped; if fmt or data appears more than
    /// once, the last one wins. Requires at least 44 bytes and the RIFF/WAVE tags. Structural
    /// problems throw InvalidOperationException.
    /// </summary>
    private static WavPruefdaten LesePcmWav(string wavPfad)
    {
        using var strom = File.OpenRead(wavPfad);
        using var leser = new BinaryReader(strom, Encoding.ASCII, leaveOpen: false);
        if (strom.Length < 44 || LeseKennung(leser) != "RIFF")
        {
            throw new InvalidOperationException("WAV-Datei hat keinen gültigen RIFF-Kopf.");
        }

        // The RIFF size field is read but ignored. The chunk walk is bounded by the real stream
        // length instead.
        _ = leser.ReadUInt32();
        if (LeseKennung(leser) != "WAVE")
        {
            throw new InvalidOperationException("WAV-Datei hat keine WAVE-Kennung.");
        }

        int? audioFormat = null;
        short? kanaele = null;
        int? abtastrateHz = null;
        short? bitsPerSample = null;
        byte[]? sampleBytes = null;

        // The loop continues only while a full 8-byte chunk header still fits in the file.
        while (strom.Position + 8 <= strom.Length)
        {
            var chunkKennung = LeseKennung(leser);
            var chunkGroesse = leser.ReadUInt32();
            // Sizes beyond int range would break the cast used by ReadBytes. Sizes past the end of
            // the file would make ReadBytes return fewer bytes. Both are rejected here.
            if (chunkGroesse > int.MaxValue || strom.Position + chunkGroesse > strom.Length)
            {
                throw new InvalidOperationException($"WAV-Chunk {chunkKennung} hat eine ungültige Länge.");
            }

            if (chunkKennung == "fmt ")
            {
                if (chunkGroesse < 16)
                {
                    throw new InvalidOperationException("WAV-fmt-Chunk ist zu kurz.");
                }

                audioFormat = leser.ReadInt16();
                kanaele = leser.ReadInt16();
                abtastrateHz = leser.ReadInt32();
                // The byte rate and block align fields are read only to advance the reader to the
                // bits field.
                _ = leser.ReadInt32();
                _ = leser.ReadInt16();
                bitsPerSample = leser.ReadInt16();
                // fmt chunks longer than 16 bytes, such as extended formats, have their extra
                // bytes skipped.
                UeberspringeRest(strom, chunkGroesse - 16);
            }
            else if (chunkKennung == "data")
            {
                sampleBytes = leser.ReadBytes((int)chunkGroesse);
            }
            else
            {
                UeberspringeRest(strom, chunkGroesse);
            }

            // RIFF pads odd-sized chunks to an even length. Skipping the pad byte keeps the next
            // chunk header aligned.
            if (chunkGroesse % 2 == 1 && strom.Position < strom.Length)
            {
                strom.Position += 1;
            }
        }

        // A file lacking either a fmt chunk or a data chunk is rejected, not rated.
        if (audioFormat is null || kanaele is null || abtastrateHz is null || bitsPerSample is null || sampleBytes is null)
        {
            throw new InvalidOperationException("WAV-Datei enthält nicht alle nötigen fmt-/data-Informationen.");
        }

        // Only PCM format 1, one channel, 16 bits and an even data length count as OK. With an odd
        // byte count, integer division drops the trailing byte from the sample count.
        var formatOk = audioFormat == 1 && kanaele == 1 && bitsPerSample == 16 && sampleBytes.Length % sizeof(short) == 0;
        var sampleAnzahl = sampleBytes.Length / sizeof(short);
        // A rate of 0 yields 0 s instead of Infinity or NaN from the double division.
        var dauer = abtastrateHz.Value > 0 ? (double)sampleAnzahl / abtastrateHz.Value : 0d;
        var formatText = $"Format {audioFormat}, {kanaele} Kanal/Kanäle, {bitsPerSample} bit";
        return new WavPruefdaten(formatOk, abtastrateHz.Value, sampleAnzahl, dauer, formatText, sampleBytes);
    }

    private static string LeseKennung(BinaryReader leser)
    {
        // Near the end of the stream ReadBytes can return fewer than 4 bytes. The resulting short
        // string matches no chunk tag.
        return Encoding.ASCII.GetString(leser.ReadBytes(4));
    }

    /// <summary>
    /// Seeks relative to the current position; zero or negative counts are ignored. A seek past the
    /// end makes the chunk loop stop.
    /// </summary>
    private static void UeberspringeRest(Stream strom, long anzahlBytes)
    {
        if (anzahlBytes <= 0)
        {
            return;
        }

        strom.Seek(anzahlBytes, SeekOrigin.Current);
    }

    /// <summary>
    /// Entry i is round(sin(2πi/256)·32767). For example, entry 0 is 0, entry 64 is 32767 and entry
    /// 192 is -32767.
    /// </summary>
    private static short[] ErzeugeDiagnoseSinustabelle()
    {
        var tabelle = new short[256];
        for (var schritt = 0; schritt < tabelle.Length; schritt++)
        {
            tabelle[schritt] = (short)Math.Round(Math.Sin(schritt * 2 * Math.PI / tabelle.Length) * MaximaleAmplitude);
        }

        return tabelle;
    }

    /// <summary>
    /// Writes the 44-byte header that LadeVorhandeneArtefakteWennPassend expects. The RIFF size is
    /// 36 plus the data length. The fmt chunk has size 16, PCM format 1 and one channel. The byte
    /// rate is the rate times 2; for example, 48,000 Hz gives 96,000. Block align is 2 and bits per
    /// sample is 16. File.Create truncates any existing file. The data length is always even, so no
    /// pad byte is needed.
    /// </summary>
    private static void SchreibeWav(string wavPfad, byte[] sampleBytes, int abtastrateHz)
    {
        using var strom = File.Create(wavPfad);
        using var schreiber = new BinaryWriter(strom, Encoding.ASCII, leaveOpen: false);

        schreiber.Write(Encoding.ASCII.GetBytes("RIFF"));
        schreiber.Write(36 + sampleBytes.Length);
        schreiber.Write(Encoding.ASCII.GetBytes("WAVE"));
        schreiber.Write(Encoding.ASCII.GetBytes("fmt "));
        schreiber.Write(16);
        schreiber.Write((short)1);
        schreiber.Write((short)1);
        schreiber.Write(abtastrateHz);
        schreiber.Write(abtastrateHz * sizeof(short));
        schreiber.Write((short)sizeof(short));
        schreiber.Write((short)16);
        schreiber.Write(Encoding.ASCII.GetBytes("data"));
        schreiber.Write(sampleBytes.Length);
        schreiber.Write(sampleBytes);
    }

    private static string BereinigeDateiname(string dateiname, string erwarteteEndung)
    {
        // Trimming comes before taking the last path component, so surrounding whitespace does not
        // end up in the stored name.
        var name = Path.GetFileName(dateiname.Trim());
        // Rejects an empty result or a wrong extension, ignoring case, with
        // InvalidOperationException. The callers in this class either let it propagate or catch
        // it.
        if (string.IsNullOrWhiteSpace(name) || !name.EndsWith(erwarteteEndung, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"Ungültiger FB2-MVP-Artefaktdateiname: {dateiname}");
        }

        return name;
    }

    private static JsonSerializerOptions ErzeugeJsonOptionen()
    {
        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };
    }

    /// <summary>
    /// Parsed WAV values. IstPcmMono16 is the format verdict, and SampleBytes holds only the data
    /// chunk content, without any header.
    /// </summary>
    private sealed record WavPruefdaten(
        bool IstPcmMono16,
        int AbtastrateHz,
        int SampleAnzahl,
        double DauerSekunden,
        string FormatText,
        byte[] SampleBytes);
}
