/*
 * Immutable positional records describe one stored JSON and WAV artifact pair per event identifier
 * and the result of re-checking it, with each re-analysis summary carrying its individual check
 * rows.
 */
namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2MvpArtefaktUebersichtEintrag(
    string Ereigniskennung,
    DateTimeOffset ErstelltAm,
    string JsonPfad,
    string WavPfad,
    string MvpModus,
    int SampleAnzahl,
    int AbtastrateHz,
    double DauerSekunden,
    string Status,
    string Kurzfassung,
    ushort JsonPruefsumme,
    ushort WavSamplePruefsumme,
    ushort BilanzPruefsumme);

public sealed record Fb2MvpArtefaktPruefzeile(
    string Pruefpunkt,
    string Erwartet,
    string Gelesen,
    string Bewertung);

/// <summary>
/// Record equality compares Zeilen by list reference, so two summaries holding equal rows in
/// different list instances are not equal.
/// </summary>
public sealed record Fb2MvpArtefaktWiederanalyseBilanz(
    string Ereigniskennung,
    string JsonPfad,
    string WavPfad,
    string Status,
    int Pruefpunkte,
    int Abweichungen,
    ushort BilanzPruefsumme,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<Fb2MvpArtefaktPruefzeile> Zeilen);
