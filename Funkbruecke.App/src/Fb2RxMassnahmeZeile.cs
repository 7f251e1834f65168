/*
 * Immutable record of five string fields with value equality and positional deconstruction.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxMassnahmeZeile(
    string Stufe,
    string Status,
    string Prioritaet,
    string Meldung,
    string NaechsteAktion);
