/*
 * Holds view state for this part of the main window as observable fields; the CommunityToolkit
 * generator turns each into a public property that raises change notification, so bindings refresh
 * on assignment. The state covers report status text, input fields, analysis status lines, two
 * filter strings and three selected rows. Every text field starts empty except the report status,
 * which starts from a helper's value.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Set by a static call when the view model is built, so the first status shown comes from that
    /// call rather than an empty string.
    /// </summary>
    [ObservableProperty] private string _fb2SchmalbandRxPruefberichtStatus = Fb2SchmalbandRxPruefberichtFunc.StatusOhneBericht();

    [ObservableProperty] private string _fb2SchmalbandRxPruefberichtDetails = "";

    [ObservableProperty] private string _fb2SchmalbandRxPruefberichtSpeicherStatus = "";

    [ObservableProperty] private string _fb2RxFeldGegenstation = "";

    [ObservableProperty] private string _fb2RxFeldTestort = "";

    [ObservableProperty] private string _fb2RxFeldFrequenz = "";

    [ObservableProperty] private string _fb2RxFeldBetriebsart = "";

    /// <summary>
    /// The generator capitalises only the first letter after the underscore, so this becomes
    /// Fb2RxFeldserienKennung, and bindings must use that exact spelling.
    /// </summary>
    [ObservableProperty] private string _fb2RxFeldserienKennung = "";

    [ObservableProperty] private string _fb2RxPruefberichtListeStatus = "";

    [ObservableProperty] private string _fb2RxWavWiederanalyseStatus = "";

    [ObservableProperty] private string _fb2RxWavWiederanalyseBilanzStatus = "";

    [ObservableProperty] private string _fb2RxWavWiederanalyseVergleichStatus = "";

    [ObservableProperty] private string _fb2RxWavPruefberichtHistorieStatus = "";

    [ObservableProperty] private string _fb2RxWavRxEntscheidungStatus = "";

    [ObservableProperty] private string _fb2RxWavWiederanalyseVergleichAuswahlStatus = "";

    [ObservableProperty] private string _fb2RxWavWiederanalyseVergleichFilter = "";

    [ObservableProperty] private string _fb2RxWavRxFeldserienBilanzFilter = "";

    /// <summary>
    /// Starts as null until a row is assigned; the generator also emits a partial
    /// OnAusgewaehlterFb2RxPruefberichtChanged hook that other parts of this class can implement.
    /// </summary>
    [ObservableProperty] private Fb2RxPruefberichtZeile? _ausgewaehlterFb2RxPruefbericht;

    [ObservableProperty] private Fb2RxWavRxFeldserienBilanzZeile? _ausgewaehlteFb2RxWavRxFeldserienBilanz;

    [ObservableProperty] private string _fb2RxWavRxFeldserienSprungStatus = "";

    [ObservableProperty] private string _fb2RxWavRxFeldserienUrsachenDetail = "";

    [ObservableProperty] private string _fb2RxWavRxFeldserienUrsachenExportStatus = "";

    [ObservableProperty] private Fb2BetriebsprofilZeile? _ausgewaehltesFb2Betriebsprofil;

    [ObservableProperty] private string _fb2LinkBakeVorschau = "";

    [ObservableProperty] private string _fb2LinkBakeMeshAnbindungStatus = "";

    [ObservableProperty] private string _fb2PrimaerHopStatus = "";

    [ObservableProperty] private string _fb2ErsatzHopStatus = "";

    /// <summary>
    /// As with the other fields, assigning a value equal to the current one raises no
    /// PropertyChanged.
    /// </summary>
    [ObservableProperty] private string _fb2AirtimeStatus = "";
}
