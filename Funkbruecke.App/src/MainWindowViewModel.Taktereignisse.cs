using System;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    async void TxWatchdogTimer_Tick(object? sender, System.EventArgs e) => await PruefeTxWatchdogAsync();

    void ArqTimer_Tick(object? sender, System.EventArgs e)
    {
        PruefeArqFenster(false);
        PruefeKanalwaechterWiederaufnahme();
        PruefeFb2DirektTimeouts();
        // The tick does not wait for the automatic sender check, because its task is discarded.
        _ = PruefeAutomatischenSendemotorAsync("Automatik-Takt", false);
    }

    void MeshTimer_Tick(object? sender, System.EventArgs e)
    {
        PruefeMeshAusgangskorbWiederholungen();
        PruefeAutomatischeMeshBake();
        // One timestamp serves both building the mesh links and scheduling the heartbeat, so both
        // see the same instant.
        var zeitpunkt = DateTimeOffset.UtcNow;
        PlaneFb2lWebHeartbeat(
            zeitpunkt,
            ErzeugeMeshLinks(zeitpunkt),
            "Mesh-Takt",
            false);
    }

    void Sendewarteschlange_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Changes made while the startup reload runs or while the live lists are being trimmed
        // schedule nothing here.
        if (_startNachladungLaeuft || _liveListenWerdenBegrenzt)
        {
            return;
        }

        // Die Warteschlange wird häufig gebündelt geändert. Diese
        // Ableitungen verwenden noch die bestehende synchrone Payload-
        // Ermittlung und Priorisierung; sie laufen deshalb nicht je
        // Eintrag, sondern jeweils einmal nach der aktuellen Änderung.
        PlaneSendeNebenplanung();
        PlaneEinfachStatusAktualisierung("Warteschlange geändert; Status wird gebündelt aktualisiert.");
        // Eine geänderte Warteschlange kann einen vorhandenen Mesh-Link
        // betreffen.
        PlaneAutomatischenSendemotor("Warteschlange geändert");
        // One shared timestamp, as on the mesh tick.
        var zeitpunkt = DateTimeOffset.UtcNow;
        PlaneFb2lWebHeartbeat(
            zeitpunkt,
            ErzeugeMeshLinks(zeitpunkt),
            "Warteschlange geändert",
            false);
    }

    sealed record Fb2DirektLokaltestErgebnis(
        bool Erfolgreich,
        string Status,
        string Detail,
        string QsoStatus,
        string QsoDetail);
}
