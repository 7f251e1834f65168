/*
 * Immutable records describe two plans, a start order and an execution plan. Each plan carries a
 * status, step counts, a short summary, a next action and an ordered read-only list of its own
 * step records.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Positional record, so equality compares all eight values and instances change only through the
/// constructor or a with-expression.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegStartschritt(
    int Nummer,
    string Prioritaet,
    string Quelle,
    string Ziel,
    string Art,
    string VorDemStart,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// The send and documentation counts are stored as given and are not computed from the list.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegStartreihenfolge(
    string Status,
    int Sendeschritte,
    int Dokumentationsschritte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegStartschritt> Schritte);

public sealed record FunkbrueckeBetaFolgebelegDurchfuehrungsschritt(
    int Nummer,
    string Status,
    string Art,
    string Ziel,
    string Abhakpunkt,
    string Ergebnisziel,
    string NachversuchVorbereitung,
    string NaechsteAktion);

/// <summary>
/// HatOffeneSchritte is a stored flag passed in by the caller, not derived from the step statuses.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegDurchfuehrungsplan(
    string Status,
    bool HatOffeneSchritte,
    int FunkSchritte,
    int Dokumentationsschritte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegDurchfuehrungsschritt> Schritte);
