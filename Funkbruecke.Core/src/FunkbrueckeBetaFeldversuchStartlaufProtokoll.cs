#nullable enable

using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Das Ergebnis bündelt das Startlauf-Protokoll mit Station, Gegenstation, Freigabe und abhakbaren Punkten.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufProtokoll(
    DateTimeOffset ErstelltAm,
    string TestleiterRufzeichen,
    string Station,
    string Gegenstation,
    string Status,
    string Freigabe,
    bool ProtokollBereit,
    int AbhakbereitePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    string Protokollzeile,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufChecklistenpunkt> Punkte);
