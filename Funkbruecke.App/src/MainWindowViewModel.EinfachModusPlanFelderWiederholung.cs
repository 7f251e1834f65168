/*
 * Declares string state for the main window view model as fields marked ObservableProperty, from
 * which the CommunityToolkit.Mvvm source generator produces public properties that raise change
 * notifications for bound views. The fields mostly come in Status and Detail pairs, some joined by
 * a NaechsteAktion or other text field.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Core.Models;
using Funkbruecke.Infrastructure.Configuration;
using Funkbruecke.Infrastructure.FieldTests;
using Funkbruecke.Infrastructure.MeshMessages;
using Funkbruecke.Infrastructure.Onboarding;
using Funkbruecke.Infrastructure.ServiceManagement;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generator names each property by capitalizing the field name, so this one appears as
    /// EinfachFb2RcPaketartenDetail. Assign through that property, because writing the field
    /// directly raises no PropertyChanged and leaves bindings showing the old text.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2RcPaketartenDetail;

    [ObservableProperty]
    private string einfachFb2RcModusStatus;

    [ObservableProperty]
    private string einfachFb2RcModusDetail;

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshStatus;

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshDetail;

    [ObservableProperty]
    private string einfachFb2RcGesamtMeshKette;

    [ObservableProperty]
    private string einfachFb2PraxisKurzstatus;

    [ObservableProperty]
    private string einfachFb2PraxisKurzdetail;

    [ObservableProperty]
    private string fb2MeshModusentscheidungStatus;

    [ObservableProperty]
    private string fb2MeshModusentscheidungDetail;

    [ObservableProperty]
    private string fb2NachbarModusAushandlungStatus;

    [ObservableProperty]
    private string fb2NachbarModusAushandlungDetail;

    [ObservableProperty]
    private string fb2NachbarModusSpeicherStatus;

    [ObservableProperty]
    private string fb2LinkBakeFunklastStatus;

    /// <summary>
    /// These four fields form one group: a status, its detail, a next action and a file text. The
    /// generated setters notify only when the new string differs from the current one, so assigning
    /// an identical value triggers no view update.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2FeldnachweisStatus;

    [ObservableProperty]
    private string einfachFb2FeldnachweisDetail;

    [ObservableProperty]
    private string einfachFb2FeldnachweisNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2FeldnachweisDatei;

    [ObservableProperty]
    private string einfachFb2QsoPfadStatus;

    [ObservableProperty]
    private string einfachFb2QsoPfadDetail;

    [ObservableProperty]
    private string einfachFb2QsoPfadNaechsteAktion;

    [ObservableProperty]
    private string einfachFeldtestChecklisteStatus;

    [ObservableProperty]
    private string einfachFeldtestChecklisteDetail;

    [ObservableProperty]
    private string einfachFeldtestChecklisteNaechsteAktion;

    [ObservableProperty]
    private string einfachModusPlanStatus;

    [ObservableProperty]
    private string einfachModusPlanDetail;

    [ObservableProperty]
    private string einfachModusPlanNaechsteAktion;

    [ObservableProperty]
    private string einfachVorTxPruefungStatus;

    [ObservableProperty]
    private string einfachVorTxPruefungDetail;
}
