/*
 * Pairs a phase and an automatic-action flag with three text fields.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2DirektAutomatikAblaufStatus(
    Fb2DirektAutomatikPhase Phase,
    bool DarfAutomatischHandeln,
    string Status,
    string Detail,
    string NaechsteAktion);
