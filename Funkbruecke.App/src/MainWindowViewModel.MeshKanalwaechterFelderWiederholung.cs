/*
 * Holds the observable state of the main window's view model: mesh timing values, channel-free and
 * FB-1 listen-window settings, status texts, storage paths, and tab and dialog state. The
 * CommunityToolkit source generator turns each [ObservableProperty] field into a public property
 * with an initial capital, such as MeshLinkAlterMinuten, which raises change notifications so
 * bound views refresh. The initializers set what the window shows before anything is loaded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.App.Models;
using Funkbruecke.Core.Adif;
using Funkbruecke.Core.Configuration;
using Funkbruecke.Core.Operation;
using Funkbruecke.Core.Qso;
using Funkbruecke.Core.Security;
using Funkbruecke.Infrastructure.Configuration;
using Funkbruecke.Infrastructure.FileWatching;
using Funkbruecke.Infrastructure.Istfunk;
using Funkbruecke.Infrastructure.Logging;
using Funkbruecke.Infrastructure.PacketRadio;
using QsoClass = Funkbruecke.Core.Qso.Qso;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// ViewModel der Hauptanwendung mit aktuellem Stand, Einstellungen und Istfunkdaten.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The generated property starts at 120 minutes; field initializers run once per instance,
    /// before the constructor body.
    /// </summary>
    [ObservableProperty]
    private int meshLinkAlterMinuten = 120;

    [ObservableProperty]
    private int meshAusgangskorbWiederholMinuten = 10;

    [ObservableProperty]
    private int meshAusgangskorbMaximaleSendeversuche = 0;

    [ObservableProperty]
    private string meshParameterStatus = "MESH-Parameter noch nicht übernommen.";

    /// <summary>
    /// Starts enabled, while the FB-1 listen window below starts disabled because a bool field
    /// defaults to false.
    /// </summary>
    [ObservableProperty]
    private bool kanalFreiPruefungAktiv = true;

    [ObservableProperty]
    private string kanalFreiStatus = "Kanal-frei-Prüfung noch nicht geprüft.";

    [ObservableProperty]
    private bool fb1HorchfensterAktiv;

    [ObservableProperty]
    private int fb1HorchfensterSekunden = 20;

    [ObservableProperty]
    private string fb1HorchfensterStatus = "FB-1-Horchfenster inaktiv.";

    [ObservableProperty]
    private string kanalwaechterStatus = "FB-1-Kanalwächter inaktiv.";

    [ObservableProperty]
    private string letzterFb1RahmenStatus = "Noch kein gültiger FB-1-Rahmen empfangen.";

    [ObservableProperty]
    private int kanalwaechterWartezeitSekunden = 3;

    /// <summary>
    /// Starts at zero, so no remaining wait time is shown before the channel watcher sets a value.
    /// </summary>
    [ObservableProperty]
    private int kanalwaechterRestzeitSekunden;

    [ObservableProperty]
    private bool kanalwaechterAutoFortsetzen;

    [ObservableProperty]
    private string meshSpeicherStatus = "MESH-Tabelle noch nicht geladen.";

    /// <summary>
    /// Combining with AppContext.BaseDirectory ties the file to the folder of the running
    /// application, for example base directory plus Betrieb plus mesh_tabelle.json, not to the
    /// current working directory.
    /// </summary>
    [ObservableProperty]
    private string meshTabelleDateiPfad = Path.Combine(
        AppContext.BaseDirectory,
        "Betrieb",
        "mesh_tabelle.json");

    [ObservableProperty]
    private string meshAusgangskorbStatus = "Ausgangskorb noch nicht geladen.";

    [ObservableProperty]
    private string meshAusgangskorbDateiPfad = Path.Combine(
        AppContext.BaseDirectory,
        "Betrieb",
        "mesh_ausgangskorb.json");

    [ObservableProperty]
    private string fb2MeshLiveStatus = "FB-2-Meshdatei noch nicht bestätigt.";

    [ObservableProperty]
    private string fb2MeshLiveDetail = "FB 2 live-0.0.1 wird erzeugt, sobald Meshdaten gesendet oder empfangen werden.";

    [ObservableProperty]
    private string fb2MeshPraxisStatus = "FB-2-Meshdatei noch nicht bestätigt.";

    [ObservableProperty]
    private string fb2MeshPraxisDetail = "FB 2 praxis-0.0.1 wird erzeugt, sobald Meshdaten gesendet oder empfangen werden.";

    [ObservableProperty]
    private string fb2MeshPraxisberichtStatus = "Lokaler FB-2-Praxisbericht noch nicht vorhanden.";

    /// <summary>
    /// Read from a static member of ForschungWindowViewModel when this instance is constructed, so
    /// the default path follows whatever that member holds at that moment.
    /// </summary>
    [ObservableProperty]
    private string fb2MeshPraxisberichtPfad = Path.Combine(ForschungWindowViewModel.PraxisberichtArbeitsverzeichnis, "FB_2_Meshdatei", "fb2-meshdatei-praxisbericht.md");

    [ObservableProperty]
    private string fb2MeshLastStatus = "Keine frühere FB-2-Rückmeldung gespeichert.";

    [ObservableProperty]
    private string fb2MeshLastDetail = "Letzte Wirksamkeitsrückmeldung wird nach Prüfung übernommen.";

    [ObservableProperty]
    private string stationskopf = "N0CALL / N1CALL / N2CALL AA00AA";

    /// <summary>
    /// Each tab index starts at zero, which selects the first tab of its tab control.
    /// </summary>
    [ObservableProperty]
    private int hauptTabIndex;

    [ObservableProperty]
    private int seitenTabIndex;

    [ObservableProperty]
    private int einstellungenTabIndex;

    /// <summary>
    /// Both dialogs start hidden because the fields keep the bool default of false.
    /// </summary>
    [ObservableProperty]
    private bool einstellungenDialogSichtbar;

    [ObservableProperty]
    private bool ueberDialogSichtbar;
}
