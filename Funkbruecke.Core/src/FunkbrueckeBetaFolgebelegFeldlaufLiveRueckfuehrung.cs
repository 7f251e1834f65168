/*
 * Declares two immutable positional records that only carry data; the larger one bundles status
 * flags, point counts, a case number that may be null, text fields, a draft result and a read-only
 * list of points.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Each entry pairs a previous and a new value with a check rule and a blocking flag.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahmefeld(
    int Nummer,
    string ZielFeld,
    string Status,
    string BisherigerWert,
    string NeuerWert,
    string Pruefregel,
    string NaechsteAktion,
    bool Blockierend);

public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung(
    string Status,
    bool RueckfuehrungBereit,
    bool ErgebnisSpeicherbar,
    int AnzahlPunkte,
    int OffenePunkte,
    int KritischePunkte,
    int? MehrstationsFallNummer,
    string ZielMehrstationsfall,
    string PaketId,
    string Beobachtung,
    string Nachweis,
    string Abweichung,
    bool ErfolgBestaetigt,
    string Kurzfassung,
    string NaechsteAktion,
    FunkbrueckeMehrstationsFeldtestErgebnis ErgebnisEntwurf,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrungspunkt> Punkte);
