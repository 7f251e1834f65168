/*
 * Processes received radio frames in the main window view model. A valid FB1 packet goes to status
 * text, archive, packet monitor, diagnosis, participants, channel watcher and mesh learning, and
 * is then handled by type: ACK, NACK, status, forwarding, form, file chunk or plain message. FB2
 * link beacons and short FB2 beacon envelopes update neighbour modes and learned mesh links, and
 * they can queue a mode probe to that neighbour. A probe is encoded as an FB2 control frame, added
 * to Sendewarteschlange, and then the automatic send engine is scheduled. _sequenz is shared:
 * queueing a probe increments it, and _fb2NachbarModusAushandlungen keeps the last negotiation
 * time for each neighbour.
 */
#nullable enable

using System;
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Handles a packet that has already been decoded, with rahmenText as its raw frame. An
    /// optional compression note is appended to the status lines. The steps that every packet
    /// shares run first and the type-specific branches after them, so ACK, NACK and the mesh
    /// packets that return early are still archived, monitored, learned and added to the
    /// participant list.
    /// </summary>
    private void VerarbeiteEmpfangenesPaket(FunkbrueckePaket paket, string rahmenText, string kompressionsHinweis = "")
    {
        _letztesEmpfangenesPaket = paket;
        // The compatibility verdict only feeds the status and diagnosis text. Processing continues
        // below even when productive use is not allowed.
        AktualisiereProtokollKompatibilitaet(paket);
        var typText = PaketTypText(paket.Typ);
        var prioritaetText = PaketPrioritaetText(paket.Prioritaet);
        var sequenzText = paket.Sequenznummer.ToString();

        EmpfangsStatus = MitKompressionsHinweis($"FB1 RX gültig: {typText} Sequenz {sequenzText} von {paket.Absender} an {paket.Empfaenger}, {rahmenText.Length} Zeichen.", kompressionsHinweis);
        PaketStatus = MitKompressionsHinweis($"FB1 RX Sequenz {sequenzText}: CRC gültig, Typ {typText}.", kompressionsHinweis);

        var empfaengerText = IstAnEigeneStation(paket.Empfaenger)
            ? "Nachricht für diese Station."
            : $"Nicht für diese Station, Ziel {paket.Empfaenger}.";
        // Picks the next-step hint. ACK and NACK get "evaluate feedback". A packet that requests
        // an ACK and is addressed to this station gets "prepare ACK/NACK". Anything else, such as
        // an ACK-requesting packet for another station, gets "keep watching RX".
        var antwortText = paket.Typ is PaketTyp.Ack or PaketTyp.Nack
            ? "Rückmeldung auswerten."
            : paket.AckErforderlich && IstAnEigeneStation(paket.Empfaenger)
                ? "ACK/NACK vorbereiten."
                : "Weiter RX beobachten.";
        SetzeEinfachRxLage(
            paket.Typ is PaketTyp.Ack or PaketTyp.Nack ? "RX: ACK/NACK erkannt." : "RX: FB1-Rahmen erkannt.",
            $"{typText} Sequenz {sequenzText} von {paket.Absender}; {empfaengerText}",
            antwortText);
        // The archive status is derived from the packet with the base word "empfangen", before the
        // type branches decide anything.
        ArchivierePaket(paket, rahmenText, "RX", ErmittleArchivStatus(paket, "empfangen"));
        FuegePaketMonitorHinzu("RX", sequenzText, "OK", MitKompressionsHinweis($"{paket.Absender} → {paket.Empfaenger}: {typText}, {prioritaetText}", kompressionsHinweis));
        FuegeDiagnoseHinzu("FB1-RX", "OK", EmpfangsStatus);
        AktualisiereTeilnehmer(paket.Absender, "Teilnehmer", "RX", "jetzt");
        AktualisiereKanalwaechterAusPaket(paket, rahmenText, "RX");
        LerneMeshAusFb1Paket(paket, "RX");

        // An ACK confirms a pending transmission only when it is addressed to this station, but it
        // is listed in the messages in every case. The early return skips the logbook entry and
        // the automatic ACK, so an ACK is never answered.
        if (paket.Typ == PaketTyp.Ack)
        {
            if (IstAnEigeneStation(paket.Empfaenger))
            {
                MarkiereSendungBestaetigt(paket.Sequenznummer);
            }
            Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", paket.Absender, paket.Empfaenger, prioritaetText, paket.Nutzlast, "ACK übernommen", ""));
            LetztesAckRahmen = "ACK empfangen, keine Antwort nötig.";
            AktualisiereEinfachQsoLage();
            return;
        }

        // A NACK first gets a chance to be a file NACK. When VerarbeiteDateiNackPaket accepts it,
        // the transmission is not marked rejected, and the missing-chunk handling takes over.
        if (paket.Typ == PaketTyp.Nack)
        {
            if (VerarbeiteDateiNackPaket(paket))
            {
                Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", paket.Absender, paket.Empfaenger, prioritaetText, paket.Nutzlast, "Datei-NACK übernommen", ""));
                LetztesAckRahmen = "Datei-NACK empfangen, fehlende Chunks vorbereitet.";
                AktualisiereEinfachQsoLage();
                return;
            }

            if (IstAnEigeneStation(paket.Empfaenger))
            {
                MarkiereSendungAbgelehnt(paket.Sequenznummer);
            }
            Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", paket.Absender, paket.Empfaenger, prioritaetText, paket.Nutzlast, "NACK übernommen", ""));
            LetztesAckRahmen = "NACK empfangen, Wiederholung prüfen.";
            AktualisiereEinfachQsoLage();
            return;
        }

        // Status and forwarding packets leave here only when their mesh handler returns true.
        // Otherwise they fall through and are listed and logged like ordinary messages.
        if (paket.Typ == PaketTyp.Status && VerarbeiteMeshStatusPaket(paket))
        {
            return;
        }

        if (paket.Typ == PaketTyp.Weiterleitung && VerarbeiteMeshWeiterleitung(paket))
        {
            return;
        }

        // Forms and file chunks get extra processing but do not return. They still end up in the
        // message list and logbook below.
        if (paket.Typ == PaketTyp.Formular)
        {
            VerarbeiteFormularPaket(paket);
        }

        if (paket.Typ == PaketTyp.DateiChunk)
        {
            VerarbeiteDateiChunkPaket(paket);
        }

        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", paket.Absender, paket.Empfaenger, prioritaetText, paket.Nutzlast, paket.AckErforderlich ? "ACK erforderlich" : "empfangen", ""));
        Logbuch.Insert(0, new LogbuchZeile(DateTime.Now.ToString("HH:mm"), paket.Absender, FrequenzAnzeige, "FunkBrücke", $"{typText} Sequenz {sequenzText} empfangen"));

        // An automatic ACK needs three things: the setting is on, the packet requests an ACK, and
        // it is addressed to this station. A false result from BereiteAckFuerPaketVor means a
        // reply job already exists, so no duplicate is queued. Every other case, including
        // automatic ACK being switched off, takes the else branch.
        if (AutomatischeAckAntwort && paket.AckErforderlich && IstAnEigeneStation(paket.Empfaenger))
        {
            var ackWurdeVorbereitet = BereiteAckFuerPaketVor(paket);
            PaketStatus = ackWurdeVorbereitet
                ? $"FB1 RX Sequenz {sequenzText}: CRC gültig, ACK vorbereitet."
                : $"FB1 RX Sequenz {sequenzText}: CRC gültig, Antwortauftrag bereits vorhanden.";
            AktualisiereEinfachQsoLage();
        }
        else
        {
            LetztesAckRahmen = "kein ACK erforderlich";
            AktualisiereEinfachQsoLage();
        }
    }

    /// <summary>
    /// Checks the packet against the supported protocol state and publishes the result as a
    /// one-line status. The status holds the check status, area, message, next action and whether
    /// productive processing is allowed. It is also written as a diagnosis entry using the check
    /// status as its level.
    /// </summary>
    private void AktualisiereProtokollKompatibilitaet(FunkbrueckePaket paket)
    {
        var pruefung = FunkbrueckeProtokollstand.PruefeFb1Paket(paket);
        var produktivText = pruefung.ProduktivErlaubt
            ? "produktive Verarbeitung erlaubt"
            : "nur Diagnose/Beobachtung";
        ProtokollKompatibilitaetsStatus = $"{pruefung.Status}: {pruefung.Bereich} · {pruefung.Meldung} Nächster Schritt: {pruefung.NaechsteAktion} ({produktivText}).";
        FuegeDiagnoseHinzu("Protokoll-Kompatibilität", pruefung.Status.ToString(), ProtokollKompatibilitaetsStatus);
    }

    /// <summary>
    /// Takes over a received FB2 link beacon. jetzt is captured once so that the neighbour-mode
    /// negotiation, the existing mesh links and the mesh balance all use the same timestamp. The
    /// order matters: status and load are reported first, then the neighbour mode is stored and
    /// negotiated, then the mesh links are learned, saved and the routes recomputed, and the FB2
    /// planning is refreshed last.
    /// </summary>
    private void VerarbeiteFb2LinkBake(Fb2LinkBake bake, string rahmenText, string quelle)
    {
        var jetzt = DateTimeOffset.UtcNow;
        EmpfangsRahmenEingabe = rahmenText;
        EmpfangsStatus = $"FB2L RX gültig: {bake.Rufzeichen}, Sequenz {bake.Sequenznummer}, {bake.Nachbarn.Count} Nachbar(n), {rahmenText.Length} Zeichen.";
        PaketStatus = $"FB2L RX: {Fb2ModusKatalog.Hole(bake.AktuellerModus).AnzeigeName}, stabil {Fb2ModusKatalog.Hole(bake.StabilerMaximalModus).AnzeigeName}.";
        SetzeEinfachRxLage("RX: FB2-Linkbake erkannt.", $"{bake.Rufzeichen} meldet {bake.Nachbarn.Count} Nachbar(n), stabil {Fb2ModusKatalog.Hole(bake.StabilerMaximalModus).Kurzname}.", "Mesh-Lage aktualisieren und Route prüfen.");
        Fb2PlanStatus = $"FB2L übernommen: {bake.Rufzeichen} meldet stabil {Fb2ModusKatalog.Hole(bake.StabilerMaximalModus).AnzeigeName}, aktuell {Fb2ModusKatalog.Hole(bake.AktuellerModus).AnzeigeName}, Fehler {bake.FehlerrateProzent} %.";
        MeshStatus = $"FB2L-Link-Bake übernommen: {bake.Rufzeichen}, {bake.Nachbarn.Count} Nachbar(n), ACK {bake.AckZeitMs} ms.";
        var funklast = Fb2LinkBakeFunklastBilanz.Bewerte(bake.Nachbarn.Count, 5);
        Fb2LinkBakeFunklastStatus = $"FB2L-Funklast: {funklast.Nachbarn} Nachbar(n), {funklast.Zeichen} Zeichen, {funklast.BakeSekunden:0.0} s in 2-FSK, {funklast.KanalanteilProzent:0.00} % Kanalanteil bei {funklast.IntervallMinuten} min; Reserve {funklast.QsoReserveProzent:0.00} %. {funklast.Bewertung}";
        FuegePaketMonitorHinzu("RX", bake.Sequenznummer.ToString(), "FB2L", $"{bake.Rufzeichen}: {bake.Nachbarn.Count} Nachbar(n), {Fb2ModusKatalog.Hole(bake.AktuellerModus).Kurzname}.");
        FuegeDiagnoseHinzu("FB2-RX", "OK", EmpfangsStatus);
        // The load diagnosis is "OK" only when the load verdict text starts with "OK", ignoring
        // case. Any other verdict is logged as "Warnung".
        FuegeDiagnoseHinzu("FB2L-Funklast", funklast.Bewertung.StartsWith("OK", StringComparison.OrdinalIgnoreCase) ? "OK" : "Warnung", Fb2LinkBakeFunklastStatus);
        UebernehmeFb2LiveRxAndockpunkt(Fb2LiveRxPraxis.BewerteLinkBake(bake, quelle));
        AktualisiereTeilnehmer(bake.Rufzeichen, "FB2-Nachbar", "FB2L", "jetzt");
        MerkeFb2NachbarModusAusBake(bake, "FB2L-Bake");
        BewerteUndPlaneFb2NachbarModusAushandlung(bake, jetzt);
        AktualisiereKanalwaechterAusFb2LinkBake(bake, rahmenText, quelle);

        // The route target is the mesh target callsign, trimmed and upper-cased, so " dl1abc "
        // becomes "DL1ABC". When the field is blank, the control station callsign is used instead.
        var ziel = string.IsNullOrWhiteSpace(MeshZielRufzeichen) ? LeitstationRufzeichen : MeshZielRufzeichen.Trim().ToUpperInvariant();
        var bilanz = Fb2LinkBakeMeshAnbindung.ErzeugeBilanz(EigenesRufzeichen, ziel, bake, ErzeugeMeshLinks(jetzt), jetzt, MeshMaximaleHopsAktuell, MeshLinkMaximalesAlter);
        // Each link from the balance is merged into the learned mesh links before the balance is
        // displayed and the mesh table is saved. That way the saved table and AktualisiereMesh
        // already include the beacon's links.
        foreach (var link in bilanz.Links)
        {
            AktualisiereGelerntenMeshLink(link);
        }
        UebernehmeFb2LinkBakeMeshBilanz(bilanz);
        SpeichereMeshTabelleSicher($"FB2L-Link-Bake von {bake.Rufzeichen} übernommen.");
        AktualisiereMesh();
        AktualisiereFb2Planung();
    }

    /// <summary>
    /// Rebuilds the mesh-attachment table from scratch on every beacon, so rows from an earlier
    /// beacon do not remain. Numeric link values become display strings with their units, for
    /// example quality 87 becomes "87 %". The age in seconds is formatted through FormatiereAlter.
    /// </summary>
    private void UebernehmeFb2LinkBakeMeshBilanz(Fb2LinkBakeMeshBilanz bilanz)
    {
        Fb2LinkBakeMeshAnbindungLinks.Clear();
        foreach (var link in bilanz.LinkZeilen)
        {
            Fb2LinkBakeMeshAnbindungLinks.Add(new Fb2LinkBakeMeshAnbindungZeile(
                link.VonRufzeichen,
                link.NachRufzeichen,
                link.Quelle,
                $"{link.QualitaetProzent} %",
                $"{link.LatenzMs} ms",
                $"{link.VerlustProzent} %",
                $"{link.VertrauenProzent} %",
                FormatiereAlter(TimeSpan.FromSeconds(link.AlterSekunden)),
                link.Modus));
        }

        Fb2LinkBakeMeshAnbindungStatus = $"{bilanz.Status}: {bilanz.Kurzfassung} Direkte Links {bilanz.DirekteLinks}, Nachbarlinks {bilanz.NachbarLinks}, neu {bilanz.NeueLinks}, erneuert {bilanz.ErneuerteLinks}. Vorher: {bilanz.RouteVorher}. Nachher: {bilanz.RouteNachher}. Nächster Schritt: {bilanz.NaechsteAktion}";
        FuegeDiagnoseHinzu("FB2L-Mesh", bilanz.Status, Fb2LinkBakeMeshAnbindungStatus);
    }

    /// <summary>
    /// Decides after a link beacon whether to queue a mode probe to the sending neighbour. Beacons
    /// whose callsign normalises to empty or to this station's own callsign are ignored.
    /// </summary>
    private void BewerteUndPlaneFb2NachbarModusAushandlung(Fb2LinkBake bake, DateTimeOffset jetzt)
    {
        var nachbar = NormalisiereRufzeichen(bake.Rufzeichen, string.Empty);
        if (string.IsNullOrWhiteSpace(nachbar) || nachbar.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        StelleAutomatikEmpfangUndKanalBereit();
        // When the neighbour has never been negotiated with, TryGetValue leaves the default value.
        // The evaluation below turns that default into null so it is not mistaken for a real
        // timestamp.
        _fb2NachbarModusAushandlungen.TryGetValue(nachbar, out var letzteAushandlung);
        // The own channel counts as free only when PTT is off and the channel-free check is either
        // disabled or its lock time has already passed at jetzt.
        var eigenerKanalFrei = !PttAktiv && (!KanalFreiPruefungAktiv || _fb1KanalGesperrtBis <= jetzt);
        var probeBereitsUnterwegs = Sendewarteschlange.Any(auftrag => IstFb2ModusAushandlungsAuftrag(auftrag) && auftrag.Ziel.Equals(nachbar, StringComparison.OrdinalIgnoreCase));
        // Payload has priority. If any due job in the queue is neither a routine mesh beacon nor a
        // mode negotiation, no probe is considered and the skip is logged as "Sparsam".
        if (Sendewarteschlange.Any(auftrag => IstSendeauftragFaellig(auftrag) && !IstAutomatischeMeshRoutineBake(auftrag) && !IstFb2ModusAushandlungsAuftrag(auftrag)))
        {
            Fb2NachbarModusAushandlungStatus = "FB2-Nachbarmodus: Nutzdaten haben Vorrang.";
            Fb2NachbarModusAushandlungDetail = $"{nachbar}: Modusprobe nach 2-FSK-Bake übersprungen, weil Nutzdaten oder QSO-Antworten in der Warteschlange liegen.";
            FuegeDiagnoseHinzu("FB2-Nachbarmodus", "Sparsam", Fb2NachbarModusAushandlungDetail);
            return;
        }

        // Random.Shared.Next(20, 100) gives a value from 20 to 99, so it varies from beacon to
        // beacon. The local limit is the fastest mode allowed by the current operating profile,
        // and the neighbour's profile and current modes come from the beacon.
        var entscheidung = Fb2NachbarModusAushandlung.Bewerte(new Fb2NachbarModusAushandlungsLage(
            EigenesRufzeichen,
            nachbar,
            Fb2BetriebsprofilKatalog.Hole(ErmittleFb2Betriebsprofil()).SchnellsterErlaubterModus,
            bake.ProfilMaximalModus,
            bake.AktuellerModus,
            letzteAushandlung == default ? null : letzteAushandlung,
            jetzt,
            eigenerKanalFrei,
            Fb1HorchfensterAktiv,
            probeBereitsUnterwegs,
            15,
            Random.Shared.Next(20, 100),
            ErmittleGelerntenFb2HinwegModus(nachbar),
            1));
        Fb2NachbarModusAushandlungStatus = entscheidung.Status;
        Fb2NachbarModusAushandlungDetail = entscheidung.Detail;
        FuegeDiagnoseHinzu("FB2-Nachbarmodus", entscheidung.SollProbeEinplanen ? "Probe" : "Sparsam", $"{entscheidung.Detail} {entscheidung.NaechsteAktion}");
        // The negotiation time is stored only after a probe has actually been queued. A decision
        // that declines, or a duplicate probe, therefore does not count as a recent negotiation.
        if (!entscheidung.SollProbeEinplanen)
        {
            return;
        }

        if (!BereiteFb2NachbarModusProbeVor(nachbar, entscheidung, antwort: false))
        {
            return;
        }

        _fb2NachbarModusAushandlungen[nachbar] = jetzt;
        PlaneAutomatischenSendemotor("FB2-Modusprobe nach 2-FSK-Bake vorbereitet");
    }

    /// <summary>
    /// Returns false only when the frame is not a packet frame or its UTF-8 payload does not decode
    /// as a beacon envelope, so the caller can handle it some other way. In every other case it
    /// returns true, including the neighbour's own callsign, invalid beacons and skipped probes.
    /// </summary>
    private bool VerarbeiteFb2BakeUmschlag(Fb2Rahmen rahmen, string quelle)
    {
        if (rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return false;
        }

        if (!Fb2UmschlagCodec.VersucheDekodieren(Encoding.UTF8.GetString(rahmen.Nutzdaten), out var umschlag, out _) || umschlag is null || !umschlag.IstBake)
        {
            return false;
        }

        var nachbar = NormalisiereRufzeichen(umschlag.AbsenderRufzeichen, string.Empty);
        if (string.IsNullOrWhiteSpace(nachbar) || nachbar.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Previews the sequence number the next probe would get without consuming it. The value is
        // clamped to the ushort range, so anything above 65535 stays 65535.
        var naechsteSequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        var bewertung = Fb2BakeKurzCodec.BewerteEmpfang(umschlag, EigenesRufzeichen, naechsteSequenz, "a");
        Fb2NachbarModusAushandlungStatus = bewertung.Status;
        Fb2NachbarModusAushandlungDetail = bewertung.Detail;
        FuegeDiagnoseHinzu("FB2-BAKE", bewertung.IstGueltig ? "OK" : "Verworfen", $"{quelle}: {bewertung.Detail}");
        AktualisiereTeilnehmer(nachbar, "FB2-Nachbar", "BAKE", "jetzt");
        // A rejected beacon, or a valid one without beacon data or a mode request, stops here. The
        // participant list and diagnosis above have already been updated.
        if (!bewertung.IstGueltig || bewertung.Bake is null || bewertung.ModusAnfrage is null)
        {
            return true;
        }

        // The neighbour's mode and topology are stored before the queue checks, so they are kept
        // even when the probe is then skipped.
        var bakeModus = Fb2ModusKurzCodec.ModusAusNummer(bewertung.Bake.ModusNummer);
        MerkeFb2NachbarModus(nachbar, bakeModus, false, "FB2-BAKE-RX", bewertung.Bake.Version, null, null);
        UebernehmeFb2BakeTopologie(nachbar, bewertung.Bake, DateTimeOffset.UtcNow, quelle);
        if (Sendewarteschlange.Any(auftrag => IstSendeauftragFaellig(auftrag) && !IstAutomatischeMeshRoutineBake(auftrag) && !IstFb2ModusAushandlungsAuftrag(auftrag)))
        {
            Fb2NachbarModusAushandlungStatus = "FB2-BAKE: Nutzdaten haben Vorrang.";
            Fb2NachbarModusAushandlungDetail = $"{nachbar}: kurze Modusprobe nach BAKE übersprungen, weil Nutzdaten oder QSO-Antworten in der Warteschlange liegen.";
            FuegeDiagnoseHinzu("FB2-BAKE", "Sparsam", Fb2NachbarModusAushandlungDetail);
            return true;
        }

        // Any queued mode-negotiation job for this neighbour blocks a second probe, whether it is
        // a probe or an answer.
        if (Sendewarteschlange.Any(auftrag => IstFb2ModusAushandlungsAuftrag(auftrag) && auftrag.Ziel.Equals(nachbar, StringComparison.OrdinalIgnoreCase)))
        {
            Fb2NachbarModusAushandlungStatus = "FB2-BAKE: Modusprobe steht bereits an.";
            Fb2NachbarModusAushandlungDetail = $"{nachbar}: keine zweite Modusprobe einreihen.";
            return true;
        }

        // _sequenz is consumed only after every check has passed. The mode request from the
        // evaluation is re-stamped with this number before it is encoded.
        _sequenz++;
        var sequenz = (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue);
        var anfrageText = Fb2UmschlagCodec.Kodiere(bewertung.ModusAnfrage with { Sequenznummer = sequenz });
        // The frame is sent in the beacon mode limited by the operating profile. The job
        // description and the detail text, however, name the unlimited beacon mode,
        // probeDefinition.
        var sendeModus = Fb2BetriebsprofilKatalog.BegrenzeModus(ErmittleFb2Betriebsprofil(), bakeModus);
        var sendeDefinition = Fb2ModusKatalog.Hole(sendeModus);
        var probeRahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Steuerung, sendeModus, sequenz, EigenesRufzeichen, nachbar, Encoding.UTF8.GetBytes(anfrageText));
        var kompressionsHinweis = FormatiereKompressionsHinweis(probeRahmen);
        var probeDefinition = Fb2ModusKatalog.Hole(bakeModus);
        Sendewarteschlange.Add(new SendeAuftrag(
            "FB2-MODUS-PROBE",
            nachbar,
            $"Kurze Modusprobe {probeDefinition.Kurzname} nach BAKE",
            $"bereit zum Senden · {sendeDefinition.AnzeigeName}",
            probeRahmen.RahmenText,
            false,
            sequenz,
            kompressionsHinweis,
            sendeDefinition.AnzeigeName));
        LetzterPaketRahmen = probeRahmen.RahmenText;
        _fb2NachbarModusAushandlungen[nachbar] = DateTimeOffset.UtcNow;
        Fb2NachbarModusAushandlungStatus = $"FB2-BAKE: Modusprobe an {nachbar} vorbereitet.";
        Fb2NachbarModusAushandlungDetail = $"{probeDefinition.AnzeigeName} wird per kurzem FB2-Umschlag direkt getestet; BAKE bleibt 2-FSK, die Antwort bleibt robust. {kompressionsHinweis}";
        FuegePaketMonitorHinzu("TX", sequenz.ToString(), "FB2-MODUS-PROBE", Fb2NachbarModusAushandlungDetail);
        FuegeDiagnoseHinzu("FB2-BAKE", "Warteschlange", Fb2NachbarModusAushandlungDetail);
        PlaneAutomatischenSendemotor("FB2-BAKE-Modusprobe vorbereitet");
        return true;
    }

    /// <summary>
    /// Merges the links derived from a short beacon into the learned mesh links. The merge loop
    /// runs before the count check, so an empty result changes nothing and skips the status update,
    /// the save and the mesh refresh.
    /// </summary>
    private void UebernehmeFb2BakeTopologie(string nachbar, Fb2BakeKurzNutzlast bake, DateTimeOffset jetzt, string quelle)
    {
        var links = Fb2BakeKurzTopologieAnbindung.ErzeugeLinksAusBake(EigenesRufzeichen, nachbar, bake, jetzt);
        foreach (var link in links)
        {
            AktualisiereGelerntenMeshLink(link);
        }

        if (links.Count == 0)
        {
            return;
        }

        MeshStatus = $"FB2-BAKE-Topologie übernommen: {nachbar}, {links.Count} Link(s), davon {bake.TopologieLinks.Count} Topologie-Delta(s).";
        // The monitor row is labelled with the current local sequence counter, not with a number
        // carried by the beacon.
        FuegePaketMonitorHinzu("RX", _sequenz.ToString(), "FB2-BAKE-Mesh", MeshStatus);
        FuegeDiagnoseHinzu("FB2-BAKE-Mesh", "OK", $"{quelle}: {MeshStatus}");
        SpeichereMeshTabelleSicher($"FB2-BAKE-Topologie von {nachbar} übernommen.");
        AktualisiereMesh();
    }

    /// <summary>
    /// Queues a mode probe, or an answer when antwort is true, as an FB2 control frame to ziel.
    /// Duplicates are detected by exact job type and target, so a pending answer does not block a
    /// probe, and a pending probe does not block an answer. Returns true only when a job was added.
    /// In that case _sequenz has been incremented, LetzterPaketRahmen set, and the monitor and
    /// diagnosis updated.
    /// </summary>
    private bool BereiteFb2NachbarModusProbeVor(string ziel, Fb2NachbarModusAushandlungsEntscheidung entscheidung, bool antwort)
    {
        var typ = antwort ? "FB2-MODUS-ANTWORT" : "FB2-MODUS-PROBE";
        if (Sendewarteschlange.Any(auftrag => auftrag.Typ.Equals(typ, StringComparison.OrdinalIgnoreCase) && auftrag.Ziel.Equals(ziel, StringComparison.OrdinalIgnoreCase)))
        {
            Fb2NachbarModusAushandlungStatus = "FB2-Nachbarmodus: Probe steht bereits an.";
            return false;
        }

        _sequenz++;
        var sequenz = (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue);
        var betriebsprofil = ErmittleFb2Betriebsprofil();
        // The mode used for sending is the decision's probe mode, or its answer mode when
        // answering, limited by the current operating profile.
        var probeModus = antwort
            ? Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, entscheidung.AntwortModus)
            : Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, entscheidung.ProbeModus);
        var probeDefinition = Fb2ModusKatalog.Hole(probeModus);
        var schnellsterErlaubterModus = Fb2BetriebsprofilKatalog.Hole(betriebsprofil).SchnellsterErlaubterModus;
        // The decision is rewritten so that the encoded payload matches what is actually sent. The
        // limited mode replaces ProbeModus for a probe, or AntwortModus for an answer.
        // HoechsterGemeinsamerModus is reduced to the fastest mode both it and the profile allow.
        entscheidung = entscheidung with
        {
            ProbeModus = antwort ? entscheidung.ProbeModus : probeModus,
            AntwortModus = antwort ? probeModus : entscheidung.AntwortModus,
            HoechsterGemeinsamerModus = Fb2ModusKatalog.SchnellsterGemeinsamerModus(entscheidung.HoechsterGemeinsamerModus, schnellsterErlaubterModus),
        };
        var text = ErzeugeFb2NachbarModusProbeText(entscheidung, antwort);
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Steuerung, probeModus, sequenz, EigenesRufzeichen, ziel, Encoding.UTF8.GetBytes(text));
        var kompressionsHinweis = FormatiereKompressionsHinweis(rahmen);
        var auftrag = new SendeAuftrag(
            typ,
            ziel,
            antwort
                ? $"Modusantwort {probeDefinition.Kurzname} nach 2-FSK-Bake"
                : $"Modusprobe {probeDefinition.Kurzname} nach 2-FSK-Bake",
            $"bereit zum Senden · {probeDefinition.AnzeigeName}",
            rahmen.RahmenText,
            false,
            sequenz,
            kompressionsHinweis,
            probeDefinition.AnzeigeName);
        Sendewarteschlange.Add(auftrag);
        LetzterPaketRahmen = rahmen.RahmenText;
        Fb2NachbarModusAushandlungStatus = antwort
            ? $"FB2-Nachbarmodus: Antwort an {ziel} vorbereitet."
            : $"FB2-Nachbarmodus: Probe an {ziel} vorbereitet.";
        var antwortHinweis = antwort ? $" Antwortmodus {probeDefinition.AnzeigeName}." : "";
        Fb2NachbarModusAushandlungDetail = $"{probeDefinition.AnzeigeName}, {rahmen.Kopf.NutzdatenBytes} Byte, Bake-Modus bleibt {Fb2ModusKatalog.Hole(Fb2NachbarModusAushandlung.BakeModus).AnzeigeName}.{antwortHinweis} {kompressionsHinweis}";
        FuegePaketMonitorHinzu("TX", sequenz.ToString(), typ, Fb2NachbarModusAushandlungDetail);
        FuegeDiagnoseHinzu("FB2-Nachbarmodus", "Warteschlange", $"{typ} an {ziel}: {Fb2NachbarModusAushandlungDetail}");
        return true;
    }

    /// <summary>
    /// Encodes the negotiation payload with the beacon, probe, answer and highest common modes plus
    /// the software version. antwort selects the answer kind instead of the request kind.
    /// </summary>
    private string ErzeugeFb2NachbarModusProbeText(Fb2NachbarModusAushandlungsEntscheidung entscheidung, bool antwort)
        => Fb2NachbarModusNutzdatenCodec.Kodiere(
            antwort ? Fb2NachbarModusNutzdatenArt.Antwort : Fb2NachbarModusNutzdatenArt.Anfrage,
            entscheidung.BakeModus,
            entscheidung.ProbeModus,
            entscheidung.AntwortModus,
            entscheidung.HoechsterGemeinsamerModus,
            SoftwareVersion);
}
