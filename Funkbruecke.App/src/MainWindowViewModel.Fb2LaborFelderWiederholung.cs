/*
 * Holds the bindable state of the FB-2 lab view: status texts, last-seen and expected run values,
 * the event filter and selection, the test audio release, and the MVP operating-release and
 * send-order checks. Each field carries [ObservableProperty], so the CommunityToolkit source
 * generator emits a public property, such as Fb2LaborStatus, that raises change notifications.
 * Assigning that property is what refreshes the view. The initializers only set what is shown
 * before any check has run.
 */
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Infrastructure;
using Funkbruecke.App.Services;
using System.Net.Sockets;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
	/// <summary>
	/// Starts with a German text saying the lab status is not available, so the view shows a
	/// placeholder until a real status is assigned.
	/// </summary>
	[ObservableProperty]
	private string fb2LaborStatus = "FB-2-Laborstatus nicht verfügbar.";

	[ObservableProperty]
	private string fb2LaborUebersichtStatus = "FB-2-Laborübersicht nicht verfügbar.";

	/// <summary>
	/// The last-seen run values start as empty strings, not placeholder text.
	/// </summary>
	[ObservableProperty]
	private string fb2LaborLetzterModus = string.Empty;

	[ObservableProperty]
	private string fb2LaborLetzteSequenz = string.Empty;

	[ObservableProperty]
	private string fb2LaborLetzteAktion = string.Empty;

	[ObservableProperty]
	private string fb2LaborLetzteQualitaet = string.Empty;

	[ObservableProperty]
	private string fb2LaborLetzteDauer = string.Empty;

	[ObservableProperty]
	private string fb2LaborNaechsteAktion = string.Empty;

	[ObservableProperty]
	private string fb2LaborErwarteterRxStatus = string.Empty;

	[ObservableProperty]
	private string fb2LaborErwarteterModus = string.Empty;

	[ObservableProperty]
	private string fb2LaborErwarteteSequenz = string.Empty;

	[ObservableProperty]
	private string fb2LaborErwarteteNutzdaten = string.Empty;

	[ObservableProperty]
	private string fb2LaborRxVergleichStatus = string.Empty;

	[ObservableProperty]
	private string fb2LaborEreignisFilter = string.Empty;

	[ObservableProperty]
	private string fb2LaborEreignisFilterStatus = string.Empty;

	[ObservableProperty]
	private string fb2LaborEreignisDetail = string.Empty;

	/// <summary>
	/// A null selection means no event or mode row is selected.
	/// </summary>
	[ObservableProperty]
	private Fb2LaborEreignisZeile? ausgewaehltesFb2LaborEreignis;

	[ObservableProperty]
	private Fb2LaborModusZeile? ausgewaehlterFb2LaborModus;

	[ObservableProperty]
	private string fb2LaborModusStatus = "FB-2-Laborstatus nicht verfügbar.";

	/// <summary>
	/// The release flag starts false, so test audio is not released by default.
	/// </summary>
	[ObservableProperty]
	private bool fb2TestaudioFreigegeben;

	/// <summary>
	/// The initial text is the evaluator's FallbackStatus constant, so this default follows any
	/// change to that constant.
	/// </summary>
	[ObservableProperty]
	private string fb2TestaudioStatus = Fb2TestaudioFreigabeBewerter.FallbackStatus;

	[ObservableProperty]
	private string fb2AudioRxStatus = "FB-2-Audio-Rx-Status nicht verfügbar.";

	[ObservableProperty]
	private string fb2MvpBetriebsfreigabeStatus = "FB-2-MVP-Betriebsfreigabe noch nicht geprüft.";

	[ObservableProperty]
	private string fb2MvpBetriebsfreigabeNaechsteAktion =
		"Noch keine verbindliche MVP-Betriebsaktion: erst Laufzeitstatus, Letzter Modus, Last CASCADE oder Sequenzjournal geprüft aktualisieren.";

	[ObservableProperty]
	private string fb2MvpBetriebsfreigabeBereit = "MVP-Betriebsfreigabe: noch nicht geprüft";

	[ObservableProperty]
	private string fb2MvpSendeauftragStatus = "FB-2-MVP-Sendeauftrag noch nicht geprüft.";

	[ObservableProperty]
	private string fb2MvpSendeauftragDetails =
		"Kein FB2::audio-Sendeauftrag vorhanden: erst Sprachbibliothek prüfen aktualisieren.";

	[ObservableProperty]
	private string fb2MvpSendeauftragRahmen =
		"FB-2-Sendebasis: noch nicht geprüft. Spezifikation: FB2/@request=audio plus FB2::audio.";

	[ObservableProperty]
	private string fb2MvpSendeauftragArtefaktStatus = "FB-2-MVP-Artefaktprüfung noch nicht ausgeführt.";

	[ObservableProperty]
	private string fb2MvpSendeauftragWavRxStatus = "FB-2-MVP-WAV-RX-Messung noch nicht ausgeführt.";
}
