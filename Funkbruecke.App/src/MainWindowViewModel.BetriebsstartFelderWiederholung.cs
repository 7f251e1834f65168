/*
 * Holds the observable display state of the main window view model: status, detail and next-step
 * texts for the hardware test, the operation-start trial run, the rig check, the audio
 * calibration, the station acceptance, the message archive and the field test, plus two flags.
 * CommunityToolkit.Mvvm's source generator turns each [ObservableProperty] field into a public
 * PascalCase property whose setter raises PropertyChanged, so bound views refresh when a new value
 * is assigned through it. The initializers set the texts shown before any step has run.
 */
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Utilities;
using Funkbruecke.Core.Archives;
using Funkbruecke.Core.Audio;
using Funkbruecke.Core.Firmware;
using Funkbruecke.Core.LinuxRadio;
using Funkbruecke.Core.Mesh;
using Funkbruecke.Core.Packages;
using Funkbruecke.Core.Platform;
using Funkbruecke.Core.Security;
using Funkbruecke.Core.Services;
using Funkbruecke.Infrastructure.Archives;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Firmware;
using Funkbruecke.Infrastructure.LinuxRadio;
using Funkbruecke.Infrastructure.Mesh;
using Funkbruecke.Infrastructure.Packages;
using Funkbruecke.Infrastructure.Platform;
using Funkbruecke.Infrastructure.Security;
using Funkbruecke.Infrastructure.Storage;
using Funkbruecke.Infrastructure.Updates;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Code should assign the generated HardwareTestFokusStatus property rather than this field,
    /// because writing the field directly skips the change notification and the view keeps showing
    /// the old text.
    /// </summary>
    [ObservableProperty]
    private string hardwareTestFokusStatus = "Noch kein Hardwaretest. Bitte beginnen.";

    [ObservableProperty]
    private string hardwareTestFokusDetail = "Beginnen Sie mit Schritt 1: Pi finden oder HQD-Karte verbinden.";

    [ObservableProperty]
    private string hardwareTestSicherheitsregel = "Bevor Sie auf Prüfen klicken: Externe Last portionsweise erhöhen und vor jedem Test entlasten.";

    [ObservableProperty]
    private string hardwareTestProtokollStatus = "Noch kein Protokollexport. Erst Hardwaretest ausführen, dann exportieren.";

    [ObservableProperty]
    private string hardwareTestProtokollHistorieStatus = "Noch keine Protokoll-Historie.";

    /// <summary>
    /// Starts as an empty string, so the preview area has no text until a value is assigned.
    /// </summary>
    [ObservableProperty]
    private string hardwareTestProtokollVorschau = string.Empty;

    /// <summary>
    /// A bool field with no initializer defaults to false, so audio output starts out not released.
    /// </summary>
    [ObservableProperty]
    private bool hardwareTestAudioAusgabeFreigegeben;

    [ObservableProperty]
    private string betriebsProbelaufStatus = "Bereit: Wenn PTT, Teleskopdipol und CDC grün sind, Probelauf starten.";

    [ObservableProperty]
    private string betriebsStartMeldung = "Alles links grün, hinten DC und RF verbunden, Antennenbereich frei, Probelauf starten.";

    [ObservableProperty]
    private string betriebsStartNaechsteAktion = "CDC/PTT-Zugang prüfen, RF-Test vorbereiten, danach Probelauf starten.";

    [ObservableProperty]
    private string betriebsStartProbelaufFreigabe = "Nicht bereit: geschützter RF-Probelauf nach den Prüfungen.";

    [ObservableProperty]
    private string rigPruefungMeldung = "Rig-Prüfung noch nicht ausgeführt.";

    [ObservableProperty]
    private string rigPruefungNaechsteAktion = "CI-V/USB-Erkennung prüfen und Adresse des Funkgeräts eintragen.";

    [ObservableProperty]
    private string audioKalibrierungMeldung = "Audio-Kalibrierung noch nicht ausgeführt.";

    [ObservableProperty]
    private string audioKalibrierungNaechsteAktion = "Interne USB-Audio-Outputs scannen und Lautsprechermix prüfen.";

    /// <summary>
    /// Defaults to false, so the trial run counts as not running at start.
    /// </summary>
    [ObservableProperty]
    private bool betriebsProbelaufLaeuft;

    /// <summary>
    /// The initial caption is the start label, which fits the trial-run flag above starting as
    /// false.
    /// </summary>
    [ObservableProperty]
    private string betriebsProbelaufSchaltflaechenText = "Probelauf starten";

    [ObservableProperty]
    private string stationsAbnahmeMeldung = "Noch nicht abgenommen: Snapshot ausführen, prüfen, dann abnehmen.";

    [ObservableProperty]
    private string letztesAbnahmeProtokoll = "Noch kein Abnahmeprotokoll gespeichert.";

    /// <summary>
    /// Starts empty, so no search term is set when the archive first loads.
    /// </summary>
    [ObservableProperty]
    private string archivSuchtext = string.Empty;

    [ObservableProperty]
    private string meldungsarchivStatus = "Archiv wird geladen ...";

    [ObservableProperty]
    private string letzterArchivExport = "Noch kein Archivexport erstellt.";

    [ObservableProperty]
    private string feldtestExportStatus = "Noch kein Feldtest-Dossier erstellt.";

    [ObservableProperty]
    private string letzterFeldtestExport = "Noch kein Feldtest-Dossier erstellt.";

    [ObservableProperty]
    private string feldtestBetaStatus = "Noch keine Beta-Prüfung gestartet.";

    [ObservableProperty]
    private string feldtestBetaFunkdatenStatus = "Funkdaten noch nicht geprüft.";

    [ObservableProperty]
    private string feldtestBetaFunkspurNacharbeitStatus = "Erst nach Prüfung handeln.";

    [ObservableProperty]
    private string meshNeustartStatus = "Pi-Mesh-Netzwerk wird nach Einrichtung vorbereitet.";

    [ObservableProperty]
    private string feldtestSimulationStatus = "Noch nicht gestartet: trockenen Gerätedurchlauf starten.";

    [ObservableProperty]
    private string feldtestBetaKurzstartStatus = "Noch nicht bereit: Beta-Kurzstart prüfen.";

    /// <summary>
    /// As with every field here, the generator names the property by capitalising the first letter,
    /// giving FeldtestBetaNachweisPaketStatus for bindings and code.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaNachweisPaketStatus = "Noch nicht vorbereitet: Nachweis-Paket erstellen.";
}
