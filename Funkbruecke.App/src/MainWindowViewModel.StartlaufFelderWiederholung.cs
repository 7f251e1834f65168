/*
 * Declares string state for the main window's view model as MVVM Toolkit observable fields, which
 * the source generator turns into public properties that raise change notifications so bound
 * controls refresh. Most fields come in Status and Zeile pairs, and none gets an initial value
 * here, so each starts as null until set.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using Funkbruecke.Core;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
   
         /// <summary>
         /// The generator names the property by capitalising the first letter
         /// (FeldtestBetaFeldversuchStartlaufPaketAnsage), and its setter raises PropertyChanging
         /// and PropertyChanged only when the new string differs from the current one.
         /// </summary>
         [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufPaketAnsage;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufChecklisteStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufChecklisteLeittext;


        /// <summary>
        /// Bindings must use the generated property, not this field; writing the field directly
        /// skips change notification and the view keeps showing the old text.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufProtokollStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufProtokollZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufNachweisabgleichStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufNachweisabgleichHinweis;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufAbgabeauftragStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufAbgabeauftragZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufRueckmeldeauftragStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufRueckmeldeauftragZeile;


        /// <summary>
        /// As with the other pairs, the Status and Zeile properties notify independently, so
        /// setting both raises two separate change events.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufErfassungsbogenStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufErfassungsbogenZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufErfassungspruefungStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufErfassungspruefungZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmehilfeStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmehilfeZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmepruefungStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmepruefungZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmeauftragStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmeauftragZeile;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungStatus;


        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufUebernahmerueckmeldungZeile;


        /// <summary>
        /// Unlike the fields above it, this Status has no matching Zeile field.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaFeldversuchStartlaufFolgefreigabeStatus;
}
