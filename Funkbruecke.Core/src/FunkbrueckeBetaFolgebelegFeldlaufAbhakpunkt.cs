/*
 * Immutable record for one numbered entry with seven string fields, compared by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt(
    int Nummer,
    string Abschnitt,
    string Status,
    string Abhakpunkt,
    string Quelle,
    string Nachweisziel,
    string Berichtnotiz,
    string NaechsteAktion);
