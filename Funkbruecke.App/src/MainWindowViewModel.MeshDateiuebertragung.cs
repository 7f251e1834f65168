/*
 * Prepares retransmissions of file chunks and file NACKs, either directly or over a mesh route,
 * and keeps the transfer rows, the persisted send buffer and its display in step. Missing-chunk
 * requests are looked up in _dateiSendePuffer (DateiId to chunk list), filtered, and pushed to the
 * front of Sendewarteschlange. The mesh paths also compute a route, record outbox entries and keep
 * per-packet observations in _meshDateiPakete. Registering or re-marking an observation rebuilds
 * the file's transfer row. Once a file counts as fully delivered or finally failed, it is dropped
 * from the buffer and its side maps and the buffer is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Requeues the chunks a receiver reported missing for direct (non-mesh) resending, using the
    /// chunks still held in the send buffer.
    /// </summary>
    private void BereiteDateiChunksZurWiederholung(DateiChunkAnforderung anforderung, string ziel)
    {
        // Without buffered chunks nothing can be resent, so the file's row is marked "fehlt" and
        // the requested indices are shown unchanged.
        if (!_dateiSendePuffer.TryGetValue(anforderung.DateiId, out var chunks))
        {
            DateiTransferStatus = "Wiederaufnahme nicht möglich: Datei " + anforderung.Dateiname + " ist nicht im Sendepuffer.";
            AktualisiereDateiTransfer(new DateiTransferZeile(
                anforderung.DateiId,
                anforderung.Dateiname,
                "TX",
                "fehlt",
                "-",
                0,
                FormatiereChunkListe(anforderung.FehlendeChunkIndizes),
                DateiTransferStatus));
            FuegeDiagnoseHinzu("Datei-TX", "Fehler", DateiTransferStatus);
            return;
        }

        // Out-of-range and duplicate indices are dropped and the rest sorted. Example: request [5,
        // 2, 2, 9, -1] for 8 chunks gives [2, 5].
        var vorbereiteteChunks = anforderung.FehlendeChunkIndizes
            .Where(index => index >= 0 && index < chunks.Count)
            .Distinct()
            .OrderBy(index => index)
            .ToArray();

        // The loop runs backwards because each job is inserted at position 0. For [2, 5], chunk 5
        // goes in first, then chunk 2 goes ahead of it, so the queue front reads chunk 2, chunk 5
        // in ascending order.
        for (var i = vorbereiteteChunks.Length - 1; i >= 0; i--)
        {
            var chunk = chunks[vorbereiteteChunks[i]];
            // Each chunk packet takes the next sequence number. The clamp keeps the ushort cast
            // within 0..65535.
            _sequenz++;
            var paket = new FunkbrueckePaket(
                Version: 1,
                Typ: PaketTyp.DateiChunk,
                Prioritaet: PaketPrioritaet.Routine,
                Sequenznummer: (ushort)Math.Clamp(_sequenz, 0, 65535),
                Absender: EigenesRufzeichen,
                Empfaenger: ziel,
                ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                AckErforderlich: true,
                Nutzlast: DateiTransferCodec.KodiereNutzlast(chunk));
            var rahmen = FunkbrueckePaketCodec.Kodiere(paket);
            Sendewarteschlange.Insert(0, new SendeAuftrag(
                "Datei",
                ziel,
                $"{chunk.Dateiname} Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl} Wiederaufnahme",
                "bereit zur Wiederholung",
                rahmen.RahmenText,
                true,
                paket.Sequenznummer));
        }

        DateiTransferStatus = "Wiederaufnahme vorbereitet: " + anforderung.Dateiname + ", Chunk(s) " + FormatiereChunkListe(vorbereiteteChunks) + ".";
        // Progress counts chunks recorded as sent for this file, or 0 when no set exists. Example:
        // 3 sent of 8 shows "3/8" with BerechneProzent(3, 8).
        var gesendete = _dateiTxGesendeteChunks.GetValueOrDefault(anforderung.DateiId)?.Count ?? 0;
        AktualisiereDateiTransfer(new DateiTransferZeile(
            anforderung.DateiId,
            anforderung.Dateiname,
            "TX",
            "Wiederaufnahme",
            gesendete + "/" + chunks.Count,
            BerechneProzent(gesendete, chunks.Count),
            FormatiereChunkListe(vorbereiteteChunks),
            DateiTransferStatus));
        FuegeDiagnoseHinzu("Datei-TX", "Wiederaufnahme", DateiTransferStatus);
    }

    /// <summary>
    /// Sends a NACK for the missing chunks back to the sender over the mesh. The NACK goes to the
    /// route's next hop, not straight to ziel.
    /// </summary>
    private void BereiteDateiNackUeberMesh(DateiEmpfangsErgebnis ergebnis, DateiChunkAnforderung anforderung, string ziel)
    {
        var jetzt = DateTimeOffset.UtcNow;
        // The route is recomputed from the current mesh links at this instant, and the display is
        // updated even when no route is found.
        var route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            ziel,
            ErzeugeMeshLinks(jetzt),
            jetzt,
            6);
        AktualisiereMeshRouteAnzeige(ziel, route);

        if (route == null)
        {
            DateiTransferStatus = "Mesh-Datei-NACK nicht möglich: keine Route nach " + ziel + ".";
            MeshStatus = DateiTransferStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-NACK", "Fehler", DateiTransferStatus);
            return;
        }

        // The mesh packet id is taken as one past the current sequence value. This method does not
        // advance _sequenz itself.
        var paketId = (ushort)Math.Clamp(_sequenz + 1, 0, 65535);
        var weiterleitung = DateiMeshTransferCodec.ErzeugeDateiNackWeiterleitung(
            ziel,
            EigenesRufzeichen,
            anforderung,
            paketId,
            jetzt,
            MeshMaximaleHopsAktuell,
            MeshWeiterleitungGueltigSekunden);
        // The forwarding is recorded before the frame is built and queued.
        MerkeMeshPaket(weiterleitung, "Mesh-Datei-NACK vorbereitet");

        var paket = ErzeugeMeshPaket(route.NaechsterHop, weiterleitung, PaketPrioritaet.Routine);
        var rahmen = FunkbrueckePaketCodec.Kodiere(paket);
        var inhalt = ergebnis.Dateiname + ": fehlend " + FormatiereChunkListe(ergebnis.FehlendeChunkIndizes);
        // The job text embeds " · ID " and the packet id.
        // EntferneSendewarteschlangenEintraegeFuerPakete later matches queued jobs by that id
        // substring.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            "Mesh-Datei-NACK",
            route.NaechsterHop,
            ziel + " via " + route.NaechsterHop + " · " + inhalt + " · ID " + weiterleitung.PaketId,
            "bereit zum Senden",
            rahmen.RahmenText,
            true,
            paket.Sequenznummer));
        // The outbox entry lets the Ausgangskorb helpers below recognise this packet by decoding
        // its forwarding.
        RegistriereMeshAusgangskorbEintrag(weiterleitung, route.NaechsterHop, inhalt, jetzt, false);

        LetzterPaketRahmen = rahmen.RahmenText;
        DateiTransferStatus =
            "Mesh-Datei-NACK für " + ergebnis.Dateiname +
            " vorbereitet: Chunk(s) " + FormatiereChunkListe(ergebnis.FehlendeChunkIndizes) +
            " zurück nach " + ziel + " via " + route.NaechsterHop + ".";
        MeshStatus = DateiTransferStatus;
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Mesh-Datei-NACK", DateiTransferStatus);
        FuegeDiagnoseHinzu("Mesh-Datei-NACK", "OK", DateiTransferStatus);
    }

    /// <summary>
    /// Mesh counterpart of BereiteDateiChunksZurWiederholung. The buffer is checked first, then a
    /// route to ziel is required before any chunk is queued.
    /// </summary>
    private void BereiteDateiChunksZurMeshWiederholung(DateiChunkAnforderung anforderung, string ziel)
    {
        if (!_dateiSendePuffer.TryGetValue(anforderung.DateiId, out var chunks))
        {
            DateiTransferStatus = "Mesh-Wiederaufnahme nicht möglich: Datei " + anforderung.Dateiname + " ist nicht im Sendepuffer.";
            AktualisiereDateiTransfer(new DateiTransferZeile(
                anforderung.DateiId,
                anforderung.Dateiname,
                "TX",
                "fehlt",
                "-",
                0,
                FormatiereChunkListe(anforderung.FehlendeChunkIndizes),
                DateiTransferStatus));
            FuegeDiagnoseHinzu("Mesh-Datei-TX", "Fehler", DateiTransferStatus);
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        var route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            ziel,
            ErzeugeMeshLinks(jetzt),
            jetzt,
            6);
        AktualisiereMeshRouteAnzeige(ziel, route);

        if (route == null)
        {
            DateiTransferStatus = "Mesh-Wiederaufnahme nicht möglich: keine Route nach " + ziel + ".";
            MeshStatus = DateiTransferStatus;
            FuegeDiagnoseHinzu("Mesh-Datei-TX", "Fehler", DateiTransferStatus);
            return;
        }

        // Filtering is the same as in the direct path: only valid, distinct indices, in ascending
        // order.
        var vorbereiteteChunks = anforderung.FehlendeChunkIndizes
            .Where(index => index >= 0 && index < chunks.Count)
            .Distinct()
            .OrderBy(index => index)
            .ToArray();

        // The backwards loop with insertion at index 0 leaves the chunks at the queue front in
        // ascending order.
        for (var i = vorbereiteteChunks.Length - 1; i >= 0; i--)
        {
            var chunk = chunks[vorbereiteteChunks[i]];
            // Each chunk's packet id is computed the same way as in BereiteDateiNackUeberMesh.
            // Whether successive ids differ depends on how _sequenz changes between iterations.
            var paketId = (ushort)Math.Clamp(_sequenz + 1, 0, 65535);
            var weiterleitung = DateiMeshTransferCodec.ErzeugeDateiChunkWeiterleitung(
                ziel,
                EigenesRufzeichen,
                chunk,
                paketId,
                jetzt,
                MeshMaximaleHopsAktuell,
                MeshWeiterleitungGueltigSekunden);
            MerkeMeshPaket(weiterleitung, "Mesh-Datei-Wiederaufnahme vorbereitet");

            var paket = ErzeugeMeshPaket(route.NaechsterHop, weiterleitung, PaketPrioritaet.Routine);
            var rahmen = FunkbrueckePaketCodec.Kodiere(paket);
            var chunkInhalt = DateiMeshTransferCodec.ErzeugeChunkKurztext(chunk) + " Wiederaufnahme";
            Sendewarteschlange.Insert(0, new SendeAuftrag(
                "Mesh-Datei-Resume",
                route.NaechsterHop,
                ziel + " via " + route.NaechsterHop + " · " + chunkInhalt + " · ID " + weiterleitung.PaketId,
                "bereit zur Wiederholung",
                rahmen.RahmenText,
                true,
                paket.Sequenznummer));
            RegistriereMeshAusgangskorbEintrag(weiterleitung, route.NaechsterHop, chunkInhalt, jetzt, false);
            // Each resent chunk gets a "wartet" observation. An incoming mesh ACK can then update
            // it via MarkiereMeshDateiPaketStatus.
            RegistriereMeshDateiPaket(weiterleitung.PaketId, chunk, ziel, "wartet", "Wartet auf Mesh-Datei-ACK nach Wiederaufnahme.");
            // After the loop, LetzterPaketRahmen holds the frame of the lowest-index chunk,
            // because that one is built last.
            LetzterPaketRahmen = rahmen.RahmenText;
        }

        DateiTransferStatus =
            "Mesh-Wiederaufnahme vorbereitet: " + anforderung.Dateiname +
            ", Chunk(s) " + FormatiereChunkListe(vorbereiteteChunks) +
            " nach " + ziel + " via " + route.NaechsterHop + ".";
        var gesendete = _dateiTxGesendeteChunks.GetValueOrDefault(anforderung.DateiId)?.Count ?? 0;
        AktualisiereDateiTransfer(new DateiTransferZeile(
            anforderung.DateiId,
            anforderung.Dateiname,
            "TX",
            "Mesh-Wiederaufnahme",
            gesendete + "/" + chunks.Count,
            BerechneProzent(gesendete, chunks.Count),
            FormatiereChunkListe(vorbereiteteChunks),
            DateiTransferStatus));
        MeshStatus = DateiTransferStatus;
        FuegeDiagnoseHinzu("Mesh-Datei-TX", "Wiederaufnahme", DateiTransferStatus);
    }

    /// <summary>
    /// Stores or replaces the observation for one mesh chunk packet, then rebuilds the file's row.
    /// Blank ids are ignored, so nothing is tracked for them.
    /// </summary>
    private void RegistriereMeshDateiPaket(
        string paketId,
        DateiChunkNutzlast chunk,
        string ziel,
        string status,
        string meldung)
    {
        if (string.IsNullOrWhiteSpace(paketId))
        {
            return;
        }

        // The indexer overwrites any existing observation with the same packet id rather than
        // throwing.
        _meshDateiPakete[paketId] = new MeshDateiPaketBeobachtung(
            paketId,
            chunk.DateiId,
            chunk.Dateiname,
            chunk.ChunkIndex,
            chunk.ChunkAnzahl,
            ziel,
            status,
            meldung);
        AktualisiereMeshDateiTransferAnzeige(chunk.DateiId);
    }

    /// <summary>
    /// Returns false for blank or unknown packet ids and leaves the state unchanged. Otherwise it
    /// replaces only Status and Meldung and refreshes the file's row.
    /// </summary>
    private bool MarkiereMeshDateiPaketStatus(string paketId, string status, string meldung)
    {
        if (string.IsNullOrWhiteSpace(paketId) ||
            !_meshDateiPakete.TryGetValue(paketId, out var beobachtung))
        {
            return false;
        }

        _meshDateiPakete[paketId] = beobachtung with { Status = status, Meldung = meldung };
        AktualisiereMeshDateiTransferAnzeige(beobachtung.DateiId);
        return true;
    }

    /// <summary>
    /// Aggregates all observations for one file, matched case-insensitively, into a single TX row.
    /// The aggregation may also trigger cleanup of the buffer and refresh the work list.
    /// </summary>
    private void AktualisiereMeshDateiTransferAnzeige(string dateiId)
    {
        var beobachtungen = _meshDateiPakete.Values
            .Where(beobachtung => beobachtung.DateiId.Equals(dateiId, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        // With no observations there is nothing to summarise, and cleanup is skipped too.
        if (beobachtungen.Length == 0)
        {
            return;
        }

        var uebersicht = DateiMeshTransferCodec.ErzeugeUebersicht(beobachtungen);
        var offen = FormatiereMeshDateiOffeneChunks(uebersicht);
        AktualisiereDateiTransfer(new DateiTransferZeile(
            uebersicht.DateiId,
            uebersicht.Dateiname,
            "TX",
            uebersicht.Status,
            uebersicht.ZugestellteChunks + "/" + uebersicht.ChunkAnzahl,
            uebersicht.FortschrittProzent,
            offen,
            uebersicht.Meldung));
        DateiTransferStatus = uebersicht.Meldung;
        // Cleanup runs after the row update, so the final delivered or failed state is shown
        // before the buffer entry goes.
        RaeumeDateiSendePufferBeiMeshAbschlussAuf(uebersicht);
        AktualisiereMeshDateiArbeitsliste();
    }

    /// <summary>
    /// Frees buffer resources once a mesh transfer has ended either way. Transfers still open keep
    /// their chunks for later resends.
    /// </summary>
    private void RaeumeDateiSendePufferBeiMeshAbschlussAuf(MeshDateiTransferUebersicht uebersicht)
    {
        var vollstaendigZugestellt = DateiMeshTransferCodec.IstUebertragungAbgeschlossen(uebersicht);
        var endgueltigFehlgeschlagen = DateiMeshTransferCodec.IstUebertragungEndgueltigFehlgeschlagen(uebersicht);
        if (!vollstaendigZugestellt && !endgueltigFehlgeschlagen)
        {
            return;
        }

        // Remove returning false means the file is already gone, so cleanup and saving happen at
        // most once per buffered file.
        if (!_dateiSendePuffer.Remove(uebersicht.DateiId))
        {
            return;
        }

        var ergebnisText = vollstaendigZugestellt ? "vollständig zugestellt" : "endgültig fehlgeschlagen";
        _dateiTxGesendeteChunks.Remove(uebersicht.DateiId);
        _dateiMeshRueckwege.Remove(uebersicht.DateiId);
        // Saving persists the remaining buffer, reflecting the removal.
        SpeichereDateiSendePufferSicher(
            "Datei-Sendepuffer aufgeräumt: " + uebersicht.Dateiname + " ist per Mesh " + ergebnisText + ".");
    }

    /// <summary>
    /// Collects the packet ids of all outbox chunk entries belonging to the file. The set ignores
    /// case, so ids differing only in case count once.
    /// </summary>
    private HashSet<string> FindeMeshDateiPaketIds(string dateiId)
    {
        var paketIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var eintrag in _meshAusgangskorbEintraege)
        {
            if (IstMeshAusgangskorbEintragFuerDatei(eintrag, dateiId, out _))
            {
                paketIds.Add(eintrag.PaketId);
            }
        }

        return paketIds;
    }

    /// <summary>
    /// Returns the target of the first outbox chunk entry for the file, or null if none decodes to
    /// it.
    /// </summary>
    private string? FindeMeshDateiZielAusAusgangskorb(string dateiId)
    {
        foreach (var eintrag in _meshAusgangskorbEintraege)
        {
            if (IstMeshAusgangskorbEintragFuerDatei(eintrag, dateiId, out _))
            {
                return eintrag.ZielRufzeichen;
            }
        }

        return null;
    }

    /// <summary>
    /// The checks short-circuit in order: payload type, then decoding, then null, then a
    /// case-insensitive DateiId match. On any failure the out value is left null.
    /// </summary>
    private static bool IstMeshAusgangskorbEintragFuerDatei(
        MeshAusgangskorbEintrag eintrag,
        string dateiId,
        out DateiChunkNutzlast chunk)
    {
        chunk = null!;
        return eintrag.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase) &&
               DateiMeshTransferCodec.VersucheDateiChunkDekodieren(eintrag.Weiterleitung, out chunk!, out _) &&
               chunk != null &&
               chunk.DateiId.Equals(dateiId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Same pattern as the chunk check, but for "DateiNack" entries decoded as chunk requests.
    /// </summary>
    private static bool IstMeshAusgangskorbNackFuerDatei(
        MeshAusgangskorbEintrag eintrag,
        string dateiId,
        out DateiChunkAnforderung anforderung)
    {
        anforderung = null!;
        return eintrag.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase) &&
               DateiMeshTransferCodec.VersucheDateiNackDekodieren(eintrag.Weiterleitung, out anforderung!, out _) &&
               anforderung != null &&
               anforderung.DateiId.Equals(dateiId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Removes queued jobs whose Inhalt text contains any of the ids. This relies on the " · ID "
    /// text written when jobs are queued.
    /// </summary>
    private void EntferneSendewarteschlangenEintraegeFuerPakete(IReadOnlySet<string> paketIds)
    {
        if (paketIds.Count == 0)
        {
            return;
        }

        // Iterating backwards keeps indices still to be visited valid after RemoveAt.
        for (var i = Sendewarteschlange.Count - 1; i >= 0; i--)
        {
            if (paketIds.Any(paketId => Sendewarteschlange[i].Inhalt.Contains(paketId, StringComparison.OrdinalIgnoreCase)))
            {
                Sendewarteschlange.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Builds the open-chunk column. Example: open [1] and failed [4] gives "offen &lt;list&gt;;
    /// Fehler &lt;list&gt;", and neither gives "-".
    /// </summary>
    private static string FormatiereMeshDateiOffeneChunks(MeshDateiTransferUebersicht uebersicht)
    {
        var teile = new List<string>();
        if (uebersicht.OffeneChunkIndizes.Count > 0)
        {
            teile.Add("offen " + FormatiereChunkListe(uebersicht.OffeneChunkIndizes));
        }

        if (uebersicht.GescheiterteChunkIndizes.Count > 0)
        {
            teile.Add("Fehler " + FormatiereChunkListe(uebersicht.GescheiterteChunkIndizes));
        }

        return teile.Count == 0 ? "-" : string.Join("; ", teile);
    }

    /// <summary>
    /// Rebuilds the in-memory buffer from storage at startup. Any exception is reported as a status
    /// and diagnostic instead of being thrown.
    /// </summary>
    private void LadeDateiSendePufferBeimStart()
    {
        try
        {
            _dateiSendePuffer.Clear();
            foreach (var eintrag in _dateiSendePufferSpeicher.LadeAlle())
            {
                // If storage holds the same DateiId twice, the later entry wins.
                _dateiSendePuffer[eintrag.DateiId] = eintrag.Chunks;
                // TryAdd creates an empty sent-chunk set only where none exists, so existing sent
                // counts are kept.
                _dateiTxGesendeteChunks.TryAdd(eintrag.DateiId, []);
            }

            var status = _dateiSendePuffer.Count == 0
                ? "Datei-Sendepuffer bereit: keine gespeicherten Dateien. Datei: " + _dateiSendePufferSpeicher.DateiPfad
                : "Datei-Sendepuffer geladen: " + _dateiSendePuffer.Count + " Datei(en) für Resume. Datei: " + _dateiSendePufferSpeicher.DateiPfad;
            DateiSendePufferStatus = status;
            AktualisiereDateiSendePufferAnzeige();
            FuegeDiagnoseHinzu("Datei-Puffer", "OK", status);
        }
        catch (Exception ex)
        {
            DateiSendePufferStatus = "Datei-Sendepuffer konnte nicht geladen werden: " + ex.Message;
            FuegeDiagnoseHinzu("Datei-Puffer", "Fehler", DateiSendePufferStatus);
        }
    }

    /// <summary>
    /// Persists every buffered file. A failure is reported as a status and diagnostic rather than
    /// thrown, so callers continue.
    /// </summary>
    private void SpeichereDateiSendePufferSicher(string meldung)
    {
        try
        {
            _dateiSendePufferSpeicher.Speichere(_dateiSendePuffer.Values);
            DateiSendePufferStatus = meldung + " " + _dateiSendePuffer.Count + " Datei(en) unter " + _dateiSendePufferSpeicher.DateiPfad + ".";
            FuegeDiagnoseHinzu("Datei-Puffer", "OK", DateiSendePufferStatus);

            AktualisiereDateiSendePufferAnzeige();
        }
        catch (Exception ex)
        {
            DateiSendePufferStatus = "Datei-Sendepuffer konnte nicht gespeichert werden: " + ex.Message;
            FuegeDiagnoseHinzu("Datei-Puffer", "Fehler", DateiSendePufferStatus);
        }
    }

    /// <summary>
    /// Rebuilds the buffer list shown to the user, one row per non-empty chunk list, sorted by the
    /// first chunk's file name ignoring case.
    /// </summary>
    private void AktualisiereDateiSendePufferAnzeige()
    {
        // The selected id is captured before Clear so the same file can be reselected afterwards.
        var ausgewaehlteDateiId = AusgewaehlterDateiSendePuffer?.DateiId;
        DateiSendePuffer.Clear();

        foreach (var chunks in _dateiSendePuffer.Values
                     .Where(chunks => chunks.Count > 0)
                     .OrderBy(chunks => chunks[0].Dateiname, StringComparer.OrdinalIgnoreCase))
        {
            var chunk = chunks[0];
            var meshZiel = FindeMeshDateiZielAusAusgangskorb(chunk.DateiId);
            var resume = DateiMeshTransferCodec.PruefeResumeBereitschaft(chunk.DateiId, chunks, _meshAusgangskorbEintraege);
            var meshDateiGefunden = !string.IsNullOrWhiteSpace(meshZiel);
            // A file with a mesh target in the outbox is shown as mesh-resumable or needing a
            // check. Files without one are treated as direct resends.
            var status = meshDateiGefunden
                ? (resume.ResumeMoeglich ? "Mesh-Resume bereit" : "Mesh prüfen")
                : "Direkt-Resume bereit";
            var offen = resume.OffeneChunkIndizes.Count == 0
                ? "-"
                : FormatiereChunkListe(resume.OffeneChunkIndizes);
            var hinweis = meshDateiGefunden
                ? resume.Meldung
                : "Direkter Sendepuffer: " + chunk.Dateiname + ", " + chunks.Count + "/" + chunk.ChunkAnzahl + " Chunk(s) lokal verfügbar.";
            // The count column compares held chunks with the first chunk's ChunkAnzahl, for
            // example "6/8". Without a mesh target, LeitstationRufzeichen is shown as the target.
            DateiSendePuffer.Add(new DateiSendePufferZeile(
                chunk.DateiId,
                chunk.Dateiname,
                chunks.Count + "/" + chunk.ChunkAnzahl,
                DateiTransferCodec.FormatiereDateigroesse(chunk.BytesGesamt),
                meshZiel ?? LeitstationRufzeichen,
                status,
                offen,
                hinweis));
        }

        // The previous selection is kept when its id is still listed. Otherwise the first row is
        // selected, or null when the list is empty.
        AusgewaehlterDateiSendePuffer = DateiSendePuffer.FirstOrDefault(
                                             zeile =>
                                                 !string.IsNullOrWhiteSpace(ausgewaehlteDateiId) &&
                                                 zeile.DateiId.Equals(ausgewaehlteDateiId, StringComparison.OrdinalIgnoreCase))
                                         ?? DateiSendePuffer.FirstOrDefault();

        // This summary replaces whatever DateiSendePufferStatus a caller set just before, such as
        // the load or save message.
        DateiSendePufferStatus = DateiSendePuffer.Count == 0
            ? "Datei-Sendepuffer leer. Datei: " + _dateiSendePufferSpeicher.DateiPfad
            : "Datei-Sendepuffer: " + DateiSendePuffer.Count + " Datei(en), ausgewählt: " + (AusgewaehlterDateiSendePuffer?.Dateiname ?? "keine") + ".";
    }
}
