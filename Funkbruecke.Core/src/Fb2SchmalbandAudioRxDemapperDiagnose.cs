/*
 * Two immutable records hold receive-side demapper diagnostics: one per softbit group, comparing
 * expected with decided bits, and one plan that wraps a softbit diagnose plan, lists those groups
 * and adds totals, flags, messages and a checksum.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares the two byte arrays by reference, not by content.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDemapperGruppenDiagnose(int BlockIndex, Fb2SchmalbandSymbolModulation Modulation,
    int StartSoftbitIndex, int SoftbitAnzahl, int SymbolAnzahl, byte[] ErwarteteBits, byte[] EntschiedeneBits,
    int EntscheidbareSoftbits, int ReferenzTreffer, int Abweichungen, int MittlereZuverlaessigkeitProzent,
    bool IstAuswertbar, bool IstGueltig, ushort GruppenPruefsumme);

/// <summary>
/// The totals are stored beside the group list, so the record itself does not keep them in line
/// with it.
/// </summary>
public sealed record Fb2SchmalbandAudioRxDemapperDiagnosePlan(Fb2SchmalbandAudioRxSoftbitDiagnosePlan QuellPlan,
    IReadOnlyList<Fb2SchmalbandAudioRxDemapperGruppenDiagnose> Gruppen, int GruppenAnzahl,
    int AuswertbareGruppen, int SoftbitAnzahl, int ReferenzTreffer, int Abweichungen,
    int MittlereZuverlaessigkeitProzent, bool IstAuswertbar, bool IstFreigegeben, bool IstGueltig,
    string Meldung, string NaechsteAktion, ushort PlanPruefsumme);
