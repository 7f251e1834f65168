/*
 * Holds four text fields in a positional record whose properties are init-only and cannot change
 * after construction.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RcTrockenlaufSchrittZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis);
