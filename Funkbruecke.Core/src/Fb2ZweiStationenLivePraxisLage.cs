/*
 * Declares immutable records: a snapshot of two-station live state with stations, frequency, flags
 * and frames, one step entry, and a status bundling the steps.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Each Fb2Rahmen is paired with a nullable DateTimeOffset, so a time can stay null independently
/// of its frame.
/// </summary>
public sealed record Fb2ZweiStationenLivePraxisLage(
    string EigeneStation,
    string Gegenstation,
    string Frequenz,
    string Betriebsart,
    string ModusName,
    bool AudioEingangAktiv,
    bool DauerRxAktiv,
    bool KanalpruefungAktiv,
    bool Fb1HorchfensterAktiv,
    bool PttAktiv,
    bool SendepfadLaeuft,
    bool ProduktiverFb2TxWeiterGesperrt,
    Fb2Rahmen TestTxRahmen,
    DateTimeOffset? TestTxGesendetAm,
    Fb2Rahmen GegenstationsRxRahmen,
    DateTimeOffset? GegenstationsRxAm,
    Fb2Rahmen RueckmeldungRxRahmen,
    DateTimeOffset? RueckmeldungRxAm,
    bool AckNackAuftragsbindungBestaetigt,
    bool AckNackAuftragsbindungGesperrt,
    string MeshAndockStatus);

public sealed record Fb2ZweiStationenLivePraxisSchritt(
    string Nummer,
    string Name,
    string Status,
    string Nachweis,
    string NaechsteAktion);

/// <summary>
/// RundlaufVollstaendig is stored as given and is not computed from Schritte here.
/// </summary>
public sealed record Fb2ZweiStationenLivePraxisStatus(
    string Status,
    string Detail,
    string NaechsteAktion,
    bool RundlaufVollstaendig,
    IReadOnlyList<Fb2ZweiStationenLivePraxisSchritt> Schritte);
