/*
 * Record holding the CSV and HTML paths of one export.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record FeldtestExportDateien(string CsvPfad, string HtmlPfad);
