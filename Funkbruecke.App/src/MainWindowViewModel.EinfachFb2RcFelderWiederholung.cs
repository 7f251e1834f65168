/*
 * Declares a block of string fields on the main window view model, each marked so the
 * CommunityToolkit MVVM source generator turns it into an observable property that
 * change-notifying bindings can follow. No logic lives here. The fields only hold text, and their
 * values change only when the generated properties, or the fields directly, are assigned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Application.Enums;
using Funkbruecke.Application.Models;
using Funkbruecke.Application;
using Funkbruecke.Application.UseCases;
using Funkbruecke.Infrastructure.Execution;
using Funkbruecke.Infrastructure.Hardware;
using Funkbruecke.Infrastructure.Logging;
using Funkbruecke.Infrastructure.Tools;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The generator makes each field a public property whose name starts with an uppercase
        /// letter, so einfachFb2AustauschStatus becomes EinfachFb2AustauschStatus. Its setter
        /// compares the new value with the current one and raises PropertyChanging and
        /// PropertyChanged only when the value differs. Writing the field directly skips those
        /// events, and bound views would then keep showing the old text.
        /// </summary>
        [ObservableProperty] private string einfachFb2ZweiInstanzenRundlaufDetail = "";
        [ObservableProperty] private string einfachFb2ZweiInstanzenOrdner = "";
        [ObservableProperty] private string einfachFb2AustauschStatus = "";
        [ObservableProperty] private string einfachFb2AustauschDatei = "";
        [ObservableProperty] private string einfachFb2AustauschSchutzStatus = "";
        [ObservableProperty] private string einfachFb2HardwareChecklisteStatus = "";
        [ObservableProperty] private string einfachFb2HardwareChecklisteDetail = "";
        [ObservableProperty] private string einfachFb2FunkversuchFuehrungStatus = "";
        [ObservableProperty] private string einfachFb2FunkversuchFuehrungDetail = "";
        [ObservableProperty] private string einfachFb2FunkversuchChecklisteStatus = "";
        [ObservableProperty] private string einfachFb2FunkversuchChecklisteDetail = "";
        [ObservableProperty] private string einfachFb2FehlerhilfeStatus = "";
        [ObservableProperty] private string einfachFb2FehlerhilfeDetail = "";
        [ObservableProperty] private string einfachFb2FeldtestProtokollStatus = "";
        [ObservableProperty] private string einfachFb2FeldtestProtokollDetail = "";
        [ObservableProperty] private string einfachFb2LiveEreignisStatus = "";
        [ObservableProperty] private string einfachFb2LauffaehigkeitStatus = "";
        [ObservableProperty] private string einfachFb2LauffaehigkeitDetail = "";
        [ObservableProperty] private string einfachFb2LauffaehigkeitNaechsteAktion = "";
        [ObservableProperty] private string einfachFb2RcBlockerHinweis = "";
        [ObservableProperty] private string einfachFb2RcTrockenlaufStatus = "";
        [ObservableProperty] private string einfachFb2RcTrockenlaufDetail = "";
        [ObservableProperty] private string einfachFb2RcZweiStationenStatus = "";
        [ObservableProperty] private string einfachFb2RcZweiStationenDetail = "";
        [ObservableProperty] private string einfachFb2RcMeshStatus = "";
        [ObservableProperty] private string einfachFb2RcMeshDetail = "";
        [ObservableProperty] private string einfachFb2RcFb2lStatus = "";
        [ObservableProperty] private string einfachFb2RcFb2lDetail = "";
        /// <summary>
        /// Every field starts as an empty string rather than null, so each generated property
        /// returns blank text until something assigns it.
        /// </summary>
        [ObservableProperty] private string einfachFb2RcPaketartenStatus = "";
    }
}
