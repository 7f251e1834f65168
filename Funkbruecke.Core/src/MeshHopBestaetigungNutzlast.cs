using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kompakte Nutzlast für MeshHopBestaetigung: ein Bestätiger quittiert das Originalpaket
/// gegenüber dem vorherigen Hop, mit Zeitpunkt, Pfad und Meldung.
/// </summary>
public sealed record MeshHopBestaetigungNutzlast(
    string OriginalPaketId,
    string UrsprungRufzeichen,
    string ZielRufzeichen,
    string VorherigerHopRufzeichen,
    string BestaetigerRufzeichen,
    long BestaetigtUnix,
    string Pfad,
    string Meldung);
