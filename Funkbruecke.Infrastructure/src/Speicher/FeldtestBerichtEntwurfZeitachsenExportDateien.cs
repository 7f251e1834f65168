/*
 * Pairs the JSON and HTML file paths from a draft-history export.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestBerichtEntwurfZeitachsenExportDateien(
    string JsonPfad,
    string HtmlPfad);
