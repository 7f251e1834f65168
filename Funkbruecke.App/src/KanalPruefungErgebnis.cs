/*
 * Pairs a boolean Frei flag with a Meldung message in one immutable, value-compared record.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record KanalPruefungErgebnis(bool Frei, string Meldung);
