/*
 * Field test vocabularies: station acceptance result, limit rating and the fault kinds a diagnosis
 * can report.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Unlike the limit rating, this enum has no explicit numbers and an extra Unbekannt member.
/// </summary>
public enum StationsAbnahmeStatus
{
    Ok,
    Warnung,
    Sperre,
    Unbekannt,
}

public enum FeldtestGrenzenBewertung : int
{
    Ok = 0,
    Warnung = 1,
    Sperre = 2,
}

public enum FeldtestDiagnoseStoerung : int
{
    KanalBelegt = 0,
    KanalNichtPruefbar = 1,
    KeineRoute = 2,
    AlteLinks = 3,
    MeshAckFehlt = 4,
    TtlAbgelaufen = 5,
    RetryLimit = 6,
    ResumeUnvollstaendig = 7,
    NackOffen = 8,
}
