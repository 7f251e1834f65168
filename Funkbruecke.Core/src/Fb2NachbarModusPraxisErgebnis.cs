/*
 * Immutable record of one practice result: a release flag, the negotiation decision, the probe and
 * answer as both text and frames, each station's view of the other, the payload mode, checkpoints
 * and summary texts.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2NachbarModusPraxisErgebnis(
    bool IstFreigegeben,
    Fb2NachbarModusAushandlungsEntscheidung Entscheidung,
    string ProbeText,
    string AntwortText,
    Fb2Rahmen ProbeRahmen,
    Fb2Rahmen AntwortRahmen,
    Fb2NachbarModusStand NachbarSiehtEigeneStation,
    Fb2NachbarModusStand EigeneStationSiehtNachbar,
    Fb2UebertragungsModus NutzpaketModus,
    IReadOnlyList<Fb2NachbarModusPraxisPunkt> Punkte,
    string Status,
    string Detail,
    string NaechsteAktion);
