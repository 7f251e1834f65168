/*
 * Turns the program's shared send and receive state into the status, detail and next-step texts of
 * the simple view. That state is the open FB2 direct orders with their start times, the send
 * queue, the last received FB2 frame, the ARQ send window, the last received packet and the last
 * ACK frame text. Most methods walk a fixed priority cascade, set their display properties from
 * the first case that matches, and return. AktualisiereEinfachQsoLage runs the other updaters in a
 * fixed order and then fills the reception-expectation texts itself. Apart from display
 * properties, only the operating phase and the step list are written.
 */
using System;
using System.Linq;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
        /// <summary>
        /// Priority cascade, first match wins: an open direct order waiting for an answer, then a
        /// due FB2 queue order, then the last RX frame addressed to the own station (queued reply
        /// or foreign sender), and finally the ready state.
        /// </summary>
        private void AktualisiereEinfachFb2DirektQso()
        {
            // Only the first value of the open-order collection is used, so with several open
            // orders, which one is shown depends on its enumeration order.
            SendeAuftrag? offeneAntwort = _fb2DirektOffeneAuftraege.Values.FirstOrDefault();
            if (offeneAntwort is not null)
            {
                // The timeout hint needs three things: a sequence number, a recorded start time
                // for it, and elapsed seconds of at least Fb2DirektTimeoutSekunden. For example,
                // with a 30 s timeout an order open for 31 s gets the hint, and one open for 29 s
                // gets an empty suffix.
                string rest = offeneAntwort.Sequenznummer.HasValue &&
                              _fb2DirektOffeneSeit.TryGetValue(offeneAntwort.Sequenznummer.Value, out DateTimeOffset seit) &&
                              (DateTimeOffset.UtcNow - seit).TotalSeconds >= Fb2DirektTimeoutSekunden
                    ? " Timeout erreicht; Wiederholung wird automatisch vorbereitet, wenn der Bezug eindeutig ist."
                    : "";
                EinfachFb2DirektQsoStatus = $"Gespräch: warte auf OK oder Wiederholen von {offeneAntwort.Ziel}.";
                EinfachFb2DirektQsoDetail = "Empfang weiterlaufen lassen." + rest;
                return;
            }

            // A due order counts only if it is an FB2 send order, its Typ equals "FB2"
            // case-insensitively, and it is due.
            SendeAuftrag? fb2Auftrag = Sendewarteschlange.FirstOrDefault(auftrag =>
                IstFb2Sendeauftrag(auftrag) &&
                auftrag.Typ.Equals("FB2", StringComparison.OrdinalIgnoreCase) &&
                IstSendeauftragFaellig(auftrag));
            if (fb2Auftrag is not null)
            {
                EinfachFb2DirektQsoStatus = $"Gespräch: Nachricht an {fb2Auftrag.Ziel} wartet auf Automatik.";
                EinfachFb2DirektQsoDetail = "Sendeautomatik startet erst nach RX, Kanalprüfung und freiem FB1-Horchfenster.";
                return;
            }

            // The field is read once into a local, so every check and text below uses the same
            // frame.
            Fb2Rahmen? rx = _letzterEinfachFb2RxPaketRahmen;
            if (rx is not null && IstAnEigeneStation(rx.Kopf.Empfaenger))
            {
                SendeAuftrag? antwort = FindeFb2AntwortAuftrag(rx);
                if (antwort is not null)
                {
                    EinfachFb2DirektQsoStatus = $"Gespräch: Antwort an {rx.Kopf.Absender} wartet auf Automatik.";
                    EinfachFb2DirektQsoDetail = $"{antwort.Status}; Rückweg läuft über Warteschlange und Sendeautomatik.";
                    return;
                }

                // A frame addressed to the own station whose sender equals the own callsign is not
                // reported as a received message. It falls through to the ready state.
                if (!rx.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
                {
                    EinfachFb2DirektQsoStatus = $"Gespräch: Nachricht von {rx.Kopf.Absender} empfangen.";
                    EinfachFb2DirektQsoDetail = "FunkBrücke bereitet OK automatisch vor; bei Fehlerbezug wird Wiederholen vorbereitet.";
                    return;
                }
            }

            EinfachFb2DirektQsoStatus = "Gespräch: bereit.";
            EinfachFb2DirektQsoDetail = "Nachricht schreiben und in die Warteschlange legen oder Empfang laufen lassen.";
        }

        /// <summary>
        /// Gathers the current situation into an Fb2EinfachQsoAblaufLage and lets
        /// Fb2EinfachQsoAblaufPruefung.Bewerte decide the phase, texts, actions and steps. This
        /// method only collects the inputs and copies the result back.
        /// </summary>
        private void AktualisiereEinfachFb2QsoAblauf()
        {
            string ziel = ErmittleBedienzielRufzeichen();
            SendeAuftrag? fb2Auftrag = Sendewarteschlange.FirstOrDefault(auftrag =>
                IstFb2Sendeauftrag(auftrag) &&
                auftrag.Typ.Equals("FB2", StringComparison.OrdinalIgnoreCase) &&
                IstSendeauftragFaellig(auftrag));
            SendeAuftrag? offenerAuftrag = _fb2DirektOffeneAuftraege.Values.FirstOrDefault();
            Fb2Rahmen? letzterRx = _letzterEinfachFb2RxPaketRahmen;
            // The reply lookup runs for any last RX frame, whether or not it was addressed here;
            // addressing is passed separately as rxAnEigene.
            SendeAuftrag? antwort = letzterRx is not null ? FindeFb2AntwortAuftrag(letzterRx) : null;
            bool rxAnEigene = letzterRx is not null && IstAnEigeneStation(letzterRx.Kopf.Empfaenger);
            string gegenstation = BestimmeEinfachFb2QsoGegenstation(offenerAuftrag, fb2Auftrag, letzterRx, ziel);
            // Because ?? also skips a null sequence number, an open order without a number yields
            // the due order's number, or else the RX frame's. The counterpart is chosen
            // differently and stays with the open order.
            ushort? sequenz = offenerAuftrag?.Sequenznummer ?? fb2Auftrag?.Sequenznummer ?? letzterRx?.Kopf.Sequenznummer;
            // The send path counts as free only when none of the four send activities is running.
            // It is passed inverted, as SendepfadLaeuft.
            bool txFrei = !_fb2MvpTestTxLaeuft &&
                          !_fb2MvpAntwortEinzelschussLaeuft &&
                          !_sendemotorLaeuftIntern &&
                          !_betriebsProbelaufLaeuftIntern;
            // The channel counts as ready only with the free-channel check on, the FB1 listen
            // window active, audio input running and IstFb2MvpKanalFrei reporting free. The &&
            // chain calls IstFb2MvpKanalFrei only when the first three hold.
            bool kanalGeprueft = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && AudioEingangAktiv && IstFb2MvpKanalFrei();
            // Only the validity flag is needed; the out value is discarded.
            bool zielOk = IstGueltigesEinfachZiel(ziel, out _);

            Fb2EinfachQsoAblaufStatus ablauf = Fb2EinfachQsoAblaufPruefung.Bewerte(new Fb2EinfachQsoAblaufLage(
                EigeneStation: EigenesRufzeichen,
                Zielstation: ziel,
                TextVorhanden: !string.IsNullOrWhiteSpace(SendeText),
                ZielGueltig: zielOk,
                Fb2SendebereiterAuftragVorhanden: fb2Auftrag is not null,
                Fb2OffenerAuftragVorhanden: offenerAuftrag is not null,
                Fb2EmpfangenerPaketrahmenVorhanden: letzterRx is not null,
                Fb2EmpfangenerPaketrahmenAnEigeneStation: rxAnEigene,
                Fb2AntwortAuftragVorhanden: antwort is not null,
                SendepfadLaeuft: !txFrei,
                PttAktiv: PttAktiv,
                AudioEingangAktiv: AudioEingangAktiv,
                KanalBereit: kanalGeprueft,
                QsoZustand: _fb2DirektQsoZustand,
                Gegenstation: gegenstation,
                Sequenznummer: sequenz));

            _einfachFb2QsoBedienphase = ablauf.Phase;
            EinfachFb2QsoEinfachStatus = ablauf.Status;
            EinfachFb2QsoEinfachDetail = ablauf.Detail;
            EinfachFb2QsoEinfachNaechsteAktion = ablauf.NaechsteAktion;
            EinfachFb2QsoPrimaeraktion = ablauf.Primaeraktion;
            EinfachFb2QsoSekundaeraktion = ablauf.Sekundaeraktion;
            // The step list is cleared and refilled on every call, so no step from an earlier
            // evaluation remains, and Bewerte's step order is kept.
            EinfachFb2QsoEinfachSchritte.Clear();
            foreach (Fb2EinfachQsoAblaufSchritt schritt in ablauf.Schritte)
                EinfachFb2QsoEinfachSchritte.Add(new Fb2EinfachQsoSchrittZeile(schritt.Nummer, schritt.Titel, schritt.Status, schritt.Hinweis));
        }

        /// <summary>
        /// Returns the first available counterpart: the open order's target, then the due order's
        /// target, then the last RX sender, and otherwise the operator's target callsign.
        /// </summary>
        private static string BestimmeEinfachFb2QsoGegenstation(
            SendeAuftrag? offenerAuftrag,
            SendeAuftrag? fb2Auftrag,
            Fb2Rahmen? letzterRx,
            string ziel)
        {
            if (offenerAuftrag is not null)
                return offenerAuftrag.Ziel;
            if (fb2Auftrag is not null)
                return fb2Auftrag.Ziel;
            if (letzterRx is not null)
                return letzterRx.Kopf.Absender;
            return ziel;
        }

        /// <summary>
        /// Counts six step flags for the timetable line and picks the next operator action. For
        /// example, with text entered but no order, no RX, no ACK and no ready channel, only the
        /// first flag is true and the status reads "1/6".
        /// </summary>
        private void AktualisiereEinfachFb2QsoFahrplan()
        {
            bool textVorhanden = !string.IsNullOrWhiteSpace(SendeText);
            // Unlike the two methods above, there is no Typ == "FB2" filter here, so any due FB2
            // send order counts.
            SendeAuftrag? fb2Auftrag = Sendewarteschlange.FirstOrDefault(auftrag =>
                IstFb2Sendeauftrag(auftrag) &&
                IstSendeauftragFaellig(auftrag));
            SendeAuftrag? offenerAuftrag = _fb2DirektOffeneAuftraege.Values.FirstOrDefault();
            Fb2Rahmen? rx = _letzterEinfachFb2RxPaketRahmen;
            // A foreign RX is any last frame whose sender differs case-insensitively from the own
            // callsign. The addressee is not checked here.
            bool fremderRx = rx is not null &&
                             !rx.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
            SendeAuftrag? antwort = rx is not null ? FindeFb2AntwortAuftrag(rx) : null;
            // An ACK counts only if the last ACK frame text starts with "FB2-", compared
            // case-insensitively.
            bool ack = LetztesAckRahmen.StartsWith("FB2-", StringComparison.OrdinalIgnoreCase);
            bool kanalBereit = KanalFreiPruefungAktiv && Fb1HorchfensterAktiv && AudioEingangAktiv && IstFb2MvpKanalFrei();
            bool paketBereit = fb2Auftrag is not null || offenerAuftrag is not null || fremderRx;
            bool txBereit = offenerAuftrag is not null || ack || fremderRx;
            bool antwortBereit = antwort is not null || ack;
            // The first step counts as done with text or any packet present, and the fifth with a
            // foreign RX or an ACK. The number of true entries, 0 to 6, becomes the numerator.
            int erledigt = new[] { textVorhanden || paketBereit, paketBereit, kanalBereit, txBereit, fremderRx || ack, antwortBereit }.Count(ok => ok);

            EinfachFb2QsoFahrplanStatus = $"FB2-Fahrplan: {erledigt}/6 Schritte sichtbar.";
            // rx! is reached only when fremderRx is true, and fremderRx requires rx to be
            // non-null.
            EinfachFb2QsoFahrplanDetail =
                $"Text {(textVorhanden ? "da" : "offen")} · Paket {(paketBereit ? "bereit" : "offen")} · Kanal {(kanalBereit ? "frei geprüft" : "prüfen")} · TX {(txBereit ? "belegt" : "offen")} · RX {(fremderRx ? $"von {rx!.Kopf.Absender}" : ack ? "Rückmeldung da" : "offen")} · Antwort {(antwortBereit ? "bereit/erkannt" : "offen")}.";
            EinfachFb2QsoNaechsterBediengriff = BestimmeEinfachFb2QsoNaechstenBediengriff(
                textVorhanden,
                fb2Auftrag,
                offenerAuftrag,
                fremderRx,
                antwort,
                kanalBereit,
                ack);
        }

        /// <summary>
        /// Precedence: received feedback, then a ready reply, then a foreign RX, then an open
        /// order, then a due order (split by channel readiness), then entered text, then the
        /// default. For example, with an open order and an ACK both present, the feedback text
        /// wins.
        /// </summary>
        private static string BestimmeEinfachFb2QsoNaechstenBediengriff(
            bool textVorhanden,
            SendeAuftrag? fb2Auftrag,
            SendeAuftrag? offenerAuftrag,
            bool fremderRx,
            SendeAuftrag? antwort,
            bool kanalBereit,
            bool rueckmeldungEmpfangen)
        {
            if (rueckmeldungEmpfangen)
                return "Rückmeldung prüfen; danach nächste Nachricht vorbereiten.";
            if (antwort is not null)
                return "OK/Wiederholen liegt bereit; die Sendeautomatik übernimmt den Rückweg.";
            if (fremderRx)
                return "Empfangenen Text prüfen; OK wird automatisch vorbereitet.";
            if (offenerAuftrag is not null)
                return "RX weiterlaufen lassen und auf OK oder Wiederholen warten.";
            if (fb2Auftrag is not null)
            {
                if (!kanalBereit)
                    return "RX, Kanalprüfung und FB1-Horchfenster laufen lassen.";
                return "FB2-Auftrag liegt bereit; Sendeautomatik übernimmt den Sendemotor.";
            }

            if (textVorhanden)
                return "Text in die Warteschlange legen; Modus- und Zielprüfung beachten.";

            return "Nachricht schreiben oder als Station B RX laufen lassen.";
        }

        /// <summary>
        /// Runs every simple-view updater in a fixed order, then fills the expectation, ACK/NACK
        /// and repeat texts from the first matching source. The sources are checked in this order:
        /// open ARQ entry, any ARQ entry, open FB2 direct order, FB2 ACK text, queued order needing
        /// an ACK, last received packet, and finally audio state.
        /// </summary>
        private void AktualisiereEinfachQsoLage()
        {
            AktualisiereEinfachAntwortfuehrung();
            AktualisiereEinfachAntwortRueckweg();
            AktualisiereEinfachQsoFall();
            AktualisiereEinfachStationsrolle();
            AktualisiereEinfachFb2MvpKopplung();
            AktualisiereEinfachFb2DirektQso();
            AktualisiereEinfachFb2QsoAblauf();
            AktualisiereEinfachFb2QsoFahrplan();
            AktualisiereEinfachFb2QsoPfad();
            AktualisiereEinfachFb2FeldtestCheckliste();
            AktualisiereEinfachZweiStationenAblauf();
            AktualisiereEinfachHauptfluss();

            // The current time is taken once and handed to the repeat-hint builder for the open
            // entry.
            DateTimeOffset jetzt = DateTimeOffset.UtcNow;
            ArqSendeEintrag? offen = _arqSendefenster.Eintraege.FirstOrDefault(eintrag => eintrag.IstOffen);
            if (offen is not null)
            {
                // NaechstePruefung equal to MaxValue is shown as "nach Sendemotor" instead of a
                // clock time. Any other value is converted to local time as HH:mm:ss.
                string pruefung = offen.NaechstePruefung == DateTimeOffset.MaxValue
                    ? "nach Sendemotor"
                    : offen.NaechstePruefung.ToLocalTime().ToString("HH:mm:ss");
                EinfachQsoEmpfangserwartung =
                    $"Empfangserwartung: OK/Wiederholen von {offen.Ziel} für Sequenz {offen.Sequenznummer}, Prüfung {pruefung}.";
                EinfachQsoAckNackStatus = $"OK/Wiederholen: {ArqStatusText(offen.Status)} · {offen.Meldung}.";
                EinfachQsoWiederholungHinweis = ErzeugeEinfachWiederholungHinweis(offen, jetzt);
                return;
            }

            // This is reached only when no entry is open, so the window's first entry is reported
            // as finished. A Fehlgeschlagen status switches the hint to the attempt-limit text.
            ArqSendeEintrag? letzteQuittung = _arqSendefenster.Eintraege.FirstOrDefault();
            if (letzteQuittung is not null)
            {
                EinfachQsoEmpfangserwartung =
                    $"Empfangserwartung: letzte TX-Sequenz {letzteQuittung.Sequenznummer} an {letzteQuittung.Ziel} abgeschlossen.";
                EinfachQsoAckNackStatus = $"OK/Wiederholen: {ArqStatusText(letzteQuittung.Status)} · {letzteQuittung.Meldung}.";
                EinfachQsoWiederholungHinweis = letzteQuittung.Status == ArqSendeStatus.Fehlgeschlagen
                    ? "Wiederholung: Versuchslimit erreicht; Nachricht prüfen oder neu senden."
                    : "Wiederholung: nicht aktiv.";
                return;
            }

            SendeAuftrag? fb2Antwort = _fb2DirektOffeneAuftraege.Values.FirstOrDefault();
            if (fb2Antwort is not null)
            {
                string restzeit = "Wiederholen-Antwort oder Timeout werden automatisch ausgewertet";
                if (fb2Antwort.Sequenznummer.HasValue &&
                    _fb2DirektOffeneSeit.TryGetValue(fb2Antwort.Sequenznummer.Value, out DateTimeOffset seit))
                {
                    // Elapsed time is clamped at 0, and the remaining time is the timeout minus
                    // the truncated elapsed seconds, also clamped at 0. For example, with a 30 s
                    // timeout, 12.7 s elapsed gives "ca. 18 s", and 31.4 s gives "Timeout seit 31
                    // s".
                    double wartezeit = Math.Max(0, (DateTimeOffset.UtcNow - seit).TotalSeconds);
                    restzeit = wartezeit >= Fb2DirektTimeoutSekunden
                        ? $"Timeout seit {wartezeit:0} s möglich; Wiederholung wird automatisch vorbereitet"
                        : $"Timeout frühestens in ca. {Math.Max(0, Fb2DirektTimeoutSekunden - (int)wartezeit)} s";
                }
                EinfachQsoEmpfangserwartung = $"Empfangserwartung: FB2-Antwort von {fb2Antwort.Ziel} für Sequenz {fb2Antwort.Sequenznummer}.";
                EinfachQsoAckNackStatus = "Antwort: OK oder Wiederholen noch offen.";
                EinfachQsoWiederholungHinweis = $"Wiederholung: {restzeit}.";
                return;
            }

            // Only ACK texts with the "FB2-" prefix land here. A NACK is detected by a
            // case-insensitive "NACK" substring.
            if (LetztesAckRahmen.StartsWith("FB2-", StringComparison.OrdinalIgnoreCase))
            {
                EinfachQsoEmpfangserwartung = "Empfangserwartung: letzter FB2-Direktauftrag ist abgeschlossen oder beantwortet.";
                EinfachQsoAckNackStatus = $"Antwort: {LetztesAckRahmen}";
                EinfachQsoWiederholungHinweis = LetztesAckRahmen.Contains("NACK", StringComparison.OrdinalIgnoreCase)
                    ? "Wiederholung: Wiederholen-Antwort prüfen; erneuter Auftrag läuft automatisch über die Warteschlange."
                    : "Wiederholung: nicht aktiv.";
                return;
            }

            // Any queued order needing an ACK with a sequence number matches. Unlike the
            // two-station view, ACK and NACK types are not excluded here.
            SendeAuftrag? ausstehend = Sendewarteschlange.FirstOrDefault(auftrag => auftrag.AckErforderlich && auftrag.Sequenznummer.HasValue);
            if (ausstehend is not null)
            {
                EinfachQsoEmpfangserwartung =
                    $"Empfangserwartung: Sequenz {ausstehend.Sequenznummer} an {ausstehend.Ziel} liegt bereit; OK/Wiederholen erst nach TX.";
                EinfachQsoAckNackStatus = "OK/Wiederholen: wartet auf echte Aussendung.";
                EinfachQsoWiederholungHinweis = "Wiederholung: noch nicht aktiv; zuerst senden und Antwortfenster beobachten.";
                return;
            }

            if (_letztesEmpfangenesPaket is not null)
            {
                FunkbrueckePaket paket = _letztesEmpfangenesPaket;
                EinfachQsoEmpfangserwartung =
                    $"Empfangserwartung: zuletzt {PaketTypText(paket.Typ)} Sequenz {paket.Sequenznummer} von {paket.Absender} empfangen.";
                // A blank ACK text means no reply is open; otherwise the raw text is shown.
                EinfachQsoAckNackStatus = string.IsNullOrWhiteSpace(LetztesAckRahmen)
                    ? "ACK/NACK: keine Antwort offen."
                    : $"ACK/NACK: {LetztesAckRahmen}";
                // Only a NACK packet switches the repeat hint; every other type reports repeats as
                // inactive.
                EinfachQsoWiederholungHinweis = paket.Typ == Funkbruecke.Core.Kern.PaketTyp.Nack
                    ? "Wiederholung: Gegenstation meldet NACK; passende Sequenz prüfen."
                    : "Wiederholung: nicht aktiv.";
                return;
            }

            // Fallback when nothing is queued, open or received: the text depends only on whether
            // audio input runs.
            EinfachQsoEmpfangserwartung = AudioEingangAktiv
                ? "Empfangserwartung: RX läuft; FunkBrücke hört auf FB1/FB2-Rahmen."
                : "Empfangserwartung: Audioeingang starten, damit Antworten empfangen werden können.";
            EinfachQsoAckNackStatus = "ACK/NACK: noch keine Rückmeldung empfangen.";
            EinfachQsoWiederholungHinweis = "Wiederholung: nicht aktiv.";
        }

        /// <summary>
        /// Checks audio first, then PTT. With audio off and PTT active at the same time, the
        /// audio-off message is the one shown.
        /// </summary>
        private void AktualisiereEinfachRxLage()
        {
            if (!AudioEingangAktiv)
            {
                EinfachRxStatus = "RX: Audioeingang ist aus.";
                EinfachRxDetail = "Es kann keine Antwort erkannt werden, solange kein Audioeingang läuft.";
                EinfachRxNaechsteAktion = "Audioeingang starten.";
                return;
            }

            if (PttAktiv)
            {
                EinfachRxStatus = "RX: durch PTT blockiert.";
                EinfachRxDetail = "Während PTT aktiv ist, wird nicht zuverlässig empfangen.";
                EinfachRxNaechsteAktion = "PTT beenden und RX-Fenster beobachten.";
                return;
            }

            // LiveZweiFskRxAktiv only chooses the label inside the detail text; the status itself
            // is the same either way.
            string art = LiveZweiFskRxAktiv ? "FB1-Live-RX aktiv" : "Audio-RX aktiv";
            EinfachRxStatus = "RX: hört auf FB1/FB2.";
            EinfachRxDetail = $"{art}; gültige Rahmen werden automatisch übernommen.";
            EinfachRxNaechsteAktion = "Bei Nachricht für die eigene Station wird die passende Antwort automatisch in die Warteschlange gelegt.";
        }

        /// <summary>
        /// Writes all three RX texts in one call with caller-supplied values, bypassing the
        /// derivation in AktualisiereEinfachRxLage.
        /// </summary>
        private void SetzeEinfachRxLage(string status, string detail, string naechsteAktion)
        {
            EinfachRxStatus = status;
            EinfachRxDetail = detail;
            EinfachRxNaechsteAktion = naechsteAktion;
        }

        /// <summary>
        /// Cascade: a proposed field record first, then an open ARQ entry (station A waiting), then
        /// the last packet as A's feedback or B's reception, then a prepared queue order, and
        /// finally the ready state.
        /// </summary>
        private void AktualisiereEinfachZweiStationenAblauf()
        {
            Fb2Feldnachweis? feldnachweis = _fb2DirektFeldnachweisVorschlag;
            if (feldnachweis is not null)
            {
                EinfachZweiStationenStatus = "Zwei-Stationen-QSO: Feldnachweis vorgeschlagen.";
                EinfachZweiStationenDetail =
                    $"{feldnachweis.EigeneStation} an {feldnachweis.Gegenstation}, Sequenz {feldnachweis.Sequenznummer}, {feldnachweis.Modus}.";
                EinfachZweiStationenNaechsteAktion = "Wenn dies ein echter beaufsichtigter Funkversuch war, Feldnachweis speichern.";
                return;
            }

            ArqSendeEintrag? offen = _arqSendefenster.Eintraege.FirstOrDefault(eintrag => eintrag.IstOffen);
            if (offen is not null)
            {
                EinfachZweiStationenStatus = "Zwei-Stationen-QSO: Station A wartet.";
                EinfachZweiStationenDetail = $"A hat Sequenz {offen.Sequenznummer} an {offen.Ziel} gesendet oder vorbereitet.";
                EinfachZweiStationenNaechsteAktion = "Auf ACK/NACK von Station B hören; Wiederholungen laufen über die Automatik.";
                return;
            }

            if (_letztesEmpfangenesPaket is not null)
            {
                FunkbrueckePaket paket = _letztesEmpfangenesPaket;
                // ACK and NACK packets are treated as station A's feedback whatever their
                // addressee is.
                if (paket.Typ is
                    Funkbruecke.Core.Kern.PaketTyp.Ack or
                    Funkbruecke.Core.Kern.PaketTyp.Nack)
                {
                    EinfachZweiStationenStatus = "Zwei-Stationen-QSO: Station A hat Rückmeldung.";
                    EinfachZweiStationenDetail = $"{PaketTypText(paket.Typ)} Sequenz {paket.Sequenznummer} von {paket.Absender} empfangen.";
                    EinfachZweiStationenNaechsteAktion = paket.Typ == Funkbruecke.Core.Kern.PaketTyp.Ack
                        ? "QSO als bestätigt betrachten oder nächste Nachricht vorbereiten."
                        : "NACK prüfen; Wiederholung wird automatisch über die Warteschlange vorbereitet.";
                    return;
                }

                // Station B's case needs a packet addressed here that requires an ACK. Otherwise
                // control falls through to the queue check, even though a packet exists.
                if (IstAnEigeneStation(paket.Empfaenger) && paket.AckErforderlich)
                {
                    SendeAuftrag? antwort = FindeAntwortAuftrag(paket);
                    EinfachZweiStationenStatus = antwort is null
                        ? "Zwei-Stationen-QSO: Station B hat empfangen."
                        : "Zwei-Stationen-QSO: Station B hat Antwort bereit.";
                    EinfachZweiStationenDetail =
                        $"B sieht Sequenz {paket.Sequenznummer} von {paket.Absender}; Antwortstatus {(antwort is null ? "offen" : antwort.Typ)}.";
                    EinfachZweiStationenNaechsteAktion = antwort is null
                        ? "ACK wird automatisch vorbereitet; bei Fehlerbezug Wiederholen vorbereiten."
                        : "Antwort bleibt in der Warteschlange und wird automatisch gesendet.";
                    return;
                }
            }

            // Queued ACK and NACK orders are excluded case-insensitively, so B's pending replies
            // are not reported as A's prepared message.
            SendeAuftrag? ausstehend = Sendewarteschlange.FirstOrDefault(auftrag =>
                auftrag.AckErforderlich &&
                auftrag.Sequenznummer.HasValue &&
                !auftrag.Typ.Equals("ACK", StringComparison.OrdinalIgnoreCase) &&
                !auftrag.Typ.Equals("NACK", StringComparison.OrdinalIgnoreCase));
            if (ausstehend is not null)
            {
                EinfachZweiStationenStatus = "Zwei-Stationen-QSO: Station A ist vorbereitet.";
                EinfachZweiStationenDetail =
                    $"A hat {ausstehend.Typ} Sequenz {ausstehend.Sequenznummer} an {ausstehend.Ziel} in der Warteschlange.";
                EinfachZweiStationenNaechsteAktion = "RX und Kanalprüfung laufen lassen; die Sendeautomatik startet nach freiem Kanal.";
                return;
            }

            EinfachZweiStationenStatus = "Zwei-Stationen-QSO: bereit.";
            EinfachZweiStationenDetail = "Station A schreibt eine Nachricht; Station B empfängt und antwortet automatisch.";
            EinfachZweiStationenNaechsteAktion = "Nachricht schreiben, Ziel prüfen und in die Warteschlange legen.";
        }

        /// <summary>
        /// Cascade: audio off, then idle station B, then a due queue order, then entered text, then
        /// an open ARQ entry, then a reply still to be queued, then ready.
        /// </summary>
        private void AktualisiereEinfachHauptfluss()
        {
            if (!AudioEingangAktiv)
            {
                EinfachHauptflussStatus = "Hauptfluss: Empfang starten.";
                EinfachHauptflussDetail = "Zuerst Audio-RX einschalten, damit Antworten und belegte Kanäle erkannt werden.";
                return;
            }

            // The idle station-B case needs the role "Station B" (case-insensitive), no packet
            // received yet and no due order in the queue.
            if (EinfachStationsrolle.Equals("Station B", StringComparison.OrdinalIgnoreCase) &&
                _letztesEmpfangenesPaket is null &&
                !Sendewarteschlange.Any(IstSendeauftragFaellig))
            {
                EinfachHauptflussStatus = "Hauptfluss: Station B hört.";
                EinfachHauptflussDetail = "RX läuft; gültige Pakete werden automatisch zugeordnet und bei ACK-Pflicht beantwortet.";
                return;
            }

            // A due order takes precedence over entered text and over an open ARQ entry.
            SendeAuftrag? senden = Sendewarteschlange.FirstOrDefault(IstSendeauftragFaellig);
            if (senden is not null)
            {
                EinfachHauptflussStatus = "Hauptfluss: Automatik arbeitet Warteschlange.";
                EinfachHauptflussDetail = $"{senden.Typ} an {senden.Ziel} liegt bereit; Vor-TX-Prüfung, Horchfenster und Sendemotor laufen automatisch.";
                return;
            }

            if (!string.IsNullOrWhiteSpace(SendeText))
            {
                EinfachHauptflussStatus = "Hauptfluss: Nachricht einreihen.";
                EinfachHauptflussDetail = "Text ist vorhanden; Ziel und Modusplan prüfen, dann einreihen. Die tatsächliche Aussendung übernimmt die Automatik.";
                return;
            }

            // An open ARQ entry is reported only when nothing is due and no text is entered.
            ArqSendeEintrag? offen = _arqSendefenster.Eintraege.FirstOrDefault(eintrag => eintrag.IstOffen);
            if (offen is not null)
            {
                EinfachHauptflussStatus = "Hauptfluss: Rückmeldung abwarten.";
                EinfachHauptflussDetail = $"Sequenz {offen.Sequenznummer} an {offen.Ziel} wartet auf ACK/NACK.";
                return;
            }

            // A reply still to be queued needs a packet addressed here that requires an ACK and
            // has no reply order yet. A packet that is itself an ACK or NACK falls through to the
            // ready state.
            if (_letztesEmpfangenesPaket is not null &&
                IstAnEigeneStation(_letztesEmpfangenesPaket.Empfaenger) &&
                _letztesEmpfangenesPaket.AckErforderlich &&
                FindeAntwortAuftrag(_letztesEmpfangenesPaket) is null)
            {
                FunkbrueckePaket paket = _letztesEmpfangenesPaket;
                if (paket.Typ != Funkbruecke.Core.Kern.PaketTyp.Ack && paket.Typ != Funkbruecke.Core.Kern.PaketTyp.Nack)
                {
                    EinfachHauptflussStatus = "Hauptfluss: Antwort wird eingereiht.";
                    EinfachHauptflussDetail = $"Sequenz {paket.Sequenznummer} von {paket.Absender}: ACK/NACK läuft über Warteschlange, Kanalprüfung und Sendemotor.";
                    return;
                }
            }

            EinfachHauptflussStatus = "Hauptfluss: bereit.";
            EinfachHauptflussDetail = "Nachricht einreihen, Empfang laufen lassen oder auf automatische Rückmeldung warten.";
        }
}
