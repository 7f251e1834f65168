/*
 * Holds a report draft's notes, optional field-team notes and change time.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestBerichtEntwurf(
    DateTimeOffset GeaendertAm,
    FunkbrueckeFeldtestNotizen Notizen,
    FunkbrueckeFeldteamNotizen Feldteam = null);
