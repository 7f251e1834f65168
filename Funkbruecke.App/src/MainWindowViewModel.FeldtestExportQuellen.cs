/*
 * Builds the field-test export overview for the main window view model from many per-area sources.
 * Each source is a FunkbrueckeFeldtestExportQuelle holding a title, a status, a short text, a
 * detail and a next action. ErzeugeFeldtestExportUebersicht resolves the mesh target, links and
 * route once. It then collects a fixed list of sources, appends the flag-controlled optional
 * blocks, adds four trailing sources and hands the whole list to
 * FunkbrueckeFeldtestExport.ErzeugeUebersicht. The helpers below derive "OK", "Warnung" or
 * "Sperre" from view model properties, stores and counts. The two archive helpers turn read
 * exceptions into a "Sperre" source, so the rest of the export is still built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Only betaStartentscheidungEinschliessen must be passed; every other flag defaults to true,
    /// so a call with one argument gets the full export. Sources are appended in the order written
    /// here. Any optional block therefore sits between the fixed list and the four trailing
    /// sources, and a new source has to be placed with that order in mind.
    /// testmodusStartfreigabeKoppeln does not add or drop a source; it is passed into the test-mode
    /// source, which stays in the fixed list either way.
    /// </summary>
    private FunkbrueckeFeldtestExportUebersicht ErzeugeFeldtestExportUebersicht(
        bool betaStartentscheidungEinschliessen,
        bool testleiterStartprotokollEinschliessen = true,
        bool feldversuchsStartfreigabeEinschliessen = true,
        bool testmodusStartfreigabeKoppeln = true,
        bool naechsterFunkarbeitspunktEinschliessen = true,
        bool feldversuchsAblaufEinschliessen = true,
        bool v090StartkandidatEinschliessen = true)
    {
        // Local time is used only as the timestamp handed to the overview. The link and route
        // calculations below take their time from DateTimeOffset.UtcNow instead.
        var jetzt = DateTimeOffset.Now;
        // A null, empty or whitespace-only MeshZielRufzeichen falls back to LeitstationRufzeichen,
        // which is used as it stands. Any other value is trimmed and upper-cased, so " dl1abc "
        // becomes "DL1ABC". The resolved target is used for the route, shown in the mesh source
        // and passed to the overview.
        var ziel = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? LeitstationRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();
        // The links are built once and reused for the route calculation and for the mesh source,
        // so the link count shown in the mesh detail is the same list the route was computed from.
        var links = ErzeugeMeshLinks(DateTimeOffset.UtcNow);
        // The route can come back null. ErzeugeMeshExportQuelle takes a MeshRoute? and reports a
        // null route as "Warnung" with MeshAktuelleRoute as the short text.
        var route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            ziel,
            links,
            DateTimeOffset.UtcNow);
        // These sources are included in every export, whatever the flags say.
        var quellen = new List<FunkbrueckeFeldtestExportQuelle>
        {
            ErzeugeAbnahmeExportQuelle(),
            ErzeugeArchivExportQuelle(),
            ErzeugeFeldtestArchivExportQuelle(),
            ErzeugeMeshExportQuelle(ziel, links, route),
            ErzeugeProtokollExportQuelle(),
            ErzeugeSendeTrockenlaufExportQuelle(),
            ErzeugeProtokollEinfrierstandExportQuelle(),
            ErzeugeFeldtestoffenVorpruefungExportQuelle(),
            ErzeugeFeldtestGrenzenExportQuelle(),
            ErzeugeFeldtestKurzstartExportQuelle(),
            ErzeugeMehrstationsExportQuelle(),
            ErzeugeBetaFunkdatenExportQuelle(),
            ErzeugeBetaExportQuelle(),
            ErzeugeBetaNachweisPaketExportQuelle(),
            ErzeugeBetaStartcheckExportQuelle(),
            ErzeugeBetaTechnischeStartfreigabeExportQuelle(),
            ErzeugeBetaTechnikVorstartProbelaufExportQuelle(),
            ErzeugeBetaWiederaufnahmeExportQuelle(),
            ErzeugeBetaStartpaketExportQuelle(),
            ErzeugeBetaFeldteamExportQuelle(),
            ErzeugeBetaReleasecheckExportQuelle(),
            ErzeugeBetaSperrenAufloesungExportQuelle(),
            ErzeugeBetaTestmodusExportQuelle(testmodusStartfreigabeKoppeln),
            ErzeugeBetaFeldversuchDurchlaufExportQuelle(),
            ErzeugeBetaV090OrganisationscheckExportQuelle(),
            ErzeugeBetaStartmappeExportQuelle(),
            ErzeugeBetaStartmappenGegenpruefungExportQuelle()
        };
        // Each flag below appends its sources only when it is true. A false flag leaves that entry
        // out of the list completely; no placeholder source is added.
        if (betaStartentscheidungEinschliessen)
        {
            quellen.Add(ErzeugeBetaStartentscheidungExportQuelle());
        }

        if (testleiterStartprotokollEinschliessen)
        {
            quellen.Add(ErzeugeBetaStartprotokollExportQuelle());
        }

        if (feldversuchsStartfreigabeEinschliessen)
        {
            quellen.Add(ErzeugeBetaFeldversuchsStartfreigabeExportQuelle());
        }

        if (naechsterFunkarbeitspunktEinschliessen)
        {
            quellen.Add(ErzeugeBetaNaechsterFunkarbeitspunktExportQuelle());
        }

        if (feldversuchsAblaufEinschliessen)
        {
            quellen.Add(ErzeugeBetaFeldversuchsAblaufExportQuelle());
        }

        // This single flag controls the largest block. Every source from here to the end of the
        // block is included or left out together, in the order listed.
        if (v090StartkandidatEinschliessen)
        {
            quellen.Add(ErzeugeBetaV090StartkandidatExportQuelle());
            quellen.Add(ErzeugeBetaPraxisstartExportQuelle());
            quellen.Add(ErzeugeBetaPraxisstartProtokollExportQuelle());
            quellen.Add(ErzeugeFb2DirektPraxisstatusExportQuelle());
            quellen.Add(ErzeugeBetaEchterVersuchExportQuelle());
            quellen.Add(ErzeugeBetaNachversuchExportQuelle());
            quellen.Add(ErzeugeBetaVersuchslaufkarteExportQuelle());
            quellen.Add(ErzeugeBetaVersuchslaufkarteFolgebelegeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegStartreihenfolgeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegDurchfuehrungsplanExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufBegleitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufErfassungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufNachversuchExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegNachversuchRuecklaufExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MessvorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MessruecklaufExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2LaborampelExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2FeldlaufStartpruefungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2StartprotokollKopplungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpStartentscheidungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpAudioPttPruefungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpAudioAusgabepfadExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpTestaudioVorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpAudioLoopbackExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpSamplepufferExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpRxLaborereignisExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpArtefaktbelegExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpArtefaktSpeicherExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpArtefaktPruefungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpTestlaufFuehrungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpLauffaehigkeitsplanExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpEinzeltestFreigabeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpAudioTestausgabeVorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpLokaleAudioausgabeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpGeraeteLoopbackErfassungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpRxErkennungLoopbackExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpLauffaehigkeitsampelExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpTestlaufDiagnoseExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpAudioeingangErfassungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpCaptureRxKopplungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpLoopbackArtefaktExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpGefuehrterTestlaufExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpGeraetepruefungVorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpFunknaeheVorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpCaptureMesslaufExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpCaptureWavSpeicherungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpCaptureWavRxAuswertungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpCaptureSollIstVergleichExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpFt991aGeraetecheckExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpGeraeteTrockenlaufExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpFunknaeheEntscheidungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpZweiStationenTestvorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftragExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpFeldtestStartRollencheckExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpZweiStationenPassiveTestTxBeobachtungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFb2MvpRundlaufAuftragsbindungExportQuelle());
            quellen.Add(ErzeugeFb2MvpTrockenlaufProtokollHistorieExportQuelle());
            quellen.Add(ErzeugeFb2MvpQsoProtokollHistorieExportQuelle());
            quellen.Add(ErzeugeFb2MvpFeldtestAbnahmeExportQuelle());
            quellen.Add(ErzeugeFb2MvpFeldtestAbnahmeProtokollHistorieExportQuelle());
            quellen.Add(ErzeugeFb2MvpFeldtestAbnahmeProtokollPrueffaelleExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufAbhakplanExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufNachweisVorbereitungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufNachweisAbgleichExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufStartauftragExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufHorchfensterbelegExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufSendebelegExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufNachlaufbelegExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufAbschlussentscheidungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufAbschlussNacharbeitExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufAbschlussprotokollExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufPraxisprotokollExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveBedienmaskeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveErfassungsbogenExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveRueckfuehrungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveUebernahmeExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveSpeicherpruefungExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveAbschlussabgleichExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveNachversuchauftragExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteExportQuelle());
            quellen.Add(ErzeugeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufPaketExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufChecklisteExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufProtokollExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufNachweisabgleichExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufAbgabeauftragExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufRueckmeldeauftragExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufErfassungsbogenExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufErfassungspruefungExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufUebernahmehilfeExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufUebernahmepruefungExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufUebernahmeauftragExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufUebernahmerueckmeldungExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgefreigabeExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufStartauftragExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufHorchfensterbelegExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufSendefreigabeExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufSendebelegExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufNachlaufbelegExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungExportQuelle());
            quellen.Add(ErzeugeBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitExportQuelle());
        }

        // These four sources are appended last in every case, after whatever optional blocks were
        // added.
        quellen.AddRange(new[]
        {
            ErzeugeBetaStartstatusExportQuelle(),
            ErzeugeBetaOffeneFeldtestdatenExportQuelle(),
            ErzeugeBetaExportpaketPruefungExportQuelle(),
            ErzeugeBetaProbelaufExportQuelle()
        });

        // The overview gets the local timestamp, the software version, the own call sign, the
        // resolved target, the frequency and mode display texts, and the collected sources in
        // insertion order.
        return FunkbrueckeFeldtestExport.ErzeugeUebersicht(jetzt, ErmittleSoftwareVersion(), EigenesRufzeichen, ziel, FrequenzAnzeige, BetriebsartAnzeige, quellen);
    }
    /// <summary>
    /// The status is "Warnung" when LetztesAbnahmeProtokoll starts with "noch kein"
    /// (case-insensitive), otherwise "OK". For example, "Noch kein Protokoll gespeichert" gives
    /// "Warnung", and the action then asks for the start to be checked and a protocol saved.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeAbnahmeExportQuelle()
    {
        var status = LetztesAbnahmeProtokoll.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase)
            ? "Warnung"
            : "OK";
        var aktion = status == "OK"
            ? "Abnahmeprotokoll zusammen mit Archiv und Feldnotizen ablegen."
            : "Betriebsstart prüfen und ein Abnahmeprotokoll speichern.";
        // The arguments are passed in the same order as in every source here: title, status, short
        // text, detail, next action.
        return new FunkbrueckeFeldtestExportQuelle("Abnahme", status, LetztesAbnahmeProtokoll, StationsAbnahmeMeldung, aktion);
    }

    /// <summary>
    /// "OK" needs both conditions: at least one FB1 archive entry, and a LetzterArchivExport text
    /// that does not start with "noch kein". Five entries with "noch kein Export" give "Warnung",
    /// and so do zero entries with a real export text.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeArchivExportQuelle()
    {
        // A throw while counting or reading the archive does not abort the export. It becomes a
        // "Sperre" source whose detail carries the exception message.
        try
        {
            var eintraege = _fb1ArchivSpeicher.Zaehle();
            var status = eintraege > 0 && !LetzterArchivExport.StartsWith("noch kein", StringComparison.OrdinalIgnoreCase)
                ? "OK"
                : "Warnung";
            var aktion = status == "OK"
                ? "Archivexport mit der Feldtest-Übersicht ablegen."
                : "FB1-Meldungsarchiv nach dem Test exportieren.";
            return new FunkbrueckeFeldtestExportQuelle("Archiv", status, LetzterArchivExport, $"{eintraege} FB1-Archiveintrag/Archiveinträge verfügbar. {MeldungsarchivStatus}", aktion);
        }
        catch (Exception ex)
        {
            return new FunkbrueckeFeldtestExportQuelle("Archiv", "Sperre", "Archiv nicht lesbar", ex.Message, "Archivspeicher prüfen und Export erneut versuchen.");
        }
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeFeldtestArchivExportQuelle()
    {
        try
        {
            // At most 30 entries are loaded, using the current archive filter and sort order. Any
            // counts below therefore refer to that filtered, capped selection, not to the whole
            // archive.
            var archiv = _feldtestBerichtEntwurfSpeicher.LadeArchiv(FeldtestArchivFilter, FeldtestArchivSortierung, maximaleAnzahl: 30);
            // Only an empty result leads to "Warnung". Entries whose status is "Warnung/Sperre"
            // show up in the detail counts but do not change this status.
            var status = archiv.Eintraege.Count == 0 ? "Warnung" : "OK";
            // These counts use exact, case-sensitive string equality on the entry status, unlike
            // the case-insensitive checks used for the limits and short start steps.
            var sperren = archiv.Eintraege.Count(eintrag => eintrag.Status == "Warnung/Sperre");
            var freigaben = archiv.Eintraege.Count(eintrag => eintrag.Status == "Freigabe/OK");
            var detail = $"{LetzterFeldtestArchivExport} · Filter {archiv.Filter} · Sortierung {archiv.Sortierung} · Warnung/Sperre {sperren} · Freigabe/OK {freigaben}";
            var aktion = status == "OK"
                ? "Feldtest-Archiv exportieren und als Berichtanlage mitführen."
                : "Feldtestbericht-Entwurf speichern oder Zeitachse übernehmen.";
            return new FunkbrueckeFeldtestExportQuelle(
                "Feldtest-Archiv",
                status,
                status == "OK" ? $"{archiv.Eintraege.Count} Feldtest-Ereignisse für Bericht und Nacharbeit verfügbar." : "Noch keine Feldtest-Ereignisse im Archiv verfügbar.",
                detail,
                aktion);
        }
        catch (Exception ex)
        {
            // As with the FB1 archive, a read failure turns into a "Sperre" source carrying the
            // exception message instead of propagating.
            return new FunkbrueckeFeldtestExportQuelle("Feldtest-Archiv", "Sperre", "Feldtest-Archiv nicht lesbar", ex.Message, "Feldtest-Archiv aktualisieren und Export erneut versuchen.");
        }
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeMeshExportQuelle(string ziel, IReadOnlyList<MeshLink> links, MeshRoute? route)
    {
        // The learned neighbours are counted against the current UTC time, which is taken
        // separately from the time used for the links and the route.
        var nachbarn = ZaehleFrischeGelernteMeshNachbarn(DateTimeOffset.UtcNow);
        var status = route == null ? "Warnung" : "OK";
        // With a route, the short text is the formatted path followed by the next hop. Without
        // one, the stored MeshAktuelleRoute text is shown instead.
        var aktuelleRoute = route == null ? MeshAktuelleRoute : FormatierePfad(route.Pfad) + " · nächster Hop " + route.NaechsterHop;
        var aktion = route == null
            ? "Zielrufzeichen, Nachbarbaken und Erreichbarkeiten prüfen."
            : "Mesh-Weiterleitung mit kleiner Nutzlast absichern.";
        return new FunkbrueckeFeldtestExportQuelle(
            "Mesh",
            status,
            aktuelleRoute,
            $"{links.Count} Link(s), {nachbarn} gelernte Nachbarstation(en), Ziel {ziel}. {MeshMehrstationsDiagnoseStatus} {Fb2LinkBakeMeshAnbindungStatus}",
            aktion);
    }

    /// <summary>
    /// This source always reports "OK". Its detail simply joins five protocol status texts with
    /// single spaces, so an empty status text leaves a double space in the detail.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeProtokollExportQuelle()
    {
        return new FunkbrueckeFeldtestExportQuelle(
            "Protokoll",
            "OK",
            ProtokollArbeitsfassungStatus,
            $"{ProtokollKompatibilitaetsStatus} {ProtokollFeldtestSpezifikationStatus} {ProtokollEinfrierStatus} {ProtokollEinfrierEntscheidungStatus} {ProtokollFeldtestoffenVorpruefungStatus}",
            "Produktive Tests auf FB1/Mesh beschränken und Laborpfade getrennt kennzeichnen.");
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeSendeTrockenlaufExportQuelle()
    {
        // The status, short text and next action come directly from the dry-run report. Only the
        // detail is built here.
        var trockenlauf = ErzeugeSendeTrockenlaufBericht();
        // Only the first six queue rows are listed, joined with " · ". Each row's order number is
        // padded to two digits, so row 3 with type T and target X reads "03 T->X: …". With no
        // rows, a fixed text says the queue is empty.
        var priorisierung = trockenlauf.Zeilen.Count == 0
            ? "Keine Warteschlangenaufträge vorhanden."
            : string.Join(" · ", trockenlauf.Zeilen.Take(6).Select(zeile => $"{zeile.Reihenfolge:00} {zeile.Typ}->{zeile.Ziel}: {zeile.Entscheidung}, {zeile.Kanalregel}"));
        return new FunkbrueckeFeldtestExportQuelle(
            "Paketwarteschlange-Trockenlauf",
            trockenlauf.Status,
            trockenlauf.Kurzfassung,
            SendeTrockenlaufStatus + " " + priorisierung,
            trockenlauf.NaechsteAktion);
    }

    /// <summary>
    /// All fields of the protocol freeze evidence are copied one to one into the export source.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeProtokollEinfrierstandExportQuelle()
    {
        var nachweis = ErzeugeProtokollEinfrierNachweis();
        return new FunkbrueckeFeldtestExportQuelle(
            "FB1-/Mesh-Einfrierstand",
            nachweis.Status,
            nachweis.Kurzfassung,
            nachweis.Detail,
            nachweis.NaechsteAktion);
    }

    /// <summary>
    /// The method is static because the evidence comes only from FunkbrueckeProtokollstand.Aktuell
    /// and reads no view model state.
    /// </summary>
    private static FunkbrueckeProtokollEinfrierNachweis ErzeugeProtokollEinfrierNachweis()
    {
        return FunkbrueckeProtokollstand.Aktuell.ErzeugeEinfrierNachweis();
    }

    /// <summary>
    /// Like the freeze-state source, this copies the pre-check's status, short text, detail and
    /// next action unchanged.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeFeldtestoffenVorpruefungExportQuelle()
    {
        var vorpruefung = ErzeugeFeldtestoffenVorpruefung();
        return new FunkbrueckeFeldtestExportQuelle(
            "Feldtestoffene Einfrierpunkte",
            vorpruefung.Status,
            vorpruefung.Kurzfassung,
            vorpruefung.Detail,
            vorpruefung.NaechsteAktion);
    }

    /// <summary>
    /// The pre-check is fed the current multi-station assessments, so its result follows the view
    /// model's multi-station state at the time of the call.
    /// </summary>
    private FunkbrueckeProtokollFeldtestoffenVorpruefung ErzeugeFeldtestoffenVorpruefung()
    {
        return FunkbrueckeProtokollstand.Aktuell.ErzeugeFeldtestoffenVorpruefung(
            ErzeugeMehrstationsBewertungen());
    }

    /// <summary>
    /// Any "Sperre" outranks any "Warnung"; both checks ignore case. One limit at Sperre and three
    /// at Warnung give "Sperre", while zero at Sperre and three at Warnung give "Warnung". An empty
    /// FeldtestGrenzen list gives "OK".
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeFeldtestGrenzenExportQuelle()
    {
        var sperren = FeldtestGrenzen.Count(grenze => grenze.Bewertung.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        var warnungen = FeldtestGrenzen.Count(grenze => grenze.Bewertung.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        // The status text shown is FeldtestGrenzenStatus. The counts computed here appear only in
        // the detail line and the choice of action.
        var status = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        var aktion = status == "OK"
            ? "Grenzwerte im Feldprotokoll notieren."
            : "Feldtestgrenzen vor der nächsten Aussendung anpassen.";
        return new FunkbrueckeFeldtestExportQuelle(
            "Feldtestgrenzen",
            status,
            FeldtestGrenzenStatus,
            $"{FeldtestGrenzen.Count} Grenzprüfung(en), {warnungen} Warnung(en), {sperren} Sperre(n).",
            aktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeFeldtestKurzstartExportQuelle()
    {
        // A step whose status is "offen" counts as a warning, the same as "Warnung". Comparisons
        // ignore case.
        var sperren = FeldtestKurzstartSchritte.Count(schritt => schritt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        var warnungen = FeldtestKurzstartSchritte.Count(schritt => schritt.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase) || schritt.Status.Equals("offen", StringComparison.OrdinalIgnoreCase));
        var status = sperren > 0 ? "Sperre" : warnungen > 0 ? "Warnung" : "OK";
        // The next action comes from the first step in list order whose status is Sperre, Warnung
        // or offen, whichever it is. So with steps [offen, Sperre], the status is "Sperre" but the
        // action is taken from the open step. When no step matches, including for an empty list, a
        // fixed completion text is used.
        var naechsteAktion = FeldtestKurzstartSchritte
            .FirstOrDefault(schritt => schritt.Status.Equals("Sperre", StringComparison.OrdinalIgnoreCase)
                || schritt.Status.Equals("Warnung", StringComparison.OrdinalIgnoreCase)
                || schritt.Status.Equals("offen", StringComparison.OrdinalIgnoreCase))?.NaechsteAktion
            ?? "Kurzstart ist vollständig genug für den nächsten Feldtest.";
        // The detail reports the step count and the combined warning/open count, so "offen" steps
        // are included in the warnings figure.
        return new FunkbrueckeFeldtestExportQuelle(
            "Kurzstart",
            status,
            FeldtestKurzstartStatus,
            $"{FeldtestKurzstartSchritte.Count} Kurzstartschritt(e), {warnungen} Warnung/offen, {sperren} Sperre(n).",
            naechsteAktion);
    }
}
