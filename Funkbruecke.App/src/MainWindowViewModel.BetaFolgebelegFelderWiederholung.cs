/*
 * Holds the display strings of the main window view model for the beta field test. Each private
 * field marked with ObservableProperty is turned by the CommunityToolkit.Mvvm source generator
 * into a public property that the view can bind to, and that property raises property-change
 * notifications when it is set. The fields hold status, decision, instruction and report-line
 * texts, grouped by their shared name prefixes.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Services;
using Funkbruecke.Core.Models;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The generated property name is the field name with its first letter capitalised, so
        /// bindings target FeldtestBetaPraxisstartEntscheidung. The generated setter compares the
        /// new string with the current one and raises no notification when they are equal.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaPraxisstartEntscheidung;

        [ObservableProperty]
        private string feldtestBetaPraxisstartProtokollStatus;

        [ObservableProperty]
        private string feldtestBetaPraxisstartProtokollZeile;

        [ObservableProperty]
        private string feldtestBetaEchterVersuchStatus;

        [ObservableProperty]
        private string feldtestBetaEchterVersuchAnweisung;

        [ObservableProperty]
        private string feldtestBetaEchterVersuchVorTxRegel;

        [ObservableProperty]
        private string feldtestBetaEchterVersuchNachversuchSicherung;

        [ObservableProperty]
        private string feldtestBetaNachversuchStatus;

        [ObservableProperty]
        private string feldtestBetaNachversuchErgebnis;

        [ObservableProperty]
        private string feldtestBetaNachversuchBerichtzeile;

        [ObservableProperty]
        private string feldtestBetaVersuchslaufkarteStatus;

        [ObservableProperty]
        private string feldtestBetaVersuchslaufkarteKopfzeile;

        [ObservableProperty]
        private string feldtestBetaVersuchslaufkarteFolgebelegeStatus;

        /// <summary>
        /// From here on, every field starts with the FeldtestBetaFolgebeleg prefix and holds a
        /// Status text, except the one Zeile field further down.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaFolgebelegStartreihenfolgeStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegDurchfuehrungsplanStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFeldlaufBegleitungStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFeldlaufErfassungStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFeldlaufNachversuchStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegNachversuchRuecklaufStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2MessvorbereitungStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2MessruecklaufStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2LaborampelStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2FeldlaufStartpruefungStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2StartprotokollKopplungStatus;

        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2StartprotokollKopplungZeile;

        /// <summary>
        /// None of these fields has an initializer, so each generated property returns null until a
        /// value is assigned.
        /// </summary>
        [ObservableProperty]
        private string feldtestBetaFolgebelegFb2MvpStartentscheidungStatus;
    }
}
