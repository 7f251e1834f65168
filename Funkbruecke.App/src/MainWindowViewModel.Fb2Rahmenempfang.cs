/*
 * Processes an FB2 frame that has already been decoded on the receive side, updating the view
 * model's status texts, the packet monitor and the diagnostics from it. VerarbeiteFb2Rahmen is the
 * entry point. It first asks the RX pipeline tracker whether the frame is a duplicate; a duplicate
 * gets a short monitor-only path. Otherwise the frame passes in order through the beacon,
 * neighbour-mode, direct-QSO, mesh and MVP feedback handling, and some of these steps end
 * processing early. VerarbeiteEinfachFb2DirektZuordnung tries the mesh path before direct handling
 * for packet frames, and matches control frames against open direct orders by sequence number.
 * Mesh handling reads and writes shared state such as _sequenz, the mesh packet tracker and the
 * outbox, and may schedule the automatic send motor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Central RX entry for one decoded frame. snrDb and frequenzAbweichungHz are only forwarded,
    /// to the neighbour-mode memory and to the direct mapping. Each exit refreshes the simple QSO
    /// situation so the UI matches the last frame handled.
    /// </summary>
    private void VerarbeiteFb2Rahmen(Fb2Rahmen rahmen, string rahmenText, string quelle, double? snrDb = null, double? frequenzAbweichungHz = null)
    {
        string kompressionshinweis = FormatiereKompressionsHinweis(rahmen);
        // The pipeline result decides the duplicate question and supplies the action and texts
        // written to the diagnostics later. The productive-path assessment on the next line is
        // built from this result, so the call order matters.
        Fb2RxPipelineErgebnis pipeline = _fb2RxPipelineMerker.Pruefe(rahmen, EigenesRufzeichen);
        Fb2ProduktiverRxPfadBewertung produktiverRxPfad = Fb2ProduktiverRxPfad.Bewerte(rahmen, pipeline);
        bool istDuplikat = pipeline.IstDuplikat;
        // A repeated frame only updates the status texts, the monitor and the diagnostics; the
        // chat, the automatic reply and the mesh are not touched, so a repeat cannot trigger a
        // second OK or a second forward.
        if (istDuplikat)
        {
            EmpfangsStatus = MitKompressionsHinweis(pipeline.Status, kompressionshinweis);
            DemodulatorStatus = pipeline.Detail;
            FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), "FB2-Duplikat", MitKompressionsHinweis(pipeline.Detail, kompressionshinweis));
            FuegeDiagnoseHinzu("FB2-RX", "Duplikat", quelle + ": " + pipeline.Detail);
            FuegeDiagnoseHinzu("FB2-RX-Pfad", produktiverRxPfad.Status, produktiverRxPfad.Detail);
            AktualisiereFb2ProduktivRxStatus(rahmen, "Duplikat", "Monitor", "Rahmen wurde bereits verarbeitet; Chat, Antwort und Mesh bleiben unverändert.");
            AktualisiereEinfachQsoLage();
            AktualisiereFb2Lauffaehigkeit();
            return;
        }

        // Only a new frame replaces the shown receive input; a duplicate leaves the earlier text
        // in place.
        EmpfangsRahmenEingabe = rahmenText;
        EmpfangsStatus = MitKompressionsHinweis($"FB2 RX gültig: {rahmen.Kopf.Art}, Sequenz {rahmen.Kopf.Sequenznummer}, {rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, {rahmen.Kopf.NutzdatenBytes} Byte.", kompressionshinweis);
        PaketStatus = MitKompressionsHinweis("FB2 RX: " + Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName + ", Kopf- und Nutzdaten-CRC gültig.", kompressionshinweis);
        string rxZiel = BeschreibeFb2RxZiel(rahmen);
        SetzeEinfachRxLage(
            rahmen.Kopf.Art == Fb2RahmenArt.Steuerung ? "RX: FB2-Steuerrahmen erkannt." : "RX: FB2-Paketrahmen erkannt.",
            rahmen.Kopf.Art + " Sequenz " + rahmen.Kopf.Sequenznummer + " von " + rahmen.Kopf.Absender + "; " + rxZiel,
            BestimmeFb2RxNaechsteAktion(rahmen));
        AktualisiereEinfachFb2RxHaertung(rahmen);
        // Own echoes are skipped here so the own callsign is not recorded as a neighbour with a
        // measured mode. The comparison ignores case.
        if (!rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            MerkeFb2NachbarModus(rahmen.Kopf.Absender, rahmen.Kopf.Modus, ausgehend: false, quelle + "-Messung", snrDb: snrDb, frequenzAbweichungHz: frequenzAbweichungHz);
        }
        // The monitor entry uses the generated frame description, while the diagnostics below
        // record both the pipeline action and the productive-path verdict.
        Fb2MonitorDarstellung monitorDarstellung = Fb2MonitorDarstellungErzeuger.Erzeuge(rahmen);
        FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), monitorDarstellung.Status, MitKompressionsHinweis(monitorDarstellung.Beschreibung, kompressionshinweis));
        FuegeDiagnoseHinzu("FB2-RX", "OK", quelle + ": " + EmpfangsStatus);
        FuegeDiagnoseHinzu("FB2-RX-Pipeline", pipeline.Aktion.ToString(), pipeline.Status + " " + pipeline.Detail);
        FuegeDiagnoseHinzu("FB2-RX-Pfad", produktiverRxPfad.Status, produktiverRxPfad.Detail);
        UebernehmeFb2LiveRxAndockpunkt(Fb2LiveRxPraxis.BewerteRahmen(rahmen, EigenesRufzeichen, quelle));

        AktualisiereTeilnehmer(rahmen.Kopf.Absender, "FB2-Station", "FB2", "jetzt");
        AktualisiereKanalwaechterAusFb2Rahmen(rahmen, rahmenText, quelle);
        // A frame consumed as a beacon envelope ends processing here, before payload,
        // neighbour-mode, direct and mesh handling run.
        if (VerarbeiteFb2BakeUmschlag(rahmen, quelle))
        {
            AktualisiereEinfachQsoLage();
            AktualisiereFb2Lauffaehigkeit();
            return;
        }

        AktualisiereEinfachFb2NutzdatenRx(rahmen);
        // Neighbour-mode control frames also end processing; this exit refreshes only the QSO
        // situation, not runnability.
        if (VerarbeiteFb2NachbarModusSteuerrahmen(rahmen, quelle))
        {
            AktualisiereEinfachQsoLage();
            return;
        }

        // istDuplikat is false at this point, because duplicates have already returned above.
        Fb2DirektRxBewertung direktRxBewertung = Fb2DirektQsoPruefung.BewerteRx(
            _fb2DirektQsoZustand,
            rahmen,
            EigenesRufzeichen,
            istDuplikat);
        UebernehmeFb2DirektRxBewertung(direktRxBewertung, quelle);
        VerarbeiteEinfachFb2DirektZuordnung(rahmen, snrDb, frequenzAbweichungHz);
        // The target path label comes from the productive-path action, so this status can read,
        // for example, "Chat + OK" or "Mesh".
        AktualisiereFb2ProduktivRxStatus(rahmen, quelle, ErmittleFb2ProduktivRxZielpfad(produktiverRxPfad), produktiverRxPfad.Detail);

        // Packet frames are stored as counter-station frames and control frames as feedback
        // frames; a frame of any other kind is stored as neither.
        if (rahmen.Kopf.Art == Fb2RahmenArt.Paket)
        {
            MerkeFb2MvpGegenstationsRxRahmen(rahmen, rahmenText, quelle);
        }
        else if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung)
        {
            MerkeFb2MvpRueckmeldungRxRahmen(rahmen, rahmenText, quelle);
        }

        AktualisiereEinfachQsoLage();
        AktualisiereFb2Lauffaehigkeit();
    }

    /// <summary>
    /// Builds the two productive-RX texts. The status names the sequence and target path, and the
    /// detail adds source, route, kind and the catalogue display name of the mode.
    /// </summary>
    private void AktualisiereFb2ProduktivRxStatus(Fb2Rahmen rahmen, string quelle, string zielpfad, string detail)
    {
        Fb2ModusDefinition modus = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
        EinfachFb2ProduktivRxStatus = "Produktiv-RX: Sequenz " + rahmen.Kopf.Sequenznummer + " über " + zielpfad + ".";
        EinfachFb2ProduktivRxDetail = quelle + ": " + rahmen.Kopf.Absender + " → " + rahmen.Kopf.Empfaenger + ", " + rahmen.Kopf.Art + ", " + modus.AnzeigeName + ". " + detail;
    }

    /// <summary>
    /// Maps the productive-path action to a short label. Any action without its own arm, including
    /// ones added later, is shown as "Monitor". Example: MeshPruefen gives "Mesh".
    /// </summary>
    private static string ErmittleFb2ProduktivRxZielpfad(Fb2ProduktiverRxPfadBewertung pfad)
    {
        return pfad.Aktion switch
        {
            Fb2ProduktiverRxAktion.ChatUndAutoAntwort => "Chat + OK",
            Fb2ProduktiverRxAktion.Chat => "Chat",
            Fb2ProduktiverRxAktion.MeshPruefen => "Mesh",
            Fb2ProduktiverRxAktion.SteuerungZuordnen => "OK/Wiederholen",
            Fb2ProduktiverRxAktion.Duplikat => "Duplikat",
            _ => "Monitor"
        };
    }

    /// <summary>
    /// Has three outcomes. A non-blank error wins even when a frame is also passed, a null frame
    /// with no error shows the waiting text, and otherwise the accepted frame is described.
    /// </summary>
    private void AktualisiereEinfachFb2RxHaertung(Fb2Rahmen? rahmen, string? fehler = null)
    {
        if (!string.IsNullOrWhiteSpace(fehler))
        {
            EinfachFb2RxHaertungStatus = "RX-Härtung: FB2-Rahmen verworfen.";
            EinfachFb2RxHaertungDetail = "Kein gültiger FB2-Rahmen: " + fehler + ". Es zählt nur ein vollständig dekodierter FB2-Rahmen mit gültigen CRCs.";
            return;
        }

        if (rahmen is null)
        {
            EinfachFb2RxHaertungStatus = "RX-Härtung: wartet auf FB2-Rahmen.";
            EinfachFb2RxHaertungDetail = "Prüft FB2-Marker, Paketgrenze, Kopf-CRC, Nutzdaten-CRC, Ziel und Antwortzuordnung; RX-Pegel ist nicht entscheidend.";
            return;
        }

        Fb2ModusDefinition modus = Fb2ModusKatalog.Hole(rahmen.Kopf.Modus);
        string ziel = BeschreibeFb2RxZiel(rahmen);
        string steuerinfo = "kein Steuerrahmen";
        // Only control frames are decoded as feedback. If decoding fails, the decoder's error text
        // is shown instead of the OK or repeat summary.
        if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung)
        {
            // An Ack is shown as "OK"; every other feedback kind is shown as "Wiederholen".
            steuerinfo = Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rahmen, out Fb2MvpRueckmeldungInhalt? inhalt, out string? dekodierungsFehler) && inhalt is not null
                ? (inhalt.Art == Fb2MvpRueckmeldungArt.Ack ? "OK" : "Wiederholen") + " für Sequenz " + inhalt.Sequenznummer
                : "Steuerdaten offen: " + dekodierungsFehler;
        }

        EinfachFb2RxHaertungStatus = "RX-Härtung: gültiger FB2-" + rahmen.Kopf.Art + "-Rahmen übernommen.";
        // Both checksums are formatted as at least four uppercase hex digits, so a value of 4779
        // appears as "12AB".
        EinfachFb2RxHaertungDetail = "Marker, Länge und CRCs gültig; Kopf-CRC " + rahmen.Kopf.KopfPruefsumme.ToString("X4") + ", Nutzdaten-CRC " + rahmen.Kopf.NutzdatenPruefsumme.ToString("X4") + ", " + modus.Kurzname + ", " + ziel + ", " + steuerinfo + ". RX-Pegel wurde nicht als Freigabekriterium genutzt.";
    }

    /// <summary>
    /// The checks run in order, so an own frame addressed to this station is still reported as an
    /// echo. Every comparison ignores case.
    /// </summary>
    private string BeschreibeFb2RxZiel(Fb2Rahmen rahmen)
    {
        if (rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Eigener Echo-Rahmen; keine Antwort vorbereiten.";
        }

        if (rahmen.Kopf.Empfaenger.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Rahmen für diese Station.";
        }

        if (rahmen.Kopf.Empfaenger.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Broadcast an ALLE; keine automatische Direktantwort.";
        }

        return "Fremdes Ziel " + rahmen.Kopf.Empfaenger + "; nur beobachten.";
    }

    /// <summary>
    /// Control frames are checked before the echo test, so an echoed own control frame still gets
    /// the assignment hint.
    /// </summary>
    private string BestimmeFb2RxNaechsteAktion(Fb2Rahmen rahmen)
    {
        if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung)
        {
            return "OK/Wiederholen dem offenen FB2-Auftrag zuordnen oder weiter beobachten.";
        }

        if (rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Eigenen Echo ignorieren und RX weiterlaufen lassen.";
        }

        if (rahmen.Kopf.Empfaenger.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Inhalt prüfen; OK wird automatisch vorbereitet.";
        }

        if (rahmen.Kopf.Empfaenger.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return "Broadcast lesen; keine automatische Direktantwort.";
        }

        return "Nicht für diese Station; weiter RX beobachten.";
    }

    /// <summary>
    /// Maps a frame to the direct-QSO view. Packet frames are split into echo, mesh, direct or
    /// broadcast, and foreign target; control frames are matched against open direct orders.
    /// </summary>
    private void VerarbeiteEinfachFb2DirektZuordnung(Fb2Rahmen rahmen, double? snrDb = null, double? frequenzAbweichungHz = null)
    {
        if (rahmen.Kopf.Art == Fb2RahmenArt.Paket)
        {
            bool vonDieserStation = rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
            bool fuerDieseStation = rahmen.Kopf.Empfaenger.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
            bool fuerBroadcast = rahmen.Kopf.Empfaenger.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase);
            // The last received packet frame is kept only from foreign senders. It is stored
            // before the mesh check, so mesh frames update it as well.
            if (!vonDieserStation)
            {
                _letzterEinfachFb2RxPaketRahmen = rahmen;
            }

            if (vonDieserStation)
            {
                EinfachFb2RxZuordnungStatus = "Empfangen: eigenes Signal wiedergehört, Sequenz " + rahmen.Kopf.Sequenznummer + ".";
                EinfachFb2RxZuordnungDetail = "Das Signal stammt von dieser Station; es wird keine Antwort vorbereitet.";
                FuegeFb2DirektFeldtestEintrag("RX", "Echo", EinfachFb2RxZuordnungDetail);
                return;
            }

            // Mesh handling goes first; when it consumes the frame, none of the direct texts below
            // are written.
            if (VerarbeiteFb2MeshRahmen(rahmen, false))
            {
                return;
            }

            if (fuerDieseStation || fuerBroadcast)
            {
                // The automatic-OK decision is made for both direct and broadcast frames, and the
                // sender becomes the mesh target for a later reply.
                Fb2DirektAutoOkRueckwegEntscheidung entscheidung = Fb2DirektAutoOkRueckweg.PruefeUndErzeuge(rahmen, EigenesRufzeichen);
                MeshZielRufzeichen = rahmen.Kopf.Absender;
                EinfachFb2RxZuordnungStatus = fuerDieseStation
                    ? "Empfangen: Nachricht von " + rahmen.Kopf.Absender + " an diese Station."
                    : "Empfangen: Rundruf von " + rahmen.Kopf.Absender + ".";
                EinfachFb2RxZuordnungDetail = rahmen.Kopf.Absender + " → " + rahmen.Kopf.Empfaenger + ", " + Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName + ", Sequenz " + rahmen.Kopf.Sequenznummer + ".";
                EinfachFb2AntwortStatus = fuerDieseStation
                    ? "Antwort: OK für Sequenz " + rahmen.Kopf.Sequenznummer + " wird automatisch vorbereitet."
                    : "Antwort: Rundruf Sequenz " + rahmen.Kopf.Sequenznummer + ", Antwort optional.";
                EinfachFb2AntwortDetail = fuerDieseStation
                    ? "Die Rückmeldung geht in die Warteschlange; TX startet erst nach Kanalprüfung und freiem FB1-Horchfenster."
                    : "Rundrufe werden nicht automatisch bestätigt.";
                EinfachFb2DirektQsoStatus = fuerDieseStation
                    ? "QSO: Nachricht von " + rahmen.Kopf.Absender + " empfangen."
                    : "QSO: Rundruf von " + rahmen.Kopf.Absender + " beobachtet.";
                EinfachFb2DirektQsoDetail = fuerDieseStation
                    ? "FunkBrücke bereitet automatisch OK vor und lässt RX weiterlaufen."
                    : "Rundruf lesen; keine automatische Direktantwort.";
                FuegeFb2DirektFeldtestEintrag("RX", fuerDieseStation ? "Direkt" : "Broadcast", EinfachFb2RxZuordnungDetail);
                // A feedback frame is prepared only when the decision reports a ready return path
                // together with a frame. The send motor is scheduled only when that preparation
                // succeeds.
                if (entscheidung.RueckwegBereit && entscheidung.RueckmeldeRahmen is not null)
                {
                    if (BereiteFb2RueckmeldungFuerRahmen(rahmen, Fb2MvpRueckmeldungArt.Ack, "OK", entscheidung.RueckmeldeRahmen))
                    {
                        PlaneAutomatischenSendemotor("FB2-OK automatisch vorbereitet");
                    }
                }

                return;
            }

            // Frames for another station are only observed here, but they are still passed to the
            // mesh forwarding evaluation.
            EinfachFb2RxZuordnungStatus = "Empfangen: Nachricht für fremdes Ziel beobachtet.";
            EinfachFb2RxZuordnungDetail = rahmen.Kopf.Absender + " → " + rahmen.Kopf.Empfaenger + "; keine direkte Antwort dieser Station nötig.";
            BewerteFb2MeshWeiterleitungVor(rahmen, false);
            FuegeFb2DirektFeldtestEintrag("RX", "Beobachtet", EinfachFb2RxZuordnungDetail);
            return;
        }

        // Frames that are neither packet nor control frames are ignored by the direct mapping.
        if (rahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
        {
            return;
        }

        // A control frame that does not decode as feedback is logged with the decoder's status
        // text.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rahmen, out Fb2MvpRueckmeldungInhalt? rueckmeldung, out string dekodierungsStatus) || rueckmeldung is null)
        {
            EinfachFb2RxZuordnungStatus = "Empfangen: Antwortsignal nicht als OK/Wiederholen erkannt.";
            EinfachFb2RxZuordnungDetail = dekodierungsStatus;
            FuegeFb2DirektFeldtestEintrag("RX", "Steuerrahmen offen", dekodierungsStatus);
            return;
        }

        string artTitel = rueckmeldung.Art == Fb2MvpRueckmeldungArt.Ack ? "ACK" : "NACK";
        // The feedback counts as an answer only if all four checks hold: an order is open for that
        // sequence, this station sent the original, the original receiver equals the order target,
        // and the control frame is addressed to this station. The names are compared without
        // regard to case.
        if (_fb2DirektOffeneAuftraege.TryGetValue(rueckmeldung.Sequenznummer, out SendeAuftrag? direktAuftrag)
            && rueckmeldung.OriginalAbsender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
            && rueckmeldung.OriginalEmpfaenger.Equals(direktAuftrag.Ziel, StringComparison.OrdinalIgnoreCase)
            && IstAnEigeneStation(rahmen.Kopf.Empfaenger))
        {
            MarkiereFb2DirektRueckmeldung(rueckmeldung, rahmen, direktAuftrag, snrDb, frequenzAbweichungHz);
            return;
        }

        // Any feedback that fails the match is logged as observed, whether it is an Ack or a
        // repeat request.
        EinfachFb2RxZuordnungStatus = "Empfangen: " + artTitel + " für fremdes oder altes QSO beobachtet.";
        EinfachFb2RxZuordnungDetail = rueckmeldung.OriginalAbsender + " → " + rueckmeldung.OriginalEmpfaenger + "; kein passender offener Auftrag dieser Station.";
        FuegeFb2DirektFeldtestEintrag("RX", "FB2-" + artTitel + " beobachtet", EinfachFb2RxZuordnungDetail);
    }

    /// <summary>
    /// Returns true when the frame was handled as mesh traffic, either observed or evaluated. False
    /// sends the caller on to direct handling.
    /// </summary>
    private bool VerarbeiteFb2MeshRahmen(Fb2Rahmen rahmen, bool istDuplikat)
    {
        // A payload that does not decode as a mesh forward is not mesh traffic, so the caller
        // handles it directly.
        if (!VersucheFb2MeshWeiterleitungZuDekodieren(rahmen, out MeshWeiterleitungNutzlast? weiterleitung, out _) || weiterleitung is null)
        {
            return false;
        }

        // A mesh frame for a different next hop that is not a broadcast is only observed: nothing
        // is queued and nothing is sent, but the frame counts as handled.
        if (!IstAnEigeneStation(rahmen.Kopf.Empfaenger) && !rahmen.Kopf.Empfaenger.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            EinfachFb2RxZuordnungStatus = "FB2-Mesh beobachtet: nicht nächster Hop.";
            EinfachFb2RxZuordnungDetail = rahmen.Kopf.Absender + " → " + rahmen.Kopf.Empfaenger + ", Ziel " + weiterleitung.EndzielRufzeichen + ", ID " + weiterleitung.PaketId + ".";
            Fb2MeshAutomatikStatus = EinfachFb2RxZuordnungStatus;
            Fb2MeshAutomatikDetail = "Diese Station hört den Rahmen mit, reiht ihn aber nicht ein, weil sie nicht als nächster Hop adressiert ist.";
            Fb2MeshLiveStatus = "FB2-Mesh-Live-RX: Rahmen beobachtet.";
            Fb2MeshLiveDetail = EinfachFb2RxZuordnungDetail + " Nicht nächster Hop; kein TX und keine Ausgangskorbänderung.";
            FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), "FB2-Mesh beobachtet", EinfachFb2RxZuordnungDetail);
            FuegeDiagnoseHinzu("FB2-Mesh", "Beobachtet", Fb2MeshAutomatikDetail);
            return true;
        }

        DateTimeOffset jetzt = DateTimeOffset.UtcNow;
        // When istDuplikat is already true, the short-circuit skips registration. Otherwise
        // RegistriereWennNeu returning false marks the packet ID as already known.
        bool bereitsVorhanden = istDuplikat || !_meshPaketMerker.RegistriereWennNeu(weiterleitung.PaketId, jetzt);
        MeshDuplikatStatus = bereitsVorhanden
            ? $"FB2-Mesh-Duplikat gestoppt: {weiterleitung.PaketId}, {_meshPaketMerker.Anzahl} Paket-ID(s) im Merker."
            : $"FB2-Mesh-Duplikatschutz aktiv: {weiterleitung.PaketId}, {_meshPaketMerker.Anzahl} Paket-ID(s) gemerkt.";

        // The next sequence saturates instead of wrapping. If _sequenz is 65535, the 65536 that
        // results is clamped back to 65535, not to 0.
        ushort naechsteSequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        // The send safety check is evaluated up front. Its result goes into the mesh situation,
        // and its warning text goes into the displayed detail.
        bool freigabe = PruefeSendesicherheit(out string sicherheitsWarnung);
        IReadOnlyList<MeshLink> links = ErzeugeMeshLinks(jetzt);
        Fb2Betriebsprofil betriebsprofil = ErmittleFb2Betriebsprofil();
        IReadOnlyList<Fb2LinkModusMessung> fb2Links = ErzeugeFb2LinkMessungen(links, jetzt, betriebsprofil);
        IReadOnlyList<Fb2Feldnachweis> fb2Feldnachweise = _fb2FeldnachweisSpeicher.LadeAlle();
        // The evaluation gets a snapshot of links, measurements, field proofs, release flags, PTT
        // and send-motor state, all taken at the same timestamp jetzt.
        Fb2MeshEmpfangsBewertung bewertung = Fb2MeshAutomatik.VerarbeiteEmpfang(new Fb2MeshEmpfangsLage(
            EigenesRufzeichen,
            rahmen,
            links,
            fb2Links,
            fb2Feldnachweise,
            betriebsprofil,
            Fb2MeshAutomatikFreigabeAktiv,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            freigabe,
            PttAktiv,
            _sendemotorLaeuftIntern || SendemotorLaeuft,
            jetzt,
            naechsteSequenz,
            bereitsVorhanden));

        // The result is shown before the decision is checked, so even the KeinMeshPaket outcome
        // updates the mesh texts.
        UebernehmeFb2MeshEmpfangsbewertung(bewertung, rahmen, sicherheitsWarnung);

        // When the evaluation finds no mesh packet, the method returns false and direct handling
        // continues after it.
        if (bewertung.Entscheid == Fb2MeshEmpfangsEntscheid.KeinMeshPaket)
        {
            return false;
        }

        // A delivered forward is split by payload type into a delivery receipt, a mesh error, or a
        // normal message that goes into the chat and the log book.
        if (bewertung.Zugestellt && bewertung.Weiterleitung is { } zugestellt)
        {
            // The shown path is the forward's path with the own callsign appended.
            string komplettpfad = FormatierePfad(ErgaenzePfad(zugestellt.Pfad, EigenesRufzeichen));
            if (IstMeshZustellbestaetigung(zugestellt))
            {
                VerarbeiteFb2MeshZustellbestaetigung(zugestellt, komplettpfad, rahmen);
            }
            else if (IstMeshFehler(zugestellt))
            {
                VerarbeiteFb2MeshFehler(zugestellt, komplettpfad, rahmen);
            }
            else
            {
                Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", zugestellt.UrsprungRufzeichen, zugestellt.EndzielRufzeichen, "FB2-Mesh", zugestellt.Nutzlast, "zugestellt · ID " + zugestellt.PaketId, ""));
                Logbuch.Insert(0, new LogbuchZeile(DateTime.Now.ToString("HH:mm"), zugestellt.UrsprungRufzeichen, FrequenzAnzeige, "FunkBrücke FB2-Mesh", "Zugestellt über " + komplettpfad));
            }
        }

        // _sequenz moves to the queued entry's sequence only when the entry was actually added;
        // only then is the send motor scheduled.
        if (bewertung.WarteschlangenEintrag is { } eintrag && FuegeFb2MeshWarteschlangenEintragHinzu(eintrag, bewertung.Auftrag, bewertung.Weiterleitung, "Empfang"))
        {
            _sequenz = eintrag.Sequenznummer;
            PlaneAutomatischenSendemotor("FB2-Mesh-Empfang vorbereitet");
        }

        return true;
    }

    /// <summary>
    /// Control frames are rejected before decoding. For packet frames the payload bytes are read as
    /// UTF-8 text and handed to the mesh codec.
    /// </summary>
    private static bool VersucheFb2MeshWeiterleitungZuDekodieren(Fb2Rahmen rahmen, out MeshWeiterleitungNutzlast? weiterleitung, out string fehler)
    {
        weiterleitung = null;
        if (rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            fehler = "FB2-Steuerrahmen tragen keine Mesh-Nutzlast.";
            return false;
        }

        // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of throwing, so the
        // codec decides whether the payload is valid.
        string text = System.Text.Encoding.UTF8.GetString(rahmen.Nutzdaten);
        return MeshWeiterleitungCodec.VersucheDekodieren(text, out weiterleitung, out fehler);
    }

    /// <summary>
    /// Writes one mesh evaluation into the automation, mesh, RX-mapping and live texts, and into
    /// the monitor, diagnostics and field-test log.
    /// </summary>
    private void UebernehmeFb2MeshEmpfangsbewertung(Fb2MeshEmpfangsBewertung bewertung, Fb2Rahmen rahmen, string sendesicherheitswarnung)
    {
        // With a blank warning the safety suffix is empty, so no empty "Sendesicherheit" phrase
        // shows up.
        string sicherheit = string.IsNullOrWhiteSpace(sendesicherheitswarnung) ? string.Empty : " Sendesicherheit: " + sendesicherheitswarnung + ".";
        Fb2MeshAutomatikStatus = bewertung.Status;
        Fb2MeshAutomatikDetail = bewertung.Detail + sicherheit + " Nächste Aktion: " + bewertung.NaechsteAktion;
        UebernehmeFb2LiveRxAndockpunkt(Fb2LiveRxPraxis.BewerteMeshEmpfang("Empfang", bewertung));

        // With an order, MeshStatus names the end target, the next hop and the mode; without one
        // it shows the evaluation status.
        MeshStatus = bewertung.Auftrag is null
            ? bewertung.Status
            : "FB2-Mesh: " + bewertung.Auftrag.EndzielRufzeichen + " via " + bewertung.Auftrag.NaechsterHop + ", " + bewertung.Auftrag.ModusName + ".";
        EinfachFb2RxZuordnungStatus = bewertung.Status;
        // The neighbour field-proof text is built for the order's next hop, and for null when the
        // evaluation carries no order.
        string nachbarnachweis = ErzeugeFb2NachbarFeldnachweisKurztext(bewertung.Auftrag?.NaechsterHop);
        EinfachFb2RxZuordnungDetail = bewertung.Detail + " " + nachbarnachweis;
        Fb2MeshLiveStatus = "FB2-Mesh-Live-RX: " + bewertung.Status;
        Fb2MeshLiveDetail = bewertung.Detail + sicherheit + " " + nachbarnachweis + " Nächste Aktion: " + bewertung.NaechsteAktion;

        FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), "FB2-Mesh", bewertung.Status);
        FuegeDiagnoseHinzu("FB2-Mesh", bewertung.Entscheid.ToString(), Fb2MeshAutomatikDetail);
        FuegeFb2DirektFeldtestEintrag("RX", "FB2-Mesh", Fb2MeshAutomatikDetail);
    }

    /// <summary>
    /// Handles a delivered mesh forward whose payload is a delivery receipt. If the receipt fails
    /// to decode, only the status and a diagnostics entry are written.
    /// </summary>
    private void VerarbeiteFb2MeshZustellbestaetigung(MeshWeiterleitungNutzlast weiterleitung, string pfad, Fb2Rahmen rahmen)
    {
        if (!MeshZustellbestaetigungCodec.VersucheDekodieren(weiterleitung.Nutzlast, out MeshZustellbestaetigungNutzlast? bestaetigung, out string hinweis) || bestaetigung is null)
        {
            MeshZustellStatus = "FB2-Mesh-Zustellbestätigung verworfen: " + hinweis;
            Fb2MeshAutomatikStatus = MeshZustellStatus;
            FuegeDiagnoseHinzu("FB2-Mesh-ACK", "Fehler", MeshZustellStatus);
            return;
        }

        MeshZustellStatus = $"FB2-Mesh-Zustellung bestätigt: {bestaetigung.OriginalPaketId} bei {bestaetigung.BestaetigerRufzeichen} über {pfad}.";
        Fb2MeshAutomatikStatus = MeshZustellStatus;
        Fb2MeshAutomatikDetail = "Der Rückweg ist beim Ursprung angekommen; der ursprüngliche Mesh-Auftrag wird als zugestellt markiert.";
        EinfachFb2MeshAndockStatus = "Empfang: " + MeshZustellStatus + " " + Fb2MeshAutomatikDetail;
        MeshStatus = MeshZustellStatus;
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "RX", bestaetigung.BestaetigerRufzeichen, bestaetigung.UrsprungRufzeichen, "FB2-Mesh-ACK", bestaetigung.Meldung, "ACK für " + bestaetigung.OriginalPaketId, ""));
        // The delivered marking comes before the live-status refresh from the outbox, so the
        // refreshed status already shows the delivered state. The productive-proof suggestion is
        // prepared after that.
        MarkiereMeshNachrichtZugestellt(bestaetigung);
        AktualisiereFb2MeshLiveStatusAusAusgangskorb();
        BereiteFb2MeshProduktivnachweisAusAckVor(weiterleitung, bestaetigung, rahmen);
        FuegePaketMonitorHinzu("RX", rahmen.Kopf.Sequenznummer.ToString(), "FB2-Mesh-ACK", MeshZustellStatus);
        FuegeDiagnoseHinzu("FB2-Mesh-ACK", "OK", MeshZustellStatus);
        FuegeFb2DirektFeldtestEintrag("RX", "FB2-Mesh-ACK", MeshZustellStatus);
    }

    /// <summary>
    /// Turns a received end-to-end receipt into a productive-proof suggestion for the hop towards
    /// the confirming station.
    /// </summary>
    private void BereiteFb2MeshProduktivnachweisAusAckVor(MeshWeiterleitungNutzlast weiterleitung, MeshZustellbestaetigungNutzlast bestaetigung, Fb2Rahmen rahmen)
    {
        string vorheriger = NormalisiereRufzeichen(bestaetigung.BestaetigerRufzeichen, bestaetigung.BestaetigerRufzeichen);
        // Checks whether a stored proof with a field proof already exists for this pair: own
        // station and confirming station, both normalised and compared without regard to case.
        bool vorNachweisVorhanden = _fb2StationsProduktivNachweise.Any(nachweis =>
            nachweis.EigeneStation.Equals(NormalisiereRufzeichen(EigenesRufzeichen, EigenesRufzeichen), StringComparison.OrdinalIgnoreCase)
            && nachweis.Gegenstation.Equals(vorheriger, StringComparison.OrdinalIgnoreCase)
            && nachweis.FeldnachweisVorhanden);

        // The receipt has already been decoded at this point, so hop forwarding and the end-to-end
        // ACK are passed as true.
        Fb2ProduktivnachweisVorschlag vorschlag = Fb2ProduktivnachweisPruefung.ErzeugeAusMeshHop(
            rahmen,
            hopWeitergeleitet: true,
            endeZuEndeAckEmpfangen: true,
            feldnachweisGespeichert: vorNachweisVorhanden,
            quelle: "FB2-Mesh-ACK " + bestaetigung.OriginalPaketId,
            naechsterHop: vorheriger);

        // A valid suggestion names its direction and the mode's display name; otherwise the status
        // explains why the proof is still blocked.
        string status = vorschlag.IstGueltig
            ? "FB2-Mesh-Produktivnachweis vorbereitet: " + vorschlag.StationsNachweis?.Richtung + ", " + Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).AnzeigeName + "."
            : "FB2-Mesh-Produktivnachweis noch gesperrt: " + vorschlag.Detail;

        // The status is appended to the automation detail that the receipt handler has just set,
        // so both appear together.
        Fb2MeshAutomatikDetail = Fb2MeshAutomatikDetail + " " + status;
        FuegeDiagnoseHinzu("FB2-Mesh-Produktivnachweis", vorschlag.IstGueltig ? "OK" : "Offen", status);
        FuegeFb2DirektFeldtestEintrag("Mesh-Nachweis", vorschlag.IstGueltig ? "Vorschlag" : "Offen", status);
    }
}
