/*
 * Holds one archived field-test entry with its change time, source, status, summary and notes.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestArchivEintrag(
    DateTimeOffset GeaendertAm,
    string Quelle,
    string Status,
    string Kurzfassung,
    FunkbrueckeFeldtestNotizen Notizen,
    FunkbrueckeFeldteamNotizen Feldteam = null);
