/*
 * Immutable positional records carry check results as plain strings. Two summary records each pair
 * a status, a boolean readiness flag, a short summary and a next action with a read-only list of
 * item records, while the last item record stands alone.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaReleasecheckPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtVorV090,
    string NaechsteAktion);

/// <summary>
/// Record equality compares the Pruefpunkte list by reference, not by its items, and nothing here
/// derives BetaStartBereit from those items.
/// </summary>
public sealed record FunkbrueckeBetaReleasecheck(
    string Status,
    bool BetaStartBereit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaReleasecheckPruefpunkt> Pruefpunkte);

public sealed record FunkbrueckeBetaFeldteamCheckpunkt(
    string Bereich,
    string Rolle,
    string Bestaetigung,
    string Funknachweis,
    string Status,
    string OffeneAufgabe);

public sealed record FunkbrueckeBetaFeldteamCheckliste(
    string Status,
    bool FeldteamStartklar,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldteamCheckpunkt> Checkpunkte);

public sealed record FunkbrueckeBetaSperrenAufloesungEintrag(
    string Bereich,
    string AktuellerStatus,
    string FunkspurBezug,
    string Automatikstatus,
    string Wirkung,
    string NaechsteAktion);
