/*
 * Handles transmit keying through CAT or a local simulation, an emergency stop, macro and form
 * templates, and the preparation, simulated reception and resume checks of file transfers,
 * directly or over the mesh. Keying on passes a send-safety check and then a channel check before
 * any CAT command is sent. PttAktiv and the TX watchdog change only after the CAT call returns, or
 * at once when no CAT link exists. Templates are keyed by their trimmed name and the whole list is
 * persisted on each save. File sends go through BereiteDateiFuerSendung or
 * BereiteDateiFuerMeshSendung, and simulated frames enter the normal receive path.
 */
using System.IO;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Toggles PTT. Switching on needs both gates in order, PruefeSendesicherheit and then the
    /// channel check, and either one can block it. Switching off skips both gates.
    /// </summary>
    [RelayCommand]
    private async Task PttUmschalten()
    {
        var zielStatus = !PttAktiv;

        if (zielStatus && !PruefeSendesicherheit(out var meldung))
        {
            FuegeDiagnoseHinzu("Sicherheit", "Sperre", meldung);
            SicherheitsStatus = "PTT gesperrt: " + meldung;
            return;
        }

        if (zielStatus)
        {
            // The channel check gets a SendeAuftrag that describes manual PTT, with empty frame
            // text and false as its last argument.
            var kanalPruefung = await PruefeKanalFreiVorSendungAsync(new SendeAuftrag("Manuelle PTT", "Frequenz", "PTT einschalten", "Prüfung", "", false));
            if (!kanalPruefung.Frei)
            {
                FuegeDiagnoseHinzu("Kanalprüfung", "Sperre", kanalPruefung.Meldung);
                SicherheitsStatus = "PTT gesperrt: " + kanalPruefung.Meldung;
                return;
            }
        }

        // Without a CAT link the state changes only locally and is logged as a simulation, so the
        // toggle also works when no radio is attached.
        if (!CatVerbunden)
        {
            PttAktiv = zielStatus;
            AktualisiereTxWatchdog(zielStatus);
            FuegeDiagnoseHinzu("TX", "Simulation", zielStatus ? "PTT ohne CAT-Verbindung simuliert." : "PTT-Simulation beendet.");
            return;
        }

        try
        {
            // CatBeschaeftigt stays true for the whole CAT exchange and the finally block resets
            // it, also after an exception.
            CatBeschaeftigt = true;
            await _catSteuerung.SetzePttAsync(zielStatus);
            PttAktiv = zielStatus;
            AktualisiereTxWatchdog(zielStatus);
            // The monitor logs the matching Yaesu CAT command text. No reply is read, so the entry
            // states that no response is expected.
            var remoteBefehl = zielStatus ? YaesuCatBefehlssatz.SendePttEin() : YaesuCatBefehlssatz.SendePttAus();
            FuegeCatMonitorHinzu("TX", remoteBefehl, "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("TX", zielStatus ? "Warnung" : "OK", zielStatus ? "PTT per CAT aktiviert." : "PTT per CAT deaktiviert.");
        }
        catch (Exception ex)
        {
            // The catch leaves PttAktiv and the watchdog at their previous values, because those
            // assignments come after the awaited call.
            FuegeDiagnoseHinzu("TX", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", "PTT", zielStatus ? "ein" : "aus", ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    /// <summary>
    /// Forces PTT off. It returns early only when PTT is already off and no CAT link exists. With a
    /// link, the off command is sent even if PttAktiv is already false.
    /// </summary>
    [RelayCommand]
    private async Task PttAus()
    {
        if (!PttAktiv && !CatVerbunden)
        {
            FuegeDiagnoseHinzu("TX", "OK", "PTT ist bereits aus.");
            return;
        }

        if (CatVerbunden)
        {
            try
            {
                CatBeschaeftigt = true;
                await _catSteuerung.SetzePttAsync(false);
                FuegeCatMonitorHinzu("TX", YaesuCatBefehlssatz.SendePttAus(), "keine Antwort erwartet", "gesendet");
            }
            catch (Exception ex)
            {
                FuegeDiagnoseHinzu("TX", "Fehler", ex.Message);
                FuegeCatMonitorHinzu("CAT", "PTT aus", "-", ex.Message);
            }
            finally
            {
                CatBeschaeftigt = false;
            }
        }

        // This is also reached after a caught CAT exception, so the local state and the watchdog
        // end as off in every case past the early return.
        PttAktiv = false;
        AktualisiereTxWatchdog(false);
        FuegeDiagnoseHinzu("TX", "OK", "PTT deaktiviert.");
    }

    /// <summary>
    /// Emergency stop. It does not set CatBeschaeftigt and it does not stop on a CAT failure: the
    /// failure is logged and the local shutdown still runs.
    /// </summary>
    [RelayCommand]
    private async Task NotAus()
    {
        if (CatVerbunden)
        {
            try
            {
                await _catSteuerung.SetzePttAsync(false);
                FuegeCatMonitorHinzu("TX", YaesuCatBefehlssatz.SendePttAus(), "keine Antwort erwartet", "Not-Aus");
            }
            catch (Exception ex)
            {
                FuegeDiagnoseHinzu("Sicherheit", "Fehler", "PTT-Aus per CAT fehlgeschlagen: " + ex.Message);
            }
        }

        PttAktiv = false;
        AktualisiereTxWatchdog(false);
        // Clears every pending SendeAuftrag and turns ARQ automation off, so that neither the
        // queue nor ARQ has anything left to send. AktualisiereEinfachQsoLage then refreshes the
        // QSO view to the new state.
        Sendewarteschlange.Clear();
        ArqAutomatischAktiv = false;
        SendemotorStatus = "Not-Aus: Sendemotor gestoppt und Warteschlange geleert.";
        ArqStatus = "ARQ-Automatik nach Not-Aus pausiert.";
        AktualisiereEinfachQsoLage();
        FuegeDiagnoseHinzu("Sicherheit", "Not-Aus", "PTT aus, Sendewarteschlange geleert, Aktion protokolliert.");
    }

    [RelayCommand]
    private void NeuesMakro()
    {
        // Clearing the selection means the editor is no longer tied to an existing entry. A later
        // save then either adds a new macro or overwrites the one with the same name.
        AusgewaehltesMakro = null;
        MakroName = "Neues Makro";
        MakroBeschreibung = "Eigener Schnelltext";
        // The default text starts with the {rufzeichen} placeholder, which ErsetzeMakroPlatzhalter
        // resolves when the macro is inserted.
        MakroText = "{rufzeichen}: ";
        MakroStatus = "Neues Makro vorbereitet.";
    }

    [RelayCommand]
    private void SpeichereMakro()
    {
        // Only the name and the text are required. An empty description is allowed.
        if (string.IsNullOrWhiteSpace(MakroName) || string.IsNullOrWhiteSpace(MakroText))
        {
            MakroStatus = "Makro benötigt Name und Text.";
            return;
        }

        var vorlage = new MakroVorlage(MakroName.Trim(), MakroBeschreibung.Trim(), MakroText.Trim());
        var zeile = new MakroZeile(vorlage);
        // Macros are identified by their trimmed name. A non-negative index replaces that row,
        // otherwise the row is appended, so saving "CQ" twice leaves one entry.
        var vorhandenerIndex = FindeMakroIndex(vorlage.Name);
        if (vorhandenerIndex >= 0)
        {
            Makros[vorhandenerIndex] = zeile;
        }
        else
        {
            Makros.Add(zeile);
        }

        AusgewaehltesMakro = zeile;
        // The whole macro list is written each time, not only the changed entry. The status shows
        // only the file name of MakroPfad.
        _vorlagenSpeicher.SpeichereMakros(Makros.Select(makro => makro.Vorlage).ToArray());
        MakroStatus = $"Makro „{vorlage.Name}“ gespeichert: {Path.GetFileName(_vorlagenSpeicher.MakroPfad)}.";
        FuegeDiagnoseHinzu("Makro", "OK", MakroStatus);
    }

    [RelayCommand]
    private void UebernehmeMakro()
    {
        if (string.IsNullOrWhiteSpace(MakroText))
        {
            MakroStatus = "Kein Makrotext vorhanden.";
            return;
        }

        // Placeholders are resolved only in the copy placed in SendeText, so the stored macro
        // keeps them for later use.
        SendeText = ErsetzeMakroPlatzhalter(MakroText.Trim());
        MakroStatus = "Makro „" + MakroName + "“ in das Sendefeld übernommen.";
    }

    [RelayCommand]
    private void SendeMakroInWarteschlange()
    {
        // Order matters: UebernehmeMakro fills SendeText, then SendeNachricht queues it.
        // SendeNachricht runs even when UebernehmeMakro returned early, and the last line replaces
        // the status UebernehmeMakro set.
        UebernehmeMakro();
        SendeNachricht();
        MakroStatus = "Makro „" + MakroName + "“ als FB1-Chat in die Warteschlange gelegt.";
    }

    [RelayCommand]
    private void SpeichereFormularVorlage()
    {
        if (string.IsNullOrWhiteSpace(FormularName))
        {
            FormularStatus = "Formular benötigt einen Namen.";
            return;
        }

        // Forms follow the same rule as macros: the row is matched by name and replaced or
        // appended, and the row is tagged "Vorlage".
        var vorlage = ErzeugeFormularVorlageAusEditor();
        var zeile = new FormularZeile(vorlage, "Vorlage");
        var vorhandenerIndex = FindeFormularIndex(vorlage.Name);
        if (vorhandenerIndex >= 0)
        {
            Formulare[vorhandenerIndex] = zeile;
        }
        else
        {
            Formulare.Add(zeile);
        }

        AusgewaehltesFormular = zeile;
        _vorlagenSpeicher.SpeichereFormulare(Formulare.Select(formular => formular.Vorlage).ToArray());
        FormularStatus = $"Formular „{vorlage.Name}“ gespeichert: {Path.GetFileName(_vorlagenSpeicher.FormularPfad)}.";
        FuegeDiagnoseHinzu("Formular", "OK", FormularStatus);
    }

    [RelayCommand]
    private void UebernehmeFormularAlsNachricht()
    {
        // Only fills the send field. Queueing happens separately, unlike
        // BereiteFormularFuerSendung.
        SendeText = ErzeugeFormularNachricht();
        FormularStatus = "Formular „" + FormularName + "“ in das Sendefeld übernommen.";
    }

    /// <summary>
    /// Wraps the form text in a chat packet with priority Wichtig, addressed from the own callsign
    /// to the control station and stamped with the current Unix seconds.
    /// </summary>
    [RelayCommand]
    private void BereiteFormularFuerSendung()
    {
        var nachricht = ErzeugeFormularNachricht();
        // The counter is clamped into the ushort range before the cast, so 70000 is sent as 65535.
        // The queue description uses the unclamped _sequenz.
        _sequenz++;
        var paket = new FunkbrueckePaket(
            1,
            PaketTyp.Chat,
            PaketPrioritaet.Wichtig,
            (ushort)Math.Clamp(_sequenz, 0, 65535),
            EigenesRufzeichen,
            LeitstationRufzeichen,
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            true,
            nachricht);

        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        // The FB2 mode plan is derived from the encoded frame text and applied to the simplified
        // view before it is shown in the status.
        var modusplan = ErzeugeEinfachFb2ModusPlan(kodiert.RahmenText);
        AktualisiereEinfachModusPlan(modusplan);
        LetzterPaketRahmen = kodiert.RahmenText;
        // X4 prints the CRC as four hex digits, so 4779 shows as 12AB.
        PaketStatus = $"FB1-Formular Sequenz {paket.Sequenznummer}: {kodiert.RahmenText.Length} Zeichen, CRC {kodiert.Pruefsumme:X4}, Modusplan {modusplan.Definition.AnzeigeName}.";
        // Both inserts go to index 0, so the newest message and the newest queue job appear first.
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "TX", EigenesRufzeichen, LeitstationRufzeichen, "Wichtig", nachricht, "Formular in Warteschlange · " + modusplan.Definition.AnzeigeName));
        Sendewarteschlange.Insert(0, new SendeAuftrag("Formular", LeitstationRufzeichen, $"Formular {FormularName} · Sequenz {_sequenz} · {modusplan.Definition.Kurzname}", "bereit · " + modusplan.Definition.AnzeigeName, kodiert.RahmenText, true, paket.Sequenznummer));
        FormularStatus = $"Formular „{FormularName}“ als FB1-Paket mit FB2-Modusplan {modusplan.Definition.AnzeigeName} vorbereitet.";
        SendemotorStatus = $"Formularsequenz {paket.Sequenznummer} liegt sendebereit in der Warteschlange; Modusplan {modusplan.Definition.AnzeigeName}.";
        FuegeDiagnoseHinzu("Formular", "FB1", $"Formular {FormularName} als FB1-Paket kodiert: CRC {kodiert.Pruefsumme:X4}, FB2-Modusplan {modusplan.Definition.AnzeigeName}.");
    }

    [RelayCommand]
    private void BereiteTextdateiFuerSendung()
    {
        if (string.IsNullOrWhiteSpace(DateiTextEingabe))
        {
            DateiTransferStatus = "Die Textdatei ist leer.";
            return;
        }

        // The default name is used when the name field is empty. A given name is trimmed.
        var dateiName = string.IsNullOrWhiteSpace(DateiNameEingabe)
            ? "funkbruecke-text.txt"
            : DateiNameEingabe.Trim();

        // The text is sent as UTF-8 bytes, so a character such as "ä" takes two bytes.
        BereiteDateiFuerSendung(dateiName, Encoding.UTF8.GetBytes(DateiTextEingabe));
    }

    [RelayCommand]
    private void BereiteTextdateiFuerMeshSendung()
    {
        if (string.IsNullOrWhiteSpace(DateiTextEingabe))
        {
            DateiTransferStatus = "Die Textdatei ist leer.";
            return;
        }

        var dateiName = string.IsNullOrWhiteSpace(DateiNameEingabe)
            ? "funkbruecke-mesh-text.txt"
            : DateiNameEingabe.Trim();

        BereiteDateiFuerMeshSendung(dateiName, Encoding.UTF8.GetBytes(DateiTextEingabe));
    }

    [RelayCommand]
    private void LadeDateiAusPfad()
    {
        try
        {
            // The checks run in this order: a path is entered, the file exists, then
            // PruefeDateiAusPfadSendbar. The last check sets no status here, so its own reporting
            // is what the user sees.
            if (string.IsNullOrWhiteSpace(DateiPfadEingabe))
            {
                DateiTransferStatus = "Bitte einen Dateipfad eintragen.";
                return;
            }

            var dateiPfad = DateiPfadEingabe.Trim();
            if (!File.Exists(dateiPfad))
            {
                DateiTransferStatus = "Datei nicht gefunden: " + dateiPfad;
                return;
            }

            if (!PruefeDateiAusPfadSendbar(dateiPfad, "Datei-TX"))
            {
                return;
            }

            // The whole file is read into memory before it is split into chunks.
            var bytes = File.ReadAllBytes(dateiPfad);
            DateiNameEingabe = Path.GetFileName(dateiPfad);
            // A preview is shown only up to 4096 bytes. Larger files replace the text field with a
            // size note, while the real bytes are still passed on for sending.
            DateiTextEingabe = bytes.Length <= 4096
                ? Encoding.UTF8.GetString(bytes)
                : $"Datei geladen: {bytes.Length} Byte. Inhalt ist zu groß für die Textvorschau.";
            BereiteDateiFuerSendung(DateiNameEingabe, bytes);
        }
        catch (Exception ex)
        {
            DateiTransferStatus = "Datei konnte nicht geladen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Datei-TX", "Fehler", ex.Message);
        }
    }

    /// <summary>
    /// Mesh counterpart of LadeDateiAusPfad. It differs only in the label given to the send check,
    /// the error text and the preparation method it calls.
    /// </summary>
    [RelayCommand]
    private void LadeDateiAusPfadFuerMesh()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(DateiPfadEingabe))
            {
                DateiTransferStatus = "Bitte einen Dateipfad eintragen.";
                return;
            }

            var dateiPfad = DateiPfadEingabe.Trim();
            if (!File.Exists(dateiPfad))
            {
                DateiTransferStatus = "Datei nicht gefunden: " + dateiPfad;
                return;
            }

            if (!PruefeDateiAusPfadSendbar(dateiPfad, "Mesh-Datei-TX"))
            {
                return;
            }

            var bytes = File.ReadAllBytes(dateiPfad);
            DateiNameEingabe = Path.GetFileName(dateiPfad);
            DateiTextEingabe = bytes.Length <= 4096
                ? Encoding.UTF8.GetString(bytes)
                : $"Datei geladen: {bytes.Length} Byte. Inhalt ist zu groß für die Textvorschau.";
            BereiteDateiFuerMeshSendung(DateiNameEingabe, bytes);
        }
        catch (Exception ex)
        {
            DateiTransferStatus = "Datei konnte nicht für Mesh geladen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Mesh-Datei-TX", "Fehler", ex.Message);
        }
    }

    [RelayCommand]
    private void SimuliereDateiEmpfang()
    {
        // The fixed text includes umlauts, so decoding the received chunks exercises multi-byte
        // UTF-8.
        var bytes = Encoding.UTF8.GetBytes("Empfangene FunkBrücke-Datei mit äöüß und mehreren Chunks.");
        // The configured chunk size is first normalized by DateiTransferCodec.
        var chunks = DateiTransferCodec.ErzeugeChunks("rx-lagebericht.txt", bytes, DateiTransferCodec.NormalisiereChunkGroesse(DateiChunkGroesse));
        foreach (var chunk in chunks)
        {
            // _rxSequenz counts received packets separately from the TX counter _sequenz and goes
            // up once per chunk.
            _rxSequenz++;
            var paket = new FunkbrueckePaket(
                1,
                PaketTyp.DateiChunk,
                PaketPrioritaet.Wichtig,
                (ushort)Math.Clamp(_rxSequenz, 0, 65535),
                "DL1ABC",
                EigenesRufzeichen,
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                true,
                DateiTransferCodec.KodiereNutzlast(chunk));
            var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
            // Each frame is written to the receive input field and passed to
            // VerarbeiteEmpfangenesPaket as if it had been received. The field ends up showing the
            // last chunk's frame.
            EmpfangsRahmenEingabe = kodiert.RahmenText;
            VerarbeiteEmpfangenesPaket(paket, kodiert.RahmenText);
        }

        DateiTransferStatus = $"Datei-RX simuliert: {chunks.Count} Chunk(s) verarbeitet.";
    }

    [RelayCommand]
    private void SimuliereDateiEmpfangMitLuecke()
    {
        var bytes = Encoding.UTF8.GetBytes("Empfangene FunkBrücke-Datei mit absichtlich fehlendem Chunk für NACK und Wiederaufnahme.");
        // The fixed size of 24 splits the text into several chunks, so a gap is possible.
        var chunks = DateiTransferCodec.ErzeugeChunks("rx-luecke.txt", bytes, 24);
        // The second chunk, index 1, is left out. If there is only one chunk, index 0 is skipped
        // and nothing is processed.
        var fehlenderIndex = Math.Min(1, chunks.Count - 1);
        foreach (var chunk in chunks.Where(chunk => chunk.ChunkIndex != fehlenderIndex))
        {
            _rxSequenz++;
            var paket = new FunkbrueckePaket(
                1,
                PaketTyp.DateiChunk,
                PaketPrioritaet.Wichtig,
                (ushort)Math.Clamp(_rxSequenz, 0, 65535),
                "DL1ABC",
                EigenesRufzeichen,
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                true,
                DateiTransferCodec.KodiereNutzlast(chunk));
            var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
            EmpfangsRahmenEingabe = kodiert.RahmenText;
            VerarbeiteEmpfangenesPaket(paket, kodiert.RahmenText);
        }

        // The chunk number is shown 1-based, so index 1 appears as "Chunk 2".
        DateiTransferStatus = $"Datei-RX mit Lücke simuliert: Chunk {fehlenderIndex + 1} fehlt.";
    }

    [RelayCommand]
    private void SimuliereMeshDateiEmpfangMitLuecke()
    {
        // One timestamp is used for all chunks, so they share the same creation time and validity
        // window.
        var zeitpunkt = DateTimeOffset.UtcNow;
        var bytes = Encoding.UTF8.GetBytes("Mesh-Datei über mehrere Stationen mit absichtlich fehlendem Chunk für NACK und Resume.");
        var chunks = DateiTransferCodec.ErzeugeChunks("mesh-rx-luecke.txt", bytes, 28);
        var fehlenderIndex = Math.Min(1, chunks.Count - 1);

        foreach (var chunk in chunks.Where(chunk => chunk.ChunkIndex != fehlenderIndex))
        {
            // The packet ID takes the first eight characters of DateiId in upper case and a
            // three-digit 1-based chunk number, so index 4 becomes "005".
            var paketId = $"M-DL1ABC-DATEI-{chunk.DateiId[..8].ToUpperInvariant()}-{chunk.ChunkIndex + 1:D3}";
            // The hop limit is MeshMaximaleHopsAktuell minus 2, but at least 1: 7 gives 5, and 2
            // gives 1. Each chunk is normalized and then delivered through
            // SimuliereMeshWeiterleitungEmpfang.
            var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
                EigenesRufzeichen,
                "DL1ABC",
                ["DL1ABC", "DK5XYZ"],
                Math.Max(1, MeshMaximaleHopsAktuell - 2),
                DateiTransferCodec.KodiereNutzlast(chunk),
                paketId,
                zeitpunkt.ToUnixTimeSeconds(),
                MeshWeiterleitungGueltigSekunden,
                "DateiChunk"), zeitpunkt);

            SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DK5XYZ", EigenesRufzeichen, PaketPrioritaet.Wichtig);
        }

        // The count minus one holds because exactly one chunk index is skipped above.
        DateiTransferStatus = $"Mesh-Datei-RX mit Lücke simuliert: {chunks.Count - 1}/{chunks.Count} Chunk(s) über Mesh verarbeitet, Chunk {fehlenderIndex + 1} fehlt.";
        MeshStatus = DateiTransferStatus;
        FuegePaketMonitorHinzu("RX", "-", "Mesh-Datei", DateiTransferStatus);
        FuegeDiagnoseHinzu("Mesh-Datei-RX", "Simulation", DateiTransferStatus);
    }

    /// <summary>
    /// Simulates a restart. It prepares a mesh file, drops all in-memory transfer state, reloads
    /// the send buffer and the outbox with the startup loaders, and then checks whether the file
    /// can be resumed from the reloaded state alone.
    /// </summary>
    [RelayCommand]
    private void SimuliereMeshDateiNeustartResume()
    {
        var dateiName = "mesh-resume-neustart.txt";
        var bytes = Encoding.UTF8.GetBytes("Mesh-Datei für simulierten Neustart: Sendepuffer, Ausgangskorb und Resume müssen gemeinsam wieder bereitstehen.");
        var chunks = BereiteDateiFuerMeshSendung(dateiName, bytes);
        // Null or an empty list means the preparation produced nothing, so there is nothing to
        // simulate.
        if (chunks is null || chunks.Count == 0)
        {
            return;
        }

        var dateiId = chunks[0].DateiId;
        // The file's packet IDs are collected and its queue entries removed before the mesh
        // collections are cleared.
        var paketIdsDerDatei = FindeMeshDateiPaketIds(dateiId);
        EntferneSendewarteschlangenEintraegeFuerPakete(paketIdsDerDatei);
        _dateiSendePuffer.Clear();
        _dateiTxGesendeteChunks.Clear();
        _meshDateiPakete.Clear();
        _meshAusgangskorbEintraege.Clear();
        DateiTransfers.Clear();
        // The duplicate memory is rebuilt with its minutes clamped to 5..240, so 1 becomes 5 and
        // 300 becomes 240.
        _meshPaketMerker = new MeshPaketMerker(TimeSpan.FromMinutes(Math.Clamp(MeshDuplikatMerkerMinuten, 5, 240)), 600);
        LadeDateiSendePufferBeimStart();
        LadeMeshAusgangskorbBeimStart();

        // After the reload, the file must appear in the send buffer again under the same DateiId,
        // otherwise the simulation fails.
        if (!_dateiSendePuffer.TryGetValue(dateiId, out var gepufferteChunks))
        {
            DateiTransferStatus = "Neustart-/Resume-Simulation fehlgeschlagen: " + dateiName + " wurde nicht aus dem Sendepuffer geladen.";
            MeshStatus = DateiTransferStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-Resume", "Fehler", DateiTransferStatus);
            return;
        }

        var pruefung = DateiMeshTransferCodec.PruefeResumeBereitschaft(dateiId, gepufferteChunks, _meshAusgangskorbEintraege);
        if (!pruefung.ResumeMoeglich)
        {
            DateiTransferStatus = "Neustart-/Resume-Simulation fehlgeschlagen: " + pruefung.Meldung;
            MeshStatus = DateiTransferStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-Resume", "Fehler", DateiTransferStatus);
            return;
        }

        // The target comes from the outbox first, then from the trimmed, upper-cased
        // MeshZielRufzeichen, and finally from the control station's callsign.
        var zielRufzeichen = FindeMeshDateiZielAusAusgangskorb(dateiId)
            ?? (string.IsNullOrWhiteSpace(MeshZielRufzeichen)
                ? LeitstationRufzeichen
                : MeshZielRufzeichen.Trim().ToUpperInvariant());
        // The first open chunk index is re-requested. If no chunk is open, chunk 0 is prepared
        // again.
        var fehlenderChunk0 = pruefung.OffeneChunkIndizes.Count > 0
            ? pruefung.OffeneChunkIndizes[0]
            : 0;
        var anforderung = new DateiChunkAnforderung(dateiId, pruefung.Dateiname, [fehlenderChunk0]);
        BereiteDateiChunksZurMeshWiederholung(anforderung, zielRufzeichen);

        DateiTransferStatus = $"Neustart-/Resume-Simulation erfolgreich: {pruefung.Meldung} Chunk {fehlenderChunk0 + 1} wurde nach dem Reload erneut vorbereitet.";
        MeshStatus = DateiTransferStatus;
        FuegePaketMonitorHinzu("TX", "-", "Mesh-Datei-Resume", DateiTransferStatus);
        FuegeDiagnoseHinzu("Mesh-Datei-Resume", "Simulation", DateiTransferStatus);
    }

    [RelayCommand]
    private void AktualisiereDateiSendePufferListe()
    {
        // Reloads the persisted send buffer and outbox, the same way as at startup.
        LadeDateiSendePufferBeimStart();
        LadeMeshAusgangskorbBeimStart();
        DateiTransferStatus = DateiSendePufferStatus;
    }

    [RelayCommand]
    private void PruefeAusgewaehltenDateiSendePuffer()
    {
        var eintrag = AusgewaehlterDateiSendePuffer;
        // Needs a selected entry whose DateiId is still in the in-memory send buffer. Otherwise it
        // only asks the user to choose one.
        if (eintrag is null || !_dateiSendePuffer.TryGetValue(eintrag.DateiId, out var chunks))
        {
            DateiSendePufferStatus = "Bitte zuerst einen Datei-Sendepuffer auswählen.";
            DateiTransferStatus = DateiSendePufferStatus;
            return;
        }

        // The resume check compares the buffered chunks with the current outbox entries. A
        // negative result is logged only as a note, not as an error.
        var pruefung = DateiMeshTransferCodec.PruefeResumeBereitschaft(eintrag.DateiId, chunks, _meshAusgangskorbEintraege);
        AktualisiereDateiSendePufferAnzeige();
        DateiSendePufferStatus = pruefung.Meldung;
        DateiTransferStatus = DateiSendePufferStatus;
        FuegeDiagnoseHinzu("Datei-Puffer", pruefung.ResumeMoeglich ? "OK" : "Hinweis", DateiSendePufferStatus);
    }
}
