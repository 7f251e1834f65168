using System;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Uebersicht eines FB2-RX-Pruefberichts.
/// </summary>
/// <param name="ProtokollId">Protokoll-ID.</param>
/// <param name="ErstelltAm">Erstellungszeit des Berichts.</param>
/// <param name="SoftwareVersion">Softwareversion.</param>
/// <param name="Station">Stationsname.</param>
/// <param name="ProfilKurzname">Messprofil.</param>
/// <param name="Gegenstation">Gegenstation.</param>
/// <param name="Testort">Testort.</param>
/// <param name="Frequenz">Frequenz.</param>
/// <param name="Betriebsart">Betriebsart.</param>
/// <param name="FeldserienKennung">Feldserienkennung.</param>
/// <param name="Sequenznummer">Sequenznummer.</param>
/// <param name="Gesamtstatus">Gesamtstatus.</param>
/// <param name="HauptStufe">Hauptstufe.</param>
/// <param name="HauptStatus">Hauptstatus.</param>
/// <param name="AudioAufnahmeId">Audioaufnahme-ID.</param>
/// <param name="AudioAufnahmePfad">Audioaufnahme-Pfad.</param>
/// <param name="BerichtPruefsumme">Berichtspruefsumme.</param>
/// <param name="ProtokollPruefsumme">Protokollpruefsumme.</param>
/// <param name="JsonPfad">JSON-Berichtspfad.</param>
/// <param name="HtmlPfad">HTML-Berichtspfad.</param>
/// <param name="IstGueltig">Gibt an, ob das Protokoll gueltig ist.</param>
public sealed record Fb2RxPruefberichtUebersicht(
    string ProtokollId,
    DateTimeOffset ErstelltAm,
    string SoftwareVersion,
    string Station,
    string ProfilKurzname,
    string Gegenstation,
    string Testort,
    string Frequenz,
    string Betriebsart,
    string FeldserienKennung,
    ushort Sequenznummer,
    string Gesamtstatus,
    string HauptStufe,
    string HauptStatus,
    string AudioAufnahmeId,
    string AudioAufnahmePfad,
    ushort BerichtPruefsumme,
    ushort ProtokollPruefsumme,
    string JsonPfad,
    string HtmlPfad,
    bool IstGueltig);
