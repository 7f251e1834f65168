/*
 * Immutable summary row for one stored protocol, with its creation time, both file paths, station,
 * frequency and mode text, job identifier, sequence number, status fields and protocol checksum.
 */
namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Status, RueckmeldungTyp and both Ampel fields are plain strings, so no value set is enforced
/// here.
/// </summary>
public sealed record Fb2MvpQsoProtokollUebersichtEintrag(
    string ProtokollId,
    DateTimeOffset ErstelltAm,
    string JsonPfad,
    string HtmlPfad,
    string Stationspaar,
    string FrequenzText,
    string ModusName,
    string Auftragskennung,
    ushort Sequenznummer,
    string Status,
    string RueckmeldungTyp,
    string RundlaufAmpel,
    string TimeoutAmpel,
    ushort ProtokollPruefsumme);
