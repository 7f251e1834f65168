/*
 * Declares immutable positional records with only text fields, apart from a step number and an
 * entry list; because they are records, instances compare by value.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaKurzstartSchritt(
    int Nummer,
    string Rolle,
    string Aufgabe,
    string ErwarteterNachweis,
    string Status,
    string NaechsteAktion);

public sealed record FunkbrueckeBetaNachweisPaketEintrag(
    string Name,
    string Status,
    string Quelle,
    string MussEnthalten,
    string NaechsteAktion);

/// <summary>
/// Status, summary and next action sit at package level, beside the read-only Eintraege list.
/// </summary>
public sealed record FunkbrueckeBetaNachweisPaket(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaNachweisPaketEintrag> Eintraege);
