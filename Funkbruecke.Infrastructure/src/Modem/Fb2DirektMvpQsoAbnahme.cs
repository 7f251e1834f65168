using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// First A-B MVP proof: the two-station acceptance, the audio real path and the TX/RX state
/// machine, summed up in its own check points.
/// </summary>
public sealed record Fb2DirektMvpQsoAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektZweiStationenPraxisAbnahme ZweiStationen,
    Fb2AudioRealpfadAbnahme AudioRealpfad,
    Fb2TxRxZustandsmaschinenAbnahme Zustandsmaschine,
    IReadOnlyList<Fb2DirektMvpQsoPunkt> Punkte);
