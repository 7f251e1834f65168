/*
 * Checks the FB2 direct mode locally without transmitting, prepares retries of unconfirmed FB2
 * frames, and saves a field-test log. The local test encodes a packet and turns it into
 * 48000-sample audio. It demodulates and checks that packet, then does the same for an ACK sent in
 * the reverse direction, all on a pool thread. Retries share dictionaries keyed by sequence number
 * (open frames, open-since times, retry counts, learned timeouts) with the last repeatable frame
 * and its reason. The timeout check fills those two fields and then calls the retry preparation,
 * which consumes and clears them. The saved log combines several readiness assessments with the
 * recorded field-test events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
[RelayCommand]
private async Task PruefeFb2DirektLokal()
{
// The flag is read and set on the UI thread before the await, so a second click during a
// background run ends here. The finally block clears it on every outcome, including exceptions
// that are not caught below.
if (_fb2DirektLokaltestLaeuft)
{
EinfachFb2DirektPruefungStatus = "Test ohne Funk läuft bereits.";
EinfachFb2DirektPruefungDetail = "Bitte den aktuellen Hintergrundtest abwarten; die Oberfläche bleibt bedienbar.";
EinfachFb2ReaktionsStatus = "Oberfläche: Hintergrundtest aktiv.";
EinfachFb2ReaktionsDetail = "Ein zweiter Lokaltest wird erst nach Abschluss gestartet.";
return;
}

// The target is validated before anything is encoded, so an invalid call sign only produces a
// blocked status and a log entry.
var ziel = ErmittleBedienzielRufzeichen();
if (!IstGueltigesEinfachZiel(ziel, out var zielProblem))
{
EinfachFb2DirektPruefungStatus = "Test ohne Funk gesperrt: " + zielProblem + ".";
EinfachFb2DirektPruefungDetail = "Bitte zuerst ein gültiges Funkziel im Einfachbetrieb eintragen.";
FuegeFb2DirektFeldtestEintrag("Lokaltest", "Sperre", EinfachFb2DirektPruefungStatus);
return;
}

var modusZeile = ErmittleEinfachFb2Sendemodus();
if (modusZeile is null)
{
EinfachFb2DirektPruefungStatus = "Test ohne Funk gesperrt: kein lauffähiger FB2-Modus.";
EinfachFb2DirektPruefungDetail = "Im aktuellen Profil ist kein unterstützter FB2-MVP-Modus freigegeben.";
FuegeFb2DirektFeldtestEintrag("Lokaltest", "Sperre", EinfachFb2DirektPruefungStatus);
return;
}

// Empty or whitespace-only input falls back to a fixed text, so the test frame always carries
// payload bytes.
var text = string.IsNullOrWhiteSpace(SendeText) ? "FB2-Direktprüfung ohne Aussendung." : SendeText.Trim();
// The next sequence number is computed in int and clamped into the ushort range: at 65535 it stays
// 65535 instead of wrapping to 0. _sequenz itself is not changed here, so the local test does not
// use up a sequence number.
var sequenznummer = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
_fb2DirektLokaltestLaeuft = true;
EinfachFb2DirektPruefungStatus = "Test ohne Funk läuft: " + modusZeile.Definition.AnzeigeName + ".";
EinfachFb2DirektPruefungDetail = "Modulation, Demodulation und Antwortprüfung laufen im Hintergrund.";
EinfachFb2ReaktionsStatus = "Oberfläche: Lokaltest im Hintergrund.";
EinfachFb2ReaktionsDetail = "Klicks und Tabs sollen während der FB2-Prüfung weiter reagieren.";

try
{
// Modulation and demodulation run on a pool thread. After the await the continuation returns to
// the UI context, so the property assignments below stay on the UI thread.
var ergebnis = await Task.Run(() => FuehreFb2DirektLokaltestAus(
modusZeile.Modus,
modusZeile.Definition.AnzeigeName,
sequenznummer,
EigenesRufzeichen,
ziel,
text));

// A failed check writes its own status and detail but leaves the QSO status untouched, and logs it
// as "Sperre" rather than as an exception.
if (!ergebnis.Erfolgreich)
{
EinfachFb2DirektPruefungStatus = ergebnis.Status;
EinfachFb2DirektPruefungDetail = ergebnis.Detail;
EinfachFb2ReaktionsStatus = "Oberfläche: Lokaltest beendet.";
EinfachFb2ReaktionsDetail = "Die schwere Prüfung lief außerhalb des UI-Threads; Ergebnis bitte im Teststatus prüfen.";
FuegeFb2DirektFeldtestEintrag("Lokaltest", "Sperre", ergebnis.Detail);
return;
}

EinfachFb2DirektPruefungStatus = ergebnis.Status;
EinfachFb2DirektPruefungDetail = ergebnis.Detail;
EinfachFb2DirektQsoStatus = ergebnis.QsoStatus;
EinfachFb2DirektQsoDetail = ergebnis.QsoDetail;
EinfachFb2ReaktionsStatus = "Oberfläche: Lokaltest abgeschlossen.";
EinfachFb2ReaktionsDetail = "Die FB2-Prüfung lief im Hintergrund; UI-Antwortfähigkeit bleibt vom Modemtest getrennt.";
// Only a passed test reaches the packet monitor and the diagnostics and refreshes the QSO
// overview.
FuegePaketMonitorHinzu("Test", sequenznummer.ToString(), "FB2 lokal", EinfachFb2DirektPruefungDetail);
FuegeDiagnoseHinzu("FB2-Direkt", "OK", EinfachFb2DirektPruefungStatus);
FuegeFb2DirektFeldtestEintrag("Lokaltest", "OK", EinfachFb2DirektPruefungDetail);
AktualisiereEinfachQsoLage();
}
catch (Exception exception) when (exception is ArgumentException or FormatException or InvalidOperationException)
{
EinfachFb2DirektPruefungStatus = "Test ohne Funk fehlgeschlagen.";
EinfachFb2DirektPruefungDetail = exception.Message;
EinfachFb2ReaktionsStatus = "Oberfläche: Lokaltest beendet.";
EinfachFb2ReaktionsDetail = "Der Hintergrundtest hat einen Fehler gemeldet; UI-Thread blieb von der Modemrechnung getrennt.";
FuegeDiagnoseHinzu("FB2-Direkt", "Fehler", EinfachFb2DirektPruefungDetail);
FuegeFb2DirektFeldtestEintrag("Lokaltest", "Fehler", EinfachFb2DirektPruefungDetail);
}
finally
{
_fb2DirektLokaltestLaeuft = false;
}
}

/// <summary>
/// Simulates two stations at a sample rate of 48000 for both generation and reception. The ACK leg
/// is only built after the packet leg has passed, so a bad packet returns early with its own
/// message. The result carries the two frame durations for the detail text.
/// </summary>
private Fb2DirektLokaltestErgebnis FuehreFb2DirektLokaltestAus(
Fb2UebertragungsModus modus,
string modusName,
ushort sequenznummer,
string absender,
string ziel,
string text)
{
var nachricht = Fb2RahmenCodec.Kodiere(
Fb2RahmenArt.Paket,
modus,
sequenznummer,
absender,
ziel,
System.Text.Encoding.UTF8.GetBytes(text));
var aSendung = _fb2LaborUebertragung.ErzeugeRahmenSendung(nachricht, 48000, false);
if (!PaketRxPasstZuFb2DirektPruefung(_fb2LaborUebertragung.EmpfangeAudioSamples(aSendung.Samples, nachricht.Kopf.Modus, 48000, 0d, false), nachricht, out var paketMeldung))
{
return new Fb2DirektLokaltestErgebnis(
false,
"Test ohne Funk gesperrt: Nachricht kam nicht korrekt zurück.",
paketMeldung,
"QSO: lokaler Test gesperrt.",
"Die Nachricht wurde lokal nicht sauber demoduliert; Modus, Profil oder Testdaten prüfen.");
}

// Sender and target are swapped so the ACK travels B→A. It is then checked against the original
// packet rather than against the ACK frame, which proves that it references that packet's
// sequence, direction and checksum.
var antwort = ErzeugeFb2RueckmeldeRahmen(nachricht, Fb2MvpRueckmeldungArt.Ack, ziel, absender, "OK");
var bSendung = _fb2LaborUebertragung.ErzeugeRahmenSendung(antwort, 48000, false);
if (!AckRxPasstZuFb2DirektPruefung(_fb2LaborUebertragung.EmpfangeAudioSamples(bSendung.Samples, antwort.Kopf.Modus, 48000, 0d, false), nachricht, out var antwortMeldung))
{
return new Fb2DirektLokaltestErgebnis(
false,
"Test ohne Funk gesperrt: Antwort kam nicht korrekt zurück.",
antwortMeldung,
"QSO: lokaler Test gesperrt.",
"Die Antwort wurde lokal nicht sauber demoduliert; Modus, Profil oder Testdaten prüfen.");
}

return new Fb2DirektLokaltestErgebnis(
true,
"Test ohne Funk bestanden: " + modusName + ".",
$"A→B-Nachricht {aSendung.DauerSekunden:0.0} s, B→A-Antwort {bSendung.DauerSekunden:0.0} s, Sequenz {sequenznummer}.",
"QSO: lokaler Zwei-Stationen-Pfad bestanden.",
"Nachricht, Empfang und Antwort funktionieren lokal ohne PTT; nächster Schritt ist der Test mit zwei Instanzen.");
}

/// <summary>
/// Accepts a received frame only if it is a packet and matches the expected sequence number and
/// payload checksum. Sender and receiver are compared ignoring case. The mode and the raw payload
/// bytes are not compared.
/// </summary>
private static bool PaketRxPasstZuFb2DirektPruefung(Fb2AudioEmpfangsErgebnis empfang, Fb2Rahmen erwartet, out string meldung)
{
if (!empfang.Erfolgreich || empfang.Rahmen is null)
{
meldung = "Paket-Audio wurde nicht als FB2-Rahmen erkannt: " + empfang.Meldung;
return false;
}

var rahmen = empfang.Rahmen;
if (rahmen.Kopf.Art != Fb2RahmenArt.Paket ||
rahmen.Kopf.Sequenznummer != erwartet.Kopf.Sequenznummer ||
!rahmen.Kopf.Absender.Equals(erwartet.Kopf.Absender, StringComparison.OrdinalIgnoreCase) ||
!rahmen.Kopf.Empfaenger.Equals(erwartet.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase) ||
rahmen.Kopf.NutzdatenPruefsumme != erwartet.Kopf.NutzdatenPruefsumme)
{
meldung = "Paket-Audio wurde demoduliert, passt aber nicht zu Sequenz, Richtung oder Nutzdaten-CRC.";
return false;
}

meldung = "Paket-RX passt.";
return true;
}

/// <summary>
/// Checks in three stages: the audio yielded a frame, the frame decodes as an FB2 feedback message,
/// and that feedback is an ACK whose fields match the original packet. A NACK fails the last stage.
/// </summary>
private static bool AckRxPasstZuFb2DirektPruefung(Fb2AudioEmpfangsErgebnis empfang, Fb2Rahmen erwartetesPaket, out string meldung)
{
if (!empfang.Erfolgreich || empfang.Rahmen is null)
{
meldung = "ACK-Audio wurde nicht als FB2-Steuerrahmen erkannt: " + empfang.Meldung;
return false;
}

if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(empfang.Rahmen, out var ack, out var ackMeldung) || ack is null)
{
meldung = "ACK-Steuerrahmen wurde nicht als FB2-ACK erkannt: " + ackMeldung;
return false;
}

if (ack.Art != Fb2MvpRueckmeldungArt.Ack ||
ack.Sequenznummer != erwartetesPaket.Kopf.Sequenznummer ||
!ack.OriginalAbsender.Equals(erwartetesPaket.Kopf.Absender, StringComparison.OrdinalIgnoreCase) ||
!ack.OriginalEmpfaenger.Equals(erwartetesPaket.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase) ||
ack.NutzdatenPruefsumme != erwartetesPaket.Kopf.NutzdatenPruefsumme)
{
meldung = "ACK-Steuerrahmen passt nicht zu Sequenz, Originalrichtung oder Nutzdaten-CRC.";
return false;
}

meldung = "ACK-RX passt.";
return true;
}

[RelayCommand]
private void BereiteFb2DirektWiederholungVor()
{
var manuellerGrund = _letzterFb2DirektWiederholungsgrund;
// manuellerGrund is replaced only when no stored frame exists. In that case the oldest timed-out
// open frame is searched for, and the search also supplies the reason through the out parameter.
var wiederholRahmen = _letzterFb2DirektWiederholbarerRahmen ?? ErmittleFb2DirektTimeoutRahmen(out manuellerGrund);
if (wiederholRahmen is null)
{
EinfachFb2DirektQsoStatus = "QSO: keine Wiederholung offen.";
EinfachFb2DirektQsoDetail = $"Es liegt keine Wiederholen-Antwort vor und kein offener Auftrag ist älter als {Fb2DirektTimeoutSekunden} s.";
FuegeFb2DirektFeldtestEintrag("Wiederholung", "Offen", EinfachFb2DirektQsoDetail);
return;
}

// A retry counts as already queued only for a due FB2 job with the same sequence number and
// identical frame text. A copy re-encoded in another mode has different text and does not match.
var vorhandeneWiederholung = Sendewarteschlange.Any(auftrag =>
auftrag.Typ.Equals("FB2", StringComparison.OrdinalIgnoreCase) &&
auftrag.Sequenznummer == wiederholRahmen.Kopf.Sequenznummer &&
auftrag.RahmenText.Equals(wiederholRahmen.RahmenText, StringComparison.Ordinal) &&
IstSendeauftragFaellig(auftrag));
// A sequence that has never been retried starts at zero retries.
var anzahlBisher = _fb2DirektWiederholungen.TryGetValue(wiederholRahmen.Kopf.Sequenznummer, out var gespeicherteAnzahl)
? gespeicherteAnzahl : 0;
// The limit Fb2DirektMaximaleWiederholungen (3) is passed here and is also written as 3 into the
// user hints below; changing one without the others makes the displayed count disagree with the
// rule.
var wiederholBewertung = Fb2DirektWiederholregel.Bewerte(new Fb2DirektWiederholLage(
wiederholRahmen.Kopf.Sequenznummer,
anzahlBisher,
Fb2DirektMaximaleWiederholungen,
vorhandeneWiederholung));
// When an identical retry is already due, nothing is queued again. The send engine is only
// scheduled so that the existing job goes out.
if (wiederholBewertung.Entscheid == Fb2DirektWiederholEntscheid.BereitsBereit)
{
EinfachFb2DirektQsoStatus = $"QSO: Wiederholung Sequenz {wiederholRahmen.Kopf.Sequenznummer} liegt bereits bereit.";
EinfachFb2DirektQsoDetail = wiederholBewertung.Detail;
FuegeFb2DirektFeldtestEintrag("Wiederholung", "Bereits bereit", EinfachFb2DirektQsoDetail);
PlaneAutomatischenSendemotor("FB2-Wiederholung liegt bereits bereit");
return;
}

// Reaching the limit drops the sequence from the open-frame, open-since and learned-timeout
// collections, so neither the timeout scan nor this method picks it up again. The retry count
// entry stays.
if (wiederholBewertung.Entscheid == Fb2DirektWiederholEntscheid.LimitErreicht)
{
MarkiereSendungenZuSequenz(wiederholRahmen.Kopf.Sequenznummer, "FB2-Wiederholungslimit erreicht");
_fb2DirektOffeneAuftraege.Remove(wiederholRahmen.Kopf.Sequenznummer);
_fb2DirektOffeneRahmen.Remove(wiederholRahmen.Kopf.Sequenznummer);
_fb2DirektOffeneSeit.Remove(wiederholRahmen.Kopf.Sequenznummer);
_fb2DirektTimeoutsGelernt.Remove(wiederholRahmen.Kopf.Sequenznummer);
_letzterFb2DirektWiederholbarerRahmen = null;
_letzterFb2DirektWiederholungsgrund = string.Empty;
EinfachFb2DirektQsoStatus = $"QSO: Wiederholungslimit für Sequenz {wiederholRahmen.Kopf.Sequenznummer} erreicht.";
EinfachFb2DirektQsoDetail = wiederholBewertung.Detail;
EinfachQsoWiederholungHinweis = "Wiederholung: Limit 3/3 erreicht; Nutzer soll QSO prüfen.";
EinfachFb2QsoAbschlussStatus = $"FB2-QSO offen: Sequenz {wiederholRahmen.Kopf.Sequenznummer} nicht bestätigt.";
EinfachFb2QsoAbschlussDetail = "Das Wiederholungslimit wurde erreicht; keine weitere automatische Aussendung für diese Sequenz.";
FuegeDiagnoseHinzu("FB2-Direkt", "Wiederholungslimit", EinfachFb2DirektQsoStatus);
FuegeFb2DirektFeldtestEintrag("Wiederholung", "Limit", EinfachFb2DirektQsoDetail);
AktualisiereEinfachQsoLage();
return;
}

var aktuellerModus = wiederholRahmen.Kopf.Modus;
// Each further retry steps one mode more robust, limited by the profile; a mode outside the
// audio chain keeps the current one.
var naechsterModus = Fb2BetriebsprofilKatalog.BegrenzeModus(
ErmittleFb2Betriebsprofil(),
Fb2ModusKatalog.NaechstRobuster(aktuellerModus, wiederholBewertung.NaechsteWiederholung));
if (!UnterstuetzteFb2AudioModi.Contains(naechsterModus))
{
naechsterModus = aktuellerModus;
}
// The frame is only re-encoded when the mode actually changes. The copy keeps kind, sequence
// number, sender, receiver and payload, and only the mode differs.
var wiederholung = naechsterModus == aktuellerModus
? wiederholRahmen
: Fb2RahmenCodec.Kodiere(
wiederholRahmen.Kopf.Art,
naechsterModus,
wiederholRahmen.Kopf.Sequenznummer,
wiederholRahmen.Kopf.Absender,
wiederholRahmen.Kopf.Empfaenger,
wiederholRahmen.Nutzdaten);
var modusDefinition = Fb2ModusKatalog.Hole(wiederholung.Kopf.Modus);
var modusHinweis = wiederholung.Kopf.Modus == aktuellerModus
? "Modus bleibt unverändert."
: $"Modus robuster: {Fb2ModusKatalog.Hole(aktuellerModus).AnzeigeName} -> {modusDefinition.AnzeigeName}.";
var kompressionsHinweis = FormatiereKompressionsHinweis(wiederholung);

// Index 0 puts the retry at the head of the send queue, ahead of any other waiting job.
Sendewarteschlange.Insert(0, new SendeAuftrag(
"FB2",
wiederholung.Kopf.Empfaenger,
$"Wiederholung Sequenz {wiederholung.Kopf.Sequenznummer} · {modusDefinition.Kurzname}",
"FB2-Wiederholung bereit · " + modusDefinition.AnzeigeName,
wiederholung.RahmenText,
true,
wiederholung.Kopf.Sequenznummer,
kompressionsHinweis,
modusDefinition.AnzeigeName,
""));
// The open frame for this sequence is replaced by the possibly re-encoded copy, so later ACK
// matching and timeout retries use the current frame. The retry counter moves to the new attempt
// number.
_fb2DirektOffeneRahmen[wiederholung.Kopf.Sequenznummer] = wiederholung;
_fb2DirektWiederholungen[wiederholung.Kopf.Sequenznummer] = wiederholBewertung.NaechsteWiederholung;
EinfachFb2DirektQsoStatus = $"QSO: Wiederholung Sequenz {wiederholung.Kopf.Sequenznummer} vorbereitet.";
EinfachFb2DirektQsoDetail = $"{manuellerGrund}; {wiederholBewertung.Detail} {modusHinweis} Nutzdaten-CRC {wiederholung.Kopf.NutzdatenPruefsumme:X4}. Sendeautomatik übernimmt nach freiem Kanal.";
EinfachQsoWiederholungHinweis = $"Wiederholung: Versuch {wiederholBewertung.NaechsteWiederholung}/3 liegt bereit; {modusHinweis} Die Sendeautomatik startet nach Kanalprüfung.";
// Clearing the stored frame and reason makes the next call fall back to the timeout scan unless
// something stores a new frame first.
_letzterFb2DirektWiederholbarerRahmen = null;
_letzterFb2DirektWiederholungsgrund = string.Empty;
FuegePaketMonitorHinzu("TX", wiederholung.Kopf.Sequenznummer.ToString(), "FB2-Wiederholung", MitKompressionsHinweis(EinfachFb2DirektQsoDetail, kompressionsHinweis));
FuegeDiagnoseHinzu("FB2-Direkt", "Wiederholung", EinfachFb2DirektQsoStatus);
FuegeFb2DirektFeldtestEintrag("Wiederholung", "Bereit", EinfachFb2DirektQsoDetail);
AktualisiereEinfachQsoLage();
PlaneAutomatischenSendemotor("FB2-Wiederholung vorbereitet");
}

/// <summary>
/// Walks open sequences from the oldest open time and returns the first whose age reaches the
/// timeout and that still has an open frame. For example, with a 60 s timeout, an entry open for 45
/// s is skipped and one open for 75 s is returned. Returns null with an empty reason when none
/// qualifies.
/// </summary>
private Fb2Rahmen? ErmittleFb2DirektTimeoutRahmen(out string grund)
{
var jetzt = DateTimeOffset.UtcNow;
foreach (var eintrag in _fb2DirektOffeneSeit.OrderBy(eintrag => eintrag.Value))
{
var alter = jetzt - eintrag.Value;
if (alter.TotalSeconds < Fb2DirektTimeoutSekunden)
{
continue;
}

if (_fb2DirektOffeneRahmen.TryGetValue(eintrag.Key, out var rahmen))
{
grund = $"ACK/NACK für Sequenz {eintrag.Key} seit {alter.TotalSeconds:0} s offen";
// HashSet.Add returns false for a sequence already recorded, so the neighbour timeout is
// registered once per sequence even though both timeout paths can reach it.
if (_fb2DirektTimeoutsGelernt.Add(rahmen.Kopf.Sequenznummer))
{
MerkeFb2NachbarTimeout(rahmen.Kopf.Empfaenger, rahmen.Kopf.Modus, "FB2-ACK-Timeout");
}
return rahmen;
}
}

grund = string.Empty;
return null;
}

/// <summary>
/// Does nothing while the send engine or its automatic check is running, or while any queued job is
/// due. This keeps a retry from being prepared while another transmission is pending. At most one
/// overdue sequence, the oldest, is handled per call.
/// </summary>
private void PruefeFb2DirektTimeouts()
{
if (_sendemotorLaeuftIntern || _automatischeSendemotorPruefungLaeuft)
{
return;
}

if (Sendewarteschlange.Any(IstSendeauftragFaellig))
{
return;
}

var jetzt = DateTimeOffset.UtcNow;
foreach (var eintrag in _fb2DirektOffeneSeit.OrderBy(eintrag => eintrag.Value))
{
if (!_fb2DirektOffeneRahmen.TryGetValue(eintrag.Key, out var rahmen))
{
continue;
}

// Here the timeout decision comes from the shared timeout check, which also supplies the status
// and detail texts. ErmittleFb2DirektTimeoutRahmen compares seconds directly.
var timeoutBewertung = Fb2DirektQsoTimeoutPruefung.Bewerte(eintrag.Value, jetzt, TimeSpan.FromSeconds(Fb2DirektTimeoutSekunden));
if (!timeoutBewertung.IstFaellig)
{
continue;
}

// The frame and reason are stored first so that BereiteFb2DirektWiederholungVor below takes them
// instead of scanning again.
_letzterFb2DirektWiederholbarerRahmen = rahmen;
_letzterFb2DirektWiederholungsgrund = timeoutBewertung.Detail;
if (_fb2DirektTimeoutsGelernt.Add(rahmen.Kopf.Sequenznummer))
{
MerkeFb2NachbarTimeout(rahmen.Kopf.Empfaenger, rahmen.Kopf.Modus, "FB2-ACK-Timeout");
}

EinfachQsoWiederholungHinweis = "Wiederholung: " + timeoutBewertung.Status;
FuegeFb2DirektFeldtestEintrag("Timeout", "fällig", timeoutBewertung.Detail);
BereiteFb2DirektWiederholungVor();
return;
}
}

[RelayCommand]
private void SpeichereFb2DirektFeldtestProtokoll()
{
// With no recorded events, no file is written and only a hint is added to the event list.
if (Fb2DirektFeldtestEreignisse.Count == 0)
{
FuegeFb2DirektFeldtestEintrag("Protokoll", "Hinweis", "Noch keine FB2-Direkt-Ereignisse vorhanden; leeres Protokoll wird nicht gespeichert.");
return;
}

// CreateDirectory does nothing when the folder already exists.
var ordner = Path.Combine(ErmittleDatenOrdner(), "fb2-direkt");
Directory.CreateDirectory(ordner);
var zeitstempel = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
// The file name has a resolution of one second in local time, and WriteAllText overwrites, so two
// saves within the same second share one file.
var pfad = Path.Combine(ordner, $"fb2-direkt-feldtest-{zeitstempel}.txt");
// The readiness assessments are recomputed at save time from the current state. The last argument
// is true when an FB2 job is queued or send text has been entered.
var praxisstartBewertung = BewerteFb2DirektPraxisstart(
ErmittleBedienzielRufzeichen(),
ErmittlePruefbareFrequenz(),
Sendewarteschlange.Any(IstFb2Sendeauftrag) || !string.IsNullOrWhiteSpace(SendeText));
var zweiStationenModus = ErmittleEinfachFb2Sendemodus();
var zweiStationenVersuch = ErzeugeFb2ZweiStationenFunkversuch(
ErmittleBedienzielRufzeichen(),
zweiStationenModus);
var zweiStationenPraxisstartBewertung = BewerteFb2ZweiStationenPraxisstart(zweiStationenVersuch, praxisstartBewertung);
var ft991aHardwarepfadBewertung = BewerteFt991aEchtenHardwarepfad(true);
var autoQsoBewertung = BewerteFb2DirektAutoQso(
zweiStationenPraxisstartBewertung,
ErmittleBedienzielRufzeichen(),
zweiStationenModus);
var text = new System.Text.StringBuilder();
text.AppendLine("FunkBrücke FB2-Direkt-Feldtestprotokoll");
text.AppendLine($"Stand: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
text.AppendLine($"Station: {EigenesRufzeichen}");
text.AppendLine($"Frequenz: {FrequenzAnzeige}");
text.AppendLine($"Profil: {ErmittleFb2Betriebsprofil()}");
text.AppendLine($"Moduswahl: {EinfachFb2Moduswahl}");
text.AppendLine($"Praxisstart: {praxisstartBewertung.Kurzstatus}");
text.AppendLine($"Sicherheitslinie: {praxisstartBewertung.Sicherheitslinie}");
text.AppendLine($"Nächste Aktion: {praxisstartBewertung.NaechsteAktion}");
text.AppendLine($"Zwei-Stationen-Praxisstart: {zweiStationenPraxisstartBewertung.Status} {zweiStationenPraxisstartBewertung.Detail}");
text.AppendLine($"FT-991A-Hardwarepfad: {ft991aHardwarepfadBewertung.Status} {ft991aHardwarepfadBewertung.Detail}");
text.AppendLine($"Auto-QSO: {autoQsoBewertung.Status} {autoQsoBewertung.Detail}");
text.AppendLine("Mesh-Nachbar-Feldnachweis: gespeicherte FB2-Feldnachweise gelten bidirektional für die direkte Nachbarverbindung; Mesh-Rundläufe prüfen zusätzlich Hin- und Rückweg.");
text.AppendLine();
// Events are written in the reverse of their stored order.
foreach (var ereignis in Fb2DirektFeldtestEreignisse.Reverse())
{
text.AppendLine($"{ereignis.Zeit} | {ereignis.Schritt} | {ereignis.Status} | {ereignis.Detail}");
}

text.AppendLine();
text.AppendLine("© 2026 Jan Muster, kontakt@funkstation.example");
File.WriteAllText(pfad, text.ToString(), System.Text.Encoding.UTF8);
_letzterFb2DirektFeldtestProtokollPfad = pfad;
EinfachFb2FeldtestProtokollStatus = "FB2-Protokoll: gespeichert.";
EinfachFb2FeldtestProtokollDetail = pfad;
FuegeDiagnoseHinzu("FB2-Direkt", "Protokoll", "FB2-Direkt-Feldtestprotokoll gespeichert: " + pfad);
}

[RelayCommand]
private void LadeFb2Feldnachweise()
{
// The history is refreshed and the productive proofs are loaded before the counts are read. The
// detail treats entry 0 of the collection as the newest proof.
AktualisiereFb2FeldnachweisHistorie();
LadeFb2ProduktivNachweiseAusSpeicher("manuelles Laden");
EinfachFb2FeldnachweisStatus = $"FB2-Feldnachweis: {Fb2Feldnachweise.Count} gespeicherte Nachweise geladen.";
EinfachFb2FeldnachweisDetail = Fb2Feldnachweise.Count == 0
? "Noch keine lokalen FB2-Feldnachweise vorhanden."
: $"Neuester Nachweis: {Fb2Feldnachweise[0].Verbindung}, {Fb2Feldnachweise[0].Status}. Produktivnachweise: {_fb2ProduktivNachweise.Count}.";
EinfachFb2FeldnachweisNaechsteAktion = "Nach einem echten bestätigten FB2-QSO kann ein neuer Nachweis gespeichert werden.";
}
}
