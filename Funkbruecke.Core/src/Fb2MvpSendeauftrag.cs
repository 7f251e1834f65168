using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Voraussetzungen der MVP-Testscheibe 2 für eine getrennte Senderprüfung.
/// </summary>
public sealed record Fb2MvpSendeauftragVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus Modus,
    bool ModemImplementiert,
    bool AudioAusgangGewaehlt,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool TestaudioFreigegeben,
    int NutzdatenBytes,
    int SampleAnzahl,
    double DauerSekunden);

/// <summary>
/// Ergebnis der Plausibilitätsprüfung eines Testauftrags.
/// </summary>
public sealed record Fb2MvpSendeauftragErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool BereitZumVormerken,
    bool ProduktiverTxBleibtGesperrt,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);

/// <summary>
/// Voraussetzungen für eine lesbare interne Zustandsansicht der getrennten MVP-Kette.
/// </summary>
public sealed record Fb2MvpKettenstatusVoraussetzungen(
    bool BetriebsfreigabeOhneSperre,
    bool SendeauftragBereit,
    bool ArtefaktGespeichert,
    bool WavRxGeprueft,
    bool WavRxRahmenPasst,
    int WavRxAbweichungen,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool ProduktiverTxBleibtGesperrt);
