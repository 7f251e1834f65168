/*
 * Immutable positional record of twelve preformatted strings forming one row; as a record, rows
 * with equal strings compare equal.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxWavPruefberichtHistorieZeile(
    string Zeit,
    string Protokoll,
    string Profil,
    string Audio,
    string Feldserie,
    string Felddaten,
    string Pruefbericht,
    string Prioritaet,
    string Auffaelligkeit,
    string BilanzCrc,
    string Status,
    string NaechsteAktion);
