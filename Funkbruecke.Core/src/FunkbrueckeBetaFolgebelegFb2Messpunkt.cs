/*
 * Defines an immutable positional record for one numbered measurement point, with text fields plus
 * a signal width and an estimated airtime.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2Messpunkt(
    int Nummer,
    string Phase,
    string Ruecklaufstatus,
    string Messziel,
    string Betriebsprofil,
    string EmpfohlenerModus,
    int SignalbreiteHz,
    double GeschaetzteAirtimeSekunden,
    string Messregel,
    string Sicherheitssperre,
    string NaechsteAktion);
