/*
 * Holds one step in a draft's history with its change time, summary, notes and optional field-team
 * notes.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestBerichtEntwurfZeitachsenEintrag(
    DateTimeOffset GeaendertAm,
    string Kurzfassung,
    FunkbrueckeFeldtestNotizen Notizen,
    FunkbrueckeFeldteamNotizen Feldteam = null);
