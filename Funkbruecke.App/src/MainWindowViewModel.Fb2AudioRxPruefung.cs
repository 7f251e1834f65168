/*
 * Takes a snapshot of the audio input buffer, demodulates it off the UI thread, and publishes the
 * outcome to the status properties, the lab overview, the diagnostics and the audio and packet
 * monitors. PruefeFb2AudioRx decodes one given mode. PruefeFb2AudioRxSuche tries the modes from
 * ErmittleFb2LaborSuchModi and continues with the best result. Both stop early with a status and a
 * next-step hint when the input is inactive or the snapshot is shorter than 24000 samples. After a
 * decode attempt, the result is compared with _fb2LaborRxErwartung. A successful decode hands its
 * link beacon or frame to the shared processing methods.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private enum Fb2MehrfachRxEinordnung
    {
        VollVerarbeiten = 0,
        NurMonitor = 1,
    }

    /// <summary>
    /// Decodes the buffered audio in exactly one mode. The guards run in a fixed order: lab
    /// permission for the mode, then an active input, then enough samples. Only the first failing
    /// guard is reported, and no demodulation happens in any of these cases.
    /// </summary>
    private async Task PruefeFb2AudioRx(Fb2UebertragungsModus modus)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        // The lock reason comes from the out parameter. It is shown as both the RX status and the
        // demodulator status, and it is logged as a lock ("Sperre") rather than a hint.
        if (!PruefeFb2LaborModusErlaubt(modus, out var sperrGrund))
        {
            Fb2AudioRxStatus = sperrGrund;
            DemodulatorStatus = Fb2AudioRxStatus;
            AktualisiereFb2LaborUebersicht("RX-Audio", modus, null, null, null, Fb2AudioRxStatus, "Passendes FB2-Betriebsprofil wählen oder schmaleren RX-Modus nutzen.", null, null);
            FuegeDiagnoseHinzu("FB2-Audio-RX", "Sperre", Fb2AudioRxStatus);
            return;
        }

        if (!AudioEingangAktiv)
        {
            Fb2AudioRxStatus = "FB2-Audio-RX " + definition.AnzeigeName + ": Audioeingang ist nicht aktiv.";
            AktualisiereFb2LaborUebersicht("RX-Audio", modus, null, null, null, Fb2AudioRxStatus, "Audioeingang starten und RX-Puffer füllen.", null, null);
            FuegeDiagnoseHinzu("FB2-Audio-RX", "Hinweis", Fb2AudioRxStatus);
            return;
        }

        var snapshot = ErzeugeFb2AudioRxSnapshot();
        // 24000 samples is half a second at the 48000 Hz rate passed to the demodulator below.
        if (snapshot.Length < 24000)
        {
            Fb2AudioRxStatus = "FB2-Audio-RX " + definition.AnzeigeName + ": zu wenig Audio im Puffer.";
            AktualisiereFb2LaborUebersicht("RX-Audio", modus, null, null, null, Fb2AudioRxStatus, "Noch kurz Audio sammeln oder Testaudio erneut ausgeben.", null, null);
            FuegeDiagnoseHinzu("FB2-Audio-RX", "Hinweis", Fb2AudioRxStatus);
            return;
        }

        Fb2AudioRxStatus = $"FB2-Audio-RX prüft {definition.AnzeigeName}: {snapshot.Length} Samples aus dem Eingangspuffer.";
        if (_fb2LaborRxErwartung is not null)
        {
            Fb2LaborRxVergleichStatus = $"RX-Vergleich läuft: erwartet {_fb2LaborRxErwartung.ModusName}, Sequenz {_fb2LaborRxErwartung.Sequenznummer}.";
        }

        // The fifth argument is the snapshot duration in seconds, for example 72000 samples /
        // 48000 = 1.5 s. Sequence and quality stay null until a result exists.
        AktualisiereFb2LaborUebersicht("RX-Audio", modus, null, null, snapshot.Length / 48000d, Fb2AudioRxStatus, "Warte auf RX-Ergebnis.", null, null);
        FuegeAudioMonitorHinzu("FB2-RX", definition.Kurzname, Fb2AudioRxStatus);

        // Task.Run keeps the demodulation off the calling thread. The frequency correction is read
        // inside the lambda, so it is taken at the moment the worker starts.
        var ergebnis = await Task.Run(() => _fb2LaborUebertragung.EmpfangeAudioSamples(snapshot, modus, 48000, ErmittleFb2RxFrequenzKorrekturHz(), true));
        LetzterDemodulierterText = ergebnis.Text;
        // Quality is a fraction scaled to percent, rounded and clamped to 0..100. For example,
        // 0.874 becomes 87, and 1.2 becomes 100.
        LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(ergebnis.SignalQualitaet * 100d), 0d, 100d);
        // A failed result is still compared with the expectation, so the comparison status and
        // next action explain the mismatch. The received frame text and the live samples are left
        // untouched in this case.
        if (!ergebnis.Erfolgreich)
        {
            var fehlVergleich = Fb2LaborUebertragung.VergleicheRxErgebnis(_fb2LaborRxErwartung, ergebnis);
            UebernehmeFb2LaborRxVergleich(fehlVergleich);
            Fb2AudioRxStatus = ergebnis.Meldung + " " + fehlVergleich.Status;
            DemodulatorStatus = ergebnis.Meldung;
            AktualisiereFb2LaborUebersicht("RX-Audio", modus, null, ergebnis.SignalQualitaet, null, Fb2AudioRxStatus, fehlVergleich.NaechsteAktion, null, null);
            FuegeDiagnoseHinzu("FB2-Audio-RX", "Suche", Fb2AudioRxStatus);
            FuegePaketMonitorHinzu("RX", "-", "FB2-" + definition.Kurzname, Fb2AudioRxStatus);
            return;
        }

        EmpfangsRahmenEingabe = ergebnis.RahmenText;
        // The live sample buffer is cleared only after a decoded result, so a failed attempt
        // leaves the collected samples in place.
        _liveRxSamples.Clear();
        var vergleich = Fb2LaborUebertragung.VergleicheRxErgebnis(_fb2LaborRxErwartung, ergebnis);
        UebernehmeFb2LaborRxVergleich(vergleich);
        Fb2AudioRxStatus = ergebnis.Meldung + " " + vergleich.Status;
        DemodulatorStatus = ergebnis.Meldung;
        // The sequence number comes from the frame header when a frame exists, otherwise from the
        // link beacon. It is null when neither is present.
        ushort? sequenz = ergebnis.Rahmen is null
            ? ergebnis.LinkBake?.Sequenznummer
            : ergebnis.Rahmen.Kopf.Sequenznummer;
        AktualisiereFb2LaborUebersicht("RX-Audio", modus, sequenz, ergebnis.SignalQualitaet, null, Fb2AudioRxStatus, vergleich.NaechsteAktion, null, null);
        FuegeAudioMonitorHinzu("FB2-RX", definition.Kurzname, $"{ergebnis.SymbolAnzahl} Symbole, Qualität {ergebnis.SignalQualitaet:P0}, Startsample {ergebnis.StartSample}.");

        // A link beacon takes precedence. When a result carries both, only the beacon is processed
        // and the frame is skipped.
        if (ergebnis.LinkBake is not null)
        {
            VerarbeiteFb2LinkBake(ergebnis.LinkBake, ergebnis.RahmenText, "FB2-Audio-RX " + definition.Kurzname);
            return;
        }

        if (ergebnis.Rahmen is not null)
        {
            VerarbeiteFb2Rahmen(ergebnis.Rahmen, ergebnis.RahmenText, "FB2-Audio-RX " + definition.Kurzname, ergebnis.SnrDb, ergebnis.FrequenzAbweichungHz);
        }
    }

    /// <summary>
    /// Searches the buffered audio across several modes and continues with the best result. Before
    /// a mode is chosen, the overview is reported under the 8-FSK standard mode with the marker "AUTO".
    /// </summary>
    [RelayCommand]
    private async Task PruefeFb2AudioRxSuche()
    {
        // The search modes and their text are computed before any guard, so even the early exits
        // can list the modes that would have been tried.
        var suchModi = ErmittleFb2LaborSuchModi();
        var modiText = FormatiereFb2LaborModi(suchModi);
        if (!AudioEingangAktiv)
        {
            Fb2AudioRxStatus = "FB2-RX-Suche: Audioeingang ist nicht aktiv.";
            AktualisiereFb2LaborUebersicht("RX-Suche", Fb2UebertragungsModus.AchtFsk, null, null, null, Fb2AudioRxStatus, "Audioeingang starten und RX-Puffer füllen.", modiText, "AUTO");
            FuegeDiagnoseHinzu("FB2-RX-Suche", "Hinweis", Fb2AudioRxStatus);
            return;
        }

        var snapshot = ErzeugeFb2AudioRxSnapshot();
        if (snapshot.Length < 24000)
        {
            Fb2AudioRxStatus = "FB2-RX-Suche: zu wenig Audio im Puffer.";
            AktualisiereFb2LaborUebersicht("RX-Suche", Fb2UebertragungsModus.AchtFsk, null, null, null, Fb2AudioRxStatus, "Noch kurz Audio sammeln oder Testaudio erneut ausgeben.", modiText, "AUTO");
            FuegeDiagnoseHinzu("FB2-RX-Suche", "Hinweis", Fb2AudioRxStatus);
            return;
        }

        Fb2AudioRxStatus = $"FB2-RX-Suche prüft {modiText}: {snapshot.Length} Samples aus dem Eingangspuffer.";
        if (_fb2LaborRxErwartung is not null)
        {
            Fb2LaborRxVergleichStatus = $"RX-Vergleich läuft: erwartet {_fb2LaborRxErwartung.ModusName}, Sequenz {_fb2LaborRxErwartung.Sequenznummer}.";
        }

        AktualisiereFb2LaborUebersicht("RX-Suche", Fb2UebertragungsModus.AchtFsk, null, null, snapshot.Length / 48000d, Fb2AudioRxStatus, "Warte auf automatische Auswertung: " + modiText + ".", modiText, "AUTO");
        FuegeAudioMonitorHinzu("FB2-RX", "AUTO", Fb2AudioRxStatus);

        // The expectation is passed into the search as well as used for the comparison afterwards.
        // The rate and frequency correction match the single-mode path.
        var suchErgebnis = await Task.Run(() => _fb2LaborUebertragung.SucheAudioSamples(snapshot, suchModi, _fb2LaborRxErwartung, 48000, ErmittleFb2RxFrequenzKorrekturHz(), true));
        var bestes = suchErgebnis.BestesErgebnis;
        var versuche = FormatiereFb2RxSuchVersuche(suchErgebnis.Ergebnisse);
        // A null best result means the search produced no candidate at all, so there is no mode,
        // quality or demodulated text to show. The formatted attempts are not used on this path.
        if (bestes is null)
        {
            Fb2AudioRxStatus = suchErgebnis.Meldung;
            DemodulatorStatus = suchErgebnis.Meldung;
            AktualisiereFb2LaborUebersicht("RX-Suche", Fb2UebertragungsModus.AchtFsk, null, null, null, Fb2AudioRxStatus, "Audioeingang und Testaudio prüfen, dann Suche wiederholen.", modiText, "AUTO");
            FuegeDiagnoseHinzu("FB2-RX-Suche", "Suche", Fb2AudioRxStatus);
            return;
        }

        LetzterDemodulierterText = bestes.Text;
        LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(bestes.SignalQualitaet * 100d), 0d, 100d);
        var vergleich = Fb2LaborUebertragung.VergleicheRxErgebnis(_fb2LaborRxErwartung, bestes);
        UebernehmeFb2LaborRxVergleich(vergleich);
        // A best candidate can exist while the search or the candidate itself failed. In that case
        // the overview switches to the candidate's mode, but no sequence number is reported and
        // received input is not taken over.
        if (!suchErgebnis.Erfolgreich || !bestes.Erfolgreich)
        {
            Fb2AudioRxStatus = $"{suchErgebnis.Meldung} Versuche: {versuche}. {vergleich.Status}";
            DemodulatorStatus = suchErgebnis.Meldung;
            AktualisiereFb2LaborUebersicht("RX-Suche", bestes.Modus, null, bestes.SignalQualitaet, null, Fb2AudioRxStatus, vergleich.NaechsteAktion, modiText, "AUTO");
            FuegeDiagnoseHinzu("FB2-RX-Suche", "Suche", Fb2AudioRxStatus);
            FuegePaketMonitorHinzu("RX", "-", "FB2-AUTO", Fb2AudioRxStatus);
            return;
        }

        EmpfangsRahmenEingabe = bestes.RahmenText;
        _liveRxSamples.Clear();
        // On success the RX status carries the search message and the attempt list, while the
        // demodulator status takes the chosen result's own message.
        Fb2AudioRxStatus = $"{suchErgebnis.Meldung} Versuche: {versuche}. {vergleich.Status}";
        DemodulatorStatus = bestes.Meldung;
        ushort? sequenz = bestes.Rahmen is null
            ? bestes.LinkBake?.Sequenznummer
            : bestes.Rahmen.Kopf.Sequenznummer;
        // The last two arguments are null here instead of the mode list and "AUTO", so the
        // overview shows the chosen mode without the search marker.
        AktualisiereFb2LaborUebersicht("RX-Suche", bestes.Modus, sequenz, bestes.SignalQualitaet, null, Fb2AudioRxStatus, vergleich.NaechsteAktion, null, null);
        FuegeAudioMonitorHinzu("FB2-RX", "AUTO", $"{bestes.ModusName} gewählt. {bestes.SymbolAnzahl} Symbole, Qualität {bestes.SignalQualitaet:P0}, Startsample {bestes.StartSample}.");
        // Further hits in the search result are handed on before the best result's beacon or frame
        // is processed, with the best result passed along for reference.
        VerarbeiteFb2MehrfachRxTreffer(suchErgebnis, "FB2-RX-Suche", bestes);

        if (bestes.LinkBake is not null)
        {
            VerarbeiteFb2LinkBake(bestes.LinkBake, bestes.RahmenText, "FB2-RX-Suche");
            return;
        }

        if (bestes.Rahmen is not null)
        {
            // As in the single-mode path, the frame is processed only when no link beacon was
            // found, and it carries its SNR and frequency offset along.
            VerarbeiteFb2Rahmen(bestes.Rahmen, bestes.RahmenText, "FB2-RX-Suche", bestes.SnrDb, bestes.FrequenzAbweichungHz);
        }
    }
}
