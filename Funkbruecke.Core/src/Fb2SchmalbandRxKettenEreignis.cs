/*
 * Holds one receive-chain event as an immutable record that combines four stage objects, status
 * texts, decision flags, measures, a check report and a 16-bit checksum.
 */
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Generated record equality compares Massnahmen with the list object's own Equals, so two events
/// whose separate lists hold equal items usually count as unequal.
/// </summary>
public sealed record Fb2SchmalbandRxKettenEreignis(
    Fb2SchmalbandRxUebergabe RxUebergabe,
    Fb2SchmalbandRxLaborAnnahme RxLaborAnnahme,
    Fb2SchmalbandRxSchattenAnnahme RxSchattenAnnahme,
    Fb2SchmalbandRxVerarbeitungsKandidat RxVerarbeitungsKandidat,
    string Status,
    string Meldung,
    string NaechsteAktion,
    bool IstSperre,
    bool IstSchattenAbweichung,
    bool IstKandidatenVergleichEreignis,
    bool IstKandidatenVergleichAbweichung,
    bool IstUebergabeBereit,
    IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> Massnahmen,
    Fb2SchmalbandRxPruefbericht Pruefbericht,
    ushort EreignisPruefsumme);
