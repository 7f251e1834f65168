/*
 * Immutable record with an integer Reihenfolge followed by seven string fields, compared by value.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record SendeTrockenlaufZeile(
    int Reihenfolge,
    string Typ,
    string Ziel,
    string Klasse,
    string Rang,
    string Entscheidung,
    string Kanalregel,
    string NaechsteAktion);
