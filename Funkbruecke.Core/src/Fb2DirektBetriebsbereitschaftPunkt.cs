/*
 * Immutable record for one named check: pass flag, criticality, detail text, next action.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2DirektBetriebsbereitschaftPunkt(
    string Name,
    bool Ok,
    bool Kritisch,
    string Detail,
    string NaechsteAktion);
