/*
 * Declares backing fields that the CommunityToolkit.Mvvm source generator turns into public
 * bindable properties on MainWindowViewModel, so the class must stay partial for the generated
 * half to compile. Each generated setter compares the old and new value and raises
 * PropertyChanging and PropertyChanged only when they differ. Nothing in this part reads or writes
 * the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generated property takes the field name with its first letter capitalized; assign that
    /// property rather than the field, or no change notification fires.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgefreigabeZeile;

    /// <summary>
    /// Most fields come in Status and Zeile pairs sharing a prefix, and each one is a separate
    /// property with its own notification.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufStartauftragStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufStartauftragZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendebelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufSendebelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungZeile;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufFolgelaufAbschlussnacharbeitZeile;

    /// <summary>
    /// The string fields have no initializer, so their properties hold null until first assigned.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaStartstatusKompakt;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktStatus;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktDetail;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktArbeitsanweisung;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktUebernahmeStatus;

    [ObservableProperty]
    private string feldtestBetaNaechsterFunkarbeitspunktUebernahmeText;

    /// <summary>
    /// Both bool fields start false until assigned.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaNaechsterFunkarbeitspunktKannUebernehmen;

    [ObservableProperty]
    private bool feldtestBetaNaechsterFunkarbeitspunktKannOeffnen;

    /// <summary>
    /// The generator also emits partial OnChanging and OnChanged hooks for every field marked this
    /// way.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaOffeneFeldtestdatenStatus;
}
