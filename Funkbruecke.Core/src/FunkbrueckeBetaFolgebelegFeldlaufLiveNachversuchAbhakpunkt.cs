/*
 * Positional record holding one numbered item: free-text fields for target, status, reason and
 * next step, plus three flags; it has value equality and no logic.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakpunkt(
    int Nummer,
    string Ziel,
    string ZielEingabefeld,
    string Status,
    string Abhakstatus,
    string Grund,
    string Quelle,
    string Nachweisziel,
    string VorbereiteterText,
    string Pflichtmerkmale,
    string Erledigungspruefung,
    string NaechsteAktion,
    string Prioritaet,
    bool ErledigungPruefbar,
    bool Erledigt,
    bool Blockierend);
