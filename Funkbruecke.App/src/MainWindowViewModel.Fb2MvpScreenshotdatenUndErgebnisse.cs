/*
 * Fills the main window's view model with fixed example content for FB2 MVP screenshots, and
 * builds the input records for several FB2 MVP checks from the view model's live state.
 * MarkiereFb2MvpScreenshotSchwerpunkt rewrites a few status texts for one named scenario. The two
 * preparation methods fill checklists, QSO-assistant steps, protocol histories and acceptance
 * points with example rows tied to a caller-given sequence number, and set audio, CAT and PTT
 * flags so a hard test-TX release reads as granted. Each Erzeuge method collects fields and
 * properties into a prerequisites record and passes it to the matching Bewerte check. The chain
 * status can be built from a release result, the RX proof takes a chain status, and the feedback
 * check can reuse a counter-station RX result, so callers can pass an already computed result
 * instead of evaluating it again.
 */
using System;
using System.Linq;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Trims the scenario, then compares it case-insensitively against five fixed names; the first
    /// match sets its texts and stops. A name that matches none leaves every property unchanged,
    /// and a null scenario throws at Trim. Each branch touches only its own panel's properties plus
    /// PaketStatus, so texts set by an earlier call for another scenario stay visible.
    /// </summary>
    public void MarkiereFb2MvpScreenshotSchwerpunkt(string szenario)
    {
        // Trimming lets input such as " FB2-QSO " with surrounding spaces still match.
        var normalisiert = szenario.Trim();

        // OrdinalIgnoreCase means "fb2-auftrag" selects this branch too.
        if (normalisiert.Equals("FB2-Auftrag", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpSendeauftragStatus = "Screenshot-Fokus: FB2-Sendeauftrag. Trockenauftrag, Rahmenvorschau und lokale Rückprüfung sind sichtbar.";
            Fb2MvpSendeauftragAmpelStatus = "Fokus Auftrag: Grün · Audio/PTT bleiben aus · kein produktiver TX.";
            PaketStatus = "Screenshot zeigt den FB2-Auftrag: vorbereiten, prüfen, aber noch nicht aussenden.";
            // Returning here keeps the later comparisons from running once a scenario has matched.
            return;
        }

        if (normalisiert.Equals("FB2-Test-TX", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpTestTxStatus = "Screenshot-Fokus: FB2-Test-TX. Ein beaufsichtigter Einzelschuss ist vorbereitet und klar von Automatik getrennt.";
            Fb2MvpTestTxBereit = "Fokus Test-TX: Einzelschuss bereit · Frequenz prüfen · PTT danach aus";
            Fb2MvpTestTxNaechsteAktion = "Vor einem echten Test-TX erneut horchen, dann genau einen Einzelschuss starten.";
            PaketStatus = "Screenshot zeigt Test-TX: bewusste Einzelfreigabe, keine Warteschlange, keine Wiederholung.";
            return;
        }

        // Besides the round-trip texts, this branch also rewrites the timeout status so the
        // timeout panel reads as secondary.
        if (normalisiert.Equals("FB2-Rundlauf", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpRundlaufAmpelStatus = "Screenshot-Fokus: FB2-Rundlauf Grün. Paket, Gegenstations-RX, ACK/NACK und Rückweg sind nachvollziehbar.";
            Fb2MvpRundlaufNaechsteAktion = "Rundlauf dokumentieren und mit derselben Sequenz im Protokoll belegen.";
            Fb2MvpTimeoutStatus = "Timeouts nur als Nebenprüfung sichtbar; Schwerpunkt ist der vollständige Rundlauf.";
            PaketStatus = "Screenshot zeigt Rundlauf: Sequenz vom Auftrag bis zur Rückmeldung verfolgen.";
            return;
        }

        // This branch mirrors the round-trip case: it rewrites the round-trip status as secondary
        // and puts the focus on the timeout texts.
        if (normalisiert.Equals("FB2-Timeout", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpRundlaufAmpelStatus = "Rundlauf vorhanden; Screenshot-Schwerpunkt liegt auf den Fristen.";
            Fb2MvpTimeoutStatus = "Screenshot-Fokus: FB2-Timeouts Grün. Jede Frist wird passiv überwacht, ohne automatische Wiederholung.";
            Fb2MvpTimeoutNaechsteAktion = "Timeoutfenster prüfen und erst danach manuell entscheiden, ob erneut gesendet wird.";
            PaketStatus = "Screenshot zeigt Timeoutlogik: beobachten, sperren, dokumentieren.";
            return;
        }

        // Last branch, so it needs no return; besides the assistant it also rewrites the
        // field-acceptance status.
        if (normalisiert.Equals("FB2-QSO", StringComparison.OrdinalIgnoreCase))
        {
            Fb2MvpQsoAssistentStatus = "Screenshot-Fokus: FB2-QSO-Assistent. Der geführte Ablauf zeigt Start, TX, RX, ACK/NACK und Abnahme.";
            Fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: Abnahmefähiges QSO vollständig belegt.";
            Fb2MvpFeldtestAbnahmeStatus = "Abnahme-Fokus: QSO-Protokoll, Rundlauf und Sicherheitsgrenzen sind sichtbar.";
            PaketStatus = "Screenshot zeigt QSO-Assistent: Schrittfolge statt Einzeltechnik.";
        }
    }

    /// <summary>
    /// Fills the start/role check, the QSO assistant, the QSO protocol history, the acceptance
    /// protocol and the field-acceptance points with one complete, all-green example. The sequence
    /// number is inserted into the texts, plainly where it appears as "Sequenz" or "Seq", and
    /// padded to five digits where it is part of a protocol identifier. Every collection is cleared
    /// before it is filled, so calling this method again replaces the rows instead of adding to
    /// them.
    /// </summary>
    private void BereiteFb2MvpQsoAssistentScreenshotDaten(ushort sequenznummer)
    {
        Fb2MvpFeldtestStartRollencheckStatus = "OK: Start-/Rollencheck bereit. Start FB2-MVP-START-BEISPIEL. Rollen und QSO-Protokollpflicht sind belegt. Nächste Aktion: genau einen Test-TX bewusst starten.";
        Fb2MvpFeldtestStartRollencheckZeile = "Start FB2-MVP-START-BEISPIEL · Auftrag FB2-MVP-2ST-AUF-BEISPIEL · N0CALL/P -> N1CALL · Frequenz 14.109.500 Hz · Profil SSB schmal · Modus 4-FSK · Automatik nein";
        Fb2MvpFeldtestStartRollencheckNaechsteAktion = "Ersten FB2-MVP-Test-TX manuell und beaufsichtigt starten; danach passive Beobachtung und QSO-Protokoll speichern.";
        // Without this Clear a second call would show fourteen checklist rows instead of seven.
        Fb2MvpFeldtestStartRollencheckPunkte.Clear();
        // Checklist rows take four values: number, title, status and a text ending in the next
        // action, which names the title of the following row.
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "01",
            "Testauftrag",
            "OK",
            $"Auftrag mit Sequenz {sequenznummer} ist vorbereitet. Nächste Aktion: harte Einmalfreigabe prüfen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "02",
            "Harte Einmalfreigabe",
            "OK",
            "Genau ein beaufsichtigter Test-TX ist freigegeben. Nächste Aktion: Auftragsbezug gegenprüfen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "03",
            "Auftragsbezug",
            "OK",
            "Auftrag, Testkennung, Sequenz und erwarteter TX-Rahmen stimmen überein. Nächste Aktion: Rollen bestätigen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "04",
            "Rollen",
            "OK",
            "Testleitung, Sendestation, Empfangsstation und Gegenstation sind bestätigt. Nächste Aktion: Horchfenster prüfen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "05",
            "Frequenz/Horchfenster",
            "OK",
            "Frequenz frei, FB1-Horchfenster aktiv und kein gültiger FB1-Rahmen blockiert. Nächste Aktion: Protokollpflicht prüfen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "06",
            "QSO-Protokollpflicht",
            "OK",
            "JSON-/HTML-QSO-Protokoll ist als Pflichtanlage bekannt. Nächste Aktion: Automatikgrenzen prüfen."));
        Fb2MvpFeldtestStartRollencheckPunkte.Add(new Fb2MvpFunknaeheChecklistenZeile(
            "07",
            "Automatikgrenze",
            "OK",
            "Keine automatische Sendefreigabe, kein produktiver FB2-TX und keine Mesh-Weiterleitung. Nächste Aktion: nur manuell starten."));

        // The counts "12/12" and "0 Sperre(n)" are literal text. They match the twelve
        // FuegeFb2MvpQsoSchritt calls below only by hand, so adding or removing a step means
        // editing these strings and the progress text as well.
        Fb2MvpQsoAssistentStatus = "FB2-MVP-QSO-Assistent: 12/12 Schritt(e) bereit, 0 Sperre(n). Nächste Aktion: Feldtestbericht und Exportübersicht mit Abnahmenachweis erzeugen.";
        Fb2MvpQsoAssistentFortschritt = "Fortschritt: 12/12 bereit, 0 Sperre(n).";
        Fb2MvpQsoAssistentAktuellerSchritt = "Aktueller Schritt: Feldtest-Abnahme abgeschlossen.";
        Fb2MvpQsoAssistentNaechsterBedienbefehl = "Nächster Bedienbefehl: Bericht und Export mit Abnahmequelle erzeugen.";
        Fb2MvpQsoAssistentFuehrung = "Bedienpfad: QSO-Protokoll und Feldtest-Abnahme sind bereit; echte Einzelschüsse bleiben separate bewusste Bedienhandlungen.";
        Fb2MvpQsoAssistentSchaltflaechenText = "Abnahme erneut prüfen";
        // Cleared before the twelve steps are added, for the same reason as the checklist above.
        Fb2MvpQsoAssistentSchritte.Clear();
        // Each step's last value names what to check next, and it matches the title of the
        // following step.
        FuegeFb2MvpQsoSchritt("01", "Profil und Modus wählen", "bereit", "4-FSK im Profil SSB schmal ist für den MVP-Test erlaubt.", "Audio/CAT prüfen.");
        FuegeFb2MvpQsoSchritt("02", "Audio, CAT und RX prüfen", "bereit", "Audioeingang, Audioausgang, CAT, Dauer-RX und PTT-Aus sind belegt.", "Frequenz und Horchfenster prüfen.");
        FuegeFb2MvpQsoSchritt("03", "Frequenz frei und FB1-Horchfenster", "bereit", "Kanal frei, kein gültiger fremder FB1-Rahmen im Horchfenster.", "Zwei-Stationen-Testauftrag prüfen.");
        FuegeFb2MvpQsoSchritt("04", "Zwei-Stationen-Testauftrag", "bereit", $"Auftrag FB2-MVP-2ST-AUF-BEISPIEL mit Sequenz {sequenznummer} ist vorbereitet.", "Harte Test-TX-Freigabe prüfen.");
        FuegeFb2MvpQsoSchritt("05", "Harte Test-TX-Freigabe", "bereit", "Genau ein beaufsichtigter Test-TX ist nach Sicherheitsprüfung freigegeben.", "Start-/Rollencheck prüfen.");
        FuegeFb2MvpQsoSchritt("06", "Start-/Rollencheck", "bereit", "Rollen, Testleitung, Kanal, Auftragsbezug und QSO-Protokollpflicht sind belegt.", "Einzelschuss senden und beobachten.");
        FuegeFb2MvpQsoSchritt("07", "Beaufsichtigter Test-TX und Beobachtung", "bereit", "Test-TX wurde gesendet; passive Beobachtung wartet nur auf ACK/NACK.", "Gegenstations-RX bestätigen.");
        FuegeFb2MvpQsoSchritt("08", "Gegenstations-RX bestätigen", "bereit", "Gegenstation hat Paketrahmen, Modus, Sequenz und CRC bestätigt.", "ACK/NACK manuell vorbereiten.");
        FuegeFb2MvpQsoSchritt("09", "ACK/NACK manuell senden", "bereit", "ACK/NACK-Regel, Vormerkung, Antwortauftrag und Einzelschuss sind bewusst geprüft.", "ACK/NACK-RX auf der sendenden Station prüfen.");
        FuegeFb2MvpQsoSchritt("10", "ACK/NACK-RX und Auftragsbindung", "bereit", "ACK/NACK-RX passt zum gespeicherten Testauftrag, Beobachtungsfenster und CRC-Bezug.", "Rundlauf und Timeouts prüfen.");
        FuegeFb2MvpQsoSchritt("11", "QSO dokumentieren", "bereit", "Rundlauf Grün, Timeouts Grün, keine Automatik und keine Mesh-Weiterleitung.", "QSO mit Auftrag, Rollencheck, ACK/NACK, Uhrzeiten und Gegenstation dokumentieren.");
        // The twelfth step takes its number from Fb2MvpQsoAbnahmeSchrittNummer rather than a
        // literal. The format 00000 pads the sequence to five digits, so 42 becomes "00042", and
        // the largest ushort, 65535, still fits exactly.
        FuegeFb2MvpQsoSchritt(Fb2MvpQsoAbnahmeSchrittNummer, "Feldtest-Abnahme prüfen", "bereit", $"QSO-Protokoll FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000} ist gespeichert; Abnahme Grün.", "Bericht und Export mit Abnahmequelle erzeugen.");

        // The padded QSO identifier built here reappears in the preview, the history row, the
        // acceptance preview, the check text and acceptance point 08. All of these must be changed
        // together to stay consistent.
        Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie: Beispielnachweis für den ersten Zwei-Stationen-Test geladen.";
        // Builds a four-line preview joined with "\n": identifier with CRC, stations and mode with
        // the unpadded sequence, the traffic-light results, and the safety limits.
        Fb2MvpQsoProtokollVorschau = $"FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000} · OK · CRC 4A7C\n" +
                                    $"N0CALL/P -> N1CALL · 14.109.500 Hz · 4-FSK · Auftrag FB2-MVP-2ST-AUF-BEISPIEL · Sequenz {sequenznummer}\n" +
                                    "Rundlauf Grün · Timeout Grün · ACK\n" +
                                    "Sicherheit: produktiver TX gesperrt · Automatik gesperrt";
        Fb2MvpQsoProtokollHistorie.Clear();
        // One history row with a fixed timestamp text, identifier, stations, channel, result and
        // the names of the JSON and HTML attachments.
        Fb2MvpQsoProtokollHistorie.Add(new Fb2MvpQsoProtokollZeile(
            "2026-06-13 12:10:00",
            $"FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000}",
            "N0CALL/P -> N1CALL",
            $"14.109.500 Hz · 4-FSK · Seq {sequenznummer}",
            $"OK · ACK · Rundlauf Grün · Timeout Grün · CRC 4A7C",
            "Screenshot-QSO-Protokoll.json",
            "Screenshot-QSO-Protokoll.html"));

        Fb2MvpFeldtestAbnahmeStatus = "FB2-MVP-Feldtest-Abnahme Ampel Grün: Start-/Rollencheck, RX-/ACK-Fenster, Rundlauf, Timeout und QSO-Protokoll sind vollständig belegt.";
        Fb2MvpFeldtestAbnahmeBereit = "Abnahme: bereit · QSO-Protokoll: bereit · Automatikgrenze: ok";
        Fb2MvpFeldtestAbnahmeNaechsteAktion = "FB2-MVP-Feldtest-Abnahme als Nachweis verwenden; produktiver TX bleibt weiterhin gesperrt.";
        Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie: Beispielnachweis für die Feldtest-Abnahme geladen.";
        // The acceptance identifier has the same padded-sequence pattern as the QSO identifier and
        // refers back to that QSO identifier and its CRC on the third line.
        Fb2MvpFeldtestAbnahmeProtokollVorschau = $"FB2-MVP-ABNAHME-20260613-123000-SEQ{sequenznummer:00000} · OK · Ampel Grün · CRC B31E\n" +
                                                $"N0CALL/P -> N1CALL · 14.109.500 Hz · 4-FSK · Auftrag FB2-MVP-2ST-AUF-BEISPIEL · Sequenz {sequenznummer}\n" +
                                                $"QSO-Protokoll: FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000} · CRC 4A7C\n" +
                                                "Sicherheit: produktiver TX gesperrt · Automatik gesperrt";
        // The check text lists each CRC twice with a slash between the two copies, so both halves
        // always show the same literal value.
        Fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung: OK · JSON, HTML, QSO-Referenz, CRC, Auftrag, Sequenz, Stationen und Sicherheitsgrenzen passen.\n" +
                                                $"Abnahme FB2-MVP-ABNAHME-20260613-123000-SEQ{sequenznummer:00000} · CRC B31E/B31E\n" +
                                                $"QSO FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000} · CRC 4A7C/4A7C\n" +
                                                "Nächste Aktion: Abnahme-Protokoll in Bericht, Export und Feldtestpaket übernehmen.";
        // "5/5" matches the five case lines that follow; like the assistant counts, this is fixed
        // text and is not derived from the lines.
        Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: OK · 5/5 Erwartung(en) erfüllt.\n" +
                                                    "Originalnachweis: erwartet OK, gelesen OK, Sperren 0, Warnungen 0.\n" +
                                                    "QSO-Protokoll fehlt: erwartet Sperre, gelesen Sperre, Sperren 5, Warnungen 0.\n" +
                                                    "QSO-Sequenz abweichend: erwartet Sperre, gelesen Sperre, Sperren 1, Warnungen 0.\n" +
                                                    "QSO-CRC abweichend: erwartet Sperre, gelesen Sperre, Sperren 1, Warnungen 0.\n" +
                                                    "HTML-Anlage fehlt: erwartet Warnung, gelesen Warnung, Sperren 0, Warnungen 1.";
        // Cleared so the acceptance history holds exactly the one example row added next.
        Fb2MvpFeldtestAbnahmeProtokollHistorie.Clear();
        Fb2MvpFeldtestAbnahmeProtokollHistorie.Add(new Fb2MvpFeldtestAbnahmeProtokollZeile(
            "2026-06-13 12:30:00",
            $"FB2-MVP-ABNAHME-20260613-123000-SEQ{sequenznummer:00000}",
            "N0CALL/P -> N1CALL",
            $"14.109.500 Hz · 4-FSK · Seq {sequenznummer}",
            $"OK · Ampel Grün · QSO FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000} · CRC B31E",
            "Screenshot-Abnahme-Protokoll.json",
            "Screenshot-Abnahme-Protokoll.html"));

        // Acceptance points use Fb2MvpBetriebsfreigabePunktZeile, which takes a separate fifth
        // value for the next action instead of appending it to the detail text. Nine points are
        // added in order, and each one's next action names the topic of the following point.
        Fb2MvpFeldtestAbnahmePunkte.Clear();
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "01",
            "Sicherheit",
            "OK",
            "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.",
            "Start-/Rollencheck prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "02",
            "Start-/Rollencheck",
            "OK",
            "Start, Rollen, Frequenz und QSO-Protokollpflicht sind belegt.",
            "Beaufsichtigten Test-TX und passive Beobachtung prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "03",
            "Test-TX/Beobachtung",
            "OK",
            "Test-TX ist belegt und die passive Beobachtung ist abgeschlossen.",
            "Gegenstations-RX prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "04",
            "Gegenstations-RX",
            "OK",
            "Gegenstation hat den Test-TX-Rahmen bestätigt.",
            "ACK/NACK-Fenster prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "05",
            "ACK/NACK-Fenster",
            "OK",
            "ACK/NACK wurde manuell gesendet, empfangen, zugeordnet und gegen den Auftrag bestätigt.",
            "Rundlauf und Timeout prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "06",
            "Rundlauf/Timeout",
            "OK",
            "Rundlauf und Timeoutbewertung sind grün.",
            "QSO-Assistent und Protokoll prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "07",
            "QSO-Assistent",
            "OK",
            "Alle geführten QSO-Schritte sind bereit.",
            "QSO-Protokollpflicht prüfen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "08",
            "QSO-Protokoll",
            "OK",
            $"Vollständiges QSO-Protokoll vorhanden: FB2-MVP-QSO-20260613-121000-SEQ{sequenznummer:00000}.",
            "Feldtest-Abnahme abschließen."));
        Fb2MvpFeldtestAbnahmePunkte.Add(new Fb2MvpBetriebsfreigabePunktZeile(
            "09",
            "Automatikgrenze",
            "OK",
            "Keine Automatik und kein produktiver FB2-TX aktiv.",
            "Abnahmeergebnis dokumentieren."));
    }

    /// <summary>
    /// Puts audio, CAT, channel and two-station state into a form where the hard test-TX release
    /// reads as granted, then refreshes the derived preparation texts. Placeholder devices are
    /// added only to empty lists, and a device is selected only when none is selected, so existing
    /// devices and choices are kept. The refresh call has to come last so it reads the values set
    /// above.
    /// </summary>
    private void BereiteFb2MvpHarteTestTxFreigabeScreenshotVor(ushort sequenznummer)
    {
        // The placeholder is added only when no input device is known, which also makes the index
        // 0 access below valid.
        if (AudioEingaenge.Count == 0)
        {
            AudioEingaenge.Add(new Funkbruecke.Infrastructure.Audio.AudioGeraet(0, "Screenshot-FT-991A-RX", "Eingang", 1));
        }

        if (AudioAusgaenge.Count == 0)
        {
            AudioAusgaenge.Add(new Funkbruecke.Infrastructure.Audio.AudioGeraet(0, "Screenshot-FT-991A-DATA", "Ausgang", 1));
        }

        // ??= keeps a device the user already selected and picks the first list entry only when
        // the selection is null.
        AusgewaehlterAudioEingang ??= AudioEingaenge[0];
        AusgewaehlterAudioAusgang ??= AudioAusgaenge[0];
        AudioEingangAktiv = true;
        CatVerbunden = true;
        // PTT stays off while real PTT is marked as released: the send path counts as allowed, but
        // no transmitter is keyed.
        PttAktiv = false;
        SendemotorEchtePttFreigegeben = true;
        // Test audio stays off, unlike the real-PTT flag above.
        Fb2TestaudioFreigegeben = false;
        KanalFreiPruefungAktiv = true;
        Fb1HorchfensterAktiv = true;
        // MinValue moves the FB1 block end and the last-heard signal as far into the past as
        // possible, and the last frame text is emptied, so no earlier FB1 block or signal is
        // carried into the prepared state.
        _fb1KanalGesperrtBis = DateTimeOffset.MinValue;
        _letztesFb1SignalGehoert = DateTimeOffset.MinValue;
        _letztesFb1HorchfensterRahmen = string.Empty;
        // The counter station is set to the lead station's call sign and marked as confirmed,
        // together with the test lead and the stop rule.
        Fb2MvpZweiStationenGegenstation = LeitstationRufzeichen;
        Fb2MvpZweiStationenGegenstationBestaetigt = true;
        Fb2MvpZweiStationenTestleitungBestaetigt = true;
        Fb2MvpZweiStationenAbbruchregelBestaetigt = true;
        // The single step is bound to the caller's sequence number, with a 60-second observation
        // window.
        Fb2MvpZweiStationenEinzelschrittSequenznummer = sequenznummer;
        Fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden = 60;
        Fb2MvpZweiStationenEinzelschrittAbbruchregel = "STOPP bei Fremdsignal, PTT-Unklarheit oder Testleiter-Abbruch.";
        Fb2MvpTestTxFreigegeben = true;
        // Recomputes the two-station preparation from the flags just set; without this call the
        // visible texts would still show the previous state.
        AktualisiereFb2MvpZweiStationenTestvorbereitung();
    }

    /// <summary>
    /// Chooses the mode in this order: the selected lab mode, then the first entry from
    /// ErmittleFb2LaborSuchModi, and VierFsk only when that sequence is empty. The record then
    /// receives the profile, the mode, device presence and activity flags, the count of live RX
    /// samples, the channel and FB1 listen-window settings, the PTT flags, and whether a lab RX
    /// expectation exists and the last RX comparison matched.
    /// </summary>
    private Fb2MvpBetriebsfreigabeErgebnis ErzeugeFb2MvpBetriebsfreigabeErgebnis()
    {
        var modus = AusgewaehlterFb2LaborModus?.Modus ?? ErmittleFb2LaborSuchModi().FirstOrDefault(Fb2UebertragungsModus.VierFsk);
        return Fb2MvpBetriebsfreigabePruefung.Bewerte(new Fb2MvpBetriebsfreigabeVoraussetzungen(
            ErmittleFb2Betriebsprofil(),
            modus,
            AusgewaehlterAudioEingang is not null,
            AudioEingangAktiv,
            _liveRxSamples.Count,
            AusgewaehlterAudioAusgang is not null,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            Fb1HorchfensterSekunden,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2LaborRxErwartung is not null,
            _fb2LaborLetzterRxVergleichPasst));
    }

    private Fb2MvpKettenstatusErgebnis ErzeugeFb2MvpKettenstatusErgebnis()
    {
        // Convenience overload that evaluates the operating release first and passes its result
        // on.
        return ErzeugeFb2MvpKettenstatusErgebnis(ErzeugeFb2MvpBetriebsfreigabeErgebnis());
    }

    /// <summary>
    /// Condenses the release result into a single flag that says no blocking lock is present. This
    /// flag is passed together with the last send-order results (prepared, artifact stored, WAV RX
    /// checked, matched, deviation count), the PTT flags and the productive-TX lock.
    /// </summary>
    private Fb2MvpKettenstatusErgebnis ErzeugeFb2MvpKettenstatusErgebnis(Fb2MvpBetriebsfreigabeErgebnis freigabe)
    {
        // True only when no point is both blocking and has status "Sperre", compared
        // case-insensitively. A non-blocking point with "Sperre", or a blocking point with another
        // status such as "Warnung", does not make it false.
        return Fb2MvpKettenstatusPruefung.Bewerte(new Fb2MvpKettenstatusVoraussetzungen(
            !freigabe.Punkte.Any(punkt => punkt.Blockierend && punkt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase)),
            _fb2MvpLetzterSendeauftragBereit,
            _fb2MvpLetztesSendeauftragArtefaktGespeichert,
            _fb2MvpLetzteSendeauftragWavRxGeprueft,
            _fb2MvpLetzteSendeauftragWavRxPasst,
            _fb2MvpLetzteSendeauftragWavRxAbweichungen,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2MvpProduktiverTxBleibtGesperrt));
    }

    /// <summary>
    /// From the chain status only LokalLauffaehig is passed on; the remaining values come from the
    /// audio input, continuous RX and its hit count, the lab RX comparison and the PTT and TX-lock
    /// state.
    /// </summary>
    private Fb2MvpRxNachweisErgebnis ErzeugeFb2MvpRxNachweisErgebnis(Fb2MvpKettenstatusErgebnis kettenstatus)
    {
        return Fb2MvpRxNachweisPruefung.Bewerte(new Fb2MvpRxNachweisVoraussetzungen(
            ErmittleFb2Betriebsprofil(),
            AusgewaehlterAudioEingang is not null,
            AudioEingangAktiv,
            _liveRxSamples.Count,
            Fb2DauerRxAktiv,
            _fb2DauerRxTreffer,
            _fb2LaborRxErwartung is not null,
            _fb2LaborLetzterRxVergleichPasst,
            kettenstatus.LokalLauffaehig,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2MvpProduktiverTxBleibtGesperrt));
    }

    /// <summary>
    /// Builds the expected values for the received counter-station frame from the last test TX, and
    /// passes empty strings as expected sender and receiver.
    /// </summary>
    private Fb2MvpGegenstationsRxErgebnis ErzeugeFb2MvpGegenstationsRxErgebnis()
    {
        // With no frame text the source is used as is; otherwise its length is appended, so a
        // source "X" with a 120-character frame becomes "X, Rahmen 120 Zeichen".
        var quelle = string.IsNullOrWhiteSpace(_fb2MvpLetzterGegenstationsRxRahmenText)
            ? _fb2MvpLetzterGegenstationsRxQuelle
            : $"{_fb2MvpLetzterGegenstationsRxQuelle}, Rahmen {_fb2MvpLetzterGegenstationsRxRahmenText.Length} Zeichen";
        // The expected mode is passed only when a last test-TX mode exists, a frame was received
        // and the frame header carries that same mode; otherwise it is null.
        var modus = _fb2MvpLetzterTestTxModus is { } letzterModus
                    && _fb2MvpLetzterGegenstationsRxRahmen is { } gepruefterRahmen
                    && gepruefterRahmen.Kopf.Modus == letzterModus
            ? _fb2MvpLetzterTestTxModus
            : null;
        // Works the same way for the sequence: last TX sequence 7 and frame sequence 7 pass 7,
        // while a frame with sequence 8, or no frame at all, passes null.
        var sequenz = _fb2MvpLetzteTestTxSequenznummer is { } letzteSequenz
                      && _fb2MvpLetzterGegenstationsRxRahmen is { } pruefRahmen
                      && pruefRahmen.Kopf.Sequenznummer == letzteSequenz
            ? _fb2MvpLetzteTestTxSequenznummer
            : null;
        return Fb2MvpGegenstationsRxPruefung.Bewerte(new Fb2MvpGegenstationsRxVoraussetzungen(
            ErmittleFb2Betriebsprofil(),
            _fb2MvpLetzterGegenstationsRxRahmen,
            quelle,
            _fb2MvpLetzterGegenstationsRxZeitpunkt,
            ErwarteterAbsender: string.Empty,
            ErwarteterEmpfaenger: string.Empty,
            ErwarteterModus: modus,
            ErwarteteSequenznummer: sequenz,
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            _fb2MvpProduktiverTxBleibtGesperrt,
            PttAktiv,
            SendemotorEchtePttFreigegeben));
    }

    /// <summary>
    /// Evaluates an ACK/NACK reply of the given kind for the last received counter-station frame. A
    /// counter-station RX result passed in by the caller is reused; only when it is null is a new
    /// one computed, and just its NachweisBestaetigt and RahmenAuswertbar flags are used.
    /// </summary>
    private Fb2MvpRueckmeldungErgebnis ErzeugeFb2MvpRueckmeldungErgebnis(
        Fb2MvpRueckmeldungArt art,
        Fb2MvpGegenstationsRxErgebnis? gegenstationsRx = null)
    {
        gegenstationsRx ??= ErzeugeFb2MvpGegenstationsRxErgebnis();
        // Same source text rule as in the counter-station check: the frame length is appended only
        // when frame text is present.
        var quelle = string.IsNullOrWhiteSpace(_fb2MvpLetzterGegenstationsRxRahmenText)
            ? _fb2MvpLetzterGegenstationsRxQuelle
            : $"{_fb2MvpLetzterGegenstationsRxQuelle}, Rahmen {_fb2MvpLetzterGegenstationsRxRahmenText.Length} Zeichen";
        // Sending counts as busy when any one of four running flags is set: test TX, reply single
        // shot, internal send engine or internal operating trial. The reply goes to the sender in
        // the received frame's header, or to the lead station when no frame exists.
        return Fb2MvpRueckmeldungPruefung.Bewerte(new Fb2MvpRueckmeldungVoraussetzungen(
            ErmittleFb2Betriebsprofil(),
            _fb2MvpLetzterGegenstationsRxRahmen,
            quelle,
            gegenstationsRx.NachweisBestaetigt,
            gegenstationsRx.RahmenAuswertbar,
            AudioEingangAktiv,
            Fb2DauerRxAktiv,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            _fb2MvpProduktiverTxBleibtGesperrt,
            art,
            EigenesRufzeichen,
            _fb2MvpLetzterGegenstationsRxRahmen?.Kopf.Absender ?? LeitstationRufzeichen));
    }

    /// <summary>
    /// Checks a received reply against the stored last test-TX frame, mode and sequence, with the
    /// own call sign as one party. The other party is the receiver in the last test-TX frame, or
    /// the lead station when no such frame exists.
    /// </summary>
    private Fb2MvpRueckmeldungRxErgebnis ErzeugeFb2MvpRueckmeldungRxErgebnis()
    {
        // The source text is built as in the counter-station check, but from the reply RX fields.
        var quelle = string.IsNullOrWhiteSpace(_fb2MvpLetzterRueckmeldungRxRahmenText)
            ? _fb2MvpLetzterRueckmeldungRxQuelle
            : $"{_fb2MvpLetzterRueckmeldungRxQuelle}, Rahmen {_fb2MvpLetzterRueckmeldungRxRahmenText.Length} Zeichen";
        return Fb2MvpRueckmeldungRxPruefung.Bewerte(new Fb2MvpRueckmeldungRxVoraussetzungen(
            ErmittleFb2Betriebsprofil(),
            _fb2MvpLetzterRueckmeldungRxRahmen,
            quelle,
            _fb2MvpLetzterRueckmeldungRxZeitpunkt,
            _fb2MvpLetzterTestTxRahmen,
            _fb2MvpLetzterTestTxModus,
            _fb2MvpLetzteTestTxSequenznummer,
            EigenesRufzeichen,
            _fb2MvpLetzterTestTxRahmen?.Kopf.Empfaenger ?? LeitstationRufzeichen,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            _fb2MvpProduktiverTxBleibtGesperrt));
    }

    /// <summary>
    /// Evaluates whether a manual reply to the last feedback may go out; the operator release is
    /// always passed as false here, and busy is determined from the same four running flags as
    /// above.
    /// </summary>
    private Fb2MvpManuelleAntwortErgebnis ErzeugeFb2MvpManuelleAntwortErgebnis()
    {
        return Fb2MvpManuelleAntwortPruefung.Bewerte(new Fb2MvpManuelleAntwortVoraussetzungen(
            _fb2MvpLetzteRueckmeldung,
            BedienfreigabeAktiv: false,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            PttAktiv,
            SendemotorEchtePttFreigegeben,
            _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern,
            _fb2MvpProduktiverTxBleibtGesperrt));
    }
}
