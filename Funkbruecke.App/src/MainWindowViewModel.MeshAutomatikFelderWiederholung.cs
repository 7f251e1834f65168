/*
 * Holds the view model's status texts, flags and numeric settings as observable fields, grouped by
 * area (mvp feedback, Dauer-RX, simplified Einfach display, mesh automation, Praxisfreigabe,
 * TEST_TX and mesh counters). The CommunityToolkit source generator turns each field into a public
 * PascalCase property that raises change notifications for bindings. The initial strings are what
 * the view shows until code elsewhere in the class assigns new values.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    #region Public surface --------------------------------------------------------

    /// <summary>
    /// The generated setter raises PropertyChanging and PropertyChanged only when the new value
    /// differs from the stored one, so assigning the same text again causes no refresh.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpRueckmeldungRxStatus = "Noch keine direkte Live-RX-Rueckmeldung empfangen.";

    [ObservableProperty]
    private string fb2MvpRueckmeldungRxBereit = "Nein";

    [ObservableProperty]
    private string fb2MvpRueckmeldungRxNaechsteAktion = "Erst Empfang pruefen/ausfuehren, dann Antwort senden.";

    /// <summary>
    /// Starts false, like the other plain bool fields here, so this flag is off until something
    /// sets it.
    /// </summary>
    [ObservableProperty]
    private bool fb2DauerRxAktiv;

    /// <summary>
    /// The initial caption matches the inactive state of the flag above, but no code here keeps the
    /// two in step.
    /// </summary>
    [ObservableProperty]
    private string fb2DauerRxSchaltflaechenText = "Dauer-RX starten";

    [ObservableProperty]
    private string fb2DauerRxStatus = "Dauer-RX inaktiv.";

    [ObservableProperty]
    private string fb2DauerRxLetzterTreffer = "Noch keine weitere FB2-RX-Meldung empfangen.";

    [ObservableProperty]
    private string einfachFb2DauerRxStatus = "Dauer-RX inaktiv.";

    [ObservableProperty]
    private string einfachFb2DauerRxDetail = "Dauer-RX ist nicht aktiv. Nach Druck auf 'Anlage scharfschalten' warten wir weiter und pruefen regelmaessig.";

    [ObservableProperty]
    private string einfachFb2LiveRxStatus = "Warte auf Gegenstelle...";

    [ObservableProperty]
    private string einfachFb2LiveRxDetail = "Noch keine Freigabe-/Anlagennachricht empfangen.";

    [ObservableProperty]
    private string einfachFb2LiveRxNaechsteAktion = "Antennen dranbinden → 'Anlage scharfschalten' → warten.";

    [ObservableProperty]
    private string einfachFb2MeshAndockStatus = "Noch kein Mesh-Knoten eingerichtet. NanoHub/Halter anstecken → 'Mesh-Knoten einrichten'.";

    [ObservableProperty]
    private bool fb2MeshAutomatikFreigabeAktiv;

    [ObservableProperty]
    private string fb2MeshAutomatikStatus = "Mesh-Automatik aus.";

    [ObservableProperty]
    private string fb2MeshAutomatikDetail = "Keine Mesh-Automatik aktiv.";

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeStatus = "Praxisfreigabe: keine Mesh-Interaktion gesehen.";

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeDetail = "Zwei bekannte FB2-Geraete muessen sich sehen, ohne den Hauptkanal mitzunutzen.";

    [ObservableProperty]
    private string fb2MeshPraxisfreigabeNaechsteAktion = "Empfang-Nachweis pruefen/ausfuehren, danach pruefen.";

    [ObservableProperty]
    private string einfachFb2TestTxPraxisStatus = "Noch kein TEST_TX-Nachweis.";

    [ObservableProperty]
    private string einfachFb2TestTxPraxisDetail = "Erst Rohkanalempfang pruefen; danach kann eine einzeilige TEST_TX-OTA-Probe gesendet werden.";

    [ObservableProperty]
    private bool meshAutomatikAktiv;

    [ObservableProperty]
    private string meshBakeStatus = "Noch kein Mesh-Bake ausgefuehrt.";

    [ObservableProperty]
    private string meshDuplikatStatus = "Noch keine Mesh-Duplikate gesehen.";

    [ObservableProperty]
    private string meshZustellStatus = "Noch keine lokale Mesh-Zustellung.";

    [ObservableProperty]
    private string meshFehlerStatus = "Noch keine Mesh-Fehler.";

    /// <summary>
    /// The four int settings start at 30, 30, 5 and 30; nothing here checks their range, so zero or
    /// negative values pass through the generated setters unchanged.
    /// </summary>
    [ObservableProperty]
    private int meshBakeIntervallMinuten = 30;

    [ObservableProperty]
    private int meshTtlMinuten = 30;

    [ObservableProperty]
    private int meshMaximaleHops = 5;

    [ObservableProperty]
    private int meshDuplikatMerkerMinuten = 30;

    #endregion
}
