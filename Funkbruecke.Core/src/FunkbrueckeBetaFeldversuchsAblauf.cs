using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Read-only Ablauf fuer den lokalen Beta-Feldversuch.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchsAblauf(
    string Status,
    bool ErgebnisuebernahmeFreigegeben,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchsAblaufSchritt> Schritte,
    string TechnikVorstartProbelauf = "");
