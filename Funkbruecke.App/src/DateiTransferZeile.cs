/*
 * Immutable record with string fields plus an integer FortschrittProzent beside the Fortschritt
 * text.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record DateiTransferZeile(
    string DateiId,
    string Dateiname,
    string Richtung,
    string Status,
    string Fortschritt,
    int FortschrittProzent,
    string FehlendeChunks,
    string Meldung);
