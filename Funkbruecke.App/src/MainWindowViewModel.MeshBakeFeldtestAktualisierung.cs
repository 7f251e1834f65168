/*
 * Builds the periodic mesh status payload and schedules automatic mesh beacons, deciding when only
 * routine beacons are due for automatic sending. It also turns the user's mesh settings into
 * clamped working values and refreshes the field-test views built from them. Those views are the
 * limit check, the quick-start steps, the multi-station test cases and the protocol pre-check.
 * Most refresh methods clear an observable collection and refill it from a fresh evaluation, then
 * write a status line. The export overview is never recomputed automatically; it is only marked
 * stale, and at most once per throttle interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Assembles one status payload from the current links. The sequence number is written back to
    /// the shared counter only after every part is built, so an exception partway leaves the
    /// counter unchanged. Values are clamped to fixed ranges (percent 0–100, latency 1–30000 ms,
    /// age 0–1800 s), and a blank mode becomes "2-FSK".
    /// </summary>
    private MeshStatusNutzlast ErzeugeMeshStatusNutzlast(DateTimeOffset jetzt)
    {
        var links = ErzeugeMeshLinks(jetzt);
        var sequenz = _meshStatusSequenz + 1;
        // Neighbours are only links starting at the own call sign, compared case-insensitively.
        // The best six are kept, ranked by signal quality and then by lower latency.
        var nachbarn = links
            .Where(link => link.VonRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(link => link.SignalQualitaetProzent)
            .ThenBy(link => link.LatenzMs)
            .Take(6)
            .Select(link => new MeshStatusNachbar(
                link.NachRufzeichen,
                Math.Clamp(link.SignalQualitaetProzent, 0, 100),
                Math.Clamp(link.LatenzMs, 1, 30000),
                Math.Clamp(link.PaketverlustProzent, 0, 100),
                Math.Clamp(link.VertrauenProzent, 0, 100),
                (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalSeconds, 0, 1800),
                string.IsNullOrWhiteSpace(link.Modus) ? "2-FSK" : link.Modus))
            .ToArray();
        // The own call sign is dropped from the reachability list. Up to eight targets are kept,
        // ranked by certainty, then fewer hops, then lower latency.
        var erreichbarkeiten = MeshRoutenRechner.ErzeugeErreichbarkeiten(EigenesRufzeichen, links, jetzt)
            .Where(erreichbarkeit => !erreichbarkeit.ZielRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(erreichbarkeit => erreichbarkeit.SicherheitProzent)
            .ThenBy(erreichbarkeit => erreichbarkeit.HopAnzahl)
            .ThenBy(erreichbarkeit => erreichbarkeit.LatenzMs)
            .Take(8)
            .Select(erreichbarkeit => new MeshStatusErreichbarkeitKurz(
                erreichbarkeit.ZielRufzeichen,
                erreichbarkeit.NaechsterHop,
                erreichbarkeit.HopAnzahl,
                erreichbarkeit.LatenzMs,
                erreichbarkeit.SicherheitProzent))
            .ToArray();
        var topologieZiele = Sendewarteschlange.Any(auftrag => IstSendeauftragFaellig(auftrag) && !IstAutomatischeMeshRoutineBake(auftrag))
            ? 2
            : 2;
        // The previous sequence value (sequenz - 1, equal to the stored counter) is handed to the
        // topology planner. Link ages older than the clamped maximum link age are passed as the
        // limit.
        var topologie = MeshTopologiePaketPlaner.WaehleFunkTopologieLinks(
                EigenesRufzeichen,
                links,
                jetzt,
                MeshLinkMaximalesAlter,
                topologieZiele,
                sequenz - 1)
            .Select(link => new MeshStatusTopologieLink(
                link.VonRufzeichen,
                link.NachRufzeichen,
                Math.Clamp(link.SignalQualitaetProzent, 0, 100),
                Math.Clamp(link.LatenzMs, 1, 30000),
                Math.Clamp(link.PaketverlustProzent, 0, 100),
                Math.Clamp(link.VertrauenProzent, 0, 100),
                (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalSeconds, 0, 1800),
                string.IsNullOrWhiteSpace(link.Modus) ? "2-FSK" : link.Modus))
            .ToArray();

        _meshStatusSequenz = sequenz;
        // The fixed 1800 here matches the 1800-second cap used for link ages above.
        return new MeshStatusNutzlast(
            EigenesRufzeichen,
            jetzt.ToUnixTimeSeconds(),
            1800,
            sequenz,
            nachbarn,
            erreichbarkeiten,
            ErzeugeEigenesMeshStationsProfil(jetzt),
            SoftwareVersion,
            topologie);
    }

    /// <summary>
    /// The next beacon time is the clamped interval (1–30 min) plus a random 20–99 seconds. For
    /// example, an interval of 10 and a draw of 45 give von + 10:45.
    /// </summary>
    private void SetzeNaechsteMeshBake(DateTimeOffset von)
    {
        var intervall = TimeSpan.FromMinutes(Math.Clamp(MeshBakeIntervallMinuten, 1, 30));
        var zufall = TimeSpan.FromSeconds(Random.Shared.Next(20, 100));
        _naechsteMeshBake = von + intervall + zufall;
        MeshBakeStatus = $"Nächste automatische Mesh-Bake ca. {_naechsteMeshBake.ToLocalTime():HH:mm:ss}; Intervall {MeshBakeIntervallMinuten} min plus Zufallsversatz.";
    }

    /// <summary>
    /// A routine beacon counts as queued only while its status text contains "bereit" or "freien
    /// Kanal", compared case-insensitively. Beacons in any other state do not block scheduling a
    /// new one.
    /// </summary>
    private bool HatMeshBakeInWarteschlange()
    {
        return Sendewarteschlange.Any(auftrag => IstAutomatischeMeshRoutineBake(auftrag)
            && (auftrag.Status.Contains("bereit", StringComparison.OrdinalIgnoreCase)
                || auftrag.Status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Returns true only when an audio output is selected, the send engine is idle and the retry
    /// time has passed. At least one job must be due, and every due job must be an automatic
    /// routine beacon.
    /// </summary>
    private bool KannAutomatischNurMeshSenden(DateTimeOffset jetzt)
    {
        if (AusgewaehlterAudioAusgang is null || _sendemotorLaeuftIntern || jetzt < _naechsterAutomatischerSendeversuch)
        {
            return false;
        }

        var faelligeEintraege = Sendewarteschlange
            .Where(IstSendeauftragFaellig)
            .ToArray();
        // A single due job of any other kind disables beacon-only automatic sending. An empty due
        // list does the same.
        if (faelligeEintraege.Length == 0 || faelligeEintraege.Any(auftrag => !IstAutomatischeMeshRoutineBake(auftrag)))
        {
            return false;
        }

        // A true result also pushes the next attempt 30 seconds out. A second call right after
        // returns false, so callers should act on the first true.
        _naechsterAutomatischerSendeversuch = jetzt + TimeSpan.FromSeconds(30);
        return true;
    }

    /// <summary>
    /// Matches the two beacon type names case-insensitively. Any other type string, including
    /// differently spelled variants, is not a beacon job here.
    /// </summary>
    private static bool IstMeshBakeAuftrag(SendeAuftrag auftrag)
    {
        return auftrag.Typ.Equals("Mesh-Bake", StringComparison.OrdinalIgnoreCase)
            || auftrag.Typ.Equals("FB2L-Bake", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether a job may be sent automatically is decided entirely by the routine-beacon rules for
    /// its type string.
    /// </summary>
    private static bool IstAutomatischeMeshRoutineBake(SendeAuftrag auftrag)
    {
        return MeshRoutineBakeRegeln.Bewerte(auftrag.Typ).DarfAutomatischSenden;
    }

    /// <summary>
    /// TTL in seconds from the clamped minutes. For example, 0 becomes 1 minute, or 60 s, and 2000
    /// becomes 1440 minutes, or 86400 s.
    /// </summary>
    private int MeshWeiterleitungGueltigSekunden => Math.Clamp(MeshTtlMinuten, 1, 1440) * 60;

    private int MeshMaximaleHopsAktuell => Math.Clamp(MeshMaximaleHops, 1, 6);

    /// <summary>
    /// Link age is clamped to 5–240 minutes. Links older than this are treated as outdated by the
    /// topology planner above.
    /// </summary>
    private TimeSpan MeshLinkMaximalesAlter => TimeSpan.FromMinutes(Math.Clamp(MeshLinkAlterMinuten, 5, 240));

    private TimeSpan MeshAusgangskorbWiederholIntervall => TimeSpan.FromMinutes(Math.Clamp(MeshAusgangskorbWiederholMinuten, 1, 60));

    private int MeshAusgangskorbMaximaleSendeversucheAktuell => Math.Clamp(MeshAusgangskorbMaximaleSendeversuche, 1, 10);

    /// <summary>
    /// The status text repeats the same clamp ranges as the working properties. A change to a range
    /// must be made in both places to keep the display honest.
    /// </summary>
    private void AktualisiereMeshParameterStatus()
    {
        MeshParameterStatus = $"Mesh-Parameter: TTL {Math.Clamp(MeshTtlMinuten, 1, 1440)} min, " +
                              $"{MeshMaximaleHopsAktuell} Hops, Merker {Math.Clamp(MeshDuplikatMerkerMinuten, 5, 240)} min, " +
                              $"Links {Math.Clamp(MeshLinkAlterMinuten, 5, 240)} min, Wiederholung {Math.Clamp(MeshAusgangskorbWiederholMinuten, 1, 60)} min, " +
                              $"{MeshAusgangskorbMaximaleSendeversucheAktuell} Versuch(e).";
        MeshDuplikatStatus = $"Mesh-Duplikatschutz bereit: Paket-IDs werden {Math.Clamp(MeshDuplikatMerkerMinuten, 5, 240)} Minuten gemerkt.";
        // Every parameter change also re-runs the field-test limit check.
        AktualisiereFeldtestGrenzen();
    }

    private void AktualisiereFeldtestGrenzen()
    {
        // The check receives exactly the clamped values the mesh uses, plus the normalized chunk
        // size. The limits therefore describe the effective settings, not the raw input.
        var pruefung = FunkbrueckeFeldtestGrenzen.PruefeParameter(
            DateiTransferCodec.NormalisiereChunkGroesse(DateiChunkGroesse),
            Math.Clamp(MeshTtlMinuten, 1, 1440),
            MeshMaximaleHopsAktuell,
            Math.Clamp(MeshDuplikatMerkerMinuten, 5, 240),
            Math.Clamp(MeshLinkAlterMinuten, 5, 240),
            Math.Clamp(MeshAusgangskorbWiederholMinuten, 1, 60),
            MeshAusgangskorbMaximaleSendeversucheAktuell);

        // The list is rebuilt from scratch, so rows from an earlier check never linger.
        FeldtestGrenzen.Clear();
        foreach (var grenze in pruefung.Grenzen)
        {
            FeldtestGrenzen.Add(new FeldtestGrenzeZeile(grenze));
        }

        FeldtestGrenzenStatus = $"{pruefung.Status}: {pruefung.Meldung} Nächster Schritt: {pruefung.NaechsteAktion}";
        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    /// <summary>
    /// Rebuilds the quick-start step rows from the plan and the current situation, then derives the
    /// headline from the same evaluations.
    /// </summary>
    private void AktualisiereFeldtestKurzstart()
    {
        var bewertungen = FunkbrueckeFeldtestKurzstart.BewerteSchritte(
            FeldtestKurzstartPlan,
            ErzeugeFeldtestKurzstartLage());

        FeldtestKurzstartSchritte.Clear();
        foreach (var bewertung in bewertungen)
        {
            FeldtestKurzstartSchritte.Add(new FeldtestKurzstartZeile(bewertung));
        }

        var statusmeldung = FunkbrueckeFeldtestKurzstart.ErzeugeStatusmeldung(bewertungen);
        // The step shown next is chosen by status priority: blocked first, then ready, then
        // warning, then open. Null means no step has any of these statuses.
        var naechsterSchritt = bewertungen.FirstOrDefault(bewertung => bewertung.Status == Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Sperre)
            ?? bewertungen.FirstOrDefault(bewertung => bewertung.Status == Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Bereit)
            ?? bewertungen.FirstOrDefault(bewertung => bewertung.Status == Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Warnung)
            ?? bewertungen.FirstOrDefault(bewertung => bewertung.Status == Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Offen);
        // Null means no step is blocked, ready, warning or open, and every step is reported as
        // finished. Step numbers are shown with two digits, for example 03.
        FeldtestKurzstartStatus = naechsterSchritt is null
            ? $"{statusmeldung} Alle Feldtest-Schritte sind abgeschlossen."
            : $"{statusmeldung} Nächster Schritt {naechsterSchritt.Schritt.Nummer:00}: {naechsterSchritt.NaechsteAktion}";
        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    /// <summary>
    /// Runs the quick-start refresh at most once every 8 seconds. The timestamp is set before the
    /// refresh, so calls at 0 s, 5 s and 9 s run, skip and run.
    /// </summary>
    private void AktualisiereFeldtestKurzstartGedrosselt()
    {
        var jetzt = DateTimeOffset.UtcNow;
        if (jetzt - _letzteFeldtestKurzstartNebenaktualisierung < TimeSpan.FromSeconds(8))
        {
            return;
        }

        _letzteFeldtestKurzstartNebenaktualisierung = jetzt;
        AktualisiereFeldtestKurzstart();
    }

    /// <summary>
    /// While startup reloading is active, only a notice is set and the timestamp is not touched, so
    /// the first change after startup is handled at once.
    /// </summary>
    private void AktualisiereFeldtestExportUebersichtGedrosselt()
    {
        if (_startNachladungLaeuft)
        {
            FeldtestExportStatus = "Feldtest-Exportübersicht wird aus Rücksicht auf den Schnellstart erst bei Bedarf berechnet.";
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        if (jetzt - _letzteFeldtestExportNebenaktualisierung < TimeSpan.FromSeconds(FeldtestExportNebenaktualisierungIntervallSekunden))
        {
            return;
        }

        // Even when the interval has passed, the overview is not recomputed. It is only marked
        // stale with a status text.
        _letzteFeldtestExportNebenaktualisierung = jetzt;
        MarkiereFeldtestExportUebersichtVeraltet("Feldtest-Exportübersicht: Änderung erkannt.");
    }

    /// <summary>
    /// The three Markiere methods only set a status text, leaving the user to trigger the heavy
    /// rebuild.
    /// </summary>
    private void MarkiereFeldtestExportUebersichtVeraltet(string grund)
    {
        FeldtestExportStatus = grund + " Die vollständige Übersicht wird aus Rücksicht auf die Bedienung nicht automatisch neu berechnet. Bei Bedarf „Aktualisieren“ wählen.";
    }

    private void MarkiereFeldtestBerichtVorlageVeraltet(string grund)
    {
        FeldtestBerichtStatus = grund + " Die Berichtvorlage wird aus Rücksicht auf die Bedienung erst bei Bedarf neu aufgebaut. Bei Bedarf „Vorlage prüfen“ wählen.";
    }

    private void MarkiereFeldtestBetaUebersichtVeraltet(string grund)
    {
        FeldtestBetaStatus = grund + " Die umfangreiche Beta-/Feldtestübersicht wird nicht automatisch neu aufgebaut. Bei Bedarf die Feldtest-Exportübersicht oder die betroffene Prüfung manuell aktualisieren.";
    }

    /// <summary>
    /// Rebuilding replaces all row objects, so the selection is remembered by case number first.
    /// Without a current selection, the first generated case number is used.
    /// </summary>
    private void AktualisiereMehrstationsTestfaelle()
    {
        var ausgewaehlteNummer = AusgewaehlterFeldtestMehrstationsFall?.FallNummer
            ?? FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfaelle().FirstOrDefault()?.Nummer;
        var bewertungen = ErzeugeMehrstationsBewertungen();
        FeldtestMehrstationsTestfaelle.Clear();
        foreach (var bewertung in bewertungen)
        {
            FeldtestMehrstationsTestfaelle.Add(new FeldtestMehrstationsFallZeile(bewertung));
        }

        // The remembered case is reselected after the rebuild. If that number is gone or null, the
        // first row is used, and with no rows the selection becomes null.
        AusgewaehlterFeldtestMehrstationsFall = FeldtestMehrstationsTestfaelle
            .FirstOrDefault(fall => fall.FallNummer == ausgewaehlteNummer)
            ?? FeldtestMehrstationsTestfaelle.FirstOrDefault();
        FeldtestMehrstationsStatus = FunkbrueckeFeldtestKurzstart.ErzeugeMehrstationsTestfallStatus(bewertungen);
        // The fresh evaluations are passed on so the pre-check does not compute them a second
        // time.
        AktualisiereProtokollFeldtestoffenVorpruefung(bewertungen);
    }

    private void AktualisiereProtokollFeldtestoffenVorpruefung(IReadOnlyList<FunkbrueckeMehrstationsFeldtestBewertung>? bewertungen = null)
    {
        // A null argument means the caller had no evaluations at hand, so they are computed here.
        bewertungen ??= ErzeugeMehrstationsBewertungen();
        var vorpruefung = FunkbrueckeProtokollstand.Aktuell.ErzeugeFeldtestoffenVorpruefung(bewertungen);
        ProtokollFeldtestoffenVorpruefungStatus = vorpruefung.Kurzfassung + " " + vorpruefung.NaechsteAktion;
        ProtokollFeldtestoffenVorpruefung.Clear();
        foreach (var pruefpunkt in vorpruefung.Pruefpunkte)
        {
            ProtokollFeldtestoffenVorpruefung.Add(new ProtokollFeldtestoffenVorpruefungZeile(pruefpunkt));
        }
    }

    /// <summary>
    /// Saving runs in a fixed order: require a selection, clean the inputs, then check the start
    /// release and the placeholders. Only then is the result stored and persisted, and the views
    /// are refreshed. Either failed check stops before storing, sets the status texts and writes a
    /// diagnostic entry.
    /// </summary>
    [RelayCommand]
    private void UebernehmeMehrstationsFeldtestErgebnis()
    {
        if (AusgewaehlterFeldtestMehrstationsFall is null)
        {
            FeldtestMehrstationsStatus = "Kein Mehrstations-Testfall ausgewählt.";
            return;
        }

        // Number and display label are captured now because the refresh further down replaces the
        // selected row object.
        var fallNummer = AusgewaehlterFeldtestMehrstationsFall.FallNummer;
        var fallDarstellung = AusgewaehlterFeldtestMehrstationsFall.Nummer;
        // Blank observation and evidence text are replaced by fixed defaults. The deviation text
        // is only trimmed, and null becomes empty.
        var beobachtung = BereinigeFeldtestText(
            FeldtestMehrstationsBeobachtung,
            "noch nicht durchgeführt");
        var nachweis = BereinigeFeldtestText(
            FeldtestMehrstationsNachweis,
            "noch kein Mehrstations-Nachweis gespeichert");
        var abweichung = FeldtestMehrstationsAbweichung?.Trim() ?? "";
        var ergebnis = new FunkbrueckeMehrstationsFeldtestErgebnis(
            fallNummer,
            beobachtung,
            nachweis,
            abweichung,
            FeldtestMehrstationsErfolgBestaetigt);
        // Without a confirmed start release, nothing is stored. The required-field check is still
        // updated so the form shows what is missing.
        var startfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe(null);
        if (!startfreigabe.StartFreigegeben)
        {
            AktualisiereMehrstationsPflichtfeldPruefung(AusgewaehlterFeldtestMehrstationsFall, ergebnis);
            var meldung = "Mehrstations-Ergebnis nicht gespeichert: " + startfreigabe.Kurzfassung + " " + startfreigabe.NaechsteAktion;
            FeldtestMehrstationsStatus = "Mehrstations-Testfälle: Feldversuchs-Startfreigabe vor der Ergebnisübernahme bestätigen.";
            FeldtestMehrstationsSpeicherStatus = meldung;
            FeldtestBetaNaechsterFunkarbeitspunktStatus = startfreigabe.Status + ": Ergebnisübernahme wartet auf bestätigte Startfreigabe.";
            FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = "Arbeitsanweisung: Testleiter-Startprotokoll vorlesen, Startfreigabe bestätigen und denselben Funkfall danach erneut übernehmen.";
            SetzeLeereFunkarbeitspunktUebernahmehilfe("Übernahmehilfe: Startfreigabe zuerst bestätigen; keine Ergebnisübernahme vor Startzeit.");
            AktualisiereFeldtestBetaFeldversuchsAblauf(startfreigabe, null, null);
            FuegeDiagnoseHinzu("Mehrstations-Testfall", "Startfreigabe", meldung);
            return;
        }

        // Placeholder text left in the result blocks saving. The affected field names are listed
        // for the user.
        var platzhalterpruefung = FunkbrueckeFeldtestKurzstart.PruefeMehrstationsPlatzhalter(ergebnis);
        if (platzhalterpruefung.Blockiert)
        {
            AktualisiereMehrstationsPflichtfeldPruefung(AusgewaehlterFeldtestMehrstationsFall, ergebnis);
            var meldung = "Mehrstations-Ergebnis nicht gespeichert: " + platzhalterpruefung.Kurzfassung + " " + platzhalterpruefung.NaechsteAktion;
            FeldtestMehrstationsStatus = "Mehrstations-Testfälle: Funkarbeitspunkt-Platzhalter vor dem Speichern ersetzen.";
            FeldtestMehrstationsSpeicherStatus = meldung;
            FeldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus = "Übernahmehilfe: Vorlage in " + string.Join(", ", platzhalterpruefung.Felder) + " erkannt; echte Funkwerte eintragen.";
            FuegeDiagnoseHinzu("Mehrstations-Testfall", "Platzhalter", meldung);
            return;
        }

        // Keyed by case number, so saving the same case again overwrites its earlier result.
        _mehrstationsFeldtestErgebnisse[AusgewaehlterFeldtestMehrstationsFall.FallNummer] = ergebnis;

        SpeichereMehrstationsFeldtestErgebnisseSicher("Mehrstations-Ergebnis für Fall " + AusgewaehlterFeldtestMehrstationsFall.Nummer + " gespeichert.");
        AktualisiereMehrstationsTestfaelle();
        AktualisiereMehrstationsPflichtfeldUebersicht(AusgewaehlterFeldtestMehrstationsFall);
        AktualisiereFeldtestExportUebersichtGedrosselt();
        FuehreFunkarbeitspunktNachSpeichernWeiter(fallNummer, fallDarstellung);
        FuegeDiagnoseHinzu("Mehrstations-Testfall", "Nachweis", FeldtestMehrstationsStatus);
    }

    /// <summary>
    /// Opens the rework entry chosen in the list. A null row only sets a status message.
    /// </summary>
    [RelayCommand]
    private void WaehleFunkspurNacharbeit(FeldtestBetaFunkspurNacharbeitZeile? nacharbeit)
    {
        if (nacharbeit is null)
        {
            FeldtestBetaFunkspurNacharbeitStatus = "Keine Funkspur-Nacharbeit ausgewählt.";
            return;
        }

        OeffneMehrstationsNacharbeit(nacharbeit);
    }

    /// <summary>
    /// Opens the multi-station case named by the last computed work point. That needs a stored work
    /// point that allows opening and carries a case number.
    /// </summary>
    [RelayCommand]
    private void OeffneNaechstenFunkarbeitspunkt()
    {
        var arbeitspunkt = _letzterFeldtestBetaNaechsterFunkarbeitspunkt;
        if (arbeitspunkt is null || !arbeitspunkt.KannMehrstationsfallOeffnen || arbeitspunkt.MehrstationsFallNummer is null)
        {
            FeldtestBetaNaechsterFunkarbeitspunktStatus = "Nächster Funkarbeitspunkt kann noch keinen Mehrstationsfall öffnen.";
            FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = "Arbeitsanweisung: Startfreigabe oder offenen Funkarbeitspunkt prüfen, bevor ein Mehrstationsfall geöffnet wird.";
            SetzeLeereFunkarbeitspunktUebernahmehilfe("Übernahmehilfe: kein Mehrstationsfall ausgewählt.");
            return;
        }

        // A false result means the case number is not among the current cases. The user is then
        // told to refresh the case list.
        if (!OeffneMehrstationsFall(arbeitspunkt.MehrstationsFallNummer.Value, out var fall))
        {
            FeldtestBetaNaechsterFunkarbeitspunktStatus = $"Nächster Funkarbeitspunkt konnte Fall {arbeitspunkt.MehrstationsFallNummer.Value:00} nicht öffnen.";
            FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = $"Arbeitsanweisung: Mehrstations-Testfälle aktualisieren und prüfen, ob Fall {arbeitspunkt.MehrstationsFallNummer.Value:00} vorhanden ist.";
            SetzeLeereFunkarbeitspunktUebernahmehilfe($"Übernahmehilfe: Fall {arbeitspunkt.MehrstationsFallNummer.Value:00} ist nicht verfügbar.");
            return;
        }

        // A true result from the open call guarantees the case is set.
        var betroffenerFall = fall!;
        var anweisung = ErzeugeFunkarbeitspunktOeffnungsanweisung(arbeitspunkt, betroffenerFall);
        FeldtestMehrstationsErfassungsStatus = $"Funkarbeitspunkt geöffnet: Fall {betroffenerFall.Nummer} {betroffenerFall.Name}. Pflichtnachweis: {arbeitspunkt.Pflichtnachweis}";
        // The hint is appended to the existing check status. Opening again appends another hint
        // instead of replacing the first.
        FeldtestMehrstationsPflichtfeldPruefungStatus = FeldtestMehrstationsPflichtfeldPruefungStatus + " Funkarbeitspunkt-Hinweis: " + arbeitspunkt.NaechsteAktion;
        FeldtestBetaNaechsterFunkarbeitspunktStatus = $"{arbeitspunkt.Status}: Fall {betroffenerFall.Nummer} {betroffenerFall.Name} ist zur Erfassung ausgewählt.";
        FeldtestBetaNaechsterFunkarbeitspunktDetail = $"{arbeitspunkt.Station} · {arbeitspunkt.Phase} · {arbeitspunkt.Quelle} · direkte Erfassung Fall {betroffenerFall.Nummer}";
        FeldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung = anweisung;
        AktualisiereFunkarbeitspunktUebernahmehilfe(betroffenerFall);
        AktualisiereFeldtestBetaFeldversuchsAblauf(null, null, null);
    }
}
