/*
 * Immutable records carry the inputs and outcome of a counter-station receive check: last frame,
 * source and time, expected fields, audio, PTT and transmit flags in; status, summary, next action
 * and points out.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Null last frame, receive time, expected mode or sequence number can express that nothing arrived
/// yet or a value isn't fixed.
/// </summary>
public sealed record Fb2MvpGegenstationsRxVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2Rahmen? LetzterRahmen,
    string LetzteQuelle,
    DateTimeOffset? LetzterEmpfang,
    string ErwarteterAbsender,
    string ErwarteterEmpfaenger,
    Fb2UebertragungsModus? ErwarteterModus,
    ushort? ErwarteteSequenznummer,
    bool AudioEingangAktiv,
    bool DauerRxAktiv,
    bool ProduktiverTxBleibtGesperrt,
    bool PttAktiv,
    bool EchteCatPttFreigegeben);

/// <summary>
/// Record equality compares Punkte by reference, so results holding equal but distinct lists are
/// unequal.
/// </summary>
public sealed record Fb2MvpGegenstationsRxErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool NachweisBestaetigt,
    bool RahmenAuswertbar,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
