/*
 * Immutable record of ten string fields; instances with equal field values compare as equal.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2LaborEreignisZeile(
    string Zeit,
    string Aktion,
    string Modus,
    string Sequenz,
    string Qualitaet,
    string Dauer,
    string Status,
    string Meldung,
    string NaechsteAktion,
    string Details);
