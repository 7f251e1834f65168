/*
 * Declares two immutable positional records that only group values together; neither contains any
 * logic or validation.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares all nine fields; only the two checksums may be null, so a missing
/// checksum stays distinguishable from zero.
/// </summary>
public sealed record Fb2MvpRueckmeldungInhalt(
    Fb2MvpRueckmeldungArt Art,
    ushort Sequenznummer,
    string OriginalAbsender,
    string OriginalEmpfaenger,
    string ModusKurzname,
    ushort? KopfPruefsumme ,
    ushort? NutzdatenPruefsumme ,
    string Status,
    bool AutomatikGesperrt);
/// <summary>
/// Receive time, expected mode and expected sequence number are nullable and may be absent; the
/// four trailing flags are plain booleans.
/// </summary>
public sealed record Fb2MvpRueckmeldungRxVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2Rahmen EmpfangenerSteuerrahmen,
    string EmpfangsQuelle,
    DateTimeOffset? Empfangszeitpunkt ,
    Fb2Rahmen ErwarteterPaketrahmen,
    Fb2UebertragungsModus? ErwarteterModus,
    ushort? ErwarteteSequenznummer,
    string EigeneStation,
    string Gegenstation,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool SendemotorLaeuft,
    bool ProduktiverTxBleibtGesperrt);
