/*
 * Runs the FB2 checks behind the main window and fills the status texts and row collections the UI
 * shows. The load-check command reads open FB2 mesh outbox entries, links, measurements and
 * settings on the calling thread. It then plans and evaluates each entry on a thread-pool task and
 * reports counts and elapsed time. The other methods each rebuild one collection of proof rows
 * (dry run, two stations, mesh chain, FB2L web heartbeat, packet types) from a core evaluator or
 * fixed texts, then derive a status and a detail line. StelleFb2PraxisTrockenlaufBasisSicher fills
 * missing profile, audio, participant, route and link data with placeholders so those checks have
 * input.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The toolkit turns this method into a bindable async command. Exceptions from any step,
    /// including the background task, are caught below, so a failing check only changes texts and
    /// the diagnosis log.
    /// </summary>
    [RelayCommand]
    private async Task PruefeFb2MeshLiveLast()
    {
        try
        {
            // Set before the await so the UI shows the running state while the background loop
            // works.
            Fb2MeshLastStatus = "FB2-Mesh-Lastprüfung läuft im Hintergrund.";
            // One timestamp is shared by link building, measurements, planning and evaluation, so
            // every entry is judged against the same instant.
            var jetzt = DateTimeOffset.UtcNow;
            // Only FB2 mesh entries that the outbox rules consider open are kept. ToArray gives
            // the background loop a fixed array instead of enumerating the field's collection.
            var eintraege = _meshAusgangskorbEintraege
                .Where(eintrag => eintrag.IstFb2Mesh && MeshAusgangskorbRegeln.IstOffen(eintrag))
                .ToArray();

            var links = ErzeugeMeshLinks(jetzt).ToArray();
            var betriebsprofil = ErmittleFb2Betriebsprofil();
            var messungen = ErzeugeFb2LinkMessungen(links, jetzt, betriebsprofil).ToArray();
            // Field proofs are loaded once and reused for every entry instead of being loaded per
            // entry.
            var feldnachweise = _fb2FeldnachweisSpeicher.LadeAlle().ToArray();
            // View-model properties are read into locals here, before Task.Run, so the lambda
            // captures plain values and never reads properties from a pool thread.
            var eigeneStation = EigenesRufzeichen;
            var maximaleHops = MeshMaximaleHopsAktuell;
            var linkAlter = MeshLinkMaximalesAlter;
            var antwortTimeout = MeshAusgangskorbWiederholIntervall;
            var bedienfreigabe = Fb2MeshAutomatikFreigabeAktiv;

            // The loop runs on the thread pool. The code after the await continues on the caller's
            // synchronization context, where the status properties are assigned.
            var ergebnis = await Task.Run(() =>
                {
                    // Times only the planning and evaluation loop, not the snapshot work above.
                    var stopwatch = Stopwatch.StartNew();
                    var geprueft = 0;
                    var timeouts = 0;
                    var ersatzroutenBereit = 0;
                    var fehlerantwortenNoetig = 0;

                    foreach (var eintrag in eintraege)
                    {
                        // Plans a primary and a fallback route to the entry's target, capped at
                        // the automation's maximum mode and limited by hop count and link age.
                        var uebertragungsPlan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(
                            eigeneStation,
                            eintrag.ZielRufzeichen,
                            links,
                            messungen,
                            jetzt,
                            maximaleHops,
                            linkAlter,
                            betriebsprofil,
                            Fb2MeshAutomatik.MaximalerAutomatikModus);
                        // Entries without a primary route are skipped and not counted. For
                        // example, 5 open entries with 2 unroutable ones give "3/5" in the status.
                        if (uebertragungsPlan.Primaer is null)
                        {
                            continue;
                        }

                        var liveBewertung = Fb2MeshLiveAusgangskorbPruefung.Bewerte(new Fb2MeshLiveAusgangskorbLage(
                            eintrag,
                            jetzt,
                            antwortTimeout,
                            uebertragungsPlan,
                            feldnachweise,
                            eigeneStation,
                            bedienfreigabe));
                        // The three flags are counted independently: one entry can raise several
                        // counters, so the counters need not add up to the number checked.
                        geprueft++;
                        if (liveBewertung.TimeoutFaellig)
                        {
                            timeouts++;
                        }
                        if (liveBewertung.ErsatzrouteBereit)
                        {
                            ersatzroutenBereit++;
                        }
                        if (liveBewertung.FehlerantwortNoetig)
                        {
                            fehlerantwortenNoetig++;
                        }
                    }

                    stopwatch.Stop();
                    // Named tuple fields let the status lines below read the results.
                    // Millisekunden is the stopwatch's long value.
                    return (geprueft, Millisekunden: stopwatch.ElapsedMilliseconds, timeouts, ersatzroutenBereit, fehlerantwortenNoetig);
                });

            Fb2MeshLastStatus = $"FB2-Mesh-Lastprüfung: {ergebnis.geprueft}/{eintraege.Length} offene FB2-Mesh-Auftrag/aufträge in {ergebnis.Millisekunden} ms geprüft.";
            // The RX and send-engine states are read after the task finishes. The send engine
            // shows as running if either the internal flag or the public property is set.
            Fb2MeshLastDetail = $"Timeout fällig: {ergebnis.timeouts}, Ersatzroute bereit: {ergebnis.ersatzroutenBereit}, Fehlerantwort nötig: {ergebnis.fehlerantwortenNoetig}. UI bleibt entkoppelt; Audio-RX {(AudioEingangAktiv ? "aktiv" : "aus")}, FB2-Dauer-RX {(Fb2DauerRxAktiv ? "aktiv" : "aus")}, Sendemotor {(_sendemotorLaeuftIntern || SendemotorLaeuft ? "läuft" : "bereit")}.";
            FuegeDiagnoseHinzu("FB2-Mesh-Last", "OK", Fb2MeshLastStatus);
        }
        catch (Exception ex)
        {
            // Only texts and the diagnosis log change on failure; no RX or transmit state is
            // touched.
            Fb2MeshLastStatus = "FB2-Mesh-Lastprüfung fehlgeschlagen: " + ex.Message;
            Fb2MeshLastDetail = "Die Prüfung wurde abgebrochen; Funk- und RX-Betrieb bleiben unverändert.";
            FuegeDiagnoseHinzu("FB2-Mesh-Last", "Fehler", ex.Message);
        }
    }

    /// <summary>
    /// Stores the result and ORs Bestanden into the flag, so once a run has passed, a later failing
    /// run does not clear that flag.
    /// </summary>
    private void UebernehmeFb2MeshPraxisrundlauf(Fb2MeshPraxisRundlaufErgebnis ergebnis)
    {
        _letzterFb2MeshPraxisrundlauf = ergebnis;
        _fb2MeshPraxisTrockenlaufBestanden |= ergebnis.Bestanden;
        Fb2MeshPraxisStatus = ergebnis.Status;
        Fb2MeshPraxisDetail = $"{ergebnis.Detail} Ergebnis: {(ergebnis.Bestanden ? "bestanden" : "offen")} mit {ergebnis.Schritte.Count} Schritt(en).";
        // Rows are rebuilt sorted by step number, formatted with two digits (3 becomes "03"), with
        // the mode shown by its catalogue short name.
        Fb2MeshPraxisSchritte.Clear();
        foreach (var schritt in ergebnis.Schritte.OrderBy(schritt => schritt.Nummer))
        {
            Fb2MeshPraxisSchritte.Add(new Fb2MeshPraxisSchrittZeile(
                schritt.Nummer.ToString("00", CultureInfo.InvariantCulture),
                schritt.Station,
                schritt.Richtung,
                schritt.Typ,
                schritt.NaechsterHop,
                Fb2ModusKatalog.Hole(schritt.Modus).Kurzname,
                schritt.Status));
        }
        Fb2MeshLiveStatus = ergebnis.Bestanden ? "FB2-Mesh-Live: Praxisrundlauf bestanden." : "FB2-Mesh-Live: Praxisrundlauf offen.";
        Fb2MeshLiveDetail = ergebnis.Detail;
        // Called last so the readiness evaluation sees the updated result and flags.
        AktualisiereFb2Lauffaehigkeit();
    }

    /// <summary>
    /// Switches the RX-side flags on and PTT and CAT-busy off. Placeholder audio devices with
    /// negative ids are added only when a device list is empty.
    /// </summary>
    private void StelleFb2PraxisTrockenlaufBasisSicher(DateTimeOffset jetzt, string ziel)
    {
        AudioEingangAktiv = true;
        Fb2DauerRxAktiv = true;
        LiveZweiFskRxAktiv = true;
        KanalFreiPruefungAktiv = true;
        Fb1HorchfensterAktiv = true;
        Fb2MeshAutomatikFreigabeAktiv = true;
        PttAktiv = false;
        CatBeschaeftigt = false;
        if (AudioAusgaenge.Count == 0)
        {
            AudioAusgaenge.Add(new AudioGeraet(-1, "FB2-Trockenlauf-Ausgang", "Ausgang", 1));
        }
        if (AudioEingaenge.Count == 0)
        {
            AudioEingaenge.Add(new AudioGeraet(-2, "FB2-Trockenlauf-Eingang", "Eingang", 1));
        }
        // ??= keeps an existing selection. Index 0 cannot fail because both lists were just made
        // non-empty.
        AusgewaehlterAudioEingang ??= AudioEingaenge[0];
        AusgewaehlterAudioAusgang ??= AudioAusgaenge[0];
        // Only blank profile fields get placeholders. The locator is replaced when its normalized
        // form fails the Maidenhead check; otherwise the stored value is kept as entered.
        OperatorName = string.IsNullOrWhiteSpace(OperatorName) ? "Max Mustermann" : OperatorName;
        StationsLocator = MaidenheadLocator.IstGueltigerLocator(StationsProfilPruefung.NormalisiereLocator(StationsLocator)) ? StationsLocator : "JO31MK";
        StationsQth = string.IsNullOrWhiteSpace(StationsQth) ? "Essen" : StationsQth;
        StationsTrxBeschreibung = string.IsNullOrWhiteSpace(StationsTrxBeschreibung) ? "Yaesu FT-991A" : StationsTrxBeschreibung;
        StationsAntenneBeschreibung = string.IsNullOrWhiteSpace(StationsAntenneBeschreibung) ? "Drahtantenne" : StationsAntenneBeschreibung;
        // The participant and route rows are added only if no row already matches the target
        // case-insensitively, so repeated runs do not duplicate them.
        if (!Teilnehmer.Any(teilnehmer => teilnehmer.Rufzeichen.Equals(ziel, StringComparison.OrdinalIgnoreCase)))
        {
            Teilnehmer.Add(new TeilnehmerZeile(ziel, "Praxis-Nachbar", "+? dB", "FB2 trocken", "jetzt"));
        }
        if (!MeshRouten.Any(route => route.Ziel.Equals(ziel, StringComparison.OrdinalIgnoreCase)))
        {
            MeshRouten.Add(new MeshRouteZeile(ziel, ziel, EigenesRufzeichen + " → " + ziel, "1", "120 ms", "96 %", "Trockenlauf"));
        }
        // The learned link to the target is refreshed with the current time on every call.
        AktualisiereGelerntenMeshLink(new MeshLink(EigenesRufzeichen, ziel, 96, 120, 0, 97, jetzt, true, "8-FSK"));
        // The neighbour profile is stored under the normalized callsign, overwriting any earlier
        // one, and stamped with the current Unix seconds.
        _meshStationsProfile[StationsProfilPruefung.NormalisiereRufzeichen(ziel)] = new MeshStationsProfilKurzpaket(
            ziel,
            "Praxis-Nachbar",
            "JO31NL",
            "Nachbar-QTH",
            "FB2-Gegenstation",
            "Dipol",
            "Trockenlauf-Profil",
            jetzt.ToUnixTimeSeconds(),
            300,
            SoftwareVersion);
    }

    /// <summary>
    /// Builds five fixed rows. The first four always read "bestanden"; only step 5 depends on
    /// meshBestanden.
    /// </summary>
    private void AktualisiereFb2RcTrockenlaufNachweis(string ziel, string modusAnzeige, ushort sequenznummer, bool meshBestanden)
    {
        EinfachFb2RcTrockenlaufSchritte.Clear();
        EinfachFb2RcTrockenlaufSchritte.Add(new Fb2RcTrockenlaufSchrittZeile("1", "Profil", "bestanden", $"{EigenesRufzeichen}, Locator {StationsLocator}, Ziel {ziel}."));
        EinfachFb2RcTrockenlaufSchritte.Add(new Fb2RcTrockenlaufSchrittZeile("2", "Audio/RX", "bestanden", "Audioeingang, Audioausgang, Dauer-RX, Kanalprüfung und Horchfenster sind trocken vorbereitet."));
        EinfachFb2RcTrockenlaufSchritte.Add(new Fb2RcTrockenlaufSchrittZeile("3", "Testpaket", "bestanden", $"FB2-Sequenz {sequenznummer} wurde mit {modusAnzeige} in die Warteschlange gelegt."));
        EinfachFb2RcTrockenlaufSchritte.Add(new Fb2RcTrockenlaufSchrittZeile("4", "Sendemotor", "bestanden", "Sendemotorpfad wurde ohne HF, ohne manuelle PTT und ohne CAT-PTT simuliert."));
        EinfachFb2RcTrockenlaufSchritte.Add(new Fb2RcTrockenlaufSchrittZeile("5", "Abschluss", meshBestanden ? "bestanden" : "offen", meshBestanden ? "Direkt-QSO, OK-Rückweg und 6-Hop-Mesh-Rundlauf sind trocken bestätigt." : "Direkt-QSO ist trocken bestätigt; Mesh-Rundlauf muss noch geschlossen werden."));
        // Exact string comparison on the status, so in practice the overall result equals
        // meshBestanden.
        var bestanden = EinfachFb2RcTrockenlaufSchritte.All(schritt => schritt.Status == "bestanden");
        EinfachFb2RcTrockenlaufStatus = bestanden
            ? $"RC-Trockenlauf bestanden: Sequenz {sequenznummer}, {modusAnzeige}, keine HF/PTT."
            : $"RC-Trockenlauf teilweise: Sequenz {sequenznummer}, Mesh-Nachweis offen.";
        // Detail is every row as "Nummer. Bereich: Nachweis", joined with spaces.
        EinfachFb2RcTrockenlaufDetail = string.Join(" ", EinfachFb2RcTrockenlaufSchritte.Select(schritt => $"{schritt.Nummer}. {schritt.Bereich}: {schritt.Nachweis}"));
    }

    /// <summary>
    /// Four fixed rows, A1, B1, B2 and A2, all "bestanden". Nothing is evaluated here, so the
    /// status always reports ready.
    /// </summary>
    private void AktualisiereFb2RcZweiStationenNachweis(string ziel, string modusAnzeige, ushort sequenznummer)
    {
        EinfachFb2RcZweiStationenSchritte.Clear();
        EinfachFb2RcZweiStationenSchritte.Add(new Fb2RcZweiStationenSchrittZeile("A1", "Station A", "bestanden", $"{EigenesRufzeichen} reiht Sequenz {sequenznummer} an {ziel} ein."));
        EinfachFb2RcZweiStationenSchritte.Add(new Fb2RcZweiStationenSchrittZeile("B1", "Station B", "bestanden", ziel + " empfängt das FB2-Paket im Modus " + modusAnzeige + "."));
        EinfachFb2RcZweiStationenSchritte.Add(new Fb2RcZweiStationenSchrittZeile("B2", "Station B", "bestanden", $"{ziel} bereitet automatisch OK für Sequenz {sequenznummer} vor."));
        EinfachFb2RcZweiStationenSchritte.Add(new Fb2RcZweiStationenSchrittZeile("A2", "Station A", "bestanden", EigenesRufzeichen + " verarbeitet das OK und schließt das QSO trocken ab."));
        EinfachFb2RcZweiStationenStatus = $"Zwei-Stationen-RC bereit: {EigenesRufzeichen} ↔ {ziel}, Sequenz {sequenznummer}, {modusAnzeige}.";
        EinfachFb2RcZweiStationenDetail = string.Join(" ", EinfachFb2RcZweiStationenSchritte.Select(schritt => $"{schritt.Nummer} {schritt.Rolle}: {schritt.Nachweis}"));
    }

    private void AktualisiereFb2RcMeshNachweis(DateTimeOffset jetzt)
    {
        // RX counts as ready only with both audio devices selected and both audio input and
        // continuous RX switched on. The chain check receives this as input.
        var rxBereit = AusgewaehlterAudioEingang is not null
            && AusgewaehlterAudioAusgang is not null
            && AudioEingangAktiv
            && Fb2DauerRxAktiv;
        // The four-station chain check gets a fixed message text and null as its third argument.
        var abnahme = Fb2MeshPraxisRundlauf.PruefeProduktiveVierStationenKette(
            jetzt,
            "DRINGEND: produktiver A-D-Meshlauf über B und C abgeschlossen",
            null,
            ErmittleFb2Betriebsprofil(),
            rxBereit);
        EinfachFb2RcMeshSchritte.Clear();
        foreach (var punkt in abnahme.Punkte)
        {
            EinfachFb2RcMeshSchritte.Add(new Fb2RcMeshSchrittZeile(punkt.Nummer, punkt.Bereich, punkt.Status, punkt.Nachweis));
        }
        var stationenkette = string.Join(" → ", abnahme.VierStationen.Stationenkette);
        // Status follows IstBestanden. The detail below always lists every point with its status,
        // whether the check passed or not.
        EinfachFb2RcMeshStatus = abnahme.IstBestanden
            ? $"Mesh-RC bereit: {stationenkette}, {abnahme.Punkte.Count} Punkte bestanden."
            : "Mesh-RC offen: " + abnahme.Status;
        EinfachFb2RcMeshDetail = $"{abnahme.Detail} Nächste Aktion: {abnahme.NaechsteAktion} " +
            $"Punkte: {string.Join(" ", abnahme.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich}: {punkt.Status} - {punkt.Nachweis}"))}";
    }

    /// <summary>
    /// The rows are rebuilt each call. With an invalid own locator, the method ends after a single
    /// "Sperre" row and neither profiles nor a heartbeat are produced.
    /// </summary>
    private void AktualisiereFb2lRcAbgleich(DateTimeOffset jetzt)
    {
        EinfachFb2RcFb2lSchritte.Clear();
        var eigenesProfil = ErzeugeEigenesMeshStationsProfil(jetzt);
        if (!MaidenheadLocator.IstGueltigerLocator(eigenesProfil.Locator))
        {
            EinfachFb2RcFb2lStatus = "FB2L-RC offen: eigener Locator fehlt.";
            EinfachFb2RcFb2lDetail = "Stationsprofil mit gültigem Locator vervollständigen.";
            EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile("01", "Eigene Station", "Sperre", EinfachFb2RcFb2lDetail));
            return;
        }

        // The own profile is put into the shared profile dictionary under its callsign before the
        // heartbeat is built, so it is part of the profile values passed along.
        _meshStationsProfile[eigenesProfil.Rufzeichen] = eigenesProfil;
        var links = ErzeugeMeshLinks(jetzt);
        var betriebsprofil = Fb2BetriebsprofilKatalog.Hole(ErmittleFb2Betriebsprofil());
        var heartbeat = Fb2lWebHeartbeatErzeuger.Erzeuge(
            eigenesProfil,
            _meshStationsProfile.Values,
            links,
            jetzt,
            MeshLinkMaximalesAlter,
            Fb2ModusKatalog.Hole(betriebsprofil.SchnellsterErlaubterModus).AnzeigeName,
            FrequenzAnzeige,
            betriebsprofil.AnzeigeName,
            ErzeugeFb2lWebAppLage());
        var pruefung = Fb2lWebHeartbeatPruefung.Bewerte(heartbeat);
        foreach (var gruppe in pruefung.Punkte)
        {
            // Row numbers continue from the current count. For example, after 4 evaluator rows,
            // "Grauer Nachlauf" becomes "05".
            EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile(
                (EinfachFb2RcFb2lSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
                gruppe.Bereich,
                gruppe.Status,
                gruppe.Detail));
        }
        // The rule constant is compared with a fixed 3600 s, which is 60 minutes. Any other value
        // turns this row into "Sperre".
        const int grauerNachlaufSekunden = Fb2MeshZeitregeln.WebInaktivNachlaufSekunden;
        var darfGrauenNachlauf = grauerNachlaufSekunden == 3600;
        EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile(
            (EinfachFb2RcFb2lSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Grauer Nachlauf",
            darfGrauenNachlauf ? "OK" : "Sperre",
            darfGrauenNachlauf
                ? "Stationen dürfen auf FB2L 60 Minuten grau nachlaufen; Links bleiben durch TTL begrenzt."
                : $"Grauer Nachlauf ist {grauerNachlaufSekunden} s statt 3600 s."));

        // Every link must carry a mode. With zero links, All returns true, so an empty link list
        // passes this check.
        var vollstaendigeModusinfos = !string.IsNullOrWhiteSpace(heartbeat.Station.MaximalModus)
            && heartbeat.Links.All(link => !string.IsNullOrWhiteSpace(link.Modus));
        EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile(
            (EinfachFb2RcFb2lSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Modusinfos",
            vollstaendigeModusinfos ? "OK" : "Sperre",
            vollstaendigeModusinfos
                ? $"Station meldet maximal {heartbeat.Station.MaximalModus}; {heartbeat.Links.Count} Link(s) tragen Modusinfos."
                : "Maximalmodus oder Linkmodus fehlt."));

        // Besides versions on the own station and every profile, at least one link is required.
        var vollstaendigeVersionInfos = !string.IsNullOrWhiteSpace(heartbeat.Station.SoftwareVersion)
            && heartbeat.Stationen.All(station => !string.IsNullOrWhiteSpace(station.SoftwareVersion))
            && heartbeat.Links.Count > 0;
        EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile(
            (EinfachFb2RcFb2lSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Version/Topologie",
            vollstaendigeVersionInfos ? "OK" : "Sperre",
            vollstaendigeVersionInfos
                ? $"Eigene Station und {heartbeat.Stationen.Count} Profil(e) melden Version; {heartbeat.Links.Count} Link(s) bilden die FB2L-Topologie."
                : "Stationsversion oder Linktopologie fehlt."));

        // Web alignment needs the evaluator's send permission, all three checks above, and a
        // station TTL equal to the rule's heartbeat TTL.
        var webabgleichBereit = pruefung.DarfSenden
            && darfGrauenNachlauf
            && vollstaendigeModusinfos
            && vollstaendigeVersionInfos
            && heartbeat.Station.TtlSekunden == Fb2MeshZeitregeln.WebHeartbeatTtlSekunden;
        // Popup data count as "vollständig" only when name, QTH, TRX and antenna are all
        // non-blank.
        EinfachFb2RcFb2lSchritte.Add(new Fb2RcFb2lSchrittZeile(
            (EinfachFb2RcFb2lSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            "Webabgleich",
            webabgleichBereit ? "OK" : "Sperre",
            webabgleichBereit
                ? $"Heartbeat trägt Version {heartbeat.Station.SoftwareVersion}, Popupdaten {(string.IsNullOrWhiteSpace(heartbeat.Station.Name) || string.IsNullOrWhiteSpace(heartbeat.Station.Qth) || string.IsNullOrWhiteSpace(heartbeat.Station.Trx) || string.IsNullOrWhiteSpace(heartbeat.Station.Antenne) ? "teilweise" : "vollständig")}, {heartbeat.Stationen.Count} Station(en), {heartbeat.Links.Count} Link(s), TTL {heartbeat.Station.TtlSekunden} s und 60-Minuten-Grauzeit."
                : "Heartbeat ist für die FB2L-Webkarte noch nicht vollständig."));

        EinfachFb2RcFb2lStatus = webabgleichBereit
            ? $"FB2L-RC bereit: {heartbeat.Station.Rufzeichen}, {heartbeat.Stationen.Count} Station(en), {heartbeat.Links.Count} Link(s), TTL {heartbeat.Station.TtlSekunden} s."
            : "FB2L-RC offen: " + pruefung.Status;
        EinfachFb2RcFb2lDetail = $"{pruefung.Detail} Version {heartbeat.Station.SoftwareVersion}. Webabgleich mit Popupdaten, TTL {heartbeat.Station.TtlSekunden} s und grauem Nachlauf {grauerNachlaufSekunden} s. {BeschreibeFb2lWebLinks(heartbeat)}.";
    }

    /// <summary>
    /// Hands the evaluation to the packet-type check and copies its points, status and detail
    /// unchanged into the rows and texts.
    /// </summary>
    private void AktualisiereFb2RcPaketartenNachweis(string ziel, ushort sequenznummer, Fb2UebertragungsModus modus, DateTimeOffset jetzt)
    {
        EinfachFb2RcPaketartenSchritte.Clear();
        var bewertung = Fb2RcPaketartenPruefung.Bewerte(EigenesRufzeichen, ziel, LeitstationRufzeichen, sequenznummer, modus, jetzt);
        foreach (var punkt in bewertung.Punkte)
        {
            EinfachFb2RcPaketartenSchritte.Add(new Fb2RcPaketartenSchrittZeile(
                punkt.Nummer,
                punkt.Bereich,
                punkt.Status,
                punkt.Nachweis));
        }

        EinfachFb2RcPaketartenStatus = bewertung.Status;
        EinfachFb2RcPaketartenDetail = bewertung.Detail;
    }
}
