/*
 * Immutable records that carry the inputs, the individual check points and the overall result of
 * an operational release check; the evaluating code is not part of this file.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bündelt die ohnehin vorhandenen Betriebsvoraussetzungen.
/// </summary>
public sealed record Fb2MvpBetriebsfreigabeVoraussetzungen(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus Modus,
    bool AudioEingangGewaehlt,
    bool AudioEingangAktiv,
    int AudioPufferSamples,
    bool AudioAusgangGewaehlt,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    int Fb1HorchfensterSekunden,
    bool PttAktiv,
    bool EchteCatPttFreigegeben,
    bool ErwarteterRxRahmenVorhanden,
    bool LetzterRxVergleichPasst);

/// <summary>
/// One check point with number, area, status, assessment and next action; Blockierend defaults to
/// false, so a point only counts as blocking when it is set explicitly.
/// </summary>
public sealed record Fb2MvpBetriebsfreigabePunkt(
    string Nummer,
    string Bereich,
    string Status,
    string Bewertung,
    string NaechsteAktion,
    bool Blockierend = false);

/// <summary>
/// Overall result: status, summary and next action, three readiness flags, and the check points it
/// is based on.
/// </summary>
public sealed record Fb2MvpBetriebsfreigabeErgebnis(
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    bool BereitFuerDauerRx,
    bool BereitFuerKontrolliertesTestaudio,
    bool ProduktiverTxBleibtGesperrt,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
