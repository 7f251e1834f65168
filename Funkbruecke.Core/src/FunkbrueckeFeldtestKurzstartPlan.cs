/*
 * Immutable positional records hold a field-test quick-start plan, the conditions it is judged
 * against, the judgement of each step and multi-station test cases; none holds logic.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Schritte by reference, so two plans with equal steps in different lists
/// are not equal.
/// </summary>
public sealed record FunkbrueckeFeldtestKurzstartPlan(
    string Titel,
    string Kurzstatus,
    string Sicherheitsregel,
    IReadOnlyList<FunkbrueckeFeldtestKurzstartSchritt> Schritte);

/// <summary>
/// Flags, counters and one start status in a single snapshot; no counter is range-checked here.
/// </summary>
public sealed record FunkbrueckeFeldtestKurzstartLage(
    bool StationsdatenAbgeglichen,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool AudioeingangPruefbar,
    bool FremderFb1RahmenBlockiert,
    FeldtestKurzstartStatus BetriebsstartStatus,
    int BestaetigteFb1Acks,
    int FrischeMeshNachbarn,
    bool ZielrouteBereit,
    int ZugestellteMeshPakete,
    int ZugestellteMeshDateien,
    bool NackOderResumeGeprueft,
    bool AuswertungGesichert);

public sealed record FunkbrueckeFeldtestKurzstartBewertung(
    FunkbrueckeFeldtestKurzstartSchritt Schritt,
    FeldtestKurzstartStatus Status,
    string Hinweis,
    string NaechsteAktion);

public sealed record FunkbrueckeMehrstationsFeldtestfall(
    int Nummer,
    string Name,
    string Stationen,
    string Ablauf,
    string Erfolgskriterium,
    string Nachweis,
    string Fehlerfall);
