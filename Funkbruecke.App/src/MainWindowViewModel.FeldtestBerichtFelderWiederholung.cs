/*
 * Holds part of the main window view model's bindable state: status texts with their starting
 * messages, on/off flags, free-text report and team fields, and the selected rows of two lists.
 * CommunityToolkit's source generator turns each [ObservableProperty] field into a public property
 * with the first letter capitalised, for example feldtestBerichtStatus into FeldtestBerichtStatus,
 * which raises PropertyChanged when set. Other parts of this partial class and the bindings should
 * go through the generated properties, because writing a field directly raises no notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.App.Routing;
using Funkbruecke.App.Shortcuts;
using Funkbruecke.App.Services;
using Funkbruecke.Core.Events;
using Funkbruecke.Core.Health;
using Funkbruecke.Core.Logs;
using Funkbruecke.Core.Messaging;
using Funkbruecke.Core.Models;
using Funkbruecke.Core.Optimization;
using Funkbruecke.Core.Ports;
using Funkbruecke.ConfigBundles;
using Funkbruecke.Core.Security;
using Funkbruecke.Core.Settings;
using Funkbruecke.Core.Shortcuts;
using Funkbruecke.Core.Template;
using Funkbruecke.Core.Resilience;
using Funkbruecke.Core.MultiSlave;
using Funkbruecke.Core.Messaging.Formats;
using Funkbruecke.Core.Services;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenFokusStatus = "Nur blockierende Feldtestdaten starten den offenen Feldtestdaten-Vertrag.";

    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenFilterStatus = "Zeigt alle offenen Feldtestdaten der produktiven Beta-Datei.";

    /// <summary>
    /// A bool field with no initializer starts as false, so this flag starts switched off.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaOffeneFeldtestdatenNurBlockierende;

    [ObservableProperty]
    private string feldtestBetaExportpaketPruefungStatus = "Exportpaket wurde noch nicht geprüft.";

    [ObservableProperty]
    private string feldtestBetaProbelaufStatus = "Noch kein Feldtest-Probelauf ausgewertet.";

    /// <summary>
    /// Starts as an empty string rather than null, like the other text fields here that have no
    /// starting message.
    /// </summary>
    [ObservableProperty]
    private string feldteamTeilnehmerBestaetigung = string.Empty;

    [ObservableProperty]
    private string feldteamStandort = string.Empty;

    [ObservableProperty]
    private string feldteamAntenne = string.Empty;

    [ObservableProperty]
    private string feldteamTestfreigabe = string.Empty;

    [ObservableProperty]
    private string feldtestMehrstationsTestmodusStatus = "Noch kein FBO-oder-GSL-02-Modus gestartet.";

    [ObservableProperty]
    private string feldtestBerichtStatus = "Noch nichts exportiert.";

    [ObservableProperty]
    private string letzterFeldtestBericht = string.Empty;

    [ObservableProperty]
    private string feldtestBerichtEntwurfStatus = "Noch keine Berichtsfelder geladen.";

    /// <summary>
    /// Starts as false, so a newly created view model reports no unsaved changes.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBerichtEntwurfHatUngespeicherteAenderungen;

    [ObservableProperty]
    private string feldtestBerichtEntwurfZeitachseStatus = "Noch keine Zeitachse exportiert.";

    [ObservableProperty]
    private string letzterFeldtestBerichtEntwurfZeitachsenExport = string.Empty;

    /// <summary>
    /// This reference field has no initializer, so it is null until a row is assigned.
    /// </summary>
    [ObservableProperty]
    private FeldtestBerichtEntwurfZeitachsenZeile ausgewaehlterFeldtestBerichtEntwurfZeitachsenEintrag;

    [ObservableProperty]
    private string feldtestArchivStatus = "Noch keine Berichte geprüft oder exportiert.";

    [ObservableProperty]
    private string letzterFeldtestArchivExport = string.Empty;

    /// <summary>
    /// Starts at the literal text "Alle", which is the value the property holds when first read.
    /// </summary>
    [ObservableProperty]
    private string feldtestArchivFilter = "Alle";

    /// <summary>
    /// Starts at the literal text "Geaendert absteigend", spelled with "ae", which is the value the
    /// property holds when first read.
    /// </summary>
    [ObservableProperty]
    private string feldtestArchivSortierung = "Geaendert absteigend";

    /// <summary>
    /// Like the other selection field, this is null until a row is assigned.
    /// </summary>
    [ObservableProperty]
    private FeldtestArchivZeile ausgewaehlterFeldtestArchivEintrag;

    [ObservableProperty]
    private string feldtestBerichtBeobachtung = string.Empty;

    [ObservableProperty]
    private string feldtestBerichtUrsache = string.Empty;

    [ObservableProperty]
    private string feldtestBerichtMassnahme = string.Empty;

    [ObservableProperty]
    private string feldtestBerichtErgebnis = string.Empty;

    [ObservableProperty]
    private string feldtestBerichtBeteiligteStationen = string.Empty;

    [ObservableProperty]
    private string profilName = string.Empty;

    [ObservableProperty]
    private string stationsRufzeichen = string.Empty;
}
