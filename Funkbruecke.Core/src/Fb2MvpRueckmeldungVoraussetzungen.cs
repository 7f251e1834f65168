namespace Funkbruecke.Core.Kern;

/// <summary>
/// Vollstaendiger Rohbefund fuer die funktionale MVP-QRV-Rueckmelde-Vorschau.
/// Die Felder spiegeln nur bereits bestaetigte Laufzeitbefunde wider und sind
/// keine Konfiguration, kein Sendeauftrag und keine UI-Freigabe.
/// </summary>
public sealed record Fb2MvpRueckmeldungVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2Rahmen EmpfangenerRahmen,
    string EmpfangsQuelle,
    bool GegenstationsRxBestaetigt,
    bool RahmenAuswertbar,
    bool AudioEingangAktiv,
    bool DauerRxAktiv,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool SendemotorLaeuft,
    bool ProduktiverTxBleibtGesperrt,
    Fb2MvpRueckmeldungArt GewuenschteRueckmeldung,
    string EigeneStation,
    string Gegenstation);
