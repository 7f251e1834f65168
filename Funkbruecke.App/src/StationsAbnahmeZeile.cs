/*
 * Holds four text fields in an immutable record, which, unlike the other rows, has no Nummer
 * field.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record StationsAbnahmeZeile(
    string Bereich,
    string Status,
    string Wert,
    string Bewertung);
