/*
 * Immutable check result with status texts and a list of field names.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeMehrstationsPlatzhalterPruefung(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<string> Felder)
{
    /// <summary>
    /// A single listed name is enough to make this true; an empty list means not blocked.
    /// </summary>
    public bool Blockiert => Felder.Count > 0;
}
