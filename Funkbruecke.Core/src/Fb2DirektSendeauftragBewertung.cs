/*
 * Holds a pre-TX check flag, an FB2 flag, an optional frame, a blockade and two texts.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2DirektSendeauftragBewertung(
    bool DarfVorTxPruefen,
    bool IstFb2,
    Fb2Rahmen? Fb2Rahmen,
    Fb2DirektSendeauftragBlockade Blockade,
    string Status,
    string Detail);
