/*
 * Immutable positional records that hold a start decision for an MVP test: flags, counts and
 * texts, plus a read-only list of numbered check items, and a separate item type for audio/PTT
 * checks.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are stored apart from Punkte, and nothing here keeps them
/// consistent with the list.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung(
    string Status,
    bool MvpTestVorbereitet,
    bool ProduktiverFb2TxWeiterGesperrt,
    string Profil,
    string MvpModus,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Entscheidungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt> Punkte);

public sealed record FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);

/// <summary>
/// Same fields as the record above, but a distinct type, so instances with equal values still
/// compare unequal across the two.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Freigabe,
    string NaechsteAktion);
