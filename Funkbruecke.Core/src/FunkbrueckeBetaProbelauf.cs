using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Read-only Generalprobe-Plan mit Status, Kurzfassung und Schritten.
/// </summary>
public sealed record FunkbrueckeBetaProbelauf(
    string Status,
    bool GeneralprobeBereit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaProbelaufSchritt> Schritte);

/// <summary>
/// Ein nachvollziehbarer Generalproben-Schritt.
/// </summary>
public sealed record FunkbrueckeBetaProbelaufSchritt(
    int Nummer,
    string Phase,
    string Rolle,
    string Aktion,
    string Erwartung,
    string Status,
    string NaechsteAktion);
