/*
 * Two positional records hold the input conditions and the outcome of a single test transmission
 * check, with no logic of their own.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beside the readiness flags, it carries a text proof for the start role check and payload, sample
/// and duration figures that are not range-checked here.
/// </summary>
public sealed record Fb2MvpTestTxVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus Modus,
    bool ModemImplementiert,
    bool LokaleKetteBereit,
    bool AudioAusgangGewaehlt,
    bool AudioEingangAktiv,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool StartRollencheckBereit,
    string StartRollencheckNachweis,
    bool BedienfreigabeAktiv,
    bool PttAktiv,
    bool CatVerbunden,
    bool EchteCatPttFreigegeben,
    bool SendemotorLaeuft,
    bool TestaudioFreigegeben,
    int NutzdatenBytes,
    int SampleAnzahl,
    double DauerSekunden);

/// <summary>
/// Besides status texts and three decision flags, it exposes the individual release items as a
/// read-only list.
/// </summary>
public sealed record Fb2MvpTestTxErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool DarfEinzelschussStarten,
    bool EchteCatPttWirdVerwendet,
    bool KeineAutomatik,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
