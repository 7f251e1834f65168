/*
 * Keeps one status text per step of the FB-2.0 narrowband receive chain, plus its loopback and
 * diagnostic steps, as bindable view-model state. For each private field marked
 * ObservableProperty, the CommunityToolkit source generator creates a public property, named like
 * the field but starting with a capital letter, that raises change notifications when set, so
 * bound UI updates when a step writes its result. Every field starts with a text saying the step
 * has not run yet and naming the artifacts it needs, so these texts also show which step feeds
 * which.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.App.Bridge;
using Funkbruecke.App.Models;
using Funkbruecke.App.Services;
using Funkbruecke.Core;
using Funkbruecke.Infrastructure.Monitoring;
using System.Text.Json;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Code must set the generated Fb2SchmalbandAudioRxVorstufeStatus property, not this field,
    /// because assigning the field directly raises no change notification and the UI would keep the
    /// old text.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandAudioRxVorstufeStatus =
        "Noch nicht ausgelöst. TX-Artefakt und DC/SSB-RX-Artefakt liegen vor.";

    /// <summary>
    /// The training, symbol window and sampling texts below all name the ReceiverSync artifact as
    /// input, so this step runs first in the audio receive chain.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandAudioRxSyncStatus =
        "Noch nicht ausgelöst. Symbolfrequenz-Pilotauswertung ist der nächste expliziter Demodulatorschritt.";

    [ObservableProperty]
    private string fb2SchmalbandAudioRxTrainingStatus =
        "Noch nicht ausgelöst. TX-Artefakt und ReceiverSync-RX-Artefakt liegen vor.";

    [ObservableProperty]
    private string fb2SchmalbandAudioRxSymbolfensterStatus =
        "Noch nicht ausgelöst. ReceiverSync-RX- und ReceiverTraining-RX-Artefakt liegen vor.";

    /// <summary>
    /// Sampling needs both the sync and the symbol window artifacts, so the initial texts give the
    /// order sync, training, symbol window, sampling, demapper, data, payload.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandAudioRxAbtastStatus =
        "Noch nicht ausgelöst. ReceiverSync-RX- und ReceiverSymbolfenster-RX-Artefakt liegen vor.";

    /// <summary>
    /// Besides the sampling artifact, the demapper also names the narrowband TX artifact as input.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandAudioRxDemapperStatus =
        "Noch nicht ausgelöst. AudioRx-Abtastartefakt und FB-2.0-Schmalband-TX-Artefakt liegen vor.";

    [ObservableProperty]
    private string fb2SchmalbandAudioRxDatenStatus =
        "Noch nicht ausgelöst. AudioRx-Demapperartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandAudioRxNutzdatenStatus =
        "Noch nicht ausgelöst. AudioRx-Datenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxQuelleStatus =
        "Noch nicht ausgelöst. Bestätigtes LoopbackRx- und Daten-Rx-Artefakt liegen vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxSchattenKetteStatus =
        "Noch nicht ausgelöst. Schalt-Anfrage-, Test- und DC/SSB-RX-Artefakt liegen vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxTestStatus =
        "Noch nicht ausgelöst. Schalt-Anfrage- und FB-2.0-Schmalband-TX-Artefakt liegen vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxSampleEntscheidungStatus =
        "Noch nicht ausgelöst. DC/SSB-RX-Sample-Artefakt liegt vor.";

    /// <summary>
    /// Soft-bit diagnosis and demapper diagnosis both start from the decision artifact named in
    /// their texts.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandRxSoftbitDiagnoseStatus =
        "Noch nicht ausgelöst. AudioRx-Entscheidungsartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxDemapperDiagnoseStatus =
        "Noch nicht ausgelöst. AudioRx-Entscheidungsartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxDatenRuecklaufDiagnoseStatus =
        "Noch nicht ausgelöst. Diagnose-Rx-Nutzdatenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxFecNutzdatenDiagnoseStatus =
        "Noch nicht ausgelöst. Diagnose-Rx-Nutzdatenartefakt liegt vor.";

    /// <summary>
    /// In the loopback, loopback data, payload and round-trip statuses, each initial text names the
    /// artifact of the step before it.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandLoopbackStatus =
        "Noch nicht ausgelöst. Schattenkettenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandLoopbackDatenStatus =
        "Noch nicht ausgelöst. Loopback-Rx-Artefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandNutzdatenStatus =
        "Noch nicht ausgelöst. Loopback-Datenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRundlaufStatus =
        "Noch nicht ausgelöst. Nutzdatenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxPfadStatus =
        "Noch nicht ausgelöst. DC/SSB-RX-Artefakt liegt vor.";

    /// <summary>
    /// Handover, chain, lab and shadow statuses link the same way, each naming the previous step's
    /// artifact.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandRxUebergabeStatus =
        "Noch nicht ausgelöst. Loopback-Rx-Artefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxKetteStatus =
        "Noch nicht ausgelöst. Übergabeartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxLaborStatus =
        "Noch nicht ausgelöst. Rx-Kettenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxSchattenStatus =
        "Noch nicht ausgelöst. Laborartefakt liegt vor.";

    /// <summary>
    /// Pipeline and measures both start from the shadow artifact, so neither depends on the other.
    /// </summary>
    [ObservableProperty]
    private string fb2SchmalbandRxPipelineStatus =
        "Noch nicht ausgelöst. Schattenartefakt liegt vor.";

    [ObservableProperty]
    private string fb2SchmalbandRxMassnahmenStatus =
        "Noch nicht ausgelöst. Schattenartefakt liegt vor.";
}
