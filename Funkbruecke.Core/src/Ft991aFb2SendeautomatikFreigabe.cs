/*
 * Immutable result records: a send decision with status text and next action, carrying the
 * checklist entries that support it.
 */
namespace Funkbruecke.Core.Kern;

using System.Collections.Generic;

public sealed record Ft991aFb2SendeautomatikFreigabe(
    bool DarfSenden,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<Ft991aFb2SendeautomatikPunkt> Punkte);

/// <summary>
/// This has the same fields as the other checklist entry record, but it is a separate type, so the
/// two can't be used in place of each other.
/// </summary>
public sealed record Ft991aFb2SendeautomatikPunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string NaechsteAktion);
