using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Folgebeleg zur FB2-MVP-Zwei-Stationen-Nachweiskette v1.
/// Beschreibt, <i>ob</i> genau ein protokollierter Test-TX mit Sequenznummer
/// gestartet werden darf, samt Prüfpunkten und Zustand von CAT/PTT und Sendepfad.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpZweiStationenHarteTestTxFreigabe(
    string Status,
    bool HartFreigegeben,
    bool DarfGenauEinenTestTxStarten,
    bool TestauftragBereit,
    bool GegenstationBestaetigt,
    bool TestleitungBestaetigt,
    bool AbbruchregelBestaetigt,
    bool RxBereit,
    bool LokaleKetteBereit,
    bool AudioAusgangGewaehlt,
    bool KanalpruefungAktiv,
    bool FrequenzFreiGeprueft,
    bool Fb1HorchfensterAktiv,
    bool KeinGueltigerFb1Rahmen,
    bool CatPttBereit,
    bool PttAktiv,
    bool SendepfadLaeuft,
    bool TestaudioFreigegeben,
    bool AutomatischeSendefreigabe,
    bool AutomatischeWiederholung,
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
    string ErwarteterTxRahmen,
    int Pruefpunkte,
    int BlockierendePunkte,
    string Kurzfassung,
    string Freigabezeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFb2MvpZweiStationenTestpunkt> Punkte);
