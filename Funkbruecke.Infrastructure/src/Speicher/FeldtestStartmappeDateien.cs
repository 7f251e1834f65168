/*
 * Holds two file paths, one Markdown and one HTML, as a single value.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestStartmappeDateien(
    string MarkdownPfad,
    string HtmlPfad);
