namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Beschreibt die metadatenlosen Artefakte eines bereits geprueften FB-21-
/// Abnahmeprotokolls. Die Datei dient nur der Sichtbarkeit bereits vorhandener
/// `quality:mvp`-Nachweise, nicht der erneuten Messung oder Produktfreigabe.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollDateien(
    string ProtokollId,
    string JsonPfad,
    string HtmlPfad,
    ushort ProtokollPruefsumme,
    ushort JsonPruefsumme);
