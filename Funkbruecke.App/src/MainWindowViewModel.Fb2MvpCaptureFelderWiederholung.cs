/*
 * Holds string state for the main window view model as observable fields. The
 * CommunityToolkit.Mvvm source generator turns each field into a public property that raises
 * change notifications, so bound views refresh when other parts of this partial class assign them.
 * Eleven fields end in Status, each followed by one ending in Zeile, and one more Status field
 * comes last.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generated property capitalizes the first letter, e.g.
    /// FeldtestBetaFolgebelegFb2MvpTestlaufDiagnoseStatus; assigning this backing field directly
    /// skips the notification.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpTestlaufDiagnoseZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioeingangErfassungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpAudioeingangErfassungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureRxKopplungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureRxKopplungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLoopbackArtefaktStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpLoopbackArtefaktZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGefuehrterTestlaufZeile;

    /// <summary>
    /// Generated setters compare with the current value and raise PropertyChanged only when the
    /// string actually changes.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraetepruefungVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheVorbereitungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureMesslaufStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureMesslaufZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavSpeicherungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureWavRxAuswertungZeile;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichStatus;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpCaptureSollIstVergleichZeile;

    /// <summary>
    /// Unlike the fields above, this Status has no matching Zeile field in this file.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckStatus;
}
