/*
 * Declares immutable records holding the results of re-analysing an audio recording against a
 * reference report: a single event with checksums, sample counts, flags and status texts, plus a
 * tabular summary built from text rows.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Wiederanalyse einer Audio-Aufnahme gegen den Referenzbericht.
/// </summary>
public sealed record Fb2SchmalbandRxWavWiederanalyseEreignis(
    string ProtokollId,
    string AudioAufnahmeId,
    string AudioAufnahmePfad,
    ushort BerichtPruefsummeAlt,
    ushort BerichtPruefsummeAktuell,
    ushort ProtokollPruefsumme,
    ushort AudioSamplePruefsumme,
    ushort AufzeichnungPruefsumme,
    ushort AuswertungPruefsumme,
    int SampleAnzahl,
    int ErwarteteRahmenSamples,
    int SampleAbweichung,
    bool BerichtPruefsummeGleich,
    bool IstAuswertbar,
    bool IstFreigegeben,
    string Abweichungsstatus,
    string Meldung,
    string NaechsteAktion,
    ushort EreignisPruefsumme);

/// <summary>
/// Each row holds one check point, with the reference and re-analysis values, the assessment and a
/// hint, all as text.
/// </summary>
public sealed record Fb2SchmalbandRxWavWiederanalyseBilanzZeile(
    string Pruefpunkt,
    string Referenz,
    string Wiederanalyse,
    string Bewertung,
    string Hinweis);

/// <summary>
/// Record equality compares Zeilen by list reference, so two summaries with equal rows in separate
/// lists are not equal.
/// </summary>
public sealed record Fb2SchmalbandRxWavWiederanalyseBilanz(
    string ProtokollId,
    string AudioAufnahmeId,
    string Gesamtstatus,
    string NaechsteAktion,
    IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseBilanzZeile> Zeilen,
    ushort BilanzPruefsumme);
