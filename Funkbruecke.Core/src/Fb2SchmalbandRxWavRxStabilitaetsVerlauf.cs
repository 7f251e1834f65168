/*
 * Holds an immutable summary of seven integers, four strings and one 16-bit value in a single
 * positional record.
 */
namespace Funkbruecke.Core.Kern
{
/// <summary>
/// Instances compare by value across all twelve parameters, and no checks limit the counts or
/// percentages the caller passes in.
/// </summary>
public sealed record Fb2SchmalbandRxWavRxStabilitaetsVerlauf(
    int Kandidaten,
    int StabileKandidaten,
    int BrauchbareKandidaten,
    int Feldserien,
    int MehrfachStabileFeldserien,
    int HoechsteStabilitaetProzent,
    int DurchschnittStabilitaetProzent,
    string FuehrendeFeldserie,
    string FuehrendesProfil,
    string Trend,
    string Empfehlung,
    ushort VerlaufPruefsumme);
}
