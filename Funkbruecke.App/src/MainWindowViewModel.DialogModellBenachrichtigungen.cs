/*
 * Notifies bindings that the main window's dialog view-model properties may have changed, so views
 * re-read each getter. RaiseDialogViewModelsChanged raises six names and then calls
 * RaiseProximityDialogViewModelsChanged, so one call covers all eleven, while the second method
 * alone refreshes only its five.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;
using Avalonia.Threading;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.App.Views;
using Funkbruecke.Infrastructure.Cat;

namespace Funkbruecke.App.ViewModels;

public sealed partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Sends one notification per name, so a caller that changes only these five dialog models can
    /// refresh them without touching the other six.
    /// </summary>
    private void RaiseProximityDialogViewModelsChanged()
    {
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(EinfachFb2NaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(BereichNaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(SzenarioNaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(StoerVorlageNaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(SzenariosDialogViewModel)));
    }

    private void RaiseDialogViewModelsChanged()
    {
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProfilDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(ProfilVorlagenDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(EinstellungenNaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(WizardDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(MuehlenhofNaeherungDialogViewModel)));
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(VeranstaltungDialogViewModel)));
        // Chaining here keeps the five names below in step with the six above; without it their
        // bindings would go stale.
        RaiseProximityDialogViewModelsChanged();
    }
}
