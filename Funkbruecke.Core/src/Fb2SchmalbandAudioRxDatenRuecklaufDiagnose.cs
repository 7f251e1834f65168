/*
 * Two immutable records hold a diagnosis that compares expected with decided bytes: one per block,
 * and one plan that wraps the block list together with totals, status flags, text messages and the
 * demapper diagnosis plan it came from.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Each block gives its start in the softbit stream and keeps both byte arrays side by side.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock(
    int BlockIndex,
    int StartSoftbitIndex,
    int BitAnzahl,
    int ByteAnzahl,
    byte[] ErwarteteBytes,
    byte[] EntschiedeneBytes,
    int ByteTreffer,
    int ByteAbweichungen,
    int BitAbweichungen,
    int MittlereZuverlaessigkeitProzent,
    bool IstAuswertbar,
    bool IstGueltig,
    ushort ErwartetePruefsumme,
    ushort EntschiedenePruefsumme,
    ushort BlockPruefsumme);

/// <summary>
/// Being positional records without validation, nothing here forces the totals to match the block
/// list.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan(
    Fb2SchmalbandAudioRxDemapperDiagnosePlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock> Bloecke,
    int BlockAnzahl,
    int AuswertbareBloecke,
    int BitAnzahl,
    int ByteAnzahl,
    int ByteTreffer,
    int ByteAbweichungen,
    int BitAbweichungen,
    int MittlereZuverlaessigkeitProzent,
    bool IstAuswertbar,
    bool IstFreigegeben,
    bool IstGueltig,
    string Meldung,
    string NaechsteAktion,
    ushort PlanPruefsumme);
