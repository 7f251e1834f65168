/*
 * Handles received mesh frames at this station and prepares the frames sent back in reply.
 * VerarbeiteMeshWeiterleitung decodes the mesh payload, drops expired and already-seen packet IDs,
 * and then either delivers locally (text, file chunk, file NACK, delivery acknowledgement, error)
 * or relays toward the end target along a loop-free route. Deliveries lead to
 * BereiteMeshZustellbestaetigungVor, and TTL, hop-limit and no-route drops lead to
 * BereiteMeshFehlerAntwortVor. Both build a new mesh frame routed back to the original sender and
 * put it at the head of Sendewarteschlange. Incoming acknowledgements and errors update the outbox
 * entries in _meshAusgangskorbEintraege, the file packet status and the matching TX line in
 * Nachrichten.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Returns false only when the mesh payload cannot be decoded. Every later outcome returns
    /// true, including drops for TTL, duplicates, hop limit or missing route, so the caller treats
    /// the frame as handled and the reason is written to MeshStatus and the monitors instead.
    /// </summary>
    private bool VerarbeiteMeshWeiterleitung(Funkbruecke.Core.Kern.FunkbrueckePaket paket)
    {
        // Decoding comes first because every later step reads fields of the decoded payload. The
        // null check covers a decoder that reports success without producing a value.
        if (!Funkbruecke.Core.Kern.MeshWeiterleitungCodec.VersucheDekodieren(paket.Nutzlast, out var weiterleitung, out var fehler) || weiterleitung is null)
        {
            MeshStatus = $"Mesh-RX verworfen: {fehler}";
            FuegeDiagnoseHinzu("Mesh", "Fehler", MeshStatus);
            return false;
        }

        // The link-level ACK is prepared before the TTL and duplicate checks. A frame addressed to
        // this station therefore gets its ACK even if it is then dropped as expired or as a
        // repeat.
        if (AutomatischeAckAntwort && paket.AckErforderlich && IstAnEigeneStation(paket.Empfaenger))
        {
            BereiteAckFuerPaketVor(paket);
        }

        // A single timestamp is taken and passed down to expiry, duplicate registration, route
        // calculation and reply building, so all of them judge the frame against the same instant.
        var jetzt = DateTimeOffset.UtcNow;
        // The minutes figure in the message divides GueltigSekunden by 60; for example, 3600
        // seconds is shown as 60 min. Expired frames still get an error reply, sent through
        // BereiteMeshFehlerAntwortVor.
        if (Funkbruecke.Core.Kern.MeshWeiterleitungCodec.IstAbgelaufen(weiterleitung, jetzt))
        {
            MeshStatus = $"Mesh verworfen: Paket-ID {weiterleitung.PaketId} ist älter als {weiterleitung.GueltigSekunden / 60} min.";
            MeshDuplikatStatus = $"TTL-Schutz aktiv: abgelaufenes Mesh-Paket {weiterleitung.PaketId} gestoppt.";
            FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-TTL", MeshStatus);
            FuegeDiagnoseHinzu("Mesh", "TTL", MeshStatus);
            BereiteMeshFehlerAntwortVor(weiterleitung, "TTL_ABGELAUFEN", MeshStatus, jetzt);
            return true;
        }

        // The expiry check runs before registration, so expired IDs never enter the duplicate
        // memory. A false result means the ID was already registered, and the frame is dropped
        // silently without any reply.
        if (!_meshPaketMerker.RegistriereWennNeu(weiterleitung.PaketId, jetzt))
        {
            MeshStatus = $"Mesh-Duplikat ignoriert: Paket-ID {weiterleitung.PaketId}.";
            MeshDuplikatStatus = $"Duplikat gestoppt: {weiterleitung.PaketId}, {_meshPaketMerker.Anzahl} Paket-ID(s) im Merker.";
            FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-Duplikat", MeshStatus);
            FuegeDiagnoseHinzu("Mesh", "Duplikat", MeshStatus);
            return true;
        }

        // Only a frame that is new and not expired reaches this point, so the origin station is
        // recorded as a participant just once per packet ID.
        MeshDuplikatStatus = $"Mesh-Duplikatschutz aktiv: {weiterleitung.PaketId}, {_meshPaketMerker.Anzahl} Paket-ID(s) gemerkt.";
        AktualisiereTeilnehmer(weiterleitung.UrsprungRufzeichen, "Mesh-Ursprung", "über Mesh", "jetzt");

        // Frames for this station or for the broadcast call sign are delivered here and are never
        // relayed further by this method. Both comparisons ignore case.
        if (weiterleitung.EndzielRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) || weiterleitung.EndzielRufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            // The displayed path is the received path with this station's call sign appended, so
            // it ends at the receiver.
            var zustellPfad = FormatierePfad(ErgaenzePfad(weiterleitung.Pfad, EigenesRufzeichen));
            // The payload kinds are checked in a fixed order: acknowledgement, error, file chunk,
            // file NACK. Any other kind falls through and is shown as a plain text message.
            if (IstMeshZustellbestaetigung(weiterleitung))
            {
                VerarbeiteMeshZustellbestaetigung(weiterleitung, zustellPfad, paket);
                return true;
            }

            if (IstMeshFehler(weiterleitung))
            {
                VerarbeiteMeshFehler(weiterleitung, zustellPfad, paket);
                return true;
            }

            if (IstMeshDateiChunk(weiterleitung))
            {
                VerarbeiteMeshDateiChunk(weiterleitung, zustellPfad, paket, jetzt);
                return true;
            }

            if (IstMeshDateiNack(weiterleitung))
            {
                VerarbeiteMeshDateiNack(weiterleitung, zustellPfad, paket, jetzt);
                return true;
            }

            MeshStatus = $"Mesh zugestellt: {weiterleitung.UrsprungRufzeichen} → {EigenesRufzeichen} über {zustellPfad}.";
            // New message and log lines are inserted at index 0, so the newest entry is always at
            // the top of the list.
            Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", weiterleitung.UrsprungRufzeichen, weiterleitung.EndzielRufzeichen, PaketPrioritaetText(paket.Prioritaet), weiterleitung.Nutzlast, "Mesh zugestellt", ""));
            Logbuch.Insert(0, new LogbuchZeile(DateTime.Now.ToString("HH:mm"), weiterleitung.UrsprungRufzeichen, FrequenzAnzeige, "FunkBrücke Mesh", $"Zugestellt über {zustellPfad}"));
            FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh", MeshStatus);
            FuegeDiagnoseHinzu("Mesh", "RX", MeshStatus);
            // The acknowledgement is prepared only after the message has been recorded.
            // BereiteMeshZustellbestaetigungVor itself skips broadcasts and frames that came from
            // this station.
            BereiteMeshZustellbestaetigungVor(weiterleitung, zustellPfad, jetzt);
            return true;
        }

        // The hop limit applies only to frames that must be relayed; local delivery above ignores
        // RestHops. A value of 0 or below stops the frame and triggers a HOP_LIMIT error reply.
        if (weiterleitung.RestHops <= 0)
        {
            MeshStatus = $"Mesh gestoppt: Hop-Limit für Ziel {weiterleitung.EndzielRufzeichen} erreicht.";
            FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh", MeshStatus);
            FuegeDiagnoseHinzu("Mesh", "Fehler", MeshStatus);
            BereiteMeshFehlerAntwortVor(weiterleitung, "HOP_LIMIT", MeshStatus, jetzt);
            return true;
        }

        // Visited stations are the received path plus this station. For example, with path [A, B],
        // this station C and target D, links to A, B and C are removed and a link to D stays.
        var besuchteStationen = new HashSet<string>(weiterleitung.Pfad, StringComparer.OrdinalIgnoreCase) { EigenesRufzeichen };
        // A link to the end target is kept even if that station already appears in the path.
        // Without this exception, a target that had already been passed could never be reached
        // again.
        var links = ErzeugeMeshLinks(jetzt)
            .Where(link => !besuchteStationen.Contains(link.NachRufzeichen) || link.NachRufzeichen.Equals(weiterleitung.EndzielRufzeichen, StringComparison.OrdinalIgnoreCase))
            .ToArray();
        var route = Funkbruecke.Core.Kern.MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, weiterleitung.EndzielRufzeichen, links, jetzt);
        // The route display is updated before the null check, so a failed route search also shows
        // up in the route view.
        AktualisiereMeshRouteAnzeige(weiterleitung.EndzielRufzeichen, route);
        // When no route remains after the visited stations are filtered out, the sender receives a
        // KEINE_ROUTE error reply.
        if (route is null)
        {
            MeshStatus = $"Mesh kann {weiterleitung.EndzielRufzeichen} nicht weiterleiten: keine schleifenfreie Route.";
            FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh", MeshStatus);
            FuegeDiagnoseHinzu("Mesh", "Fehler", MeshStatus);
            BereiteMeshFehlerAntwortVor(weiterleitung, "KEINE_ROUTE", MeshStatus, jetzt);
            return true;
        }

        var weiterleitungsPfad = ErgaenzePfad(weiterleitung.Pfad, EigenesRufzeichen);
        // The `with` copy keeps every other field of the received payload. It only appends this
        // station to the path and lowers RestHops by one, so a frame received with 1 remaining hop
        // leaves with 0 and will be stopped at the next relay unless that station is the target.
        var weitergeleiteteNutzlast = Funkbruecke.Core.Kern.MeshWeiterleitungCodec.Normalisiere(weiterleitung with
        {
            Pfad = weiterleitungsPfad,
            RestHops = weiterleitung.RestHops - 1
        }, jetzt);
        // The outgoing frame is addressed to the next hop of the route, not to the end target. The
        // received priority is carried over.
        var weitergeleitetesPaket = ErzeugeMeshPaket(route.NaechsterHop, weitergeleiteteNutzlast, paket.Prioritaet);
        var kodiert = Funkbruecke.Core.Kern.FunkbrueckePaketCodec.Kodiere(weitergeleitetesPaket);
        // The relay job is inserted at index 0, ahead of older queued jobs.
        Sendewarteschlange.Insert(0, new SendeAuftrag("Mesh-Relay", route.NaechsterHop, $"{weiterleitung.EndzielRufzeichen} via {route.NaechsterHop} · ID {weitergeleiteteNutzlast.PaketId}", "bereit zur Weiterleitung", kodiert.RahmenText, true, weitergeleitetesPaket.Sequenznummer));
        LetzterPaketRahmen = kodiert.RahmenText;
        MeshStatus = $"Mesh weitergeleitet: {weiterleitung.UrsprungRufzeichen} → {weiterleitung.EndzielRufzeichen} via {route.NaechsterHop}, ID {weitergeleiteteNutzlast.PaketId}.";
        PaketStatus = $"FB1-Mesh-Relay Sequenz {weitergeleitetesPaket.Sequenznummer}: {route.HopAnzahl} Hop(s), Sicherheit {route.SicherheitProzent} %.";
        FuegePaketMonitorHinzu("TX", weitergeleitetesPaket.Sequenznummer.ToString(), "Mesh-Relay", MeshStatus);
        FuegeDiagnoseHinzu("Mesh", "Relay", MeshStatus);
        return true;
    }

    /// <summary>
    /// The payload-kind checks compare the NutzlastArt text without regard to case.
    /// </summary>
    private static bool IstMeshZustellbestaetigung(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => weiterleitung.NutzlastArt.Equals("Zustellbestaetigung", StringComparison.OrdinalIgnoreCase);

    private static bool IstMeshFehler(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => weiterleitung.NutzlastArt.Equals("Fehler", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True for acknowledgements and errors, the two control payload kinds.
    /// </summary>
    private static bool IstMeshSteuerNutzlast(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => IstMeshZustellbestaetigung(weiterleitung) || IstMeshFehler(weiterleitung);

    private static bool IstMeshDateiChunk(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => weiterleitung.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase);

    private static bool IstMeshDateiNack(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => weiterleitung.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Hands a mesh file chunk to the ordinary file-chunk handling and then acknowledges it end to
    /// end. A decode failure only sets DateiTransferStatus and sends no acknowledgement.
    /// </summary>
    private void VerarbeiteMeshDateiChunk(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung, string pfad, Funkbruecke.Core.Kern.FunkbrueckePaket paket, DateTimeOffset jetzt)
    {
        if (!Funkbruecke.Core.Kern.DateiMeshTransferCodec.VersucheDateiChunkDekodieren(weiterleitung, out var chunk, out var fehler) || chunk is null)
        {
            DateiTransferStatus = $"Mesh-Datei-Chunk verworfen: {fehler}";
            FuegeDiagnoseHinzu("Mesh-Datei-RX", "Fehler", DateiTransferStatus);
            return;
        }

        // The origin call sign is stored under the file ID as the return path for this file. A
        // later chunk of the same file overwrites it with its own origin.
        _dateiMeshRueckwege[chunk.DateiId] = weiterleitung.UrsprungRufzeichen;

        // The chunk is rewrapped as a direct DateiChunk packet from the mesh origin to this
        // station. Priority, sequence number and timestamp are taken from the received frame, so
        // VerarbeiteDateiChunkPaket can handle it like a chunk received over a direct link.
        var normalesPaket = new Funkbruecke.Core.Kern.FunkbrueckePaket(
            1,
            Funkbruecke.Core.Kern.PaketTyp.DateiChunk,
            paket.Prioritaet,
            paket.Sequenznummer,
            weiterleitung.UrsprungRufzeichen,
            EigenesRufzeichen,
            paket.ZeitstempelUnix,
            false,
            weiterleitung.Nutzlast,
            "");

        VerarbeiteDateiChunkPaket(normalesPaket);
        // ChunkIndex counts from zero, so the display adds one; index 0 of 5 chunks is shown as
        // 1/5.
        MeshStatus = $"Mesh-Datei-Chunk zugestellt: {chunk.Dateiname} {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl} von {weiterleitung.UrsprungRufzeichen} über {pfad}.";
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", weiterleitung.UrsprungRufzeichen, weiterleitung.EndzielRufzeichen, PaketPrioritaetText(paket.Prioritaet), Funkbruecke.Core.Kern.DateiMeshTransferCodec.ErzeugeChunkKurztext(chunk), $"Mesh-Datei über {pfad}", ""));
        Logbuch.Insert(0, new LogbuchZeile(DateTime.Now.ToString("HH:mm"), weiterleitung.UrsprungRufzeichen, FrequenzAnzeige, "FunkBrücke Mesh-Datei", $"Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl} über {pfad}"));
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-Datei", MeshStatus);
        FuegeDiagnoseHinzu("Mesh-Datei-RX", "OK", MeshStatus);
        // Each accepted chunk gets its own end-to-end acknowledgement, using the chunk frame's
        // packet ID.
        BereiteMeshZustellbestaetigungVor(weiterleitung, pfad, jetzt);
    }

    /// <summary>
    /// A file NACK lists the chunk indices that the origin station is still missing. This station
    /// queues those chunks to be sent again over the mesh and then acknowledges the NACK.
    /// </summary>
    private void VerarbeiteMeshDateiNack(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung, string pfad, Funkbruecke.Core.Kern.FunkbrueckePaket paket, DateTimeOffset jetzt)
    {
        if (!Funkbruecke.Core.Kern.DateiMeshTransferCodec.VersucheDateiNackDekodieren(weiterleitung, out var anforderung, out var fehler) || anforderung is null)
        {
            DateiTransferStatus = $"Mesh-Datei-NACK verworfen: {fehler}";
            FuegeDiagnoseHinzu("Mesh-Datei-NACK", "Fehler", DateiTransferStatus);
            return;
        }

        // The NACK's origin is passed as the recipient, so the repeated chunks go back to the
        // station that asked for them.
        BereiteDateiChunksZurMeshWiederholung(anforderung, weiterleitung.UrsprungRufzeichen);
        MeshStatus = $"Mesh-Datei-NACK empfangen: {anforderung.Dateiname}, Chunk(s) {FormatiereChunkListe(anforderung.FehlendeChunkIndizes)} von {weiterleitung.UrsprungRufzeichen} über {pfad}.";
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", weiterleitung.UrsprungRufzeichen, weiterleitung.EndzielRufzeichen, "Wichtig", $"{anforderung.Dateiname}: fehlend {FormatiereChunkListe(anforderung.FehlendeChunkIndizes)}", "Mesh-Datei-NACK", ""));
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-Datei-NACK", MeshStatus);
        FuegeDiagnoseHinzu("Mesh-Datei-NACK", "RX", MeshStatus);
        BereiteMeshZustellbestaetigungVor(weiterleitung, pfad, jetzt);
    }

    /// <summary>
    /// Handles an acknowledgement that came back for a packet this station sent. No reply is sent,
    /// so acknowledgements never produce further acknowledgements.
    /// </summary>
    private void VerarbeiteMeshZustellbestaetigung(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung, string pfad, Funkbruecke.Core.Kern.FunkbrueckePaket paket)
    {
        if (!Funkbruecke.Core.Kern.MeshZustellbestaetigungCodec.VersucheDekodieren(weiterleitung.Nutzlast, out var bestaetigung, out var fehler) || bestaetigung is null)
        {
            MeshZustellStatus = $"Mesh-Zustellbestätigung verworfen: {fehler}";
            FuegeDiagnoseHinzu("Mesh-ACK", "Fehler", MeshZustellStatus);
            return;
        }

        MeshZustellStatus = $"Mesh-Zustellung bestätigt: {bestaetigung.OriginalPaketId} bei {bestaetigung.BestaetigerRufzeichen} über {pfad}.";
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", bestaetigung.BestaetigerRufzeichen, bestaetigung.UrsprungRufzeichen, "Routine", bestaetigung.Meldung, $"Mesh-ACK für {bestaetigung.OriginalPaketId}", ""));
        // Marking the packet delivered updates the outbox, the file packet status and the TX
        // message line, all matched on OriginalPaketId.
        MarkiereMeshNachrichtZugestellt(bestaetigung);
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-ACK", MeshZustellStatus);
        FuegeDiagnoseHinzu("Mesh-ACK", "OK", MeshZustellStatus);
    }

    /// <summary>
    /// Handles an error reply for a packet this station sent. Like acknowledgements, an error reply
    /// produces no reply of its own.
    /// </summary>
    private void VerarbeiteMeshFehler(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung, string pfad, Funkbruecke.Core.Kern.FunkbrueckePaket paket)
    {
        if (!Funkbruecke.Core.Kern.MeshFehlerCodec.VersucheDekodieren(weiterleitung.Nutzlast, out var fehlerAntwort, out var fehler) || fehlerAntwort is null)
        {
            MeshFehlerStatus = $"Mesh-Fehlerantwort verworfen: {fehler}";
            FuegeDiagnoseHinzu("Mesh-Fehler", "Fehler", MeshFehlerStatus);
            return;
        }

        MeshFehlerStatus = $"Mesh-Fehler empfangen: {fehlerAntwort.OriginalPaketId}, {fehlerAntwort.FehlerCode} von {fehlerAntwort.MelderRufzeichen} über {pfad}.";
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", fehlerAntwort.MelderRufzeichen, fehlerAntwort.UrsprungRufzeichen, "Wichtig", fehlerAntwort.Meldung, $"Mesh-Fehler {fehlerAntwort.FehlerCode} für {fehlerAntwort.OriginalPaketId}", ""));
        // This marks the original packet as failed in the outbox, in the file packet status and in
        // the matching TX message line.
        MarkiereMeshNachrichtFehlgeschlagen(fehlerAntwort);
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-Fehler", MeshFehlerStatus);
        FuegeDiagnoseHinzu("Mesh-Fehler", "RX", MeshFehlerStatus);
    }

    /// <summary>
    /// Builds an end-to-end acknowledgement for a delivered frame and queues it toward the frame's
    /// origin. The route is computed from scratch here rather than by reversing the received path.
    /// </summary>
    private void BereiteMeshZustellbestaetigungVor(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast empfangeneWeiterleitung, string zustellPfad, DateTimeOffset jetzt)
    {
        // Broadcasts are never acknowledged, and neither are frames whose origin is this station,
        // since the reply would be addressed to itself.
        if (empfangeneWeiterleitung.EndzielRufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase)
            || empfangeneWeiterleitung.UrsprungRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            MeshZustellStatus = "Mesh-Zustellbestätigung übersprungen: Broadcast oder eigener Ursprung.";
            return;
        }

        // The return route uses every current link, without the visited-station filter that
        // relaying applies.
        var rueckroute = Funkbruecke.Core.Kern.MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, empfangeneWeiterleitung.UrsprungRufzeichen, ErzeugeMeshLinks(jetzt), jetzt);
        if (rueckroute is null)
        {
            MeshZustellStatus = $"Mesh-Zustellbestätigung nicht möglich: keine Rückroute zu {empfangeneWeiterleitung.UrsprungRufzeichen}.";
            FuegeDiagnoseHinzu("Mesh-ACK", "Fehler", MeshZustellStatus);
            return;
        }

        // The acknowledgement refers to the received packet ID and carries the delivery path, so
        // the sender can match it to its outbox entry.
        var bestaetigung = new Funkbruecke.Core.Kern.MeshZustellbestaetigungNutzlast(
            empfangeneWeiterleitung.PaketId,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            empfangeneWeiterleitung.EndzielRufzeichen,
            EigenesRufzeichen,
            jetzt.ToUnixTimeSeconds(),
            zustellPfad,
            "Ende-zu-Ende-Zustellung im Mesh bestätigt.");
        // The sequence number is _sequenz plus one, limited to the ushort range; at _sequenz 65535
        // the sum 65536 is clamped to 65535. The value feeds the new packet ID.
        var sequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        // The acknowledgement travels as its own mesh frame with a fresh packet ID, a path that
        // starts with this station, the current hop budget, and the NutzlastArt value that
        // IstMeshZustellbestaetigung recognizes at the receiving end.
        var weiterleitung = Funkbruecke.Core.Kern.MeshWeiterleitungCodec.Normalisiere(new Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast(
            empfangeneWeiterleitung.UrsprungRufzeichen,
            EigenesRufzeichen,
            [EigenesRufzeichen],
            MeshMaximaleHopsAktuell,
            Funkbruecke.Core.Kern.MeshZustellbestaetigungCodec.Kodiere(bestaetigung),
            Funkbruecke.Core.Kern.MeshPaketKennung.Erzeuge(EigenesRufzeichen, sequenz, jetzt),
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Zustellbestaetigung"), jetzt);
        MerkeMeshPaket(weiterleitung, "Zustellbestätigung vorbereitet");
        // Acknowledgements are sent at Routine priority, while error replies below use Wichtig.
        var paket = ErzeugeMeshPaket(rueckroute.NaechsterHop, weiterleitung, Funkbruecke.Core.Kern.PaketPrioritaet.Routine);
        var kodiert = Funkbruecke.Core.Kern.FunkbrueckePaketCodec.Kodiere(paket);
        // Like relays, the job goes to the head of the send queue, and LetzterPaketRahmen then
        // holds its encoded frame.
        Sendewarteschlange.Insert(0, new SendeAuftrag("Mesh-ACK", rueckroute.NaechsterHop, $"{empfangeneWeiterleitung.PaketId} via {rueckroute.NaechsterHop} · ID {weiterleitung.PaketId}", "bereit zur Zustellbestätigung", kodiert.RahmenText, true, paket.Sequenznummer));
        LetzterPaketRahmen = kodiert.RahmenText;
        MeshZustellStatus = $"Mesh-Zustellbestätigung vorbereitet: {empfangeneWeiterleitung.PaketId} zurück zu {empfangeneWeiterleitung.UrsprungRufzeichen} via {rueckroute.NaechsterHop}.";
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Mesh-ACK", MeshZustellStatus);
        FuegeDiagnoseHinzu("Mesh-ACK", "TX", MeshZustellStatus);
    }

    /// <summary>
    /// Builds an error reply for a frame that was dropped on its way and routes it back toward the
    /// frame's origin. Its structure matches BereiteMeshZustellbestaetigungVor, with an error
    /// payload instead of an acknowledgement.
    /// </summary>
    private void BereiteMeshFehlerAntwortVor(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast empfangeneWeiterleitung, string fehlerCode, string meldung, DateTimeOffset jetzt)
    {
        // Errors are answered only for Text, DateiChunk and DateiNack payloads. Acknowledgements
        // and errors that fail never produce further error frames. Broadcasts and frames from this
        // station are skipped as well.
        if (!SollMeshFehlerAntwortBekommen(empfangeneWeiterleitung)
            || empfangeneWeiterleitung.EndzielRufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase)
            || empfangeneWeiterleitung.UrsprungRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            MeshFehlerStatus = "Mesh-Fehlerantwort übersprungen: Broadcast, eigener Ursprung oder Steuerrahmen.";
            return;
        }

        var rueckroute = Funkbruecke.Core.Kern.MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, empfangeneWeiterleitung.UrsprungRufzeichen, ErzeugeMeshLinks(jetzt), jetzt);
        if (rueckroute is null)
        {
            MeshFehlerStatus = $"Mesh-Fehlerantwort nicht möglich: keine Rückroute zu {empfangeneWeiterleitung.UrsprungRufzeichen}.";
            FuegeDiagnoseHinzu("Mesh-Fehler", "Fehler", MeshFehlerStatus);
            return;
        }

        // The reported path includes this station, so it shows where the frame was stopped.
        var fehlerNutzlast = new Funkbruecke.Core.Kern.MeshFehlerNutzlast(
            empfangeneWeiterleitung.PaketId,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            empfangeneWeiterleitung.EndzielRufzeichen,
            EigenesRufzeichen,
            fehlerCode,
            jetzt.ToUnixTimeSeconds(),
            FormatierePfad(ErgaenzePfad(empfangeneWeiterleitung.Pfad, EigenesRufzeichen)),
            meldung);
        // Uses the same clamped next-sequence calculation as the acknowledgement path, feeding a
        // new packet ID.
        var sequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        var weiterleitung = Funkbruecke.Core.Kern.MeshWeiterleitungCodec.Normalisiere(new Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast(
            empfangeneWeiterleitung.UrsprungRufzeichen,
            EigenesRufzeichen,
            new[] { EigenesRufzeichen },
            MeshMaximaleHopsAktuell,
            Funkbruecke.Core.Kern.MeshFehlerCodec.Kodiere(fehlerNutzlast),
            Funkbruecke.Core.Kern.MeshPaketKennung.Erzeuge(EigenesRufzeichen, sequenz, jetzt),
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Fehler"), jetzt);
        MerkeMeshPaket(weiterleitung, "Fehlerantwort vorbereitet");
        var paket = ErzeugeMeshPaket(rueckroute.NaechsterHop, weiterleitung, Funkbruecke.Core.Kern.PaketPrioritaet.Wichtig);
        var kodiert = Funkbruecke.Core.Kern.FunkbrueckePaketCodec.Kodiere(paket);
        Sendewarteschlange.Insert(0, new SendeAuftrag("Mesh-Fehler", rueckroute.NaechsterHop, $"{empfangeneWeiterleitung.PaketId} via {rueckroute.NaechsterHop} · {fehlerCode}", "bereit zur Fehlerantwort", kodiert.RahmenText, true, paket.Sequenznummer));
        LetzterPaketRahmen = kodiert.RahmenText;
        MeshFehlerStatus = $"Mesh-Fehlerantwort vorbereitet: {fehlerCode} für {empfangeneWeiterleitung.PaketId} zurück zu {empfangeneWeiterleitung.UrsprungRufzeichen} via {rueckroute.NaechsterHop}.";
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Mesh-Fehler", MeshFehlerStatus);
        FuegeDiagnoseHinzu("Mesh-Fehler", "TX", MeshFehlerStatus);
    }

    /// <summary>
    /// Lists the payload kinds that may trigger an error reply. Any NutzlastArt not listed here,
    /// including unknown kinds, gets none.
    /// </summary>
    private static bool SollMeshFehlerAntwortBekommen(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung)
        => weiterleitung.NutzlastArt.Equals("Text", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matching uses OriginalPaketId against the outbox, the file packet status and the message
    /// list.
    /// </summary>
    private void MarkiereMeshNachrichtZugestellt(Funkbruecke.Core.Kern.MeshZustellbestaetigungNutzlast bestaetigung)
    {
        MarkiereMeshAusgangskorbZugestellt(bestaetigung);
        MarkiereMeshDateiPaketStatus(bestaetigung.OriginalPaketId, "zugestellt", $"Mesh-Datei-Chunk bestätigt bei {bestaetigung.BestaetigerRufzeichen}.");

        // The TX line is found by a case-insensitive substring match of the packet ID in its
        // Status text. Because lines are inserted at index 0, the first hit is the newest matching
        // line.
        for (var index = 0; index < Nachrichten.Count; index++)
        {
            var zeile = Nachrichten[index];
            if (zeile.Richtung.Equals("TX", StringComparison.OrdinalIgnoreCase) && zeile.Status.Contains(bestaetigung.OriginalPaketId, StringComparison.OrdinalIgnoreCase))
            {
                Nachrichten[index] = zeile with { Status = $"Mesh zugestellt bei {bestaetigung.BestaetigerRufzeichen}, ID {bestaetigung.OriginalPaketId}" };
                // Only the first matching line is updated, and the loop stops there.
                return;
            }
        }
    }

    /// <summary>
    /// Mirrors MarkiereMeshNachrichtZugestellt, with the error code and the reporting station
    /// written into each status.
    /// </summary>
    private void MarkiereMeshNachrichtFehlgeschlagen(Funkbruecke.Core.Kern.MeshFehlerNutzlast fehlerAntwort)
    {
        MarkiereMeshAusgangskorbFehlgeschlagen(fehlerAntwort);
        MarkiereMeshDateiPaketStatus(fehlerAntwort.OriginalPaketId, "fehlgeschlagen", $"{fehlerAntwort.FehlerCode} von {fehlerAntwort.MelderRufzeichen}: {fehlerAntwort.Meldung}");
        for (var index = 0; index < Nachrichten.Count; index++)
        {
            var zeile = Nachrichten[index];
            if (zeile.Richtung.Equals("TX", StringComparison.OrdinalIgnoreCase) && zeile.Status.Contains(fehlerAntwort.OriginalPaketId, StringComparison.OrdinalIgnoreCase))
            {
                Nachrichten[index] = zeile with { Status = $"Mesh fehlgeschlagen: {fehlerAntwort.FehlerCode} bei {fehlerAntwort.MelderRufzeichen}, ID {fehlerAntwort.OriginalPaketId}" };
                return;
            }
        }
    }

    /// <summary>
    /// Records a sent mesh frame in the outbox so its delivery can be tracked. When istFb2Mesh is
    /// set, only the waiting message changes, and that flag is also stored in the entry.
    /// </summary>
    private void RegistriereMeshAusgangskorbEintrag(Funkbruecke.Core.Kern.MeshWeiterleitungNutzlast weiterleitung, string naechsterHop, string nutzlastKurz, DateTimeOffset jetzt, bool istFb2Mesh = false)
    {
        var statusMeldung = istFb2Mesh
            ? $"FB2-Mesh-Live: wartet auf Rückweg-ACK von {weiterleitung.EndzielRufzeichen}."
            : $"Wartet auf Mesh-ACK von {weiterleitung.EndzielRufzeichen}.";
        // The entry starts in status wartet, with the summary shortened to 80 characters, the
        // counter 1 against MeshAusgangskorbMaximaleSendeversucheAktuell, and a next time of now
        // plus MeshAusgangskorbWiederholIntervall. The full payload is kept in the entry as well.
        var eintrag = new Funkbruecke.Core.Kern.MeshAusgangskorbEintrag(
            weiterleitung.PaketId,
            weiterleitung.EndzielRufzeichen,
            naechsterHop,
            KuerzeText(nutzlastKurz, 80),
            weiterleitung.NutzlastArt,
            jetzt,
            jetzt,
            jetzt + MeshAusgangskorbWiederholIntervall,
            null,
            1,
            MeshAusgangskorbMaximaleSendeversucheAktuell,
            "wartet",
            statusMeldung,
            weiterleitung,
            istFb2Mesh);
        // Registering the same packet ID again replaces the existing entry rather than adding a
        // second one.
        AktualisiereMeshAusgangskorbEintrag(eintrag);
        // The outbox is saved right after each registration.
        SpeichereMeshAusgangskorbSicher($"Mesh-Ausgangskorb gespeichert: {weiterleitung.PaketId} wartet auf Zustellbestätigung.");
    }

    /// <summary>
    /// Works as an upsert keyed by PaketId, compared without regard to case. The first matching
    /// entry is replaced in place, so its list position stays the same; with no match, the entry is
    /// appended at the end.
    /// </summary>
    private void AktualisiereMeshAusgangskorbEintrag(Funkbruecke.Core.Kern.MeshAusgangskorbEintrag eintrag)
    {
        for (var index = 0; index < _meshAusgangskorbEintraege.Count; index++)
        {
            if (_meshAusgangskorbEintraege[index].PaketId.Equals(eintrag.PaketId, StringComparison.OrdinalIgnoreCase))
            {
                _meshAusgangskorbEintraege[index] = eintrag;
                return;
            }
        }

        _meshAusgangskorbEintraege.Add(eintrag);
    }

    /// <summary>
    /// Only the first outbox entry with the acknowledged packet ID changes. If none matches,
    /// nothing is saved and the FB2 status is left as it is.
    /// </summary>
    private void MarkiereMeshAusgangskorbZugestellt(Funkbruecke.Core.Kern.MeshZustellbestaetigungNutzlast bestaetigung)
    {
        for (var index = 0; index < _meshAusgangskorbEintraege.Count; index++)
        {
            var eintrag = _meshAusgangskorbEintraege[index];
            if (!eintrag.PaketId.Equals(bestaetigung.OriginalPaketId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // The delivery time and the update time share one timestamp taken at the moment the
            // acknowledgement is processed.
            var jetzt = DateTimeOffset.UtcNow;
            _meshAusgangskorbEintraege[index] = eintrag with
            {
                Status = "zugestellt",
                ZugestelltAm = jetzt,
                AktualisiertAm = jetzt,
                LetzteMeldung = $"Zugestellt bei {bestaetigung.BestaetigerRufzeichen}."
            };
            // Saving and the FB2 live status refresh happen only after an entry has actually
            // changed.
            SpeichereMeshAusgangskorbSicher($"Mesh-Ausgangskorb aktualisiert: {bestaetigung.OriginalPaketId} zugestellt.");
            AktualisiereFb2MeshLiveStatusAusAusgangskorb();
            return;
        }
    }
}
