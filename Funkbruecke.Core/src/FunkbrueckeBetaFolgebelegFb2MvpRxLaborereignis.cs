/*
 * Declares two immutable positional records: a six-field numbered entry and a larger status record
 * that carries flags, counts, checksums, text and a list of point entries.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Every field is set once at construction, and the compiler-generated equality compares all six
/// values.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpArtefaktbelegPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);

/// <summary>
/// Generated equality compares Punkte through the list's own Equals, which for ordinary lists means
/// by reference, so two records with equal items in separate lists are not equal.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignis(
    string Status,
    bool EreignisBereit,
    bool Wiederauffindbar,
    bool InBerichtUndExport,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Ereigniskennung,
    string Quelle,
    string MvpModus,
    int SampleAnzahl,
    int Symbolfenster,
    ushort PufferPruefsumme,
    ushort RuecklaufPruefsumme,
    ushort EreignisPruefsumme,
    string Speicherhinweis,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Ereigniszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignisPunkt> Punkte);
