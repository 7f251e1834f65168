/*
 * Records for a versioned snapshot of files waiting to be sent, each entry holding its id, name,
 * save time and chunk payloads.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record DateiSendePufferEintrag(
    string DateiId,
    string Dateiname,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<DateiChunkNutzlast> Chunks);

public sealed record DateiSendePufferDaten(
    int SchemaVersion,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<DateiSendePufferEintrag> Eintraege);
