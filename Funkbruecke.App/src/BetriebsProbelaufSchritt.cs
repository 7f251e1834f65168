/*
 * Holds the four text fields of one step as an immutable record that compares by value.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record BetriebsProbelaufSchritt(
    string Nummer,
    string Name,
    string Status,
    string Ergebnis);
