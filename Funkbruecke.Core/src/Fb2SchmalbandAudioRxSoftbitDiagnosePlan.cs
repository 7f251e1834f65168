/*
 * Declares two immutable records: one for a single soft-decided bit with its block, symbol and bit
 * positions, expected and decided values and reliability percentage, and a plan holding a list of
 * them with summary counts and status text.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Equality between two of these compares every field by value.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSoftbitEntscheidung(
    Fb2SchmalbandAudioRxSampleEntscheidung QuellEntscheidung,
    int BlockIndex,
    int SymbolIndexImFenster,
    int GlobalerSymbolIndex,
    int BitIndexImSymbol,
    int GlobalerSoftbitIndex,
    byte ErwarteterBitwert,
    byte EntschiedenerBitwert,
    int ZuverlaessigkeitProzent,
    bool IstEntscheidbar,
    bool IstReferenzTreffer,
    ushort SoftbitPruefsumme);

/// <summary>
/// Nothing here ties the counts to the Softbits list, so whoever builds a plan must set them.
/// </summary>
public sealed record Fb2SchmalbandAudioRxSoftbitDiagnosePlan(
    Fb2SchmalbandAudioRxSampleEntscheidungsPlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxSoftbitEntscheidung> Softbits,
    int SoftbitAnzahl,
    int EntscheidbareSoftbits,
    int ReferenzTreffer,
    int Abweichungen,
    int MittlereZuverlaessigkeitProzent,
    bool IstAuswertbar,
    bool IstFreigegeben,
    bool IstGueltig,
    string Meldung,
    string NaechsteAktion,
    ushort PlanPruefsumme);
