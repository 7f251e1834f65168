/*
 * Two immutable records carry a beta start-folder document: header text, the nested check results,
 * and single cross-check points each described by area, status, finding, expectation and next
 * action.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The last six sections default to null, so a document can be built without them and readers must
/// null-check them; record equality compares every component.
/// </summary>
public sealed record FunkbrueckeBetaStartmappenDokument(
    string Titel,
    DateTimeOffset ErstelltAm,
    string SoftwareVersion,
    string Station,
    string Gegenstation,
    string Frequenz,
    string Betriebsart,
    string Status,
    string Kurzfassung,
    string NaechsteAktion,
    FunkbrueckeBetaStartmappe Startmappe,
    FunkbrueckeBetaStartstatus Startstatus,
    FunkbrueckeBetaOffeneFeldtestdaten OffeneFeldtestdaten,
    FunkbrueckeBetaExportpaketPruefung ExportpaketPruefung,
    FunkbrueckeBetaProbelauf Probelauf,
    FunkbrueckeBetaStartprotokoll? Startprotokoll = null,
    FunkbrueckeBetaFeldversuchsAblauf? FeldversuchsAblauf = null,
    FunkbrueckeBetaTechnischeStartfreigabe? TechnischeStartfreigabe = null,
    FunkbrueckeBetaTechnikVorstartProbelauf? TechnikVorstartProbelauf = null,
    FunkbrueckeProtokollEinfrierNachweis? ProtokollEinfrierstand = null,
    FunkbrueckeProtokollFeldtestoffenVorpruefung? FeldtestoffenVorpruefung = null);

/// <summary>
/// All five values are plain strings with no validation, so any text, including empty, is accepted.
/// </summary>
public sealed record FunkbrueckeBetaStartmappenGegenpruefpunkt(
    string Bereich,
    string Status,
    string Befund,
    string Erwartung,
    string NaechsteAktion);
