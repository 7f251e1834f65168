/*
 * Declares two immutable records: results for each step are collected in a read-only list inside
 * the overall result.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Both frame fields are nullable, so a step can be recorded even when it has no frame.
/// </summary>
public sealed record Fb2MeshAudioHopErgebnis(
    int Nummer,
    string VonStation,
    string AnStation,
    Fb2UebertragungsModus Modus,
    double DauerSekunden,
    bool Erfolgreich,
    string Status,
    string Detail,
    Fb2Rahmen? GesendeterRahmen,
    Fb2Rahmen? EmpfangenerRahmen,
    Fb2AudioSuchErgebnis Suche);

public sealed record Fb2MeshAudioRundlaufErgebnis(
    bool Erfolgreich,
    string Status,
    string Detail,
    IReadOnlyList<Fb2MeshAudioHopErgebnis> Hops,
    Fb2MeshEmpfangsBewertung UrsprungEmpfang);
