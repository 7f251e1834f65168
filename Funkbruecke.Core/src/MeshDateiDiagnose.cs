/*
 * Declares four immutable positional records that only carry strings, counts and a flag, with no
 * logic of their own, so equality compares every component by value and any checks or derived
 * figures must come from the code that builds them.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MeshDateiDiagnose(
    string Stufe,
    string Ursache,
    string Empfehlung,
    string Aktion,
    string Simulation,
    string Meldung);

public sealed record MeshDateiVerbundBilanz(
    string Status,
    string Zusammenfassung,
    string Empfehlung,
    string EmpfohleneAktion,
    string EmpfohlenerDetailTyp,
    string EmpfohleneChunkAuswahl);

/// <summary>
/// The counts are independent ints, so nothing here makes delivered, open and failed chunks add up
/// to ChunkAnzahl.
/// </summary>
public sealed record MeshDateiArbeitsUebersicht(
    string DateiId,
    string Dateiname,
    string ZielRufzeichen,
    int ChunkAnzahl,
    int ZugestellteChunks,
    int OffeneChunks,
    int GescheiterteChunks,
    int OffeneAusgangskorbEintraege,
    int OffeneNackEintraege,
    string Status,
    string NaechsteAktion,
    string Meldung);

/// <summary>
/// IstGueltig is set separately from ChunkIndizes and Meldung, so nothing here ties the flag to the
/// list's contents.
/// </summary>
public sealed record DateiChunkAuswahlErgebnis(
    bool IstGueltig,
    IReadOnlyList<int> ChunkIndizes,
    string Meldung);
