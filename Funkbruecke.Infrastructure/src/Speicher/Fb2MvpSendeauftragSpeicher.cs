/*
 * Saves a dry FB2-MVP transmission job as a PCM WAV file plus JSON metadata, each protected by a
 * CRC-16, in a fixed subfolder. Later it checks the job by reading the JSON back, decoding the WAV
 * with the lab receiver, and comparing each field against the metadata. The two steps connect only
 * through files. The JSON stores the WAV file name, and the balance file name comes from the JSON
 * name, so Speichere has to run before PruefeWavRuecklauf. Both steps share one static set of JSON
 * options, so everything written can be read back the same way.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.Infrastructure.Speicher;
using static Fb2MvpSendeauftragWavLeserErweiterungen;

/// <summary>
/// Speichert nur lokale FB2-MVP-Sendeauftragsartefakte: WAV, JSON und
/// Prüfsummen. Die WAV-Datei wird bewusst nicht abgespielt.
/// </summary>
public sealed class Fb2MvpSendeauftragSpeicher
{
    /// <summary>
    /// Built once and used for writing metadata, reading it back and writing balances. Changing it
    /// breaks reading of files that are already stored.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = ErzeugeJsonOptionen();

    private readonly string _ordner;

    public Fb2MvpSendeauftragSpeicher(string basisOrdner)
    {
        // Every artifact goes into this subfolder. The folder is created only when something is
        // written.
        _ordner = Path.Combine(basisOrdner, "fb2-mvp-sendeauftraege");
    }

    public string Ordner => _ordner;

    public Fb2MvpSendeauftragDateien Speichere(
        Fb2LaborSendung sendung,
        Fb2MvpSendeauftragErgebnis ergebnis,
        Fb2Betriebsprofil betriebsprofil,
        DateTimeOffset erstelltAm)
    {
        ArgumentNullException.ThrowIfNull(sendung);
        ArgumentNullException.ThrowIfNull(ergebnis);

        // The two flag checks and the audio check all run before the folder is created, so a
        // rejected job leaves nothing on disk.
        if (!ergebnis.BereitZumVormerken)
        {
            throw new InvalidOperationException(
                "FB2-MVP-Sendeaufträge werden nur gespeichert, wenn der trockene Auftrag vormerkbar ist.");
        }

        if (!ergebnis.ProduktiverTxBleibtGesperrt)
        {
            throw new InvalidOperationException(
                "FB2-MVP-Sendeaufträge dürfen nur mit gesperrtem produktivem FB2-TX gespeichert werden.");
        }

        // Zero samples or a zero sample rate would give an empty or invalid WAV, and the later
        // duration division would have no valid rate.
        if (sendung.SampleAnzahl <= 0 || sendung.Abtastrate <= 0)
        {
            throw new InvalidOperationException(
                "Der FB2-MVP-Sendeauftrag enthält keine gültigen Audiodaten.");
        }

        Directory.CreateDirectory(_ordner);

        var modus = Fb2ModusKatalog.Hole(sendung.Rahmen.Kopf.Modus);
        var rahmenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(Encoding.UTF8.GetBytes(sendung.Rahmen.RahmenText));
        // The sequence is padded to five digits and the CRC is written as four hex digits. For
        // example, sequence 42 and frame CRC 0x1A2B give FB2-MVP-TX-00042-<short name>-1A2B.
        var auftragskennung = $"FB2-MVP-TX-{sendung.Rahmen.Kopf.Sequenznummer:00000}-{modus.Kurzname}-{rahmenPruefsumme:X4}";
        // The file base name is the lowercased identifier. Saving the same frame again gives the
        // same names, so the earlier WAV and JSON are overwritten.
        var basis = auftragskennung.ToLowerInvariant();
        var jsonDateiname = $"{basis}.json";
        var wavDateiname = $"{basis}.wav";
        var jsonPfad = Path.Combine(_ordner, jsonDateiname);
        var wavPfad = Path.Combine(_ordner, wavDateiname);

        var sampleBytes = SamplesNachPcm16(sendung.Samples);
        // The CRC covers the 16-bit PCM bytes, not the double samples. The readback can then
        // compare it with the CRC of the data chunk bytes it reads.
        var wavSamplePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(sampleBytes);
        // The WAV is written before the JSON. If writing the WAV throws, no metadata file points
        // to a missing WAV.
        SchreibeWav(wavPfad, sampleBytes, sendung.Abtastrate);

        var metadaten = new Fb2MvpSendeauftragMetadaten(
            SchemaVersion: 1,
            ErstelltAm: erstelltAm,
            Auftragskennung: auftragskennung,
            Status: ergebnis.Status,
            BereitZumVormerken: ergebnis.BereitZumVormerken,
            ProduktiverFb2TxWeiterGesperrt: ergebnis.ProduktiverTxBleibtGesperrt,
            Betriebsprofil: betriebsprofil,
            Modus: sendung.Rahmen.Kopf.Modus,
            ModusName: modus.AnzeigeName,
            ModusKurzname: modus.Kurzname,
            Sequenznummer: sendung.Rahmen.Kopf.Sequenznummer,
            Absender: sendung.Rahmen.Kopf.Absender,
            Empfaenger: sendung.Rahmen.Kopf.Empfaenger,
            NutzdatenBytes: sendung.NutzdatenBytes,
            RahmenZeichen: sendung.Rahmen.RahmenText.Length,
            SampleAnzahl: sendung.SampleAnzahl,
            AbtastrateHz: sendung.Abtastrate,
            DauerSekunden: sendung.DauerSekunden,
            JsonDateiname: jsonDateiname,
            WavDateiname: wavDateiname,
            RahmenPruefsumme: rahmenPruefsumme,
            WavSamplePruefsumme: wavSamplePruefsumme,
            Sicherheitsstatus: "Lokaler FB2-MVP-Sendeauftrag: WAV und JSON werden nur gespeichert; keine Wiedergabe, keine PTT, kein Sendemotor, keine Mesh-Weiterleitung.",
            Kurzfassung: ergebnis.Kurzfassung,
            NaechsteAktion: ergebnis.NaechsteAktion);

        // The JSON checksum is taken over exactly the bytes written. It cannot be stored inside
        // that same JSON, so it is only returned to the caller.
        var json = JsonSerializer.SerializeToUtf8Bytes(metadaten, JsonOptionen);
        File.WriteAllBytes(jsonPfad, json);
        var jsonPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(json);

        return new Fb2MvpSendeauftragDateien(
            auftragskennung,
            jsonPfad,
            wavPfad,
            sendung.Rahmen.Kopf.Modus,
            sendung.Rahmen.Kopf.Sequenznummer,
            sendung.SampleAnzahl,
            sendung.Abtastrate,
            sendung.DauerSekunden,
            rahmenPruefsumme,
            wavSamplePruefsumme,
            jsonPruefsumme);
    }

    /// <summary>
    /// Returns null for a blank path, a missing file, malformed JSON or an IOException. Other
    /// exceptions, such as missing access rights, are passed on to the caller.
    /// </summary>
    public Fb2MvpSendeauftragMetadaten? LadeMetadaten(string jsonPfad)
    {
        if (string.IsNullOrWhiteSpace(jsonPfad) || !File.Exists(jsonPfad))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Fb2MvpSendeauftragMetadaten>(
                File.ReadAllText(jsonPfad, Encoding.UTF8),
                JsonOptionen);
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
    /// Every expected failure comes back as a red balance instead of an exception. Failures found
    /// before the metadata is read have no balance path and are not written to disk.
    /// </summary>
    public Fb2MvpSendeauftragWavRxBilanz PruefeWavRuecklauf(
        string jsonPfad,
        Fb2LaborUebertragung? labor = null,
        DateTimeOffset? geprueftAm = null)
    {
        // Without a lab instance passed in, a default receiver is created for this one check.
        labor ??= new Fb2LaborUebertragung();
        // The check time can be passed in, which gives repeatable balances. Otherwise the current
        // local time is used.
        var pruefzeitpunkt = geprueftAm ?? DateTimeOffset.Now;
        if (string.IsNullOrWhiteSpace(jsonPfad))
        {
            return ErzeugeWavRxFehlerBilanz(
                pruefzeitpunkt,
                jsonPfad,
                string.Empty,
                string.Empty,
                "Kein FB2-MVP-Sendeauftrag ausgewählt.",
                "Erst einen trockenen FB2-MVP-Sendeauftrag prüfen und speichern.");
        }

        if (!File.Exists(jsonPfad))
        {
            return ErzeugeWavRxFehlerBilanz(
                pruefzeitpunkt,
                jsonPfad,
                string.Empty,
                string.Empty,
                "JSON-Artefakt fehlt.",
                "Sendeauftrag erneut trocken prüfen und das Artefakt neu schreiben.");
        }

        var metadaten = LadeMetadaten(jsonPfad);
        if (metadaten is null)
        {
            return ErzeugeWavRxFehlerBilanz(
                pruefzeitpunkt,
                jsonPfad,
                string.Empty,
                string.Empty,
                "JSON-Artefakt ist nicht lesbar.",
                "Sendeauftrag-Artefakt neu erzeugen.");
        }

        // The WAV and the balance are looked up next to the JSON, not in the configured folder. A
        // copied or moved artifact pair can therefore still be checked.
        var ordner = Path.GetDirectoryName(jsonPfad) ?? _ordner;
        var wavPfad = Path.Combine(ordner, metadaten.WavDateiname);
        // For example, job.json gives job.rx.json in the same folder. Each new check overwrites
        // the previous balance.
        var bilanzPfad = Path.Combine(ordner, Path.GetFileNameWithoutExtension(jsonPfad) + ".rx.json");
        if (!File.Exists(wavPfad))
        {
            var fehler = ErzeugeWavRxFehlerBilanz(
                pruefzeitpunkt,
                jsonPfad,
                wavPfad,
                bilanzPfad,
                "WAV-Artefakt fehlt.",
                "Sendeauftrag erneut trocken prüfen und die WAV-Datei neu schreiben.");
            // From this point on a balance path is known, so the failure is also saved to disk.
            SpeichereWavRxBilanz(fehler);
            return fehler;
        }

        try
        {
            var wav = LesePcm16MonoWav(wavPfad);
            var wavSamplePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(wav.PcmBytes);
            // Decoding uses the mode from the metadata and the sample rate actually read from the
            // file. A rate mismatch therefore shows up in the receiver and in the Abtastrate line.
            var empfang = labor.EmpfangeAudioSamples(
                wav.Samples,
                metadaten.Modus,
                wav.AbtastrateHz);
            // These seven lines are always present. The JSON line is always OK because unreadable
            // metadata already ended the check above.
            var pruefzeilen = new List<Fb2MvpSendeauftragWavRxPruefzeile>
            {
                ErzeugeWavRxPruefzeile("JSON", metadaten.Auftragskennung, Path.GetFileName(jsonPfad), "OK"),
                ErzeugeWavRxPruefzeile("WAV-Format", "PCM 16 Bit mono", $"PCM {wav.BitsProSample} Bit, {wav.Kanaele} Kanal", wav.IstPcm16Mono ? "OK" : "Sperre"),
                ErzeugeWavRxPruefzeile("Abtastrate", $"{metadaten.AbtastrateHz} Hz", $"{wav.AbtastrateHz} Hz", wav.AbtastrateHz == metadaten.AbtastrateHz ? "OK" : "Abweichung"),
                ErzeugeWavRxPruefzeile("Sampleanzahl", metadaten.SampleAnzahl.ToString("N0"), wav.Samples.Length.ToString("N0"), wav.Samples.Length == metadaten.SampleAnzahl ? "OK" : "Abweichung"),
                ErzeugeWavRxPruefzeile("WAV-CRC", metadaten.WavSamplePruefsumme.ToString("X4"), wavSamplePruefsumme.ToString("X4"), wavSamplePruefsumme == metadaten.WavSamplePruefsumme ? "OK" : "Abweichung"),
                ErzeugeWavRxPruefzeile("TX-Sperre", "produktiver FB2-TX gesperrt", metadaten.ProduktiverFb2TxWeiterGesperrt ? "gesperrt" : "nicht gesperrt", metadaten.ProduktiverFb2TxWeiterGesperrt ? "OK" : "Sperre"),
                ErzeugeWavRxPruefzeile("RX-Rahmen", "gültiger FB2-Paketrahmen", empfang.Rahmen?.Kopf.Art.ToString() ?? empfang.Meldung, empfang.Rahmen is not null ? "OK" : "Sperre"),
            };

            // The six frame-specific comparisons are added only when a frame was decoded. Without
            // a frame the list stays at seven lines.
            if (empfang.Rahmen is not null)
            {
                var rahmen = empfang.Rahmen;
                var empfangenePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(Encoding.UTF8.GetBytes(empfang.RahmenText));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Modus", metadaten.ModusKurzname, Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).Kurzname, rahmen.Kopf.Modus == metadaten.Modus ? "OK" : "Abweichung"));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Sequenz", metadaten.Sequenznummer.ToString(), rahmen.Kopf.Sequenznummer.ToString(), rahmen.Kopf.Sequenznummer == metadaten.Sequenznummer ? "OK" : "Abweichung"));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Absender", metadaten.Absender, rahmen.Kopf.Absender, rahmen.Kopf.Absender.Equals(metadaten.Absender, StringComparison.Ordinal) ? "OK" : "Abweichung"));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Empfänger", metadaten.Empfaenger, rahmen.Kopf.Empfaenger, rahmen.Kopf.Empfaenger.Equals(metadaten.Empfaenger, StringComparison.Ordinal) ? "OK" : "Abweichung"));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Nutzdaten", $"{metadaten.NutzdatenBytes} Byte", $"{rahmen.Nutzdaten.Length} Byte", rahmen.Nutzdaten.Length == metadaten.NutzdatenBytes ? "OK" : "Abweichung"));
                pruefzeilen.Add(ErzeugeWavRxPruefzeile("Rahmen-CRC", metadaten.RahmenPruefsumme.ToString("X4"), empfangenePruefsumme.ToString("X4"), empfangenePruefsumme == metadaten.RahmenPruefsumme ? "OK" : "Abweichung"));
            }

            // Any rating other than OK counts, so both Abweichung and Sperre raise the count.
            var abweichungen = pruefzeilen.Count(zeile => zeile.Bewertung != "OK");
            // Green needs a decoded frame and no deviations. Yellow means a frame was decoded but
            // some line differs, for example a different sequence number, which gives one
            // deviation. Red means no frame was decoded at all.
            var ampel = empfang.Rahmen is not null && abweichungen == 0
                ? "Grün"
                : empfang.Rahmen is not null ? "Gelb" : "Rot";
            var kurzfassung = ampel == "Grün"
                ? $"FB2-MVP-WAV-RX geprüft: {metadaten.ModusName}, Sequenz {metadaten.Sequenznummer}, CRC {metadaten.RahmenPruefsumme:X4}, Ampel Grün."
                : $"FB2-MVP-WAV-RX mit {abweichungen} Abweichung(en): {empfang.Meldung}";
            var naechsteAktion = ampel == "Grün"
                ? "Sendeauftrag-Artefakt ist lokal reproduzierbar; produktiver FB2-TX bleibt weiterhin gesperrt."
                : "Artefakt neu erzeugen oder Modus/WAV-Datei prüfen; keine Wiedergabe und keine PTT auslösen.";
            // Erfolgreich passes on the receiver's own result, while RahmenPasst is true only when
            // the light is green. The duration is recomputed from the file: 96000 samples at 48000
            // Hz give 2.0 seconds. The reader has already rejected a rate of zero or less.
            var bilanz = new Fb2MvpSendeauftragWavRxBilanz(
                SchemaVersion: 1,
                GeprueftAm: pruefzeitpunkt,
                Erfolgreich: empfang.Erfolgreich,
                RahmenPasst: ampel == "Grün",
                Ampel: ampel,
                Kurzfassung: kurzfassung,
                NaechsteAktion: naechsteAktion,
                JsonPfad: jsonPfad,
                WavPfad: wavPfad,
                BilanzPfad: bilanzPfad,
                Auftragskennung: metadaten.Auftragskennung,
                Modus: metadaten.Modus,
                ModusName: metadaten.ModusName,
                Sequenznummer: metadaten.Sequenznummer,
                SampleAnzahl: wav.Samples.Length,
                AbtastrateHz: wav.AbtastrateHz,
                DauerSekunden: (double)wav.Samples.Length / wav.AbtastrateHz,
                SignalQualitaet: empfang.SignalQualitaet,
                SymbolAnzahl: empfang.SymbolAnzahl,
                StartSample: empfang.StartSample,
                RahmenPruefsumme: metadaten.RahmenPruefsumme,
                WavSamplePruefsumme: wavSamplePruefsumme,
                RxMeldung: empfang.Meldung,
                Abweichungen: abweichungen,
                Zeilen: pruefzeilen);
            SpeichereWavRxBilanz(bilanz);
            return bilanz;
        }
        catch (Exception fehler) when (
            fehler is IOException or InvalidDataException or UnauthorizedAccessException or ArgumentException)
        {
            // Only these four exception types become a saved red balance. Any other exception is
            // passed on to the caller without writing a balance.
            var fehlerBilanz = ErzeugeWavRxFehlerBilanz(
                pruefzeitpunkt,
                jsonPfad,
                wavPfad,
                bilanzPfad,
                "WAV-RX-Rückprüfung fehlgeschlagen: " + fehler.Message,
                "Artefakt neu erzeugen oder fehlerhafte WAV-Datei entfernen.");
            SpeichereWavRxBilanz(fehlerBilanz);
            return fehlerBilanz;
        }
    }

    /// <summary>
    /// Each sample is scaled by 32767, clamped, and truncated toward zero, then stored low byte
    /// first. For example, 0.5 gives 16383.5, which truncates to 16383 (0x3FFF), stored as FF 3F.
    /// An input of 1.5 clamps to 32767, and -1.0 gives -32767.
    /// </summary>
    internal static byte[] SamplesNachPcm16(IReadOnlyList<double> samples)
    {
        var danach = new byte[samples.Count * sizeof(short)];
        for (var index = 0; index < samples.Count; index++)
        {
            var wert = (short)Math.Clamp(samples[index] * short.MaxValue, short.MinValue, short.MaxValue);
            danach[index * 2] = (byte)(wert & 0xff);
            danach[index * 2 + 1] = (byte)((wert >> 8) & 0xff);
        }

        return danach;
    }

    /// <summary>
    /// Writes the fixed 44-byte RIFF header for 16-bit mono PCM, followed by the raw sample bytes.
    /// No pad byte is added, because the data length is always even at two bytes per sample.
    /// </summary>
    internal static void SchreibeWav(string wavPfad, byte[] sampleBytes, int abtastrateHz)
    {
        using var stream = File.Create(wavPfad);
        using var writer = new BinaryWriter(stream, Encoding.ASCII, false);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size is 36 plus the data length: 4 bytes for WAVE, 24 for the fmt chunk with
        // its header, and 8 for the data chunk header.
        writer.Write(36 + sampleBytes.Length);
        writer.Write(Encoding.ASCII.GetBytes("WAVE"));
        writer.Write(Encoding.ASCII.GetBytes("fmt "));
        // The fmt chunk is 16 bytes: format 1 (PCM), 1 channel and the sample rate. The byte rate
        // is the sample rate times 2, and the block alignment is 2, matching mono 16-bit samples.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(abtastrateHz);
        writer.Write(abtastrateHz * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(sampleBytes.Length);
        writer.Write(sampleBytes);
    }

    /// <summary>
    /// Walks the RIFF chunks in order and keeps the last fmt and data chunk it finds. Unknown
    /// chunks are skipped. The format is checked only after the whole file has been read.
    /// </summary>
    internal static GeleseneWavDaten LesePcm16MonoWav(string wavPfad)
    {
        using var stream = File.OpenRead(wavPfad);
        using var reader = new BinaryReader(stream, Encoding.ASCII, false);
        if (reader.ReadAscii(4) != "RIFF")
        {
            throw new InvalidDataException("WAV-Datei beginnt nicht mit RIFF.");
        }

        // The declared RIFF size is not used. Each chunk is instead checked against the real
        // stream length.
        _ = reader.ReadInt32();
        if (reader.ReadAscii(4) != "WAVE")
        {
            throw new InvalidDataException("WAV-Datei enthält keine WAVE-Kennung.");
        }

        short audioFormat = 0;
        short kanaele = 0;
        int abtastrateHz = 0;
        short bitsProSample = 0;
        byte[]? pcmBytes = null;
        // A chunk header needs 8 bytes. Fewer trailing bytes end the loop and are ignored.
        while (stream.Position + 8 <= stream.Length)
        {
            var chunkName = reader.ReadAscii(4);
            var chunkGroesse = reader.ReadInt32();
            var chunkStart = stream.Position;
            // A negative size or a chunk reaching past the end of the file is rejected before
            // anything is read from it.
            if (chunkGroesse < 0 || chunkStart + chunkGroesse > stream.Length)
            {
                throw new InvalidDataException("WAV-Chunk ist beschädigt.");
            }

            if (chunkName == "fmt ")
            {
                audioFormat = reader.ReadInt16();
                kanaele = reader.ReadInt16();
                abtastrateHz = reader.ReadInt32();
                // Byte rate and block alignment are read but not checked. Any extra fmt bytes
                // beyond 16 are skipped when the position is reset below.
                _ = reader.ReadInt32();
                _ = reader.ReadInt16();
                bitsProSample = reader.ReadInt16();
            }
            else if (chunkName == "data")
            {
                pcmBytes = reader.ReadBytes(chunkGroesse);
            }

            // Chunks with an odd size are followed by one pad byte. A 15-byte chunk therefore
            // moves the next read to its start plus 16.
            stream.Position = chunkStart + chunkGroesse + (chunkGroesse % 2);
        }

        if (pcmBytes is null)
        {
            throw new InvalidDataException("WAV-Datei enthält keinen data-Chunk.");
        }

        var istPcm16Mono = audioFormat == 1 && kanaele == 1 && bitsProSample == 16;
        if (!istPcm16Mono)
        {
            throw new InvalidDataException($"WAV-Format nicht unterstützt: Format {audioFormat}, {kanaele} Kanal/Kanäle, {bitsProSample} Bit.");
        }

        if (abtastrateHz <= 0)
        {
            throw new InvalidDataException("WAV-Datei enthält keine gültige Abtastrate.");
        }

        if (pcmBytes.Length % sizeof(short) != 0)
        {
            throw new InvalidDataException("WAV-Daten haben keine gerade PCM-16-Länge.");
        }

        var samples = new double[pcmBytes.Length / sizeof(short)];
        for (var index = 0; index < samples.Length; index++)
        {
            var roh = BitConverter.ToInt16(pcmBytes, index * 2);
            // Dividing by 32767 turns 16383 back into about 0.49998. The value -32768 would give
            // about -1.00003 and is clamped to -1.0.
            samples[index] = Math.Clamp(roh / (double)short.MaxValue, -1.0, 1.0);
        }

        return new GeleseneWavDaten(samples, pcmBytes, abtastrateHz, kanaele, bitsProSample, istPcm16Mono);
    }

    private static Fb2MvpSendeauftragWavRxPruefzeile ErzeugeWavRxPruefzeile(
        string pruefpunkt,
        string erwartet,
        string gelesen,
        string bewertung)
    {
        return new Fb2MvpSendeauftragWavRxPruefzeile(pruefpunkt, erwartet, gelesen, bewertung);
    }

    /// <summary>
    /// Failure balances without a path are not saved. Otherwise the balance file is overwritten
    /// with indented JSON.
    /// </summary>
    private static void SpeichereWavRxBilanz(Fb2MvpSendeauftragWavRxBilanz bilanz)
    {
        if (string.IsNullOrWhiteSpace(bilanz.BilanzPfad))
        {
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(bilanz.BilanzPfad) ?? ".");
        File.WriteAllBytes(bilanz.BilanzPfad, JsonSerializer.SerializeToUtf8Bytes(bilanz, JsonOptionen));
    }

    /// <summary>
    /// Fills every numeric field with zero and sets the light to red. It records one deviation
    /// backed by a single Sperre line, so its count matches its lines.
    /// </summary>
    private static Fb2MvpSendeauftragWavRxBilanz ErzeugeWavRxFehlerBilanz(
        DateTimeOffset geprueftAm,
        string jsonPfad,
        string wavPfad,
        string bilanzPfad,
        string kurzfassung,
        string naechsteAktion)
    {
        return new Fb2MvpSendeauftragWavRxBilanz(
            SchemaVersion: 1,
            GeprueftAm: geprueftAm,
            Erfolgreich: false,
            RahmenPasst: false,
            Ampel: "Rot",
            Kurzfassung: kurzfassung,
            NaechsteAktion: naechsteAktion,
            JsonPfad: jsonPfad,
            WavPfad: wavPfad,
            BilanzPfad: bilanzPfad,
            Auftragskennung: "-",
            Modus: Fb2UebertragungsModus.OfdmSchnell,
            ModusName: "-",
            Sequenznummer: 0,
            SampleAnzahl: 0,
            AbtastrateHz: 0,
            DauerSekunden: 0,
            SignalQualitaet: 0,
            SymbolAnzahl: 0,
            StartSample: 0,
            RahmenPruefsumme: 0,
            WavSamplePruefsumme: 0,
            RxMeldung: kurzfassung,
            Abweichungen: 1,
            Zeilen: new[]
            {
                ErzeugeWavRxPruefzeile("WAV-RX-Rückprüfung", "prüfbar", kurzfassung, "Sperre"),
            });
    }

    /// <summary>
    /// Keeps the raw PCM bytes alongside the samples, so the checksum is computed over exactly the
    /// bytes that were in the file.
    /// </summary>
    internal sealed record GeleseneWavDaten(
        double[] Samples,
        byte[] PcmBytes,
        int AbtastrateHz,
        short Kanaele,
        short BitsProSample,
        bool IstPcm16Mono);

    private static JsonSerializerOptions ErzeugeJsonOptionen()
    {
        // The web defaults write camelCase names and read property names without regard to case.
        // The enum converter writes mode and status values as names instead of numbers.
        var optionen = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            WriteIndented = true,
        };
        optionen.Converters.Add(new JsonStringEnumConverter());
        return optionen;
    }
}

internal static class Fb2MvpSendeauftragWavLeserErweiterungen
{
    /// <summary>
    /// ReadBytes can return fewer bytes at the end of the stream. The shorter string then fails the
    /// comparison instead of throwing an exception.
    /// </summary>
    public static string ReadAscii(this BinaryReader leser, int laenge)
    {
        return Encoding.ASCII.GetString(leser.ReadBytes(laenge));
    }
}
