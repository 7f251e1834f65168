/*
 * Defines two immutable positional records: a numbered point carrying text fields, and a summary
 * that pairs a status, counts and text with a read-only list of those points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt(
    int Nummer,
    string Phase,
    string Rueckwirkungsstatus,
    string Ruecklaufstatus,
    string FolgebelegZiel,
    string Entscheidung,
    string Belegregel,
    string NaechsteAktion);

/// <summary>
/// The generated record equality compares Punkte by list reference, not element by element.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegNachversuchRuecklauf(
    string Status,
    bool HatAktivenSchritt,
    int ErledigtePunkte,
    int WiederOffenePunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt> Punkte);
