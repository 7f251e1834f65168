/*
 * Declares string fields on the main window view model whose public, change-notifying properties
 * the CommunityToolkit.Mvvm source generator creates from the [ObservableProperty] attribute. The
 * generated properties are what views bind to. The fields hold all the state here and get no
 * initial value, so each starts as null until something assigns it.
 */
using Funkbruecke.App.Content;
using Funkbruecke.App.Hardware;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Licensing;
using Funkbruecke.Core.Helpers;
using Funkbruecke.Core.Models;
using Funkbruecke.Infrastructure.Runtime;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generator turns this field into the property EinfachFb2RxZuordnungStatus by upper-casing
    /// the first letter. Setting that property raises PropertyChanging and PropertyChanged only
    /// when the new string differs under ordinal equality, so assigning the same text twice sends
    /// no notification.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2RxZuordnungStatus;

    [ObservableProperty]
    private string einfachFb2RxZuordnungDetail;

    [ObservableProperty]
    private string einfachFb2RxSortierungStatus;

    [ObservableProperty]
    private string einfachFb2RxSortierungDetail;

    [ObservableProperty]
    private string einfachFb2ProduktivRxStatus;

    [ObservableProperty]
    private string einfachFb2ProduktivRxDetail;

    [ObservableProperty]
    private string einfachFb2AntwortStatus;

    [ObservableProperty]
    private string einfachFb2AntwortDetail;

    [ObservableProperty]
    private string einfachFb2DirektQsoStatus;

    [ObservableProperty]
    private string einfachFb2DirektQsoDetail;

    [ObservableProperty]
    private string einfachFb2QsoEinfachStatus;

    [ObservableProperty]
    private string einfachFb2QsoEinfachDetail;

    /// <summary>
    /// Writes must go through the generated property. Assigning the field directly skips the change
    /// events, and bound views keep showing the old text.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2QsoEinfachNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2QsoPrimaeraktion;

    [ObservableProperty]
    private string einfachFb2QsoSekundaeraktion;

    [ObservableProperty]
    private string einfachFb2QsoFahrplanStatus;

    [ObservableProperty]
    private string einfachFb2QsoFahrplanDetail;

    [ObservableProperty]
    private string einfachFb2QsoNaechsterBediengriff;

    [ObservableProperty]
    private string einfachFb2QsoAbschlussStatus;

    [ObservableProperty]
    private string einfachFb2QsoAbschlussDetail;

    [ObservableProperty]
    private string einfachFb2QsoKernStatus;

    [ObservableProperty]
    private string einfachFb2QsoKernDetail;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenStatus;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenDetail;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenSchrittStatus;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenKurzablauf;

    [ObservableProperty]
    private string einfachFb2ZweiInstanzenBedienhilfe;

    /// <summary>
    /// As with every field here, the generator also emits partial
    /// OnEinfachFb2ZweiInstanzenRundlaufStatusChanging and
    /// OnEinfachFb2ZweiInstanzenRundlaufStatusChanged hooks that another part of this partial class
    /// may implement to react to updates.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2ZweiInstanzenRundlaufStatus;
}
