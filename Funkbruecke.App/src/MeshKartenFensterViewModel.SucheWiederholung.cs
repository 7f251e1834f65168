/*
 * Holds the map window's search text, a station display string that starts at "0" and a get-only
 * station collection; the toolkit generates notifying properties for both fields.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Kern;
using Funkbruecke.Infrastructure.Protokoll;
using MeshFarben = Funkbruecke.App.Text.MeshKartenPerspektivenFarben;

namespace Funkbruecke.App.ViewModels;

public partial class MeshKartenFensterViewModel
{
    [ObservableProperty]
    private string _suchtext = string.Empty;

    [ObservableProperty]
    private string _stationenAnzeige = "0";

    public ObservableCollection<MeshKartenStation> GefilterteStationen { get; } = new();
}
