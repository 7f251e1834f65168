/*
 * Immutable record: protocol id, JSON and HTML paths, two 16-bit checksums.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2MvpQsoProtokollDateien(
    string ProtokollId,
    string JsonPfad,
    string HtmlPfad,
    ushort ProtokollPruefsumme,
    ushort JsonPruefsumme);
