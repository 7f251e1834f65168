/*
 * Immutable records for a field-test export summary: station, frequency, mode, overall status and
 * next step, plus a list of source entries, each with area, status, evidence, detail and next
 * action.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeFeldtestExportQuelle(
    string Bereich,
    string Status,
    string Nachweis,
    string Detail,
    string NaechsteAktion);

public sealed record FunkbrueckeFeldtestExportUebersicht(
    DateTimeOffset ErstelltAm,
    string SoftwareVersion,
    string Station,
    string Gegenstation,
    string Frequenz,
    string Betriebsart,
    string Gesamtstatus,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeFeldtestExportQuelle> Quellen);
