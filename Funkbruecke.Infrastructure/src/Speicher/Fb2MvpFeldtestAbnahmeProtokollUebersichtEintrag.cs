namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Beschreibt einen ausschliesslich lesbaren FB-21 Abnahmeprotokoll-Vorspann.
/// Der Datensatz bestaetigt nur bereits erzeugte `quality:mvp`-Nachweise und
/// enthaelt absichtlich keinen Produktfreigabezustand: kein SSH-Grundlauf, kein
/// sudo-Freigabelauf, keine Graphviz-Diagnose und keine Auftrags-Akzeptanz.
/// </summary>
public sealed record Fb2MvpFeldtestAbnahmeProtokollUebersichtEintrag(
    string ProtokollId,
    DateTimeOffset ErstelltAm,
    string JsonPfad,
    string HtmlPfad,
    string Stationspaar,
    string FrequenzText,
    string ModusName,
    string Auftragskennung,
    ushort Sequenznummer,
    string Status,
    string Ampel,
    bool AbnahmeBereit,
    string QsoProtokollId,
    ushort QsoProtokollPruefsumme,
    ushort ProtokollPruefsumme);
