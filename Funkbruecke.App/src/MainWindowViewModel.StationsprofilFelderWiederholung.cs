/*
 * Holds the window's editable and displayed state as private fields marked [ObservableProperty].
 * The CommunityToolkit.Mvvm source generator turns each field into a public property with the
 * first letter capitalised (operatorName becomes OperatorName). That property raises
 * PropertyChanged only when the new value differs from the old one, so bound views refresh on real
 * changes.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Services;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Unlike most string fields here, which start empty, this one and the two below start with
    /// preset text that the generated property returns until it is set.
    /// </summary>
    [ObservableProperty]
    private string operatorName = "TEST1234";

    [ObservableProperty]
    private string stationsLocator = "Kreis 32";

    [ObservableProperty]
    private string stationsQth = "Mönchengladbach";

    [ObservableProperty]
    private string stationsTrxBeschreibung = string.Empty;

    [ObservableProperty]
    private string stationsAntenneBeschreibung = string.Empty;

    [ObservableProperty]
    private string stationsZusatzangaben = string.Empty;

    [ObservableProperty]
    private string stationsProfilStatus = string.Empty;

    [ObservableProperty]
    private string profilStatus = string.Empty;

    [ObservableProperty]
    private string profilDateiPfad = string.Empty;

    /// <summary>
    /// Starts null, as do the other nullable selection fields below, so readers of the generated
    /// property must handle the case where nothing is selected.
    /// </summary>
    [ObservableProperty]
    private ProfilAuswahlZeile? ausgewaehltesProfil;

    [ObservableProperty]
    private MakroZeile? ausgewaehltesMakro;

    [ObservableProperty]
    private string makroName = string.Empty;

    [ObservableProperty]
    private string makroBeschreibung = string.Empty;

    [ObservableProperty]
    private string makroText = string.Empty;

    [ObservableProperty]
    private string makroStatus = string.Empty;

    [ObservableProperty]
    private FormularZeile? ausgewaehltesFormular;

    [ObservableProperty]
    private string formularName = string.Empty;

    [ObservableProperty]
    private string formularKategorie = string.Empty;

    [ObservableProperty]
    private string formularFelderText = string.Empty;

    [ObservableProperty]
    private string formularWerteText = string.Empty;

    [ObservableProperty]
    private string formularStatus = string.Empty;

    [ObservableProperty]
    private string dateiPfadEingabe = string.Empty;

    /// <summary>
    /// Preset file name that the generated DateiNameEingabe property returns until it is set.
    /// </summary>
    [ObservableProperty]
    private string dateiNameEingabe = "FUNKBRUECKE-4.1-prototyp6.zip";

    [ObservableProperty]
    private string dateiTextEingabe = string.Empty;

    /// <summary>
    /// Starts at 256. The generated setter does no range check, so zero or negative values are
    /// stored as given.
    /// </summary>
    [ObservableProperty]
    private int dateiChunkGroesse = 256;

    [ObservableProperty]
    private string dateiTransferStatus = string.Empty;

    [ObservableProperty]
    private string dateiSendePufferStatus = string.Empty;

    [ObservableProperty]
    private string dateiSendePufferChunkAuswahl = string.Empty;

    /// <summary>
    /// Defaults to false because bool fields start at false when no value is given.
    /// </summary>
    [ObservableProperty]
    private bool dateiSendePufferLoeschenFreigegeben;

    [ObservableProperty]
    private DateiSendePufferZeile? ausgewaehlterDateiSendePuffer;

    [ObservableProperty]
    private string meshDateiArbeitsStatus = string.Empty;

    [ObservableProperty]
    private string meshDateiArbeitsFilter = string.Empty;

    [ObservableProperty]
    private MeshDateiArbeitsZeile? ausgewaehlteMeshDateiArbeitsZeile;
}
