/*
 * Holds the view model's state for the FB2 MVP field test, capture, dry-run and two-station steps
 * as observable properties, each starting from a default German status or summary text. The
 * CommunityToolkit generator turns each field into a public property that raises change
 * notifications. Only the four two-station fields at the end have change hooks, and each of them
 * calls RefreshTechnicalSummaries.
 */
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core;
using Funkbruecke.Infrastructure;
using Avalonia.Threading;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The default text reports that no FT-991A check has been seen yet. It embeds the PowerShell
    /// command to run, and its RUN_ID and OPERATOR placeholders stay literal until the value is
    /// replaced.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFt991aGeraetecheckZeile = "Geraetecheck FT-991A: Wert=keine FT-991A-Pruefung im Ereignis sichtbar; Quelle=repo-lokales Bundle operator_review/feldtest/ereignisprotokoll; Status=Eintraege vorhanden, FT-991A aber noch nicht geprueft; Folgeaktion=VOP-Skript `powershell -NoProfile -ExecutionPolicy Bypass -File .\\scripts\\FT-991A-Vollmatrix.ps1 -RunId <RUN_ID> -Observer \"OPERATOR\"` ausfuehren; CAT-Dump, CI-V-Dump und WAV-Pfade ergaenzen, Beschreibung in Q8 CLI 'idle' vs MHW-ADC-MIC 'loop_back' repo-lokal als Feldtestcheck werten; Grenze=Nur repo-lokales Bundle, nicht Betrieb oder Echtzeit-TX; Hinweis=FT-991A-Vollmatrix ausfuehren und Evidenz eintragen.";
    /// <summary>
    /// Status fields hold the short value, and the matching Zeile field holds the full sentence.
    /// Both defaults here say "Ausstehend", so keep them in sync when changing either one.
    /// </summary>
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufStatus = "Ausstehend";
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpGeraeteTrockenlaufZeile = "Geraete-Trockenlauf: Wert=Ausstehend; Quelle=repo-lokales Bundle operator_review/feldtest/ereignisprotokoll; Status=Eintraege vorhanden, keine Blockade im Bundle; Folgeaktion=Regieprotokoll bewerten; Grenze=Nur repo-lokales Bundle, nicht Betrieb oder Echtzeit-TX; Hinweis=Regieprotokoll pruefen und ergaenzen.";
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungStatus = "Ausstehend";
    [ObservableProperty]
    private string feldtestBetaFolgebelegFb2MvpFunknaeheEntscheidungZeile = "Funkerfaehige Sende-/Empfangspruefung: Wert=Ausstehend; Quelle=repo-lokales Bundle operator_review/feldtest/ereignisprotokoll; Folgeaktion=Controller-Entscheidung fixieren; Grenze=Nur repo-lokales Bundle, nicht Betrieb oder Echtzeit-TX; Hinweis=Controller-Entscheidung in Go/No-Go-Checkliste ergaenzen.";
    [ObservableProperty]
    private string fb2MvpCaptureBedienungStatus = "Sollte-Befehl";
    [ObservableProperty]
    private string fb2MvpCaptureBedienungZeile = "Capture-Bedienung: Sollte-Befehl; Quelle=Testkonfiguration und letzte repo-lokale WAVs/Funkprobe; Folge=Capture starten, dann WAV pruefen.";
    /// <summary>
    /// Has no initializer, so it stays null until a WAV path is assigned. Bindings and readers must
    /// handle null.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpCaptureLetzterWavPfad;
    [ObservableProperty]
    private string fb2MvpCaptureWavVerwaltungStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpCaptureWavDiagnoseStatus = "Unbekannt";
    [ObservableProperty]
    private string fb2MvpFt991aTrockenlaufAssistentStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpGeraeteTrockenlaufProtokollStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpFunknaeheChecklisteStatus = "Ausstehend";
    /// <summary>
    /// The default describes the empty case, where no operator_review/bediener_trockenlauf-*
    /// subfolders exist.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpTrockenlaufProtokollHistorieStatus = "Keine operator_review/bediener_trockenlauf-*Unterordner.";
    /// <summary>
    /// Also starts as null, not empty, until a preview is assigned.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpTrockenlaufProtokollVorschau;
    [ObservableProperty]
    private string fb2MvpLokalerAudiotestStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpAudioSollIstStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpFunknaeheVorpruefungStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpFunknaeheTrockenlaufStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpBeaufsichtigterFunknaeheTestStatus = "Ausstehend";
    [ObservableProperty]
    private string fb2MvpZweiStationenTestvorbereitungStatus = "Ausstehend";
    /// <summary>
    /// The default sentence repeats Status=Ausstehend from the status field above, so both must
    /// change together.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpZweiStationenTestvorbereitungZeile = "Zwei-Stationen-Testvorbereitung: Status=Ausstehend; Grenze=Noch kein Laufstart; real bewertbarer MVP erst nach Echtlauf mit zweiter Station, Protokoll und sichtbarer Beendigung belegt.";
    /// <summary>
    /// Starts as null, and the generated property's change hook below treats that as the starting
    /// value.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpZweiStationenGegenstation;
    /// <summary>
    /// The generated setter calls this only when the new value differs from the old one. Setting
    /// the same text again does not trigger RefreshTechnicalSummaries.
    /// </summary>
    partial void OnFb2MvpZweiStationenGegenstationChanged(string value) => RefreshTechnicalSummaries();

    /// <summary>
    /// Like the other two confirmation flags, this starts as false, meaning unconfirmed.
    /// </summary>
    [ObservableProperty]
    private bool fb2MvpZweiStationenGegenstationBestaetigt;
    partial void OnFb2MvpZweiStationenGegenstationBestaetigtChanged(bool value) => RefreshTechnicalSummaries();

    [ObservableProperty]
    private bool fb2MvpZweiStationenTestleitungBestaetigt;
    partial void OnFb2MvpZweiStationenTestleitungBestaetigtChanged(bool value) => RefreshTechnicalSummaries();

    [ObservableProperty]
    private bool fb2MvpZweiStationenAbbruchregelBestaetigt;
    /// <summary>
    /// Each of the four two-station hooks runs the same refresh, so toggling any single
    /// confirmation recomputes the summaries.
    /// </summary>
    partial void OnFb2MvpZweiStationenAbbruchregelBestaetigtChanged(bool value) => RefreshTechnicalSummaries();
}
