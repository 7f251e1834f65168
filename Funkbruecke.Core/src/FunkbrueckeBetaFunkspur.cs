/*
 * Declares two immutable records of a case number, a case name and string fields, with no logic of
 * their own.
 */
namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFunkspur(
    int FallNummer,
    string FallName,
    string Status,
    string Pflichtfelder,
    string PaketId,
    string Ack,
    string Route,
    string Gegenstation,
    string Codec,
    string Archivnachweis,
    string Befund,
    string NaechsteAktion);

/// <summary>
/// The final five strings default to empty, so callers may supply just the first eight positional
/// values.
/// </summary>
public sealed record FunkbrueckeBetaFunkspurNacharbeit(
    int FallNummer,
    string FallName,
    string Pflichtfeld,
    string Bearbeitungsstatus,
    string Freigabestatus,
    string Fundstelle,
    string Erwartung,
    string NaechsteAktion,
    string ZielEingabefeld = "",
    string Eingabehinweis = "",
    string MarkerInArbeit = "",
    string MarkerErledigt = "",
    string MarkerAkzeptiert = "");
