/*
 * Builds the operator's work list of mesh file transfers and the detail and diagnosis views for
 * the file that is selected. AktualisiereMeshDateiArbeitsliste turns the codec's per-file
 * summaries into TX rows and merges in the latest incomplete receive result as an RX gap. It then
 * filters and sorts the rows and restores the previous selection by file id. After that it
 * refreshes, in order, the resume status, the details of the selected file and the quick start.
 * The detail refresh in turn runs the diagnosis and the composite status for the same file. All of
 * these read the shared packet observations, outbox entries, send buffers and the last incomplete
 * receive result, so they show one consistent state.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds MeshDateiArbeitsliste from scratch on every call and then cascades into the
    /// dependent status and detail views.
    /// </summary>
    private void AktualisiereMeshDateiArbeitsliste()
    {
        // The file id is captured before the list is cleared so that the same file can be
        // reselected once the new rows exist.
        string? ausgewaehlteDateiId = AusgewaehlteMeshDateiArbeitsZeile?.DateiId;
        // Rows are keyed by file id, ignoring case, so an RX gap for a file that already has a TX
        // summary updates that row instead of adding a second one.
        var zeilen = new Dictionary<string, MeshDateiArbeitsZeile>(StringComparer.OrdinalIgnoreCase);
        // A missing or blank filter falls back to "Offen".
        string filter = string.IsNullOrWhiteSpace(MeshDateiArbeitsFilter) ? "Offen" : MeshDateiArbeitsFilter.Trim();
        IReadOnlyList<MeshDateiArbeitsUebersicht> uebersichten =
            DateiMeshTransferCodec.ErzeugeArbeitsuebersichten(
                _meshDateiPakete.Values,
                _meshAusgangskorbEintraege);

        // Each summary becomes a TX row; for example, 3 of 5 chunks delivered, 2 open outbox
        // entries and 0 open NACKs give "3/5", "2 offen" and "0 offen". A later summary with the
        // same id overwrites an earlier one.
        foreach (MeshDateiArbeitsUebersicht uebersicht in uebersichten)
        {
            zeilen[uebersicht.DateiId] = new MeshDateiArbeitsZeile(
                uebersicht.DateiId,
                uebersicht.Dateiname,
                "TX",
                uebersicht.ZielRufzeichen,
                uebersicht.Status,
                $"{uebersicht.ZugestellteChunks}/{uebersicht.ChunkAnzahl}",
                $"{uebersicht.OffeneAusgangskorbEintraege} offen",
                $"{uebersicht.OffeneNackEintraege} offen",
                uebersicht.NaechsteAktion,
                uebersicht.Meldung);
        }

        // The RX gap is only merged when the last incomplete result still lists at least one
        // missing chunk index.
        if (_letztesUnvollstaendigesDateiErgebnis is { FehlendeChunkIndizes.Count: > 0 } unvollstaendig)
        {
            // The sender comes from the recorded mesh return path, then from the recorded sender,
            // and falls back to LeitstationRufzeichen. It is only used when a new RX row is
            // created.
            string absender = _dateiMeshRueckwege.TryGetValue(unvollstaendig.DateiId, out string? rueckweg)
                ? rueckweg
                : _dateiAbsender.TryGetValue(unvollstaendig.DateiId, out string? quelle)
                    ? quelle
                    : LeitstationRufzeichen;
            string nackStatus = $"fehlend {FormatiereChunkListe(unvollstaendig.FehlendeChunkIndizes)}";
            // When the file already has a row, "RX" is added to the direction once, so "TX"
            // becomes "TX/RX". Status and action stay unchanged only if the old status is "NACK
            // offen"; otherwise they become "NACK möglich" and "NACK vorbereiten". The gap message
            // is appended to the existing message.
            if (zeilen.TryGetValue(unvollstaendig.DateiId, out MeshDateiArbeitsZeile? vorhandeneZeile))
            {
                zeilen[unvollstaendig.DateiId] = vorhandeneZeile with
                {
                    Richtung = vorhandeneZeile.Richtung.Contains("RX", StringComparison.OrdinalIgnoreCase)
                        ? vorhandeneZeile.Richtung
                        : vorhandeneZeile.Richtung + "/RX",
                    Status = vorhandeneZeile.Status.Equals("NACK offen", StringComparison.OrdinalIgnoreCase)
                        ? vorhandeneZeile.Status
                        : "NACK möglich",
                    Nack = nackStatus,
                    Aktion = vorhandeneZeile.Status.Equals("NACK offen", StringComparison.OrdinalIgnoreCase)
                        ? vorhandeneZeile.Aktion
                        : "NACK vorbereiten",
                    Meldung = vorhandeneZeile.Meldung + " RX-Lücke: " + unvollstaendig.Meldung
                };
            }
            else
            {
                // A file seen only on the receive side gets an RX row with received/total chunks
                // and "-" for the outbox column.
                zeilen[unvollstaendig.DateiId] = new MeshDateiArbeitsZeile(
                    unvollstaendig.DateiId,
                    unvollstaendig.Dateiname,
                    "RX",
                    absender,
                    "NACK möglich",
                    $"{unvollstaendig.EmpfangeneChunks}/{unvollstaendig.ChunkAnzahl}",
                    "-",
                    nackStatus,
                    "NACK vorbereiten",
                    unvollstaendig.Meldung);
            }
        }

        // The bound collection is emptied and refilled in place rather than replaced.
        MeshDateiArbeitsliste.Clear();
        // Rows that pass the filter are sorted by MeldungAktionRang, then by "name id" ignoring
        // case. ToArray fixes the sequence before the collection is filled.
        foreach (MeshDateiArbeitsZeile zeile in zeilen.Values
                     .Where(zeile => PasstMeshDateiArbeitsZeileZuFilter(zeile, filter))
                     .OrderBy(MeldungAktionRang)
                     .ThenBy(zeile => $"{zeile.Dateiname} {zeile.DateiId}", StringComparer.OrdinalIgnoreCase)
                     .ToArray())
        {
            MeshDateiArbeitsliste.Add(zeile);
        }

        // The old file is reselected if it is still visible; otherwise the first row is chosen, or
        // null when the list is empty.
        AusgewaehlteMeshDateiArbeitsZeile = MeshDateiArbeitsliste.FirstOrDefault(
                zeile => zeile.DateiId.Equals(ausgewaehlteDateiId, StringComparison.OrdinalIgnoreCase))
            ?? MeshDateiArbeitsliste.FirstOrDefault();
        // Counts visible against total rows; for example, 2 matching out of 5 files gives "2/5
        // Datei(en)".
        MeshDateiArbeitsStatus = MeshDateiArbeitsliste.Count == 0
            ? $"Mesh-Datei-Arbeitsliste leer für Filter {filter}: {zeilen.Count} Datei(en) insgesamt."
            : $"Mesh-Datei-Arbeitsliste: {MeshDateiArbeitsliste.Count}/{zeilen.Count} Datei(en), Filter {filter}, " +
              $"ausgewählt: {AusgewaehlteMeshDateiArbeitsZeile?.Dateiname ?? "keine"}.";
        // The summaries already built are passed on so that the resume check does not build them
        // again.
        AktualisiereMeshDateiWiederanlaufStatus(uebersichten);
        // A null selection makes the detail view clear itself and show its placeholder texts.
        AktualisiereMeshDateiDetails(AusgewaehlteMeshDateiArbeitsZeile?.DateiId);
        AktualisiereFeldtestKurzstart();
    }

    /// <summary>
    /// Sort rank of a work row: failures and resume cases first, then NACK work, then open
    /// deliveries, and delivered files last.
    /// </summary>
    private static int MeldungAktionRang(MeshDateiArbeitsZeile zeile)
    {
        // The checks run in order and the first match wins. A row with status "NACK offen" whose
        // action contains "Resume" therefore ranks 0, not 1.
        if (zeile.Status.Contains("Fehler", StringComparison.OrdinalIgnoreCase)
            || zeile.Status.Contains("fehlgeschlagen", StringComparison.OrdinalIgnoreCase)
            || zeile.Aktion.Contains("Resume", StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }

        if (zeile.Status.Contains("NACK", StringComparison.OrdinalIgnoreCase)
            || zeile.Aktion.Contains("NACK", StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        // Rows without error, resume or NACK markers are split by
        // IstMeshDateiArbeitsZeileErledigt: finished rows get 3 and sort last, all others get 2.
        return IstMeshDateiArbeitsZeileErledigt(zeile) ? 3 : 2;
    }

    /// <summary>
    /// Writes a one-line resume status from the codec's restart check and adds a hint when a
    /// receive gap is pending.
    /// </summary>
    private void AktualisiereMeshDateiWiederanlaufStatus(
        IReadOnlyList<MeshDateiArbeitsUebersicht>? arbeitsuebersichten)
    {
        MeshDateiWiederanlaufPruefung pruefung = ErzeugeMeshDateiWiederanlaufPruefung(arbeitsuebersichten);
        // The suffix stays empty unless the last incomplete result has missing chunks; it names
        // that file whatever file is selected.
        string rxLuecke = _letztesUnvollstaendigesDateiErgebnis is DateiEmpfangsErgebnis { FehlendeChunkIndizes.Count: > 0 } unvollstaendig
            ? $" RX-Lücke bei {unvollstaendig.Dateiname}: NACK vorbereiten."
            : "";
        // The result reads like "status: message Nächster Schritt: action." followed by the
        // optional RX gap hint.
        MeshDateiWiederanlaufStatus =
            $"{pruefung.Status}: {pruefung.Meldung} Nächster Schritt: {pruefung.NaechsteAktion}.{rxLuecke}";
    }

    /// <summary>
    /// When no summaries are passed in, they are built here from the same packet observations and
    /// outbox entries that the work list uses.
    /// </summary>
    private MeshDateiWiederanlaufPruefung ErzeugeMeshDateiWiederanlaufPruefung(
        IReadOnlyList<MeshDateiArbeitsUebersicht>? arbeitsuebersichten = null)
    {
        IReadOnlyList<MeshDateiArbeitsUebersicht> uebersichten = arbeitsuebersichten
            ?? DateiMeshTransferCodec.ErzeugeArbeitsuebersichten(
                _meshDateiPakete.Values,
                _meshAusgangskorbEintraege);
        // Each file's resume readiness is checked against its own outbox entries and its stored
        // send buffer. A file with no stored buffer is checked against an empty one.
        MeshDateiResumePruefung[] pruefungen = uebersichten
            .Select(uebersicht =>
            {
                IReadOnlyList<MeshAusgangskorbEintrag> ausgangsEintraege =
                    FindeMeshAusgangskorbEintraegeFuerDatei(uebersicht.DateiId);
                IReadOnlyList<DateiChunkNutzlast> sendePuffer = _dateiSendePuffer.TryGetValue(
                        uebersicht.DateiId,
                        out IReadOnlyList<DateiChunkNutzlast>? gespeicherterPuffer)
                    ? gespeicherterPuffer
                    : Array.Empty<DateiChunkNutzlast>();

                return DateiMeshTransferCodec.PruefeResumeBereitschaft(
                    uebersicht.DateiId,
                    sendePuffer,
                    ausgangsEintraege);
            })
            .ToArray();

        // The per-file checks are combined with the summaries into a single restart assessment.
        return DateiMeshTransferCodec.ErzeugeWiederanlaufPruefung(uebersichten, pruefungen);
    }

    /// <summary>
    /// Rebuilds MeshDateiDetails for one file from four sources in turn: packet observations,
    /// outbox chunks not yet listed, outbox NACKs and the pending receive gap.
    /// </summary>
    private void AktualisiereMeshDateiDetails(string? dateiId)
    {
        // Packet id, type and chunk of the selected detail row are kept so that the row can be
        // found again after the collection is cleared.
        string? ausgewaehltePaketId = AusgewaehlteMeshDateiDetailZeile?.PaketId;
        string? ausgewaehlterTyp = AusgewaehlteMeshDateiDetailZeile?.Typ;
        string? ausgewaehlterChunk = AusgewaehlteMeshDateiDetailZeile?.Chunk;

        MeshDateiDetails.Clear();
        // A blank id clears the details, resets the status texts and returns without running the
        // diagnosis or the composite status.
        if (string.IsNullOrWhiteSpace(dateiId))
        {
            AusgewaehlteMeshDateiDetailZeile = null;
            MeshDateiDetailStatus = "Keine Mesh-Datei ausgewählt.";
            MeshDateiDiagnoseStatus = "Keine Mesh-Datei für Diagnose ausgewählt.";
            MeshDateiVerbundStatus = "Mesh-Datei-Verbund wartet auf Auswahl.";
            return;
        }

        string zielDateiId = dateiId.Trim();
        // Both flags are passed to BestimmeArbeitsdetailAktion for every row type, so the
        // suggested action can depend on the stored send buffer and the receive gap.
        bool absenderSendePufferVorhanden = _dateiSendePuffer.ContainsKey(zielDateiId);
        bool unvollstaendigeRxEmpfangsluecke =
            _letztesUnvollstaendigesDateiErgebnis is { FehlendeChunkIndizes.Count: > 0 } unvollstaendigesErgebnis &&
            unvollstaendigesErgebnis.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase);
        // When several outbox entries share a packet id, the one that comes last in list order is
        // the one used.
        Dictionary<string, MeshAusgangskorbEintrag> neuesteAusgangsEintraege = _meshAusgangskorbEintraege
            .GroupBy(eintrag => eintrag.PaketId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(gruppe => gruppe.Key, gruppe => gruppe.Last(), StringComparer.OrdinalIgnoreCase);
        // Collects packet ids already shown so that the outbox chunk pass skips them.
        var beschriebenePakete = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Observations of this file appear first, in chunk-index order, with packet id as the
        // tie-breaker.
        foreach (MeshDateiPaketBeobachtung beobachtung in _meshDateiPakete.Values
                     .Where(beobachtung => beobachtung.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase))
                     .OrderBy(beobachtung => beobachtung.ChunkIndex)
                     .ThenBy(beobachtung => beobachtung.PaketId, StringComparer.OrdinalIgnoreCase))
        {
            neuesteAusgangsEintraege.TryGetValue(beobachtung.PaketId, out MeshAusgangskorbEintrag? ausgangsEintrag);
            // The outbox status replaces the observed status when an outbox entry exists for the
            // packet.
            string statusKatalog = ausgangsEintrag?.Status ?? beobachtung.Status;
            MeshDateiDetails.Add(new MeshDateiDetailZeile(
                beobachtung.DateiId,
                beobachtung.Dateiname,
                "Chunk",
                FormatiereMeshDetailChunk(beobachtung.ChunkIndex, beobachtung.ChunkAnzahl),
                beobachtung.PaketId,
                statusKatalog,
                string.IsNullOrWhiteSpace(ausgangsEintrag?.LetzterNaechsterHop) ? "-" : ausgangsEintrag.LetzterNaechsterHop,
                DateiMeshTransferCodec.BestimmeArbeitsdetailAktion(
                    "Chunk",
                    statusKatalog,
                    unvollstaendigeRxEmpfangsluecke,
                    absenderSendePufferVorhanden),
                DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(new[] { beobachtung.ChunkIndex }),
                string.IsNullOrWhiteSpace(ausgangsEintrag?.LetzteMeldung)
                    ? beobachtung.Meldung
                    : ausgangsEintrag.LetzteMeldung));
            beschriebenePakete.Add(beobachtung.PaketId);
        }

        // Second pass, in creation order: outbox entries whose forwarded payload decodes as a
        // chunk of this file and that were not listed above.
        foreach (MeshAusgangskorbEintrag ausgangsEintrag in _meshAusgangskorbEintraege
                     .OrderBy(eintrag => eintrag.ErstelltAm)
                     .ThenBy(eintrag => eintrag.PaketId, StringComparer.OrdinalIgnoreCase))
        {
            // Entries that do not decode as a file chunk are skipped here; the NACK pass below
            // examines them again.
            if (!DateiMeshTransferCodec.VersucheDateiChunkDekodieren(
                    ausgangsEintrag.Weiterleitung,
                    out DateiChunkNutzlast? chunk,
                    out _))
            {
                continue;
            }

            if (chunk is null ||
                !chunk.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase) ||
                beschriebenePakete.Contains(ausgangsEintrag.PaketId))
            {
                continue;
            }

            MeshDateiDetails.Add(new MeshDateiDetailZeile(
                chunk.DateiId,
                chunk.Dateiname,
                "Ausgang",
                FormatiereMeshDetailChunk(chunk.ChunkIndex, chunk.ChunkAnzahl),
                ausgangsEintrag.PaketId,
                ausgangsEintrag.Status,
                string.IsNullOrWhiteSpace(ausgangsEintrag.LetzterNaechsterHop)
                    ? "-"
                    : ausgangsEintrag.LetzterNaechsterHop,
                DateiMeshTransferCodec.BestimmeArbeitsdetailAktion(
                    "Ausgang",
                    ausgangsEintrag.Status,
                    unvollstaendigeRxEmpfangsluecke,
                    absenderSendePufferVorhanden),
                DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(new[] { chunk.ChunkIndex }),
                ausgangsEintrag.LetzteMeldung));
            // Recording the id also stops a later outbox entry with the same packet id from being
            // listed twice.
            beschriebenePakete.Add(ausgangsEintrag.PaketId);
        }

        // Third pass: outbox entries that decode as a NACK for this file. No duplicate check
        // applies, so each matching entry gets its own row.
        foreach (MeshAusgangskorbEintrag ausgangsEintrag in _meshAusgangskorbEintraege
                     .OrderBy(eintrag => eintrag.ErstelltAm)
                     .ThenBy(eintrag => eintrag.PaketId, StringComparer.OrdinalIgnoreCase))
        {
            if (!DateiMeshTransferCodec.VersucheDateiNackDekodieren(
                    ausgangsEintrag.Weiterleitung,
                    out DateiChunkAnforderung? anforderung,
                    out _))
            {
                continue;
            }

            if (anforderung is null ||
                !anforderung.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The chunk column lists all requested missing indices, formatted by
            // FormatiereChunkListe.
            MeshDateiDetails.Add(new MeshDateiDetailZeile(
                anforderung.DateiId,
                anforderung.Dateiname,
                "NACK",
                FormatiereChunkListe(anforderung.FehlendeChunkIndizes),
                ausgangsEintrag.PaketId,
                ausgangsEintrag.Status,
                string.IsNullOrWhiteSpace(ausgangsEintrag.LetzterNaechsterHop)
                    ? "-"
                    : ausgangsEintrag.LetzterNaechsterHop,
                DateiMeshTransferCodec.BestimmeArbeitsdetailAktion(
                    "NACK",
                    ausgangsEintrag.Status,
                    unvollstaendigeRxEmpfangsluecke,
                    absenderSendePufferVorhanden),
                DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(anforderung.FehlendeChunkIndizes),
                ausgangsEintrag.LetzteMeldung));
        }

        // The receive gap row is only added when the pending gap belongs to this file; it has no
        // packet id, which is shown as "-".
        if (_letztesUnvollstaendigesDateiErgebnis is { FehlendeChunkIndizes.Count: > 0 } unvollstaendig &&
            unvollstaendig.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase))
        {
            // Unlike the work list, the sender here falls back straight to LeitstationRufzeichen
            // without checking the recorded sender.
            string absender = _dateiMeshRueckwege.TryGetValue(zielDateiId, out string? rueckweg)
                ? rueckweg
                : LeitstationRufzeichen;
            MeshDateiDetails.Add(new MeshDateiDetailZeile(
                unvollstaendig.DateiId,
                unvollstaendig.Dateiname,
                "RX-Lücke",
                FormatiereChunkListe(unvollstaendig.FehlendeChunkIndizes),
                "-",
                "NACK möglich",
                absender,
                DateiMeshTransferCodec.BestimmeArbeitsdetailAktion(
                    "RX-Lücke",
                    "NACK möglich",
                    unvollstaendigeRxEmpfangsluecke,
                    absenderSendePufferVorhanden),
                DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(unvollstaendig.FehlendeChunkIndizes),
                unvollstaendig.Meldung));
        }

        MeshDateiArbeitsZeile? ausgewaehlteZeile = AusgewaehlteMeshDateiArbeitsZeile;
        // The file name comes from the selected work row when it is the same file; otherwise the
        // trimmed id is shown.
        string anzeigeName = ausgewaehlteZeile is not null &&
                              ausgewaehlteZeile.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase)
            ? ausgewaehlteZeile.Dateiname
            : zielDateiId;
        // The previous detail row is reselected only if packet id, type and chunk all match; a
        // blank previous packet id never matches. Otherwise the first row is selected, or null if
        // there are no rows.
        AusgewaehlteMeshDateiDetailZeile = MeshDateiDetails.FirstOrDefault(
                zeile => !string.IsNullOrWhiteSpace(ausgewaehltePaketId) &&
                         zeile.PaketId.Equals(ausgewaehltePaketId, StringComparison.OrdinalIgnoreCase) &&
                         zeile.Typ.Equals(ausgewaehlterTyp, StringComparison.OrdinalIgnoreCase) &&
                         zeile.Chunk.Equals(ausgewaehlterChunk, StringComparison.OrdinalIgnoreCase))
            ?? MeshDateiDetails.FirstOrDefault();
        string auswahl = AusgewaehlteMeshDateiDetailZeile is null
            ? "keine"
            : $"{AusgewaehlteMeshDateiDetailZeile.Typ} {AusgewaehlteMeshDateiDetailZeile.Chunk}, Aktion: {AusgewaehlteMeshDateiDetailZeile.Aktion}";
        MeshDateiDetailStatus = MeshDateiDetails.Count == 0
            ? $"Keine Detaildaten für Datei {anzeigeName}."
            : $"Mesh-Datei-Details: {MeshDateiDetails.Count} Eintrag(e) für {anzeigeName}, ausgewählt: {auswahl}.";
        // The diagnosis runs before the composite status for the same trimmed id.
        AktualisiereMeshDateiDiagnose(zielDateiId);
        AktualisiereMeshDateiVerbundstatus(zielDateiId, false);
    }

    /// <summary>
    /// Works out the diagnosis for one file from its resume readiness, its outbox entries, whether
    /// its target route is known and whether a receive gap is pending for it.
    /// </summary>
    private void AktualisiereMeshDateiDiagnose(string? dateiId)
    {
        // A blank id clears both the stored diagnosis and the composite balance and sets the
        // placeholder texts.
        if (string.IsNullOrWhiteSpace(dateiId))
        {
            _letzteMeshDateiDiagnose = null;
            _letzteMeshDateiVerbundBilanz = null;
            MeshDateiDiagnoseStatus = "Keine Mesh-Datei für Diagnose ausgewählt.";
            MeshDateiDiagnoseAktion = "Diagnose-Aktion";
            MeshDateiDiagnoseSimulation = "Diagnose-Simulation";
            MeshDateiVerbundStatus = "Mesh-Datei-Verbund wartet auf Auswahl.";
            return;
        }

        string zielDateiId = dateiId.Trim();
        IReadOnlyList<MeshAusgangskorbEintrag> ausgangsEintraege = FindeMeshAusgangskorbEintraegeFuerDatei(zielDateiId);
        // A file with no stored send buffer is checked against an empty buffer.
        IReadOnlyList<DateiChunkNutzlast> sendePuffer = _dateiSendePuffer.TryGetValue(
                zielDateiId,
                out IReadOnlyList<DateiChunkNutzlast>? gespeicherterPuffer)
            ? gespeicherterPuffer
            : Array.Empty<DateiChunkNutzlast>();
        MeshDateiResumePruefung resumePruefung = DateiMeshTransferCodec.PruefeResumeBereitschaft(
            zielDateiId,
            sendePuffer,
            ausgangsEintraege);
        // The display name is derived from the id and the resume check by ErmittleMeshDateiname.
        string dateiname = ErmittleMeshDateiname(zielDateiId, resumePruefung);
        // The target comes from the selected work row when it is the same file; otherwise it is
        // looked up from the outbox.
        string ziel = AusgewaehlteMeshDateiArbeitsZeile is { } ausgewaehlteZeile &&
                      ausgewaehlteZeile.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase)
            ? ausgewaehlteZeile.Ziel
            : FindeMeshDateiZielAusAusgangskorb(zielDateiId);
        // The last argument is true only when the pending receive gap has missing chunks and
        // belongs to this file.
        MeshDateiDiagnose diagnose = DateiMeshTransferCodec.ErzeugeArbeitsdiagnose(
            dateiname,
            resumePruefung,
            ausgangsEintraege,
            IstMeshRouteBekannt(ziel),
            _letztesUnvollstaendigesDateiErgebnis is
            {
                FehlendeChunkIndizes.Count: > 0
            } unvollstaendig &&
            unvollstaendig.DateiId.Equals(zielDateiId, StringComparison.OrdinalIgnoreCase));

        // The diagnosis is stored in _letzteMeshDateiDiagnose next to the action and simulation
        // texts that are shown.
        _letzteMeshDateiDiagnose = diagnose;
        MeshDateiDiagnoseAktion = diagnose.Aktion;
        MeshDateiDiagnoseSimulation = diagnose.Simulation;
        // The status has the form "level: cause. message Empfehlung: recommendation Aktion:
        // action." and is built from the diagnosis fields in that order.
        MeshDateiDiagnoseStatus =
            $"{diagnose.Stufe}: {diagnose.Ursache}. {diagnose.Meldung} Empfehlung: {diagnose.Empfehlung} Aktion: {diagnose.Aktion}.";
    }
}
