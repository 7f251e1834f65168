/*
 * Defines an immutable positional record that groups readiness flags, station names, frequency,
 * profile and mode values, counts, text lines and a read-only list of test points into one value.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// As a sealed record it compares by value, except that Punkte is compared by list reference rather
/// than by its elements. Pruefpunkte and BlockierendePunkte are stored as given and are not derived
/// from Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestvorbereitung(
    string Status,
    bool TestvorbereitungBereit,
    bool FrequenzFreiGeprueft,
    bool Fb1HorchfensterAktiv,
    bool KeinGueltigerFb1Rahmen,
    bool EigeneStationRxBereit,
    bool GegenstationRxBestaetigt,
    bool GegenstationBestaetigt,
    bool TestleitungBestaetigt,
    bool AbbruchregelBestaetigt,
    bool AutomatischeSendefreigabe,
    bool ProduktiverFb2TxWeiterGesperrt,
    string EigeneStation,
    string Gegenstation,
    string Stationspaar,
    long FrequenzHz,
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus MvpModus,
    string Profil,
    string Modus,
    string Testkennung,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Testzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt> Punkte);
