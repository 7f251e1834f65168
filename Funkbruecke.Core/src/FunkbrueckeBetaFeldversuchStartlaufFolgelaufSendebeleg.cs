/*
 * Declares immutable records for one numbered, possibly blocking evidence point and for a summary
 * that carries a list of them.
 */
using System;
using System.Collections.Generic;


namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebelegpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Belegregel,
    string Pflichtnachweis,
    string NaechsteAktion,
    bool Blockierend);

/// <summary>
/// AnzahlPunkte and BlockierendePunkte are stored values rather than derived from Punkte, so
/// whoever creates the record must keep them consistent.
/// </summary>
public sealed record FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg(
    DateTimeOffset ErstelltAm,
    string Status,
    bool BelegBereit,
    int AnzahlPunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Belegzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebelegpunkt> Punkte);
