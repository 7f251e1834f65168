/*
 * Declares two immutable records for a round-trip timeout check. One bundles the current time,
 * optional per-step timestamps, per-step time limits and state flags. The other holds the
 * resulting status text, summary, next action, flags and a list of items.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// A null timestamp means that step has no recorded time. Value-based record equality makes two
/// instances with identical fields compare equal.
/// </summary>
public sealed record Fb2MvpRundlaufTimeoutVoraussetzungen(
    DateTimeOffset Jetzt,
    DateTimeOffset? TestTxGesendetAm,
    DateTimeOffset? GegenstationsRxAm,
    DateTimeOffset? AckNackVorschauAm,
    DateTimeOffset? ManuelleAntwortAm,
    DateTimeOffset? AntwortSendeauftragAm,
    DateTimeOffset? AntwortEinzelschussBereitAm,
    DateTimeOffset? AntwortEinzelschussGesendetAm,
    DateTimeOffset? AckNackRxAm,
    DateTimeOffset? AckNackAuftragsbindungAm,
    bool AckNackAuftragsbindungBestaetigt,
    bool AckNackAuftragsbindungGesperrt,
    TimeSpan GegenstationsRxFrist,
    TimeSpan AckNackAntwortFrist,
    TimeSpan AntwortTxFrist,
    TimeSpan AckNackRxFrist,
    TimeSpan AckNackAuftragsbindungFrist,
    TimeSpan MaxRundlaufAlter,
    bool PttAktiv,
    bool SendepfadLaeuft,
    bool ProduktiverTxBleibtGesperrt,
    bool AutomatischeWiederholungBleibtGesperrt);

/// <summary>
/// Typing Punkte as IReadOnlyList gives callers no add or remove members through this property.
/// Record equality compares that list by reference, not by its contents.
/// </summary>
public sealed record Fb2MvpRundlaufTimeoutErgebnis(
    string Ampel,
    string Kurzfassung,
    string NaechsteAktion,
    bool FehlerOderTimeoutVorhanden,
    bool KeineAutomatik,
    IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> Punkte);
