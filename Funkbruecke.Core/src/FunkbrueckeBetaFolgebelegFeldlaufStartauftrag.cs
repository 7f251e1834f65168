/*
 * One immutable positional record holds a Startauftrag: readiness flags, counts, a start command
 * and the list of steps.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Schritte is not tied to SchritteListe.Count here.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufStartauftrag(
    string Status,
    bool StartauftragBereit,
    bool DarfSendenNachHorchfenster,
    bool ErwartetNeueFunknachweise,
    int Schritte,
    int BlockierendeSchritte,
    string ZielMehrstationsfall,
    string Startbefehl,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt> SchritteListe);
