/*
 * Flat, immutable record of a single FB1 archive entry, with its metadata, addressing, status,
 * payload and raw frame text.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb1ArchivEintrag(
    string Id,
    DateTimeOffset Zeitpunkt,
    string Richtung,
    string Typ,
    string Prioritaet,
    ushort Sequenznummer,
    string Absender,
    string Empfaenger,
    string Status,
    string Nutzlast,
    string RahmenText,
    string Frequenz,
    string Betriebsart);
