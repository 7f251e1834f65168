namespace Funkbruecke.Core.Kern;

/// <summary>
///     Betriebslage kurz vor Freigabe des echten FT-991A-Hardwarepfads.
///     Der Datensatz enthält die Zustände aus CAT, Audio, Horchfenster und Bedienfreigabe.
/// </summary>
/// <param name="CatVerbunden">CAT-Verbindung zum FT-991A ist hergestellt und ohne Fehler.</param>
/// <param name="FrequenzGelesenUndPlausibel">
///     Frequenz wurde vom FT-991A gelesen und liegt innerhalb der gewünschten Betriebsgrenzen.
/// </param>
/// <param name="FrequenzText">Lesbare Frequenzangabe für die Oberfläche.</param>
/// <param name="DatenBetriebsartAktiv">DATA-PKT/DATA-USB ist aktiv.</param>
/// <param name="BetriebsartText">Lesbare Betriebsartangabe für die Oberfläche.</param>
/// <param name="LeistungInGrenze">Sendeleistung ist vom Gerät gelesen und liegt im sicheren Messbereich.</param>
/// <param name="LeistungWatt">Gelesene Sendeleistung in Watt, 0 wenn unbekannt.</param>
/// <param name="PttAus">PTT ist aus.</param>
/// <param name="NotAusErreichbar">
///     USB-PTT-/NOT-AUS-Steuerung ist erreichbar.
/// </param>
/// <param name="AudioRxAktiv">Audio-RX ist aktiv.</param>
/// <param name="AudioEingangName">Name des Audioeingangs für RX.</param>
/// <param name="AudioTxGewaehlt">Zielaudio für TX ist gewählt.</param>
/// <param name="AudioAusgangName">Name des Audioausgangs für TX.</param>
/// <param name="KanalFrei">S-Meter und Kanal wurden als frei bewertet.</param>
/// <param name="FbHorchfensterAktiv">Das eigene FB-Horchfenster ist aktiv.</param>
/// <param name="EchteCatPttFreigegeben">Bedienfreigabe zum Datensendepfad ist erteilt.</param>
/// <param name="SendemotorBereit">Der Sendemotor ist bereit.</param>
/// <param name="PraxisprotokollAktiv">Das Praxisprotokoll ist aktiv.</param>
/// <param name="Betriebsprofil">Das ausgewählte Frequenz-/Bandprofil für FT-991A-CAT.</param>
/// <param name="GeplanterModus">
///     Der angefragte FB2-Übertragungsmodus.
/// </param>
public sealed record Ft991aEchterHardwarepfadLage(
    bool CatVerbunden,
    bool FrequenzGelesenUndPlausibel,
    string FrequenzText,
    bool DatenBetriebsartAktiv,
    string BetriebsartText,
    bool LeistungInGrenze,
    int LeistungWatt,
    bool PttAus,
    bool NotAusErreichbar,
    bool AudioRxAktiv,
    string AudioEingangName,
    bool AudioTxGewaehlt,
    string AudioAusgangName,
    bool KanalFrei,
    bool FbHorchfensterAktiv,
    bool EchteCatPttFreigegeben,
    bool SendemotorBereit,
    bool PraxisprotokollAktiv,
    Fb2Betriebsprofil Betriebsprofil = Fb2Betriebsprofil.SsbSchmal,
    Fb2UebertragungsModus GeplanterModus = Fb2UebertragungsModus.AchtFsk);
