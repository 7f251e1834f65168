/*
 * Holds six text fields in an immutable record, so two rows with equal values compare as equal.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RcCheckpunktZeile(
    string Nummer,
    string Bereich,
    string Status,
    string Bedienbereich,
    string Kurzhandlung,
    string Hinweis);
