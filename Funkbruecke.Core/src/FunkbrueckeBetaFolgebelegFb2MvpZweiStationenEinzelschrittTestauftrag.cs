/*
 * Bundles one test order's data in an immutable positional record: several flags, the station
 * pair, frequency in hertz, profile and mode both as typed values and as strings, identifiers,
 * expected TX and RX frames, point counts and the point list.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Generated equality compares Punkte by list reference, not element by element, and the record
/// neither derives nor checks Pruefpunkte or BlockierendePunkte against Punkte.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpZweiStationenEinzelschrittTestauftrag(
    string Status,
    bool TestauftragBereit,
    bool SendebefehlErzeugt,
    bool AutomatischeSendefreigabe,
    bool ProduktiverFb2TxWeiterGesperrt,
    bool CatPttWirdNichtAusgeloest,
    string EigeneStation,
    string Gegenstation,
    string Stationspaar,
    long FrequenzHz,
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus MvpModus,
    string Profil,
    string Modus,
    string Testkennung,
    string Auftragskennung,
    ushort Sequenznummer,
    string ErwarteterTxRahmen,
    string ErwarteterRxRahmen,
    int BeobachtungsfensterSekunden,
    string Abbruchregel,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Auftragszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt> Punkte);
