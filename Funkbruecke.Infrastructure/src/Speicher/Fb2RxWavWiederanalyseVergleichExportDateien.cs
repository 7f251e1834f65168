namespace Funkbruecke.Infrastructure.Speicher
{
    /// <summary>
    /// Beschreibt die nach einem erfolgreichen Export erzeugten Belegdateien.
    /// </summary>
    public sealed record Fb2RxWavWiederanalyseVergleichExportDateien(
        string CsvPfad,
        string HtmlPfad,
        string? EntscheidungCsvPfad = null,
        string? EntscheidungHtmlPfad = null);
}
