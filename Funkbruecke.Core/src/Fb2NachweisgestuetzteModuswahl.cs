/*
 * Immutable records, compared by value, that pair a mode or acceptance verdict with a flag and
 * display texts.
 */
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public sealed record Fb2NachweisgestuetzteModuswahl(
    Fb2UebertragungsModus Modus,
    bool Feldbestaetigt,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// Like the mode choice but without a next-action text.
/// </summary>
public sealed record Fb2PaketModusAnzeige(
    Fb2UebertragungsModus Modus,
    bool Feldbestaetigt,
    string Kurztext,
    string Detail);

public sealed record Fb2DirektProduktivAbnahme(
    bool IstProduktivNachgewiesen,
    Fb2DirektEndeZuEndeBewertung EndeZuEnde,
    Fb2ProduktivnachweisVorschlag Nachweis,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// Nothing ties IstProduktivNachgewiesen to Route or Nachweis; callers must keep them consistent.
/// </summary>
public sealed record Fb2MeshProduktivAbnahme(
    bool IstProduktivNachgewiesen,
    Fb2MeshRoutenFeldnachweisBewertung Route,
    Fb2ProduktivnachweisVorschlag Nachweis,
    string Status,
    string Detail,
    string NaechsteAktion);
