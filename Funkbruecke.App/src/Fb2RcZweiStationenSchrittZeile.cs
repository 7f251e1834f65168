/*
 * Holds four text fields in an immutable record; a "with" expression copies it and changes only
 * the chosen fields.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RcZweiStationenSchrittZeile(
    string Nummer,
    string Rolle,
    string Status,
    string Nachweis);
