/*
 * Holds the display state of the simple mode as observable text fields, each with its initial
 * wording. The fields come in groups of status, detail and next action for transmit permission,
 * QSO acknowledgement, answers, return path, receive, the two-station evaluation and the FB2
 * stages. Each field marked [ObservableProperty] lets the CommunityToolkit.Mvvm source generator
 * add a public property named after it with an uppercase first letter. Setting that property
 * raises PropertyChanged so bound views update, which is why the class must stay partial. No logic
 * lives here.
 */
using System.Text.Json;
using System.Text.Encodings.Web;
using Avalonia.Platform.Storage;
using Funkbruecke.Core.Domain;
using Funkbruecke.Core.Runtime;
using Funkbruecke.Core.Protocol;
using Funkbruecke.Core.Stability;
using Funkbruecke.Core.Model;
using Funkbruecke.Infrastructure.Serial;
using Funkbruecke.Infrastructure.Modems;
using Funkbruecke.Infrastructure.Modems.Winlink;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Funkbruecke.App.Modems.FlDigi;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        // ==============================
        // Einfach-Modus States
        // ==============================

        [ObservableProperty]
        private string einfachSendefreigabeStatus = "Warte auf Senderechtsfreigabe";

        /// <summary>
        /// The embedded \n splits the text into two bullet lines wherever a bound control renders
        /// line breaks.
        /// </summary>
        [ObservableProperty]
        private string einfachSendefreigabePruefpunkte = "• Freigabe-Lage klären\n• PTT nur nach KLAR_ZUM_SENDEN";

        [ObservableProperty]
        private string einfachSendefreigabeNaechsteAktion = "Zieltoken exakt bestätigen unter Freigabedauer wählen";

        /// <summary>
        /// Starts the group of QSO fields for the expected reply, the ACK/NAK state and the repeat
        /// hint.
        /// </summary>
        [ObservableProperty]
        private string einfachQsoEmpfangserwartung = "Warte auf konkretes Prüfpunkt-Echo oder ACK/NAK";

        [ObservableProperty]
        private string einfachQsoAckNackStatus = "Noch kein expliziter ACK/NAK-Veributing";

        /// <summary>
        /// Starts empty, so a bound control shows no repeat hint until the generated property is
        /// given text.
        /// </summary>
        [ObservableProperty]
        private string einfachQsoWiederholungHinweis = "";

        /// <summary>
        /// This field and the next two start with identical text, so the answer area reads the same
        /// in all three places until one of them changes.
        /// </summary>
        [ObservableProperty]
        private string einfachAntwortEmpfang = "Warte auf Frage aus FB2...";

        [ObservableProperty]
        private string einfachAntwortStatus = "Warte auf Frage aus FB2...";

        [ObservableProperty]
        private string einfachAntwortNaechsteAktion = "Warte auf Frage aus FB2...";

        /// <summary>
        /// Begins the status, detail and next-action group for the case handling of a complaint or
        /// error report.
        /// </summary>
        [ObservableProperty]
        private string einfachQsoFallStatus = "Bearbeitung offen";

        [ObservableProperty]
        private string einfachQsoFallDetail = "Noch keine Reklamation oder Fehlermeldung.";

        [ObservableProperty]
        private string einfachQsoFallNaechsteAktion = "Fehlergrund prüfen und den korrekten Schritt manuell dokumentieren";

        [ObservableProperty]
        private string einfachAntwortRueckwegStatus = "Nicht angefordert";

        /// <summary>
        /// The percent-delimited marker with angle-bracket parts is a literal shown as written;
        /// nothing in this class fills in the call signs.
        /// </summary>
        [ObservableProperty]
        private string einfachAntwortRueckwegDetail = "Jede Frage trägt am Ende den Rückwegstexter: %<call_von_fb1><call_von_fb2>%";

        [ObservableProperty]
        private string einfachAntwortRueckwegNaechsteAktion = "Senderechtsfreigabe erteilen; Fb1 wartet selbstständig";

        /// <summary>
        /// Begins the receive group, which starts with no answer from FB2 detected.
        /// </summary>
        [ObservableProperty]
        private string einfachRxStatus = "Keine Antwort von FB2 erkannt";

        [ObservableProperty]
        private string einfachRxDetail = "UI-Carrier offen; noch keine Prüffunk-Sequenz erkannt.";

        [ObservableProperty]
        private string einfachRxNaechsteAktion = "FB2 muss mit Fb2Empfang in die Hardware-Probe einsteigen";

        /// <summary>
        /// Starts with the same text as the hardware acceptance status further down, so both areas
        /// look alike until one is updated.
        /// </summary>
        [ObservableProperty]
        private string einfachZweiStationenStatus = "Noch keine hardwarebestätigte RX-Auswertung";

        [ObservableProperty]
        private string einfachZweiStationenDetail = "Diese Werkbank sammelt nach der einseitigen RX-Probe die Gegenseite-Sicht und prüft daraus die freigegebene Nutzungslage.";

        [ObservableProperty]
        private string einfachZweiStationenNaechsteAktion = "FB2 erst auf Fb2Empfang schalten; danach diese Auswertung frisch erzeugen";

        /// <summary>
        /// Begins the live group for the PTT two-station process on FB2.
        /// </summary>
        [ObservableProperty]
        private string einfachFb2ZweiStationenLiveStatus = "Noch kein laufender PTT-Zwei-Stationen-Vorgang";

        [ObservableProperty]
        private string einfachFb2ZweiStationenLiveDetail = "Starte zuerst Frage an FB1 / Antwort FB1: es stoppt nach dem PTT-Signal, es wird kein Audio gesendet. FB2 muss danach im Empfangsmodus auf eine hardwarebestätigte RX-Dekodierung warten.";

        [ObservableProperty]
        private string einfachFb2ZweiStationenLiveNaechsteAktion = "Signalquelle an FB1 'UI/Iv.BPSK unter Freigabe starten' senden lassen";

        /// <summary>
        /// Begins the practice-block group, which starts as ready for the live PTT stage.
        /// </summary>
        [ObservableProperty]
        private string einfachFb2PraxisblockStatus = "Live-PTT-Vorstufe bereit";

        [ObservableProperty]
        private string einfachFb2PraxisblockDetail = "Der PTT-Zwei-Stationen-Vorgang enthält die für die spätere RX-Auswertung nötige Anlage.";

        [ObservableProperty]
        private string einfachFb2PraxisblockNaechsteAktion = "Signalquelle an FB1 auslösen; anschließend auf FB2 auf Fb2Empfang warten";

        /// <summary>
        /// Only the status and detail exist for hardware TX/RX acceptance; unlike the other groups,
        /// this one has no next-action field.
        /// </summary>
        [ObservableProperty]
        private string einfachFb2HardwareTxRxAbnahmeStatus = "Noch keine hardwarebestätigte RX-Auswertung";

        [ObservableProperty]
        private string einfachFb2HardwareTxRxAbnahmeDetail = "Die bestehende RX-Auswertung nutzt nur statische Evidence-Dateien. Eine Hardwarebeaktung setzt live beobachteten PTT, UI-Carrier und den Empfang im BPSK-Detector voraus.";
    }
}
