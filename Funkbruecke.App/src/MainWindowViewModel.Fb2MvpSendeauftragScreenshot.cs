/*
 * Fills the main window's FB2-MVP status area with one fixed example state that covers the whole
 * chain. The single method first works out a display sequence from the current _sequenz. It then
 * assigns literal status, detail, frame and next-action texts for each stage, from the dry send
 * order and WAV return check through the RX proof, test TX, counterpart RX, ACK/NACK steps, order
 * binding, round trip, timeouts, field-test start check and QSO assistant. Each stage's checklist
 * rows are rebuilt along the way, and several flags are set to true. Only the sequence number
 * changes between calls. Everything else is literal, and the sequence is finally handed to two
 * further preparation methods.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Text.Json;
using System.Text.Encodings.Web;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigns every property, field and list it touches outright, so any values left by
        /// earlier checks in these members are replaced, not merged. The texts and rows do not
        /// depend on each other: nothing counts rows or compares strings. An edit to one section
        /// has to be matched by hand in the summary texts and the other sections that repeat the
        /// same facts.
        /// </summary>
        public void BereiteFb2MvpSendeauftragScreenshotVor()
        {
            // The increment is done before the cast, so the sum is clamped to 0..65535 first. For
            // example, a _sequenz of 41 shows as 42, and 65535 gives 65536, which is held at 65535
            // instead of wrapping to 0 by the cast. _sequenz itself is only read here and is left
            // unchanged.
            var anzeigeSequenz = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
            // The literal "5/5 OK, 0 Warnung(en), 0 Sperre(n)" matches the five OK rows added to
            // Fb2MvpSendeauftragPunkte below. It is not computed from them, so adding or re-rating
            // a row there means updating this text too.
            Fb2MvpSendeauftragStatus = "FB2-MVP-Sendeauftrag bereit: 5/5 OK, 0 Warnung(en), 0 Sperre(n).";
            // 330,720 samples at the 48,000 Hz given in the WAV-format row below come to 6.89 s,
            // shown rounded as "6,9 s". Both numbers are literals here and are repeated in the
            // test-TX and answer single-shot rows, so they must change together.
            Fb2MvpSendeauftragDetails = $"Sequenz {anzeigeSequenz}, 4-FSK (4F), 57 Byte, 330.720 Samples, 6,9 s. Produktiver FB2-TX bleibt gesperrt.";
            // Uses the same anzeigeSequenz as every other frame text in this method, so all
            // sections show one sequence number. The station pair and "CRC geprüft" are fixed
            // text.
            Fb2MvpSendeauftragRahmen = $"Rahmen: FB2 Paket 4F, Sequenz {anzeigeSequenz}, N0CALL/P > N9TEST, CRC geprüft, Trockenauftrag ohne Audio/PTT";
            // The artefact text says no artefact was written, while the field set a few lines
            // below marks the artefact as saved. The two are assigned independently of each other.
            Fb2MvpSendeauftragArtefaktStatus = "FB2-MVP-Sendeauftrag-Artefakt: Beispielansicht, kein Screenshot-Artefakt geschrieben.";
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: Beispielprüfung zeigt gültigen lokalen Rücklauf, keine Wiedergabe und keine PTT.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Grün im Beispiel, produktiver FB2-TX bleibt gesperrt.";
            // The chain summary and its next action belong to the five rows rebuilt into
            // Fb2MvpKettenstatusPunkte further down.
            Fb2MvpKettenstatus = "FB2-MVP lokal lauffähig: Beispielkette vollständig, produktiver FB2-TX bleibt gesperrt.";
            Fb2MvpKettenNaechsteAktion = "Nächster Schritt: echten RX-Nachweis mit Audioeingang und Gegenstation vorbereiten.";
            // The "offen" wording here and in the next two lines corresponds to the single "Offen"
            // row (04, RX-Treffer) in Fb2MvpRxNachweisPunkte.
            Fb2MvpRxNachweisStatus = "FB2-MVP-RX-Nachweis offen: Beispiel zeigt aktiven Dauer-RX und wartenden Gegenstationsrahmen.";
            Fb2MvpRxNachweisBereit = "RX-Nachweis: bereit · bestätigter Treffer: offen · produktiver TX: gesperrt";
            Fb2MvpRxNachweisNaechsteAktion = "Gegenstation senden lassen, Dauer-RX weiter laufen lassen und Treffer prüfen.";
            // These private flags are written straight to fields rather than through properties.
            // Together they record: send order ready, artefact saved, WAV return checked and
            // matching, with 0 deviations.
            _fb2MvpLetzterSendeauftragBereit = true;
            _fb2MvpLetztesSendeauftragArtefaktGespeichert = true;
            _fb2MvpLetzteSendeauftragWavRxGeprueft = true;
            _fb2MvpLetzteSendeauftragWavRxPasst = true;
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
            // Keeps the productive-TX lock set. The test-TX and single-shot flags set later in
            // this method are separate members and do not clear it.
            _fb2MvpProduktiverTxBleibtGesperrt = true;
            // PaketStatus is shared with other packet views. After this call it shows the dry-run
            // sentence with the display sequence.
            PaketStatus = $"FB2-MVP-Auftrag trocken vorbereitet: 4-FSK (4F), Sequenz {anzeigeSequenz}, ohne Audio, ohne PTT.";

            // Each list is cleared before its rows are added. Calling the method again therefore
            // yields the same rows instead of doubling them, and the order of Add calls is the
            // order the rows appear in.
            Fb2MvpSendeauftragPunkte.Clear();
            // Fb2MvpBetriebsfreigabePunktZeile takes five strings in this order: number as
            // two-digit text, title, status word, detail, and next action. All five rows of this
            // list use the status "OK".
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Modus", "OK", "4-FSK (4F) ist im Profil SSB schmal als MVP-Sendeauftrag vormerkbar.", "Sicherheitslage prüfen."));
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Audio-TX", "OK", "330.720 Samples, 6,9 s vorbereitet.", "Noch keine Wiedergabe starten."));
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Kanalwache", "OK", "Kanalprüfung und FB1-Horchfenster sind aktiv.", "Vor echter Aussendung erneut horchen."));
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "PTT", "OK", "PTT ist aus und echte CAT-PTT bleibt gesperrt.", "Auftrag darf nur vorgemerkt werden."));
            Fb2MvpSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Auftrag", "OK", "57 Nutzdatenbyte(s) als trockener FB2-Auftrag vorbereitet.", "Nicht in den produktiven Sendemotor übernehmen."));

            // Three rows for the local WAV return check. Their all-OK state matches the fields
            // above that mark the WAV RX as checked and matching.
            Fb2MvpSendeauftragWavRxPunkte.Clear();
            // The 48,000 Hz rate stated here is the rate that turns the 330,720 samples elsewhere
            // into about 6.9 s.
            Fb2MvpSendeauftragWavRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "WAV-Format", "OK", "PCM 16 Bit mono, 48.000 Hz.", "Nur lokal prüfen."));
            Fb2MvpSendeauftragWavRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "RX-Rahmen", "OK", "FB2-Paketrahmen mit Sequenz und CRC erkannt.", "Nächsten MVP-Nachweis vorbereiten."));
            Fb2MvpSendeauftragWavRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "TX-Sperre", "OK", "Keine Wiedergabe, keine PTT, kein Sendemotor.", "Produktiven FB2-TX weiter gesperrt lassen."));

            // Five chain rows in the fixed order release, dry order, artefact, WAV-RX, TX safety.
            // Each row's next action names the stage in the following row.
            Fb2MvpKettenstatusPunkte.Clear();
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Betriebsfreigabe", "OK", "MVP-Prüfung ohne Sperre.", "Trockenauftrag prüfen."));
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Trockenauftrag", "OK", "Sendeauftrag ist vormerkbar.", "Artefakt prüfen."));
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Artefakt", "OK", "JSON/WAV vorhanden.", "WAV-RX prüfen."));
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "WAV-RX", "OK", "Rücklauf passt.", "Echten RX-Nachweis vorbereiten."));
            Fb2MvpKettenstatusPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "TX-Sicherheit", "OK", "PTT aus, produktiver FB2-TX gesperrt.", "Keine echte Aussendung."));

            // Six RX-proof rows. This is the only list in the first half where a row is not "OK".
            Fb2MvpRxNachweisPunkte.Clear();
            // At the 48,000 Hz used in this example, 96,000 samples are 2 s of input audio.
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Audio-RX", "OK", "Audioeingang aktiv, 96.000 Samples für FB2-RX verfügbar.", "Dauer-RX starten oder weiter laufen lassen."));
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Suchmodi", "OK", "Profil erlaubt RX-Suche in 2-FSK bis OFDM schnell.", "Dauer-RX kann diese Modi automatisch prüfen."));
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Dauer-RX", "OK", "FB2-Dauer-RX ist aktiv.", "Auf gültigen FB2-Rahmen warten."));
            // This "Offen" row matches the summary texts above that still wait for a hit from the
            // counterpart station.
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "RX-Treffer", "Offen", "Erwarteter FB2-Rahmen ist vorbereitet, aber noch nicht empfangen.", "Gegenstation senden lassen oder lokalen Audio-RX erneut suchen."));
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Lokale Kette", "OK", "Lokaler FB2-MVP-Auftrag, Artefakt und WAV-RX sind grün.", "Echten RX-Nachweis führen."));
            Fb2MvpRxNachweisPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "TX-Sicherheit", "OK", "Keine PTT, keine automatische Aussendung, produktiver FB2-TX gesperrt.", "RX-Nachweis darf ohne Sendefreigabe laufen."));

            // From here the test-TX properties are set to released and ready. These are
            // assignments to view state only: the statements in this method start no audio and set
            // no PTT themselves.
            Fb2MvpTestTxFreigegeben = true;
            Fb2MvpTestTxStatus = "FB2-MVP-Test-TX bereit: Beispiel zeigt einen beaufsichtigten Einzelschuss mit CAT-PTT nach Horchfenster.";
            Fb2MvpTestTxBereit = "Einzelschuss: bereit · Rollencheck: bereit · CAT-PTT: bereit · Automatik: aus";
            Fb2MvpTestTxNaechsteAktion = "Einzelschuss nur nach freier Frequenz starten; danach Gegenstation-RX-Nachweis prüfen.";
            // The single-shot start flag is set true along with the release flag, so both show as
            // allowed in this example state.
            Fb2MvpTestTxEinzelschussDarfStarten = true;

            // Eight test-TX rows, all "OK". Rows 05 to 08 cover role check, operator release,
            // PTT/CAT and the single-shot limits.
            Fb2MvpTestTxPunkte.Clear();
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Modus", "OK", "4-FSK ist als MVP-Test-TX im Profil SSB schmal erlaubt.", "Lokale Kette und Sicherheitslage prüfen."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Lokale Kette", "OK", "Trockenauftrag, JSON/WAV-Artefakt und WAV-RX-Rückprüfung sind lokal belegt.", "Vor dem Test-TX aktuellen Kanal prüfen."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Audio", "OK", "330.720 Samples, 6,9 s Testpaket vorbereitet.", "Audioausgangspegel niedrig und kontrolliert halten."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Kanalwache", "OK", "Kanalprüfung, FB1-Horchfenster und Audioeingang sind aktiv.", "Unmittelbar vor dem Einzelschuss erneut horchen."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Start-/Rollencheck", "OK", "Start-/Rollencheck ist bereit und gehört zum selben Testauftrag.", "Unmittelbar vor dem Einzelschuss nochmals Kanal prüfen."));
            // The operator release described here is literal text. No operator input is read or
            // checked in this method.
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "Freigabe", "OK", "Bediener hat den beaufsichtigten FB2-Test-TX ausdrücklich freigegeben.", "Einzelschuss starten, keine Wiederholung."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("07", "PTT/CAT", "OK", "CAT verbunden, PTT aus, echte CAT-PTT bewusst freigegeben.", "PTT wird nur für diesen Einzelschuss gesetzt und danach ausgeschaltet."));
            Fb2MvpTestTxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("08", "Einzelschuss", "OK", "Keine Warteschlange, keine Wiederholung, kein ACK und keine Mesh-Weiterleitung.", "Nach dem Einzelschuss RX-Nachweis auf der Gegenstation prüfen."));

            // The counterpart-RX texts describe a frame already evaluated by mode, sequence,
            // stations and CRC. The six rows below spell out those checks.
            Fb2MvpGegenstationsRxStatus = "FB2-MVP-Gegenstations-RX bestätigt: Beispielrahmen wurde auf der Gegenstation mit Modus, Sequenz, Stationen und CRC ausgewertet.";
            Fb2MvpGegenstationsRxBereit = "RX-Nachweis: bereit · Rahmen: bereit · TX-Sicherheit: ok";
            Fb2MvpGegenstationsRxNaechsteAktion = "Nachweis dokumentieren; danach FB2-ACK/NACK-Regeln vorbereiten.";

            // Six counterpart-RX rows. Row 05 is the only one that carries the display sequence.
            Fb2MvpGegenstationsRxPunkte.Clear();
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Audio-RX", "OK", "Audioeingang und FB2-Dauer-RX sind aktiv.", "Auf weitere Gegenstationsrahmen warten."));
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Rahmen", "OK", "FB2-Paketrahmen aus Dauer-RX, 57 Byte Nutzdaten.", "Modus, Stationen und CRC prüfen."));
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Modus", "OK", "4-FSK ist im Profil SSB schmal als Gegenstations-RX auswertbar.", "Sequenz und Stationen prüfen."));
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Stationen", "OK", "Stationsdaten plausibel: N9TEST → N0CALL/P.", "CRC- und Sequenzbeleg übernehmen."));
            // The display sequence shown here is the same value used in all frame texts, so the
            // sequence in the RX proof matches the one in the send order.
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Sequenz/CRC", "OK", $"Sequenz {anzeigeSequenz}, Kopf-CRC und Nutzdaten-CRC gültig.", "Nachweis dokumentieren."));
            Fb2MvpGegenstationsRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "TX-Sicherheit", "OK", "Keine PTT, keine CAT-PTT-Freigabe und produktiver FB2-TX bleibt gesperrt.", "RX-Nachweis ohne Sendefreigabe bewerten."));

            // The ACK/NACK section is preview-only text. The frame line below names type ACK, mode
            // 4F and the display sequence.
            Fb2MvpRueckmeldungStatus = "FB2-MVP-ACK bereit: Beispiel-Steuerrahmen ist als Vorschau erzeugt; automatische Antwort, Warteschlange, Sendemotor und Mesh bleiben gesperrt.";
            Fb2MvpRueckmeldungBereit = "ACK/NACK: bereit · Steuerrahmen: bereit · Automatik: gesperrt";
            Fb2MvpRueckmeldungRahmen = $"Rahmen: FB2 Steuerung 4F, ACK, Sequenz {anzeigeSequenz}, N0CALL/P > N9TEST, nur Vorschau";
            Fb2MvpRueckmeldungNaechsteAktion = "ACK-Steuerrahmenvorschau prüfen; automatische Antwort bleibt gesperrt.";

            // Six feedback rows, all "OK". Row 06 repeats that the ACK is neither sent, repeated,
            // queued nor passed on by this state.
            Fb2MvpRueckmeldungPunkte.Clear();
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "RX-Bezug", "OK", "Gegenstations-RX ist bestätigt; Dauer-RX aktiv.", "ACK/NACK darf nur als Vorschau vorbereitet werden."));
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Rahmen", "OK", $"Paketrahmen aus FB2-Dauer-RX: Sequenz {anzeigeSequenz}, 57 Byte, CRC geprüft.", "Steuerrahmen darf daraus nur trocken abgeleitet werden."));
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Modus", "OK", "4-FSK ist im Profil SSB schmal für einen MVP-Steuerrahmen zulässig.", "Stationsdaten prüfen."));
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Stationen", "OK", "Rückmeldung N0CALL/P → N9TEST bezieht sich auf N9TEST → N0CALL/P.", "Steuerrahmenvorschau erzeugen."));
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "TX-Sicherheit", "OK", "Keine PTT, keine CAT-PTT-Freigabe, kein Sendemotor und produktiver FB2-TX bleibt gesperrt.", "ACK/NACK nur als Vorschau vormerken."));
            Fb2MvpRueckmeldungPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "Automatik", "OK", "ACK wird nicht automatisch gesendet, nicht wiederholt, nicht in die Warteschlange gelegt und nicht ins Mesh weitergegeben.", "Später einen separaten manuellen Freigabeschritt für echte Aussendungen bauen."));

            // The manual answer section marks the ACK as noted down, while sending stays listed as
            // blocked in its summary line.
            Fb2MvpManuelleAntwortStatus = "FB2-MVP-manuelle ACK-Antwort vorgemerkt: Steuerrahmen bleibt bereit; Sendeweg, Automatik, Warteschlange und Mesh bleiben gesperrt.";
            Fb2MvpManuelleAntwortBereit = "Vormerkung: bereit · Senden: gesperrt · Automatik: gesperrt";
            Fb2MvpManuelleAntwortRahmen = $"Rahmen: FB2 Steuerung 4F, ACK, Sequenz {anzeigeSequenz}, N0CALL/P > N9TEST, manuell vorgemerkt";
            Fb2MvpManuelleAntwortNaechsteAktion = "Manuellen ACK-Sendeauftrag als nächsten Schritt separat prüfen; jetzt noch nicht senden.";

            // Six rows for the manual answer. Row 03 is set to "Offen" because the summary treats
            // a real answer transmission as needing its own release.
            Fb2MvpManuelleAntwortPunkte.Clear();
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Vorschau", "OK", "Geprüfte ACK-Steuerrahmenvorschau liegt vor.", "Steuerrahmen für manuelle Vormerkung prüfen."));
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Steuerrahmen", "OK", $"ACK-Steuerrahmen, Sequenz {anzeigeSequenz}, Automatik gesperrt.", "Manuelle Freigabe bleibt getrennt."));
            // This is the second and last "Offen" row among the Fb2MvpBetriebsfreigabePunktZeile
            // lists in this method.
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Bedienfreigabe", "Offen", "Noch keine eigene manuelle Bedienfreigabe für eine Antwortaussendung.", "Antwort nur vormerken; spätere Aussendung braucht eine separate Freigabe."));
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Kanalwache", "OK", "Kanalprüfung und FB1-Horchfenster sind aktiv.", "Unmittelbar vor einer echten Aussendung erneut prüfen."));
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "TX-Sicherheit", "OK", "Keine PTT, keine CAT-PTT-Freigabe, kein Sendemotor und produktiver FB2-TX bleibt gesperrt.", "Antwortauftrag nur vormerken."));
            Fb2MvpManuelleAntwortPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "Sendeweg", "OK", "ACK wird nur als manueller Antwortauftrag vorgemerkt; es gibt keine PTT, keine Warteschlange, keine Wiederholung und keine Mesh-Weiterleitung.", "Nächster Entwicklungsstand prüft den manuellen Sendeauftrag separat."));

            // Sets the manual answer-order release flag true. The accompanying texts still
            // describe the single shot as blocked at this stage; the next section's flag covers
            // the single shot.
            Fb2MvpManuellerAntwortSendeauftragFreigegeben = true;
            Fb2MvpManuellerAntwortSendeauftragStatus = "FB2-MVP-manueller ACK-Sendeauftrag prüfbar: Vormerkung, Steuerrahmen, Richtung, Kanal, CAT/PTT und Bedienfreigabe passen; Einzelschuss bleibt gesperrt.";
            Fb2MvpManuellerAntwortSendeauftragBereit = "Auftrag: bereit · CAT-PTT: bereit · Einzelschuss: gesperrt";
            Fb2MvpManuellerAntwortSendeauftragRahmen = $"Rahmen: FB2 Steuerung 4F, ACK, Sequenz {anzeigeSequenz}, N0CALL/P > N9TEST, geprüft ohne Aussendung";
            Fb2MvpManuellerAntwortSendeauftragNaechsteAktion = "Manuellen ACK-Sendeauftrag als nächsten Schritt in einen beaufsichtigten Einzelschuss überführen; jetzt noch nicht senden.";

            // Seven order-check rows, ending with the operator release that leads into the
            // single-shot section below.
            Fb2MvpManuellerAntwortSendeauftragPunkte.Clear();
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Vormerkung", "OK", $"ACK-Vormerkung für Sequenz {anzeigeSequenz} liegt vor; Automatik bleibt gesperrt.", "Steuerrahmen und Sendeauftrag prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Steuerrahmen", "OK", "ACK-Steuerrahmen ist dekodierbar und als manuelle Antwort markiert.", "Modus und Sequenz prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Modus/Sequenz", "OK", $"4-FSK, Sequenz {anzeigeSequenz} und Profil SSB schmal passen.", "Richtung prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Richtung", "OK", "Rückweg N0CALL/P → N9TEST passt zu ORIG N9TEST → N0CALL/P.", "Kanalwache prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Kanalwache", "OK", "Kanalprüfung, FB1-Horchfenster und aktuelle Frei-Meldung passen.", "CAT/PTT-Bereitschaft prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "CAT/PTT", "OK", "CAT ist verbunden, PTT ist aus, CAT-PTT ist bewusst freigegeben und kein anderer Sendepfad läuft.", "Letzte Bedienfreigabe prüfen."));
            Fb2MvpManuellerAntwortSendeauftragPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("07", "Bedienfreigabe", "OK", "Manuelle Bedienfreigabe ist gesetzt; produktiver TX bleibt gesperrt.", "Nächster Schritt bereitet den beaufsichtigten ACK/NACK-Einzelschuss vor."));

            // Releases the ACK single shot in view state. The next-action text notes that releases
            // are withdrawn after the shot, but no withdrawal happens in this method.
            Fb2MvpAntwortEinzelschussFreigegeben = true;
            Fb2MvpAntwortEinzelschussStatus = "FB2-MVP-ACK-Einzelschuss bereit: einzelner manueller Antwort-Steuerrahmen darf nach aktuellem Horchfenster mit CAT-PTT gestartet werden.";
            Fb2MvpAntwortEinzelschussBereit = "Einzelschuss: bereit · CAT-PTT: bereit · Automatik: aus";
            Fb2MvpAntwortEinzelschussRahmen = $"Rahmen: FB2 Steuerung 4F, ACK, Sequenz {anzeigeSequenz}, N0CALL/P > N9TEST, beaufsichtigter Einzelschuss";
            Fb2MvpAntwortEinzelschussNaechsteAktion = "ACK-Einzelschuss starten; danach Freigaben automatisch zurücknehmen und ACK/NACK-RX prüfen.";

            // Six single-shot rows. The audio row repeats the 330,720 samples and 6,9 s figures
            // from the send order.
            Fb2MvpAntwortEinzelschussPunkte.Clear();
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Antwortauftrag", "OK", $"ACK-Antwortauftrag für Sequenz {anzeigeSequenz} ist prüfbar und weiterhin ohne Automatik.", "Audio und Kanal prüfen."));
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Audio", "OK", "330.720 Samples, 6,9 s ACK/NACK-Audio vorbereitet.", "Audioausgangspegel niedrig und kontrolliert halten."));
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Kanalwache", "OK", "Kanalprüfung, FB1-Horchfenster und aktuelle Frei-Meldung passen.", "Unmittelbar vor dem Einzelschuss erneut horchen."));
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Bedienfreigabe", "OK", "Antwort-TX und ACK/NACK-Einzelschuss wurden bewusst freigegeben.", "CAT/PTT prüfen."));
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "CAT/PTT", "OK", "CAT verbunden, PTT aus, echte CAT-PTT bewusst freigegeben und kein anderer Sendepfad läuft.", "Einzelschussgrenze prüfen."));
            Fb2MvpAntwortEinzelschussPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "Einzelschuss", "OK", "Ein einzelner ACK/NACK-Steuerrahmen: keine Warteschlange, keine Wiederholung, kein ACK-Fenster und keine Mesh-Weiterleitung.", "Nach dem Einzelschuss PTT aus prüfen und ACK/NACK-RX auf der Gegenstation auswerten."));

            // ACK-RX texts tie the received example control frame to the display sequence,
            // direction, mode and CRC reference.
            Fb2MvpRueckmeldungRxStatus = $"FB2-MVP-ACK-RX zugeordnet: Beispiel-Steuerrahmen passt zu Sequenz {anzeigeSequenz}, Richtung, Modus und CRC-Bezug; automatische Antwort bleibt gesperrt.";
            Fb2MvpRueckmeldungRxBereit = "Zuordnung: bereit · Typ: ACK · Automatik: gesperrt";
            Fb2MvpRueckmeldungRxNaechsteAktion = "ACK-RX ist dem Testpaket zugeordnet; als nächstes kontrollierte manuelle Antwortlogik vorbereiten.";

            // Six ACK-RX rows in the checking order: frame, type, sequence, direction, mode/CRC,
            // TX safety.
            Fb2MvpRueckmeldungRxPunkte.Clear();
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Steuerrahmen", "OK", "FB2-ACK-Steuerrahmen aus Dauer-RX empfangen.", "Typ, Sequenz und Richtung prüfen."));
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Typ", "OK", "ACK mit Status RX-GEPRUEFT erkannt.", "Sequenzbezug prüfen."));
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Sequenz", "OK", $"Sequenz {anzeigeSequenz} passt zu Rahmen und Erwartung.", "Richtung und CRC-Bezug prüfen."));
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "Richtung", "OK", "Rückweg N9TEST → N0CALL/P passt zum Testpaket N0CALL/P → N9TEST.", "Modus und CRC-Bezug prüfen."));
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Modus/CRC", "OK", "4-FSK, Kopf-CRC und Nutzdaten-CRC passen zum Zuordnungsbezug.", "ACK/NACK-Nachweis dokumentieren."));
            Fb2MvpRueckmeldungRxPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "TX-Sicherheit", "OK", "ACK/NACK-RX löst keine Antwort, keine PTT, keine Warteschlange und keine Mesh-Weiterleitung aus.", "Als Nachweis übernehmen, aber nicht automatisch reagieren."));

            // Unlike the other summaries, this status string starts with a status word ("OK:").
            // The line text below uses "·" separators with the same order name and sequence.
            Fb2MvpZweiStationenAckNackAuftragsbindungStatus = "OK: FB2-MVP-ACK/NACK-Auftragsbindung abgeschlossen: ACK gehört eindeutig zu Auftrag FB2-MVP-2ST-AUF-BEISPIEL. Typ ACK. Fenster passt. Rahmen passt. Nächste Aktion: ACK/NACK-Auftragsbindung im Rundlaufnachweis übernehmen.";
            Fb2MvpZweiStationenAckNackAuftragsbindungZeile = $"FB2-MVP-ACK/NACK-Auftragsbindung · Status OK · Auftrag FB2-MVP-2ST-AUF-BEISPIEL · Sequenz {anzeigeSequenz} · Typ ACK · Fenster passt · Automatik nein";

            // This list holds Fb2MvpFunknaeheChecklistenZeile rows instead of
            // Fb2MvpBetriebsfreigabePunktZeile, so it needs its own Clear and row type.
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Clear();
            // Fb2MvpFunknaeheChecklistenZeile takes four strings: number, title, status, detail.
            // The next action is written into the detail after "Nächste Aktion:" rather than
            // passed as a fifth argument.
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("01", "Auftragskette", "OK", $"Auftrag, Freigabe und passive Beobachtung nutzen Sequenz {anzeigeSequenz}. Nächste Aktion: Test-TX-Bezug prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("02", "Test-TX/Beobachtung", "OK", "Test-TX und passive RX-Bereitschaft sind belegt. Nächste Aktion: Steuerrahmen prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("03", "Steuerrahmen-Zuordnung", "OK", "ACK-Steuerrahmen ist formal zugeordnet und passt zur erwarteten ACK/NACK-Richtung. Nächste Aktion: Sequenz, Richtung und CRC-Bezug prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("04", "Sequenz/Richtung/Modus", "OK", $"Sequenz {anzeigeSequenz}, N9TEST -> N0CALL/P, ORIG N0CALL/P -> N9TEST, Modus 4-FSK. Nächste Aktion: Beobachtungsfenster prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("05", "Beobachtungsfenster", "OK", "ACK/NACK liegt innerhalb des Beobachtungsfensters. Nächste Aktion: Sicherheitsgrenze prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("06", "CRC-/Auftragsbezug", "OK", "ACK/NACK nennt Kopf-CRC und Nutzdaten-CRC des Test-TX. Nächste Aktion: TX-Sicherheit prüfen."));
            Fb2MvpZweiStationenAckNackAuftragsbindungPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("07", "Sicherheit/Automatik", "OK", "Keine PTT, kein Sendepfad, produktiver FB2-TX gesperrt und automatische Antwort gesperrt. Nächste Aktion: ACK/NACK-Auftragsbindung als Nachweis übernehmen."));

            // The green round-trip summary lists the stages that the nine rows below mark as OK,
            // from safety through ACK/NACK order binding.
            Fb2MvpRundlaufAmpelStatus = "FB2-MVP-Rundlauf Ampel Grün: Test-TX, Gegenstations-RX, ACK/NACK-Antwort, ACK/NACK-RX und Auftragsbindung sind vollständig belegt.";
            Fb2MvpRundlaufNaechsteAktion = "Rundlauf mit bestätigter ACK/NACK-Auftragsbindung dokumentieren; danach erst Timeout- und Fehlerlogik vorbereiten.";

            // Nine round-trip rows. Row 07 is the only row that points to the sending station for
            // the next step; the others say to check the next stage.
            Fb2MvpRundlaufPunkte.Clear();
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Sicherheit", "OK", "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.", "Nächsten offenen Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Test-TX", "OK", "FB2-MVP-Test-TX wurde als Einzelschuss gesendet.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Gegenstations-RX", "OK", "Gegenstation hat den Test-TX-Rahmen bestätigt.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "ACK/NACK-Regel", "OK", "ACK/NACK-Steuerrahmenvorschau ist bereit.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Manuelle Antwort", "OK", "Manuelle ACK/NACK-Antwort ist vorgemerkt.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "Antwortauftrag", "OK", "Manueller Antwort-Sendeauftrag ist prüfbar.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("07", "Antwort-TX", "OK", "ACK/NACK-Einzelschuss wurde gesendet.", "ACK/NACK-RX auf der sendenden Station prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("08", "ACK/NACK-RX", "OK", "ACK/NACK-RX wurde dem Testpaket zugeordnet.", "Nächsten Rundlaufschritt prüfen."));
            Fb2MvpRundlaufPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("09", "ACK/NACK-Auftrag", "OK", "ACK/NACK-RX ist gegen den gespeicherten Zwei-Stationen-Testauftrag bestätigt.", "Rundlauf dokumentieren und Timeout-/Fehlerlogik passiv prüfen."));

            // The timeout summary claims all observed deadlines are met. The rows below supply the
            // example ages and gaps behind that claim.
            Fb2MvpTimeoutStatus = "FB2-MVP-Timeouts Ampel Grün: alle beobachteten Fristen sind eingehalten und die Automatik bleibt aus.";
            Fb2MvpTimeoutNaechsteAktion = "Rundlauf ohne aktive Timeoutfehler dokumentieren.";

            // Eight timeout rows, all "OK". The figures in them are literals, not measured here.
            Fb2MvpTimeoutPunkte.Clear();
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("01", "Sicherheit", "OK", "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.", "Fristen weiter passiv beobachten."));
            // The example gaps in rows 03 to 07 add up to 14 + 8 + 18 + 11 + 3 = 54 s, which lies
            // inside the round-trip age of 1 min 10 s (70 s) stated here.
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("02", "Rundlaufalter", "OK", "Rundlaufalter 1 min 10 s liegt innerhalb der Beobachtungsfrist.", "Nächste Frist prüfen."));
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("03", "Gegenstations-RX", "OK", "Gegenstations-RX wurde nach dem Test-TX belegt. Abstand 14 s.", "ACK/NACK-Regel prüfen."));
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("04", "ACK/NACK-Antwort", "OK", "ACK/NACK-Antwort wurde nach dem Gegenstations-RX vorbereitet. Abstand 8 s.", "Antwort-TX-Frist prüfen."));
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("05", "Antwort-TX", "OK", "ACK/NACK-Einzelschuss wurde nach Antwortvorbereitung gesendet. Abstand 18 s.", "ACK/NACK-RX-Frist auf der sendenden Station prüfen."));
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("06", "ACK/NACK-RX", "OK", "ACK/NACK-RX wurde nach dem Antwort-Einzelschuss zugeordnet. Abstand 11 s.", "Rundlauf dokumentieren."));
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("07", "ACK/NACK-Auftrag", "OK", "ACK/NACK-Auftragsbindung wurde nach ACK/NACK-RX bestätigt. Abstand 3 s.", "Rundlauf mit Auftragsbindung dokumentieren."));
            // The automatics row states that timeout handling only observes. No retry or queue
            // logic is driven from this method.
            Fb2MvpTimeoutPunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile("08", "Automatik", "OK", "Timeout- und Fehlerlogik beobachtet nur; keine Wiederholung, keine Warteschlange und keine Mesh-Weiterleitung.", "Fehler manuell auswerten."));

            // This summary is set at "Warnung" level even though its seven rows below are all
            // "OK". The level comes from the literal text, not from the rows.
            Fb2MvpFeldtestStartRollencheckStatus = "Warnung: FB2-MVP-Feldtest-Start-/Rollencheck bereit; erster Ablauf bleibt manuell und beaufsichtigt. Start FB2-MVP-START-BEISPIEL. Rollen vorgelesen. QSO-Protokollpflicht bekannt. Nächste Aktion: ersten Test-TX bewusst starten und danach passiv beobachten.";
            Fb2MvpFeldtestStartRollencheckZeile = "FB2-MVP-Feldtest-Start-/Rollencheck · Status Warnung · Start FB2-MVP-START-BEISPIEL · Auftrag FB2-MVP-2ST-AUF-BEISPIEL · Stationen N0CALL/P -> N9TEST · Testleitung N0CALL/P · Sendestation N0CALL/P · Empfangsstation N9TEST · Frequenz 14.109.500 Hz · Profil SSB schmal · Modus 4-FSK · genau ein TX ja · Rollen vorgelesen ja · QSO-Protokollpflicht bekannt · Automatik nein";
            Fb2MvpFeldtestStartRollencheckNaechsteAktion = "Ersten FB2-MVP-Test-TX manuell und beaufsichtigt starten; danach passive Beobachtung und QSO-Protokoll speichern.";

            // Seven start and role-check rows using the four-string row type, so each next action
            // is embedded in the detail text.
            Fb2MvpFeldtestStartRollencheckPunkte.Clear();
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("01", "Testauftrag", "OK", $"Auftrag FB2-MVP-2ST-AUF-BEISPIEL mit Sequenz {anzeigeSequenz} ist vorbereitet. Nächste Aktion: harte Einmalfreigabe prüfen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("02", "Harte Einmalfreigabe", "OK", "Genau ein beaufsichtigter Test-TX ist freigegeben. Nächste Aktion: Auftragsbezug gegenprüfen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("03", "Auftragsbezug", "OK", "Auftrag, Testkennung, Sequenz und erwarteter TX-Rahmen stimmen überein. Nächste Aktion: Rollen bestätigen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("04", "Rollen", "OK", "Testleitung, Sendestation, Empfangsstation und Gegenstation sind bestätigt; Rollen wurden vorgelesen. Nächste Aktion: Frequenz und Horchfenster prüfen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("05", "Frequenz/Horchfenster", "OK", "Frequenz frei, FB1-Horchfenster aktiv und kein gültiger FB1-Rahmen blockiert. Nächste Aktion: QSO-Protokollpflicht prüfen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("06", "QSO-Protokollpflicht", "OK", "JSON-/HTML-QSO-Protokoll ist als Pflichtanlage bekannt. Nächste Aktion: Automatikgrenzen prüfen."));
            Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile("07", "Automatikgrenze", "OK", "Keine automatische Sendefreigabe, kein produktiver FB2-TX und keine Mesh-Weiterleitung. Nächste Aktion: nur manuell starten."));

            // The "12/12" count matches the twelve steps added below: eleven numbered literals
            // plus one numbered by Fb2MvpQsoAbnahmeSchrittNummer. It is written by hand, not
            // counted from the list.
            Fb2MvpQsoAssistentStatus = "FB2-MVP-QSO-Assistent: 12/12 Schritt(e) bereit, 0 Sperre(n). Nächste Aktion: Feldtestbericht und Exportübersicht mit Abnahmenachweis erzeugen.";
            Fb2MvpQsoAssistentFortschritt = "Fortschritt: 12/12 bereit, 0 Sperre(n).";
            Fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: Feldtest-Abnahme abgeschlossen.";
            Fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: Bericht und Export mit Abnahmequelle erzeugen.";
            Fb2MvpQsoAssistentFuehrung = "Bedienpfad: QSO-Protokoll und Feldtest-Abnahme sind bereit; echte Einzelschüsse bleiben separate bewusste Bedienhandlungen.";
            Fb2MvpQsoAssistentSchaltflaechenText = "Abnahme erneut prüfen";
            // The step list is cleared first, and steps are then added through
            // FuegeFb2MvpQsoSchritt instead of direct Add calls. The calls run in step order.
            Fb2MvpQsoAssistentSchritte.Clear();
            // Every QSO step passes "bereit" as its state, which matches the "0 Sperre(n)" in the
            // progress text above.
            FuegeFb2MvpQsoSchritt("01", "Profil und Modus wählen", "bereit", "4-FSK im Profil SSB schmal ist für den MVP-Test erlaubt.", "Audio/CAT prüfen.");
            FuegeFb2MvpQsoSchritt("02", "Audio, CAT und RX prüfen", "bereit", "Audioeingang, Audioausgang, CAT, Dauer-RX und PTT-Aus sind belegt.", "Frequenz und Horchfenster prüfen.");
            FuegeFb2MvpQsoSchritt("03", "Frequenz frei und FB1-Horchfenster", "bereit", "Kanal frei, kein gültiger fremder FB1-Rahmen im Horchfenster.", "Zwei-Stationen-Testauftrag prüfen.");
            FuegeFb2MvpQsoSchritt("04", "Zwei-Stationen-Testauftrag", "bereit", $"Auftrag FB2-MVP-2ST-AUF-BEISPIEL mit Sequenz {anzeigeSequenz} ist vorbereitet.", "Harte Test-TX-Freigabe prüfen.");
            FuegeFb2MvpQsoSchritt("05", "Harte Test-TX-Freigabe", "bereit", "Genau ein beaufsichtigter Test-TX ist nach Sicherheitsprüfung freigegeben.", "Start-/Rollencheck prüfen.");
            FuegeFb2MvpQsoSchritt("06", "Start-/Rollencheck", "bereit", "Rollen, Testleitung, Kanal, Auftragsbezug und QSO-Protokollpflicht sind belegt.", "Einzelschuss senden und beobachten.");
            FuegeFb2MvpQsoSchritt("07", "Beaufsichtigter Test-TX und Beobachtung", "bereit", "Test-TX wurde gesendet; passive Beobachtung wartet nur auf ACK/NACK.", "Gegenstations-RX bestätigen.");
            FuegeFb2MvpQsoSchritt("08", "Gegenstations-RX bestätigen", "bereit", "Gegenstation hat Paketrahmen, Modus, Sequenz und CRC bestätigt.", "ACK/NACK manuell vorbereiten.");
            FuegeFb2MvpQsoSchritt("09", "ACK/NACK manuell senden", "bereit", "ACK/NACK-Regel, Vormerkung, Antwortauftrag und Einzelschuss sind bewusst geprüft.", "ACK/NACK-RX auf der sendenden Station prüfen.");
            FuegeFb2MvpQsoSchritt("10", "ACK/NACK-RX und Auftragsbindung", "bereit", "ACK/NACK-RX passt zum gespeicherten Testauftrag, Beobachtungsfenster und CRC-Bezug.", "Rundlauf und Timeouts prüfen.");
            FuegeFb2MvpQsoSchritt("11", "QSO dokumentieren", "bereit", "Rundlauf Grün, Timeouts Grün, keine Automatik und keine Mesh-Weiterleitung.", "QSO mit Auftrag, Rollencheck, ACK/NACK, Uhrzeiten und Gegenstation dokumentieren.");
            // The final step takes its number from Fb2MvpQsoAbnahmeSchrittNummer rather than a
            // literal. The :00000 format pads the sequence to five digits, so a display sequence
            // of 42 appears as "SEQ00042".
            FuegeFb2MvpQsoSchritt(Fb2MvpQsoAbnahmeSchrittNummer, "Feldtest-Abnahme prüfen", "bereit", $"QSO-Protokoll FB2-MVP-QSO-20260613-121000-SEQ{anzeigeSequenz:00000} ist gespeichert; Abnahme Grün.", "Bericht und Export mit Abnahmequelle erzeugen.");
            // Both calls run after every list here is filled and receive the same anzeigeSequenz,
            // so what they prepare shows the sequence number used throughout this method.
            BereiteFb2MvpHarteTestTxFreigabeScreenshotVor(anzeigeSequenz);
            BereiteFb2MvpQsoAssistentScreenshotDaten(anzeigeSequenz);
        }
    }
}
