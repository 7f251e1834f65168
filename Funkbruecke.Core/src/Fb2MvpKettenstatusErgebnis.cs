/*
 * Immutable positional record holding a status string, two flags, two texts and a read-only list
 * of Fb2MvpBetriebsfreigabePunkt entries.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2MvpKettenstatusErgebnis(
    string Ampel,
    bool LokalLauffaehig,
    bool ProduktiverTxBleibtGesperrt,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
{
}
