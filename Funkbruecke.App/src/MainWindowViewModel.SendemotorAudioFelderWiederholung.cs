/*
 * Holds part of the main window view model's bindable state as private fields marked
 * [ObservableProperty], which the CommunityToolkit.Mvvm source generator turns into public
 * properties (first letter capitalized) whose setters notify the bound view.
 */
using System.Timers;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Core.Audio;
using Funkbruecke.Core.Deviceprotokoll;
using Funkbruecke.Core.Hardware;
using Funkbruecke.Core.Logging;
using Funkbruecke.Core.Modulation;
using Funkbruecke.Core.Protokoll;
using Funkbruecke.Core.Pruefung;
using Funkbruecke.Core.Scheduling;
using Funkbruecke.Core.VirtualCable;
using Funkbruecke.Infrastructure.Audio;
using Funkbruecke.Infrastructure.Hardware;
using Funkbruecke.Infrastructure.VirtualCable;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel
    {

        /// <summary>
        /// The generated setter compares the old and new values with the default equality comparer
        /// and raises PropertyChanging and PropertyChanged only when they differ, so bindings must
        /// use the generated name EinfachHauptflussStatus, not the field.
        /// </summary>
        [ObservableProperty]
        private string einfachHauptflussStatus;

        [ObservableProperty]
        private string einfachHauptflussDetail;

        [ObservableProperty]
        private string sendeplanStatus;

        [ObservableProperty]
        private string sendeTrockenlaufStatus;

        [ObservableProperty]
        private bool sendemotorLaeuft;

        [ObservableProperty]
        private string sendemotorSchaltflaechenText;

        [ObservableProperty]
        private bool sendemotorEchtePttFreigegeben;

        [ObservableProperty]
        private string pttFreigabeStatus;

        [ObservableProperty]
        private string demodulatorStatus;

        [ObservableProperty]
        private string letzterDemodulierterText;

        [ObservableProperty]
        private int letzteSignalQualitaetProzent;

        [ObservableProperty]
        private bool liveZweiFskRxAktiv;

        [ObservableProperty]
        private int liveRxPufferSekunden;

        [ObservableProperty]
        private int modemBaudrate;

        [ObservableProperty]
        private double markFrequenzHz;

        [ObservableProperty]
        private double spaceFrequenzHz;

        [ObservableProperty]
        private double rxFrequenzSuchbereichHz;

        [ObservableProperty]
        private double rxFrequenzSuchschrittHz;

        [ObservableProperty]
        private bool audioEingangAktiv;

        [ObservableProperty]
        private string audioEingangSchaltflaechenText;

        /// <summary>
        /// A newly selected device counts as a change only if the default equality comparer for
        /// AudioGeraet reports it unequal to the current one.
        /// </summary>
        [ObservableProperty]
        private AudioGeraet ausgewaehlterAudioEingang;

        [ObservableProperty]
        private AudioGeraet ausgewaehlterAudioAusgang;

        /// <summary>
        /// An array is compared by reference, so writing into the current array's elements raises
        /// no notification; the view sees new spectrum values only when a different array is
        /// assigned.
        /// </summary>
        [ObservableProperty]
        private double[] wasserfallSpektrum;

        [ObservableProperty]
        private int wasserfallMarkBin;

        [ObservableProperty]
        private int wasserfallSpaceBin;

        [ObservableProperty]
        private double audioGain;

        [ObservableProperty]
        private double wasserfallAnzeigeGain;

        [ObservableProperty]
        private bool audioAgcAktiv;

        [ObservableProperty]
        private string betriebsartStatus;

        [ObservableProperty]
        private string paketStatus;

        [ObservableProperty]
        private string protokollArbeitsfassungStatus;

        [ObservableProperty]
        private string protokollArbeitsfassungNaechsteAktion;

        /// <summary>
        /// Writing any of these fields directly instead of through its generated property skips
        /// notification, so the view keeps showing the old value.
        /// </summary>
        [ObservableProperty]
        private string protokollKompatibilitaetsStatus;
    }
}
