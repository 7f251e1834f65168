/*
 * Adds the commands and helpers for two kinds of stored records: QSO protocols and field-test
 * acceptance protocols. The history commands reload a list from the matching store, keep the
 * earlier selection by JSON path, and open the HTML file, or the JSON file when no HTML exists,
 * through the system shell. The acceptance check collects the test-TX order, the hard release, the
 * start role check, the observation, the ACK/NACK binding, the round-trip and timeout results, the
 * QSO steps and a stored QSO protocol. It passes them as one prerequisites record to
 * Fb2MvpFeldtestAbnahmePruefung.Bewerte. Cached results are reused only when their order ID
 * matches the current order. Only the listed I/O, access, argument and operation exceptions are
 * caught and shown as status or diagnosis text; any other exception propagates.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rebuilds the QSO protocol history and tries to keep the same row selected.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpQsoProtokollHistorie()
    {
        // The path is captured before the list is cleared so the selection can be restored
        // afterwards; it is null when nothing was selected.
        var bisherigeAuswahl = AusgewaehltesFb2MvpQsoProtokoll?.JsonPfad;

        // Clearing happens outside the try, so if loading fails the list stays empty and only the
        // status reports the error.
        Fb2MvpQsoProtokollHistorie.Clear();

        try
        {
            // The argument 12 is the same one the acceptance lookup uses, so both see the same set
            // of overview entries.
            var eintraege = _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12);

            foreach (var eintrag in eintraege)
                Fb2MvpQsoProtokollHistorie.Add(new Fb2MvpQsoProtokollZeile(eintrag));

            // Rows are matched by JSON path, ignoring case. Without a match the first row is
            // chosen, and with an empty list the selection becomes null.
            AusgewaehltesFb2MvpQsoProtokoll = Fb2MvpQsoProtokollHistorie
                .FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, bisherigeAuswahl, StringComparison.OrdinalIgnoreCase))
                ?? Fb2MvpQsoProtokollHistorie.FirstOrDefault();

            // N0 formats the count with the current culture's group separator, for example 1,234
            // in an English culture.
            Fb2MvpQsoProtokollStatus = eintraege.Count == 0
                ? "FB2-MVP-QSO-Protokoll-Historie: noch kein Protokoll im Ordner " + _fb2MvpQsoProtokollSpeicher.Ordner + "."
                : $"FB2-MVP-QSO-Protokoll-Historie: {eintraege.Count:N0} Protokoll(e) sichtbar.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Only I/O, access and argument errors end up here; other exceptions leave the
            // command.
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie fehlgeschlagen: " + ex.Message;
        }
    }

    /// <summary>
    /// Opens the selected QSO protocol with whatever application the operating system associates
    /// with the file.
    /// </summary>
    [RelayCommand]
    private void OeffneAusgewaehltesFb2MvpQsoProtokoll()
    {
        var zeile = AusgewaehltesFb2MvpQsoProtokoll;
        // Without a selection only the status changes; nothing is started.
        if (zeile is null)
        {
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        try
        {
            // The HTML rendering is preferred. File.Exists returns false instead of throwing for a
            // missing or invalid path, so the JSON file is the fallback.
            var darstellungsPfad = File.Exists(zeile.HtmlPfad) ? zeile.HtmlPfad : zeile.JsonPfad;
            // UseShellExecute lets the shell pick the viewer. A missing file or a missing file
            // association typically shows up as a Win32Exception, which the catch turns into
            // status text.
            Process.Start(new ProcessStartInfo
            {
                FileName = darstellungsPfad,
                UseShellExecute = true
            });
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll geöffnet: " + zeile.ProtokollId + ".";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or Win32Exception)
        {
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll kann nicht geöffnet werden: " + ex.Message;
        }
    }

    /// <summary>
    /// Evaluates the field-test acceptance and puts the result on the view model.
    /// </summary>
    [RelayCommand]
    private void BewerteFb2MvpFeldtestAbnahme()
    {
        try
        {
            // This runs before the evaluation because the evaluation reads
            // Fb2MvpQsoAssistentSchritte through ErmittleFb2MvpQsoNachweisschritte.
            AktualisiereFb2MvpQsoAssistent();
            UebernehmeFb2MvpFeldtestAbnahme(ErzeugeFb2MvpFeldtestAbnahmeErgebnis());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            // On failure the acceptance, the QSO protocol and automation are all shown as blocked,
            // and the old check points are removed so no stale result stays visible.
            Fb2MvpFeldtestAbnahmeStatus = "FB2-MVP-Feldtest-Abnahme nicht prüfbar: " + ex.Message;
            Fb2MvpFeldtestAbnahmeBereit = "Abnahme: gesperrt · QSO-Protokoll: offen · Automatik: gesperrt";
            Fb2MvpFeldtestAbnahmeNaechsteAktion = "Ursache im Diagnosebereich prüfen; es wurde kein TX gestartet.";
            Fb2MvpFeldtestAbnahmePunkte.Clear();
            FuegeDiagnoseHinzu("FB2-MVP-Feldtest-Abnahme", "Sperre", Fb2MvpFeldtestAbnahmeStatus);
        }
    }

    /// <summary>
    /// Builds the acceptance prerequisites from cached and freshly derived results and lets the
    /// core check rate them.
    /// </summary>
    private Funkbruecke.Core.Kern.Fb2MvpFeldtestAbnahmeErgebnis ErzeugeFb2MvpFeldtestAbnahmeErgebnis()
    {
        // When no test-TX order is cached, one is built with a null argument. Every later step is
        // bound to this order's ID.
        var testTxAuftrag = _fb2MvpLetzterTestTxAuftrag ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(null);
        // A cached hard release is reused only if its order ID equals the current one, ignoring
        // case; otherwise a new release is derived from the order.
        var harteFreigabe = _fb2MvpLetzteHarteTestTxFreigabe is not null &&
                            string.Equals(_fb2MvpLetzteHarteTestTxFreigabe.Auftragskennung, testTxAuftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzteHarteTestTxFreigabe
            : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(testTxAuftrag);
        // The start role check uses the same rule, and a rebuilt check is derived from the order
        // and the hard release chosen above.
        var startRollencheck = _fb2MvpLetzterStartRollencheck is not null &&
                               string.Equals(_fb2MvpLetzterStartRollencheck.Auftragskennung, testTxAuftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzterStartRollencheck
            : ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(testTxAuftrag, harteFreigabe);
        // The passive observation is always derived again and is never taken from a cache.
        var testTxBeobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(testTxAuftrag, harteFreigabe);
        // A cached ACK/NACK binding is reused only for the same order ID; otherwise it is derived
        // from the order, the release and the observation.
        var ruecklauf = _fb2MvpLetzteAckNackAuftragsbindung is not null &&
                        string.Equals(_fb2MvpLetzteAckNackAuftragsbindung.Auftragskennung, testTxAuftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzteAckNackAuftragsbindung
            : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(testTxAuftrag, harteFreigabe, testTxBeobachtung, null);
        var rundlauf = ErzeugeFb2MvpRundlaufstatusErgebnis();
        var timeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
        // Finds a stored QSO protocol whose order ID and sequence number both match the order; it
        // is null when there is none.
        var qsoProtokoll = LadeFb2MvpQsoProtokollFuerAuftrag(testTxAuftrag.Auftragskennung, testTxAuftrag.Sequenznummer);
        var qsoSchritte = ErmittleFb2MvpQsoNachweisschritte();
        // The Length check matters because All is true on an empty list. Without any steps the QSO
        // evidence counts as incomplete.
        var qsoNachweisVollstaendig = qsoSchritte.Length > 0 &&
                                      qsoSchritte.All(schritt => schritt.Status.Equals("bereit", StringComparison.OrdinalIgnoreCase));
        // A single step with status Sperre marks the QSO evidence as blocked, whatever the other
        // steps report.
        var qsoSchrittGesperrt = qsoSchritte.Any(schritt => schritt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        // Productive TX counts as safe only if every partial result and the view model's own flag
        // report it as locked; one false value is enough to make it false.
        var produktiverTxSicher = testTxAuftrag.ProduktiverFb2TxWeiterGesperrt &&
                                  harteFreigabe.ProduktiverFb2TxWeiterGesperrt &&
                                  startRollencheck.ProduktiverFb2TxWeiterGesperrt &&
                                  testTxBeobachtung.ProduktiverFb2TxWeiterGesperrt &&
                                  ruecklauf.ProduktiverFb2TxWeiterGesperrt &&
                                  rundlauf.ProduktiverTxBleibtGesperrt &&
                                  _fb2MvpProduktiverTxBleibtGesperrt;
        // Automation counts as safe only if no result allows automatic sending or repetition,
        // automatic answers stay locked, and the timeout result reports no automation.
        var automatikSicher = !testTxAuftrag.AutomatischeSendefreigabe &&
                              !harteFreigabe.AutomatischeSendefreigabe &&
                              !harteFreigabe.AutomatischeWiederholung &&
                              !startRollencheck.AutomatischeSendefreigabe &&
                              testTxBeobachtung.AutomatischeAntwortBleibtGesperrt &&
                              ruecklauf.AutomatischeAntwortBleibtGesperrt &&
                              timeout.KeineAutomatik;

        // The arguments are positional, so their order must match the prerequisites constructor.
        // The last value is true while any test TX, single-shot answer, send engine or trial run
        // is still active.
        return Funkbruecke.Core.Kern.Fb2MvpFeldtestAbnahmePruefung.Bewerte(new Funkbruecke.Core.Kern.Fb2MvpFeldtestAbnahmeVoraussetzungen(
            startRollencheck.StartRollencheckBereit,
            startRollencheck.Rollencheckzeile,
            testTxBeobachtung.TestTxGesendet,
            testTxBeobachtung.BeobachtungAktiv,
            testTxBeobachtung.BeobachtungAbgeschlossen,
            ErzeugeFb2MvpGegenstationsRxErgebnis().NachweisBestaetigt,
            _fb2MvpLetzterAntwortEinzelschussGesendet,
            ruecklauf.RueckmeldungZugeordnet,
            ruecklauf.AuftragsbindungBestaetigt,
            ruecklauf.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase),
            rundlauf.RundlaufVollstaendig,
            rundlauf.Ampel,
            timeout.FehlerOderTimeoutVorhanden,
            timeout.Ampel,
            automatikSicher,
            qsoNachweisVollstaendig,
            qsoSchrittGesperrt,
            qsoProtokoll is not null,
            qsoProtokoll?.QsoVollstaendig ?? false,
            qsoProtokoll?.ProtokollId ?? string.Empty,
            produktiverTxSicher,
            PttAktiv,
            _fb2MvpTestTxLaeuft || _fb2MvpAntwortEinzelschussLaeuft || _sendemotorLaeuftIntern || _betriebsProbelaufLaeuftIntern));
    }

    /// <summary>
    /// Searches the overview for a QSO protocol that belongs to the given order and sequence, and
    /// returns the first one found.
    /// </summary>
    private Funkbruecke.Infrastructure.Speicher.Fb2MvpQsoProtokoll? LadeFb2MvpQsoProtokollFuerAuftrag(string auftragskennung, ushort sequenznummer)
    {
        try
        {
            // Only entries returned by LadeUebersicht(12) are searched, so a protocol outside that
            // result is never found.
            foreach (var eintrag in _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12))
            {
                // Entries are filtered on their overview data first, so only candidate files get
                // loaded.
                if (eintrag.Sequenznummer != sequenznummer ||
                    !string.Equals(eintrag.Auftragskennung, auftragskennung, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The loaded content is checked again because the file may fail to load or may
                // differ from its overview entry.
                var protokoll = _fb2MvpQsoProtokollSpeicher.LadeProtokoll(eintrag.JsonPfad);
                if (protokoll is not null &&
                    protokoll.Sequenznummer == sequenznummer &&
                    string.Equals(protokoll.Auftragskennung, auftragskennung, StringComparison.OrdinalIgnoreCase))
                {
                    return protokoll;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A read error is recorded as a warning and the method returns null, so the acceptance
            // sees "no protocol" instead of failing.
            FuegeDiagnoseHinzu("FB2-MVP-Feldtest-Abnahme", "Warnung", "QSO-Protokollnachweis nicht lesbar: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Returns the assistant steps except the acceptance step itself, compared by number and
    /// ignoring case, so the acceptance is not counted as its own evidence.
    /// </summary>
    private Fb2MvpAssistentSchrittZeile[] ErmittleFb2MvpQsoNachweisschritte()
    {
        return Fb2MvpQsoAssistentSchritte
            .Where(schritt => !schritt.Nummer.Equals(Fb2MvpQsoAbnahmeSchrittNummer, StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }

    /// <summary>
    /// Builds the QSO record from the current state. Unlike the acceptance check, the hard release
    /// is always derived anew, and the ACK/NACK binding is taken from the cache only when its
    /// order ID matches the test-TX order.
    /// </summary>
    private Funkbruecke.Infrastructure.Speicher.Fb2MvpQsoProtokoll ErzeugeFb2MvpQsoProtokoll()
    {
        // One timestamp serves as both the record time and the protocol ID, so the two always
        // agree.
        var objektzeit = DateTimeOffset.Now;
        var testTxAuftrag = _fb2MvpLetzterTestTxAuftrag ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(null);
        var harteFreigabe = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(testTxAuftrag);
        var testTxBeobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(testTxAuftrag, harteFreigabe);
        var ruecklauf = _fb2MvpLetzteAckNackAuftragsbindung is not null &&
                        string.Equals(_fb2MvpLetzteAckNackAuftragsbindung.Auftragskennung, testTxAuftrag.Auftragskennung, StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzteAckNackAuftragsbindung
            : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(testTxAuftrag, harteFreigabe, testTxBeobachtung, null);
        var rundlauf = ErzeugeFb2MvpRundlaufstatusErgebnis();
        var timeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
        var schritte = ErmittleFb2MvpQsoNachweisschritte();
        var bereit = schritte.Count(schritt => schritt.Status.Equals("bereit", StringComparison.OrdinalIgnoreCase));
        var gesperrt = schritte.Count(schritt => schritt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        // Unlike the acceptance check, the start role check plays no part in either safety flag
        // here.
        var produktiverTxSicher = testTxAuftrag.ProduktiverFb2TxWeiterGesperrt &&
                                  harteFreigabe.ProduktiverFb2TxWeiterGesperrt &&
                                  testTxBeobachtung.ProduktiverFb2TxWeiterGesperrt &&
                                  ruecklauf.ProduktiverFb2TxWeiterGesperrt &&
                                  rundlauf.ProduktiverTxBleibtGesperrt &&
                                  _fb2MvpProduktiverTxBleibtGesperrt;
        var automatikSicher = !testTxAuftrag.AutomatischeSendefreigabe &&
                              !harteFreigabe.AutomatischeSendefreigabe &&
                              !harteFreigabe.AutomatischeWiederholung &&
                              testTxBeobachtung.AutomatischeAntwortBleibtGesperrt &&
                              ruecklauf.AutomatischeAntwortBleibtGesperrt &&
                              timeout.KeineAutomatik;
        // For example, with 5 steps all "bereit", a confirmed binding, a complete round trip, no
        // timeout and both safety flags true, the QSO is complete. With only 4 of 5 steps ready it
        // is not.
        var qsoVollstaendig = schritte.Length > 0 &&
                              bereit == schritte.Length &&
                              gesperrt == 0 &&
                              ruecklauf.AuftragsbindungBestaetigt &&
                              rundlauf.RundlaufVollstaendig &&
                              !timeout.FehlerOderTimeoutVorhanden &&
                              produktiverTxSicher &&
                              automatikSicher;
        // Completeness wins first. After that, any blocked step gives Sperre, and everything else
        // is offen.
        var qsoStatus = qsoVollstaendig ? "OK" : gesperrt > 0 ? "Sperre" : "offen";
        // The ID uses local time as yyyyMMdd-HHmmss and pads the sequence to five digits, so
        // sequence 42 becomes SEQ00042. Two records built in the same second for the same sequence
        // get the same ID.
        var protokollId = $"FB2-MVP-QSO-{objektzeit:yyyyMMdd-HHmmss}-SEQ{testTxAuftrag.Sequenznummer:00000}";
        var qsoSchrittEintraege = schritte
            .Select(schritt => new Funkbruecke.Infrastructure.Speicher.Fb2MvpQsoProtokollSchritt(
                schritt.Nummer,
                schritt.Schritt,
                schritt.Status,
                schritt.Ergebnis,
                schritt.NaechsteAktion))
            .ToArray();

        // The arguments are positional. A frequency of 0 or less is shown as "Frequenz offen". The
        // sent and received times come from the binding when it has them, and otherwise from the
        // last recorded view-model times.
        return new Funkbruecke.Infrastructure.Speicher.Fb2MvpQsoProtokoll(
            1,
            objektzeit,
            ErmittleSoftwareVersion(),
            protokollId,
            qsoStatus,
            qsoVollstaendig,
            produktiverTxSicher,
            automatikSicher,
            testTxAuftrag.EigeneStation,
            testTxAuftrag.Gegenstation,
            testTxAuftrag.Stationspaar,
            testTxAuftrag.FrequenzHz,
            testTxAuftrag.FrequenzHz > 0 ? CatFrequenzFormatierer.FormatiereHz(testTxAuftrag.FrequenzHz) : "Frequenz offen",
            testTxAuftrag.Betriebsprofil,
            testTxAuftrag.MvpModus,
            testTxAuftrag.Profil,
            testTxAuftrag.Modus,
            testTxAuftrag.Auftragskennung,
            testTxAuftrag.Sequenznummer,
            ruecklauf.RueckmeldungTyp,
            ruecklauf.TestTxGesendetAm ?? _fb2MvpLetzterTestTxGesendetZeitpunkt,
            _fb2MvpLetzterGegenstationsRxZeitpunkt,
            _fb2MvpLetzterAntwortEinzelschussGesendetZeitpunkt,
            ruecklauf.AckNackEmpfangenAm ?? _fb2MvpLetzterRueckmeldungRxZeitpunkt,
            _fb2MvpLetzteAckNackAuftragsbindungZeitpunkt,
            rundlauf.Ampel,
            timeout.Ampel,
            qsoVollstaendig
                ? $"FB2-MVP-QSO vollständig: Auftrag {testTxAuftrag.Auftragskennung}, Sequenz {testTxAuftrag.Sequenznummer}, {ruecklauf.RueckmeldungTyp}, Rundlauf {rundlauf.Ampel}, Timeout {timeout.Ampel}."
                : $"FB2-MVP-QSO noch nicht vollständig: {bereit}/{schritte.Length} Schritt(e) bereit, {gesperrt} Sperre(n), Rundlauf {rundlauf.Ampel}, Timeout {timeout.Ampel}.",
            qsoVollstaendig
                ? "QSO-Protokoll ablegen und als Nachweis für den ersten Zwei-Stationen-Test verwenden."
                : Fb2MvpQsoAssistentNaechsterBedienbefehl,
            0,
            qsoSchrittEintraege);
    }

    /// <summary>
    /// Loads one QSO protocol and writes a short text preview of it.
    /// </summary>
    private void LadeFb2MvpQsoProtokollVorschau(string jsonPfad)
    {
        var protokoll = _fb2MvpQsoProtokollSpeicher.LadeProtokoll(jsonPfad);

        // When loading fails, the same message goes to both the preview and the status.
        if (protokoll is null)
        {
            Fb2MvpQsoProtokollVorschau = "QSO-Protokoll konnte nicht geladen werden.";
            Fb2MvpQsoProtokollStatus = Fb2MvpQsoProtokollVorschau;
            return;
        }

        var text = new StringBuilder();
        // The checksum is printed as at least four uppercase hex digits, so 4660 appears as 1234.
        text.AppendLine($"{protokoll.ProtokollId} · {protokoll.Status} · CRC {protokoll.ProtokollPruefsumme:X4}");
        text.AppendLine($"{protokoll.Stationspaar} · {protokoll.FrequenzText} · {protokoll.ModusName} · Auftrag {protokoll.Auftragskennung} · Sequenz {protokoll.Sequenznummer}");
        text.AppendLine($"Rundlauf {protokoll.RundlaufAmpel} · Timeout {protokoll.TimeoutAmpel} · {protokoll.RueckmeldungTyp}");
        text.AppendLine($"Sicherheit: produktiver TX {(protokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen")} · Automatik {(protokoll.AutomatikGesperrt ? "gesperrt" : "offen")}");
        text.AppendLine(protokoll.Kurzfassung);

        // At most the first ten steps appear, so long protocols stay short in the preview.
        foreach (var schritt in protokoll.Schritte.Take(10))
            text.AppendLine($"{schritt.Nummer} {schritt.Schritt}: {schritt.Status} · {schritt.Ergebnis}");

        Fb2MvpQsoProtokollVorschau = text.ToString();
        // Only the file name is shown, not the full path.
        Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie: " + Path.GetFileName(jsonPfad) + " geladen.";
    }

    /// <summary>
    /// Saves an acceptance protocol, refreshes its history, selects the new file and evaluates the
    /// acceptance again.
    /// </summary>
    [RelayCommand]
    private void SpeichereFb2MvpFeldtestAbnahmeProtokoll()
    {
        try
        {
            // The assistant is refreshed first so the stored protocol reflects the current step
            // statuses.
            AktualisiereFb2MvpQsoAssistent();
            var protokoll = ErzeugeFb2MvpFeldtestAbnahmeProtokoll();
            var dateien = _fb2MvpFeldtestAbnahmeProtokollSpeicher.Speichere(protokoll);
            Fb2MvpFeldtestAbnahmeProtokollStatus = $"FB2-MVP-Abnahme-Protokoll gespeichert: {Path.GetFileName(dateien.JsonPfad)} · HTML {Path.GetFileName(dateien.HtmlPfad)} · CRC {dateien.ProtokollPruefsumme:X4}.";
            // The history refresh sets Fb2MvpFeldtestAbnahmeProtokollStatus itself and catches its
            // own read errors.
            AktualisiereFb2MvpFeldtestAbnahmeProtokollHistorie();
            // The new file is found again by its returned JSON path. If it is not among the
            // reloaded entries, the selection becomes null.
            AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll = Fb2MvpFeldtestAbnahmeProtokollHistorie
                .FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, dateien.JsonPfad, StringComparison.OrdinalIgnoreCase));
            // The acceptance is evaluated again after saving because the result depends on stored
            // data.
            UebernehmeFb2MvpFeldtestAbnahme(ErzeugeFb2MvpFeldtestAbnahmeErgebnis());
            FuegeDiagnoseHinzu("FB2-MVP-Abnahme-Protokoll", "OK", Fb2MvpFeldtestAbnahmeProtokollStatus);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll nicht gespeichert: " + ex.Message;
            FuegeDiagnoseHinzu("FB2-MVP-Abnahme-Protokoll", "Sperre", Fb2MvpFeldtestAbnahmeProtokollStatus);
        }
    }

    /// <summary>
    /// Works like the QSO history refresh, but for acceptance protocols and their own store and
    /// status.
    /// </summary>
    [RelayCommand]
    private void AktualisiereFb2MvpFeldtestAbnahmeProtokollHistorie()
    {
        var bisherigeAuswahl = AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll?.JsonPfad;
        Fb2MvpFeldtestAbnahmeProtokollHistorie.Clear();

        try
        {
            var eintraege = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(12);
            foreach (var eintrag in eintraege)
                Fb2MvpFeldtestAbnahmeProtokollHistorie.Add(new Fb2MvpFeldtestAbnahmeProtokollZeile(eintrag));

            AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll = Fb2MvpFeldtestAbnahmeProtokollHistorie
                .FirstOrDefault(zeile => string.Equals(zeile.JsonPfad, bisherigeAuswahl, StringComparison.OrdinalIgnoreCase))
                ?? Fb2MvpFeldtestAbnahmeProtokollHistorie.FirstOrDefault();

            Fb2MvpFeldtestAbnahmeProtokollStatus = eintraege.Count == 0
                ? "FB2-MVP-Abnahme-Protokoll-Historie: noch kein Protokoll im Ordner " + _fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner + "."
                : $"FB2-MVP-Abnahme-Protokoll-Historie: {eintraege.Count:N0} Protokoll(e) sichtbar.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie fehlgeschlagen: " + ex.Message;
        }
    }

    /// <summary>
    /// Opens the selected acceptance protocol, preferring HTML over JSON, the same way as for QSO
    /// protocols.
    /// </summary>
    [RelayCommand]
    private void OeffneAusgewaehltesFb2MvpFeldtestAbnahmeProtokoll()
    {
        var zeile = AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll;
        if (zeile is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        try
        {
            var darstellungsPfad = File.Exists(zeile.HtmlPfad) ? zeile.HtmlPfad : zeile.JsonPfad;
            Process.Start(new ProcessStartInfo
            {
                FileName = darstellungsPfad,
                UseShellExecute = true
            });
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll geöffnet: " + zeile.ProtokollId + ".";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or Win32Exception)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll kann nicht geöffnet werden: " + ex.Message;
        }
    }

    [RelayCommand]
    private void PruefeFb2MvpFeldtestAbnahmeProtokoll()
    {
        // Without a selection, all three texts are reset so no result from an earlier file
        // remains.
        var zeile = AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll;
        if (zeile is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Prüfung: keine Datei ausgewählt.";
            return;
        }

        // The diagnose flag is true here because the user asked explicitly, so the result is also
        // logged.
        AktualisiereFb2MvpFeldtestAbnahmeProtokollPruefung(zeile.JsonPfad, diagnose: true);
    }

    [RelayCommand]
    private void SimuliereFb2MvpFeldtestAbnahmeProtokollPrueffaelle()
    {
        // Without a selection, only the test-case text and the status are reset; the check text is
        // kept.
        var zeile = AusgewaehltesFb2MvpFeldtestAbnahmeProtokoll;
        if (zeile is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Prüffälle: keine Datei ausgewählt.";
            return;
        }

        AktualisiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle(zeile.JsonPfad, diagnose: true);
    }

    /// <summary>
    /// Checks an acceptance protocol file and formats the result. The diagnose flag controls only
    /// whether a diagnosis entry is written, and the status is updated either way.
    /// </summary>
    private void AktualisiereFb2MvpFeldtestAbnahmeProtokollPruefung(string jsonPfad, bool diagnose)
    {
        try
        {
            var pruefung = PruefeFb2MvpFeldtestAbnahmeProtokollDatei(jsonPfad);
            Fb2MvpFeldtestAbnahmeProtokollPruefung = FormatiereFb2MvpFeldtestAbnahmeProtokollPruefung(pruefung);
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Prüfung: " + pruefung.Status + " · " + pruefung.Kurzfassung;

            if (diagnose)
                FuegeDiagnoseHinzu("FB2-MVP-Abnahme-Protokoll-Prüfung", pruefung.Status, pruefung.Kurzfassung);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            // On failure the status mirrors the check text, so both show the same error.
            Fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung fehlgeschlagen: " + ex.Message;
            Fb2MvpFeldtestAbnahmeProtokollStatus = Fb2MvpFeldtestAbnahmeProtokollPruefung;
            if (diagnose)
                FuegeDiagnoseHinzu("FB2-MVP-Abnahme-Protokoll-Prüfung", "Sperre", ex.Message);
        }
    }
}
