/*
 * Pairs the JSON and HTML file paths from an archive export.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestArchivExportDateien(
    string JsonPfad,
    string HtmlPfad);
