/*
 * Holds bindable state for the main window view model: status texts for the stages of a field run,
 * two yes/no flags, and one status for a start-run package. The CommunityToolkit.Mvvm source
 * generator turns each private field marked [ObservableProperty] into a public property that
 * raises property-changed notifications whenever it is set to a different value. This part only
 * declares the state and its starting values; setting it happens elsewhere in the partial class.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Services;
using Funkbruecke.App.Views;
using Funkbruecke.Core.Models;
using Funkbruecke.Core.Zielsystem;
using Funkbruecke.Infrastructure.Profildokumente;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// The generated property's name is the field name with its first letter upper-cased, e.g.
    /// FeldtestBetaFolgebelegFeldlaufAbhakplanStatus, and bindings must use that name. Every string
    /// here starts as string.Empty rather than null.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbhakplanStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachweisVorbereitungStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachweisAbgleichStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufStartauftragStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufStartauftragBefehl = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufHorchfensterbelegStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufSendebelegStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufNachlaufbelegStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussentscheidungStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussNacharbeitStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufAbschlussprotokollStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufPraxisprotokollStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveBedienmaskeStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveErfassungsbogenStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveRueckfuehrungStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus = string.Empty;

    /// <summary>
    /// With no initializer, this flag starts false until other code sets it.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaFolgebelegFeldlaufLiveUebernahmeKannAusfuehren;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus = string.Empty;

    /// <summary>
    /// Like the flag above, this one starts false.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungKannSpeichern;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveAbschlussabgleichStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchauftragStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus = string.Empty;

    [ObservableProperty]
    private string feldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungStatus = string.Empty;

    /// <summary>
    /// This name lacks the FolgebelegFeldlauf segment, so its generated property is
    /// FeldtestBetaFeldversuchStartlaufPaketStatus.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFeldversuchStartlaufPaketStatus = string.Empty;
}
