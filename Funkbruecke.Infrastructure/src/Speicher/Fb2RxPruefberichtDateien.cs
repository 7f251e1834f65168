namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Holds the JSON and HTML paths of one saved FB2 RX check report.
/// </summary>
public sealed record Fb2RxPruefberichtDateien(string JsonPfad, string HtmlPfad);
