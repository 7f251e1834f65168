/*
 * Immutable record of five string fields, compared by value like any record.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxWavWiederanalyseBilanzZeile(
    string Pruefpunkt,
    string Referenz,
    string Wiederanalyse,
    string Bewertung,
    string Hinweis);
