/*
 * Immutable record of four strings that are compared by value, not by reference.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2DirektFeldtestZeile(
    string Zeit,
    string Schritt,
    string Status,
    string Detail);
