/*
 * Processes received FB2, FB2L, legacy FB1 and mesh traffic in the main window view model. It
 * decodes mesh error replies and runs mesh forwarding candidates through route, field-evidence and
 * release checks. It matches FB2 direct ACK/NACK replies to pending sends by sequence number,
 * shows received payloads and records counter-station frames. A channel guard shares
 * `_fb1KanalGesperrtBis` between the methods that hear foreign frames and the resume check:
 * hearing a frame blocks transmission for a clamped wait, and the resume check clears the block
 * and may restart the send engine. Learned mesh links in `_meshGelernteLinks` are updated from FB1
 * frames and from mesh status reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funkbruecke.App;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;
using Fb2Feldnachweis = Funkbruecke.Core.Kern.Fb2Feldnachweis;
using Fb2FeldnachweisSpeicher = Funkbruecke.Infrastructure.Speicher.Fb2FeldnachweisSpeicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Decodes the error payload carried by a mesh forwarding and copies one status text into
    /// several status properties. On success it also adds a message line, marks the affected mesh
    /// message as failed and writes to the monitor, diagnostics and field-test log.
    /// </summary>
    private void VerarbeiteFb2MeshFehler(MeshWeiterleitungNutzlast weiterleitung, string pfad, Fb2Rahmen rahmen)
    {
        // A false return and a null result both count as rejection, so `fehler` is non-null after
        // this block. A rejected payload produces only a status text and a diagnostic entry, with
        // no message line.
        if (!MeshFehlerCodec.VersucheDekodieren(weiterleitung.Nutzlast, out var fehler, out var status) || fehler is null)
        {
            MeshFehlerStatus = "FB2-Mesh-Fehlerantwort verworfen: " + status;
            Fb2MeshAutomatikStatus = MeshFehlerStatus;
            FuegeDiagnoseHinzu("FB2-Mesh-Fehler", "Fehler", MeshFehlerStatus);
            return;
        }

        MeshFehlerStatus = $"FB2-Mesh-Fehler empfangen: {fehler.OriginalPaketId}, {fehler.FehlerCode} von {fehler.MelderRufzeichen} über {pfad}.";
        Fb2MeshAutomatikStatus = MeshFehlerStatus;
        Fb2MeshAutomatikDetail = "Der Rückweg meldet, dass der ursprüngliche Mesh-Auftrag nicht zugestellt werden konnte.";
        EinfachFb2MeshAndockStatus = "Empfang: " + MeshFehlerStatus + " " + Fb2MeshAutomatikDetail;
        MeshStatus = MeshFehlerStatus;
        // Inserting at index 0 keeps the newest entry on top. The last column joins the error code
        // with the original packet id.
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", fehler.MelderRufzeichen, fehler.UrsprungRufzeichen, "FB2-Mesh-Fehler", fehler.Meldung, fehler.FehlerCode + " für " + fehler.OriginalPaketId));
        MarkiereMeshNachrichtFehlgeschlagen(fehler);
        AktualisiereFb2MeshLiveStatusAusAusgangskorb();
        // The monitor row uses the sequence number of the carrying FB2 frame, not the original
        // packet id from the error report.
        FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), "FB2-Mesh-Fehler", MeshFehlerStatus);
        FuegeDiagnoseHinzu("FB2-Mesh-Fehler", "RX", MeshFehlerStatus);
        FuegeFb2DirektFeldtestEintrag("RX", "FB2-Mesh-Fehler", MeshFehlerStatus);
    }

    /// <summary>
    /// Computes a route from this station to the frame's recipient, then lets the forwarding check
    /// decide whether the frame is a mesh candidate. Only candidates go on to the field-evidence
    /// coupling, the send-safety check and the release chain. The combined result is written to the
    /// status properties and the diagnostics.
    /// </summary>
    private void BewerteFb2MeshWeiterleitungVor(Fb2Rahmen rahmen, bool istDuplikat)
    {
        // One timestamp serves both link generation and route calculation, so both see the same
        // instant.
        var now = DateTimeOffset.UtcNow;
        var route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            rahmen.Kopf.Empfaenger,
            ErzeugeMeshLinks(now),
            now,
            6);
        var bewertung = Fb2MeshWeiterleitungsPruefung.Bewerte(new Fb2MeshWeiterleitungsLage(
            EigenesRufzeichen,
            rahmen,
            route,
            istDuplikat,
            Fb2MeshAutomatikFreigabeAktiv,
            MeshMaximaleHopsAktuell));

        // Frames that are not candidates return silently: no status change, no diagnostics, and
        // the field-evidence store is not read.
        if (!bewertung.IstMeshKandidat)
        {
            return;
        }

        // Every candidate frame reloads all stored field-evidence entries.
        var feldnachweisKopplung = Fb2MeshFeldnachweisPruefung.Bewerte(
            _fb2FeldnachweisSpeicher.LadeAlle(),
            EigenesRufzeichen,
            bewertung);
        // The status text from the out parameter is used only when the check fails.
        var sendesicherheitGeprueft = PruefeSendesicherheit(out var sendesicherheitStatus);
        var freigabe = Fb2MeshFreigabePruefung.Bewerte(new Fb2MeshFreigabeLage(
            bewertung,
            feldnachweisKopplung.FeldnachweisVorhanden,
            Fb2MeshAutomatikFreigabeAktiv,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            sendesicherheitGeprueft,
            PttAktiv,
            _sendemotorLaeuftIntern || SendemotorLaeuft));

        // Stays empty when send safety passes, so the detail mentions send safety only on failure.
        var sendesicherheitDetail = sendesicherheitGeprueft
            ? string.Empty
            : " Sendesicherheit: " + sendesicherheitStatus + ".";
        var detail = $"{bewertung.Detail} Feldnachweis: {feldnachweisKopplung.Detail} {ErzeugeFb2NachbarFeldnachweisKurztext(bewertung.NaechsterHop)} Freigabekette: {freigabe.Detail}{sendesicherheitDetail} Nächste Aktion: {freigabe.NaechsteAktion}";
        EinfachFb2MeshAndockStatus = $"{bewertung.Status} {freigabe.Status} {detail}";
        // Without a next hop, MeshStatus is just the release status; otherwise the hop is
        // appended, e.g. "… Nächster Hop: X."
        MeshStatus = bewertung.NaechsterHop is null ? freigabe.Status : freigabe.Status + " Nächster Hop: " + bewertung.NaechsterHop + ".";
        // The diagnostic category is the name of the blockade value.
        FuegeDiagnoseHinzu("FB2-Mesh", freigabe.Blockade.ToString(), detail);
    }

    private void MarkiereFb2DirektRueckmeldung(Fb2MvpRueckmeldungInhalt inhalt, Fb2Rahmen steuerRahmen, SendeAuftrag auftrag, double? snrDb = null, double? frequenzAbweichungHz = null)
    {
        // Any reply kind other than Ack is handled as a NACK.
        var istOk = inhalt.Art == Fb2MvpRueckmeldungArt.Ack;
        var ergebnis = istOk ? "ACK" : "NACK";
        var anzeige = istOk ? "OK" : "Wiederholen";
        var bestaetigung = istOk ? "bestätigt per FB2-OK" : "FB2-Wiederholen, Wiederholung nötig";

        // ACK/NACK gilt immer für einen konkreten Rahmen derselben Sequenz. Wir
        // selektieren diesen Rahmen deshalb vor dem Entfernen der Pending-Daten.
        var dazugehoerigerRahmen = _fb2DirektOffeneRahmen.TryGetValue(inhalt.Sequenznummer, out var offenerRahmen) ? offenerRahmen : null;
        // Elapsed milliseconds since sending, clamped to 1..60000. For example, 0.4 ms becomes 1
        // and 75 s becomes 60000. Without a recorded send time the value is 0, so 0 marks an
        // unknown response time.
        var antwortzeitMs = _fb2DirektOffeneSeit.TryGetValue(inhalt.Sequenznummer, out var gesendetBei)
            ? (int)Math.Clamp((DateTimeOffset.UtcNow - gesendetBei).TotalMilliseconds, 1, 60000)
            : 0;

        // The mode comes from the pending frame if one exists, otherwise from the received control
        // frame.
        MerkeFb2NachbarRueckmeldung(
            auftrag.Ziel,
            dazugehoerigerRahmen?.Kopf.Modus ?? steuerRahmen.Kopf.Modus,
            istOk,
            antwortzeitMs,
            istOk ? "FB2-ACK-RX" : "FB2-NACK-RX",
            snrDb,
            frequenzAbweichungHz);

        // On a NACK, the still-pending frame and the reason are stored here, before the pending
        // dictionaries are cleared below.
        if (!istOk && _fb2DirektOffeneRahmen.TryGetValue(inhalt.Sequenznummer, out var wiederholbarerRahmen))
        {
            _letzterFb2DirektWiederholbarerRahmen = wiederholbarerRahmen;
            _letzterFb2DirektWiederholungsgrund = "FB2-NACK von " + steuerRahmen.Kopf.Absender;
        }

        // All four pending entries for the sequence are removed for both ACK and NACK, so a second
        // reply to the same sequence finds no pending frame.
        MarkiereSendungenZuSequenz(inhalt.Sequenznummer, bestaetigung);
        _fb2DirektOffeneAuftraege.Remove(inhalt.Sequenznummer);
        _fb2DirektOffeneRahmen.Remove(inhalt.Sequenznummer);
        _fb2DirektOffeneSeit.Remove(inhalt.Sequenznummer);
        _fb2DirektTimeoutsGelernt.Remove(inhalt.Sequenznummer);

        // The entry in `_fb2DirektWiederholungen` is removed only on ACK and stays in place after
        // a NACK.
        if (istOk)
        {
            _fb2DirektWiederholungen.Remove(inhalt.Sequenznummer);
        }

        EinfachFb2RxZuordnungStatus = $"Empfangen: {anzeige} von {steuerRahmen.Kopf.Absender} zugeordnet.";
        EinfachFb2RxZuordnungDetail = $"{steuerRahmen.Kopf.Absender} antwortet auf {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger}, Status {inhalt.Status}.";
        EinfachQsoAckNackStatus = $"Antwort: {anzeige} für Sequenz {inhalt.Sequenznummer} empfangen.";
        EinfachQsoWiederholungHinweis = istOk
            ? "Wiederholung: nicht nötig; Nachricht wurde bestätigt."
            : "Wiederholung: Gegenstation fordert Wiederholung; FunkBrücke bereitet den erneuten Auftrag automatisch vor.";
        EinfachFb2DirektQsoStatus = istOk
            ? "Gespräch: Nachricht bestätigt."
            : "Gespräch: Gegenstation fordert Wiederholen.";
        EinfachFb2DirektQsoDetail = istOk
            ? "Nachricht an " + auftrag.Ziel + " wurde mit OK bestätigt."
            : "Nachricht an " + auftrag.Ziel + " wurde nicht sicher übernommen; Wiederholung läuft über die Warteschlange.";
        EinfachFb2QsoAbschlussStatus = istOk
            ? $"FB2-QSO abgeschlossen: Sequenz {inhalt.Sequenznummer} von {steuerRahmen.Kopf.Absender} bestätigt."
            : $"FB2-QSO offen: Sequenz {inhalt.Sequenznummer} soll wiederholt werden.";
        // The payload CRC is printed as four uppercase hex digits, e.g. 0x3A7 becomes "03A7".
        EinfachFb2QsoAbschlussDetail = istOk
            ? $"OK passt zu {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger}, Nutzdaten-CRC {inhalt.NutzdatenPruefsumme:X4}. Der direkte FB2-Austausch ist für diese Sequenz abgeschlossen."
            : $"Wiederholen passt zu {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger}, Nutzdaten-CRC {inhalt.NutzdatenPruefsumme:X4}. FunkBrücke bereitet die Wiederholung automatisch vor.";
        LetztesAckRahmen = $"FB2-{ergebnis} empfangen für Sequenz {inhalt.Sequenznummer}.";

        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", steuerRahmen.Kopf.Absender, steuerRahmen.Kopf.Empfaenger, "FB2-" + ergebnis, LetztesAckRahmen, "Rückmeldung zugeordnet"));
        FuegePaketMonitorHinzu("RX", inhalt.Sequenznummer.ToString(), "FB2-" + ergebnis, EinfachFb2RxZuordnungDetail);
        FuegeDiagnoseHinzu("FB2-Direkt", ergebnis, EinfachFb2DirektQsoStatus);
        FuegeFb2DirektFeldtestEintrag("RX", "FB2-" + ergebnis, EinfachFb2DirektQsoDetail);
        // Field evidence is proposed only for an ACK with a known pending frame. Both branches
        // update the hardware TX/RX acceptance the same way; if no pending frame was found,
        // neither runs.
        if (istOk && dazugehoerigerRahmen is not null)
        {
            SchlageFb2FeldnachweisVor(dazugehoerigerRahmen, inhalt, steuerRahmen);
            AktualisiereFb2HardwareTxRxAbnahme(BewerteFt991aEchtenHardwarepfad(true), "FB2-" + ergebnis + " empfangen", dazugehoerigerRahmen, FindePassendenFb2GegenstationsRx(dazugehoerigerRahmen), steuerRahmen);
        }
        else if (!istOk && dazugehoerigerRahmen is not null)
        {
            AktualisiereFb2HardwareTxRxAbnahme(BewerteFt991aEchtenHardwarepfad(true), "FB2-" + ergebnis + " empfangen", dazugehoerigerRahmen, FindePassendenFb2GegenstationsRx(dazugehoerigerRahmen), steuerRahmen);
        }

        // Retry preparation runs on every NACK, even if no pending frame was found for the
        // sequence.
        if (!istOk)
        {
            BereiteFb2DirektWiederholungVor();
        }
    }

    /// <summary>
    /// Sets the three RX payload status texts for one of three cases: control frame, technical
    /// envelope, or chat payload. Only chat payloads are added to the message list and the log, and
    /// only when their key differs from the previous one.
    /// </summary>
    private void AktualisiereEinfachFb2NutzdatenRx(Fb2Rahmen rahmen)
    {
        // Any frame kind other than Paket is shown as a control frame with its byte count and then
        // left.
        if (rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            EinfachFb2RxNutzdatenStatus = $"FB2-RX: Steuerrahmen Sequenz {rahmen.Kopf.Sequenznummer} erkannt.";
            EinfachFb2RxNutzdatenDetail = $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, {rahmen.Kopf.NutzdatenBytes} Byte Steuerdaten.";
            EinfachFb2RxNutzdatenNaechsteAktion = "OK/Wiederholen-Zuordnung im FB2-MVP-Pfad prüfen.";
            return;
        }

        var nutzdaten = ExtrahiereFb2ChatNutzdaten(rahmen);
        // Technical envelopes are shown only in the detail text and are kept out of the message
        // list and the log.
        if (nutzdaten.IstTechnisch)
        {
            EinfachFb2RxNutzdatenStatus = $"FB2-RX: technischer Umschlag {nutzdaten.Status} Sequenz {rahmen.Kopf.Sequenznummer}.";
            EinfachFb2RxNutzdatenDetail = nutzdaten.Text;
            EinfachFb2RxNutzdatenNaechsteAktion = "Im Monitor auswerten; nicht als Chatnachricht behandeln.";
            return;
        }

        // Blank text shows as "(leere Nutzdaten)". Other text has its line breaks turned into
        // spaces and is shortened to 140 characters.
        var textanzeige = string.IsNullOrWhiteSpace(nutzdaten.Text) ? "(leere Nutzdaten)" : KuerzeText(nutzdaten.Text.ReplaceLineEndings(" "), 140);
        var ziel = rahmen.Kopf.Empfaenger.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) ? "für diese Station" : "für " + rahmen.Kopf.Empfaenger;
        EinfachFb2RxNutzdatenStatus = $"FB2-RX: Nutzdaten Sequenz {rahmen.Kopf.Sequenznummer} {ziel}.";
        EinfachFb2RxNutzdatenDetail = rahmen.Kopf.Absender + ": " + textanzeige;
        EinfachFb2RxNutzdatenNaechsteAktion = IstAnEigeneStation(rahmen.Kopf.Empfaenger)
            ? "Nutzdaten prüfen; OK wird automatisch in die Warteschlange gelegt."
            : "Nutzdaten beobachten; keine automatische Direktantwort.";

        // Duplicate key built from sequence, sender, recipient and CRC, e.g. "17|A|B|03A7". Only
        // the latest key is kept, so only a repeat that directly follows is suppressed; a
        // different frame in between lets the same frame through again.
        var paketSchluessel = $"{rahmen.Kopf.Sequenznummer}|{rahmen.Kopf.Absender}|{rahmen.Kopf.Empfaenger}|{rahmen.Kopf.NutzdatenPruefsumme:X4}";
        if (!paketSchluessel.Equals(_letzterEinfachFb2RxPaketSchluessel, StringComparison.OrdinalIgnoreCase))
        {
            _letzterEinfachFb2RxPaketSchluessel = paketSchluessel;
            var profil = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
            Nachrichten.Insert(0, new NachrichtenZeile(
                DateTime.Now.ToString("HH:mm:ss"),
                "RX",
                rahmen.Kopf.Absender,
                rahmen.Kopf.Empfaenger,
                "FB2",
                textanzeige,
                profil.Kurzname + " · CRC gültig"));
            // The log row uses HH:mm, while message rows use HH:mm:ss.
            Logbuch.Insert(0, new LogbuchZeile(
                DateTime.Now.ToString("HH:mm"),
                rahmen.Kopf.Absender,
                FrequenzAnzeige,
                "FunkBrücke FB2",
                $"FB2 Sequenz {rahmen.Kopf.Sequenznummer} empfangen"));
        }
    }

    /// <summary>
    /// Decodes the payload as UTF-8 and sorts it into one of three cases. Text that is not an
    /// envelope is returned raw as non-technical. Type D or F envelopes that are not beacons return
    /// their data as non-technical. All other envelopes, including D/F beacons, return the monitor
    /// description and are flagged technical.
    /// </summary>
    private static Fb2ChatNutzdaten ExtrahiereFb2ChatNutzdaten(Fb2Rahmen rahmen)
    {
        var roheNutzdaten = System.Text.Encoding.UTF8.GetString(rahmen.Nutzdaten);
        if (!Fb2UmschlagCodec.VersucheDekodieren(roheNutzdaten, out var umschlag, out _) || umschlag is null)
        {
            return new Fb2ChatNutzdaten(roheNutzdaten, "FB2-Rohdaten", false);
        }

        if ((umschlag.Typ.Equals("D", StringComparison.OrdinalIgnoreCase) ||
             umschlag.Typ.Equals("F", StringComparison.OrdinalIgnoreCase)) && !umschlag.IstBake)
        {
            return new Fb2ChatNutzdaten(umschlag.Daten, "FB2-" + umschlag.Typ, false);
        }

        var darstellung = Funkbruecke.Core.Kern.Fb2MonitorDarstellungErzeuger.Erzeuge(
            umschlag,
            rahmen.Kopf.Modus,
            rahmen.Kopf.NutzdatenBytes);
        return new Fb2ChatNutzdaten(darstellung.Beschreibung, darstellung.Status, true);
    }

    /// <summary>
    /// Stores frame, text, source and UTC time as the latest counter-station reception, then
    /// rebuilds the derived result from those fields.
    /// </summary>
    private void MerkeFb2MvpGegenstationsRxRahmen(Fb2Rahmen rahmen, string rahmenText, string quelle)
    {
        _fb2MvpLetzterGegenstationsRxRahmen = rahmen;
        _fb2MvpLetzterGegenstationsRxRahmenText = rahmenText;
        _fb2MvpLetzterGegenstationsRxQuelle = quelle;
        _fb2MvpLetzterGegenstationsRxZeitpunkt = DateTimeOffset.UtcNow;

        // Once the counter-station is confirmed, later frames no longer change it. Until then,
        // each new frame's sender replaces it.
        if (!Fb2MvpZweiStationenGegenstationBestaetigt)
        {
            Fb2MvpZweiStationenGegenstation = rahmen.Kopf.Absender;
        }

        // The result is built after the fields are set, so it reflects this frame. The hardware
        // acceptance gets no TX frame and this frame in the counter-station RX position.
        UebernehmeFb2MvpGegenstationsRx(ErzeugeFb2MvpGegenstationsRxErgebnis());
        AktualisiereFb2HardwareTxRxAbnahme(BewerteFt991aEchtenHardwarepfad(true), "Gegenstations-RX übernommen", null, rahmen);
    }

    private void MerkeFb2MvpRueckmeldungRxRahmen(Fb2Rahmen rahmen, string rahmenText, string quelle)
    {
        _fb2MvpLetzterRueckmeldungRxRahmen = rahmen;
        _fb2MvpLetzterRueckmeldungRxRahmenText = rahmenText;
        _fb2MvpLetzterRueckmeldungRxQuelle = quelle;
        _fb2MvpLetzterRueckmeldungRxZeitpunkt = DateTimeOffset.UtcNow;
        UebernehmeFb2MvpRueckmeldungRx(ErzeugeFb2MvpRueckmeldungRxErgebnis());
        // A return frame goes into the last hardware-acceptance argument, with no TX or
        // counter-station frame.
        AktualisiereFb2HardwareTxRxAbnahme(BewerteFt991aEchtenHardwarepfad(true), "Rückmeldung übernommen", null, null, rahmen);
    }

    private void AktualisiereKanalwaechterAusPaket(FunkbrueckePaket paket, string rahmenText, string quelle)
    {
        // Legacy FB1 packets also update the last-FB1 status line before reaching the shared
        // channel guard.
        LetzterFb1RahmenStatus = $"{quelle}: {PaketTypText(paket.Typ)} #{paket.Sequenznummer} {paket.Absender} → {paket.Empfaenger}";
        AktualisiereKanalwaechterAusSignal("Legacy-FB1", rahmenText, paket.Absender, paket.Empfaenger, paket.Sequenznummer.ToString(), PaketTypText(paket.Typ), quelle);
    }

    private void AktualisiereKanalwaechterAusFb2LinkBake(Fb2LinkBake bake, string rahmenText, string quelle)
    {
        // Link beacons carry no recipient, so the broadcast callsign is used in its place.
        AktualisiereKanalwaechterAusSignal("FB2L", rahmenText, bake.Rufzeichen, BroadcastRufzeichen, bake.Sequenznummer.ToString(), "Link-Bake", quelle);
    }

    private void AktualisiereKanalwaechterAusFb2Rahmen(Fb2Rahmen rahmen, string rahmenText, string quelle)
    {
        AktualisiereKanalwaechterAusSignal("FB2", rahmenText, rahmen.Kopf.Absender, rahmen.Kopf.Empfaenger, rahmen.Kopf.Sequenznummer.ToString(), rahmen.Kopf.Art.ToString(), quelle);
    }

    /// <summary>
    /// Records the signal as the last one heard. Echoes of this station's own signals never extend
    /// the block. Any other sender starts a new block and recomputes the remaining seconds.
    /// </summary>
    private void AktualisiereKanalwaechterAusSignal(string signalTyp, string rahmenText, string absender, string empfaenger, string sequenz, string typ, string quelle)
    {
        var now = DateTimeOffset.UtcNow;
        _letztesFb1SignalGehoert = now;
        _letztesFb1HorchfensterRahmen = rahmenText;
        _letztesFb1SignalAbsender = absender;
        _letztesKanalwaechterSignalTyp = signalTyp;

        if (absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            // For an echo, the status text changes only while no block is active, so a running
            // countdown text is not overwritten.
            if (_fb1KanalGesperrtBis <= now)
            {
                KanalwaechterStatus = $"Eigenes {signalTyp}-Echo ignoriert: Sequenz {sequenz}.";
            }

            FuegeKanalwaechterEreignis("Echo", absender, empfaenger, sequenz, typ, quelle + ": eigenes Signal ignoriert");
            AktualisiereEinfachSendefreigabe();
            return;
        }

        // The wait is clamped to 5..120 s: 3 becomes 5, 300 becomes 120, 30 stays 30. Each foreign
        // frame restarts the window from now and replaces the earlier end time.
        _fb1KanalGesperrtBis = now.AddSeconds(Math.Clamp(KanalwaechterWartezeitSekunden, 5, 120));
        // Rounds up, so 29.2 s left is shown as 30.
        KanalwaechterRestzeitSekunden = Math.Max(0, (int)Math.Ceiling((_fb1KanalGesperrtBis - now).TotalSeconds));
        KanalwaechterStatus = $"{signalTyp} gehört: {absender} → {empfaenger}, warte {KanalwaechterRestzeitSekunden} s.";
        Fb1HorchfensterStatus = KanalwaechterStatus;
        FuegeKanalwaechterEreignis(signalTyp + " gehört", absender, empfaenger, sequenz, typ, quelle + ": TX wartet bis " + _fb1KanalGesperrtBis.ToLocalTime().ToString("HH:mm:ss"));
        AktualisiereEinfachSendefreigabe();
    }

    private void FuegeKanalwaechterEreignis(string status, FunkbrueckePaket paket, string meldung)
    {
        FuegeKanalwaechterEreignis(status, paket.Absender, paket.Empfaenger, paket.Sequenznummer.ToString(), PaketTypText(paket.Typ), meldung);
    }

    private void FuegeKanalwaechterEreignis(string status, string absender, string empfaenger, string sequenz, string typ, string meldung)
    {
        // New events go on top, and the oldest entries are cut from the end until at most
        // MaxKanalwaechterAnzeige remain.
        KanalwaechterEreignisse.Insert(0, new KanalwaechterZeile(DateTime.Now.ToString("HH:mm:ss"), status, absender, empfaenger, sequenz, typ, meldung));
        while (KanalwaechterEreignisse.Count > MaxKanalwaechterAnzeige)
        {
            KanalwaechterEreignisse.RemoveAt(KanalwaechterEreignisse.Count - 1);
        }
    }

    /// <summary>
    /// Recomputes the remaining block time. When it reaches zero, the block is lifted and the send
    /// engine may be restarted.
    /// </summary>
    private void PruefeKanalwaechterWiederaufnahme()
    {
        // DateTimeOffset.MinValue means no block is set.
        if (_fb1KanalGesperrtBis == DateTimeOffset.MinValue)
        {
            KanalwaechterRestzeitSekunden = 0;
            return;
        }

        var now = DateTimeOffset.UtcNow;
        // For example, 4.1 s left gives 5. At zero or below, the block is lifted below.
        KanalwaechterRestzeitSekunden = Math.Max(0, (int)Math.Ceiling((_fb1KanalGesperrtBis - now).TotalSeconds));
        if (KanalwaechterRestzeitSekunden > 0)
        {
            KanalwaechterStatus = $"Kanalwächter wartet auf FB2-/FB2L-freien Kanal: {KanalwaechterRestzeitSekunden} s.";
            AktualisiereEinfachSendefreigabe();
            return;
        }

        // Resetting to MinValue makes later calls leave early until the next foreign frame.
        _fb1KanalGesperrtBis = DateTimeOffset.MinValue;
        KanalwaechterStatus = "Kanalwächter frei: Wartezeit nach fremdem FB2-/FB2L-/Legacy-FB1-Rahmen abgelaufen.";
        Fb1HorchfensterStatus = KanalwaechterStatus;
        AktualisiereEinfachSendefreigabe();

        // Resumes only if auto-continue is on, the engine is not running internally, the throttle
        // time has passed, and some queued order's status contains "freien Kanal".
        if (!KanalwaechterAutoFortsetzen || _sendemotorLaeuftIntern || DateTimeOffset.UtcNow < _naechsterKanalwaechterSendeversuch || !Sendewarteschlange.Any(auftrag => auftrag.Status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        // Blocks the next automatic start attempt for 10 seconds.
        _naechsterKanalwaechterSendeversuch = DateTimeOffset.UtcNow.AddSeconds(10);
        StarteSendemotor();
    }



    private void LerneMeshAusFb1Paket(FunkbrueckePaket paket, string quelle)
    {
        // Frames from this station or with a blank sender teach nothing.
        if (paket.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(paket.Absender))
        {
            return;
        }

        // Turns the packet into direct-neighbour links rated with the latest signal quality,
        // merges them, saves the table and refreshes the mesh view.
        var links = MeshNachbarLernen.ErzeugeDirekteNachbarLinks(EigenesRufzeichen, paket, LetzteSignalQualitaetProzent, DateTimeOffset.UtcNow);
        foreach (var link in links)
        {
            AktualisiereGelerntenMeshLink(link);
        }

        SpeichereMeshTabelleSicher("FB1-Rahmen von " + paket.Absender + " als Mesh-Nachbar gelernt.");
        AktualisiereMesh();
        FuegeDiagnoseHinzu("Mesh-Lernen", "FB1", quelle + ": " + paket.Absender + " als direkter Mesh-Nachbar übernommen.");
    }

    /// <summary>
    /// Upsert: the first link with the same from/to pair (case-insensitive) is replaced, otherwise
    /// the new link is added.
    /// </summary>
    private void AktualisiereGelerntenMeshLink(MeshLink neuerLink)
    {
        for (var i = 0; i < _meshGelernteLinks.Count; i++)
        {
            if (_meshGelernteLinks[i].VonRufzeichen.Equals(neuerLink.VonRufzeichen, StringComparison.OrdinalIgnoreCase)
                && _meshGelernteLinks[i].NachRufzeichen.Equals(neuerLink.NachRufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                _meshGelernteLinks[i] = neuerLink;
                return;
            }
        }

        _meshGelernteLinks.Add(neuerLink);
    }

    /// <summary>
    /// Returns false only when decoding fails. Own, stale and expired reports still return true
    /// because they count as handled.
    /// </summary>
    private bool VerarbeiteMeshStatusPaket(FunkbrueckePaket paket)
    {
        if (!MeshStatusCodec.VersucheDekodieren(paket.Nutzlast, out var status, out _) || status is null)
        {
            return false;
        }

        if (status.Rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            MeshStatus = "Eigene Mesh-Statusmeldung gehört und ignoriert.";
            return true;
        }

        // The last sequence is tracked per callsign. An equal or lower number is ignored: after
        // 12, a 12 is dropped and a 13 is accepted.
        if (_meshStatusSequenzen.TryGetValue(status.Rufzeichen, out var letzteSequenz) && status.Sequenz <= letzteSequenz)
        {
            MeshStatus = $"Mesh-Status von {status.Rufzeichen} ignoriert: Sequenz {status.Sequenz} ist nicht neuer.";
            return true;
        }
        // The sequence is stored before the expiry check, so an expired report still raises the
        // minimum for that station.
        _meshStatusSequenzen[status.Rufzeichen] = status.Sequenz;

        var erzeugtUtc = DateTimeOffset.FromUnixTimeSeconds(status.ErzeugtUnix);
        // A report created 100 s ago with a validity of 60 s is dropped.
        if (DateTimeOffset.UtcNow - erzeugtUtc > TimeSpan.FromSeconds(status.GueltigSekunden))
        {
            MeshStatus = "Mesh-Status von " + status.Rufzeichen + " verworfen: Meldung ist abgelaufen.";
            return true;
        }

        if (status.Profil is not null)
        {
            UebernehmeMeshStationsProfil(status.Profil, erzeugtUtc);
        }

        // All learned links from this station are removed and then rebuilt from the report, so its
        // neighbour list is replaced, not merged.
        EntferneGelernteMeshLinksVon(status.Rufzeichen);
        foreach (var link in MeshStatusKartenKopplung.ErzeugeLinks(status, erzeugtUtc))
        {
            _meshGelernteLinks.Add(link);
        }

        AktualisiereTeilnehmer(
            status.Rufzeichen,
            "Mesh-Station",
            "Status gehört",
            "jetzt");
        SpeichereMeshTabelleSicher("Mesh-Status von " + status.Rufzeichen + " gespeichert.");
        AktualisiereMesh();
        MeshStatus = $"Mesh-Status übernommen: {status.Rufzeichen}, {status.Nachbarn.Count} Nachbar(n), {status.Erreichbarkeiten.Count} Erreichbarkeit(en).";
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Mesh-Status", MeshStatus);
        FuegeDiagnoseHinzu("Mesh", "Status", MeshStatus);
        return true;
    }
}
