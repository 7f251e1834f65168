/*
 * Immutable result of a capture measurement run: status text, run and lock flags, sample
 * statistics, a 16-bit checksum and the individual check points.
 */
namespace Funkbruecke.Core.Kern;

using System.Collections.Generic;

/// <summary>
/// Pruefpunkte and BlockierendePunkte are stored counts that nothing here checks against Punkte,
/// and record equality compares Punkte by reference.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslauf(
    string Status,
    bool MesslaufBereit,
    bool MesslaufGestartet,
    bool MesslaufGestoppt,
    bool AudioEingangAktiv,
    bool EchteSamplesErfasst,
    bool PttGesperrt,
    bool HfAusgangGesperrt,
    bool ProduktiverFb2TxWeiterGesperrt,
    string MesslaufKennung,
    string AudioEingang,
    int SampleAnzahl,
    double DauerSekunden,
    ushort MesslaufPruefsumme,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Messlaufzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpCaptureMesslaufpunkt> Punkte);
