#nullable enable

using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Das Ergebnis liefert eine abhakbare Beta-Checkliste mit Zählern für abhakbereite und blockierende Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufCheckliste(
    string Status,
    bool ChecklisteStartklar,
    int AnzahlPunkte,
    int AbhakbereitePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Leittext,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt> Punkte);
