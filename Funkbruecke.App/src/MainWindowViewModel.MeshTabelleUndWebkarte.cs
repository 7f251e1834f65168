/*
 * Builds the mesh file transfer status, picks the detail row to show, parses operator chunk lists,
 * keeps the learned link table and map station profiles on disk, opens the map window and
 * schedules web map heartbeats. For one file id, outbox entries and send-buffer chunks go through
 * a resume check into a combined balance. That balance becomes status text and can move the
 * selections in the grids. _meshGelernteLinks and _meshStationsProfile are filled by the start-up
 * loaders and written back by the save methods. _letzteFb2lWebSendung and _fb2lWebSendungLaeuft
 * throttle heartbeat sends. Load and save failures are caught and reported through status
 * properties and FuegeDiagnoseHinzu instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Combines several sources for one file id: outbox entries, buffered send chunks, transfer and
    /// detail row counts, and whether the last incomplete local receive still has gaps. The
    /// resulting balance is kept in _letzteMeshDateiVerbundBilanz. When auswahlSynchronisieren is
    /// true, the buffer, transfer, outbox and chunk selections also move to that file.
    /// </summary>
    private void AktualisiereMeshDateiVerbundstatus(
        string dateiId,
        bool auswahlSynchronisieren)
    {
        // A blank id clears the stored balance, so no later reader sees a balance for a file that
        // is no longer selected.
        if (string.IsNullOrWhiteSpace(dateiId))
        {
            _letzteMeshDateiVerbundBilanz = null;
            MeshDateiVerbundStatus = "Mesh-Datei-Verbund wartet auf Auswahl.";
            return;
        }

        // The trimmed id is used for every lookup below. All collection matches compare it
        // case-insensitively.
        var zielDateiId = dateiId.Trim();
        var ausgangskorbEintraege = FindeMeshAusgangskorbEintraegeFuerDatei(
            zielDateiId);
        // If nothing is buffered for this id, an empty chunk list is passed, so the resume check
        // still runs on the outbox entries alone.
        var chunkNutzlasten = _dateiSendePuffer.TryGetValue(
            zielDateiId,
            out var puffer)
            ? puffer
            : Array.Empty<DateiChunkNutzlast>();
        var pruefung = DateiMeshTransferCodec.PruefeResumeBereitschaft(
            zielDateiId,
            chunkNutzlasten,
            ausgangskorbEintraege);
        var dateiname = ErmittleMeshDateiname(zielDateiId, pruefung);
        var transferAnzahl = DateiTransfers.Count(
            transfer => transfer.DateiId.Equals(
                zielDateiId,
                StringComparison.OrdinalIgnoreCase));
        var detailAnzahl = MeshDateiDetails.Count(
            detail => detail.DateiId.Equals(
                zielDateiId,
                StringComparison.OrdinalIgnoreCase));
        // The local receive gap counts only if the last incomplete result belongs to this same
        // file and still lists at least one missing chunk index.
        var lokaleTeilquelle = _letztesUnvollstaendigesDateiErgebnis;
        var lokaleRxLueckeVorhanden =
            lokaleTeilquelle is not null &&
            lokaleTeilquelle.DateiId.Equals(
                zielDateiId,
                StringComparison.OrdinalIgnoreCase) &&
            lokaleTeilquelle.FehlendeChunkIndizes.Count > 0;
        var verbundBilanz = DateiMeshTransferCodec.ErzeugeVerbundBilanz(
            dateiname,
            pruefung,
            transferAnzahl,
            detailAnzahl,
            ausgangskorbEintraege.Count,
            lokaleRxLueckeVorhanden);
        // The balance and status are stored before the sync check, so they are updated even when
        // selections stay unchanged.
        _letzteMeshDateiVerbundBilanz = verbundBilanz;
        MeshDateiVerbundStatus =
            $"{verbundBilanz.Status}: " +
            $"{verbundBilanz.Zusammenfassung} {verbundBilanz.Empfehlung} " +
            $"Nächster Schritt: {verbundBilanz.EmpfohleneAktion}.";

        // Without sync, only the status text changes and the user's current grid selections are
        // left alone.
        if (!auswahlSynchronisieren)
        {
            return;
        }

        AusgewaehlterDateiSendePuffer = DateiSendePuffer.FirstOrDefault(
            puffer => puffer.DateiId.Equals(
                zielDateiId,
                StringComparison.OrdinalIgnoreCase));
        AusgewaehlterDateiTransfer = DateiTransfers.FirstOrDefault(
            transfer => transfer.DateiId.Equals(
                zielDateiId,
                StringComparison.OrdinalIgnoreCase));
        // The first outbox row whose PaketId belongs to one of this file's entries is selected. If
        // there is no such row, the selection becomes null.
        var paketIds = ausgangskorbEintraege
            .Select(eintrag => eintrag.PaketId)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        AusgewaehlterMeshAusgangskorb = MeshAusgangskorb.FirstOrDefault(
            zeile => paketIds.Contains(zeile.PaketId));
        // The chunk selection field is overwritten only when chunks are still open. Otherwise
        // whatever the operator typed stays in place.
        if (pruefung.OffeneChunkIndizes.Count > 0)
        {
            DateiSendePufferChunkAuswahl =
                DateiMeshTransferCodec.FormatiereChunkAuswahlFuerBedienung(
                    pruefung.OffeneChunkIndizes);
        }
    }

    /// <summary>
    /// Chooses the detail row that best fits the balance's recommended type. When there are no
    /// "Ausgang" rows, it falls back to "Chunk" rows. Preference order: a row whose chunks overlap
    /// the recommended chunks, then the first problem row, then the first row not "zugestellt",
    /// then the first row of that type. Returns null when no row of the type exists.
    /// </summary>
    private MeshDateiDetailZeile? FindeEmpfohleneMeshDateiDetailzeile(
        MeshDateiVerbundBilanz bilanz)
    {
        var detailTyp = bilanz.EmpfohlenerDetailTyp;
        var detailsDesTyps = MeshDateiDetails
            .Where(detail => detail.Typ.Equals(
                detailTyp,
                StringComparison.OrdinalIgnoreCase))
            .ToArray();

        if (detailsDesTyps.Length == 0 &&
            detailTyp.Equals("Ausgang", StringComparison.OrdinalIgnoreCase))
        {
            detailsDesTyps = MeshDateiDetails
                .Where(detail => detail.Typ.Equals(
                    "Chunk",
                    StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }

        if (detailsDesTyps.Length == 0)
        {
            return null;
        }

        // Blank and "-" both mean no chunk recommendation. Both sides go through
        // LeseBedienChunkIndizes, so zero-based indices are compared. For example, recommended
        // "3-4" gives {2,3}, and a detail with "4" gives {3}, so that detail is returned.
        if (!string.IsNullOrWhiteSpace(bilanz.EmpfohleneChunkAuswahl) &&
            bilanz.EmpfohleneChunkAuswahl != "-")
        {
            var empfohleneChunks = LeseBedienChunkIndizes(
                    bilanz.EmpfohleneChunkAuswahl)
                .ToHashSet();
            var passendesProblemdetail = detailsDesTyps.FirstOrDefault(
                detail => LeseBedienChunkIndizes(detail.ChunkAuswahl)
                    .Any(empfohleneChunks.Contains));
            if (passendesProblemdetail is not null)
            {
                return passendesProblemdetail;
            }
        }

        // Indexing [0] cannot fail here, because the empty case already returned null above.
        return detailsDesTyps.FirstOrDefault(
            IstMeshDateiProblemDetail)
            ?? detailsDesTyps.FirstOrDefault(
                detail => !detail.Status.Equals(
                    "zugestellt",
                    StringComparison.OrdinalIgnoreCase))
            ?? detailsDesTyps[0];
    }

    /// <summary>
    /// A row without a chunk selection (blank or "-") is never a problem row, whatever its status
    /// says. Otherwise any listed keyword in Typ, Status or Meldung marks it, case-insensitively.
    /// "fehl" also matches words such as "fehlgeschlagen" or "fehlend" inside the message.
    /// </summary>
    private static bool IstMeshDateiProblemDetail(MeshDateiDetailZeile detail)
    {
        if (string.IsNullOrWhiteSpace(detail.ChunkAuswahl) ||
            detail.ChunkAuswahl == "-")
        {
            return false;
        }

        return detail.Typ.Equals("RX-Lücke", StringComparison.OrdinalIgnoreCase) ||
            detail.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase) ||
            detail.Status.Contains("Fehler", StringComparison.OrdinalIgnoreCase) ||
            detail.Status.Contains("NACK", StringComparison.OrdinalIgnoreCase) ||
            detail.Meldung.Contains("TTL", StringComparison.OrdinalIgnoreCase) ||
            detail.Meldung.Contains(
                "Zustellbestätigung",
                StringComparison.OrdinalIgnoreCase) ||
            detail.Meldung.Contains("fehl", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Turns an operator list of one-based chunk numbers into sorted, distinct, zero-based indices.
    /// For example, "1,3-5;8" becomes {0,2,3,4,7}. Commas and semicolons both separate parts, and
    /// parts that cannot be parsed are skipped without an error.
    /// </summary>
    private static IReadOnlyList<int> LeseBedienChunkIndizes(string chunkAuswahl)
    {
        if (string.IsNullOrWhiteSpace(chunkAuswahl) || chunkAuswahl == "-")
        {
            return Array.Empty<int>();
        }

        var indizes = new SortedSet<int>();
        foreach (var teil in chunkAuswahl.Split(
            new[] { ',', ';' },
            StringSplitOptions.RemoveEmptyEntries |
            StringSplitOptions.TrimEntries))
        {
            // Any part containing '-' is treated as a range. "-3" splits into one element, so it
            // is ignored. Ranges with from greater than to are also ignored. The start is raised
            // to 1, so "0-2" yields {0,1}.
            if (teil.Contains('-', StringComparison.Ordinal))
            {
                var bereich = teil.Split(
                    '-',
                    StringSplitOptions.RemoveEmptyEntries |
                    StringSplitOptions.TrimEntries);
                if (bereich.Length == 2 &&
                    int.TryParse(bereich[0], out var vonBediener) &&
                    int.TryParse(bereich[1], out var bisBediener) &&
                    vonBediener <= bisBediener)
                {
                    for (var position = Math.Max(1, vonBediener);
                         position <= bisBediener;
                         position++)
                    {
                        indizes.Add(position - 1);
                    }
                }

                continue;
            }

            // Single numbers must be positive. "0" and negative values add nothing.
            if (int.TryParse(teil, out var einzelnerBediener) &&
                einzelnerBediener > 0)
            {
                indizes.Add(einzelnerBediener - 1);
            }
        }

        // The SortedSet merges duplicates and overlaps, so "2,2,1-2" returns {0,1}.
        return indizes.ToArray();
    }

    /// <summary>
    /// Collects every outbox entry that is either a file entry or a NACK for this file. They keep
    /// the order of _meshAusgangskorbEintraege, and the out values are discarded.
    /// </summary>
    private IReadOnlyList<MeshAusgangskorbEintrag>
        FindeMeshAusgangskorbEintraegeFuerDatei(string dateiId)
    {
        var treffer = new List<MeshAusgangskorbEintrag>();
        foreach (var eintrag in _meshAusgangskorbEintraege)
        {
            if (IstMeshAusgangskorbEintragFuerDatei(
                    eintrag,
                    dateiId,
                    out _) ||
                IstMeshAusgangskorbNackFuerDatei(
                    eintrag,
                    dateiId,
                    out _))
            {
                treffer.Add(eintrag);
            }
        }

        return treffer;
    }

    /// <summary>
    /// Name precedence: the selected work row if its id matches case-insensitively, then the file
    /// name of the first buffered chunk, then the name from the resume check.
    /// </summary>
    private string ErmittleMeshDateiname(
        string dateiId,
        MeshDateiResumePruefung pruefung)
    {
        if (AusgewaehlteMeshDateiArbeitsZeile is { } ausgewaehlteZeile &&
            ausgewaehlteZeile.DateiId.Equals(
                dateiId,
                StringComparison.OrdinalIgnoreCase))
        {
            return ausgewaehlteZeile.Dateiname;
        }

        if (_dateiSendePuffer.TryGetValue(dateiId, out var chunks) &&
            chunks.Count > 0)
        {
            return chunks[0].Dateiname;
        }

        return pruefung.Dateiname;
    }

    /// <summary>
    /// A blank or "-" target counts as known, because no route is needed for it. Otherwise a route
    /// is computed from the own callsign over the links valid at this moment, and only a null
    /// result means the route is unknown.
    /// </summary>
    private bool IstMeshRouteBekannt(string ziel)
    {
        if (string.IsNullOrWhiteSpace(ziel) || ziel == "-")
        {
            return true;
        }

        var jetzt = DateTimeOffset.UtcNow;
        return MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            ziel.Trim(),
            ErzeugeMeshLinks(jetzt),
            jetzt,
            6) is not null;
    }

    /// <summary>
    /// A blank filter defaults to "Offen". Unrecognised filter names also fall through to the final
    /// branch, which keeps rows that are not done. The "Fehler" filter also includes rows whose
    /// action mentions Resume.
    /// </summary>
    private static bool PasstMeshDateiArbeitsZeileZuFilter(
        MeshDateiArbeitsZeile zeile,
        string filter)
    {
        var ausgewaehlterFilter = string.IsNullOrWhiteSpace(filter)
            ? "Offen"
            : filter.Trim();

        if (ausgewaehlterFilter.Equals("Alle", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (ausgewaehlterFilter.Equals("Erledigt", StringComparison.OrdinalIgnoreCase))
        {
            return IstMeshDateiArbeitsZeileErledigt(zeile);
        }

        if (ausgewaehlterFilter.Equals("Fehler", StringComparison.OrdinalIgnoreCase))
        {
            return EnthaeltText(zeile.Status, "Fehler") ||
                EnthaeltText(zeile.Status, "fehlgeschlagen") ||
                EnthaeltText(zeile.Aktion, "Resume") ||
                EnthaeltText(zeile.Meldung, "Fehler");
        }

        if (ausgewaehlterFilter.Equals("NACK", StringComparison.OrdinalIgnoreCase))
        {
            return EnthaeltText(zeile.Status, "NACK") ||
                EnthaeltText(zeile.Nack, "fehlend") ||
                EnthaeltText(zeile.Aktion, "NACK") ||
                EnthaeltText(zeile.Meldung, "NACK");
        }

        return !IstMeshDateiArbeitsZeileErledigt(zeile);
    }

    /// <summary>
    /// A row counts as done if its status contains "zugestellt" or its action is exactly "keine",
    /// ignoring case.
    /// </summary>
    private static bool IstMeshDateiArbeitsZeileErledigt(
        MeshDateiArbeitsZeile zeile)
    {
        return EnthaeltText(zeile.Status, "zugestellt") ||
            zeile.Aktion.Equals("keine", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Case-insensitive substring test. text must be non-null, because calling Contains on null
    /// would throw.
    /// </summary>
    private static bool EnthaeltText(
        string text,
        string suchtext)
    {
        return text.Contains(suchtext, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts a zero-based index into one-based display text. Index 2 with count 10 gives "3/10".
    /// A count of 0 or less drops the total and gives "3".
    /// </summary>
    private static string FormatiereMeshDetailChunk(
        int chunkIndex,
        int chunkAnzahl)
    {
        return chunkAnzahl > 0
            ? $"{chunkIndex + 1}/{chunkAnzahl}"
            : (chunkIndex + 1).ToString();
    }

    /// <summary>
    /// Both lists are cleared and rebuilt from the template store, and the first entry of each is
    /// selected (null when empty). If loading throws, both statuses show the same message. Lists
    /// cleared before the failure stay empty or partly filled.
    /// </summary>
    private void LadeVorlagen()
    {
        try
        {
            Makros.Clear();
            foreach (var vorlage in _vorlagenSpeicher.LadeMakros())
            {
                Makros.Add(new MakroZeile(vorlage));
            }

            Formulare.Clear();
            foreach (var vorlage in _vorlagenSpeicher.LadeFormulare())
            {
                Formulare.Add(new FormularZeile(
                    vorlage,
                    "einsatzbereit"));
            }

            AusgewaehltesMakro = Makros.FirstOrDefault();
            AusgewaehltesFormular = Formulare.FirstOrDefault();
            FuegeDiagnoseHinzu(
                "Vorlagen",
                "OK",
                $"Makros: {Makros.Count}, Formulare: {Formulare.Count} geladen.");
        }
        catch (Exception exception)
        {
            MakroStatus = "Vorlagen konnten nicht geladen werden: " +
                exception.Message;
            FormularStatus = MakroStatus;
            FuegeDiagnoseHinzu("Vorlagen", "Fehler", exception.Message);
        }
    }

    /// <summary>
    /// The toolkit's RelayCommand attribute generates an ICommand property for this method, which
    /// the view binds to.
    /// </summary>
    [RelayCommand]
    private void SpeichereMeshTabelle()
    {
        SpeichereMeshTabelleSicher("Mesh-Tabelle manuell gespeichert.");
    }

    /// <summary>
    /// Reloading from disk replaces the in-memory learned links, then AktualisiereMesh rebuilds the
    /// mesh views from the new list.
    /// </summary>
    [RelayCommand]
    private void LadeMeshTabelle()
    {
        LadeMeshTabelleBeimStart();
        AktualisiereMesh();
    }

    /// <summary>
    /// Replaces the learned links with those the store still considers valid now under the
    /// retention span. The list is cleared before the store is read, so a failed read leaves it
    /// empty. The status text clamps MeshLinkAlterMinuten to 5..240, so a value of 300 is shown as
    /// 240.
    /// </summary>
    private void LadeMeshTabelleBeimStart()
    {
        try
        {
            var jetzt = DateTimeOffset.UtcNow;
            _meshGelernteLinks.Clear();
            _meshGelernteLinks.AddRange(
                _meshTabelleSpeicher.LadeGueltigeLinks(
                    jetzt,
                    MeshLinkSpeicherHaltezeit()));
            MeshTabelleDateiPfad = _meshTabelleSpeicher.DateiPfad;
            MeshSpeicherStatus = _meshGelernteLinks.Count == 0
                ? "Mesh-Speicher bereit: noch keine gültigen gelernten Links. " +
                    "Datei: " + _meshTabelleSpeicher.DateiPfad
                : $"Mesh-Speicher geladen: {_meshGelernteLinks.Count} " +
                    $"gelernte Link(s), Routing gültig bis " +
                    $"{Math.Clamp(MeshLinkAlterMinuten, 5, 240)} Minuten, " +
                    $"Kartenverlauf bis 24 h. " +
                    $"Datei: {_meshTabelleSpeicher.DateiPfad}";
            FuegeDiagnoseHinzu(
                "Mesh-Speicher",
                "OK",
                MeshSpeicherStatus);
        }
        catch (Exception exception)
        {
            MeshSpeicherStatus = "Mesh-Speicher konnte nicht geladen " +
                "werden: " + exception.Message;
            FuegeDiagnoseHinzu(
                "Mesh-Speicher",
                "Fehler",
                exception.Message);
        }
    }

    /// <summary>
    /// Profiles are keyed by normalised callsign. If two stored profiles normalise to the same key,
    /// the later one overwrites the earlier. The dictionary is cleared before loading, so a failure
    /// leaves it empty, and the file path is still published in that case.
    /// </summary>
    private void LadeMeshKartenDatenBeimStart()
    {
        try
        {
            var jetzt = DateTimeOffset.UtcNow;
            _meshStationsProfile.Clear();
            foreach (var profil in _meshKartenSpeicher.LadeStationen(
                         jetzt,
                         MeshKartenVerlaufHaltezeit))
            {
                _meshStationsProfile[
                    StationsProfilPruefung.NormalisiereRufzeichen(
                        profil.Rufzeichen)] = profil;
            }

            MeshKartenDateiPfad = _meshKartenSpeicher.DateiPfad;
            MeshKartenStatus = _meshStationsProfile.Count == 0
                ? "Mesh-Karte bereit: noch keine gespeicherten " +
                    "Stationsprofile. Datei: " +
                    _meshKartenSpeicher.DateiPfad
                : $"Mesh-Karte geladen: {_meshStationsProfile.Count} " +
                    "Stationsprofil(e), Verlauf bis 24 h. Datei: " +
                    _meshKartenSpeicher.DateiPfad;
            FuegeDiagnoseHinzu(
                "Mesh-Karte",
                "OK",
                MeshKartenStatus);
        }
        catch (Exception exception)
        {
            MeshKartenDateiPfad = _meshKartenSpeicher.DateiPfad;
            MeshKartenStatus = "Mesh-Kartendaten konnten nicht geladen " +
                "werden: " + exception.Message;
            FuegeDiagnoseHinzu(
                "Mesh-Karte",
                "Fehler",
                exception.Message);
        }
    }

    /// <summary>
    /// Old links are pruned before saving, so the count in the success message matches what was
    /// written. Errors are reported through the status, not thrown.
    /// </summary>
    private void SpeichereMeshTabelleSicher(string erfolgsmeldung)
    {
        try
        {
            var jetzt = DateTimeOffset.UtcNow;
            EntferneAlteMeshLinks(jetzt);
            _meshTabelleSpeicher.Speichere(
                _meshGelernteLinks,
                jetzt,
                MeshLinkSpeicherHaltezeit());
            MeshTabelleDateiPfad = _meshTabelleSpeicher.DateiPfad;
            MeshSpeicherStatus =
                $"{erfolgsmeldung} {_meshGelernteLinks.Count} gelernte " +
                $"Link(s) unter {_meshTabelleSpeicher.DateiPfad}.";
            FuegeDiagnoseHinzu(
                "Mesh-Speicher",
                "OK",
                MeshSpeicherStatus);
        }
        catch (Exception exception)
        {
            MeshSpeicherStatus = "Mesh-Speicherfehler: " +
                exception.Message;
            FuegeDiagnoseHinzu(
                "Mesh-Speicher",
                "Fehler",
                exception.Message);
        }
    }

    private void SpeichereMeshKartenDatenSicher(string erfolgsmeldung)
    {
        try
        {
            var jetzt = DateTimeOffset.UtcNow;
            // A snapshot array of the profiles is handed to the store, not the live dictionary
            // values.
            _meshKartenSpeicher.SpeichereStationen(
                _meshStationsProfile.Values.ToArray(),
                jetzt,
                MeshKartenVerlaufHaltezeit);
            MeshKartenDateiPfad = _meshKartenSpeicher.DateiPfad;
            MeshKartenStatus =
                $"{erfolgsmeldung} {_meshStationsProfile.Count} " +
                "Stationsprofil(e) unter " +
                $"{_meshKartenSpeicher.DateiPfad}.";
            FuegeDiagnoseHinzu(
                "Mesh-Karte",
                "OK",
                MeshKartenStatus);
        }
        catch (Exception exception)
        {
            MeshKartenStatus = "Mesh-Kartendaten konnten nicht gespeichert " +
                "werden: " + exception.Message;
            FuegeDiagnoseHinzu(
                "Mesh-Karte",
                "Fehler",
                exception.Message);
        }
    }

    /// <summary>
    /// First refreshes and saves the own station profile, so the map always contains the current
    /// local data. With no target set, the map uses BroadcastRufzeichen. UebernehmeMeshKartenZiel
    /// is passed as the callback through which the map window sets a new target.
    /// </summary>
    public MeshKartenFensterViewModel ErzeugeMeshKartenFensterViewModel()
    {
        var jetzt = DateTimeOffset.UtcNow;
        AktualisiereLokalesMeshStationsProfil(jetzt, speichern: true);

        var daten = MeshKartenAufbereitung.Erzeuge(
            EigenesRufzeichen,
            _meshStationsProfile.Values,
            ErzeugeMeshLinks(jetzt),
            string.IsNullOrWhiteSpace(MeshZielRufzeichen)
                ? BroadcastRufzeichen
                : MeshZielRufzeichen,
            jetzt,
            MeshLinkMaximalesAlter,
            MeshMaximaleHopsAktuell,
            MeshKartenVerlaufHaltezeit);
        MeshKartenStatus = daten.Status;
        FuegeDiagnoseHinzu("Mesh-Karte", "Öffnen", daten.Status);

        return new MeshKartenFensterViewModel(
            daten,
            UebernehmeMeshKartenZiel);
    }

    /// <summary>
    /// The callsign is normalised, and if it is empty afterwards the call is ignored. Otherwise the
    /// target is set, the route is recomputed, and only then is the send release updated.
    /// </summary>
    private void UebernehmeMeshKartenZiel(string rufzeichen)
    {
        var normalisiertesRufzeichen =
            StationsProfilPruefung.NormalisiereRufzeichen(rufzeichen);
        if (string.IsNullOrWhiteSpace(normalisiertesRufzeichen))
        {
            return;
        }

        MeshZielRufzeichen = normalisiertesRufzeichen;
        BerechneMeshRoute();
        AktualisiereEinfachSendefreigabe();
        MeshKartenStatus = "Mesh-Karte: " +
            normalisiertesRufzeichen +
            " als Zielstation übernommen.";
        FuegeDiagnoseHinzu("Mesh-Karte", "Ziel", MeshKartenStatus);
    }

    /// <summary>
    /// Inserts or replaces the own profile under its Rufzeichen key. It is written to disk only
    /// when speichern is true.
    /// </summary>
    private void AktualisiereLokalesMeshStationsProfil(
        DateTimeOffset jetzt,
        bool speichern)
    {
        var profil = ErzeugeEigenesMeshStationsProfil(jetzt);
        _meshStationsProfile[profil.Rufzeichen] = profil;
        if (speichern)
        {
            SpeichereMeshKartenDatenSicher(
                "Eigenes Stationsprofil für Mesh-Karte aktualisiert.");
        }
    }

    /// <summary>
    /// Builds the own profile from the station fields, trimming the text entries and normalising
    /// the locator. A blank transceiver description is replaced by a fixed default, and the
    /// timestamp is stored as Unix seconds.
    /// </summary>
    private MeshStationsProfilKurzpaket ErzeugeEigenesMeshStationsProfil(
        DateTimeOffset jetzt)
    {
        return new MeshStationsProfilKurzpaket(
            EigenesRufzeichen,
            OperatorName.Trim(),
            StationsProfilPruefung.NormalisiereLocator(StationsLocator),
            StationsQth.Trim(),
            string.IsNullOrWhiteSpace(StationsTrxBeschreibung)
                ? "Yaesu FT-991A"
                : StationsTrxBeschreibung.Trim(),
            StationsAntenneBeschreibung.Trim(),
            StationsZusatzangaben.Trim(),
            jetzt.ToUnixTimeSeconds(),
            86_400,
            SoftwareVersion);
    }

    /// <summary>
    /// Returns early while a send is running. If not forced, it also returns while
    /// Fb2lWebHeartbeatIntervall has not passed since the last send. Forcing skips only the
    /// interval check, not the running flag.
    /// </summary>
    private void PlaneFb2lWebHeartbeat(
        DateTimeOffset jetzt,
        IReadOnlyList<MeshLink> links,
        string ausloeser,
        bool erzwingen = false)
    {
        if (_fb2lWebSendungLaeuft ||
            (!erzwingen &&
                jetzt - _letzteFb2lWebSendung < Fb2lWebHeartbeatIntervall))
        {
            return;
        }

        // Without a valid locator nothing is sent, and the own profile is not stored in the
        // dictionary.
        var eigenesProfil = ErzeugeEigenesMeshStationsProfil(jetzt);
        if (!MaidenheadLocator.IstGueltigerLocator(eigenesProfil.Locator))
        {
            Fb2lWebStatus = "FB2L-Webkarte wartet: im Stationsprofil fehlt "
                + "ein gültiger Locator.";
            return;
        }

        // The own profile is placed in the shared dictionary without saving, so the heartbeat's
        // neighbour list includes it.
        _meshStationsProfile[eigenesProfil.Rufzeichen] = eigenesProfil;
        var fb2BetriebsprofilDefinition = Fb2BetriebsprofilKatalog.Hole(
            ErmittleFb2Betriebsprofil());
        var fb2ModusName = Fb2ModusKatalog.Hole(
            fb2BetriebsprofilDefinition.SchnellsterErlaubterModus).AnzeigeName;
        var heartbeat = Fb2lWebHeartbeatErzeuger.Erzeuge(
            eigenesProfil,
            _meshStationsProfile.Values,
            links,
            jetzt,
            MeshLinkMaximalesAlter,
            fb2ModusName,
            FrequenzAnzeige,
            fb2BetriebsprofilDefinition.AnzeigeName,
            ErzeugeFb2lWebAppLage());
        var pruefung = Fb2lWebHeartbeatPruefung.Bewerte(heartbeat);
        // A rejected heartbeat does not update _letzteFb2lWebSendung, so the next call may try
        // again at once.
        if (!pruefung.DarfSenden)
        {
            Fb2lWebStatus = pruefung.Status + " " + pruefung.Detail;
            return;
        }

        // The time and the running flag are set before the un-awaited send starts, so overlapping
        // calls return early. This method never clears the flag itself.
        _letzteFb2lWebSendung = jetzt;
        _fb2lWebSendungLaeuft = true;
        Fb2lWebStatus = BeschreibeFb2lWebHeartbeat(heartbeat);
        SendeFb2lWebHeartbeatAsync(
            heartbeat,
            ausloeser);
    }

    /// <summary>
    /// Manual test: refreshes the RC comparison, then forces a heartbeat regardless of the
    /// interval.
    /// </summary>
    [RelayCommand]
    private void PruefeFb2lWebkarte()
    {
        var jetzt = DateTimeOffset.UtcNow;
        AktualisiereFb2lRcAbgleich(jetzt);
        PlaneFb2lWebHeartbeat(
            jetzt,
            ErzeugeMeshLinks(jetzt),
            "manueller FB2L-Test",
            erzwingen: true);
    }

    /// <summary>
    /// A direct link is one whose Von or Nach equals the own callsign, ignoring case. All other
    /// links count as forwarded. For example, 5 links with 2 touching the own station give "davon 2
    /// direkt und 3 weitergereicht". The FB2 part is left out when its total is zero or less.
    /// </summary>
    private static string BeschreibeFb2lWebHeartbeat(
        Fb2lWebHeartbeat heartbeat)
    {
        var fb2Text = heartbeat.Station.Fb2BereitGesamt <= 0
            ? string.Empty
            : $", FB2 {heartbeat.Station.Fb2BereitPunkte}/" +
                $"{heartbeat.Station.Fb2BereitGesamt}";
        var eigeneStation = heartbeat.Station.Rufzeichen;
        var direkteLinks = heartbeat.Links.Count(link =>
            link.Von.Equals(
                eigeneStation,
                StringComparison.OrdinalIgnoreCase) ||
            link.Nach.Equals(
                eigeneStation,
                StringComparison.OrdinalIgnoreCase));
        var weitergereichteLinks = Math.Max(
            0,
            heartbeat.Links.Count - direkteLinks);
        return $"FB2L-Webkarte sendet: " +
            $"{heartbeat.Station.Rufzeichen}, " +
            $"{heartbeat.Stationen.Count} Nachbarprofil(e), " +
            $"{heartbeat.Links.Count} Link(s), davon {direkteLinks} direkt " +
            $"und {weitergereichteLinks} weitergereicht, " +
            $"RX {(heartbeat.Station.AudioRxAktiv ? "aktiv" : "aus")}, " +
            $"TX {(heartbeat.Station.TxAktiv ? "aktiv" : "aus")}, " +
            $"Warteschlange {heartbeat.Station.WarteschlangeAuftraege}" +
            $"{fb2Text}, {BeschreibeFb2lWebLinks(heartbeat)}.";
    }

    /// <summary>
    /// The local source counts as active if PTT, either send engine flag, the test TX or the answer
    /// single shot is running.
    /// </summary>
    private Fb2lWebAppLage ErzeugeFb2lWebAppLage()
    {
        var localSourceActive = PttAktiv ||
            SendemotorLaeuft ||
            _sendemotorLaeuftIntern ||
            _fb2MvpTestTxLaeuft ||
            _fb2MvpAntwortEinzelschussLaeuft;
        var fb2LauffaehigkeitsBewertung =
            ErzeugeFb2LauffaehigkeitsBewertung();

        return new Fb2lWebAppLage(
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            localSourceActive,
            PttAktiv,
            Sendewarteschlange.Count,
            KuerzeFb2lAppStatus(EinfachFb2ZweiStationenLiveStatus),
            fb2LauffaehigkeitsBewertung.ErfuelltePunkte,
            fb2LauffaehigkeitsBewertung.GesamtPunkte,
            KuerzeFb2lAppStatus(fb2LauffaehigkeitsBewertung.Status),
            KuerzeFb2lAppStatus(fb2LauffaehigkeitsBewertung.NaechsteAktion));
    }

    /// <summary>
    /// A null text becomes empty, runs of whitespace collapse to single spaces, and the result is
    /// cut to 120 characters. For example, " a  \n b " becomes "a b".
    /// </summary>
    private static string KuerzeFb2lAppStatus(string text)
    {
        var normalisiert = string.Join(
            " ",
            (text ?? string.Empty).Trim().Split(
                default(char[]),
                StringSplitOptions.RemoveEmptyEntries));
        return normalisiert.Length <= 120
            ? normalisiert
            : normalisiert[..120];
    }

    /// <summary>
    /// Lists at most the first four links as "Nach über Modus". Six links give four entries
    /// followed by ", +2 weitere".
    /// </summary>
    private static string BeschreibeFb2lWebLinks(
        Fb2lWebHeartbeat heartbeat)
    {
        var zusammenfassung = heartbeat.Links.Count == 0
            ? "keine aktiven Links"
            : string.Join(", ", heartbeat.Links.Take(4)
                .Select(link => link.Nach + " über " + link.Modus));
        if (heartbeat.Links.Count > 4)
        {
            zusammenfassung +=
                $", +{heartbeat.Links.Count - 4} weitere";
        }

        return zusammenfassung;
    }
}
