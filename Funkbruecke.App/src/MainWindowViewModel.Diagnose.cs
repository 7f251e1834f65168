/*
 * Runs the continuous FB2 receive mode and a few FB2 lab and diagnostic commands. The toggle
 * command checks the operating clearance before starting. The scheduler then checks in order:
 * audio input active, no TX, at least one allowed search mode, at least one second of samples, and
 * an evaluable signal level. Only after that does it throttle and send a buffer snapshot to a
 * search on the thread pool. Results are posted back to the UI thread, where the best hit is
 * deduplicated, logged and passed to beacon or frame processing, and extra hits from the same
 * window are grouped and partly processed. The flag _fb2DauerRxAuswertungLaeuft is shared by the
 * scheduler and every result path, and it keeps a second search from starting while one is
 * pending.
 */
using System.Runtime.InteropServices;
using System.Text;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Builds a fixed sample link beacon with two neighbours, encodes it and sends it through the
    /// normal receive decoder, so beacon handling can be exercised without audio. The sequence
    /// number is _meshStatusSequenz plus 5, clamped into the ushort range: for example, 10 gives
    /// 15, and any sum above 65535 stays at 65535.
    /// </summary>
    [RelayCommand]
    private void SimuliereFb2LinkBakeEmpfang()
    {
        var now = DateTimeOffset.UtcNow;
        var bake = new Fb2LinkBake(
            Rufzeichen: "DF2FB2",
            Sequenznummer: (ushort)Math.Clamp(_meshStatusSequenz + 5, 0, ushort.MaxValue),
            ErzeugtUnix: now.ToUnixTimeSeconds(),
            GueltigSekunden: 300,
            ProfilMaximalModus: Fb2UebertragungsModus.SechzehnMfsk,
            StabilerMaximalModus: Fb2UebertragungsModus.AchtFsk,
            AktuellerModus: Fb2UebertragungsModus.AchtFsk,
            RueckfallModus: Fb2UebertragungsModus.VierFsk,
            FehlerrateProzent: 6,
            AckZeitMs: 430,
            Nachbarn:
            [
                new Fb2LinkBakeNachbar(
                    Rufzeichen: "DL1ABC",
                    MaximalModus: Fb2UebertragungsModus.AchtFsk,
                    StabilerModus: Fb2UebertragungsModus.VierFsk,
                    ZuverlaessigkeitProzent: 91,
                    AckZeitMs: 430,
                    AlterSekunden: 12),
                new Fb2LinkBakeNachbar(
                    Rufzeichen: "DK5XYZ",
                    MaximalModus: Fb2UebertragungsModus.SechzehnMfsk,
                    StabilerModus: Fb2UebertragungsModus.AchtFsk,
                    ZuverlaessigkeitProzent: 94,
                    AckZeitMs: 360,
                    AlterSekunden: 18)
            ]);

        // The encoded text must be placed in EmpfangsRahmenEingabe first, because
        // DekodiereEmpfangsRahmen then decodes whatever that input holds.
        EmpfangsRahmenEingabe = Fb2LinkBakeCodec.Kodiere(bake);
        DekodiereEmpfangsRahmen();
    }

    /// <summary>
    /// The loopback, test-audio and audio-RX lab commands below all take the lab mode from
    /// ErmittleAusgewaehltenFb2LaborModus at the time of the click and pass it on unchanged.
    /// </summary>
    [RelayCommand]
    private void StarteFb2LaborLoopback()
    {
        FuehreFb2LaborLoopbackAus(ErmittleAusgewaehltenFb2LaborModus());
    }

    [RelayCommand]
    private async Task StarteFb2LaborTestaudio()
    {
        await FuehreFb2TestaudioAus(ErmittleAusgewaehltenFb2LaborModus());
    }

    [RelayCommand]
    private async Task PruefeFb2LaborAudioRx()
    {
        await PruefeFb2AudioRx(ErmittleAusgewaehltenFb2LaborModus());
    }

    /// <summary>
    /// Toggles continuous RX. Stopping always succeeds. Starting requires a fresh operating
    /// clearance, and if that is refused the mode stays off and the clearance's next action is
    /// shown as the reason.
    /// </summary>
    [RelayCommand]
    private void SchalteFb2DauerRx()
    {
        if (Fb2DauerRxAktiv)
        {
            Fb2DauerRxAktiv = false;
            Fb2DauerRxSchaltflaechenText = "Dauer-RX starten";
            Fb2DauerRxStatus = "FB2-Dauer-RX gestoppt: keine Hintergrundsuche aktiv.";
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: gestoppt.";
            EinfachFb2DauerRxDetail = "Der automatische FB2-Dauer-RX übernimmt aktuell keine Rahmen.";
            // Emptying the live buffer on stop means a later restart cannot search audio that was
            // collected before the stop.
            _fb2LiveRxAudioPuffer.Leere();
            FuegeDiagnoseHinzu("FB2-Dauer-RX", "Stopp", Fb2DauerRxStatus);
            UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis());
            AktualisiereFb2LiveRxPraxisstatus("Dauer-RX gestoppt");
            return;
        }

        // The clearance is computed anew on every start attempt, so a change in profile or audio
        // since the last attempt is taken into account.
        var betriebsfreigabeDauerRx = ErzeugeFb2MvpBetriebsfreigabeErgebnis();
        if (!betriebsfreigabeDauerRx.BereitFuerDauerRx)
        {
            AktualisiereFb2MvpBetriebsfreigabe(betriebsfreigabeDauerRx);
            Fb2DauerRxStatus = "FB2-Dauer-RX gesperrt: " + betriebsfreigabeDauerRx.NaechsteAktion;
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: gesperrt.";
            EinfachFb2DauerRxDetail = betriebsfreigabeDauerRx.NaechsteAktion;
            FuegeDiagnoseHinzu("FB2-Dauer-RX", "Sperre", Fb2DauerRxStatus);
            AktualisiereFb2LiveRxPraxisstatus("Dauer-RX gesperrt");
            return;
        }

        Fb2DauerRxAktiv = true;
        Fb2DauerRxSchaltflaechenText = "Dauer-RX stoppen";
        Fb2DauerRxStatus = "FB2-Dauer-RX aktiv: prüft den Audioeingang gedrosselt auf gültige FB2-Rahmen bis OFDM schnell.";
        EinfachFb2DauerRxStatus = "FB2-Auto-RX: aktiv.";
        EinfachFb2DauerRxDetail = "Audioeingang wird gedrosselt auf gültige FB2-Rahmen geprüft; Treffer laufen automatisch durch FB2-RX, RX-Härtung und QSO-Zuordnung.";
        DemodulatorStatus = "FB2-Live-RX aktiv: Audiopuffer wird auf 2-FSK bis OFDM schnell geprüft; stumme Fenster werden übersprungen.";
        FuegeDiagnoseHinzu("FB2-Dauer-RX", "Start", Fb2DauerRxStatus);
        // On start, the chain status receives the clearance result that was already computed above
        // instead of an empty call.
        UebernehmeFb2MvpKettenstatus(ErzeugeFb2MvpKettenstatusErgebnis(betriebsfreigabeDauerRx));
        AktualisiereFb2LiveRxPraxisstatus("Dauer-RX gestartet");
        // Forcing skips the six-second throttle, so the first search can begin immediately,
        // provided the audio, TX, mode and buffer gates below all pass.
        PlaneFb2DauerRxAuswertung(erzwinge: true);
    }

    /// <summary>
    /// Decides whether a background search may start now. Each failed gate writes its own status
    /// and returns. Nothing is decoded unless the mode is active, audio is running, nothing is
    /// transmitting, at least one mode is allowed and the snapshot holds at least 48000 samples,
    /// which is one second at the 48000 rate used below.
    /// </summary>
    private void PlaneFb2DauerRxAuswertung(bool erzwinge = false)
    {
        if (!Fb2DauerRxAktiv)
        {
            return;
        }

        if (!AudioEingangAktiv)
        {
            Fb2DauerRxStatus = "FB2-Dauer-RX pausiert: Audioeingang ist nicht aktiv.";
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: wartet auf Audio.";
            EinfachFb2DauerRxDetail = "Audioeingang starten, damit automatische FB2-Rahmen erkannt werden können.";
            AktualisiereFb2LiveRxPraxisstatus("Audio fehlt");
            return;
        }

        // Both the internal flag and the public property of the send engine are checked, so RX
        // pauses if either one reports that the engine is running.
        if (PttAktiv || _sendemotorLaeuftIntern || SendemotorLaeuft)
        {
            Fb2DauerRxStatus = "FB2-Dauer-RX pausiert: PTT oder Sendemotor ist aktiv.";
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: durch TX blockiert.";
            EinfachFb2DauerRxDetail = "Während einer laufenden Aussendung wird keine automatische FB2-RX-Auswertung gestartet.";
            AktualisiereFb2LiveRxPraxisstatus("TX blockiert RX");
            return;
        }

        var suchModi = ErmittleFb2DauerRxSuchModi();
        if (suchModi.Count == 0)
        {
            Fb2DauerRxStatus = "FB2-Dauer-RX pausiert: Im aktuellen Profil ist kein FB2-Modus bis OFDM schnell erlaubt.";
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: kein erlaubter Modus.";
            EinfachFb2DauerRxDetail = "Profil prüfen oder auf einen erlaubten FB2-MVP-Modus wechseln.";
            AktualisiereFb2LiveRxPraxisstatus("keine Suchmodi");
            return;
        }

        // The snapshot is taken before any checks on its contents, so the level check and the
        // later search both work on exactly the same samples.
        var samples = ErzeugeFb2DauerRxSnapshot();
        if (samples.Length < 48000)
        {
            Fb2DauerRxStatus = $"FB2-Dauer-RX sammelt Audio: {samples.Length:N0}/48.000 Samples.";
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: sammelt Audio.";
            EinfachFb2DauerRxDetail = $"{samples.Length:N0}/48.000 Samples im Puffer; danach wird gedrosselt nach FB2 gesucht.";
            AktualisiereFb2LiveRxPraxisstatus("Audio sammeln");
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        var pufferBewertung = AudioPufferPruefung.Bewerte(
            samples,
            48000,
            0.004,
            0.02);
        AktualisiereFb2LiveRxPraxisstatus("Puffer bewertet", pufferBewertung);

        if (!pufferBewertung.IstAuswertbar)
        {
            // For a silent buffer, the status text is refreshed at most every two seconds unless
            // forced. This also moves the search timestamp forward: if a silent status is written
            // at t=10 s and a signal appears at t=11 s, the six-second check below holds the first
            // search until t=16 s.
            if (erzwinge || jetzt - _letzteFb2DauerRxAuswertung >= TimeSpan.FromSeconds(2))
            {
                _letzteFb2DauerRxAuswertung = jetzt;
                Fb2DauerRxStatus = "FB2-Dauer-RX horcht: " + pufferBewertung.Status;
                EinfachFb2DauerRxStatus = "FB2-Auto-RX: horcht.";
                EinfachFb2DauerRxDetail = "Kein auswertbares Signal im aktuellen Audiopuffer; MFSK-Suche wird übersprungen, bis ein Signal anliegt.";
            }

            return;
        }

        // At most one search runs at a time, and unforced searches start no more than once every
        // six seconds.
        if (_fb2DauerRxAuswertungLaeuft || (!erzwinge && jetzt - _letzteFb2DauerRxAuswertung < TimeSpan.FromSeconds(6)))
        {
            return;
        }

        // The timestamp and the running flag are set before the search is launched, so calls that
        // arrive while it is pending are turned away by the guard above.
        _letzteFb2DauerRxAuswertung = jetzt;
        _fb2DauerRxAuswertungLaeuft = true;
        Fb2DauerRxStatus = $"FB2-Dauer-RX prüft {FormatiereFb2LaborModi(suchModi)}: {samples.Length:N0} Samples, RMS {pufferBewertung.Rms:0.000}.";
        EinfachFb2DauerRxStatus = "FB2-Auto-RX: prüft Audio.";
        EinfachFb2DauerRxDetail = $"{FormatiereFb2LaborModi(suchModi)}; gültige Treffer werden automatisch übernommen. Stumme Fenster werden nicht demoduliert.";
        AktualisiereFb2LiveRxPraxisstatus("Decoder läuft", pufferBewertung);

        // The task is not awaited. WerteFb2DauerRxAsync catches its own exceptions and resets the
        // running flag itself.
        _ = WerteFb2DauerRxAsync(samples, suchModi);
    }

    /// <summary>
    /// Feeds the snapshot into a new live-RX buffer on the thread pool and searches it for frames
    /// using the given modes, the expected RX content and the frequency correction.
    /// </summary>
    private async Task WerteFb2DauerRxAsync(double[] samples, IReadOnlyList<Fb2UebertragungsModus> suchModi)
    {
        try
        {
            var pufferErgebnis = await Task.Run(() =>
            {
                // The window length is LiveRxPufferSekunden clamped to 5–60 seconds and then
                // capped by Fb2DauerRxMaxAuswertefensterSekunden. For example, a setting of 90
                // becomes 60, or the cap if that is smaller.
                var puffer = new Fb2LiveRxAudioPuffer(48000, Math.Min(Math.Clamp(LiveRxPufferSekunden, 5, 60), Fb2DauerRxMaxAuswertefensterSekunden), _fb2LaborUebertragung);
                puffer.FuegeSamplesHinzu(samples);
                return puffer.SucheRahmen(suchModi, _fb2LaborRxErwartung, ErmittleFb2RxFrequenzKorrekturHz());
            });

            // The result is applied on the UI thread, because the handler writes bound properties
            // and the running flag.
            Dispatcher.UIThread.Post(() => UebernehmeFb2DauerRxSuchergebnis(pufferErgebnis, suchModi, samples.Length));
        }
        catch (Exception ex)
        {
            // On a failure, the running flag is reset here. Without this, no further search could
            // ever start.
            Dispatcher.UIThread.Post(() =>
            {
                Fb2DauerRxStatus = $"FB2-Dauer-RX-Fehler: {ex.Message}";
                FuegeDiagnoseHinzu("FB2-Dauer-RX", "Fehler", ex.Message);
                _fb2DauerRxAuswertungLaeuft = false;
            });
        }
    }

    /// <summary>
    /// Handles the buffer-level result. If the search buffer judged the audio not evaluable, it
    /// clears the running flag and keeps listening. Otherwise it passes the actual search result
    /// on.
    /// </summary>
    private void UebernehmeFb2DauerRxSuchergebnis(Fb2LiveRxPufferErgebnis pufferErgebnis, IReadOnlyList<Fb2UebertragungsModus> suchModi, int sampleAnzahl)
    {
        if (!pufferErgebnis.Puffer.IstAuswertbar)
        {
            Fb2DauerRxStatus = "FB2-Dauer-RX horcht: " + pufferErgebnis.Detail;
            EinfachFb2DauerRxStatus = "FB2-Auto-RX: horcht.";
            EinfachFb2DauerRxDetail = "Der Live-RX-Puffer sammelt weiter Audio; gültige FB2-Rahmen werden automatisch übernommen.";
            _fb2DauerRxAuswertungLaeuft = false;
            AktualisiereFb2LiveRxPraxisstatus("Live-RX-Puffer horcht", pufferErgebnis.Puffer);
            return;
        }

        UebernehmeFb2DauerRxSuchergebnis(pufferErgebnis.Suche, suchModi, sampleAnzahl);
    }

    /// <summary>
    /// Applies the outcome of one search on the UI thread. The finally block resets the running
    /// flag and refreshes the clearance on every path, including no hit, duplicate hit and
    /// exceptions.
    /// </summary>
    private void UebernehmeFb2DauerRxSuchergebnis(Fb2AudioSuchErgebnis suche, IReadOnlyList<Fb2UebertragungsModus> suchModi, int sampleAnzahl)
    {
        try
        {
            var ergebnis = suche.BestesErgebnis;
            var versuchMeldung = FormatiereFb2RxSuchVersuche(suche.Ergebnisse);

            // A hit counts only if both the search as a whole and its best result report success.
            if (!suche.Erfolgreich || ergebnis is not { Erfolgreich: true })
            {
                Fb2DauerRxStatus = $"FB2-Dauer-RX horcht: kein gültiger Rahmen in {FormatiereFb2LaborModi(suchModi)}. Versuche: {versuchMeldung}.";
                EinfachFb2DauerRxStatus = "FB2-Auto-RX: horcht.";
                EinfachFb2DauerRxDetail = $"Kein gültiger FB2-Rahmen im aktuellen Fenster; RX bleibt aktiv. Versuche: {versuchMeldung}.";
                AktualisiereFb2LiveRxPraxisstatus("kein Treffer");
                return;
            }

            LetzterDemodulierterText = ergebnis.Text;
            // Signal quality arrives as a fraction and is shown as a whole percentage clamped to
            // 0–100. For example, 0.874 becomes 87.
            LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(ergebnis.SignalQualitaet * 100d), 0, 100);
            var rxVergleich = Fb2LaborUebertragung.VergleicheRxErgebnis(_fb2LaborRxErwartung, ergebnis);
            UebernehmeFb2LaborRxVergleich(rxVergleich);
            EmpfangsRahmenEingabe = ergebnis.RahmenText;
            // Both sample stores are cleared after any valid hit, duplicates included, so the same
            // audio is not found again in the next window.
            _liveRxSamples.Clear();
            _fb2LiveRxAudioPuffer.Leere();

            // Only the single last accepted frame text is compared, ordinally. A repeat directly
            // after itself is skipped, but in a sequence A, B, A the second A is accepted again.
            if (string.Equals(ergebnis.RahmenText, _letzterFb2DauerRxRahmen, StringComparison.Ordinal))
            {
                _fb2DauerRxDuplikate++;
                Fb2DauerRxStatus = $"FB2-Dauer-RX: Rahmen bereits übernommen, {ergebnis.ModusName}, Qualität {ergebnis.SignalQualitaet:P0}.";
                EinfachFb2DauerRxStatus = "FB2-Auto-RX: Duplikat übersprungen.";
                EinfachFb2DauerRxDetail = $"{ergebnis.ModusName}, Qualität {ergebnis.SignalQualitaet:P0}; Rahmen wurde bereits übernommen. Duplikate {_fb2DauerRxDuplikate:N0}.";
                AktualisiereFb2LiveRxPraxisstatus("Duplikat übersprungen");
                return;
            }

            _letzterFb2DauerRxRahmen = ergebnis.RahmenText;
            _fb2DauerRxTreffer++;
            // The sequence number comes from the frame header if there is one, otherwise from the
            // link beacon, and is shown as "-" when neither exists.
            var sequenznummer = ergebnis.Rahmen?.Kopf.Sequenznummer ?? ergebnis.LinkBake?.Sequenznummer;
            Fb2DauerRxLetzterTreffer = $"{DateTime.Now:HH:mm:ss} · {ergebnis.ModusName} · Sequenz {sequenznummer?.ToString() ?? "-"} · Qualität {ergebnis.SignalQualitaet:P0}";
            Fb2DauerRxStatus = $"FB2-Dauer-RX Treffer {_fb2DauerRxTreffer:N0}: {suche.Meldung} {rxVergleich.Status}";
            EinfachFb2DauerRxStatus = $"FB2-Auto-RX: Treffer {_fb2DauerRxTreffer:N0} übernommen.";
            EinfachFb2DauerRxDetail = $"{Fb2DauerRxLetzterTreffer}; läuft jetzt durch FB2-RX, RX-Härtung und QSO-Zuordnung.";
            DemodulatorStatus = ergebnis.Meldung;
            AktualisiereFb2LaborUebersicht(
                "Dauer-RX",
                ergebnis.Modus,
                sequenznummer,
                ergebnis.SignalQualitaet,
                sampleAnzahl / 48000d,
                Fb2DauerRxStatus,
                "FB2-Dauer-RX weiter laufen lassen oder bei Tests bewusst stoppen.");
            FuegeAudioMonitorHinzu("FB2-Dauer-RX", "AUTO", $"{ergebnis.ModusName}, Qualität {ergebnis.SignalQualitaet:P0}, Startsample {ergebnis.StartSample}.");
            FuegePaketMonitorHinzu("RX", sequenznummer?.ToString() ?? "-", "FB2-Dauer-RX", Fb2DauerRxStatus);
            AktualisiereFb2LiveRxPraxisstatus("Treffer übernommen");

            // Extra hits from the same window are processed before the best hit's own beacon or
            // frame processing.
            VerarbeiteFb2MehrfachRxTreffer(suche, "FB2-Dauer-RX", ergebnis);

            // A decoded link beacon takes priority. The frame branch runs only when the result
            // carries no beacon.
            if (ergebnis.LinkBake is not null)
            {
                VerarbeiteFb2LinkBake(ergebnis.LinkBake, ergebnis.RahmenText, "FB2-Dauer-RX");
                return;
            }

            if (ergebnis.Rahmen is not null)
            {
                VerarbeiteFb2Rahmen(ergebnis.Rahmen, ergebnis.RahmenText, "FB2-Dauer-RX", ergebnis.SnrDb, ergebnis.FrequenzAbweichungHz);
            }
        }
        finally
        {
            _fb2DauerRxAuswertungLaeuft = false;
            AktualisiereFb2MvpBetriebsfreigabe();
            AktualisiereFb2LiveRxPraxisstatus("Dauer-RX bereit");
        }
    }

    /// <summary>
    /// Collects the other successful hits in the window, excluding any hit with the same key as the
    /// best result. Per key, only the hit with the highest signal quality is kept. At most five are
    /// described, and at most eight are processed individually.
    /// </summary>
    private void VerarbeiteFb2MehrfachRxTreffer(Fb2AudioSuchErgebnis suche, string quelle, Fb2AudioEmpfangsErgebnis bestesErgebnis)
    {
        var zusatzTreffer = suche.MehrfachErgebnisse
            .Where(ergebnis => ergebnis.Erfolgreich)
            .Where(ergebnis => !IstGleicherFb2RxTreffer(ergebnis, bestesErgebnis))
            .GroupBy(ErzeugeFb2RxTrefferSchluessel)
            .Select(gruppe => gruppe.OrderByDescending(ergebnis => ergebnis.SignalQualitaet).First())
            .ToArray();
        if (zusatzTreffer.Length == 0)
        {
            return;
        }

        var beschreibung = string.Join("; ", zusatzTreffer.Take(5).Select(BeschreibeFb2MehrfachRxTreffer));
        FuegeAudioMonitorHinzu(quelle, "Mehrfach-RX", $"{zusatzTreffer.Length:N0} zusätzliche FB2-Treffer im selben RX-Fenster erkannt: {beschreibung}.");
        FuegeFb2LiveEreignisHinzu(quelle, "Mehrfach-RX", $"{zusatzTreffer.Length:N0} zusätzliche Treffer: {beschreibung}.", "");

        foreach (var treffer in zusatzTreffer.Take(8))
        {
            var treffersequenz = treffer.Rahmen?.Kopf.Sequenznummer ?? treffer.LinkBake?.Sequenznummer;
            var treffersequenzText = treffersequenz?.ToString() ?? "-";
            // Offsets are shown with an explicit sign and rounded to whole hertz: 12.4 becomes
            // "+12 Hz", -3 becomes "-3 Hz" and 0 becomes "0 Hz". A missing value is shown as "-".
            var frequenzAbweichung = treffer.FrequenzAbweichungHz is { } abweichung ? $"{abweichung:+0;-0;0} Hz" : "-";
            FuegePaketMonitorHinzu(
                "RX",
                treffersequenzText,
                $"{quelle}/Mehrfach",
                $"{treffer.ModusName}, Qualität {treffer.SignalQualitaet:P0}, Startsample {treffer.StartSample}, Offset {frequenzAbweichung}.");

            // Beacons among the extra hits are always processed. Frames go through full processing
            // only if they are classified as VollVerarbeiten, and otherwise they only appear in
            // the monitors and the diagnostics.
            if (treffer.LinkBake is not null)
            {
                VerarbeiteFb2LinkBake(treffer.LinkBake, treffer.RahmenText, $"{quelle}/Mehrfach");
            }
            else if (treffer.Rahmen is not null)
            {
                var mehrfachRxEinordnung = ErmittleFb2MehrfachRxEinordnung(treffer.Rahmen);
                FuegeDiagnoseHinzu("FB2-Mehrfach-RX", mehrfachRxEinordnung.ToString(), $"{BeschreibeFb2MehrfachRxTreffer(treffer)}: {BeschreibeFb2MehrfachRxEinordnung(mehrfachRxEinordnung)}");
                if (mehrfachRxEinordnung == Fb2MehrfachRxEinordnung.VollVerarbeiten)
                {
                    VerarbeiteFb2Rahmen(treffer.Rahmen, treffer.RahmenText, $"{quelle}/Mehrfach", treffer.SnrDb, treffer.FrequenzAbweichungHz);
                }
            }
        }

        // Hits beyond the first eight appear only in this count. For example, 11 extra hits leads
        // to 8 being processed and a note about 3 more.
        if (zusatzTreffer.Length > 8)
        {
            FuegeDiagnoseHinzu("FB2-Mehrfach-RX", "Begrenzt", $"{quelle}: {zusatzTreffer.Length - 8:N0} weitere Treffer wurden zur UI-Entlastung nur zusammengefasst.");
        }
    }

    /// <summary>
    /// Two hits count as the same when their keys match exactly.
    /// </summary>
    private static bool IstGleicherFb2RxTreffer(Fb2AudioEmpfangsErgebnis links, Fb2AudioEmpfangsErgebnis rechts)
    {
        return string.Equals(
            ErzeugeFb2RxTrefferSchluessel(links),
            ErzeugeFb2RxTrefferSchluessel(rechts),
            StringComparison.Ordinal);
    }

    /// <summary>
    /// Builds the key used for deduplication. Frames are keyed by mode, type, sequence, sender,
    /// recipient and payload checksum. Beacons are keyed by mode, callsign and creation time.
    /// Anything else is keyed by mode, start sample and a hash of the text; string hashes in .NET
    /// can differ between process runs, so this key is meant for comparison within one run.
    /// </summary>
    private static string ErzeugeFb2RxTrefferSchluessel(Fb2AudioEmpfangsErgebnis ergebnis)
    {
        if (ergebnis.Rahmen is { } rahmen)
        {
            var kopf = rahmen.Kopf;
            return $"R:{kopf.Modus}:{kopf.Art}:{kopf.Sequenznummer}:{kopf.Absender}:{kopf.Empfaenger}:{kopf.NutzdatenPruefsumme}";
        }

        if (ergebnis.LinkBake is not null)
        {
            return $"L:{ergebnis.Modus}:{ergebnis.LinkBake.Rufzeichen}:{ergebnis.LinkBake.ErzeugtUnix}";
        }

        return $"T:{ergebnis.Modus}:{ergebnis.StartSample}:{ergebnis.Text.GetHashCode(StringComparison.Ordinal)}";
    }

    /// <summary>
    /// Produces the short text used in monitor lines, taking the same precedence as the key: frame
    /// first, then beacon, then mode and start sample.
    /// </summary>
    private static string BeschreibeFb2MehrfachRxTreffer(Fb2AudioEmpfangsErgebnis ergebnis)
    {
        if (ergebnis.Rahmen is { } rahmen)
        {
            var kopf = rahmen.Kopf;
            return $"{kopf.Absender} → {kopf.Empfaenger}, Seq {kopf.Sequenznummer}, {Fb2ModusKatalog.Hole(kopf.Modus).Kurzname}";
        }

        if (ergebnis.LinkBake is not null)
        {
            return $"{ergebnis.LinkBake.Rufzeichen}, FB2L, {Fb2ModusKatalog.Hole(ergebnis.Modus).Kurzname}";
        }

        return $"{ergebnis.ModusName}, Start {ergebnis.StartSample}";
    }

    /// <summary>
    /// The order of the checks matters. A frame that decodes as a mesh forward is processed fully
    /// even when it carries the station's own callsign. After that, frames sent under the own
    /// callsign are only monitored. Frames addressed to the own station are processed fully, and
    /// everything else is only monitored.
    /// </summary>
    private Fb2MehrfachRxEinordnung ErmittleFb2MehrfachRxEinordnung(Fb2Rahmen rahmen)
    {
        if (VersucheFb2MeshWeiterleitungZuDekodieren(rahmen, out _, out _))
        {
            return Fb2MehrfachRxEinordnung.VollVerarbeiten;
        }

        if (rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return Fb2MehrfachRxEinordnung.NurMonitor;
        }

        if (IstAnEigeneStation(rahmen.Kopf.Empfaenger))
        {
            return Fb2MehrfachRxEinordnung.VollVerarbeiten;
        }

        return Fb2MehrfachRxEinordnung.NurMonitor;
    }
}
