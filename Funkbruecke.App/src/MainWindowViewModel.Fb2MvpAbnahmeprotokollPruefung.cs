/*
 * Builds, loads, checks and displays FB2-MVP field-test acceptance protocols, and runs the dry-run
 * send-job check and its WAV round-trip check. A protocol is assembled from the cached last job,
 * approval, role check and ACK/NACK binding, plus fresh results. For a saved protocol, the path
 * goes to the protocol store; the linked QSO log is resolved by stored path or overview lookup;
 * the store then checks the pair and the results become text in bound properties, with an optional
 * diagnostic entry. The listed I/O, argument and state exceptions become "Sperre" texts, and the
 * send-job command also resets its cached flags.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Modem;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Runs the simulated check scenarios for the saved protocol at jsonPfad and writes the list
    /// and status line. The verdict is "OK" only when every scenario met its expectation: with 3
    /// scenarios and 2 met the status reads "Sperre · 2/3". An empty list counts as "OK · 0/0",
    /// because All is true for no elements.
    /// </summary>
    private void AktualisiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle(string jsonPfad, bool diagnose)
    {
        try
        {
            // Scenarios are fully built before any property is assigned, so a thrown exception
            // leaves only the failure texts set in the catch.
            var szenarien = ErzeugeFb2MvpFeldtestAbnahmeProtokollPruefszenarien(jsonPfad);
            var passiv = szenarien.All(szenario => szenario.ErwartungErfuellt);
            var erfuellt = szenarien.Count(szenario => szenario.ErwartungErfuellt);
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = FormatiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle(szenarien);
            Fb2MvpFeldtestAbnahmeProtokollStatus = $"FB2-MVP-Abnahme-Protokoll-Prüffälle: {(passiv ? "OK" : "Sperre")} · {erfuellt}/{szenarien.Count} Erwartung(en) erfüllt.";

            if (diagnose)
            {
                FuegeDiagnoseHinzu(
                    "FB2-MVP-Abnahme-Protokoll-Prüffälle",
                    passiv ? "OK" : "Sperre",
                    $"{erfuellt}/{szenarien.Count} simulierte Feldtestpaket-Prüffälle erfüllt.");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            // Only the four listed exception types are handled; both properties then show the same
            // failure text, and any other exception propagates to the caller.
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle fehlgeschlagen: " + ex.Message;
            Fb2MvpFeldtestAbnahmeProtokollStatus = Fb2MvpFeldtestAbnahmeProtokollPrueffaelle;
            if (diagnose)
            {
                FuegeDiagnoseHinzu("FB2-MVP-Abnahme-Protokoll-Prüffälle", "Sperre", ex.Message);
            }
        }
    }

    /// <summary>
    /// Resolves the QSO log linked from the protocol and hands it to the store's check. If the
    /// protocol cannot be loaded, null is passed and the store decides how a missing log is judged.
    /// </summary>
    private Fb2MvpFeldtestAbnahmeProtokollPruefung PruefeFb2MvpFeldtestAbnahmeProtokollDatei(string jsonPfad)
    {
        var protokoll = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeProtokoll(jsonPfad);
        var qsoProtokoll = protokoll is null ? null : LadeFb2MvpQsoProtokollFuerAbnahmeProtokoll(protokoll);
        return _fb2MvpFeldtestAbnahmeProtokollSpeicher.Pruefe(jsonPfad, qsoProtokoll);
    }

    /// <summary>
    /// Uses the same protocol and QSO-log resolution as PruefeFb2MvpFeldtestAbnahmeProtokollDatei,
    /// but asks the store for the scenario list instead of a single check.
    /// </summary>
    private IReadOnlyList<Fb2MvpFeldtestAbnahmeProtokollPruefszenario> ErzeugeFb2MvpFeldtestAbnahmeProtokollPruefszenarien(string jsonPfad)
    {
        var protokoll = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeProtokoll(jsonPfad);
        var qsoProtokoll = protokoll is null ? null : LadeFb2MvpQsoProtokollFuerAbnahmeProtokoll(protokoll);
        return _fb2MvpFeldtestAbnahmeProtokollSpeicher.PruefeSzenarien(jsonPfad, qsoProtokoll);
    }

    /// <summary>
    /// Finds the QSO log named by the protocol's QsoProtokollId, first at the stored JSON path and
    /// then through the store overview. IDs are compared ignoring case. Returns null when nothing
    /// matches or when reading fails.
    /// </summary>
    private Fb2MvpQsoProtokoll? LadeFb2MvpQsoProtokollFuerAbnahmeProtokoll(Fb2MvpFeldtestAbnahmeProtokoll protokoll)
    {
        try
        {
            // A blank stored path skips straight to the overview search.
            if (!string.IsNullOrWhiteSpace(protokoll.QsoProtokollJsonPfad))
            {
                var protokollVonPfad = _fb2MvpQsoProtokollSpeicher.LadeProtokoll(protokoll.QsoProtokollJsonPfad);
                // A log read from the stored path is accepted only if its own ID matches; a file
                // with a different ID falls through to the overview search.
                if (protokollVonPfad is not null
                    && string.Equals(protokollVonPfad.ProtokollId, protokoll.QsoProtokollId, StringComparison.OrdinalIgnoreCase))
                {
                    return protokollVonPfad;
                }
            }

            // The fallback only sees the first 50 overview entries; a log outside them is not
            // found.
            foreach (var eintrag in _fb2MvpQsoProtokollSpeicher.LadeUebersicht(50))
            {
                if (!string.Equals(eintrag.ProtokollId, protokoll.QsoProtokollId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var qsoProtokoll = _fb2MvpQsoProtokollSpeicher.LadeProtokoll(eintrag.JsonPfad);
                // If a matching entry's file does not load, the loop keeps looking at later
                // entries with the same ID.
                if (qsoProtokoll is not null)
                {
                    return qsoProtokoll;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Read errors are logged as a warning, not a "Sperre", and the method falls through to
            // return null; other exception types propagate.
            FuegeDiagnoseHinzu(
                "FB2-MVP-Abnahme-Protokoll-Prüfung",
                "Warnung",
                "QSO-Protokoll nicht lesbar: " + ex.Message);
        }

        return null;
    }

    /// <summary>
    /// Produces a header, two checksum lines showing actual/expected, one line per check point and
    /// a final next-action line without a trailing newline. X4 prints uppercase hex padded to four
    /// digits, so 0x1A3 appears as "01A3".
    /// </summary>
    private static string FormatiereFb2MvpFeldtestAbnahmeProtokollPruefung(Fb2MvpFeldtestAbnahmeProtokollPruefung pruefung)
    {
        var text = new StringBuilder();
        text.AppendLine($"Abnahme-Protokoll-Prüfung: {pruefung.Status} · {pruefung.Kurzfassung}");
        text.AppendLine($"Abnahme {pruefung.ProtokollId} · CRC {pruefung.ProtokollPruefsumme:X4}/{pruefung.ErwarteteProtokollPruefsumme:X4}");
        text.AppendLine($"QSO {pruefung.QsoProtokollId} · CRC {pruefung.QsoProtokollPruefsumme:X4}/{pruefung.ErwarteteQsoProtokollPruefsumme:X4}");

        foreach (var punkt in pruefung.Punkte)
        {
            text.AppendLine($"{punkt.Nummer} {punkt.Bereich}: {punkt.Status} · {punkt.Bewertung}");
        }

        text.Append($"Nächste Aktion: {pruefung.NaechsteAktion}");
        return text.ToString();
    }

    /// <summary>
    /// Uses the same verdict rule as the status line in
    /// AktualisiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle, so both texts agree on OK/Sperre and
    /// the counts.
    /// </summary>
    private static string FormatiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle(IReadOnlyCollection<Fb2MvpFeldtestAbnahmeProtokollPruefszenario> szenarien)
    {
        var passiv = szenarien.All(szenario => szenario.ErwartungErfuellt);
        var erfuellt = szenarien.Count(szenario => szenario.ErwartungErfuellt);
        var text = new StringBuilder();
        text.AppendLine($"Abnahme-Protokoll-Prüffälle: {(passiv ? "OK" : "Sperre")} · {erfuellt}/{szenarien.Count} Erwartung(en) erfüllt.");

        foreach (var szenario in szenarien)
        {
            text.AppendLine($"{szenario.Name}: erwartet {szenario.ErwarteterStatus}, gelesen {szenario.Status}, Sperren {szenario.Sperren}, Warnungen {szenario.Warnungen} · {szenario.Bewertung}");
        }

        // The closing recommendation depends only on whether all expectations were met.
        text.Append(passiv
            ? "Nächste Aktion: Prüffälle als passive Sicherung für Feldtestpakete übernehmen."
            : "Nächste Aktion: Abnahme-Protokoll, QSO-Protokoll und Anlagen neu erzeugen und erneut prüfen.");
        return text.ToString();
    }

    /// <summary>
    /// Assembles a new acceptance protocol for the last test job, or for a freshly generated one if
    /// no job is cached. Each cached approval, role check and ACK/NACK binding is reused only if
    /// its Auftragskennung matches the job's, ignoring case; otherwise it is generated for this
    /// job. The passive TX observation is always generated anew.
    /// </summary>
    private Fb2MvpFeldtestAbnahmeProtokoll ErzeugeFb2MvpFeldtestAbnahmeProtokoll()
    {
        var erstellt = DateTimeOffset.Now;
        var auftrag = _fb2MvpLetzterTestTxAuftrag
            ?? ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag();
        var harteFreigabe = _fb2MvpLetzteHarteTestTxFreigabe is not null
            && string.Equals(
                _fb2MvpLetzteHarteTestTxFreigabe.Auftragskennung,
                auftrag.Auftragskennung,
                StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzteHarteTestTxFreigabe
            : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(auftrag);
        var startRollencheck = _fb2MvpLetzterStartRollencheck is not null
            && string.Equals(
                _fb2MvpLetzterStartRollencheck.Auftragskennung,
                auftrag.Auftragskennung,
                StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzterStartRollencheck
            : ErzeugeFeldtestBetaFolgebelegFb2MvpFeldtestStartRollencheck(auftrag, harteFreigabe);
        var passiveTestTxBeobachtung = ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtung(auftrag, harteFreigabe);
        var ackNackAuftragsbindung = _fb2MvpLetzteAckNackAuftragsbindung is not null
            && string.Equals(
                _fb2MvpLetzteAckNackAuftragsbindung.Auftragskennung,
                auftrag.Auftragskennung,
                StringComparison.OrdinalIgnoreCase)
            ? _fb2MvpLetzteAckNackAuftragsbindung
            : ErzeugeFeldtestBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(auftrag, harteFreigabe, passiveTestTxBeobachtung);
        var rundlaufstatus = ErzeugeFb2MvpRundlaufstatusErgebnis();
        var rundlaufTimeout = ErzeugeFb2MvpRundlaufTimeoutErgebnis();
        var abnahme = ErzeugeFb2MvpFeldtestAbnahmeErgebnis();
        var qsoProtokoll = LadeFb2MvpQsoProtokollFuerAuftrag(auftrag.Auftragskennung, auftrag.Sequenznummer);
        // True only if every component and the view model's own flag report productive TX as
        // locked; a single open source makes the protocol record it as open.
        var produktiverTxGesperrt = auftrag.ProduktiverFb2TxWeiterGesperrt
                                    && harteFreigabe.ProduktiverFb2TxWeiterGesperrt
                                    && startRollencheck.ProduktiverFb2TxWeiterGesperrt
                                    && passiveTestTxBeobachtung.ProduktiverFb2TxWeiterGesperrt
                                    && ackNackAuftragsbindung.ProduktiverFb2TxWeiterGesperrt
                                    && rundlaufstatus.ProduktiverTxBleibtGesperrt
                                    && _fb2MvpProduktiverTxBleibtGesperrt;
        // Combines negated auto-send and auto-repeat flags with "stays locked" flags; every one
        // must hold for automation to count as locked.
        var automatikGesperrt = !auftrag.AutomatischeSendefreigabe
                                && !harteFreigabe.AutomatischeSendefreigabe
                                && !harteFreigabe.AutomatischeWiederholung
                                && !startRollencheck.AutomatischeSendefreigabe
                                && passiveTestTxBeobachtung.AutomatischeAntwortBleibtGesperrt
                                && ackNackAuftragsbindung.AutomatischeAntwortBleibtGesperrt
                                && rundlaufTimeout.KeineAutomatik;
        // A ready acceptance is recorded as "OK"; otherwise the status is derived from the
        // traffic-light value.
        var status = abnahme.AbnahmeBereit ? "OK" : ErmittleFeldtestStatusAusAmpel(abnahme.Ampel);
        // The local creation time and the sequence number padded to five digits form the ID;
        // sequence 42 gives a suffix "SEQ00042".
        var protokollId = $"FB2-MVP-ABNAHME-{erstellt:yyyyMMdd-HHmmss}-SEQ{auftrag.Sequenznummer:00000}";
        // Points are copied into protocol records and materialised with ToArray, so the protocol
        // holds a fixed snapshot of the acceptance points.
        var punkte = abnahme.Punkte
            .Select(punkt => new Fb2MvpFeldtestAbnahmeProtokollPunkt(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Bewertung,
                punkt.NaechsteAktion,
                punkt.Blockierend))
            .ToArray();

        // Arguments are positional and must follow the record's parameter order. A frequency of 0
        // or below is shown as "Frequenz offen". Without a QSO log, its ID and paths become empty
        // strings and its checksum 0.
        return new Fb2MvpFeldtestAbnahmeProtokoll(
            1,
            erstellt,
            ErmittleSoftwareVersion(),
            protokollId,
            status,
            abnahme.Ampel,
            abnahme.AbnahmeBereit,
            abnahme.QsoProtokollPflichtErfuellt,
            produktiverTxGesperrt,
            automatikGesperrt,
            auftrag.EigeneStation,
            auftrag.Gegenstation,
            auftrag.Stationspaar,
            auftrag.FrequenzHz,
            auftrag.FrequenzHz > 0 ? CatFrequenzFormatierer.FormatiereHz(auftrag.FrequenzHz) : "Frequenz offen",
            auftrag.Betriebsprofil,
            auftrag.MvpModus,
            auftrag.Profil,
            auftrag.Modus,
            auftrag.Auftragskennung,
            auftrag.Sequenznummer,
            qsoProtokoll?.ProtokollId ?? string.Empty,
            qsoProtokoll is null ? string.Empty : ErmittleFb2MvpQsoProtokollJsonPfad(qsoProtokoll.ProtokollId),
            qsoProtokoll is null ? string.Empty : ErmittleFb2MvpQsoProtokollHtmlPfad(qsoProtokoll.ProtokollId),
            qsoProtokoll?.ProtokollPruefsumme ?? 0,
            abnahme.Kurzfassung,
            abnahme.NaechsteAktion,
            0,
            punkte);
    }

    /// <summary>
    /// Searches only the first 12 overview entries; an ID not among them yields an empty path.
    /// </summary>
    private string ErmittleFb2MvpQsoProtokollJsonPfad(string protokollId)
    {
        return _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12)
            .FirstOrDefault(eintrag => string.Equals(eintrag.ProtokollId, protokollId, StringComparison.OrdinalIgnoreCase))
            ?.JsonPfad
               ?? string.Empty;
    }

    /// <summary>
    /// Same lookup as the JSON path, returning the HTML path or an empty string.
    /// </summary>
    private string ErmittleFb2MvpQsoProtokollHtmlPfad(string protokollId)
    {
        return _fb2MvpQsoProtokollSpeicher.LadeUebersicht(12)
            .FirstOrDefault(eintrag => string.Equals(eintrag.ProtokollId, protokollId, StringComparison.OrdinalIgnoreCase))
            ?.HtmlPfad
               ?? string.Empty;
    }

    /// <summary>
    /// Shows a preview of a saved protocol and then refreshes its check and scenario results with
    /// diagnose false, so browsing history adds no diagnostic entries. If loading returns null,
    /// preview and status show the same message and no checks run.
    /// </summary>
    private void LadeFb2MvpFeldtestAbnahmeProtokollVorschau(string jsonPfad)
    {
        var protokoll = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeProtokoll(jsonPfad);
        if (protokoll is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollVorschau = "Abnahme-Protokoll konnte nicht geladen werden.";
            Fb2MvpFeldtestAbnahmeProtokollStatus = Fb2MvpFeldtestAbnahmeProtokollVorschau;
            return;
        }

        var text = new StringBuilder();
        text.AppendLine($"{protokoll.ProtokollId} · {protokoll.Status} · Ampel {protokoll.Ampel} · CRC {protokoll.ProtokollPruefsumme:X4}");
        text.AppendLine($"{protokoll.Stationspaar} · {protokoll.FrequenzText} · {protokoll.ModusName} · Auftrag {protokoll.Auftragskennung} · Sequenz {protokoll.Sequenznummer}");
        text.AppendLine($"QSO-Protokoll: {protokoll.QsoProtokollId} · CRC {protokoll.QsoProtokollPruefsumme:X4}");
        text.AppendLine($"Sicherheit: produktiver TX {(protokoll.ProduktiverFb2TxGesperrt ? "gesperrt" : "offen")} · Automatik {(protokoll.AutomatikGesperrt ? "gesperrt" : "offen")}");
        text.AppendLine(protokoll.Kurzfassung);

        // The preview lists at most the first ten points.
        foreach (var punkt in protokoll.Punkte.Take(10))
        {
            text.AppendLine($"{punkt.Nummer} {punkt.Bereich}: {punkt.Status} · {punkt.Bewertung}");
        }

        Fb2MvpFeldtestAbnahmeProtokollVorschau = text.ToString();
        Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie: " + Path.GetFileName(jsonPfad) + " geladen.";
        AktualisiereFb2MvpFeldtestAbnahmeProtokollPruefung(jsonPfad, diagnose: false);
        AktualisiereFb2MvpFeldtestAbnahmeProtokollPrueffaelle(jsonPfad, diagnose: false);
    }

    /// <summary>
    /// Dry-run check of a send job for the selected FB2 lab mode: it builds the text sending off
    /// the UI thread, evaluates the preconditions and passes the result, sending, mode definition
    /// and sequence number to UebernehmeFb2MvpSendeauftrag. Any exception resets the whole send-job
    /// state to red.
    /// </summary>
    [RelayCommand]
    private async Task PruefeFb2MvpSendeauftrag()
    {
        var modus = ErmittleAusgewaehltenFb2LaborModus();
        var definition = Fb2ModusKatalog.Hole(modus);
        // The next sequence number is clamped before the cast, so 65535 + 1 stays 65535 instead of
        // wrapping.
        var sequenznummer = (ushort)Math.Clamp(_sequenz + 1, 0, ushort.MaxValue);
        // A blank send text is replaced by a generated dry-run text; otherwise it is trimmed.
        var text = string.IsNullOrWhiteSpace(SendeText)
            ? $"FB2-MVP-Trockenauftrag {definition.Kurzname}: {EigenesRufzeichen} prüft {definition.AnzeigeName} ohne TX."
            : SendeText.Trim();

        try
        {
            Fb2MvpSendeauftragStatus = "FB2-MVP-Sendeauftrag prüft trocken: " + definition.AnzeigeName + ".";
            // Frame and sample generation runs on the thread pool so the UI stays responsive while
            // awaiting.
            var sendung = await Task.Run(() => _fb2LaborUebertragung.ErzeugeTextSendung(
                EigenesRufzeichen,
                LeitstationRufzeichen,
                text,
                modus,
                sequenznummer,
                48000));
            // Combines the current UI switches and audio selection with the generated sending's
            // byte, sample and duration figures into one precondition record.
            var ergebnis = Fb2MvpSendeauftragPruefung.Bewerte(new Fb2MvpSendeauftragVoraussetzungen(
                ErmittleFb2Betriebsprofil(),
                modus,
                UnterstuetzteFb2AudioModi.Contains(modus),
                AusgewaehlterAudioAusgang is not null,
                KanalFreiPruefungAktiv,
                Fb1HorchfensterAktiv,
                PttAktiv,
                SendemotorEchtePttFreigegeben,
                Fb2TestaudioFreigegeben,
                sendung.NutzdatenBytes,
                sendung.SampleAnzahl,
                sendung.DauerSekunden));

            UebernehmeFb2MvpSendeauftrag(ergebnis, sendung, definition, sequenznummer);
        }
        catch (Exception ex)
        {
            // Every exception type is caught here; the texts, the cached JSON path, the ready and
            // WAV flags and both point lists are all reset.
            Fb2MvpSendeauftragStatus = "FB2-MVP-Sendeauftrag gesperrt: " + ex.Message;
            Fb2MvpSendeauftragDetails = "Rahmen oder Samples konnten nicht trocken vorbereitet werden.";
            Fb2MvpSendeauftragRahmen = "Rahmen: -";
            Fb2MvpSendeauftragArtefaktStatus = "FB2-MVP-Sendeauftrag-Artefakt: nicht geschrieben.";
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: kein prüfbares Artefakt vorhanden.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Rot, Trockenauftrag gesperrt.";
            _letzterFb2MvpSendeauftragJsonPfad = string.Empty;
            _fb2MvpLetzterSendeauftragBereit = false;
            _fb2MvpLetztesSendeauftragArtefaktGespeichert = false;
            _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
            _fb2MvpLetzteSendeauftragWavRxPasst = false;
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
            Fb2MvpSendeauftragPunkte.Clear();
            Fb2MvpSendeauftragWavRxPunkte.Clear();
            // The chain status is rebuilt only after the cached fields are cleared, so it is
            // derived from the reset state.
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
            PaketStatus = Fb2MvpSendeauftragStatus;
            AktualisiereFb2LaborUebersicht(
                "MVP-Auftrag",
                modus,
                sequenznummer,
                null,
                null,
                Fb2MvpSendeauftragStatus,
                "Modus, Profil und Nutztext prüfen.");
            FuegeDiagnoseHinzu("FB2-MVP-Auftrag", "Sperre", Fb2MvpSendeauftragStatus);
        }
    }

    /// <summary>
    /// Checks the WAV round trip of the last saved send-job artifact. Without a path it blocks with
    /// 0 deviations; a handled failure blocks with 1 deviation, and other exception types
    /// propagate.
    /// </summary>
    [RelayCommand]
    private async Task PruefeFb2MvpSendeauftragArtefakt()
    {
        var jsonPfad = ErmittleLetztenFb2MvpSendeauftragJsonPfad();
        if (string.IsNullOrWhiteSpace(jsonPfad))
        {
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX: kein gespeichertes Sendeauftrag-Artefakt gefunden.";
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Rot, zuerst FB2-Auftrag prüfen.";
            Fb2MvpSendeauftragWavRxPunkte.Clear();
            _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
            _fb2MvpLetzteSendeauftragWavRxPasst = false;
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 0;
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
            FuegeDiagnoseHinzu("FB2-MVP-WAV-RX", "Sperre", Fb2MvpSendeauftragWavRxStatus);
            return;
        }

        try
        {
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX prüft lokal: " + Path.GetFileName(jsonPfad) + ".";
            // The file-based round-trip check runs on the thread pool and the result is applied
            // back through UebernehmeFb2MvpSendeauftragWavRxBilanz.
            var bilanz = await Task.Run(() => _fb2MvpSendeauftragSpeicher.PruefeWavRuecklauf(jsonPfad, _fb2LaborUebertragung));
            UebernehmeFb2MvpSendeauftragWavRxBilanz(bilanz);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            Fb2MvpSendeauftragWavRxStatus = "FB2-MVP-WAV-RX gesperrt: " + ex.Message;
            Fb2MvpSendeauftragAmpelStatus = "FB2-MVP-Kette: Ampel Rot, Rückprüfung fehlgeschlagen.";
            Fb2MvpSendeauftragWavRxPunkte.Clear();
            _fb2MvpLetzteSendeauftragWavRxGeprueft = false;
            _fb2MvpLetzteSendeauftragWavRxPasst = false;
            // A failed check counts as one deviation, unlike the missing-artifact case, which
            // leaves the count at 0.
            _fb2MvpLetzteSendeauftragWavRxAbweichungen = 1;
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
            FuegeDiagnoseHinzu("FB2-MVP-WAV-RX", "Sperre", Fb2MvpSendeauftragWavRxStatus);
        }
    }

}
