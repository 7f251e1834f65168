/*
 * Declares part of the main window view model as backing fields with starting text that the UI
 * shows through bindings. Each [ObservableProperty] field makes the CommunityToolkit source
 * generator add a public PascalCase property that raises PropertyChanged when set to a different
 * value. The class must therefore stay partial, and other code should assign the generated
 * properties rather than the fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Services;
using Funkbruecke.Core.Amateurfunk;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Only starting values live here; each status and next-action text shows until other code sets
    /// its generated property.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussBereit = "Bereit";

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussRahmen = "-";

    [ObservableProperty]
    private string fb2MvpAntwortEinzelschussNaechsteAktion = "Wähle links einen MVP-Antwortrahmen aus, dann genau START ZUR MVP-ANTWORT auslösen.";

    [ObservableProperty]
    private string fb2MvpRundlaufAmpelStatus = "Bereit";

    [ObservableProperty]
    private string fb2MvpRundlaufNaechsteAktion = "Wähle vorher Eingang, TX-Ziel und optional RPT3 für den geprüften Rundlauf.";

    /// <summary>
    /// This is only display text, not a configured timeout; the "3000 ms" in it is not read as a
    /// number anywhere.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpTimeoutStatus = "Standard 3000 ms";

    [ObservableProperty]
    private string fb2MvpTimeoutNaechsteAktion = "Nach einer Einzelschuss- oder Rundlaufprüfung diese Werte gegen Funklog kalibrieren.";

    /// <summary>
    /// The QSO assistant texts show status, step, progress, next command and guidance, and all of
    /// them start as "-" or a ready message.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpQsoAssistentStatus = "Bereit für QSO-Vorbereitung";

    [ObservableProperty]
    private string fb2MvpQsoAssistentAktuellerSchritt = "-";

    [ObservableProperty]
    private string fb2MvpQsoAssistentFortschritt = "-";

    [ObservableProperty]
    private string fb2MvpQsoAssistentNaechsterBedienbefehl = "-";

    [ObservableProperty]
    private string fb2MvpQsoAssistentFuehrung = "Bereit für QSO-Vorbereitung";

    /// <summary>
    /// Starting label for the assistant's button, bound through the generated
    /// Fb2MvpQsoAssistentSchaltflaechenText property.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpQsoAssistentSchaltflaechenText = "Assistent starten";

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckStatus = "Startrollencheck noch nicht ausgeführt";

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckZeile = "-";

    [ObservableProperty]
    private string fb2MvpFeldtestStartRollencheckNaechsteAktion = "-";

    [ObservableProperty]
    private string fb2MvpQsoProtokollStatus = "QSO-Protokoll bereit";

    [ObservableProperty]
    private string fb2MvpQsoProtokollVorschau = "Noch keine QSO-Protokollvorschau vorhanden.";

    /// <summary>
    /// Stays null until a protocol row is selected, so code that reads the generated property must
    /// handle null.
    /// </summary>
    [ObservableProperty]
    private Fb2MvpQsoProtokollZeile? ausgewaehltesFb2MvpQsoProtokoll;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollStatus = "Abnahmeprotokoll bereit";

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollVorschau = "Noch keine Feldtest-Abnahmeprotokollvorschau vorhanden.";

    /// <summary>
    /// Nullable in the same way as the QSO protocol selection: it starts as null, meaning no
    /// acceptance row is selected.
    /// </summary>
    [ObservableProperty]
    private Fb2MvpFeldtestAbnahmeProtokollZeile? ausgewaehltesFb2MvpFeldtestAbnahmeProtokoll;

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollPruefung = "-";

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "-";

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeStatus = "Für MVP-Feldtest-Abnahme bereit: bitte gültige Puffer geladen.";

    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeBereit = "-";

    /// <summary>
    /// Starting next-action hint for the acceptance section, shown until other code replaces it.
    /// </summary>
    [ObservableProperty]
    private string fb2MvpFeldtestAbnahmeNaechsteAktion = "Puffer-Auswahl prüfen und Bericht speichern.";
}
