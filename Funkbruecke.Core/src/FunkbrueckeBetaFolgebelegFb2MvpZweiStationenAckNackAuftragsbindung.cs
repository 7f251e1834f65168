/*
 * Declares an immutable positional record that only carries data: flags, station and frequency
 * fields, a sequence number, two optional timestamps, counters, text lines and a read-only list of
 * points.
 */
using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares every member, but Punkte compares by list reference, so equal-content
/// lists in separate instances make records unequal; both timestamps may be null.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpZweiStationenAckNackAuftragsbindung(
    string Status,
    bool AuftragsbindungBestaetigt,
    bool SteuerrahmenPasstZumAuftrag,
    bool EmpfangInnerhalbBeobachtungsfenster,
    bool RueckmeldungZugeordnet,
    bool AutomatischeAntwortBleibtGesperrt,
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
    string Auftragskennung,
    ushort Sequenznummer,
    string RueckmeldungTyp,
    string ErwarteterTxRahmen,
    string EmpfangenerAckNackRahmen,
    DateTimeOffset? TestTxGesendetAm,
    DateTimeOffset? AckNackEmpfangenAm,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Bindungszeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt> Punkte);
