/*
 * Immutable record of five strings; with-expressions create changed copies and leave the original
 * unchanged.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2LiveEreignisZeile(
    string Zeit,
    string Quelle,
    string Status,
    string Detail,
    string Modus);
