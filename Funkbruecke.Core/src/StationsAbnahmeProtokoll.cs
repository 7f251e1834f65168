using System;
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern
{
    /// <summary>Protokolldatensatz einer Stationsabnahme.</summary>
    public sealed record StationsAbnahmeProtokoll(
        string ProtokollId,
        DateTimeOffset ErstelltAm,
        string SoftwareVersion,
        string Station,
        string Gegenstation,
        string Geraet,
        string CatPort,
        int Baudrate,
        string Frequenz,
        string Betriebsart,
        ushort? ProbelaufSequenz,
        string PttModus,
        string AudioEingang,
        string AudioAusgang,
        int ModemBaudrate,
        double MarkFrequenzHz,
        double SpaceFrequenzHz,
        StationsAbnahmeStatus Gesamtstatus,
        string Meldung,
        StationsAbnahmeMesswerte Messwerte,
        IReadOnlyList<StationsAbnahmeEintrag> AbnahmeEintraege,
        IReadOnlyList<BetriebsProbelaufProtokollSchritt> ProbelaufSchritte);

    /// <summary>
    /// Messwerte fuer das Sichtprotokoll.
    /// </summary>
    public sealed record StationsAbnahmeMesswerte(
        bool CatVerbunden,
        bool EchtePttFreigegeben,
        bool SendesicherheitOk,
        bool AudioAusgangVorhanden,
        bool AudioEingangVorhanden,
        int SendeleistungWatt,
        int MaximaleProfilLeistungWatt,
        double? Swr,
        int? Smeter,
        int AudioPegelProzent,
        int? RxQualitaetProzent);
}
