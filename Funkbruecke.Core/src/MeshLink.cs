/*
 * Immutable record of one directed mesh link with quality, timing and last-heard time.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MeshLink(
    string VonRufzeichen,
    string NachRufzeichen,
    int SignalQualitaetProzent,
    int LatenzMs,
    int PaketverlustProzent,
    int VertrauenProzent,
    DateTimeOffset ZuletztGehoert,
    bool Aktiv = true,
    string Modus = "2-FSK");
