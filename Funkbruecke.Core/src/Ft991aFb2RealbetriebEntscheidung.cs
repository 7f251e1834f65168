/*
 * Immutable positional record holding three permission flags, three status texts and a list of
 * points, with no logic of its own.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern
{
    public sealed record Ft991aFb2RealbetriebEntscheidung(
        bool DarfTrockenPruefen,
        bool DarfLokalesAudioAusgeben,
        bool DarfEchteCatPttSenden,
        string Status,
        string Detail,
        string NaechsteAktion,
        IReadOnlyList<Ft991aFb2RealbetriebPunkt> Punkte);
}
