namespace Funkbruecke.Core.Kern;

/// <summary>
/// Vorbereitung für einen FB2-Befund auf Papier.
/// Dieser Datensatz erzeugt keinen bestätigten Nachweis und keinen technischen
/// Funkbefund. Er beschreibt nur, welcher bereits bekannte Paketbezug zu einem
/// maschinellen Vorschlag passt.
/// </summary>
public sealed record Fb2FeldnachweisVorschlag(
    bool IstTechnischPassend,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2Feldnachweis Nachweis);
