/*
 * Immutable record for one numbered point, holding its target field, status, source, texts and a
 * critical flag.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrungspunkt(
    int Nummer,
    string ZielFeld,
    string Status,
    string Quelle,
    string Zielwert,
    string Pruefregel,
    string Uebernahmetext,
    string NaechsteAktion,
    bool Kritisch);
