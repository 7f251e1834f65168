/*
 * Immutable record holding a creation timestamp, status texts, a readiness flag and a list of
 * check points.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The generated equality compares Punkte by list reference, not by its elements.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag(
    DateTimeOffset ErstelltAm,
    string Status,
    bool AuftragAbgabebereit,
    string Freigabe,
    string Kurzfassung,
    string Abgabeziel,
    string Vorlesezeile,
    string Ablagehinweis,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufNachweisabgleichPruefpunkt> Punkte);
