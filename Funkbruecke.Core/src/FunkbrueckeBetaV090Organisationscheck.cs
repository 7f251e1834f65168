/*
 * Immutable records that hold result data and no logic. The check and the start kit each pair a
 * status, a readiness flag, a summary and a next action with a read-only list of item records of
 * matching shape.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaV090OrganisationsPruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string PflichtFuerV090,
    string NaechsteAktion);

/// <summary>
/// Nothing here keeps V090Bereit consistent with Status or with the items' states.
/// </summary>
public sealed record FunkbrueckeBetaV090Organisationscheck(
    string Status,
    bool V090Bereit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaV090OrganisationsPruefpunkt> Pruefpunkte);

public sealed record FunkbrueckeBetaStartmappenEintrag(
    string Bereich,
    string Status,
    string Inhalt,
    string Pflicht,
    string NaechsteAktion);

public sealed record FunkbrueckeBetaStartmappe(
    string Status,
    bool StartmappeBereit,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaStartmappenEintrag> Eintraege);

/// <summary>
/// Unlike the two records above, this one has no item list and no boolean flag.
/// </summary>
public sealed record FunkbrueckeBetaStartstatus(
    string Status,
    string Freigabe,
    string Kurzfassung,
    string Hauptgruende,
    string NaechsteAktion);
