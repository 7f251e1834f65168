/*
 * Declares two immutable record types for a single manual reply transmission: one bundles the
 * inputs that decide on it, the other holds the outcome, and no decision logic appears here.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Holds the send-job result, boolean state flags, payload byte count, sample count and duration in
/// seconds; as a record it compares by value.
/// </summary>
public sealed record Fb2MvpManuellerAntwortEinzelschussVoraussetzungen(
    Fb2MvpManuellerAntwortSendeauftragErgebnis Sendeauftrag,
    bool AudioAusgangGewaehlt,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool KanalAktuellFrei,
    bool BedienfreigabeAktiv,
    bool EinzelschussFreigegeben,
    bool PttAktiv,
    bool CatVerbunden,
    bool EchteCatPttFreigegeben,
    bool SendemotorLaeuft,
    bool TestaudioFreigegeben,
    bool ProduktiverTxBleibtGesperrt,
    int NutzdatenBytes,
    int SampleAnzahl,
    double DauerSekunden);

/// <summary>
/// AntwortArt, Sequenznummer and Punkte are nullable, so a result can leave out the reply kind, the
/// sequence number and the points.
/// </summary>
public sealed record Fb2MvpManuellerAntwortEinzelschussErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool DarfEinzelschussStarten,
    bool EchteCatPttWirdVerwendet,
    bool KeineAutomatik,
    Fb2MvpRueckmeldungArt? AntwortArt,
    ushort? Sequenznummer,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt>? Punkte);
