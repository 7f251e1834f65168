/*
 * Immutable start-log record with a timestamp, stations, status and decision texts; its last two
 * text fields default to empty strings, so callers may leave them out.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaStartprotokoll(
    DateTimeOffset ErstelltAm,
    string TestleiterRufzeichen,
    string Station,
    string Gegenstation,
    string Status,
    string Freigabe,
    bool FeldversuchFreigegeben,
    string Kurzfassung,
    string Entscheidung,
    string NaechsteAktion,
    string Protokollzeile,
    string TechnischeStartfreigabe = "",
    string TechnikVorstartProbelauf = "");
