/*
 * Groups a list of archive entries with a filter and sort text.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestArchivUebersicht(
    string Filter,
    string Sortierung,
    IReadOnlyList<FeldtestArchivEintrag> Eintraege);
