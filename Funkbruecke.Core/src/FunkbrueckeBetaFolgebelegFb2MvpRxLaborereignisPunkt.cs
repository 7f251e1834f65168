/*
 * Immutable value record for one numbered check item, with its status, evidence and next step kept
 * as strings.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2MvpRxLaborereignisPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
