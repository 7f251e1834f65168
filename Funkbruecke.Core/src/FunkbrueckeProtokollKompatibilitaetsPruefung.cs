/*
 * Immutable per-area compatibility result with a typed status and a productive-use permission
 * flag.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeProtokollKompatibilitaetsPruefung(
    string Bereich,
    ProtokollKompatibilitaetsStatus Status,
    bool ProduktivErlaubt,
    string Meldung,
    string NaechsteAktion);
