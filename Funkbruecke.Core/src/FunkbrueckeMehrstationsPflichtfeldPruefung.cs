/*
 * Immutable check result holding status texts, the counts Erfuellt of Gesamt and the entries; the
 * counts are stored as given and are not computed from Felder.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsPflichtfeldPruefung(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    int Erfuellt,
    int Gesamt,
    IReadOnlyList<FunkbrueckeMehrstationsPflichtfeldEintrag> Felder);
