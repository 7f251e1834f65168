namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Liest einen agent-eigenen Abnahme-Blocker aus einer vorhandenen
/// `quality:mvp`-Protokolldatei. Der Datensatz ist rein lesend und
/// beschreibt Grundlauf-Ampel, fehlende SSH-Referenz oder Storage-/Marker-
/// Abnahme ohne neue Messung, ohne Auftragsausfuehrung und ohne Produkt-
/// freigabe auszuloesen.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollPruefpunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Bewertung,
    string NaechsteAktion,
    bool Blockierend);
