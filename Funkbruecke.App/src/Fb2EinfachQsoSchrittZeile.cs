/*
 * Holds four text fields in an immutable record, where equality compares every field by value.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2EinfachQsoSchrittZeile(
    string Nummer,
    string Titel,
    string Status,
    string Hinweis);
