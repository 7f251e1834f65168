/*
 * Command handlers behind the main window's file send buffer and mesh file work, detail and
 * diagnosis views. Each [RelayCommand] method reads the current selection from view-model
 * properties, returns early with a status text if nothing is selected, then refreshes views and
 * writes its outcome to a specific status property and to DateiTransferStatus, often also to the
 * diagnosis log. Resume and NACK requests both become DateiChunkAnforderung objects: resume uses
 * the buffered chunks keyed by DateiId, and the NACK uses the last incomplete receive result.
 * Several commands call one another, so the selected work row, selected send buffer and chunk
 * selection text must be set before the command that reads them runs.
 */
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Picks the mesh or direct path by whether the mesh outbox still holds a target for this file;
    /// a non-blank target means mesh, otherwise the chunks go to the Leitstation call sign. The
    /// buffer entry must hold at least one chunk, because the total chunk count is read from
    /// chunks[0] on both paths.
    /// </summary>
    [RelayCommand]
    private void BereiteAusgewaehltenDateiSendePufferZurWiederaufnahme()
    {
        var puffer = AusgewaehlterDateiSendePuffer;
        // The selected row and the dictionary must agree: a selected buffer whose DateiId is no
        // longer a key is treated like no selection.
        if (puffer is null || !_dateiSendePuffer.TryGetValue(puffer.DateiId, out var chunks))
        {
            DateiSendePufferStatus = "Bitte zuerst einen Datei-Sendepuffer auswählen.";
            DateiTransferStatus = DateiSendePufferStatus;
            return;
        }

        var meshBestimmung = FindeMeshDateiZielAusAusgangskorb(puffer.DateiId);
        if (!string.IsNullOrWhiteSpace(meshBestimmung))
        {
            // The resume check runs only on the mesh path, comparing the buffered chunks with the
            // mesh outbox entries; a negative result stops here with the check's message.
            var resumePruefung = DateiMeshTransferCodec.PruefeResumeBereitschaft(
                puffer.DateiId,
                chunks,
                _meshAusgangskorbEintraege);
            if (!resumePruefung.ResumeMoeglich)
            {
                DateiSendePufferStatus = resumePruefung.Meldung;
                DateiTransferStatus = DateiSendePufferStatus;
                FuegeDiagnoseHinzu("Datei-Puffer", "Hinweis", DateiSendePufferStatus);
                return;
            }

            // When the check reports no open chunks, every buffered chunk index is offered
            // instead, sorted ascending; buffered indices 3, 1, 2 become [1, 2, 3].
            var chunksFuerWiederaufnahme = resumePruefung.OffeneChunkIndizes.Count > 0
                ? resumePruefung.OffeneChunkIndizes
                : chunks.Select(chunk => chunk.ChunkIndex).Order().ToArray();
            // The operator's chunk selection text is narrowed against the candidate indices and
            // the file's total chunk count; an invalid selection ends the command with the codec's
            // message and nothing is queued.
            var meshAuswahl = DateiMeshTransferCodec.WaehleChunksFuerWiederaufnahme(
                DateiSendePufferChunkAuswahl,
                chunksFuerWiederaufnahme,
                chunks[0].ChunkAnzahl);
            if (!meshAuswahl.IstGueltig)
            {
                DateiSendePufferStatus = meshAuswahl.Meldung;
                DateiTransferStatus = DateiSendePufferStatus;
                FuegeDiagnoseHinzu("Datei-Puffer", "Hinweis", DateiSendePufferStatus);
                return;
            }

            var meshAnforderung = new DateiChunkAnforderung(puffer.DateiId, puffer.Dateiname, meshAuswahl.ChunkIndizes);
            BereiteDateiChunksZurMeshWiederholung(meshAnforderung, meshBestimmung);
            // The buffer display is refreshed after queuing so the list shows the state left by
            // the preparation call.
            AktualisiereDateiSendePufferAnzeige();
            DateiSendePufferStatus = $"Mesh-Wiederaufnahme aus Sendepuffer vorbereitet: {puffer.Dateiname}, Chunk(s) {FormatiereChunkListe(meshAuswahl.ChunkIndizes)}.";
            DateiTransferStatus = DateiSendePufferStatus;
            return;
        }

        // The direct path skips the outbox check and always offers all buffered chunk indices in
        // ascending order.
        var chunksFuerDirekteWiederaufnahme = chunks.Select(chunk => chunk.ChunkIndex).Order().ToArray();
        var auswahl = DateiMeshTransferCodec.WaehleChunksFuerWiederaufnahme(
            DateiSendePufferChunkAuswahl,
            chunksFuerDirekteWiederaufnahme,
            chunks[0].ChunkAnzahl);
        if (!auswahl.IstGueltig)
        {
            DateiSendePufferStatus = auswahl.Meldung;
            DateiTransferStatus = DateiSendePufferStatus;
            FuegeDiagnoseHinzu("Datei-Puffer", "Hinweis", DateiSendePufferStatus);
            return;
        }

        var anforderung = new DateiChunkAnforderung(puffer.DateiId, puffer.Dateiname, auswahl.ChunkIndizes);
        BereiteDateiChunksZurWiederholung(anforderung, LeitstationRufzeichen);
        AktualisiereDateiSendePufferAnzeige();
        DateiSendePufferStatus = $"Direkte Wiederaufnahme aus Sendepuffer vorbereitet: {puffer.Dateiname}, Chunk(s) {FormatiereChunkListe(auswahl.ChunkIndizes)} zur Leitstation.";
        DateiTransferStatus = DateiSendePufferStatus;
    }

    /// <summary>
    /// Deleting needs two steps: a selected buffer and the separate deletion release flag, which is
    /// cleared again after each successful delete.
    /// </summary>
    [RelayCommand]
    private void LoescheAusgewaehltenDateiSendePuffer()
    {
        var puffer = AusgewaehlterDateiSendePuffer;
        if (puffer is null)
        {
            DateiSendePufferStatus = "Bitte zuerst einen Datei-Sendepuffer auswählen.";
            DateiTransferStatus = DateiSendePufferStatus;
            return;
        }

        if (!DateiSendePufferLoeschenFreigegeben)
        {
            DateiSendePufferStatus = $"Löschen gesperrt: Bitte die Löschfreigabe für {puffer.Dateiname} aktivieren.";
            DateiTransferStatus = DateiSendePufferStatus;
            FuegeDiagnoseHinzu("Datei-Puffer", "Hinweis", DateiSendePufferStatus);
            return;
        }

        // Only when the buffer entry really existed are the sent-chunk record and the mesh return
        // route for the same DateiId dropped; if it was already gone, the display is refreshed so
        // the stale row disappears.
        if (!_dateiSendePuffer.Remove(puffer.DateiId))
        {
            DateiSendePufferStatus = $"Datei-Sendepuffer nicht gefunden: {puffer.Dateiname}.";
            DateiTransferStatus = DateiSendePufferStatus;
            AktualisiereDateiSendePufferAnzeige();
            return;
        }

        _dateiTxGesendeteChunks.Remove(puffer.DateiId);
        _dateiMeshRueckwege.Remove(puffer.DateiId);
        AusgewaehlterDateiSendePuffer = null;
        // Resetting the release means the next delete must be enabled again, even for another
        // buffer.
        DateiSendePufferLoeschenFreigegeben = false;
        // The shortened buffer set is persisted before the status is set, passing the success text
        // to the save call.
        SpeichereDateiSendePufferSicher($"Datei-Sendepuffer gelöscht: {puffer.Dateiname}.");
        DateiSendePufferStatus = $"Datei-Sendepuffer gelöscht: {puffer.Dateiname}.";
        DateiTransferStatus = DateiSendePufferStatus;
    }

    /// <summary>
    /// Manual refresh; the work list's own status text is mirrored into the general transfer
    /// status.
    /// </summary>
    [RelayCommand]
    private void AktualisiereMeshDateiArbeitslisteManuell()
    {
        AktualisiereMeshDateiArbeitsliste();
        DateiTransferStatus = MeshDateiArbeitsStatus;
    }

    [RelayCommand]
    private void PruefeAusgewaehlteMeshDateiArbeitszeile()
    {
        // The list is rebuilt before the selection is read so that the row's Meldung reflects
        // current data.
        AktualisiereMeshDateiArbeitsliste();
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiArbeitsStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiArbeitsStatus;
            return;
        }

        AktualisiereMeshDateiDiagnose(zeile.DateiId);
        MeshDateiArbeitsStatus = zeile.Meldung;
        DateiTransferStatus = MeshDateiArbeitsStatus;
        FuegeDiagnoseHinzu("Mesh-Datei", "Status", MeshDateiArbeitsStatus);
    }

    /// <summary>
    /// Unlike the work-row check, this does not rebuild the work list; it only recomputes the
    /// diagnosis for the selected file.
    /// </summary>
    [RelayCommand]
    private void PruefeAusgewaehlteMeshDateiDiagnose()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            // With no selection the action and simulation fields are reset to their placeholder
            // labels so no stale recommendation stays visible.
            MeshDateiDiagnoseStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            MeshDateiDiagnoseAktion = "Diagnose-Aktion";
            MeshDateiDiagnoseSimulation = "Diagnose-Simulation";
            DateiTransferStatus = MeshDateiDiagnoseStatus;
            return;
        }

        AktualisiereMeshDateiDiagnose(zeile.DateiId);
        DateiTransferStatus = MeshDateiDiagnoseStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Status", MeshDateiDiagnoseStatus);
    }

    [RelayCommand]
    private void SynchronisiereAusgewaehlteMeshDatei()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiVerbundStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiVerbundStatus;
            return;
        }

        AktualisiereMeshDateiDetails(zeile.DateiId);
        // Details are refreshed before the link status so that the link status, with selection
        // sync enabled, works on this file's current detail rows.
        AktualisiereMeshDateiVerbundstatus(zeile.DateiId, auswahlSynchronisieren: true);
        DateiTransferStatus = MeshDateiVerbundStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-Verbund", "Abgleich", MeshDateiVerbundStatus);
    }

    [RelayCommand]
    private void SpringeZurEmpfohlenenMeshDateiDetailzeile()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiDetailStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        AktualisiereMeshDateiDetails(zeile.DateiId);
        AktualisiereMeshDateiVerbundstatus(zeile.DateiId, auswahlSynchronisieren: true);
        // The balance is read only after both refresh calls, so it reflects the state they leave
        // behind; null means no recommendation can be followed.
        var bilanz = _letzteMeshDateiVerbundBilanz;
        if (bilanz is null)
        {
            MeshDateiDetailStatus = "Keine Verbundbilanz für die Detailauswahl vorhanden.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        var empfohleneDetail = FindeEmpfohleneMeshDateiDetailzeile(bilanz);
        if (empfohleneDetail is null)
        {
            MeshDateiDetailStatus = $"Keine passende Detailzeile für Empfehlung „{bilanz.EmpfohleneAktion}“ gefunden.";
            DateiTransferStatus = MeshDateiDetailStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-Verbund", "Hinweis", MeshDateiDetailStatus);
            return;
        }

        AusgewaehlteMeshDateiDetailZeile = empfohleneDetail;
        // A detail row's chunk selection is copied into the send buffer selection only when it
        // holds real text; "-" marks a row without chunks.
        if (!string.IsNullOrWhiteSpace(empfohleneDetail.ChunkAuswahl) && empfohleneDetail.ChunkAuswahl != "-")
        {
            DateiSendePufferChunkAuswahl = empfohleneDetail.ChunkAuswahl;
        }

        MeshDateiDetailStatus = $"Empfehlung geöffnet: {empfohleneDetail.Typ} {empfohleneDetail.Chunk}, Aktion: {empfohleneDetail.Aktion}.";
        DateiTransferStatus = MeshDateiDetailStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-Verbund", "Detail", MeshDateiDetailStatus);
    }

    [RelayCommand]
    private void UebernehmeMeshDateiProblemChunks()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiDetailStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        AktualisiereMeshDateiDetails(zeile.DateiId);
        var problemzeilen = MeshDateiDetails
            .Where(IstMeshDateiProblemDetail)
            .ToArray();
        // Chunk indices from every problem row are combined, duplicates removed and sorted; rows
        // yielding {4, 3} and {4, 6} give [3, 4, 6].
        var problemChunks = problemzeilen
            .SelectMany(detail => LeseBedienChunkIndizes(detail.ChunkAuswahl))
            .Distinct()
            .Order()
            .ToArray();

        if (problemChunks.Length == 0)
        {
            MeshDateiDetailStatus = $"Keine Problemchunks für {zeile.Dateiname} gefunden.";
            DateiTransferStatus = MeshDateiDetailStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-Verbund", "Hinweis", MeshDateiDetailStatus);
            return;
        }

        // The combined indices are formatted back into operator selection text, ready for a later
        // NACK or resume to read.
        DateiSendePufferChunkAuswahl = DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(problemChunks);
        AusgewaehlteMeshDateiDetailZeile = problemzeilen.FirstOrDefault();
        // The matching send buffer is selected by case-insensitive DateiId; if the file has no
        // buffer the selection becomes null.
        AusgewaehlterDateiSendePuffer = DateiSendePuffer.FirstOrDefault(puffer => puffer.DateiId.Equals(zeile.DateiId, StringComparison.OrdinalIgnoreCase));
        MeshDateiDetailStatus = $"Problemchunks übernommen: {DateiSendePufferChunkAuswahl} für {zeile.Dateiname}.";
        DateiTransferStatus = $"{MeshDateiDetailStatus} Danach NACK oder Resume vorbereiten.";
        FuegeDiagnoseHinzu("Mesh-Datei-Verbund", "Chunks", DateiTransferStatus);
    }

    [RelayCommand]
    private void FuehreAusgewaehlteMeshDateiDiagnoseAktionAus()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiDiagnoseStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            MeshDateiDiagnoseAktion = "Diagnose-Aktion";
            MeshDateiDiagnoseSimulation = "Diagnose-Simulation";
            DateiTransferStatus = MeshDateiDiagnoseStatus;
            return;
        }

        AktualisiereMeshDateiDiagnose(zeile.DateiId);
        // With no diagnosis the action falls back to "Status prüfen". The switch compares exact,
        // case-sensitive labels; any unknown label ends in a plain diagnosis check.
        var aktion = _letzteMeshDateiDiagnose?.Aktion ?? "Status prüfen";
        switch (aktion)
        {
            case "NACK vorbereiten":
                BereiteNackFuerAusgewaehlteMeshDateiArbeitszeile();
                return;
            case "Resume vorbereiten":
                BereiteResumeFuerAusgewaehlteMeshDateiArbeitszeile();
                return;
            // Outbox repetitions are checked first, then the outbox and work list are redrawn so
            // they show the result of that check.
            case "Ausgangskorb prüfen":
                PruefeMeshAusgangskorbWiederholungen();
                AktualisiereMeshAusgangskorbAnzeige();
                AktualisiereMeshDateiArbeitsliste();
                DateiTransferStatus = "Mesh-Ausgangskorb anhand der Diagnose geprüft.";
                FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Aktion", DateiTransferStatus);
                return;
            case "Ausgangskorb laden":
                LadeMeshAusgangskorbBeimStart();
                DateiTransferStatus = MeshAusgangskorbStatus;
                FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Aktion", DateiTransferStatus);
                return;
            case "Sendepuffer prüfen":
                AktualisiereDateiSendePufferListe();
                DateiTransferStatus = DateiSendePufferStatus;
                FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Aktion", DateiTransferStatus);
                return;
            // After the simulated status receipt both the list and this file's diagnosis are
            // recomputed, because the simulation can change what they show.
            case "Mesh-Status simulieren":
                SimuliereMeshStatusEmpfang();
                AktualisiereMeshDateiArbeitsliste();
                AktualisiereMeshDateiDiagnose(zeile.DateiId);
                DateiTransferStatus = "Mesh-Statussimulation für die Diagnose ausgeführt.";
                FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Aktion", DateiTransferStatus);
                return;
            case "Status prüfen":
                PruefeAusgewaehlteMeshDateiArbeitszeile();
                return;
            default:
                PruefeAusgewaehlteMeshDateiDiagnose();
                return;
        }
    }

    [RelayCommand]
    private void SimuliereAusgewaehlteMeshDateiDiagnose()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiDiagnoseStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            MeshDateiDiagnoseAktion = "Diagnose-Aktion";
            MeshDateiDiagnoseSimulation = "Diagnose-Simulation";
            DateiTransferStatus = MeshDateiDiagnoseStatus;
            return;
        }

        AktualisiereMeshDateiDiagnose(zeile.DateiId);
        // With no diagnosis the label is "Keine", which reaches the default branch: only a hint is
        // written and the work list is not refreshed.
        var simulation = _letzteMeshDateiDiagnose?.Simulation ?? "Keine";
        switch (simulation)
        {
            case "TTL simulieren":
                SimuliereMeshTtlAblauf();
                break;
            case "Route simulieren":
                SimuliereMeshFehlendeRoute();
                break;
            case "ACK simulieren":
                SimuliereMeshAckEmpfang();
                break;
            case "Fehler simulieren":
                SimuliereMeshFehlerEmpfang();
                break;
            case "RX-Lücke simulieren":
                SimuliereMeshDateiEmpfangMitLuecke();
                break;
            case "Mesh-Neustart simulieren":
                SimuliereMeshDateiNeustartResume();
                break;
            default:
                MeshDateiDiagnoseStatus = "Für diese Diagnose ist keine Simulation vorgesehen.";
                DateiTransferStatus = MeshDateiDiagnoseStatus;
                FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Simulation", DateiTransferStatus);
                return;
        }

        // Runs only after a simulation branch broke out of the switch; the default branch returned
        // earlier.
        AktualisiereMeshDateiArbeitsliste();
        DateiTransferStatus = $"Diagnose-Simulation ausgeführt: {simulation}.";
        FuegeDiagnoseHinzu("Mesh-Datei-Diagnose", "Simulation", DateiTransferStatus);
    }

    [RelayCommand]
    private void BereiteNackFuerAusgewaehlteMeshDateiArbeitszeile()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiArbeitsStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiArbeitsStatus;
            return;
        }

        // An NACK is offered only when the last incomplete receive result belongs to the selected
        // file, compared case-insensitively; a gap of another file is not used.
        if (_letztesUnvollstaendigesDateiErgebnis is null
            || !_letztesUnvollstaendigesDateiErgebnis.DateiId.Equals(zeile.DateiId, StringComparison.OrdinalIgnoreCase))
        {
            MeshDateiArbeitsStatus = $"Für {zeile.Dateiname} gibt es aktuell keine lokale RX-Lücke für ein NACK.";
            DateiTransferStatus = MeshDateiArbeitsStatus;
            FuegeDiagnoseHinzu("Mesh-Datei", "Hinweis", MeshDateiArbeitsStatus);
            return;
        }

        // The actual NACK is built from the stored receive result, not from the work row; the list
        // is refreshed afterwards to show the queued request.
        BereiteDateiNackFuerFehlendeChunks();
        AktualisiereMeshDateiArbeitsliste();
    }

    [RelayCommand]
    private void BereiteResumeFuerAusgewaehlteMeshDateiArbeitszeile()
    {
        var zeile = AusgewaehlteMeshDateiArbeitsZeile;
        if (zeile is null)
        {
            MeshDateiArbeitsStatus = "Bitte zuerst eine Mesh-Datei-Arbeitszeile auswählen.";
            DateiTransferStatus = MeshDateiArbeitsStatus;
            return;
        }

        // Resume needs a local send buffer keyed by this DateiId; without one nothing can be
        // resent.
        if (!_dateiSendePuffer.ContainsKey(zeile.DateiId))
        {
            MeshDateiArbeitsStatus = $"Für {zeile.Dateiname} gibt es keinen lokalen Sendepuffer für Resume.";
            DateiTransferStatus = MeshDateiArbeitsStatus;
            FuegeDiagnoseHinzu("Mesh-Datei", "Hinweis", MeshDateiArbeitsStatus);
            return;
        }

        // The buffer display is refreshed before searching DateiSendePuffer so the entry is
        // present; the resume command then reads that selection and the current chunk selection
        // text.
        AktualisiereDateiSendePufferAnzeige();
        AusgewaehlterDateiSendePuffer = DateiSendePuffer.FirstOrDefault(puffer => puffer.DateiId.Equals(zeile.DateiId, StringComparison.OrdinalIgnoreCase));
        BereiteAusgewaehltenDateiSendePufferZurWiederaufnahme();
        AktualisiereMeshDateiArbeitsliste();
    }

    [RelayCommand]
    private void PruefeAusgewaehlteMeshDateiDetailzeile()
    {
        var detailzeile = AusgewaehlteMeshDateiDetailZeile;
        if (detailzeile is null)
        {
            MeshDateiDetailStatus = "Bitte zuerst eine Mesh-Datei-Detailzeile auswählen.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        // Builds one readable line from the detail row's fields; the row's type is also used as
        // the diagnosis log category.
        MeshDateiDetailStatus = $"Detail {detailzeile.Typ} {detailzeile.Chunk}: Status {detailzeile.Status}, Paket {detailzeile.PaketId}, nächster Hop {detailzeile.NaechsterHop}. {detailzeile.Meldung}";
        DateiTransferStatus = MeshDateiDetailStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-Detail", detailzeile.Typ, MeshDateiDetailStatus);
    }

    [RelayCommand]
    private void UebernehmeAusgewaehlteMeshDateiDetailauswahl()
    {
        var detailzeile = AusgewaehlteMeshDateiDetailZeile;
        if (detailzeile is null)
        {
            MeshDateiDetailStatus = "Bitte zuerst eine Mesh-Datei-Detailzeile auswählen.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        // Empty text or the "-" marker means the row offers nothing to copy, so the current chunk
        // selection is kept.
        if (string.IsNullOrWhiteSpace(detailzeile.ChunkAuswahl) || detailzeile.ChunkAuswahl == "-")
        {
            MeshDateiDetailStatus = $"Für {detailzeile.Typ} {detailzeile.Chunk} gibt es keine übernehmbare Chunkauswahl.";
            DateiTransferStatus = MeshDateiDetailStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-Detail", "Hinweis", MeshDateiDetailStatus);
            return;
        }

        DateiSendePufferChunkAuswahl = detailzeile.ChunkAuswahl;
        AktualisiereDateiSendePufferAnzeige();
        // The display is refreshed before selecting the buffer with the same DateiId, so a later
        // resume acts on this file.
        AusgewaehlterDateiSendePuffer = DateiSendePuffer.FirstOrDefault(puffer => puffer.DateiId.Equals(detailzeile.DateiId, StringComparison.OrdinalIgnoreCase));
        MeshDateiDetailStatus = $"Chunkauswahl {detailzeile.ChunkAuswahl} für {detailzeile.Dateiname} übernommen.";
        DateiTransferStatus = MeshDateiDetailStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-Detail", "Auswahl", MeshDateiDetailStatus);
    }

    [RelayCommand]
    private void BereiteAktionFuerAusgewaehlteMeshDateiDetailzeile()
    {
        var detailzeile = AusgewaehlteMeshDateiDetailZeile;
        if (detailzeile is null)
        {
            MeshDateiDetailStatus = "Bitte zuerst eine Mesh-Datei-Detailzeile auswählen.";
            DateiTransferStatus = MeshDateiDetailStatus;
            return;
        }

        // The matching work row is selected first because the NACK and resume commands read
        // AusgewaehlteMeshDateiArbeitsZeile; if none matches, the previous selection stays.
        var arbeitszeile = MeshDateiArbeitsliste.FirstOrDefault(eintrag => eintrag.DateiId.Equals(detailzeile.DateiId, StringComparison.OrdinalIgnoreCase));
        if (arbeitszeile is not null)
        {
            AusgewaehlteMeshDateiArbeitsZeile = arbeitszeile;
        }

        // Actions are compared case-insensitively here; any action other than NACK or resume only
        // shows the detail row's status.
        if (detailzeile.Aktion.Equals("NACK vorbereiten", StringComparison.OrdinalIgnoreCase))
        {
            BereiteNackFuerAusgewaehlteMeshDateiArbeitszeile();
            return;
        }

        if (detailzeile.Aktion.Equals("Resume vorbereiten", StringComparison.OrdinalIgnoreCase))
        {
            // The row's chunk selection must be in place before resume runs, since the resume
            // command narrows its chunks by DateiSendePufferChunkAuswahl.
            if (!string.IsNullOrWhiteSpace(detailzeile.ChunkAuswahl) && detailzeile.ChunkAuswahl != "-")
            {
                DateiSendePufferChunkAuswahl = detailzeile.ChunkAuswahl;
            }

            BereiteResumeFuerAusgewaehlteMeshDateiArbeitszeile();
            return;
        }

        PruefeAusgewaehlteMeshDateiDetailzeile();
    }

    [RelayCommand]
    private void BereiteDateiNackFuerFehlendeChunks()
    {
        // Requires a stored incomplete receive result with at least one missing chunk; an empty
        // list would give an NACK requesting nothing.
        if (_letztesUnvollstaendigesDateiErgebnis is null || _letztesUnvollstaendigesDateiErgebnis.FehlendeChunkIndizes.Count == 0)
        {
            DateiTransferStatus = "Keine fehlenden Datei-Chunks für ein NACK vorhanden.";
            return;
        }

        var ergebnis = _letztesUnvollstaendigesDateiErgebnis;
        // The NACK goes back to the recorded sender of this file, or to the Leitstation call sign
        // if none is recorded.
        var zielruf = _dateiAbsender.TryGetValue(ergebnis.DateiId, out var absender)
            ? absender
            : LeitstationRufzeichen;
        var anforderung = new DateiChunkAnforderung(
            ergebnis.DateiId,
            ergebnis.Dateiname,
            ergebnis.FehlendeChunkIndizes);

        // A recorded mesh return route takes precedence and hands the request to the mesh path, so
        // the sequence counter below is not advanced for mesh NACKs.
        if (_dateiMeshRueckwege.TryGetValue(ergebnis.DateiId, out var meshGateway))
        {
            BereiteDateiNackUeberMesh(ergebnis, anforderung, meshGateway);
            return;
        }

        // The counter is advanced before use and clamped into the 16-bit range; a counter of 70000
        // gives sequence number 65535.
        _sequenz++;
        var nutzlast = DateiTransferCodec.KodiereAnforderung(anforderung);

        // Version 1, important priority and no acknowledgement requested; the payload is the
        // encoded chunk request.
        var paket = new FunkbrueckePaket(
            Version: 1,
            Typ: PaketTyp.Nack,
            Prioritaet: PaketPrioritaet.Wichtig,
            Sequenznummer: (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue),
            Absender: EigenesRufzeichen,
            Empfaenger: zielruf,
            ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            AckErforderlich: false,
            Nutzlast: nutzlast);

        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        // Inserting at index 0 puts the NACK at the front of the send queue, ahead of jobs already
        // waiting.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            "Datei-NACK",
            zielruf,
            $"{ergebnis.Dateiname}: fehlend {FormatiereChunkListe(ergebnis.FehlendeChunkIndizes)}",
            "bereit zum Senden",
            kodiert.RahmenText,
            false,
            paket.Sequenznummer,
            "",
            "",
            ""));

        DateiTransferStatus = $"Datei-NACK für {ergebnis.Dateiname} vorbereitet: Chunk(s) {FormatiereChunkListe(ergebnis.FehlendeChunkIndizes)}.";
        FuegeDiagnoseHinzu("Datei-NACK", "OK", DateiTransferStatus);
    }

    /// <summary>
    /// Returns true when the codec accepts the file length; otherwise it sets the status, logs a
    /// block entry under the given area and returns false. FileInfo.Length throws if the path does
    /// not name an existing file, so callers must pass one.
    /// </summary>
    private bool PruefeDateiAusPfadSendbar(string pfad, string diagnoseBereich)
    {
        var dateiInfo = new FileInfo(pfad);
        var gesamtlaenge = dateiInfo.Length;

        if (DateiTransferCodec.IstDateigroesseErlaubt(gesamtlaenge))
        {
            return true;
        }

        // The maximum in the message is a fixed literal run through the same size formatter as the
        // actual length.
        DateiTransferStatus = $"Datei ist zu groß für den Funkbetrieb: {DateiTransferCodec.FormatiereDateigroesse(gesamtlaenge)} von maximal {DateiTransferCodec.FormatiereDateigroesse(24576L)}.";
        FuegeDiagnoseHinzu(diagnoseBereich, "Sperre", DateiTransferStatus);
        return false;
    }
}
