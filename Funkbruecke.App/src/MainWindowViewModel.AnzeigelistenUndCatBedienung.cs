/*
 * Holds the lists the main window binds to and the commands that rescan CAT ports and audio
 * devices and drive the radio over CAT. Each list property is getter-only with an initializer, so
 * each view binding keeps the same collection instance for the view model's lifetime. The CAT
 * commands share the CatBeschaeftigt flag, which is set inside a try and always cleared in
 * finally. Several commands first check the link through PruefeCatVerbunden. Every outcome is
 * written twice, as a diagnosis row through FuegeDiagnoseHinzu and as a CAT monitor row through
 * FuegeCatMonitorHinzu, and commands that change VFO-A re-read the rig through
 * LeseCatStatusInternAsync.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Cat;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Hauptansicht der Funkbrücke. Kapselt CAT-Steuerung sowie Audio-Geräteliste und stellt sie der Avalonia-Oberfläche bereit.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Rows for the timeline of the field test report draft; starts empty and is filled elsewhere
    /// in the class.
    /// </summary>
    public ObservableCollection<FeldtestBerichtEntwurfZeitachsenZeile> FeldtestBerichtEntwurfZeitachse { get; } = [];

    /// <summary>
    /// The filter choices come from constants of FeldtestBerichtEntwurfSpeicher, not literals, so
    /// the offered text matches the values the store defines; the order here is the order offered
    /// in the view.
    /// </summary>
    public ObservableCollection<string> FeldtestArchivFilterOptionen { get; } = [
        FeldtestBerichtEntwurfSpeicher.ArchivFilterAlle,
        FeldtestBerichtEntwurfSpeicher.ArchivFilterAktuellerEntwurf,
        FeldtestBerichtEntwurfSpeicher.ArchivFilterZwischenstaende,
        FeldtestBerichtEntwurfSpeicher.ArchivFilterWarnungSperre,
        FeldtestBerichtEntwurfSpeicher.ArchivFilterFreigabeOk];

    /// <summary>
    /// Sort choices, built from the store's constants in the same way as the filter list above.
    /// </summary>
    public ObservableCollection<string> FeldtestArchivSortierOptionen { get; } = [
        FeldtestBerichtEntwurfSpeicher.ArchivSortierungNeuesteZuerst,
        FeldtestBerichtEntwurfSpeicher.ArchivSortierungAeltesteZuerst,
        FeldtestBerichtEntwurfSpeicher.ArchivSortierungStatus,
        FeldtestBerichtEntwurfSpeicher.ArchivSortierungQuelle];

    /// <summary>
    /// Archive rows shown under the chosen filter and sort option.
    /// </summary>
    public ObservableCollection<FeldtestArchivZeile> FeldtestArchivEintraege { get; } = [];

    public ObservableCollection<FeldtestDiagnoseZeile> FeldtestDiagnoseHinweise { get; } = [];

    /// <summary>
    /// From here on, each collection is one view list and starts empty.
    /// </summary>
    public ObservableCollection<Fb2BetriebsprofilZeile> Fb2Betriebsprofile { get; } = [];
    public ObservableCollection<FrequenzVorlageZeile> FrequenzVorlagen { get; } = [];
    public ObservableCollection<ProfilAuswahlZeile> GespeicherteProfile { get; } = [];
    public ObservableCollection<StatusKachel> StatusKacheln { get; } = [];
    public ObservableCollection<NachrichtenZeile> Nachrichten { get; } = [];
    public ObservableCollection<NachrichtenZeile> HauptChatVerlauf { get; } = [];
    public ObservableCollection<SendeAuftrag> Sendewarteschlange { get; } = [];
    public ObservableCollection<string> ZielRufzeichenAuswahl { get; } = [];
    public ObservableCollection<SendeTrockenlaufZeile> SendeTrockenlaufZeilen { get; } = [];
    public ObservableCollection<Fb2DirektFeldtestZeile> Fb2DirektFeldtestEreignisse { get; } = [];
    public ObservableCollection<Fb2LiveEreignisZeile> Fb2LiveEreignisse { get; } = [];
    public ObservableCollection<Fb2MeshModusentscheidungZeile> Fb2MeshModusentscheidungen { get; } = [];
    public ObservableCollection<Fb2FeldnachweisZeile> Fb2Feldnachweise { get; } = [];
    public ObservableCollection<ArqZeile> ArqEintraege { get; } = [];
    public ObservableCollection<TeilnehmerZeile> Teilnehmer { get; } = [];
    public ObservableCollection<LogbuchZeile> Logbuch { get; } = [];
    public ObservableCollection<FormularZeile> Formulare { get; } = [];
    public ObservableCollection<EmpfangenesFormularZeile> EmpfangeneFormulare { get; } = [];
    public ObservableCollection<DateiTransferZeile> DateiTransfers { get; } = [];
    public ObservableCollection<DateiSendePufferZeile> DateiSendePuffer { get; } = [];
    /// <summary>
    /// Literal filter labels with "Offen" first; changing a literal changes the offered text, so
    /// any code that compares a selection against it must change with it.
    /// </summary>
    public ObservableCollection<string> MeshDateiArbeitsFilterOptionen { get; } = ["Offen", "Alle", "Erledigt", "Fehler", "NACK"];
    public ObservableCollection<MeshDateiArbeitsZeile> MeshDateiArbeitsliste { get; } = [];
    public ObservableCollection<MeshDateiDetailZeile> MeshDateiDetails { get; } = [];
    public ObservableCollection<MeshLinkZeile> MeshLinks { get; } = [];
    public ObservableCollection<MeshRouteZeile> MeshRouten { get; } = [];
    public ObservableCollection<MeshErreichbarkeitZeile> MeshErreichbarkeiten { get; } = [];
    public ObservableCollection<MeshAusgangskorbZeile> MeshAusgangskorb { get; } = [];
    public ObservableCollection<Fb2MeshPraxisSchrittZeile> Fb2MeshPraxisSchritte { get; } = [];
    public ObservableCollection<Fb2LinkBakeNachbarZeile> Fb2LinkBakeNachbarn { get; } = [];
    public ObservableCollection<Fb2LinkBakeMeshAnbindungZeile> Fb2LinkBakeMeshAnbindungLinks { get; } = [];

    public ObservableCollection<Fb2ModusZeile> Fb2Modi { get; } = [];
    public ObservableCollection<Fb2SchmalbandZeile> Fb2SchmalbandEmpfehlungen { get; } = [];
    public ObservableCollection<Fb2SchmalbandProfilZeile> Fb2SchmalbandProfile { get; } = [];
    public ObservableCollection<Fb2SendeplanZeile> Fb2Sendeplan { get; } = [];
    /// <summary>
    /// Literal labels, not store constants, like the mesh file filter above.
    /// </summary>
    public ObservableCollection<string> Fb2LaborEreignisFilterOptionen { get; } = ["Alle", "WAV-RX", "deckungsgleich", "wartet", "CRC abweichend", "RXT ungültig", "Sperren/Hinweise"];
    public ObservableCollection<string> Fb2RxWavWiederanalyseVergleichFilterOptionen { get; } = ["Alle", "Auswahl", "P1 kritisch", "P2 Abweichung", "P3 beobachten", "P4 OK", "RXT ungültig", "CRC abweichend"];

    /// <summary>
    /// Filter labels for the RX field series balances; these too are plain literals.
    /// </summary>
    public ObservableCollection<string> Fb2RxWavRxFeldserienBilanzFilterOptionen { get; } = ["Alle", "Gemischte Felddaten", "Einheitliche Felddaten", "Gegenstation gemischt", "Testort gemischt", "Frequenz gemischt", "Betriebsart gemischt", "Echte Feldserie", "Abgeleitete Feldserie"];
    public ObservableCollection<Fb2LaborEreignisZeile> Fb2LaborEreignisse { get; } = [];
    public ObservableCollection<Fb2RxMassnahmeZeile> Fb2SchmalbandRxMassnahmen { get; } = [];
    public ObservableCollection<Fb2RxPruefberichtZeile> Fb2RxPruefberichte { get; } = [];
    public ObservableCollection<Fb2RxWavWiederanalyseBilanzZeile> Fb2RxWavWiederanalyseBilanz { get; } = [];
    public ObservableCollection<Fb2RxWavWiederanalyseVergleichZeile> Fb2RxWavWiederanalyseVergleich { get; } = [];
    public ObservableCollection<Fb2RxWavPruefberichtHistorieZeile> Fb2RxWavPruefberichtHistorie { get; } = [];
    public ObservableCollection<Fb2RxWavRxFeldserienBilanzZeile> Fb2RxWavRxFeldserienBilanzen { get; } = [];
    public ObservableCollection<Fb2RxWavRxEntscheidungZeile> Fb2RxWavRxEntscheidungen { get; } = [];
    public ObservableCollection<Fb2LaborModusZeile> Fb2LaborModi { get; } = [];
    /// <summary>
    /// These checklists all share the element type Fb2MvpBetriebsfreigabePunktZeile, one collection
    /// per checklist, so a row type change affects every one of them.
    /// </summary>
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpBetriebsfreigabePunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpSendeauftragPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpSendeauftragWavRxPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpKettenstatusPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpRxNachweisPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpTestTxPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpGegenstationsRxPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpRueckmeldungPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpManuelleAntwortPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpManuellerAntwortSendeauftragPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpAntwortEinzelschussPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpRundlaufPunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpTimeoutPunkte { get; } = [];
    public ObservableCollection<Fb2MvpAssistentSchrittZeile> Fb2MvpQsoAssistentSchritte { get; } = [];
    public ObservableCollection<Fb2MvpQsoProtokollZeile> Fb2MvpQsoProtokollHistorie { get; } = [];
    public ObservableCollection<Fb2MvpFeldtestAbnahmeProtokollZeile> Fb2MvpFeldtestAbnahmeProtokollHistorie { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpFeldtestAbnahmePunkte { get; } = [];
    public ObservableCollection<Fb2MvpBetriebsfreigabePunktZeile> Fb2MvpRueckmeldungRxPunkte { get; } = [];
    /// <summary>
    /// Step and checkpoint lists for the simplified FB2 views, one collection per walkthrough.
    /// </summary>
    public ObservableCollection<Fb2EinfachQsoSchrittZeile> EinfachFb2QsoEinfachSchritte { get; } = [];
    public ObservableCollection<Fb2RcCheckpunktZeile> EinfachFb2RcCheckpunkte { get; } = [];
    public ObservableCollection<Fb2RcTrockenlaufSchrittZeile> EinfachFb2RcTrockenlaufSchritte { get; } = [];
    public ObservableCollection<Fb2RcZweiStationenSchrittZeile> EinfachFb2RcZweiStationenSchritte { get; } = [];
    public ObservableCollection<Fb2RcMeshSchrittZeile> EinfachFb2RcMeshSchritte { get; } = [];
    public ObservableCollection<Fb2RcFb2lSchrittZeile> EinfachFb2RcFb2lSchritte { get; } = [];
    public ObservableCollection<Fb2RcPaketartenSchrittZeile> EinfachFb2RcPaketartenSchritte { get; } = [];
    public ObservableCollection<Fb2RcModusSchrittZeile> EinfachFb2RcModusSchritte { get; } = [];
    public ObservableCollection<Fb2LiveRxSchrittZeile> EinfachFb2LiveRxSchritte { get; } = [];
    public ObservableCollection<Fb2ZweiFensterSchrittZeile> EinfachFb2ZweiFensterSchritte { get; } = [];
    public ObservableCollection<Fb2ZweiStationenNachweisZeile> EinfachFb2FunkversuchNachweise { get; } = [];
    public ObservableCollection<Fb2ZweiStationenLiveSchrittZeile> EinfachFb2ZweiStationenLiveSchritte { get; } = [];

    /// <summary>
    /// Monitor and protocol lists; the FuegeCatMonitorHinzu and FuegeAudioMonitorHinzu calls below
    /// add their rows.
    /// </summary>
    public ObservableCollection<KanalwaechterZeile> KanalwaechterEreignisse { get; } = [];
    public ObservableCollection<DiagnoseZeile> Diagnose { get; } = [];
    public ObservableCollection<CatMonitorZeile> CatMonitor { get; } = [];
    public ObservableCollection<AudioMonitorZeile> AudioMonitor { get; } = [];
    public ObservableCollection<PaketMonitorZeile> PaketMonitor { get; } = [];
    public ObservableCollection<PaketMonitorZeile> HauptRxMonitor { get; } = [];
    public ObservableCollection<PaketMonitorZeile> HauptTxMonitor { get; } = [];
    public ObservableCollection<Fb1ArchivZeile> Meldungsarchiv { get; } = [];
    public ObservableCollection<HardwareTestProtokollZeile> HardwareTestProtokollHistorie { get; } = [];
    public ObservableCollection<HardwareTestSchritt> HardwareTestSchritte { get; } = [];
    public ObservableCollection<BetriebsProbelaufSchritt> BetriebsProbelaufSchritte { get; } = [];
    public ObservableCollection<BetriebsStartZeile> BetriebsStartSchritte { get; } = [];
    public ObservableCollection<RigPruefungAnzeigeZeile> RigPruefungZeilen { get; } = [];
    public ObservableCollection<AudioKalibrierungAnzeigeZeile> AudioKalibrierungZeilen { get; } = [];
    public ObservableCollection<StationsAbnahmeZeile> StationsAbnahmeZeilen { get; } = [];
    public ObservableCollection<MakroZeile> Makros { get; } = [];
    /// <summary>
    /// CommunityToolkit.Mvvm generates a bindable AktualisiereCatPortsCommand property from this
    /// method.
    /// </summary>
    [RelayCommand]
    private void AktualisiereCatPorts()
    {
        // The previous choice is read before the list is cleared, so it can be restored after the
        // refill.
        var bisherigerAuswahlPort = AusgewaehlterCatPort;
        VerfuegbareCatPorts.Clear();

        // Whatever CatPortSuche.ListePorts reports is taken in its own order; the first entry
        // becomes the default choice below.
        foreach (var port in CatPortSuche.ListePorts())
        {
            VerfuegbareCatPorts.Add(port);
        }

        // The scan reports only real serial ports. A chosen device path it does not report, such
        // as a pseudo-terminal /dev/pts/N from the profile, stays selectable while it exists.
        if (!string.IsNullOrWhiteSpace(bisherigerAuswahlPort)
            && !VerfuegbareCatPorts.Contains(bisherigerAuswahlPort)
            && File.Exists(bisherigerAuswahlPort))
        {
            VerfuegbareCatPorts.Add(bisherigerAuswahlPort);
        }

        // The fallback guarantees at least one entry, so the index access to
        // VerfuegbareCatPorts[0] below cannot fail.
        if (VerfuegbareCatPorts.Count == 0)
        {
            VerfuegbareCatPorts.Add("COM3");
            CatStatus = "Keine serielle Schnittstelle gefunden; COM3 als Vorgabe gesetzt.";
        }

        // Example: the previous choice "COM5" is not reported and is not an existing file, while
        // the scan gives "COM3, COM4"; then COM3 is selected. A null or empty previous choice also
        // takes the first entry.
        AusgewaehlterCatPort = VerfuegbareCatPorts.Contains(bisherigerAuswahlPort) ?
            bisherigerAuswahlPort :
            VerfuegbareCatPorts[0];
        // The monitor row lists every offered port, joined with ", ".
        FuegeCatMonitorHinzu("Ports", "Scan", string.Join(", ", VerfuegbareCatPorts), "fertig");
    }

    [RelayCommand]
    private void AktualisiereAudioGeraete()
    {
        // Only the device numbers are kept, because the refreshed lists are matched by Nummer and
        // not by object reference.
        var bisherigerEingang = AusgewaehlterAudioEingang?.Nummer;
        var bisherigerAusgang = AusgewaehlterAudioAusgang?.Nummer;

        AudioEingaenge.Clear();
        AudioAusgaenge.Clear();

        // Inputs and outputs are queried separately from the audio service and kept in the order
        // it returns them.
        foreach (var geraet in _audioDienst.ListeEingaenge())
        {
            AudioEingaenge.Add(geraet);
        }

        foreach (var geraet in _audioDienst.ListeAusgaenge())
        {
            AudioAusgaenge.Add(geraet);
        }

        // Example: input number 2 was chosen and the new list holds 0 and 2, so 2 stays chosen; if
        // 2 is gone, the first device is taken, and with an empty list the selection becomes null.
        AusgewaehlterAudioEingang = AudioEingaenge.FirstOrDefault(geraet => geraet.Nummer == bisherigerEingang)
                                    ?? AudioEingaenge.FirstOrDefault();
        AusgewaehlterAudioAusgang = AudioAusgaenge.FirstOrDefault(geraet => geraet.Nummer == bisherigerAusgang)
                                    ?? AudioAusgaenge.FirstOrDefault();

        // The "none found" text is used only when both lists are empty; one empty side still gives
        // the count message, e.g. "0 Eingang, 2 Ausgang".
        AudioStatus = AudioEingaenge.Count == 0 && AudioAusgaenge.Count == 0 ?
            "Keine Windows-Audiogeräte gefunden. Unter Linux bleibt die Audio-Schicht in Bereitschaft." :
            $"Audio-Geräte gefunden: {AudioEingaenge.Count} Eingang, {AudioAusgaenge.Count} Ausgang.";
        FuegeAudioMonitorHinzu("Scan", "Geräte", AudioStatus);
    }

    [RelayCommand]
    private async Task VerbindeOderTrenneCat()
    {
        // A call that comes while another CAT operation holds the busy flag returns without doing
        // anything and without a message.
        if (CatBeschaeftigt)
        {
            return;
        }

        try
        {
            // The flag is set inside the try, so the finally block clears it on success, on
            // failure and on an early exit alike.
            CatBeschaeftigt = true;

            // One command both connects and disconnects; the current CatVerbunden value picks the
            // direction.
            if (CatVerbunden)
            {
                await _catSteuerung.TrenneAsync();
                CatVerbunden = false;
                CatSchaltflaechenText = "Verbinden";
                // Only the displayed PTT flag is cleared here, after the link is closed; no CAT
                // command is sent for it.
                PttAktiv = false;
                CatStatus = $"CAT getrennt: {AusgewaehlterCatPort}";
                FuegeDiagnoseHinzu("CAT", "OK", "Verbindung getrennt, PTT vorher deaktiviert.");
                FuegeCatMonitorHinzu("CAT", "Trennen", AusgewaehlterCatPort, "OK");
            }
            else
            {
                // The returned snapshot carries the first rig reply; its LetzteAntwort appears in
                // both log rows below.
                var momentaufnahme = await _catSteuerung.VerbindeAsync(AusgewaehlterCatPort, AusgewaehlteBaudrate);
                CatVerbunden = true;
                CatSchaltflaechenText = "Trennen";
                // The snapshot is applied before the status text and logs, so the display already
                // shows the rig state when the logs are written.
                UebernehmeCatMomentaufnahme(momentaufnahme);
                CatStatus = $"CAT verbunden: {AusgewaehlterCatPort} mit {AusgewaehlteBaudrate} Baud";
                FuegeDiagnoseHinzu("CAT", "OK", $"FT-991A antwortet auf {YaesuCatBefehlssatz.LeseVfoAFrequenz()} mit {momentaufnahme.LetzteAntwort}");
                FuegeCatMonitorHinzu("CAT", YaesuCatBefehlssatz.LeseVfoAFrequenz(), momentaufnahme.LetzteAntwort, "verbunden");
                // A full status read follows; if it throws, the link is already open, and the
                // catch block then reports the error while keeping the connected state.
                await LeseCatStatusInternAsync();
            }
        }
        catch (Exception ex)
        {
            // After any failure the flag is read back from the CAT controller instead of being
            // guessed, because the error may come before or after the port was opened.
            CatVerbunden = _catSteuerung.IstVerbunden;
            // The button text is derived from the read-back flag, so the button and the real link
            // state stay in step.
            CatSchaltflaechenText = CatVerbunden ? "Trennen" : "Verbinden";
            CatStatus = $"CAT-Fehler: {ex.Message}";
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", "Verbindung", AusgewaehlterCatPort, ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private async Task LeseCatStatus()
    {
        // Returns at once when PruefeCatVerbunden reports false; no busy flag is set in that case.
        if (!PruefeCatVerbunden())
        {
            return;
        }

        // Same status read as after connecting and as in CatTest.
        await LeseCatStatusInternAsync();
    }

    [RelayCommand]
    private async Task SetzeFrequenz()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            // Parsing happens inside the try, so invalid input ends in the catch block, which logs
            // the raw input text.
            var frequenz = CatFrequenzFormatierer.ParseFrequenzHz(FrequenzEingabe);
            // The command string is built only for the monitor row; the send itself goes through
            // SetzeVfoAFrequenzAsync.
            var statusBefehl = YaesuCatBefehlssatz.SetzeVfoAFrequenz(frequenz);
            await _catSteuerung.SetzeVfoAFrequenzAsync(frequenz);
            // The rig sends no answer to a set command, which is why the row says none is
            // expected.
            FuegeCatMonitorHinzu("TX", statusBefehl, "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("CAT", "OK", $"VFO-A auf {CatFrequenzFormatierer.FormatiereHz(frequenz)} gesetzt.");
            // A status read follows, so the shown frequency comes from the rig and not from the
            // typed input.
            await LeseCatStatusInternAsync();
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", "Frequenz setzen", FrequenzEingabe, ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private void UebernehmeFrequenzVorlage()
    {
        // Without a selected template only the template status text changes; frequency and profile
        // stay as they are.
        if (AusgewaehlteFrequenzVorlage is null)
        {
            FrequenzVorlageStatus = "Bitte zuerst eine Frequenzvorlage auswählen.";
            return;
        }

        var vorlage = AusgewaehlteFrequenzVorlage;
        // The input field receives plain hertz digits, e.g. 14070000 for 14.070 MHz, so a later
        // SetzeFrequenz parses exactly the template's value.
        FrequenzEingabe = vorlage.FrequenzHz.ToString();
        FrequenzAnzeige = CatFrequenzFormatierer.FormatiereHz(vorlage.FrequenzHz);
        // Profile and start mode are both optional in a template; missing ones leave the current
        // settings untouched.
        if (vorlage.Fb2Betriebsprofil is { } profil)
        {
            SetzeFb2Betriebsprofil(profil);
        }

        if (vorlage.Fb2StartModus is { } startModus)
        {
            // The lab mode list is rebuilt before the lookup, so the search runs over rows that
            // match the profile just set.
            AktualisiereFb2LaborModi();
            // If no row has the start mode, the current selection is kept.
            AusgewaehlterFb2LaborModus = Fb2LaborModi.FirstOrDefault(zeile => zeile.Modus == startModus) ?? AusgewaehlterFb2LaborModus;
        }

        var bandbeschreibung = AmateurfunkBandplan.BeschreibeFrequenz(vorlage.FrequenzHz);
        // The check runs after SetzeFb2Betriebsprofil, so ErmittleFb2Betriebsprofil already
        // returns the template's profile when it has one; the mode is the template's start mode,
        // or the current selection when it has none.
        var pruefung = Fb2Frequenzprofile.Pruefe(
            vorlage.FrequenzHz,
            ErmittleFb2Betriebsprofil(),
            vorlage.Fb2StartModus ?? ErmittleAusgewaehltenFb2LaborModus());
        FrequenzVorlageStatus = $"{vorlage.Name} übernommen: {FrequenzAnzeige}. {bandbeschreibung}. {Fb2Frequenzprofile.BeschreibePruefung(pruefung)} {vorlage.Hinweis}";
        // No CAT traffic happens here; the rig only changes when the user runs the frequency set
        // command.
        CatStatus = $"Frequenzvorlage bereit: {vorlage.Band} {FrequenzAnzeige}. CAT-Senden erst mit „Setzen“. ";
        // The send safety check is re-run for its side effects on the view; its out result is
        // discarded.
        PruefeSendesicherheit(out _);
        FuegeDiagnoseHinzu("Frequenz", "Vorlage", FrequenzVorlageStatus);
    }

    [RelayCommand]
    private async Task SetzeDataUsb()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            // The mode display and the status tile change only after the send returns; a failure
            // leaves them as they were.
            await _catSteuerung.SetzeDataUsbAsync();
            BetriebsartAnzeige = "DATA-USB";
            FuegeCatMonitorHinzu("TX", YaesuCatBefehlssatz.SetzeDataUsb(), "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("CAT", "OK", "Betriebsart DATA-USB gesetzt.");
            AktualisiereStatusKachel("Rig", "FT-991A", "DATA-USB · VFO A");
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", YaesuCatBefehlssatz.SetzeDataUsb(), "-", ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private async Task SetzeLeistung()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            // The power value is sent first; the command string after it is built only for the
            // monitor row.
            await _catSteuerung.SetzeLeistungAsync(SendeleistungWatt);
            var verifizierterBefehl = YaesuCatBefehlssatz.SetzeLeistung(SendeleistungWatt);
            AktualisiereStatusKachel("Leistung", $"{SendeleistungWatt} W", "per CAT gesetzt");
            FuegeCatMonitorHinzu("TX", verifizierterBefehl, "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("CAT", "OK", $"Sendeleistung auf {SendeleistungWatt} W gesetzt.");
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", "Leistung setzen", $"{SendeleistungWatt} W", ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private async Task TunerUmschalten()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            // The target is the opposite of the displayed state; TunerAktiv itself changes only
            // after the send succeeds.
            var zielwert = !TunerAktiv;
            await _catSteuerung.SetzeTunerAsync(zielwert);
            TunerAktiv = zielwert;
            var verifizierterBefehl = YaesuCatBefehlssatz.SetzeTuner(zielwert);
            AktualisiereStatusKachel("Tuner", zielwert ? "aktiv" : "aus", "per CAT gesetzt");
            FuegeCatMonitorHinzu("TX", verifizierterBefehl, "keine Antwort erwartet", "gesendet");
            FuegeDiagnoseHinzu("CAT", "OK", zielwert ?
                "Antennentuner aktiviert." :
                "Antennentuner deaktiviert.");
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            // On failure TunerAktiv is unchanged, so this logs the attempted state: currently off
            // gives "ein".
            FuegeCatMonitorHinzu("CAT", "Tuner", TunerAktiv ? "aus" : "ein", ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private async Task KopiereVfoANachB()
    {
        // Copying VFO-A to VFO-B leaves VFO-A as it is, so unlike the two commands below no status
        // read follows.
        await SendeCatEinfachAsync(YaesuCatBefehlssatz.KopiereVfoANachB(), "VFO-A nach VFO-B kopiert.");
    }

    [RelayCommand]
    private async Task KopiereVfoBNachA()
    {
        await SendeCatEinfachAsync(YaesuCatBefehlssatz.KopiereVfoBNachA(), "VFO-B nach VFO-A kopiert.");
        // VFO-A has changed, so the status is read again to refresh the display.
        await LeseCatStatusInternAsync();
    }

    [RelayCommand]
    private async Task TauscheVfos()
    {
        await SendeCatEinfachAsync(YaesuCatBefehlssatz.TauscheVfos(), "VFO-A und VFO-B getauscht.");
        await LeseCatStatusInternAsync();
    }

    [RelayCommand]
    private async Task SplitVorbereiten()
    {
        // Sends the same command as the A-to-B copy; only the diagnosis message differs.
        await SendeCatEinfachAsync(YaesuCatBefehlssatz.KopiereVfoANachB(), "Split vorbereitet: VFO-A wurde nach VFO-B kopiert.");
    }

    [RelayCommand]
    private async Task LeseVfoB()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        try
        {
            CatBeschaeftigt = true;
            // The VFO-B frequency is only logged; no displayed frequency field is changed.
            var frequenz = await _catSteuerung.LeseVfoBFrequenzAsync();
            FuegeDiagnoseHinzu("CAT", "OK", $"VFO-B: {CatFrequenzFormatierer.FormatiereHz(frequenz)}");
            FuegeCatMonitorHinzu("RX", YaesuCatBefehlssatz.LeseVfoBFrequenz(), CatFrequenzFormatierer.FormatiereHz(frequenz), "OK");
        }
        catch (Exception ex)
        {
            FuegeDiagnoseHinzu("CAT", "Fehler", ex.Message);
            FuegeCatMonitorHinzu("CAT", YaesuCatBefehlssatz.LeseVfoBFrequenz(), "-", ex.Message);
        }
        finally
        {
            CatBeschaeftigt = false;
        }
    }

    [RelayCommand]
    private async Task CatTest()
    {
        if (!PruefeCatVerbunden())
        {
            return;
        }

        // Same path as LeseCatStatus: a connection check, then one status read.
        await LeseCatStatusInternAsync();
    }

}
