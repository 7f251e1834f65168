/*
 * Declares two immutable positional records with value-based equality. Neither computes or checks
 * anything, including its ushort checksum field.
 */
using System.Collections.Concurrent;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The three bool flags are independent, so several can be true at once.
/// </summary>
public sealed record Fb2SchmalbandRxPruefberichtMassnahmeProtokoll(
    string Kurzname,
    string Status,
    int Prioritaet,
    string Meldung,
    string NaechsteAktion,
    bool IstSperre,
    bool IstHinweis,
    bool IstBereit,
    ushort MassnahmePruefsumme);

public sealed record Fb2SchmalbandRxFeldmetadaten(
    string Gegenstation,
    string Testort,
    string Frequenz,
    string Betriebsart,
    string FeldserienKennung,
    ushort MetadatenPruefsumme);
