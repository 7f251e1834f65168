/*
 * Two immutable positional records: the first bundles input facts (a Fb2Betriebsprofil, flags and
 * two counts), the second holds status texts, flags and a read-only point list.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// AudioPufferSamples and DauerRxTreffer are plain ints, and the record sets no range on them, so
/// zero or negative values are accepted.
/// </summary>
public sealed record Fb2MvpRxNachweisVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    bool AudioEingangGewaehlt,
    bool AudioEingangAktiv,
    int AudioPufferSamples,
    bool DauerRxAktiv,
    int DauerRxTreffer,
    bool ErwarteterRxRahmenVorhanden,
    bool LetzterRxVergleichPasst,
    bool KettenstatusLokalLauffaehig,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool ProduktiverTxBleibtGesperrt)
{
}

/// <summary>
/// ProduktiverTxBleibtGesperrt appears in both records, but nothing here copies or checks it from
/// one to the other.
/// </summary>
public sealed record Fb2MvpRxNachweisErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool BereitFuerRxNachweis,
    bool RxNachweisBestaetigt,
    bool ProduktiverTxBleibtGesperrt,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte)
{
}
