/*
 * Holds observable UI state for one slice of the main window view model: status texts for the
 * field-test protocol checks, the entry form for multi-station field-test cases, the last sent and
 * received packet and acknowledgement frames, ARQ retry settings and the hardware test result. The
 * CommunityToolkit source generator turns each [ObservableProperty] field into a public property
 * that raises change notification, named like the field with its first letter capitalized.
 * Bindings should target those properties, and code should assign through them rather than through
 * the fields so the UI is notified. Other parts of this partial class share these values.
 */
using System.Net.NetworkInformation;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Funkbruecke.App.Data;
using Funkbruecke.App.Services;
using Funkbruecke.Core.Diagnostics;
using Funkbruecke.Core.Operations;
using Funkbruecke.Core.Protocol;
using ProtocolState = Funkbruecke.Core.Protocol.ProtocolState;
using ProtocolStateType = Funkbruecke.Core.Protocol.ProtocolStateType;
using Funkbruecke.Core.Rendering;
using Funkbruecke.Core.Scoring;
using Funkbruecke.Core.Transport;
using Funkbruecke.Core.Utf8;
using Funkbruecke.Infrastructure.Classification;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Each status string starts with a German placeholder text that stays visible until code
    /// assigns a new value through the generated property.
    /// </summary>
    [ObservableProperty] private string protokollFeldtestSpezifikationStatus = "Noch keine Spezifikationsdatei für das Feldtestprotokoll gesucht.";
    [ObservableProperty] private string protokollEinfrierStatus = "Noch kein Einfrier-Datum für den Feldtestlauf festgelegt.";
    [ObservableProperty] private string protokollEinfrierEntscheidungStatus = "Noch kein gültiger Einfrier-Hinweis oder Freeze-Hinweis gefunden.";
    [ObservableProperty] private string protokollFeldtestoffenVorpruefungStatus = "Noch keine Feldtestoffen-Vorprüfung ausgeführt.";
    [ObservableProperty] private string feldtestMehrstationsStatus = "Noch keine Mehrstations-Übersicht aufgebaut.";
    [ObservableProperty] private string feldtestMehrstationsSpeicherStatus = "Noch keine Mehrstations-Protokolldatei gewählt.";
    /// <summary>
    /// Null means that no multi-station case is selected.
    /// </summary>
    [ObservableProperty] private FeldtestMehrstationsFallZeile? ausgewaehlterFeldtestMehrstationsFall;
    [ObservableProperty] private string feldtestMehrstationsErfassungsStatus = "Noch kein Mehrstations-Fall erfasst.";
    [ObservableProperty] private string feldtestMehrstationsPflichtfelder = "Für den Mehrstations-Datensatz wird ein FEH-ID-Feld als Pflichtfeld markiert.";
    [ObservableProperty] private string feldtestMehrstationsPflichtfeldPruefungStatus = "Noch keine Pflichtfeldprüfung ausgeführt.";
    [ObservableProperty] private string feldtestMehrstationsPlatzhalterStatus = "Noch keine Platzhalter-Behandlung erkannt.";
    [ObservableProperty] private string feldtestMehrstationsBeobachtungHinweis = "Beobachtung bitte normal lesbar halten.";
    [ObservableProperty] private string feldtestMehrstationsNachweisHinweis = "Bitte Befund und Ergebnis klar getrennt dokumentieren.";
    [ObservableProperty] private string feldtestMehrstationsAbweichungHinweis = "Eine Abweichung bitte kurz und fallbezogen begründen.";
    [ObservableProperty] private string feldtestMehrstationsBeispiel = "Beispiel: FEH-002 am Arbeitsplatz 2 blieb bei dense bestehen.";
    /// <summary>
    /// The observation, evidence and deviation fields start out filled with a sample case that
    /// matches the example text above, so the entry form is not blank when first shown.
    /// </summary>
    [ObservableProperty] private string feldtestMehrstationsBeobachtung = "FEH-002 blieb auch bei dense am Arbeitsplatz 2 stabil.";
    [ObservableProperty] private string feldtestMehrstationsNachweis = "Sichtprüfung an Arbeitsplatz 2; kein Neuaufbau außerhalb des Normalfalls.";
    [ObservableProperty] private string feldtestMehrstationsAbweichung = "Keine Abweichung von der freigegebenen Ausstattung; nur einzelner Arbeitsplatz geprüft.";
    /// <summary>
    /// Defaults to false, so a case's success counts as unconfirmed until it is set explicitly.
    /// </summary>
    [ObservableProperty] private bool feldtestMehrstationsErfolgBestaetigt;
    [ObservableProperty] private string letzterPaketRahmen = "noch kein Paket gesendet";
    /// <summary>
    /// Starts as an empty string rather than null, so code reading the received-frame input needs
    /// no null check before the first edit.
    /// </summary>
    [ObservableProperty] private string empfangsRahmenEingabe = "";
    [ObservableProperty] private string empfangsStatus = "Noch nichts aus dem Log gelesen.";
    [ObservableProperty] private string letztesAckRahmen = "noch keine Quittung gesendet";
    /// <summary>
    /// Automatic acknowledgement replies start out enabled.
    /// </summary>
    [ObservableProperty] private bool automatischeAckAntwort = true;
    [ObservableProperty] private string arqStatus = "ARQ bereitgestellt: Text senden läuft ohne automatische Wiederholung.";
    /// <summary>
    /// The timeout starts at 5 seconds and the repetition limit at 2, while automatic ARQ itself
    /// starts off, which matches the initial ARQ status text.
    /// </summary>
    [ObservableProperty] private int arqTimeoutSekunden = 5;
    [ObservableProperty] private int arqMaximaleWiederholungen = 2;
    [ObservableProperty] private bool arqAutomatischAktiv;
    /// <summary>
    /// The hardware status starts by reporting no data, and the suggested next action is preset to
    /// the USB hub advice.
    /// </summary>
    [ObservableProperty] private string hardwareTestStatus = "Keine Hardwaredaten vorhanden.";
    [ObservableProperty] private string hardwareTestNaechsteAktion = "Beide Zusatzgeräte möglichst an dasselbe oder ein kurzes USB-Hub anschließen und App neu prüfen.";
}
