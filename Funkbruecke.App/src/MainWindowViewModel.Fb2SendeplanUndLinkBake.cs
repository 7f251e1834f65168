/*
 * Turns FB2 narrowband RX chain events and processing candidates into lab status text, and hands a
 * ready frame on to the FB2 RX processing once. It also derives per-neighbour link measurements
 * from mesh links, and a send plan and link beacon from measurements of that same type. It toggles
 * the FB2 mesh automation release, prepares FB1 mesh text transmissions, and injects a simulated
 * mesh status reception. Repeated RX events and candidates are filtered by remembering the last
 * processed checksum in two fields. Queue entries created by SendeMeshNachricht later appear as
 * "Mesh" text jobs in the send plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Erstellt für einen reinen FB2-Rundlauf einen offensichtlichen Laboreintrag, ohne Audio vorzutäuschen.
    /// </summary>
    private static string ErzeugeFb2AudioAufnahmePfad(Fb2SchmalbandRundlaufStatus rundlaufStatus)
    {
        var aufzeichnung = rundlaufStatus.RxTestAuswertung.Aufzeichnung;
        var quelle = aufzeichnung.Samples.Count > 0
            ? "eingangspuffer"
            : "metadaten";
        return $"{quelle}://fb2/sbr/seq{rundlaufStatus.Sequenznummer}/samples{aufzeichnung.SampleAnzahl}/crc{aufzeichnung.AufzeichnungPruefsumme:X4}";
    }

    /// <summary>
    /// Übernimmt ein geprüftes RX-Ereignis in den Laborstatus, ohne produktive Mesh- oder DK1-Pfade anzufassen.
    /// </summary>
    private void AktualisiereFb2SchmalbandRxLaborEreignis(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandRxKettenEreignis ereignis)
    {
        // Only one checksum is remembered, so an event identical to the immediately preceding one
        // is ignored, while an older event seen again after a different one is processed once
        // more.
        if (_letzteFb2SchmalbandRxKettenEreignisPruefsumme == (int)ereignis.EreignisPruefsumme)
            return;

        _letzteFb2SchmalbandRxKettenEreignisPruefsumme = ereignis.EreignisPruefsumme;
        // A lock is tested first, so an event that is both locked and ready for handover reports
        // quality 0; an event that is neither reports no quality at all.
        double? qualitaet = ereignis.IstSperre ? 0 : ereignis.IstUebergabeBereit ? 1 : null;
        // A shadow deviation takes precedence over a candidate comparison when choosing the test
        // stage label.
        string teststufe = ereignis.IstSchattenAbweichung
            ? "SB-R-RSH"
            : ereignis.IstKandidatenVergleichEreignis ? "SB-R-RXS" : "SB-R";
        AktualisiereFb2LaborUebersicht(
            "SB-R-RX",
            Fb2UebertragungsModus.ZweiFskRobust,
            ereignis.RxUebergabe.QuellPlan.Sequenznummer,
            qualitaet,
            default,
            ereignis.Status + ": " + ereignis.Meldung,
            ereignis.NaechsteAktion,
            profil.Kurzname,
            teststufe);
    }

    /// <summary>
    /// Beschreibt einen klar als solchen markierten RX-Verarbeitungskandidaten ohne Audio-RX-Übergabe.
    /// </summary>
    private void PruefeFb2SchmalbandRxPipelineKandidat(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandRxVerarbeitungsKandidat kandidat,
        Fb2SchmalbandRxKettenEreignis kettenEreignis)
    {
        // The checks run in this order: chain lock, candidate validity, then readiness with a
        // present frame. Each writes its own status and returns, so only a valid, ready candidate
        // with a frame and no chain lock reaches the handover below.
        if (kettenEreignis.IstSperre)
        {
            Fb2SchmalbandRxPipelineStatus =
                $"FB2-Schmalband-RX-Verarbeitung {profil.Kurzname}: gesperrt durch {kettenEreignis.Status}, CRC {kandidat.KandidatPruefsumme:X4}; {kettenEreignis.Meldung}";
            return;
        }

        if (!kandidat.IstGueltig)
        {
            Fb2SchmalbandRxPipelineStatus =
                $"FB2-Schmalband-RX-Verarbeitung {profil.Kurzname}: gesperrt, CRC {kandidat.KandidatPruefsumme:X4}; {kandidat.Meldung}";
            return;
        }

        if (!kandidat.IstBereit || kandidat.Rahmen is null)
        {
            Fb2SchmalbandRxPipelineStatus =
                $"FB2-Schmalband-RX-Verarbeitung {profil.Kurzname}: geprüft, kein FB2-Rahmen zur Übergabe, CRC {kandidat.KandidatPruefsumme:X4}; ohne echten Audio-RX.";
            return;
        }

        // The status is written before the duplicate check, so a repeated candidate still
        // refreshes the text but does not process its frame a second time.
        Fb2SchmalbandRxPipelineStatus =
            $"FB2-Schmalband-RX-Verarbeitung {profil.Kurzname}: FB2-Rahmen #{kandidat.Rahmen.Kopf.Sequenznummer} bereit, CRC {kandidat.KandidatPruefsumme:X4}; kontrollierte Laborübergabe.";

        if (_letzteFb2SchmalbandRxKandidatPruefsumme == (int)kandidat.KandidatPruefsumme)
            return;
        _letzteFb2SchmalbandRxKandidatPruefsumme = kandidat.KandidatPruefsumme;
        // The source label carries the profile short name, so frames from this lab path can be
        // told apart in the normal FB2 frame processing.
        VerarbeiteFb2Rahmen(kandidat.Rahmen, kandidat.RahmenText, "SB-R-RX-Labor " + profil.Kurzname);
        AktualisiereFb2LaborUebersicht(
            "SB-R-RX",
            kandidat.Rahmen.Kopf.Modus,
            kandidat.Rahmen.Kopf.Sequenznummer,
            1,
            default,
            "Kontrolliert aus " + kandidat.Quelle + " in die FB2-RX-Verarbeitung übernommen.",
            "SB-R bleibt Laborpfad; echter Audio-RX ist noch nicht aktiv.");
    }

    /// <summary>
    /// The plan is rebuilt from scratch on every call. Only the first eight queue entries with
    /// non-blank frame text are considered, in queue order, and the status line counts exactly
    /// those entries.
    /// </summary>
    private void AktualisiereFb2Sendeplan(
        IReadOnlyList<Fb2LinkModusMessung> messungen,
        Fb2MeshUebertragungsPlan plan,
        DateTimeOffset jetzt,
        Fb2Betriebsprofil betriebsprofil)
    {
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        Fb2Sendeplan.Clear();
        var textAuftraege = Sendewarteschlange
            .Where(auftrag => !string.IsNullOrWhiteSpace(auftrag.RahmenText))
            .Take(8)
            .ToArray();

        foreach (var auftrag in textAuftraege)
        {
            var modus = WaehleFb2ModusFuerAuftrag(auftrag, messungen, plan, jetzt, betriebsprofil);
            var modusDefinition = Fb2ModusKatalog.Hole(modus);
            var schaetzung = Fb2AirtimeSchaetzer.SchaetzeText(auftrag.RahmenText, modus);
            // Only mesh jobs whose plan has a fallback route show that route's next hop and mode;
            // every other job gets the generic hint instead.
            var ersatz = auftrag.Typ.Equals("Mesh", StringComparison.OrdinalIgnoreCase) && plan.Ersatz is not null
                ? plan.Ersatz.NaechsterHop + " / " + plan.Ersatz.ModusName
                : "nach Fehler robuster";
            Fb2Sendeplan.Add(new Fb2SendeplanZeile(
                auftrag.Typ,
                auftrag.Ziel,
                modusDefinition.AnzeigeName,
                $"{modusDefinition.RohbitrateBitProSekunde} bit/s",
                FormatiereFb2Dauer(schaetzung.Sekunden),
                ersatz));
        }

        Fb2AirtimeStatus = textAuftraege.Length == 0
            ? "FB2-Airtime: noch kein sendefähiger Rahmen in der Warteschlange."
            : $"FB2-Airtime: {textAuftraege.Length} sendefähige(r) Auftrag/Aufträge geschätzt, Profil {profil.AnzeigeName}, aktueller Sender bleibt FB1.";
    }

    private Fb2UebertragungsModus WaehleFb2ModusFuerAuftrag(
        SendeAuftrag auftrag,
        IReadOnlyList<Fb2LinkModusMessung> messungen,
        Fb2MeshUebertragungsPlan plan,
        DateTimeOffset jetzt,
        Fb2Betriebsprofil betriebsprofil)
    {
        // Mesh jobs follow the primary route mode when a plan exists; beacons always use robust 2-FSK;
        // otherwise a learned outbound mode wins unless the job is itself a mode negotiation, and
        // only then is the link measurement consulted. Every chosen mode except the beacon's is
        // limited by the operating profile.
        if (auftrag.Typ.Equals("Mesh", StringComparison.OrdinalIgnoreCase) && plan.Primaer is not null)
            return Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, plan.Primaer.Modus);

        if (IstMeshBakeAuftrag(auftrag))
            return Fb2UebertragungsModus.ZweiFskRobust;

        if (!IstFb2ModusAushandlungsAuftrag(auftrag)
            && ErmittleGelerntenFb2HinwegModus(auftrag.Ziel) is { } gelernterModus)
        {
            return Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, gelernterModus);
        }

        // The neighbour is matched case-insensitively by call sign. If none matches, the planner
        // receives null as the measurement.
        var linkMessung = messungen.FirstOrDefault(eintrag
            => eintrag.NachbarRufzeichen.Equals(auftrag.Ziel, StringComparison.OrdinalIgnoreCase));
        var direktmodus = Fb2MeshModusPlaner.WaehleSendemodus(linkMessung, jetzt, betriebsprofil);
        return Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, direktmodus);
    }

    /// <summary>
    /// Builds the beacon around the most important neighbour: highest reliability first, and among
    /// equal reliability the lowest ACK time.
    /// </summary>
    private Fb2LinkBake ErzeugeFb2LinkBake(
        DateTimeOffset jetzt,
        IReadOnlyList<Fb2LinkModusMessung> messungen,
        Fb2Betriebsprofil betriebsprofil)
    {
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        var wichtigsterNachbar = messungen
            .OrderByDescending(messung => messung.ZuverlaessigkeitProzent)
            .ThenBy(messung => messung.AckZeitMs)
            .FirstOrDefault();
        var profilMaximalModus = profil.SchnellsterErlaubterModus;
        // Without a neighbour, the profile's standard mode stands in for the stable maximum before
        // it is limited by the profile.
        var stabilerMaximal = Fb2BetriebsprofilKatalog.BegrenzeModus(
            betriebsprofil,
            wichtigsterNachbar?.StabilerMaximalModus ?? profil.StandardModus);
        // With no measurements the beacon advertises robust 2-FSK as its default direction, and the
        // averages below fall back to 0 % loss and 1000 ms ACK time.
        var standardrichtung = wichtigsterNachbar is null
            ? Fb2UebertragungsModus.ZweiFskRobust
            : Fb2MeshModusPlaner.WaehleSendemodus(wichtigsterNachbar, jetzt, betriebsprofil);
        // Advertises the mode one step more robust than the default direction, again limited by
        // the operating profile.
        var robusterAlsStandard = Fb2BetriebsprofilKatalog.BegrenzeModus(
            betriebsprofil,
            Fb2ModusKatalog.NaechstRobuster(standardrichtung, 1));
        // Math.Round defaults to rounding halves to even. For example, losses of 3 % and 6 %
        // average to 4.5 and are reported as 4.
        var paketverlust = messungen.Count == 0 ? 0 : (int)Math.Round(messungen.Average(messung => messung.PaketverlustProzent));
        var ackZeit = messungen.Count == 0 ? 1000 : (int)Math.Round(messungen.Average(messung => messung.AckZeitMs));

        // The sequence is clamped before the cast, so it stays at 65535 instead of wrapping to 0.
        // Each neighbour's age since its last success is given in seconds, clamped to 0–300, and
        // the finished beacon passes through the codec's normalisation.
        return Fb2LinkBakeCodec.Normalisiere(new Fb2LinkBake(
            EigenesRufzeichen,
            (ushort)Math.Clamp(_meshStatusSequenz + 1, 0, 65535),
            jetzt.ToUnixTimeSeconds(),
            300,
            profilMaximalModus,
            stabilerMaximal,
            standardrichtung,
            robusterAlsStandard,
            paketverlust,
            ackZeit,
            messungen
                .Select(messung => new Fb2LinkBakeNachbar(
                    messung.NachbarRufzeichen,
                    messung.ProfilMaximalModus,
                    messung.StabilerMaximalModus,
                    messung.ZuverlaessigkeitProzent,
                    messung.AckZeitMs,
                    (int)Math.Clamp((jetzt - messung.ZuletztErfolgreich).TotalSeconds, 0, 300)))
                .ToArray(),
            ""));
    }

    /// <summary>
    /// Only links starting at the own call sign count. They are grouped by destination,
    /// case-insensitively, and each group keeps the link with the highest reliability, then lowest
    /// latency. The stable mode fills two constructor slots; the record is then copied with
    /// AktuellerModus set by the planner, because the planner needs the complete measurement as its
    /// input.
    /// </summary>
    private IReadOnlyList<Fb2LinkModusMessung> ErzeugeFb2LinkMessungen(IReadOnlyList<MeshLink> links, DateTimeOffset jetzt, Fb2Betriebsprofil betriebsprofil)
    {
        var profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        return links
            .Where(link => link.VonRufzeichen.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
            .GroupBy(link => link.NachRufzeichen, StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe
                .OrderByDescending(link => BerechneFb2Zuverlaessigkeit(link, jetzt))
                .ThenBy(link => link.LatenzMs)
                .First())
            .Select(link =>
            {
                var stabilerMaximal = Fb2BetriebsprofilKatalog.BegrenzeModus(betriebsprofil, BestimmeFb2StabilenModus(link, jetzt));
                var messung = new Fb2LinkModusMessung(
                    link.NachRufzeichen,
                    profilDefinition.SchnellsterErlaubterModus,
                    stabilerMaximal,
                    stabilerMaximal,
                    BerechneFb2Zuverlaessigkeit(link, jetzt),
                    Math.Clamp(link.PaketverlustProzent, 0, 100),
                    Math.Clamp(link.LatenzMs, 1, 60000),
                    link.ZuletztGehoert,
                    SchaetzeSnrDbAusSignalqualitaet(link.SignalQualitaetProzent));
                return messung with
                {
                    AktuellerModus = Fb2MeshModusPlaner.WaehleSendemodus(messung, jetzt, betriebsprofil)
                };
            })
            .ToArray();
    }

    private static int BerechneFb2Zuverlaessigkeit(MeshLink link, DateTimeOffset jetzt)
    {
        // This adds two penalty points per minute since the link was last heard, capped at 35.
        // Example: signal 90 %, trust 80 %, loss 5 %, last heard 10 minutes ago gives min(90, 80)
        // − 5 − 20 = 55.
        var alterMinuten = (int)Math.Clamp((jetzt - link.ZuletztGehoert).TotalMinutes * 2.0, 0, 35);
        return Math.Clamp(Math.Min(Math.Clamp(link.SignalQualitaetProzent, 0, 100), Math.Clamp(link.VertrauenProzent, 0, 100))
            - Math.Clamp(link.PaketverlustProzent, 0, 100)
            - alterMinuten, 0, 100);
    }

    /// <summary>
    /// This maps quality linearly at 0.45 dB per percent around 30 %. For example, 30 % gives 0 dB,
    /// 100 % gives 31.5 dB and 0 % gives −13.5 dB.
    /// </summary>
    private static double SchaetzeSnrDbAusSignalqualitaet(int signalQualitaetProzent)
        => Math.Clamp((Math.Clamp(signalQualitaetProzent, 0, 100) - 30) * 0.45, -14, 32);

    /// <summary>
    /// The thresholds are tried from fastest to slowest and the first match wins; latency only
    /// matters for the two fastest modes. Example: reliability 92, loss 2 %, latency 450 ms fails
    /// 32-MFSK on reliability and yields 16-MFSK.
    /// </summary>
    private static Fb2UebertragungsModus BestimmeFb2StabilenModus(MeshLink link, DateTimeOffset jetzt)
    {
        var zuverlaessigkeit = BerechneFb2Zuverlaessigkeit(link, jetzt);
        var paketverlust = Math.Clamp(link.PaketverlustProzent, 0, 100);
        var latenz = Math.Clamp(link.LatenzMs, 1, 60000);

        if (zuverlaessigkeit >= 94 && paketverlust <= 1 && latenz <= 320)
            return Fb2UebertragungsModus.ZweiunddreissigMfsk;
        if (zuverlaessigkeit >= 90 && paketverlust <= 3 && latenz <= 500)
            return Fb2UebertragungsModus.SechzehnMfsk;
        if (zuverlaessigkeit >= 84 && paketverlust <= 8)
            return Fb2UebertragungsModus.AchtFsk;
        if (zuverlaessigkeit >= 78 && paketverlust <= 12)
            return Fb2UebertragungsModus.VierFsk;
        if (zuverlaessigkeit >= 70 && paketverlust <= 20)
            return Fb2UebertragungsModus.ZweiFskRobust;
        if (zuverlaessigkeit >= 60 && paketverlust <= 35)
            return Fb2UebertragungsModus.ZweiFskRobust;
        // Below this threshold, and anything up to the two slowest limits that matched no earlier
        // branch, the link falls back to robust 2-FSK.
        if (zuverlaessigkeit < 60)
            return Fb2UebertragungsModus.ZweiFskRobust;
        return Fb2UebertragungsModus.ZweiFskRobust;
    }

    /// <summary>
    /// Durations under 10 s keep one decimal (4.27 becomes "4.3 s") and longer ones are whole
    /// seconds (12.6 becomes "13 s"). The decimal separator follows the current culture.
    /// </summary>
    private static string FormatiereFb2Dauer(double sekunden)
        => sekunden < 10 ? sekunden.ToString("0.0") + " s" : sekunden.ToString("0") + " s";

    /// <summary>
    /// Schaltet die reine Sendefreigabe für FB2-Automatik. Ohne diesen Schalter werden Debug- und Warteschlangeninformationen erstellt, aber nicht gesendet.
    /// </summary>
    [RelayCommand]
    private void SchalteFb2MeshAutomatikFreigabe()
    {
        Fb2MeshAutomatikFreigabeAktiv = !Fb2MeshAutomatikFreigabeAktiv;
    }

    /// <summary>
    /// All three status texts are derived solely from the release flag, so calling this after every
    /// toggle keeps them consistent with it.
    /// </summary>
    private void AktualisiereFb2MeshAutomatikFreigabeStatus()
    {
        if (Fb2MeshAutomatikFreigabeAktiv)
        {
            Fb2MeshAutomatikStatus = "FB2-Mesh-Automatik: freigegeben.";
            Fb2MeshAutomatikDetail = "Textaufträge und empfangene FB2-Mesh-Pakete dürfen nach Feldnachweis, Kanalprüfung, Horchfenster und Sendesicherheit automatisch in die Warteschlange.";
            EinfachFb2MeshAndockStatus = "Mesh-Andockpunkt: FB2-Mesh-Automatik freigegeben; produktive Weiterleitung bleibt an die Freigabekette gebunden.";
        }
        else
        {
            Fb2MeshAutomatikStatus = "FB2-Mesh-Automatik: gesperrt.";
            Fb2MeshAutomatikDetail = "FB2-Mesh-Pakete werden erkannt und bewertet, aber nicht automatisch als Nutzdatenweiterleitung eingereiht.";
            EinfachFb2MeshAndockStatus = "Mesh-Andockpunkt: FB2-Mesh-Automatik gesperrt; produktive Weiterleitung bleibt aus.";
        }
    }

    [RelayCommand]
    private void SendeMeshNachricht()
    {
        if (string.IsNullOrWhiteSpace(SendeText))
        {
            MeshStatus = "Mesh-TX wartet auf Nachrichtentext.";
            return;
        }

        // A blank target means broadcast; otherwise the target is trimmed and upper-cased before
        // route lookup, so input case does not matter.
        var ziel = string.IsNullOrWhiteSpace(MeshZielRufzeichen) ? BroadcastRufzeichen : MeshZielRufzeichen.Trim().ToUpperInvariant();
        var jetzt = DateTimeOffset.UtcNow;
        // The links and the route use the same timestamp. The route display is updated even when
        // no route exists.
        var route = MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, ziel, ErzeugeMeshLinks(jetzt), jetzt);
        AktualisiereMeshRouteAnzeige(ziel, route);

        if (route is null)
        {
            MeshStatus = "Mesh-TX nicht möglich: keine Route nach " + ziel + ".";
            MeshFehlerStatus = "Lokaler Mesh-Fehler: keine Route nach " + ziel + ", daher wurde kein Paket ausgesendet.";
            FuegeDiagnoseHinzu("Mesh", "Fehler", MeshStatus);
            return;
        }

        var text = SendeText.Trim();
        var sequenz = (ushort)Math.Clamp(_sequenz + 1, 0, 65535);
        // The hop path starts with only the own call sign. The packet ID is built from call sign,
        // sequence and time, and normalisation receives the same timestamp.
        var nutzlast = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            ziel,
            EigenesRufzeichen,
            new[] { EigenesRufzeichen },
            MeshMaximaleHopsAktuell,
            text,
            MeshPaketKennung.Erzeuge(EigenesRufzeichen, sequenz, jetzt),
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Text"), jetzt);
        MerkeMeshPaket(nutzlast, "TX vorbereitet");

        // The packet is addressed to the next hop, not the final target. Because the queue entry
        // below uses that hop as its target, the send plan's link-measurement lookup matches it
        // against the neighbour's measurement.
        var paket = ErzeugeMeshPaket(route.NaechsterHop, nutzlast, PaketPrioritaet.Wichtig);
        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        LetzterPaketRahmen = kodiert.RahmenText;
        PaketStatus = $"FB1-Mesh Sequenz {paket.Sequenznummer}: Ziel {ziel}, nächster Hop {route.NaechsterHop}, CRC {kodiert.Pruefsumme:X4}.";
        MeshStatus = $"Mesh-TX vorbereitet: {ziel} via {route.NaechsterHop}, ID {nutzlast.PaketId}, {route.HopAnzahl} Hop(s), Sicherheit {route.SicherheitProzent} %.";
        // Both the message list and the send queue insert at position 0, so the newest entry is
        // shown first; the message time uses local clock time.
        Nachrichten.Insert(0, new NachrichtenZeile(DateTime.Now.ToString("HH:mm:ss"), "TX", EigenesRufzeichen, ziel, "Wichtig", text, "Mesh via " + route.NaechsterHop + ", ID " + nutzlast.PaketId, "FB1/klassisch"));
        Sendewarteschlange.Insert(0, new SendeAuftrag("Mesh", route.NaechsterHop, $"{ziel} via {route.NaechsterHop} · ID {nutzlast.PaketId}", "bereit zum Senden", kodiert.RahmenText, true, paket.Sequenznummer));
        RegistriereMeshAusgangskorbEintrag(nutzlast, route.NaechsterHop, text, jetzt);
        SendemotorStatus = "Mesh-Sequenz " + paket.Sequenznummer + " liegt sendebereit in der Warteschlange.";
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Mesh", MeshStatus);
        FuegeDiagnoseHinzu("Mesh", "TX", MeshStatus);
        // The input text is cleared only after a successful preparation; on a missing route it
        // stays, so the user can retry.
        SendeText = string.Empty;
    }

    [RelayCommand]
    private void BereiteMeshStatusBake() => BereiteMeshStatusBakeVor(false);

    [RelayCommand]
    private void SimuliereMeshStatusEmpfang()
    {
        // This builds a fixed sample status from an invented station with two neighbours and one
        // reachable station two hops away. The software version is suffixed with "-sim" to mark
        // it.
        var status = new MeshStatusNutzlast(
            "DF2MESH",
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            1800,
            7,
            new[]
            {
                new MeshStatusNachbar("DL1ABC", 78, 420, 6, 82, 25, "4-FSK"),
                new MeshStatusNachbar(LeitstationRufzeichen, 74, 640, 8, 80, 40, "2-FSK")
            },
            new[]
            {
                new MeshStatusErreichbarkeitKurz("DK5XYZ", "DL1ABC", 2, 730, 72)
            },
            new MeshStationsProfilKurzpaket(
                "DF2MESH",
                "Beispiel Operator",
                "JO31MK49BI",
                "Essen",
                "Yaesu FT-991A",
                "Vertikal 2 m / Draht KW",
                "simulierte Mesh-Station",
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                86400,
                SoftwareVersion + "-sim"),
            SoftwareVersion + "-sim",
            null);

        // The RX sequence advances for every simulated reception and is clamped to the 16-bit
        // range when placed in the packet.
        _rxSequenz++;
        var nutzlast = MeshStatusCodec.Kodiere(status);
        var paket = new FunkbrueckePaket(1, PaketTyp.Status, PaketPrioritaet.Routine, (ushort)Math.Clamp(_rxSequenz, 0, 65535), "DF2MESH", BroadcastRufzeichen, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false, nutzlast, "");
        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        // The encoded frame is shown in the receive input and then fed through the normal receive
        // path, so reception can be exercised without a radio.
        EmpfangsRahmenEingabe = kodiert.RahmenText;
        VerarbeiteEmpfangenesPaket(paket, kodiert.RahmenText, "");
    }
}
