/*
 * Turns the text typed in the send box into a queued FB2 transmission and refreshes the status
 * texts that describe it. SendeNachricht checks the target and the mode, then offers the text to
 * the mesh path. Only if that path declines does it build a direct D-envelope frame itself. Both
 * paths share the _sequenz counter, the _fb2DirektWiederholungen retry map, the Sendewarteschlange
 * queue and the Nachrichten list, and both insert at index 0 so the newest entry comes first.
 * Neither path transmits anything: each ends by scheduling the automatic send engine, which
 * handles channel check, TX and return to RX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [RelayCommand]
    private void SendeNachricht()
    {
        // The trimmed copy is what gets sent and counted, so leading or trailing blanks never
        // reach the frame or the byte count.
        string text = SendeText.Trim();
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // The target is validated before any mode or mesh work, so an invalid target never
        // consumes a sequence number.
        string sendeziel = ErmittleBedienzielRufzeichen();
        if (!IstGueltigesEinfachZiel(sendeziel, out string zielPruefung))
        {
            EinfachFb2DirektTxStatus = $"Senden gesperrt: {zielPruefung}.";
            EinfachFb2DirektTxDetail = "Bitte ein gültiges Funkziel im Einfachbetrieb eintragen.";
            FuegeDiagnoseHinzu("FB2-Direkt", "Sperre", EinfachFb2DirektTxStatus);
            return;
        }

        Fb2LaborModusZeile? modusZeile = ErmittleEinfachFb2Sendemodus();
        if (modusZeile is null)
        {
            EinfachFb2DirektTxStatus = "Senden gesperrt: kein lauffähiger FB2-Modus.";
            EinfachFb2DirektTxDetail = "Im aktuellen Profil ist kein unterstützter FB2-MVP-Modus freigegeben.";
            FuegeDiagnoseHinzu("FB2-Direkt", "Sperre", EinfachFb2DirektTxStatus);
            return;
        }

        // A true result means the mesh path took over the text, even when it then blocked it, so
        // the direct frame must not be built as well. Only false falls through to the direct send.
        if (VersucheFb2MeshAusgangsauftragEinzureihen(text, sendeziel))
        {
            return;
        }

        // The correction is given the UTF-8 byte count, not the character count, so non-ASCII text
        // weighs more. For example, "Grüße" is 5 characters but 7 bytes.
        modusZeile = WendeAdaptiveDirektModuskorrekturAn(sendeziel, modusZeile, Encoding.UTF8.GetByteCount(text));
        // Writing the corrected mode back to the selected mode keeps the selection in line with
        // the mode actually used for this frame.
        AusgewaehlterFb2LaborModus = modusZeile;

        // The broadcast check ignores case. A broadcast gets no acknowledgement, and that single
        // flag later decides retry tracking, QSO state and the auto-QSO flow.
        bool istRundruf = sendeziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase);
        bool erwartetBestaetigung = !istRundruf;
        _sequenz++;
        // The counter is raised before the clamp. Any value above 65535 is sent as 65535, and the
        // counter itself is never reduced here.
        ushort sequenznummer = (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue);
        // The text is first wrapped in a D envelope that carries sequence, sender and target. That
        // envelope string, UTF-8 encoded, becomes the frame payload, so NutzdatenBytes counts
        // envelope plus text.
        string nutzdatenText = Fb2UmschlagCodec.Kodiere(Fb2UmschlagCodec.ErzeugeDirekt("D", sequenznummer, EigenesRufzeichen, sendeziel, text));
        Fb2Rahmen rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modusZeile.Modus,
            sequenznummer,
            EigenesRufzeichen,
            sendeziel,
            Encoding.UTF8.GetBytes(nutzdatenText));
        string kompressionsHinweis = FormatiereKompressionsHinweis(rahmen);
        Fb2PaketModusAnzeige paketAnzeige = ErzeugeFb2PaketProduktivAnzeige(rahmen, modusZeile.Modus);
        // The mode plan is derived from the finished frame text, so its airtime estimate covers
        // the whole frame, not just the user text.
        EinfachFb2ModusPlan modusPlan = ErzeugeEinfachFb2ModusPlan(rahmen.RahmenText);
        AktualisiereEinfachModusPlan(modusPlan);
        LetzterPaketRahmen = rahmen.RahmenText;
        PaketStatus = $"FB2-Nachricht bereit: Ziel {sendeziel}, {modusZeile.Definition.AnzeigeName}, Umschlag D, {rahmen.Kopf.NutzdatenBytes} Nutzdatenbyte(s). {kompressionsHinweis}";
        // The message row is added in the same step as the queue entry, so the history shows the
        // message as queued before any TX happens.
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "TX", EigenesRufzeichen, sendeziel, "FB2", text, $"in Warteschlange · {modusZeile.Definition.AnzeigeName}", modusZeile.Definition.AnzeigeName));
        var sendeAuftrag = new SendeAuftrag(
            "FB2",
            sendeziel,
            $"Sequenz {sequenznummer} · wird mit {modusZeile.Definition.AnzeigeName} gesendet",
            "FB2 bereit · " + modusZeile.Definition.AnzeigeName,
            rahmen.RahmenText,
            erwartetBestaetigung,
            sequenznummer,
            kompressionsHinweis,
            modusZeile.Definition.AnzeigeName,
            paketAnzeige.Kurztext);
        Sendewarteschlange.Insert(0, sendeAuftrag);
        FuegePaketMonitorHinzu("TX", sequenznummer.ToString(), "FB2 bereit", MitKompressionsHinweis($"{EigenesRufzeichen} → {sendeziel}: {KuerzeText(text, 120)}", kompressionsHinweis));
        EinfachFb2DirektTxStatus = istRundruf
            ? $"Warteschlange: Rundruf an {BroadcastRufzeichen} wird mit {modusZeile.Definition.AnzeigeName} gesendet."
            : $"Warteschlange: Nachricht an {sendeziel} wird mit {modusZeile.Definition.AnzeigeName} gesendet.";
        // For directed messages this detail text is replaced later in
        // BereiteFb2DirektAutoQsoBedienflussVor. The field-test log entry below is written before
        // that happens, so it keeps this version.
        EinfachFb2DirektTxDetail = $"{modusZeile.Definition.AnzeigeName}, {rahmen.Kopf.NutzdatenBytes} Byte Nutzdaten, geschätzt {modusPlan.SendezeitSekunden:0.0} s Airtime. {paketAnzeige.Kurztext} {kompressionsHinweis} Die Sendeautomatik übernimmt Kanalprüfung, TX und anschließenden RX.";
        if (erwartetBestaetigung)
        {
            // Each acknowledged sequence starts with zero retries. The key is the same sequence
            // number that is written into the frame, so a later OK or retry can find it.
            _fb2DirektWiederholungen[sequenznummer] = 0;
            EinfachFb2QsoAbschlussStatus = $"FB2-QSO-Abschluss: Sequenz {sequenznummer} wartet auf OK.";
            EinfachFb2QsoAbschlussDetail = $"Station A hat einen FB2-Auftrag an {sendeziel} vorbereitet. Abgeschlossen ist er erst nach passender OK-Rückmeldung.";
            SetzeFb2DirektQsoZustand(Fb2DirektQsoPruefung.BeginneAusgehendesQso(rahmen, DateTimeOffset.UtcNow), "FB2 vorbereitet");
        }
        else
        {
            EinfachFb2QsoAbschlussStatus = $"FB2-Rundruf: Sequenz {sequenznummer} wartet nicht auf OK.";
            EinfachFb2QsoAbschlussDetail = "Broadcasts an ALLE werden gesendet, aber nicht automatisch von allen Stationen bestätigt.";
        }
        // The fallback is the next more robust mode, capped by the current operating profile. It
        // is only reported here; this method does not switch to it.
        string rueckfallModusName = Fb2ModusKatalog.Hole(Fb2BetriebsprofilKatalog.BegrenzeModus(ErmittleFb2Betriebsprofil(), Fb2ModusKatalog.NaechstRobuster(modusZeile.Modus))).AnzeigeName;
        SendemotorStatus = $"FB2-Sequenz {sequenznummer} an {sendeziel} liegt in der Warteschlange; Modus {sendeAuftrag.GeplanterModus}, Rückfall {rueckfallModusName}, Airtime {modusPlan.SendezeitSekunden:0.0} s; die Sendeautomatik übernimmt Kanalprüfung, TX und RX-Rückkehr.";
        SendeautomatikFreigabeStatus = $"Automatikfreigabe: {sendeziel}, {sendeAuftrag.GeplanterModus}, Rückfall {rueckfallModusName}, TX nach freiem Kanal.";
        SendeautomatikFreigabeDetail = $"Sequenz {sequenznummer}; Route {(istRundruf ? "Rundruf" : sendeziel)}; Produktivpfad Warteschlange → Kanalprüfung → FB2-Horchfenster → TX → RX-Rückkehr → {(erwartetBestaetigung ? "ACK/NACK/Retry" : "ohne ACK")}; geschätzte TX-Zeit {modusPlan.SendezeitSekunden:0.0} s; Retry {(erwartetBestaetigung ? "nach Timeout/Wiederholen" : "nicht nötig")}.";
        FuegeDiagnoseHinzu("FB2-Direkt", "Info", $"Nachricht {sequenznummer} an {sendeziel} als FB2-Paketrahmen mit Umschlag D kodiert: Kopf-CRC {rahmen.Kopf.KopfPruefsumme:X4}, Nutzdaten-CRC {rahmen.Kopf.NutzdatenPruefsumme:X4}, ACK {(erwartetBestaetigung ? "erforderlich" : "nicht erforderlich")}. {kompressionsHinweis}");
        FuegeFb2DirektFeldtestEintrag("TX", "FB2 vorbereitet", EinfachFb2DirektTxDetail);
        // The send box is cleared only after a successful queue entry. Every earlier return leaves
        // the text so it can be corrected.
        SendeText = string.Empty;
        AktualisiereEinfachQsoLage();
        StelleAutomatikEmpfangUndKanalBereit();
        if (erwartetBestaetigung)
        {
            // Broadcasts skip the auto-QSO preparation because no OK is expected to finish them.
            BereiteFb2DirektAutoQsoBedienflussVor(sendeziel, modusZeile, rahmen);
        }
        AktualisiereAutomatikSichtNachSendeauftrag("FB2-Nachricht in Warteschlange");
        // Scheduling the engine comes last, after the queue entry and all status fields exist, so
        // the engine works from a complete state.
        PlaneAutomatischenSendemotor("FB2-Nachricht in Warteschlange");
    }

    /// <summary>
    /// Chooses the display for the packet from evidence on record. The neighbour entry is looked up
    /// by the normalised recipient callsign; if there is none, nachbarStand is null and the choice
    /// rests on the station and general evidence lists alone. maximalModus is the upper limit the
    /// choice may not exceed.
    /// </summary>
    private Fb2PaketModusAnzeige ErzeugeFb2PaketProduktivAnzeige(Fb2Rahmen rahmen, Fb2UebertragungsModus maximalModus)
    {
        _fb2NachbarModi.TryGetValue(NormalisiereRufzeichen(rahmen.Kopf.Empfaenger, string.Empty), out Fb2NachbarModusStand? nachbarStand);
        Fb2NachweisgestuetzteModuswahl auswahl = Fb2ProduktivnachweisPruefung.WaehleModus(EigenesRufzeichen, rahmen.Kopf.Empfaenger, maximalModus, nachbarStand, _fb2StationsProduktivNachweise, _fb2ProduktivNachweise);
        return Fb2ProduktivnachweisPruefung.ErzeugePaketAnzeige(rahmen, auswahl);
    }

    /// <summary>
    /// Refreshes the simple-mode release, QSO path, field-test checklist and automation sequence,
    /// in that order. The reason text is passed only to the last step.
    /// </summary>
    private void AktualisiereAutomatikSichtNachSendeauftrag(string grund)
    {
        AktualisiereEinfachSendefreigabe();
        AktualisiereEinfachFb2QsoPfad();
        AktualisiereEinfachFb2FeldtestCheckliste();
        AktualisiereFb2DirektAutomatikAblauf(grund);
    }

    /// <summary>
    /// Runs a chain of assessments where each result feeds the next. The single-station practice
    /// start feeds the two-station start; the two-station trial feeds the auto-QSO assessment; and
    /// the auto-QSO result feeds the automation sequence. The hardware path is assessed separately
    /// and is combined only when the results are shown.
    /// </summary>
    private void BereiteFb2DirektAutoQsoBedienflussVor(string ziel, Fb2LaborModusZeile modusZeile, Fb2Rahmen rahmen)
    {
        StelleAutomatikEmpfangUndKanalBereit();
        // The true argument and the currently checkable frequency are handed through unchanged;
        // their meaning lies in BewerteFb2DirektPraxisstart.
        Fb2DirektBetriebsbereitschaftBewertung praxisstart = BewerteFb2DirektPraxisstart(ziel, ErmittlePruefbareFrequenz(), true);
        Fb2ZweiStationenFunkversuch zweiStationen = ErzeugeFb2ZweiStationenFunkversuch(ziel, modusZeile);
        Fb2ZweiStationenPraxisstartBewertung zweiStationenStart = BewerteFb2ZweiStationenPraxisstart(zweiStationen, praxisstart);
        Ft991aEchterHardwarepfadBewertung hardwarepfad = BewerteFt991aEchtenHardwarepfad(true);
        Fb2DirektAutoQsoBewertung autoQso = BewerteFb2DirektAutoQso(zweiStationenStart, ziel, modusZeile);
        Fb2ZweiStationenAutomatikablauf automatikablauf = BewerteEinfachZweiStationenAutomatikablauf(zweiStationen, modusZeile, autoQso);
        UebernehmeEinfachZweiStationenAutomatikablauf(automatikablauf, "Nachricht eingereiht");
        UebernehmeFb2Praxisblock(praxisstart, hardwarepfad, autoQso, automatikablauf, "Nachricht eingereiht");
        AktualisiereFb2HardwareTxRxAbnahme(hardwarepfad, "Nachricht eingereiht", rahmen);
        // The airtime is estimated again from the frame header's payload size and mode so that the
        // detail text shows the frame's own values.
        Fb2AirtimeSchaetzung airtime = Fb2AirtimeSchaetzer.SchaetzeNutzdaten(rahmen.Kopf.NutzdatenBytes, rahmen.Kopf.Modus);
        EinfachFb2DirektTxDetail = $"{modusZeile.Definition.AnzeigeName}, {rahmen.Kopf.NutzdatenBytes} Byte Nutzdaten, Sequenz {rahmen.Kopf.Sequenznummer}, geschätzt {airtime.Sekunden:0.0} s Airtime. Automatikpfad: {autoQso.Status}.";
        // When the auto-QSO is not runnable, the queue entry stays in place; only the displayed
        // next action changes to what must be checked first.
        EinfachFb2QsoEinfachNaechsteAktion = autoQso.IstLauffaehig
            ? "Nichts manuell senden: FunkBrücke prüft Kanal, startet TX automatisch und kehrt danach in RX zurück."
            : $"Warteschlange bleibt vorbereitet; vor TX noch prüfen: {autoQso.NaechsteAktion}";
        EinfachFb2FunkversuchFuehrungStatus = $"FB2-Auto-QSO: Sequenz {rahmen.Kopf.Sequenznummer} an {ziel} vorbereitet.";
        EinfachFb2FunkversuchFuehrungDetail = $"{zweiStationenStart.Detail} {hardwarepfad.Detail} {autoQso.Detail}";
        EinfachFb2FunkversuchChecklisteStatus = autoQso.IstLauffaehig
            ? "Funkversuch-Checkliste: Auto-QSO-Fluss bereit; Nutzer hat nur die Warteschlange befüllt."
            : $"Funkversuch-Checkliste: Auto-QSO wartet; {autoQso.Status}";
        EinfachFb2FunkversuchChecklisteDetail = $"Nur Warteschlange als Bedienhandlung. TX/RX, OK/Wiederholen und Wiederholung laufen über Automatik. Hardware: {hardwarepfad.Status}. Praxisstart: {zweiStationenStart.Status}.";
        EinfachFb2ZweiStationenLiveStatus = $"Zwei-Stationen-Livepraxis: Auto-QSO {autoQso.Status}";
        EinfachFb2ZweiStationenLiveDetail = $"Sequenz {rahmen.Kopf.Sequenznummer}, {EigenesRufzeichen} → {ziel}. {autoQso.Detail}";
        EinfachFb2ZweiStationenLiveNaechsteAktion = autoQso.IstLauffaehig
            ? "RX und Gegenstation beobachten; Feldnachweis nach passendem OK speichern."
            : autoQso.NaechsteAktion;
        FuegeFb2DirektFeldtestEintrag("Auto-QSO", autoQso.IstLauffaehig ? "bereit" : "wartet", $"{autoQso.Detail} {hardwarepfad.Detail} {zweiStationenStart.Detail}");
    }

    /// <summary>
    /// Returns false to let the caller build a direct frame, and true when the text was handled
    /// here, whether queued or blocked. Broadcast and CQ targets are never routed through the mesh.
    /// </summary>
    private bool VersucheFb2MeshAusgangsauftragEinzureihen(string text, string ziel)
    {
        if (!Fb2MeshAutomatikFreigabeAktiv || ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase)
            || ziel.Equals("CQ", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        DateTimeOffset jetzt = DateTimeOffset.UtcNow;
        IReadOnlyList<MeshLink> manuelleLinks = ErzeugeMeshLinks(jetzt);
        IReadOnlyList<Fb2LinkModusMessung> linkModusMessungen = ErzeugeFb2LinkMessungen(manuelleLinks, jetzt, ErmittleFb2Betriebsprofil());
        // The next sequence number is only reserved here. _sequenz is advanced further down, and
        // only after the queue entry succeeds. For example, with _sequenz at 41 the order is built
        // as 42, and a blocked or duplicate order leaves the counter at 41.
        ushort nachsteSequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        // The safety check runs before the assessment because its result goes into the situation
        // object, and its warning text is shown with the outcome.
        bool sendesicherheitOk = PruefeSendesicherheit(out string sicherheitsWarnung);
        Fb2MeshAutomatikBewertung bewertung = Fb2MeshAutomatik.BereiteAusgangsauftrag(new Fb2MeshAutomatikLage(
            EigenesRufzeichen,
            ziel,
            text,
            "Text",
            manuelleLinks,
            linkModusMessungen,
            _fb2FeldnachweisSpeicher.LadeAlle(),
            ErmittleFb2Betriebsprofil(),
            Fb2MeshAutomatikFreigabeAktiv,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            sendesicherheitOk,
            PttAktiv,
            _sendemotorLaeuftIntern || SendemotorLaeuft,
            jetzt,
            nachsteSequenz,
            MeshMaximaleHopsAktuell));
        // The assessment is shown even when no order results, so the operator sees why the mesh
        // declined.
        UebernehmeFb2MeshAutomatikBewertung(bewertung, "Ausgang", sicherheitsWarnung);
        if (!bewertung.AuftragBereit || bewertung.WarteschlangenEintrag is null)
        {
            // Without a ready order and queue entry, the method returns false, so the caller
            // continues with the direct path.
            return false;
        }

        Fb2MeshPraxisFreigabeBewertung praxisFreigabe = BewerteFb2MeshPraxisfreigabe(bewertung, sendesicherheitOk);
        UebernehmeFb2MeshPraxisfreigabe(praxisFreigabe, "Ausgang");
        if (!praxisFreigabe.DarfAutomatischEinreihen)
        {
            FuegeDiagnoseHinzu("FB2-Mesh-Praxisfreigabe", "Sperre", praxisFreigabe.Detail);
            // A missing practice release returns true. The text is neither sent directly nor
            // cleared from the send box, and the block is logged as a diagnostic.
            return true;
        }

        if (!FuegeFb2MeshWarteschlangenEintragHinzu(bewertung.WarteschlangenEintrag, bewertung.Auftrag, bewertung.Auftrag?.Weiterleitung, "Ausgang"))
        {
            // A duplicate frame also returns true, so the direct path does not queue the same text
            // a second time.
            return true;
        }

        _sequenz = nachsteSequenz;
        if (bewertung.Auftrag is { } auftrag)
        {
            // Mirrors the direct path: the retry count starts at zero and an outgoing QSO is
            // opened, keyed by the order's own sequence number.
            _fb2DirektWiederholungen[auftrag.Sequenznummer] = 0;
            SetzeFb2DirektQsoZustand(Fb2DirektQsoPruefung.BeginneAusgehendesQso(auftrag.Rahmen, DateTimeOffset.UtcNow), "FB2-Mesh vorbereitet");
            Nachrichten.Insert(0, new NachrichtenZeile(
                DateTime.Now.ToString("HH:mm:ss"),
                "TX",
                EigenesRufzeichen,
                auftrag.EndzielRufzeichen,
                "FB2-Mesh",
                text,
                $"via {auftrag.NaechsterHop} · {auftrag.ModusName} · ID {auftrag.PaketId}",
                auftrag.ModusName));
        }
        SendeText = string.Empty;
        AktualisiereEinfachQsoLage();
        StelleAutomatikEmpfangUndKanalBereit();
        PlaneAutomatischenSendemotor("FB2-Mesh-Auftrag in Warteschlange");
        return true;
    }

    /// <summary>
    /// Copies a mesh assessment into the mesh, docking and mode-decision status fields, then logs a
    /// live event and a diagnostic entry. The safety hint is added only for a non-blank warning and
    /// brings its own leading space, so the detail text has no double blank when there is no
    /// warning.
    /// </summary>
    private void UebernehmeFb2MeshAutomatikBewertung(Fb2MeshAutomatikBewertung bewertung, string quelle, string sendesicherheitswarnung = "")
    {
        string sicherheitsHinweis = string.IsNullOrWhiteSpace(sendesicherheitswarnung)
            ? string.Empty
            : $" Sendesicherheit: {sendesicherheitswarnung}.";
        Fb2MeshAutomatikStatus = bewertung.Status ?? string.Empty;
        Fb2MeshAutomatikDetail = $"{bewertung.Detail}{sicherheitsHinweis} Nächste Aktion: {bewertung.NaechsteAktion}";
        EinfachFb2MeshAndockStatus = $"{quelle}: {Fb2MeshAutomatikStatus} {Fb2MeshAutomatikDetail}";
        // With no order, the plain assessment status is shown. With an order, the final target,
        // next hop and mode are shown instead.
        MeshStatus = bewertung.Auftrag is null
            ? bewertung.Status
            : $"FB2-Mesh: {bewertung.Auftrag.EndzielRufzeichen} via {bewertung.Auftrag.NaechsterHop}, {bewertung.Auftrag.ModusName}.";
        Fb2MeshModusentscheidungStatus = bewertung.Auftrag is null
            ? $"Mesh-Modusentscheidung: {bewertung.Status}"
            : $"Mesh-Modusentscheidung: {bewertung.Auftrag.NaechsterHop} mit {bewertung.Auftrag.ModusName}.";
        Fb2MeshModusentscheidungDetail = $"{bewertung.Plan.Meldung} {bewertung.Detail}";
        FuegeFb2LiveEreignisHinzu(
            "Mesh-Modus",
            bewertung.Auftrag?.ModusName ?? bewertung.Status,
            Fb2MeshModusentscheidungDetail,
            bewertung.Auftrag?.ModusName ?? string.Empty);
        // The diagnostic level is the decision's enum name, so every decision kind appears under
        // its own label.
        FuegeDiagnoseHinzu("FB2-Mesh", bewertung.Entscheid.ToString(), $"{quelle}: {Fb2MeshAutomatikDetail}");
    }

    private Fb2MeshPraxisFreigabeBewertung BewerteFb2MeshPraxisfreigabe(Fb2MeshAutomatikBewertung bewertung, bool sendesicherheitOk)
    {
        // The route comes from the primary plan path, then the order path, otherwise an empty
        // list. A list with fewer than two entries cannot describe a hop, so when an order exists
        // a three-point route is built. For example, with no plan path it becomes [own callsign,
        // next hop, final target].
        IReadOnlyList<string> route = bewertung.Plan.Primaer?.Route.Pfad
            ?? bewertung.Auftrag?.Pfad
            ?? Array.Empty<string>();
        if (route.Count < 2 && bewertung.Auftrag is { } auftrag)
        {
            route = new[] { EigenesRufzeichen, auftrag.NaechsterHop, auftrag.EndzielRufzeichen };
        }

        Fb2MeshRoutenFeldnachweisBewertung routenNachweise = Fb2MeshRoutenFeldnachweisPruefung.Bewerte(route, _fb2FeldnachweisSpeicher.LadeAlle(), MeshMaximaleHopsAktuell);
        return Fb2MeshPraxisFreigabePruefung.Bewerte(new Fb2MeshPraxisFreigabeLage(
            routenNachweise,
            Fb2MeshAutomatikFreigabeAktiv,
            KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && AudioEingangAktiv,
            sendesicherheitOk,
            !PttAktiv && !SendemotorLaeuft && !_sendemotorLaeuftIntern,
            IstFb2AudioIoPfadBereit()));
    }

    /// <summary>
    /// The release status and next action are always written. Only when automatic queuing is not
    /// allowed does it also overwrite the mesh automation and docking status, so the block reason
    /// replaces an earlier "order ready" text.
    /// </summary>
    private void UebernehmeFb2MeshPraxisfreigabe(Fb2MeshPraxisFreigabeBewertung freigabe, string quelle)
    {
        Fb2MeshPraxisfreigabeStatus = $"{freigabe.Status} Quelle: {quelle}.";
        Fb2MeshPraxisfreigabeDetail = $"{freigabe.Detail} Nächste Aktion: {freigabe.NaechsteAktion}";
        Fb2MeshPraxisfreigabeNaechsteAktion = freigabe.NaechsteAktion;
        if (!freigabe.DarfAutomatischEinreihen)
        {
            Fb2MeshAutomatikStatus = freigabe.Status;
            Fb2MeshAutomatikDetail = Fb2MeshPraxisfreigabeDetail;
            EinfachFb2MeshAndockStatus = $"{quelle}: {Fb2MeshPraxisfreigabeStatus} {Fb2MeshPraxisfreigabeDetail}";
        }
    }

    private bool FuegeFb2MeshWarteschlangenEintragHinzu(Fb2MeshWarteschlangenEintrag eintrag, Fb2MeshAuftrag? auftrag, MeshWeiterleitungNutzlast? weiterleitung, string quelle)
    {
        // Duplicates are detected by exact, case-sensitive frame text. A match changes only the
        // status fields and returns false, so the caller neither advances the sequence nor clears
        // the text.
        if (Sendewarteschlange.Any(vorhanden => vorhanden.RahmenText.Equals(eintrag.RahmenText, StringComparison.Ordinal)))
        {
            Fb2MeshAutomatikStatus = "FB2-Mesh: Auftrag liegt bereits in der Warteschlange.";
            Fb2MeshAutomatikDetail = $"{eintrag.Typ} an {eintrag.Ziel} wurde nicht doppelt eingereiht.";
            FuegeDiagnoseHinzu("FB2-Mesh", "Duplikat", $"{quelle}: {Fb2MeshAutomatikDetail}");
            return false;
        }

        string nachweisText = string.IsNullOrWhiteSpace(eintrag.FeldnachweisId)
            ? string.Empty
            : $" · Nachweis {eintrag.FeldnachweisId} ({eintrag.FeldnachweisVerbindung})";
        // The hint describes the route when an order exists. Otherwise it shows the forwarding
        // target and ID, and otherwise the entry status. The evidence suffix is added in every
        // case, and is empty when there is no evidence ID.
        string hinweis = (auftrag is null
            ? weiterleitung is null ? eintrag.Status : $"{weiterleitung.EndzielRufzeichen} · ID {weiterleitung.PaketId}"
            : $"{auftrag.EndzielRufzeichen} via {auftrag.NaechsterHop} · {auftrag.ModusName} · ID {auftrag.PaketId}") + nachweisText;
        string kompressionsHinweis = ErmittleFb2KompressionsHinweis(eintrag.RahmenText);
        var warteschlangenEintrag = new SendeAuftrag(
            eintrag.Typ,
            eintrag.Ziel,
            hinweis,
            eintrag.Status,
            eintrag.RahmenText,
            eintrag.AckErforderlich,
            eintrag.Sequenznummer,
            kompressionsHinweis,
            auftrag?.ModusName ?? string.Empty,
            string.Empty);
        Sendewarteschlange.Insert(0, warteschlangenEintrag);
        LetzterPaketRahmen = eintrag.RahmenText;
        Fb2MeshWarteschlangenNachweisBewertung warteschlangenNachweis = Fb2MeshWarteschlangenNachweisPruefung.Bewerte(eintrag);
        // Airtime and fallback can only be derived from an order's frame header, so entries
        // without an order leave both out of the engine status.
        string airtimeText = auftrag is null
            ? string.Empty
            : $", Airtime {Fb2AirtimeSchaetzer.SchaetzeNutzdaten(auftrag.Rahmen.Kopf.NutzdatenBytes, auftrag.Rahmen.Kopf.Modus).Sekunden:0.0} s";
        string rueckfallText = auftrag is null
            ? string.Empty
            : $", Rückfall {Fb2ModusKatalog.Hole(Fb2ModusKatalog.NaechstRobuster(auftrag.Rahmen.Kopf.Modus)).AnzeigeName}";
        SendemotorStatus = MitKompressionsHinweis($"{eintrag.Typ} an {eintrag.Ziel} liegt in der Warteschlange; Modus {warteschlangenEintrag.GeplanterModus}{rueckfallText}{airtimeText}; {warteschlangenNachweis.Status}; die Sendeautomatik übernimmt nach Kanalprüfung.", kompressionsHinweis);
        // Error replies and return ACKs get their own status lines, matched without regard to
        // case. Other types change only the engine status and the logs.
        if (eintrag.Typ.Equals("FB2-MESH-FEHLER", StringComparison.OrdinalIgnoreCase))
        {
            MeshFehlerStatus = $"FB2-Mesh-Fehlerantwort vorbereitet: an {eintrag.Ziel}, Sequenz {eintrag.Sequenznummer}.";
            Fb2MeshLiveStatus = "FB2-Mesh-Live: Fehlerantwort in Warteschlange.";
            Fb2MeshLiveDetail = $"{hinweis} Die Sendeautomatik prüft Kanal, Horchfenster und Sendesicherheit vor TX.";
        }
        else if (eintrag.Typ.Equals("FB2-MESH-ACK", StringComparison.OrdinalIgnoreCase))
        {
            MeshZustellStatus = $"FB2-Mesh-Zustellbestätigung vorbereitet: an {eintrag.Ziel}, Sequenz {eintrag.Sequenznummer}.";
            Fb2MeshLiveStatus = "FB2-Mesh-Live: Rückweg-ACK in Warteschlange.";
            Fb2MeshLiveDetail = $"{hinweis} Die Sendeautomatik prüft Kanal, Horchfenster und Sendesicherheit vor TX.";
        }
        FuegePaketMonitorHinzu("TX", eintrag.Sequenznummer.ToString(), eintrag.Typ, MitKompressionsHinweis(hinweis, kompressionsHinweis));
        FuegeDiagnoseHinzu("FB2-Mesh", "Warteschlange", $"{quelle}: {MitKompressionsHinweis(hinweis, kompressionsHinweis)}");
        // Only orders that start at this station and carry user data go into the outbox. Relayed
        // orders and mesh control payloads are queued but not tracked there.
        if (auftrag is not null
            && auftrag.UrsprungRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            && !IstMeshSteuerNutzlast(auftrag.Weiterleitung))
        {
            RegistriereMeshAusgangskorbEintrag(auftrag.Weiterleitung, auftrag.NaechsterHop, auftrag.Nutzlast, DateTimeOffset.UtcNow, true);
            AktualisiereFb2MeshLiveStatusAusAusgangskorb();
        }

        return true;
    }
}
