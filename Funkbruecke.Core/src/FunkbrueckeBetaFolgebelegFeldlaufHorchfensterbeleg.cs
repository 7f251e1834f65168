/*
 * Immutable positional records hold a Horchfensterbeleg result: flags, counts and texts, plus a
 * Punkte list of numbered per-area findings.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Befund,
    string Pflicht,
    string NaechsteAktion);

/// <summary>
/// Pruefpunkte and BlockierendePunkte are set by the caller and are not derived from Punkte here.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbeleg(
    string Status,
    bool HorchfensterFrei,
    bool SendenJetztErlaubt,
    bool BelegErforderlich,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kanallage,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufHorchfensterbelegPunkt> Punkte);
