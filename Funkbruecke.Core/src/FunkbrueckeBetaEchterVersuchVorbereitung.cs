using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Vorprüfung, ob der erste echte Beta-Versuch gestartet werden darf.
/// </summary>
public sealed record FunkbrueckeBetaEchterVersuchVorbereitung(
    string Status,
    bool VersuchDarfStarten,
    string Freigabe,
    string Kurzfassung,
    string Versuchsanweisung,
    string Funkziel,
    string VorTxRegel,
    string NachversuchSicherung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaEchterVersuchPruefpunkt> Pruefpunkte);
