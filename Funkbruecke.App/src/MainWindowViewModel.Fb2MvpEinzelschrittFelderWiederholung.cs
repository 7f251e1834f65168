/*
 * Holds observable state for the main window view model and contains no logic that reads or writes
 * it. For each [ObservableProperty] field, the CommunityToolkit source generator creates a public
 * property named with the first letter uppercased, so fb2MvpTestTxEinzelschussDarfStarten becomes
 * Fb2MvpTestTxEinzelschussDarfStarten. Setting that property raises change notifications, and
 * bindings should target the generated property rather than the field.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// None of the string fields has an initializer, so each stays null until it is assigned.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittTestauftragStatus;
    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittTestauftragZeile;
    /// <summary>
    /// The sequence number starts at 1 rather than the int default of 0.
    /// </summary>
    [ObservableProperty]
    private int fb2MvpZweiStationenEinzelschrittSequenznummer = 1;
    /// <summary>
    /// The window is a whole number of seconds and defaults to 15.
    /// </summary>
    [ObservableProperty]
    private int fb2MvpZweiStationenEinzelschrittBeobachtungsfensterSekunden = 15;
    [ObservableProperty]
    private string fb2MvpZweiStationenEinzelschrittAbbruchregel;
    [ObservableProperty]
    private string fb2MvpZweiStationenHarteTestTxFreigabeStatus;
    [ObservableProperty]
    private string fb2MvpZweiStationenHarteTestTxFreigabeZeile;
    /// <summary>
    /// Like the other bool flag below it, this starts false until it is set.
    /// </summary>
    [ObservableProperty]
    private bool fb2MvpZweiStationenHarteTestTxFreigabeDarfStarten;
    [ObservableProperty]
    private bool fb2MvpTestTxEinzelschussDarfStarten;
    [ObservableProperty]
    private string fb2MvpZweiStationenPassiveTestTxBeobachtungStatus;
    [ObservableProperty]
    private string fb2MvpZweiStationenPassiveTestTxBeobachtungZeile;
    [ObservableProperty]
    private string fb2MvpZweiStationenAckNackAuftragsbindungStatus;
    [ObservableProperty]
    private string fb2MvpZweiStationenAckNackAuftragsbindungZeile;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioLoopbackStatus;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioLoopbackZeile;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpSamplepufferStatus;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpSamplepufferZeile;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxLaborereignisStatus;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpRxLaborereignisZeile;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktbelegStatus;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktbelegZeile;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktSpeicherStatus;
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpArtefaktSpeicherZeile;
    [ObservableProperty]
    private string feldtestBetaFb2MvpArtefaktUebersichtStatus;
    [ObservableProperty]
    private string feldtestBetaFb2MvpArtefaktWiederanalyseStatus;
}
