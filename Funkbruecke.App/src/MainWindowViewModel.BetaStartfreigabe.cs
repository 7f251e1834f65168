/*
 * Turns the view model's live state (rig, audio, FB1 channel check, listen window, TX locks,
 * frequency, mesh route and file transfers) into short status texts that begin with "OK:",
 * "Warnung:" or "Sperre:", and passes them to FunkbrueckeFeldtestBeta factory methods that build
 * checklists, evidence packages, start checks and the beta rehearsal. Status texts are classified
 * only by keyword search (IstFeldtestSperre, IstFeldtestWarnung) and combined by taking the
 * strictest one. Several builders take optional parts that were already computed and rebuild them
 * when null, so one caller can share a single snapshot. Time-dependent checks read
 * DateTimeOffset.UtcNow when called, so each result reflects the moment it was evaluated.
 */
using Funkbruecke.Core.Kern;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Chains the builders in a fixed order: situation tuple, technical release, pre-start
    /// rehearsal from that release, then start folder and open field-test data, a compact status
    /// from both, and finally the rehearsal. Each step consumes earlier results, so the order
    /// cannot be rearranged.
    /// </summary>
    private FunkbrueckeBetaProbelauf ErzeugeFeldtestBetaProbelauf()
    {
        var (eingang, funkdatenPruefung, nachweisPaket, startcheck, wiederaufnahmePruefung, testmodus, startpaket, feldteamCheckliste, releasecheck, feldversuchDurchlauf, v090Organisationscheck) = ErzeugeFeldtestBetaLage();
        // Computed once and handed to both the pre-start rehearsal and the start folder, so both
        // see the same CAT/PTT, audio, channel and TX snapshot rather than two evaluations taken
        // at different moments.
        var technischeStartfreigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        var technikVorstartProbelauf = ErzeugeFeldtestBetaTechnikVorstartProbelauf(technischeStartfreigabe);
        // ErzeugeFeldtestoffenVorpruefung is called here and again for the open data below; each
        // call is evaluated on its own.
        var startmappe = FunkbrueckeFeldtestBeta.ErzeugeStartmappe(
            startpaket,
            feldteamCheckliste,
            feldversuchDurchlauf,
            v090Organisationscheck,
            releasecheck,
            FeldtestBerichtStatus,
            ErzeugeBetaStartpaketExportpfade(),
            technischeStartfreigabe,
            technikVorstartProbelauf,
            ErzeugeProtokollEinfrierNachweis(),
            ErzeugeFeldtestoffenVorpruefung());
        var offeneFeldtestdaten = FunkbrueckeFeldtestBeta.ErzeugeOffeneFeldtestdaten(
            startpaket,
            feldteamCheckliste,
            funkdatenPruefung,
            releasecheck,
            testmodus,
            feldversuchDurchlauf,
            technikVorstartProbelauf,
            ErzeugeFeldtestoffenVorpruefung());
        // Needs both the start folder and the open field-test data, so it must run after both are
        // built.
        var startstatus = FunkbrueckeFeldtestBeta.ErzeugeKompaktenStartstatus(
            startmappe,
            feldversuchDurchlauf,
            v090Organisationscheck,
            releasecheck,
            offeneFeldtestdaten,
            technikVorstartProbelauf);

        return FunkbrueckeFeldtestBeta.ErzeugeBetaProbelauf(
            startmappe,
            startstatus,
            offeneFeldtestdaten,
            ErzeugeFeldtestBetaExportpaketPruefung(),
            testmodus);
    }

    /// <summary>
    /// Fills the field team's checklist from team-entered fields, each paired with an "offen" text,
    /// plus the frequency status and the open tasks; funkdatenPruefung is forwarded unchanged and
    /// may be null.
    /// </summary>
    private FunkbrueckeBetaFeldteamCheckliste ErzeugeFeldtestBetaFeldteamCheckliste(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaStartpaket startpaket,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung = null)
    {
        // A blank or whitespace-only mesh target falls back to the lead station's callsign;
        // otherwise the target is trimmed and upper-cased invariantly.
        var fernstelle = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? LeitstationRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();
        var stationBestaetigung = BereinigeFeldtestText(
            FeldteamTeilnehmerBestaetigung,
            $"Bestätigung offen: eigene Station {EigenesRufzeichen}, Ziel/Leitstation {fernstelle}, Berichtsstationen {FeldtestBerichtBeteiligteStationen}.");
        // Begins with the frequency status, so its "OK:" or "Sperre:" prefix stays visible to the
        // keyword classification; mode, profile and power are appended.
        var funkdatenStatusgruppe = ErzeugeFrequenzStartcheckStatus() + $" Betriebsart {BetriebsartAnzeige}, Profil {ProfilName}, Leistung {SendeleistungWatt} W.";
        var standort = BereinigeFeldtestText(FeldteamStandort, "Standort offen");
        var antenne = BereinigeFeldtestText(FeldteamAntenne, "Antenne offen");
        var betriebsfreigabe = BereinigeFeldtestText(FeldteamTestfreigabe, "Testfreigabe offen");
        var offeneAufgaben = ErzeugeFeldteamOffeneAufgaben(startpaket, testmodus);

        return FunkbrueckeFeldtestBeta.ErzeugeFeldteamCheckliste(
            eingang,
            startpaket,
            testmodus,
            stationBestaetigung,
            funkdatenStatusgruppe,
            standort,
            antenne,
            betriebsfreigabe,
            offeneAufgaben,
            funkdatenPruefung);
    }

    /// <summary>
    /// Lists the open start-package entries first, then the open test-mode steps, where open means
    /// a status that is not "OK" in any letter case. Only the first six are kept after
    /// concatenation, so start entries can crowd out test steps. For example, 4 open entries and 5
    /// open steps yield the 4 entries plus the first 2 steps. If nothing is open, the "all
    /// assigned" sentence is returned.
    /// </summary>
    private static string ErzeugeFeldteamOffeneAufgaben(
        FunkbrueckeBetaStartpaket startpaket,
        IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        var startaufgaben = startpaket.Eintraege
            .Where(eintrag => !eintrag.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(eintrag => $"{eintrag.Bereich}: {eintrag.NaechsteAktion}");
        var testaufgaben = testmodus
            .Where(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            .Select(schritt => $"{schritt.Phase}: {schritt.NaechsteAktion}");
        var aufgaben = startaufgaben.Concat(testaufgaben).Take(6).ToArray();
        return aufgaben.Length == 0
            ? "Alle Aufgaben verteilt und bestätigt."
            : string.Join(" · ", aufgaben);
    }

    /// <summary>
    /// Produces one item per step with a two-digit number (step 3 becomes "03"); an empty list
    /// gives an empty string.
    /// </summary>
    private static string ErzeugeBetaStartpaketZeitplan(IReadOnlyList<FunkbrueckeMehrstationsTestmodusSchritt> testmodus)
    {
        return string.Join(" · ", testmodus.Select(schritt =>
            $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Rolle}; {schritt.Funkziel}; Nachweis: {schritt.PaketNachweis}"));
    }

    private string ErzeugeBetaStartpaketExportpfade()
    {
        return $"Feldtest-Export: {LetzterFeldtestExport}; Startmappe: {LetzterFeldtestStartmappeExport}; Bericht: {LetzterFeldtestBericht}; Archiv: {LetzterArchivExport}; Abnahme: {LetztesAbnahmeProtokoll}.";
    }

    /// <summary>
    /// Collects the multi-station evaluations, the mesh restart check, the simulations and the
    /// file-mesh resume check into one input record. The record includes the count of evaluations
    /// with an overall "OK" status against the total.
    /// </summary>
    private FunkbrueckeFeldtestBetaEingang ErzeugeFeldtestBetaEingang()
    {
        var mehrstationsPruefung = ErzeugeMehrstationsBewertungen();
        var meshPruefung = ErzeugeMeshNeustartPruefung();
        var simulationen = FunkbrueckeFeldtestBeta.ErzeugeSimulationen();
        var protokollStatus = ProtokollEinfrierStatus;
        // Both sub-statuses return only "OK:" or "Sperre:" texts, so the strictest value here is
        // either OK or Sperre.
        var fokusStatus = StrengsterFeldtestStatus(new[]
        {
            ErzeugeKanalpruefungStartfreigabeStatus(),
            ErzeugeFb1HorchfensterStartfreigabeStatus()
        });
        var fokusMeldung = fokusStatus == "OK"
            ? "OK: Kanalprüfung, FB1-Horchfenster und Audioeingang sind aktiv; RX-Pegel ist nicht ausschlaggebend."
            : "Sperre: Kanalprüfung, FB1-Horchfenster oder Audioeingang ist nicht vollständig aktiv.";
        var dateiMeshWiederanlauf = ErzeugeMeshDateiWiederanlaufPruefung(null);
        // Formatted as "Status: Meldung Nächster Schritt: Aktion." so the status word leads the
        // text.
        var dateiMeshMeldung = $"{dateiMeshWiederanlauf.Status}: {dateiMeshWiederanlauf.Meldung} Nächster Schritt: {dateiMeshWiederanlauf.NaechsteAktion}.";
        return new FunkbrueckeFeldtestBetaEingang(
            protokollStatus,
            fokusMeldung,
            FeldtestKurzstartStatus,
            FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfallStatus(mehrstationsPruefung),
            FeldtestBerichtStatus,
            meshPruefung.Kurzfassung,
            mehrstationsPruefung.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase)),
            mehrstationsPruefung.Count,
            meshPruefung.Offen,
            meshPruefung.Faellig,
            meshPruefung.DoppeltePaketIds,
            dateiMeshMeldung,
            dateiMeshWiederanlauf.Dateien,
            dateiMeshWiederanlauf.ResumeBereit,
            dateiMeshWiederanlauf.NackOffen,
            dateiMeshWiederanlauf.FehlendeSendepuffer,
            dateiMeshWiederanlauf.FehlendeLokaleChunks,
            simulationen.Count);
    }

    /// <summary>
    /// If no multi-station result is held in memory, a placeholder sentence replaces the store's
    /// file path. A null eingang is rebuilt fresh.
    /// </summary>
    private FunkbrueckeBetaNachweisPaket ErzeugeFeldtestBetaNachweisPaket(
        FunkbrueckeFeldtestBetaEingang eingang = null,
        FunkbrueckeBetaFunkdatenPruefung funkdatenPruefung = null)
    {
        var mehrstationsPfad = _mehrstationsFeldtestErgebnisse.Count == 0
            ? "noch kein Mehrstations-Ergebnis gespeichert"
            : _feldtestMehrstationsErgebnisSpeicher.DateiPfad;
        return FunkbrueckeFeldtestBeta.ErzeugeNachweisPaket(
            eingang ?? ErzeugeFeldtestBetaEingang(),
            LetztesAbnahmeProtokoll,
            LetzterArchivExport,
            LetzterFeldtestExport,
            LetzterFeldtestBericht,
            mehrstationsPfad,
            ProtokollEinfrierStatus,
            funkdatenPruefung);
    }

    private FunkbrueckeBetaStartcheck ErzeugeFeldtestBetaStartcheck(
        FunkbrueckeFeldtestBetaEingang eingang,
        FunkbrueckeBetaNachweisPaket nachweisPaket,
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe = null)
    {
        // A null argument triggers a fresh evaluation of all five technical checks.
        technischeStartfreigabe ??= ErzeugeFeldtestBetaTechnischeStartfreigabe();

        return FunkbrueckeFeldtestBeta.ErzeugeStartcheck(
            eingang,
            ErzeugeFrequenzStartcheckStatus(),
            RigPruefungMeldung,
            AudioKalibrierungMeldung,
            ErzeugeRouteStartcheckStatus(),
            nachweisPaket.Kurzfassung,
            technischeStartfreigabe);
    }

    /// <summary>
    /// Passes the five technical statuses in a fixed order: CAT/PTT, audio/RX, channel check, FB1
    /// listen window and TX locks.
    /// </summary>
    private FunkbrueckeBetaTechnischeStartfreigabe ErzeugeFeldtestBetaTechnischeStartfreigabe()
    {
        return FunkbrueckeFeldtestBeta.ErzeugeTechnischeStartfreigabe(
            ErzeugeCatPttStartfreigabeStatus(),
            ErzeugeAudioRxStartfreigabeStatus(),
            ErzeugeKanalpruefungStartfreigabeStatus(),
            ErzeugeFb1HorchfensterStartfreigabeStatus(),
            ErzeugeTxSperrenStartfreigabeStatus());
    }

    private FunkbrueckeBetaTechnikVorstartProbelauf ErzeugeFeldtestBetaTechnikVorstartProbelauf(
        FunkbrueckeBetaTechnischeStartfreigabe technischeStartfreigabe = null)
    {
        return FunkbrueckeFeldtestBeta.ErzeugeTechnikVorstartProbelauf(
            technischeStartfreigabe ?? ErzeugeFeldtestBetaTechnischeStartfreigabe());
    }

    /// <summary>
    /// First throws InvalidOperationException if the rig check has no entry for "CAT" or "PTT". The
    /// stricter of the two short texts picks the message; on Sperre only the PTT recommendation is
    /// appended, and on Warnung both recommendations are appended.
    /// </summary>
    private string ErzeugeCatPttStartfreigabeStatus()
    {
        var pruefung = BewerteRigPruefung();
        var catEintrag = pruefung.Eintraege.First(eintrag => eintrag.Bereich.Equals("CAT", StringComparison.OrdinalIgnoreCase));
        var pttEintrag = pruefung.Eintraege.First(eintrag => eintrag.Bereich.Equals("PTT", StringComparison.OrdinalIgnoreCase));
        var status = StrengsterFeldtestStatus(new[]
        {
            RigBetriebsStatusKurztext(catEintrag.Status),
            RigBetriebsStatusKurztext(pttEintrag.Status)
        });

        return status switch
        {
            "OK" => $"OK: CAT/PTT geprüft; CAT {catEintrag.Wert}; PTT {pttEintrag.Wert}; PTT ist vor Start aus.",
            "Sperre" => $"Sperre: CAT/PTT blockiert; CAT {catEintrag.Wert}; PTT {pttEintrag.Wert}; {pttEintrag.Empfehlung}",
            _ => $"Warnung: CAT/PTT noch nicht vollständig grün; CAT {catEintrag.Wert}; PTT {pttEintrag.Wert}; {catEintrag.Empfehlung} {pttEintrag.Empfehlung}"
        };
    }

    private string ErzeugeAudioRxStartfreigabeStatus()
    {
        var ergebnis = BewerteAudioKalibrierung();
        var status = AudioKalibrierungStatusKurztext(ergebnis.Gesamtstatus);
        // Uses the recommendation of the first entry that is not Ok; if every entry is Ok,
        // FirstOrDefault yields null and the overall next action is used instead.
        var naechsterSchritt = ergebnis.Eintraege.FirstOrDefault(eintrag => eintrag.Status != AudioKalibrierungStatus.Ok)?.Empfehlung
            ?? ergebnis.NaechsteAktion;

        return status switch
        {
            "OK" => "OK: Audio/RX geprüft; Eingang aktiv, Ausgang gewählt, Live-RX und FB1-Demodulation verwendbar.",
            "Sperre" => $"Sperre: Audio/RX blockiert; {ergebnis.Meldung} {naechsterSchritt}",
            _ => $"Warnung: Audio/RX noch nicht vollständig grün; {ergebnis.Meldung} {naechsterSchritt}"
        };
    }

    /// <summary>
    /// Checks run in priority order: channel check disabled, PTT already keyed, then a foreign FB1
    /// frame. The first match wins. jetzt is taken once, so the lock check and the remaining time
    /// use the same instant.
    /// </summary>
    private string ErzeugeKanalpruefungStartfreigabeStatus()
    {
        var jetzt = DateTimeOffset.UtcNow;
        if (!KanalFreiPruefungAktiv)
        {
            return "Sperre: FB1-Kanalprüfung ist deaktiviert.";
        }

        if (PttAktiv)
        {
            return "Sperre: Kanalprüfung kann nicht starten, weil PTT bereits aktiv ist.";
        }

        if (IstFremderFb1RahmenAktuellSperrend(jetzt))
        {
            // Remaining lock time is rounded up to whole seconds with a minimum of 1; for example,
            // 2.3 s left is shown as 3 s.
            var restwartezeit = Math.Max(1, (int)Math.Ceiling((_fb1KanalGesperrtBis - jetzt).TotalSeconds));
            return $"Sperre: Fremder FB1-Rahmen von {_letztesFb1SignalAbsender} sperrt TX noch {restwartezeit} s.";
        }

        return "OK: FB1-Kanalprüfung aktiv; kein fremder FB1-Rahmen sperrt TX aktuell.";
    }

    /// <summary>
    /// Same order of checks as the channel check, except that an inactive audio input replaces the
    /// PTT check, because the window can only hear frames through audio.
    /// </summary>
    private string ErzeugeFb1HorchfensterStartfreigabeStatus()
    {
        var jetzt = DateTimeOffset.UtcNow;
        if (!Fb1HorchfensterAktiv)
        {
            return "Sperre: FB1-Horchfenster ist deaktiviert.";
        }

        if (!AudioEingangAktiv)
        {
            return "Sperre: FB1-Horchfenster kann ohne aktiven Audioeingang nicht prüfen.";
        }

        if (IstFremderFb1RahmenAktuellSperrend(jetzt))
        {
            var restwartezeit = Math.Max(1, (int)Math.Ceiling((_fb1KanalGesperrtBis - jetzt).TotalSeconds));
            return $"Sperre: FB1-Horchfenster hat fremden FB1-Rahmen von {_letztesFb1SignalAbsender} gehört; Restwartezeit {restwartezeit} s.";
        }

        return $"OK: FB1-Horchfenster aktiv; vor TX {Fb1HorchfensterSekunden} s auf gültige FB1-Rahmen hören, RX-Pegel wird ignoriert.";
    }

    /// <summary>
    /// Keyed PTT is reported first. The safety check runs before the PttSperreBeiWarnung test so
    /// its message is available for the warning text. With the lock disabled, the result is only a
    /// Warnung even when sending is unsafe. A watchdog limit of zero or below blocks.
    /// </summary>
    private string ErzeugeTxSperrenStartfreigabeStatus()
    {
        if (PttAktiv)
        {
            return "Sperre: PTT ist bereits aktiv; vor Start muss TX aus sein.";
        }

        var darfSenden = PruefeSendesicherheit(out var sicherheitsmeldung);
        if (!PttSperreBeiWarnung)
        {
            return $"Warnung: PTT-Sperre bei Warnung ist deaktiviert; aktuelle Sicherheitslage: {sicherheitsmeldung}.";
        }

        if (!darfSenden)
        {
            return $"Sperre: TX-Sperre greift wegen Sicherheitswarnung: {sicherheitsmeldung}.";
        }

        if (MaximaleSendezeitSekunden <= 0)
        {
            return "Sperre: TX-Watchdog hat kein gültiges Zeitlimit.";
        }

        return $"OK: TX-Sperren aktiv; PTT-Sperre bei Warnung, Profilgrenzen und Watchdog {MaximaleSendezeitSekunden} s sind verwendbar.";
    }

    /// <summary>
    /// Blocking requires both a lock time still in the future and a last sender other than the own
    /// callsign, compared case-insensitively; the station's own frames never block.
    /// </summary>
    private bool IstFremderFb1RahmenAktuellSperrend(DateTimeOffset jetzt)
    {
        return _fb1KanalGesperrtBis > jetzt
            && !_letztesFb1SignalAbsender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A frequency that is not released blocks; otherwise the text includes the profile power
    /// against the profile maximum.
    /// </summary>
    private string ErzeugeFrequenzStartcheckStatus()
    {
        var frequenzInfo = ErmittlePruefbareFrequenz();
        if (!frequenzInfo.Freigegeben)
        {
            return $"Sperre: {frequenzInfo.Text}.";
        }

        return $"OK: {frequenzInfo.Text}, Profilleistung {SendeleistungWatt} W von maximal {MaximaleProfilLeistungWatt} W.";
    }

    /// <summary>
    /// A route text beginning with "Keine Route" or "noch keine" becomes a warning; any other route
    /// text is reported as OK unchanged.
    /// </summary>
    private string ErzeugeRouteStartcheckStatus()
    {
        if (MeshAktuelleRoute.StartsWith("Keine Route", StringComparison.OrdinalIgnoreCase)
            || MeshAktuelleRoute.StartsWith("noch keine", StringComparison.OrdinalIgnoreCase))
        {
            return $"Warnung: {MeshAktuelleRoute}";
        }

        return $"OK: {MeshAktuelleRoute}";
    }

    /// <summary>
    /// Tallies blocks and warnings by keyword and counts the rest as OK; any block makes the
    /// overall status Sperre, otherwise any warning makes it Warnung. For example, "OK: a",
    /// "Warnung: b" and "Sperre: c" yield "Sperre: titel: 1/3 OK, 1 Warnung(en), 1 Sperre(n).".
    /// </summary>
    private static string FormatiereBetaListenStatus(string titel, IEnumerable<string> statuswerte)
    {
        var liste = statuswerte.ToArray();
        var sperren = liste.Count(IstFeldtestSperre);
        var warnungen = liste.Count(IstFeldtestWarnung);
        var ok = liste.Length - sperren - warnungen;
        var status = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        return $"{status}: {titel}: {ok}/{liste.Length} OK, {warnungen} Warnung(en), {sperren} Sperre(n).";
    }

    /// <summary>
    /// Any block wins over any warning; an empty input yields "OK". The returned words "Sperre" and
    /// "Warnung" classify as themselves, so results can be fed back in.
    /// </summary>
    private static string StrengsterFeldtestStatus(IEnumerable<string> statuswerte)
    {
        var liste = statuswerte.ToArray();
        if (liste.Any(IstFeldtestSperre))
        {
            return "Sperre";
        }

        return liste.Any(IstFeldtestWarnung) ? "Warnung" : "OK";
    }

    /// <summary>
    /// Only "Rot" and "Gelb" are recognised, case-insensitively; any other value, including unknown
    /// text, maps to OK.
    /// </summary>
    private static string ErmittleFeldtestStatusAusAmpel(string ampel)
    {
        if (ampel.Equals("Rot", StringComparison.OrdinalIgnoreCase))
        {
            return "Sperre";
        }

        return ampel.Equals("Gelb", StringComparison.OrdinalIgnoreCase) ? "Warnung" : "OK";
    }

    /// <summary>
    /// Matches the keywords anywhere in the text, case-insensitively, so "Fehler" or "gesperrt"
    /// inside a message body marks the whole status as a block.
    /// </summary>
    private static bool IstFeldtestSperre(string status)
    {
        return status.Contains("Sperre", StringComparison.OrdinalIgnoreCase)
            || status.Contains("Fehler", StringComparison.OrdinalIgnoreCase)
            || status.Contains("gesperrt", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A task is in focus if its status reads as a block or it comes from the
    /// Feldtestoffen-Vorprüfung source.
    /// </summary>
    private static bool IstFeldtestFokusAufgabe(FunkbrueckeBetaOffeneFeldtestAufgabe aufgabe)
    {
        return IstFeldtestSperre(aufgabe.Status)
            || aufgabe.Quelle.Equals("Feldtestoffen-Vorprüfung", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Zero counts are stripped first so summary phrases do not trigger a warning. The longer
    /// phrases are removed before their shorter prefixes, so "0 Warnung(en)" is removed whole
    /// instead of leaving "(en)" behind, and "0 offen oder auffällig" is removed before "0 offen".
    /// For example, "2/2 bestätigt, 0 offen" becomes "2/2 bestätigt, " and is not a warning.
    /// </summary>
    private static bool IstFeldtestWarnung(string status)
    {
        var bereinigt = status
            .Replace("0 Warnung(en)", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Warnungen", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 Warnung", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 offen oder auffällig", "", StringComparison.OrdinalIgnoreCase)
            .Replace("0 offen", "", StringComparison.OrdinalIgnoreCase);
        // "bereit" and "wartet" also count as warnings, so a ready-but-not-started state is not
        // shown as OK.
        return bereinigt.Contains("Warnung", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("offen", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("bereit", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("wartet", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("fehlt", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("noch kein", StringComparison.OrdinalIgnoreCase)
            || bereinigt.Contains("noch nicht", StringComparison.OrdinalIgnoreCase);
    }

    private MeshAusgangskorbNeustartPruefung ErzeugeMeshNeustartPruefung()
    {
        // Evaluates the outbox entries against the current UTC time, so due and open counts change
        // between calls.
        return MeshAusgangskorbNeustart.Pruefe(_meshAusgangskorbEintraege, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// Builds the quick-start situation from flags and counts. The profile counts as loaded only if
    /// its name is non-blank, the frequency is released and the power is within the profile
    /// maximum. A route counts only if one is found and at least one fresh neighbour exists.
    /// </summary>
    private FunkbrueckeFeldtestKurzstartLage ErzeugeFeldtestKurzstartLage()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var frequenzInfo = ErmittlePruefbareFrequenz();
        var profilGeladen = !string.IsNullOrWhiteSpace(ProfilName) && frequenzInfo.Freigegeben && SendeleistungWatt <= MaximaleProfilLeistungWatt;
        var gelernteNachbarzahl = ZaehleFrischeGelernteMeshNachbarn(jetzt);
        var zielrufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? LeitstationRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();
        var route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            zielrufzeichen,
            ErzeugeMeshLinks(jetzt),
            jetzt,
            6);
        // Counts outbox entries whose status is "zugestellt" in any letter case.
        var zugestellteQuittungen = _meshAusgangskorbEintraege.Count(eintrag =>
            eintrag.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase));
        var dateiArbeitsUebersichten = DateiMeshTransferCodec.ErzeugeArbeitsuebersichten(
            _meshDateiPakete.Values,
            _meshAusgangskorbEintraege);
        // A file counts as acknowledged only if it has at least one chunk and the delivered chunks
        // reach the chunk count.
        var dateiMeshQuittiert = dateiArbeitsUebersichten.Count(uebersicht =>
            uebersicht.ChunkAnzahl > 0
            && uebersicht.ZugestellteChunks >= uebersicht.ChunkAnzahl);
        // If there is no last incomplete result, the null-conditional comparison evaluates to
        // false, so only the overviews decide. Open NACK entries, or a next action that mentions
        // Resume or NACK, set the flag.
        var dateiMeshMuster = _letztesUnvollstaendigesDateiErgebnis?.FehlendeChunkIndizes.Count > 0
            || dateiArbeitsUebersichten.Any(uebersicht =>
                uebersicht.OffeneNackEintraege > 0
                || uebersicht.NaechsteAktion.Contains("Resume", StringComparison.OrdinalIgnoreCase)
                || uebersicht.NaechsteAktion.Contains("NACK", StringComparison.OrdinalIgnoreCase));
        // True as soon as either the acceptance protocol or the archive export text no longer
        // starts with "noch kein".
        var exportOderAbnahme = !LetztesAbnahmeProtokoll.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase)
            || !LetzterArchivExport.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase);
        return new FunkbrueckeFeldtestKurzstartLage(
            profilGeladen,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            AudioEingangAktiv,
            _fb1KanalGesperrtBis > jetzt && !_letztesFb1SignalAbsender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase),
            BetriebsstartStatusZuKurzstartStatus(_letzterBetriebsstartStatus),
            _arqSendefenster.Eintraege.Count(eintrag => eintrag.Status == ArqSendeStatus.Bestaetigt),
            gelernteNachbarzahl,
            route is not null && gelernteNachbarzahl > 0,
            zugestellteQuittungen,
            dateiMeshQuittiert,
            dateiMeshMuster,
            exportOderAbnahme);
    }

    /// <summary>
    /// Keeps links heard within MeshLinkMaximalesAlter. It takes the far end when the own station
    /// sent the link, or the sender otherwise, then drops the own callsign and counts distinct
    /// callsigns case-insensitively. With own station A, the links A→B, B→A and B→C each yield B,
    /// so the count is 1.
    /// </summary>
    private int ZaehleFrischeGelernteMeshNachbarn(DateTimeOffset jetzt)
    {
        return _meshGelernteLinks
            .Where(link => jetzt - link.ZuletztGehoert <= MeshLinkMaximalesAlter)
            .Select(link => link.VonRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase)
                ? link.NachRufzeichen
                : link.VonRufzeichen)
            .Where(rufzeichen => !rufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();
    }
}
