/*
 * Declares observable state of the main window view model: a set of string status fields and one
 * bool flag, each marked for the CommunityToolkit.Mvvm source generator. The generator adds a
 * public property for each field, which is why the class must stay partial. Assigning that
 * property raises change notifications, so bound Avalonia controls refresh. No methods or logic
 * live here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Models;
using Funkbruecke.App.Services;
using Funkbruecke.Infrastructure.Storage;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Layout;
using Avalonia.Media;
using System.Text.Json;
using Funkbruecke.Infrastructure.Simulation;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generated property is named FeldtestBetaStartcheckStatus. Its setter raises
    /// PropertyChanging and PropertyChanged only when the new value differs, so code must set the
    /// property rather than the field, or bindings stay stale.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaStartcheckStatus;

    [ObservableProperty]
    private string feldtestBetaTechnischeStartfreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaTechnischeStartfreigabeLetzteSperre;

    [ObservableProperty]
    private string feldtestBetaTechnikVorstartProbelaufStatus;

    [ObservableProperty]
    private string feldtestBetaWiederaufnahmeStatus;

    [ObservableProperty]
    private string feldtestBetaStartpaketStatus;

    [ObservableProperty]
    private string feldtestBetaFeldteamStatus;

    [ObservableProperty]
    private string feldtestBetaReleasecheckStatus;

    [ObservableProperty]
    private string feldtestBetaSperrenAufloesungStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchDurchlaufStatus;

    [ObservableProperty]
    private string feldtestBetaV090OrganisationscheckStatus;

    [ObservableProperty]
    private string feldtestBetaStartmappeStatus;

    /// <summary>
    /// Its generated property is LetzterFeldtestStartmappeExport, following the same rule of
    /// upper-casing the first letter.
    /// </summary>
    [ObservableProperty]
    private string letzterFeldtestStartmappeExport;

    [ObservableProperty]
    private string feldtestBetaStartmappenGegenpruefungStatus;

    [ObservableProperty]
    private string feldtestBetaStartentscheidungStatus;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteStatus;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteNaechsterHandgriff;

    [ObservableProperty]
    private string feldtestBetaFreigabeKetteBenoetigterNachweis;

    [ObservableProperty]
    private string feldtestBetaEchterMehrstationsversuchStatus;

    [ObservableProperty]
    private string feldtestBetaStartprotokollStatus;

    [ObservableProperty]
    private string feldtestBetaStartprotokollZeile;

    /// <summary>
    /// The explicit false matches the bool default, so the flag starts unset just as an
    /// uninitialized field would.
    /// </summary>
    [ObservableProperty]
    private bool feldtestBetaStartprotokollBestaetigt = false;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsStartfreigabeStatus;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsStartzeit;

    [ObservableProperty]
    private string feldtestBetaFeldversuchsAblaufStatus;

    [ObservableProperty]
    private string feldtestBetaV090StartkandidatStatus;

    [ObservableProperty]
    private string feldtestBetaV090StartkandidatEntscheidung;

    [ObservableProperty]
    private string feldtestBetaPraxisstartStatus;
}
