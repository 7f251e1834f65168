/*
 * Two immutable positional records hold receive-side audio state: per-window sample ranges and
 * timing, and a snapshot grouping those windows with rate, frame and sync figures.
 */
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares every positional field, the checksum included, so two windows with
/// equal spans but different checksums are unequal.
/// </summary>
public sealed record Fb2SchmalbandAudioRxFenster(
    string Kurzname,
    string AnzeigeName,
    int BlockIndex,
    int StartSample,
    int SampleAnzahl,
    double StartzeitSekunden,
    double DauerSekunden,
    int SymbolAnzahl,
    string Rolle,
    ushort FensterPruefsumme);

/// <summary>
/// Fenster is compared through the default comparer of IReadOnlyList, so snapshot equality checks
/// that list reference, not the windows inside it.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSnapshot(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    Fb2SchmalbandSamplePlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxFenster> Fenster,
    int AbtastrateHz,
    int SamplesProSymbol,
    int QuellSamples,
    int ErwarteteRahmenSamples,
    double ErwarteteRahmenDauerSekunden,
    int SynchronfensterStartSample,
    int SynchronfensterSampleAnzahl,
    int ErstesDatenSample,
    bool IstBereit,
    string Hinweis,
    ushort SnapshotPruefsumme);
