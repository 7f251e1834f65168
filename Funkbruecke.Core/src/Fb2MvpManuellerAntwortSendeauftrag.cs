using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eingaben fuer die rein pruefende Sendeauftrag-Vorbereitung aus einer manuell vorgemerkten Antwort.
/// </summary>
/// <param name="Betriebsprofil">
/// Betriebsprofil der aktiven Konfiguration.
/// </param>
/// <param name="Vormerkung">
/// Pruefbare manuelle Antwortvormerkung aus FB 2.
/// </param>
/// <param name="AntwortRahmen">
/// Registrierter FB2-MVP-Rahmen fuer die konkrete Antwort.
/// </param>
/// <param name="BedienfreigabeAktiv">
/// Gibt an, ob die konkrete Sendebedienung fuer genau diesen Vorgang aktiv ist.
/// </param>
/// <param name="KanalpruefungAktiv">
/// Gibt an, ob die Kanalpruefung fuer diese konkrete Antwort freigegeben ist.
/// </param>
/// <param name="Fb1HorchfensterAktiv">
/// Gibt an, ob das FB-1-Horchfenster fuer diese konkrete Antwort freigegeben ist.
/// </param>
/// <param name="KanalAktuellFrei">
/// Gibt an, ob die aktuelle Horchfensterpruefung den Kanal als frei eingestuft hat.
/// </param>
/// <param name="PttAktiv">
/// Gibt an, ob die konkrete PTT-Steuerung fuer diese Antwort bereits aktiv ist.
/// </param>
/// <param name="CatVerbunden">
/// Gibt an, ob die CAT-Strecke fuer diese Antwort bereits verbunden ist.
/// </param>
/// <param name="EchteCatPttFreigegeben">
/// Gibt an, ob die kombinierte echte CAT/PTT-Freigabe fuer genau diesen Vorgang gilt.
/// </param>
/// <param name="SendemotorLaeuft">
/// Gibt an, ob der Sendemotor bereits aktiv ist.
/// </param>
/// <param name="ProduktiverTxBleibtGesperrt">
/// Bleibt dieser Wert <see langword="true" />, darf kein produktiver Sendepfad
/// freigegeben werden.
/// </param>
/// <param name="EigeneStation">
/// Eigene Station des Sendeauftrags.
/// </param>
/// <param name="Gegenstation">
/// Gegenstation der beantworteten manuellen FB-2-Anfrage.
/// </param>
public sealed record Fb2MvpManuellerAntwortSendeauftragVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2MvpManuelleAntwortErgebnis Vormerkung,
    Fb2Rahmen AntwortRahmen,
    bool BedienfreigabeAktiv,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool KanalAktuellFrei,
    bool PttAktiv,
    bool CatVerbunden,
    bool EchteCatPttFreigegeben,
    bool SendemotorLaeuft,
    bool ProduktiverTxBleibtGesperrt,
    string EigeneStation,
    string Gegenstation);

/// <summary>
/// Pruefendes Ergebnis der manuellen FB-2-Antwort-/Sendeauftrag-Vorbereitung.
/// </summary>
/// <param name="Status">
/// Fachlicher Status des pruefenden Sendeauftrags.
/// </param>
/// <param name="Kurzfassung">
/// Kurze Einordnung des Ergebnisses.
/// </param>
/// <param name="NaechsteAktion">
/// Knappe naechste sinnvolle Handlung.
/// </param>
/// <param name="SendeauftragPruefbar">
/// Gibt an, ob der registrierte Antwortrahmen trotz Sperre als pruefbarer
/// Sendeauftrag vorbereitet und dokumentiert werden kann.
/// </param>
/// <param name="DarfSenden">
/// Gibt an, ob der produktive Sendepfad freigegeben ist.
/// </param>
/// <param name="EchteCatPttBereit">
/// Gibt an, ob die echten Schritte CAT-Connect und PTT-Umschaltung
/// technisch bereits verfuegbar waeren.
/// </param>
/// <param name="AntwortArt">
/// Gemeldete Art der geprueften manuellen Antwort.
/// </param>
/// <param name="Sequenznummer">
/// Sequenznummer der geprueften manuellen Antwort.
/// </param>
/// <param name="RahmenText">
/// Reiner registrierter FB2-MVP-Rahmentext zum spaeteren manuellen Senden.
/// </param>
/// <param name="Punkte">
/// Ausgefuehrte Pruefpunkte in technischer Reihenfolge.
/// </param>
public sealed record Fb2MvpManuellerAntwortSendeauftragErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool SendeauftragPruefbar,
    bool DarfSenden,
    bool EchteCatPttBereit,
    Fb2MvpRueckmeldungArt? AntwortArt,
    ushort? Sequenznummer,
    string RahmenText,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
