/*
 * Declares three immutable positional records with value equality and no logic of their own. The
 * first and last share one summary shape: a status, an active-step flag, three counts, a short
 * text, a next action and a list of points. The last one's points use the record declared between
 * them.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record class FunkbrueckeBetaFolgebelegFb2Messvorbereitung(
    string Status,
    bool HatAktivenSchritt,
    int Messpunkte,
    int OffeneMesspunkte,
    int BlockierendeRuecklaufpunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2Messpunkt> Punkte);

/// <summary>
/// Nothing here checks that Nummer is unique or within any range.
/// </summary>
public sealed record class FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt(
    int Nummer,
    string Phase,
    string Messstatus,
    string Messziel,
    string Laborbefund,
    string NutzbarerNachweis,
    string Risiko,
    string NaechsteAktion);

public sealed record class FunkbrueckeBetaFolgebelegFb2Messruecklauf(
    string Status,
    bool HatAktivenSchritt,
    int VerwertbareMesspunkte,
    int OffeneMesspunkte,
    int BlockierteMesspunkte,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt> Punkte);
