/*
 * Immutable record of five strings: Rolle, Nachbar, Modus, Linklage and Begruendung.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2MeshModusentscheidungZeile(
    string Rolle,
    string Nachbar,
    string Modus,
    string Linklage,
    string Begruendung);
