/*
 * Defines three immutable records with no behaviour of their own, shaped for System.Text.Json.
 * Each positional parameter becomes a property whose JSON key is fixed by its JsonPropertyName
 * attribute, so renaming a C# parameter leaves the serialized key unchanged. The summary record
 * embeds a read-only list of the point record, and the step record stands apart from both.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// MehrstationsFallNummer is an int?, so a point may have no such number; with default serializer
/// options it is written as JSON null rather than left out.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt(
    [property: JsonPropertyName("nummer")] int Nummer,
    [property: JsonPropertyName("abschnitt")] string Abschnitt,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("mehrstationsFallNummer")] int? MehrstationsFallNummer,
    [property: JsonPropertyName("zielMehrstationsfall")] string ZielMehrstationsfall,
    [property: JsonPropertyName("zielEingabefeld")] string ZielEingabefeld,
    [property: JsonPropertyName("gefundenerStatus")] string GefundenerStatus,
    [property: JsonPropertyName("abgleichnotiz")] string Abgleichnotiz,
    [property: JsonPropertyName("naechsteAktion")] string NaechsteAktion);

/// <summary>
/// The count fields are stored exactly as passed and are not computed from Punkte, so the code that
/// builds this record must keep them consistent with the list.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleich(
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("funknachweiseVollstaendig")] bool FunknachweiseVollstaendig,
    [property: JsonPropertyName("geprueftePunkte")] int GeprueftePunkte,
    [property: JsonPropertyName("bestaetigteMehrstationsNachweise")] int BestaetigteMehrstationsNachweise,
    [property: JsonPropertyName("offeneMehrstationsNachweise")] int OffeneMehrstationsNachweise,
    [property: JsonPropertyName("kurzfassung")] string Kurzfassung,
    [property: JsonPropertyName("naechsteAktion")] string NaechsteAktion,
    [property: JsonPropertyName("punkte")] IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufNachweisAbgleichspunkt> Punkte);

/// <summary>
/// No other record here refers to this one; it is serialized on its own, with its own status and
/// next-action fields.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufStartauftragSchritt(
    [property: JsonPropertyName("nummer")] int Nummer,
    [property: JsonPropertyName("phase")] string Phase,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("voraussetzung")] string Voraussetzung,
    [property: JsonPropertyName("bedienhandlung")] string Bedienhandlung,
    [property: JsonPropertyName("sicherheitsregel")] string Sicherheitsregel,
    [property: JsonPropertyName("nachweisNachDemLauf")] string NachweisNachDemLauf,
    [property: JsonPropertyName("naechsteAktion")] string NaechsteAktion);
