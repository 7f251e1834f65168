/*
 * Immutable record summarising a set of check points with counts, status texts and a readiness
 * flag.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The three counts are stored as passed in; nothing here derives them from Punkte or checks that
/// they match it.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich(
    string Status,
    bool NachweisAbgabebereit,
    int AnzahlPunkte,
    int WarnendePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Abgabehinweis,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufNachweisabgleichPruefpunkt> Punkte);
