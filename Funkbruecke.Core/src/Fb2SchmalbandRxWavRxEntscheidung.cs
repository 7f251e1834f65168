/*
 * Immutable record bundling a status, counts, stability history, series balances, entries and a
 * checksum.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares the two lists by reference, not by content.
/// </summary>
public sealed record Fb2SchmalbandRxWavRxEntscheidung(
    string Gesamtstatus,
    int Anzahl,
    int TechnischeSperren,
    int LaborHinweise,
    int FreigabeKandidaten,
    int Offen,
    Fb2SchmalbandRxWavRxStabilitaetsVerlauf StabilitaetsVerlauf,
    IReadOnlyList<Fb2SchmalbandRxWavRxFeldserienBilanz> FeldserienBilanzen,
    IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> Eintraege,
    ushort EntscheidungsPruefsumme);
