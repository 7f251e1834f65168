/*
 * Covers three things for FB2 direct operation: a troubleshooting check, a two-instance QSO
 * simulation that passes frames through "*.fb2.txt" files in a shared folder, and a "next step"
 * command for simple operation. The troubleshooting command collects every blocking point it finds
 * (target, mode, channel watch, audio, PTT, readiness stage, retries, exchange folder, last
 * answer) into one status/detail pair and logs it. In the simulation, the export and import
 * handlers set the step texts 3/6 to 6/6. They then rebuild the step list from the acceptance that
 * Fb2ZweiFensterAblauf evaluates. The file search picks the newest exchange file that both parses
 * and passes the import check. The next-step command stops at the first unmet condition and
 * returns, so repeated calls walk through the setup in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Unlike the next-step command, this check does not stop at the first problem; it gathers all
    /// findings so the operator sees every open point at once.
    /// </summary>
    [RelayCommand]
    private void PruefeFb2DirektFehlerfaelle()
    {
        var ziel = ErmittleBedienzielRufzeichen();
        var frequenz = ErmittlePruefbareFrequenz();
        // The last argument tells the readiness evaluation whether anything is ready to send:
        // either an FB2 job in the send queue or non-blank send text.
        var betriebsbereitschaft = BewerteFb2DirektPraxisstart(
            ziel,
            frequenz,
            Sendewarteschlange.Any(IstFb2Sendeauftrag) || !string.IsNullOrWhiteSpace(SendeText));
        var fehler = new List<string>();

        // The own-callsign check sits in the else branch, so it only runs once the target is
        // syntactically valid; an invalid target yields a single finding.
        if (!IstGueltigesEinfachZiel(ziel, out var zielmeldung))
        {
            fehler.Add("Ziel: " + zielmeldung);
        }
        else if (ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            fehler.Add("Ziel: eigenes Rufzeichen gewählt; für Direkt-QSO eine Gegenstation eintragen");
        }

        // The 32-MFSK restriction is only checked when some allowed FB2 mode exists; without one,
        // the "no mode" finding alone is reported.
        if (ErmittleEinfachFb2Sendemodus() is null)
        {
            fehler.Add("Modus: kein erlaubter FB2-Modus im Profil");
        }
        else if (AusgewaehlterFb2LaborModus?.Modus == Fb2UebertragungsModus.ZweiunddreissigMfsk &&
                 ErmittleFb2Betriebsprofil() != Fb2Betriebsprofil.FmBreitLabor)
        {
            fehler.Add("Modus: 32-MFSK ist nur im breiten FM-/Laborprofil zulässig");
        }

        // Both the channel-free check and the FB1 listening window must be on; either one missing
        // produces the same single finding.
        if (!KanalFreiPruefungAktiv || !Fb1HorchfensterAktiv)
        {
            fehler.Add("Kanal: Frequenz-frei-/FB1-Horchfenster einschalten");
        }

        if (!AudioEingangAktiv)
        {
            fehler.Add("RX: Audioeingang starten");
        }

        if (AusgewaehlterAudioAusgang is null)
        {
            fehler.Add("TX-Audio: Ausgang wählen");
        }

        if (PttAktiv)
        {
            fehler.Add("PTT: vor Tests ausschalten");
        }

        // Only the stages TrockenPruefbar, EmpfangBereit and Gesperrt add a hint; any other stage
        // adds nothing here.
        if (betriebsbereitschaft.PraxisstartStufe == Fb2DirektPraxisstartStufe.TrockenPruefbar)
        {
            fehler.Add("Praxisstart: Trockenlauf möglich; für echte HF zuerst CAT-PTT bewusst freigeben");
        }
        else if (betriebsbereitschaft.PraxisstartStufe == Fb2DirektPraxisstartStufe.EmpfangBereit)
        {
            fehler.Add("Praxisstart: Empfang bereit; erst Nachricht in die Warteschlange legen");
        }
        else if (betriebsbereitschaft.PraxisstartStufe == Fb2DirektPraxisstartStufe.Gesperrt)
        {
            fehler.Add("Praxisstart: gesperrt; offene Pflichtpunkte: " + betriebsbereitschaft.OffenePflichtpunkte);
        }

        // A retry finding appears only while direct jobs are still open and a timeout frame can be
        // determined; its interval text is appended as is.
        if (_fb2DirektOffeneAuftraege.Count > 0 && ErmittleFb2DirektTimeoutRahmen(out var interval) is not null)
        {
            fehler.Add("Wiederholung: " + interval);
        }

        // A missing folder counts as a finding. An existing folder without any exchange file does
        // not. A folder with files but no acceptable one does, carrying the search's rejection
        // message.
        var austauschOrdner = ErmittleFb2ZweiInstanzenOrdner();
        if (!Directory.Exists(austauschOrdner))
        {
            fehler.Add("QSO-Simulation: Austauschordner noch nicht vorbereitet");
        }
        else
        {
            var hatDatei = Directory.EnumerateFiles(austauschOrdner, "*.fb2.txt", SearchOption.TopDirectoryOnly).Any();
            if (hatDatei && !VersucheFindeNeuestePassendeFb2Austauschdatei(
                    austauschOrdner,
                    out _,
                    out _,
                    out _,
                    out var austauschMeldung))
            {
                fehler.Add("Austausch: " + austauschMeldung);
            }
        }

        // The age check applies to the most recently imported file, and only if that path is set
        // and the file still exists.
        if (!string.IsNullOrWhiteSpace(_letzteFb2DirektAustauschImportDatei) &&
            File.Exists(_letzteFb2DirektAustauschImportDatei))
        {
            var alter = DateTimeOffset.UtcNow - File.GetLastWriteTimeUtc(_letzteFb2DirektAustauschImportDatei);
            // The threshold is 30 minutes, and the ":0" format rounds; for example, a file written
            // 44.6 minutes ago is reported as "ca. 45 min alt".
            if (alter.TotalMinutes >= 30)
            {
                fehler.Add($"Austausch: letzte gelesene Datei ist ca. {alter.TotalMinutes:0} min alt; neue Gegenstationsdatei schreiben lassen");
            }
        }

        // A case-insensitive substring match on the last ACK frame text, so any text containing
        // "NACK" counts as a repeat request.
        if (LetztesAckRahmen.Contains("NACK", StringComparison.OrdinalIgnoreCase))
        {
            fehler.Add("QSO: letzte Antwort war Wiederholen; gleiche Sequenz bewusst erneut vorbereiten oder Text neu senden");
        }

        // With no findings, the detail starts with the readiness safety line; otherwise the
        // findings are joined with " · ", for example "RX: Audioeingang starten · PTT: vor Tests
        // ausschalten".
        if (fehler.Count == 0)
        {
            EinfachFb2FehlerhilfeStatus = "Fehlerhilfe: keine blockierenden Punkte gefunden.";
            EinfachFb2FehlerhilfeDetail = betriebsbereitschaft.Sicherheitslinie +
                                         " Ziel, Modus, Kanalwache, RX, Audio und CAT-PTT sind plausibel. " +
                                         "Für echten Funk trotzdem manuelle Testleitung nutzen.";
        }
        else
        {
            EinfachFb2FehlerhilfeStatus = $"Fehlerhilfe: {fehler.Count} Punkt(e) prüfen.";
            EinfachFb2FehlerhilfeDetail = string.Join(" · ", fehler);
        }

        // The same detail goes to both the diagnosis log and the field-test log, with level "OK"
        // when there are no findings and "Hinweis" otherwise.
        FuegeDiagnoseHinzu("FB2-Fehlerhilfe", fehler.Count == 0 ? "OK" : "Hinweis", EinfachFb2FehlerhilfeDetail);
        FuegeFb2DirektFeldtestEintrag("Fehlerhilfe", fehler.Count == 0 ? "OK" : "Hinweis", EinfachFb2FehlerhilfeDetail);
    }

    /// <summary>
    /// Picks the counterpart station in order. First comes the operator's target, if it is
    /// non-blank, matches the callsign regex and differs from the own callsign; it is normalized
    /// with the lead station as second argument. Next comes the lead station, if it differs from
    /// the own callsign. Last comes the standard own callsign.
    /// </summary>
    private string ErmittleZweiInstanzenGegenstation()
    {
        var ziel = ErmittleBedienzielRufzeichen();
        if (!string.IsNullOrWhiteSpace(ziel) &&
            NachversuchRufzeichenRegex.IsMatch(ziel) &&
            !ziel.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return NormalisiereRufzeichen(ziel, LeitstationRufzeichen);
        }

        if (!LeitstationRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return LeitstationRufzeichen;
        }

        return StandardEigenesRufzeichen;
    }

    /// <summary>
    /// Builds the plain-text guide for the two-instance run: header with local timestamp, both
    /// stations, exchange folder, the six steps, and both profile paths.
    /// </summary>
    private string ErzeugeZweiInstanzenAnleitung(
        string gegenstation,
        string profilAPfad,
        string profilBPfad,
        string ordner)
    {
        var zeilen = new StringBuilder();
        zeilen.AppendLine("FunkBrücke FB2-QSO-Simulation");
        zeilen.AppendLine($"Stand: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        zeilen.AppendLine();
        zeilen.AppendLine($"Station A: {EigenesRufzeichen}");
        zeilen.AppendLine($"Station B: {gegenstation}");
        zeilen.AppendLine($"Austauschordner: {ordner}");
        zeilen.AppendLine();
        // The six numbered steps here match the step texts set by the export and import handlers
        // below (3/6 and 5/6 on writing, 4/6 and 6/6 on reading).
        zeilen.AppendLine("Ablauf ohne HF:");
        zeilen.AppendLine("1. Erste Instanz mit Station-A-Profil starten.");
        zeilen.AppendLine("2. Zweite Instanz mit Station-B-Profil starten.");
        zeilen.AppendLine("3. Station A erzeugt im Einfachbetrieb eine FB2-Nachricht und klickt Als Sender ablegen.");
        zeilen.AppendLine("4. Station B klickt Als Empfänger lesen, prüft die Nutzdaten und bereitet OK oder Wiederholen vor.");
        zeilen.AppendLine("5. Station B klickt Als Sender ablegen für die Antwortdatei.");
        zeilen.AppendLine("6. Station A klickt Als Empfänger lesen und prüft die Gesprächslage.");
        zeilen.AppendLine();
        zeilen.AppendLine($"Profil A: {profilAPfad}");
        zeilen.AppendLine($"Profil B: {profilBPfad}");
        zeilen.AppendLine();
        zeilen.AppendLine("Eigene, bereits gelesene oder falsch adressierte Austauschdateien werden übersprungen.");
        zeilen.AppendLine("PTT und automatische Aussendung bleiben für diesen Test gesperrt.");
        zeilen.AppendLine("© 2026 Max Muster, station@funk.example");
        return zeilen.ToString();
    }

    /// <summary>
    /// Prefers the last packet frame if it decodes as an FB2 frame; otherwise it falls back to the
    /// frame text of the first FB2 job in the send queue, or null when there is none.
    /// </summary>
    private string? FindeFb2DirektAustauschrahmenText()
    {
        if (Fb2RahmenCodec.VersucheDekodieren(LetzterPaketRahmen, out _, out _))
        {
            return LetzterPaketRahmen;
        }

        var datenauftrag = Sendewarteschlange
            .FirstOrDefault(IstFb2Sendeauftrag);

        return datenauftrag?.RahmenText;
    }

    /// <summary>
    /// Outputs are reset first, so on a false result the caller sees null or empty values and only
    /// the message is meaningful.
    /// </summary>
    private bool VersucheFindeNeuestePassendeFb2Austauschdatei(
        string ordner,
        out string? datei,
        out string rahmenText,
        out Fb2Rahmen? rahmen,
        out string meldung)
    {
        datei = null;
        rahmenText = string.Empty;
        rahmen = null;
        var abgelehnt = new List<string>();
        // Candidates are sorted by last write time in UTC, newest first, so the first file that is
        // accepted is the newest acceptable one.
        var dateien = Directory
            .EnumerateFiles(ordner, "*.fb2.txt", SearchOption.TopDirectoryOnly)
            .OrderByDescending(File.GetLastWriteTimeUtc)
            .ToArray();

        if (dateien.Length == 0)
        {
            meldung = "Austauschschutz: keine FB2-Datei im Ordner " + ordner + ".";
            return false;
        }

        foreach (var kandidat in dateien)
        {
            // Each candidate is read in full as UTF-8; read errors are not caught here and
            // propagate to the caller.
            var text = File.ReadAllText(kandidat, Encoding.UTF8);
            // A file is rejected when it cannot be parsed or yields no frame; the parser's error
            // text is kept for the message.
            if (!Fb2Austauschdatei.VersucheLesen(text, out var gelesenerText, out var gelesenerRahmen, out var austauschFehler) ||
                gelesenerRahmen is null)
            {
                abgelehnt.Add(Path.GetFileName(kandidat) + ": ungültig (" + austauschFehler + ")");
                continue;
            }

            // The import check receives the own callsign, the candidate path, the set of already
            // read files and the last exported file. It decides acceptance from these, so files
            // this instance wrote or already read can be filtered out.
            var pruefung = Fb2Austauschdatei.PruefeImport(
                gelesenerRahmen,
                EigenesRufzeichen,
                kandidat,
                _fb2DirektGeleseneAustauschdateien,
                _letzteFb2DirektAustauschExportDatei);
            if (!pruefung.Angenommen)
            {
                abgelehnt.Add(Path.GetFileName(kandidat) + ": " + pruefung.Status);
                continue;
            }

            datei = kandidat;
            rahmenText = gelesenerText;
            rahmen = gelesenerRahmen;
            meldung = ErzeugeFb2AustauschAnnahmeMeldung(kandidat, pruefung);
            return true;
        }

        // Only the first five rejections are named; with eight rejected files, the message lists
        // the five newest.
        meldung = abgelehnt.Count == 0
            ? "Austauschschutz: keine passende Gegenstationsdatei in " + ordner + "."
            : "Austauschschutz: keine passende neue Datei. Ignoriert: " + string.Join(" · ", abgelehnt.Take(5)) + ".";
        return false;
    }

    /// <summary>
    /// Builds the acceptance message from the file name and the check's message. It adds an age
    /// hint from 30 minutes on, with the same rounding as the troubleshooting check.
    /// </summary>
    private static string ErzeugeFb2AustauschAnnahmeMeldung(string datei, Fb2AustauschdateiPruefung pruefung)
    {
        var alter = DateTimeOffset.UtcNow - File.GetLastWriteTimeUtc(datei);
        var alterHinweis = alter.TotalMinutes >= 30
            ? $" Hinweis: Datei ist ca. {alter.TotalMinutes:0} min alt."
            : string.Empty;
        return $"Austauschschutz: {Path.GetFileName(datei)} angenommen. {pruefung.Meldung}{alterHinweis}";
    }

    /// <summary>
    /// A control frame means a reply was exported (step 5, acceptance after 3 completed steps). Any
    /// other frame is treated as the message export (step 3, acceptance after 1 completed step).
    /// </summary>
    private void SetzeFb2ZweiInstanzenSchrittNachExport(Fb2Rahmen rahmen)
    {
        if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung)
        {
            EinfachFb2ZweiInstanzenSchrittStatus = "Schritt 5/6: Antwortdatei geschrieben.";
            EinfachFb2ZweiInstanzenNaechsteAktion = "Die ursprüngliche Sendestation liest die Antwortdatei und prüft, ob das QSO bestätigt ist oder wiederholt werden muss.";
            EinfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: B hat die Antwortdatei geschrieben; jetzt muss A `Als Empfänger lesen` klicken.";
            EinfachFb2ZweiInstanzenBedienhilfe = $"Antwort {rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}. Danach QSO-Abschluss prüfen.";
            SetzeFb2ZweiFensterAbnahme(
                3,
                BeschreibeFb2RueckmeldeRahmenKurz(rahmen));
            return;
        }

        EinfachFb2ZweiInstanzenSchrittStatus = "Schritt 3/6: Nachrichtdatei geschrieben.";
        EinfachFb2ZweiInstanzenNaechsteAktion = "Die Gegenstation liest diese Datei, prüft den Text und bereitet danach OK oder Wiederholen vor.";
        EinfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: A hat die Nachrichtdatei geschrieben; jetzt muss B `Als Empfänger lesen` klicken.";
        EinfachFb2ZweiInstanzenBedienhilfe = $"Paket {rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}. Danach auf B OK oder Wiederholen vorbereiten.";
        SetzeFb2ZweiFensterAbnahme(
            1,
            $"A→B-Paket Sequenz {rahmen.Kopf.Sequenznummer}, Nutzdaten-CRC {rahmen.Kopf.NutzdatenPruefsumme:X4}.");
    }

    /// <summary>
    /// On import, a control frame is the reply arriving at the original sender (step 6); any other
    /// frame is the message arriving at the counterpart (step 4, acceptance after 2 steps).
    /// </summary>
    private void SetzeFb2ZweiInstanzenSchrittNachImport(Fb2Rahmen rahmen)
    {
        if (rahmen.Kopf.Art == Fb2RahmenArt.Steuerung)
        {
            EinfachFb2ZweiInstanzenSchrittStatus = "Schritt 6/6: Antwortdatei gelesen.";
            EinfachFb2ZweiInstanzenNaechsteAktion = "QSO-Lage prüfen, Protokoll speichern und erst danach die nächste Nachricht vorbereiten.";
            EinfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: A hat die Antwort gelesen; QSO-Lage und Abschluss prüfen.";
            EinfachFb2ZweiInstanzenBedienhilfe = $"Antwortdatei Sequenz {rahmen.Kopf.Sequenznummer} wurde übernommen. Bei OK ist das QSO abgeschlossen, bei Wiederholen wird eine Wiederholung automatisch vorgemerkt.";
            // The reply is decoded into OK, repeat or open. Status and next action set just above
            // are then overwritten with the pass/fail text and the final acceptance's next action.
            var antwort = ErmittleFb2ZweiFensterAntwort(rahmen);
            // This evaluation after 4 steps only supplies the next-action text;
            // SetzeFb2ZweiFensterAbnahme below evaluates the acceptance again with the same
            // answer.
            var finaleAbnahme = Fb2ZweiFensterAblauf.BewerteAbnahme(4, antwort);
            EinfachFb2ZweiInstanzenSchrittStatus = antwort == Fb2ZweiFensterAntwort.Ok
                ? "Schritt 6/6: Antwortdatei gelesen, Abnahme bestanden."
                : "Schritt 6/6: Antwortdatei gelesen, Abnahme fehlgeschlagen.";
            EinfachFb2ZweiInstanzenNaechsteAktion = finaleAbnahme.NaechsteAktion;
            SetzeFb2ZweiFensterAbnahme(
                4,
                BeschreibeFb2RueckmeldeRahmenKurz(rahmen) + " Ergebnis steht in Gesprächszustand und RX-Sortierung.",
                antwort);
            return;
        }

        EinfachFb2ZweiInstanzenSchrittStatus = "Schritt 4/6: Nachrichtdatei gelesen.";
        EinfachFb2ZweiInstanzenNaechsteAktion = "Inhalt prüfen und bewusst OK oder Wiederholen vorbereiten; danach die Antwortdatei schreiben.";
        EinfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: B hat die Nachricht gelesen; OK/Wiederholen wird vorbereitet und als Rückwegdatei abgelegt.";
        EinfachFb2ZweiInstanzenBedienhilfe = $"Nachricht {rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, Sequenz {rahmen.Kopf.Sequenznummer}. Keine automatische Antwort.";
        SetzeFb2ZweiFensterAbnahme(
            2,
            $"B hat Sequenz {rahmen.Kopf.Sequenznummer} von {rahmen.Kopf.Absender} übernommen.");
    }

    /// <summary>
    /// Central update for the round-trip view: it evaluates the acceptance, sets the status line as
    /// step status plus " · " plus short status, and rebuilds the step list.
    /// </summary>
    private void SetzeFb2ZweiFensterAbnahme(
        int abgeschlosseneSchritte,
        string? detailPraefix = null,
        Fb2ZweiFensterAntwort antwort = Fb2ZweiFensterAntwort.Offen,
        string? fehler = null)
    {
        var abnahme = Fb2ZweiFensterAblauf.BewerteAbnahme(abgeschlosseneSchritte, antwort, fehler);
        EinfachFb2ZweiInstanzenRundlaufStatus = Fb2ZweiFensterAblauf.Status(abgeschlosseneSchritte) + " · " + abnahme.Kurzstatus;
        // Blank parts are dropped before joining with spaces, so a missing prefix or empty next
        // action leaves no double spaces.
        EinfachFb2ZweiInstanzenRundlaufDetail = string.Join(
            " ",
            new[] { detailPraefix, abnahme.Detail, abnahme.NaechsteAktion }
                .Where(text => !string.IsNullOrWhiteSpace(text)));
        AktualisiereFb2ZweiFensterSchrittliste(abgeschlosseneSchritte, abnahme, fehler);
    }

    private void AktualisiereFb2ZweiFensterSchrittliste(
        int abgeschlosseneSchritte,
        Fb2ZweiFensterAbnahme abnahme,
        string? fehler)
    {
        // The completed count is clamped to the range from 0 to the number of steps before the
        // statuses are derived.
        var abgeschlossen = Math.Clamp(abgeschlosseneSchritte, 0, Fb2ZweiFensterAblauf.Schritte.Count);
        // The list is cleared and fully rebuilt on every call, so each row always reflects the
        // latest acceptance.
        EinfachFb2ZweiFensterSchritte.Clear();
        for (var index = 0; index < Fb2ZweiFensterAblauf.Schritte.Count; index++)
        {
            var schritt = Fb2ZweiFensterAblauf.Schritte[index];
            var status = ErmittleFb2ZweiFensterSchrittStatus(index, abgeschlossen, abnahme, fehler);
            // Active steps show how to operate and what to expect. Failed steps show the
            // acceptance's next action. Done steps show a fixed proof text, and open steps show
            // the expectation only.
            var detail = status switch
            {
                "aktiv" => schritt.Bedienung + " " + schritt.Erwartung,
                "Fehler" => abnahme.NaechsteAktion,
                "erledigt" => "Nachweis vorhanden; nächsten Schritt prüfen.",
                _ => schritt.Erwartung
            };
            EinfachFb2ZweiFensterSchritte.Add(new Fb2ZweiFensterSchrittZeile(
                schritt.Nummer.ToString(CultureInfo.CurrentCulture),
                schritt.Titel,
                status,
                schritt.Bedienung,
                schritt.Erwartung,
                detail));
        }
    }

    /// <summary>
    /// Derives one row's status. An explicit error marks exactly one step as failed. Without an
    /// error, a failed acceptance marks the last step. Otherwise steps before the completed count
    /// are done, the one at it is active, and the rest are open.
    /// </summary>
    private static string ErmittleFb2ZweiFensterSchrittStatus(
        int index,
        int abgeschlosseneSchritte,
        Fb2ZweiFensterAbnahme abnahme,
        string? fehler)
    {
        if (!string.IsNullOrWhiteSpace(fehler))
        {
            // The error step index is clamped to the last valid index; with four steps and four
            // completed, index 3 shows "Fehler" and indices 0 to 2 show "erledigt".
            return index == Math.Clamp(abgeschlosseneSchritte, 0, Fb2ZweiFensterAblauf.Schritte.Count - 1)
                ? "Fehler"
                : (index < abgeschlosseneSchritte ? "erledigt" : "offen");
        }

        // A failed acceptance without an explicit error always puts the error on the last step,
        // for example when the reply was a repeat request.
        if (abnahme.Status == Fb2ZweiFensterAbnahmeStatus.Fehlgeschlagen && index == Fb2ZweiFensterAblauf.Schritte.Count - 1)
        {
            return "Fehler";
        }

        // For example, with 2 completed steps, indices 0 and 1 are "erledigt", index 2 is "aktiv"
        // and all later ones are "offen".
        if (index < abgeschlosseneSchritte)
        {
            return "erledigt";
        }

        return index == abgeschlosseneSchritte ? "aktiv" : "offen";
    }

    /// <summary>
    /// An undecodable reply gives Offen. A decoded Ack gives Ok, and every other decoded kind is
    /// treated as Wiederholen.
    /// </summary>
    private static Fb2ZweiFensterAntwort ErmittleFb2ZweiFensterAntwort(Fb2Rahmen rahmen)
    {
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(
                rahmen,
                out var rueckmeldung,
                out _) ||
            rueckmeldung is null)
        {
            return Fb2ZweiFensterAntwort.Offen;
        }

        return rueckmeldung.Art == Fb2MvpRueckmeldungArt.Ack
            ? Fb2ZweiFensterAntwort.Ok
            : Fb2ZweiFensterAntwort.Wiederholen;
    }

    /// <summary>
    /// Uses the decoded reply's kind, sequence and CRC when possible; otherwise it falls back to
    /// the frame header's sequence and CRC.
    /// </summary>
    private static string BeschreibeFb2RueckmeldeRahmenKurz(Fb2Rahmen rahmen)
    {
        if (Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(
                rahmen,
                out var rueckmeldung,
                out _) &&
            rueckmeldung is not null)
        {
            var art = rueckmeldung.Art == Fb2MvpRueckmeldungArt.Ack ? "OK" : "Wiederholen";
            return $"{art} für Sequenz {rueckmeldung.Sequenznummer}, Nutzdaten-CRC {rueckmeldung.NutzdatenPruefsumme:X4}.";
        }

        return $"Steuerrahmen Sequenz {rahmen.Kopf.Sequenznummer}, Nutzdaten-CRC {rahmen.Kopf.NutzdatenPruefsumme:X4}.";
    }

    /// <summary>
    /// Returns the absolute path; if resolving throws for any reason, the trimmed input is returned
    /// instead, so callers always get a string.
    /// </summary>
    private static string NormalisiereDateipfad(string pfad)
    {
        try
        {
            return Path.GetFullPath(pfad);
        }
        catch
        {
            return pfad.Trim();
        }
    }

    /// <summary>
    /// Sets the troubleshooting status as "Fehlerhilfe: &lt;bereich&gt;." and replaces the detail
    /// without merging it with earlier findings.
    /// </summary>
    private void SetzeFb2Fehlerhilfe(string bereich, string detail)
    {
        EinfachFb2FehlerhilfeStatus = "Fehlerhilfe: " + bereich + ".";
        EinfachFb2FehlerhilfeDetail = detail;
    }

    /// <summary>
    /// Each call performs the first missing preparation and returns. The order is channel check,
    /// FB1 window, audio input, target, route, FB2 mode, audio output, busy state, queued message,
    /// send safety, and finally ready.
    /// </summary>
    [RelayCommand]
    private void FuehreEinfachNaechstenSchrittAus()
    {
        if (!KanalFreiPruefungAktiv)
        {
            // The status refresh after switching on keeps the channel-free display consistent with
            // the new flag.
            KanalFreiPruefungAktiv = true;
            AktualisiereKanalFreiStatus();
            EinfachSendefreigabeStatus = "Einfachbetrieb: Kanal-frei-Prüfung eingeschaltet.";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: FB1-Horchfenster, Audio-RX und Ziel prüfen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Vorbereitung", EinfachSendefreigabeStatus);
            return;
        }

        if (!Fb1HorchfensterAktiv)
        {
            Fb1HorchfensterAktiv = true;
            AktualisiereKanalFreiStatus();
            EinfachSendefreigabeStatus = "Einfachbetrieb: FB1-Horchfenster eingeschaltet.";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Audioeingang starten und auf gültige FB1-Rahmen achten.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Vorbereitung", EinfachSendefreigabeStatus);
            return;
        }

        if (!AudioEingangAktiv)
        {
            // The device list is refreshed only when no input is selected, then the selection is
            // checked again before giving up.
            if (AusgewaehlterAudioEingang is null)
            {
                AktualisiereAudioGeraete();
            }
            if (AusgewaehlterAudioEingang is null)
            {
                EinfachSendefreigabeStatus = "Einfachbetrieb: Audioeingang fehlt.";
                EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Audioeingang in den Einstellungen auswählen.";
                FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", EinfachSendefreigabeStatus);
                return;
            }

            // Input is known to be off here, so this toggle starts it; the result is read back
            // afterwards to report success or failure.
            StarteStoppeAudioEingang();
            EinfachSendefreigabeStatus = AudioEingangAktiv
                ? "Einfachbetrieb: Audioeingang aktiv (" + AusgewaehlterAudioEingang.Name + ")."
                : "Einfachbetrieb: Audioeingang konnte nicht gestartet werden.";
            EinfachSendefreigabeNaechsteAktion = AudioEingangAktiv
                ? "Nächster Schritt: Ziel, Route und Modus prüfen."
                : "Nächster Schritt: Audioeingang prüfen oder anderes Gerät wählen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", AudioEingangAktiv ? "Vorbereitung" : "Hinweis", EinfachSendefreigabeStatus);
            return;
        }

        var ziel = ErmittleBedienzielRufzeichen();
        if (!IstGueltigesEinfachZiel(ziel, out var grund))
        {
            EinfachSendefreigabeStatus = "Einfachbetrieb: Ziel prüfen - " + grund + ".";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Zielrufzeichen im Einfachbetrieb eintragen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", EinfachSendefreigabeStatus);
            return;
        }

        // A missing route triggers a single mesh route calculation, and the route is looked up
        // again once before the step reports it as open.
        if (ErmittleEinfachRoute(ziel) is null)
        {
            BerechneMeshRoute();
            if (ErmittleEinfachRoute(ziel) is null)
            {
                EinfachSendefreigabeStatus = "Einfachbetrieb: Route nach " + ziel + " offen.";
                EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Nachbarstation empfangen oder Ziel direkt erreichbar machen.";
                FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", EinfachSendefreigabeStatus);
                return;
            }
        }

        // The property pattern catches both a null selection and a selected mode that is not
        // allowed. The first allowed mode is taken, and the mode list is refreshed once if none is
        // found.
        if (AusgewaehlterFb2LaborModus is not { Erlaubt: true })
        {
            var modus = Fb2LaborModi.FirstOrDefault(modus => modus.Erlaubt);
            if (modus is null)
            {
                AktualisiereFb2LaborModi();
                modus = Fb2LaborModi.FirstOrDefault(modus => modus.Erlaubt);
            }
            if (modus is null)
            {
                EinfachSendefreigabeStatus = "Einfachbetrieb: kein erlaubter FB2-Modus im aktuellen Profil.";
                EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: FB2-Profil oder Bandvorlage prüfen.";
                FuegeDiagnoseHinzu("Einfachbetrieb", "Sperre", EinfachSendefreigabeStatus);
                return;
            }

            // Selecting the mode is itself this call's step; the audio output is checked on the
            // next call.
            AusgewaehlterFb2LaborModus = modus;
            EinfachSendefreigabeStatus = "Einfachbetrieb: FB2-Modus " + modus.Definition.Kurzname + " gewählt.";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Audioausgang und Warteschlange prüfen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Vorbereitung", EinfachSendefreigabeStatus);
            return;
        }

        if (AusgewaehlterAudioAusgang is null)
        {
            AktualisiereAudioGeraete();
            if (AusgewaehlterAudioAusgang is null)
            {
                EinfachSendefreigabeStatus = "Einfachbetrieb: Audioausgang fehlt.";
                EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Audioausgang in den Einstellungen auswählen.";
                FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", EinfachSendefreigabeStatus);
                return;
            }
        }

        // Any running PTT, CAT or send-engine activity makes this call wait without changing
        // anything.
        if (PttAktiv || CatBeschaeftigt || SendemotorLaeuft)
        {
            EinfachSendefreigabeStatus = "Einfachbetrieb: PTT, CAT oder Sendemotor ist noch beschäftigt.";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: laufende Aktion abwarten oder Not-Aus prüfen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Wartet", EinfachSendefreigabeStatus);
            return;
        }

        // Without a due job, non-blank send text is enqueued and the automatic send engine is
        // scheduled; blank text only produces a hint.
        if (!Sendewarteschlange.Any(IstSendeauftragFaellig))
        {
            if (string.IsNullOrWhiteSpace(SendeText))
            {
                EinfachSendefreigabeStatus = "Einfachbetrieb: noch keine Nachricht vorbereitet.";
                EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Nachricht eingeben oder Makro/Formular übernehmen.";
                FuegeDiagnoseHinzu("Einfachbetrieb", "Hinweis", EinfachSendefreigabeStatus);
                return;
            }

            SendeNachricht();
            EinfachSendefreigabeStatus = "Einfachbetrieb: Nachricht für " + ziel + " in die Warteschlange gelegt.";
            EinfachSendefreigabeNaechsteAktion = "Automatik übernimmt: RX, Kanalprüfung, FB1-Horchfenster und Sendemotor laufen ohne weiteren Sendeklick.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Vorbereitung", EinfachSendefreigabeStatus);
            PlaneAutomatischenSendemotor("Nachricht in Warteschlange");
            return;
        }

        // The send-safety check only runs once a due job exists in the queue.
        if (!PruefeSendesicherheit(out var sicherheitsgrund))
        {
            EinfachSendefreigabeStatus = "Einfachbetrieb: Sendesicherheit sperrt - " + sicherheitsgrund + ".";
            EinfachSendefreigabeNaechsteAktion = "Nächster Schritt: Warnung beheben oder Einstellungen prüfen.";
            FuegeDiagnoseHinzu("Einfachbetrieb", "Sperre", EinfachSendefreigabeStatus);
            return;
        }

        // The release display is refreshed before the ready texts are set, and scheduling the
        // engine is the last action of a complete pass.
        AktualisiereEinfachSendefreigabe();
        EinfachSendefreigabeNaechsteAktion = "Bereit: Die Sendeautomatik startet den Sendemotor nach freiem FB1-Horchfenster.";
        SendemotorStatus = "Einfachbetrieb vorbereitet: Aussendung startet automatisch aus der Warteschlange.";
        FuegeDiagnoseHinzu("Einfachbetrieb", "Bereit", SendemotorStatus);
        PlaneAutomatischenSendemotor("Einfachbetrieb bereit");
    }
}
