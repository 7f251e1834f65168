/*
 * Declares three immutable positional records that carry status text, flags, counts and read-only
 * lists; the card holds its step records, and the collection record holds numbered single-entry
 * records of the type declared in between.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Record equality compares Schritte through the list's own Equals, which for List&lt;T&gt; or
/// arrays is reference equality, so cards with equal but separate lists are unequal.
/// </summary>
public sealed record FunkbrueckeBetaVersuchslaufkarte(
    string Status,
    bool LaufDarfBeginnen,
    bool LaufAbgeschlossen,
    string Kurzfassung,
    string Kopfzeile,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaVersuchslaufkarteSchritt> Schritte);

public sealed record FunkbrueckeBetaVersuchslaufkarteFolgebeleg(
    int Nummer,
    string Quelle,
    string Status,
    string Prioritaet,
    string FehlenderBeleg,
    string Belegziel,
    string ZielMehrstationsfall,
    string ZielEingabefeld,
    string NaechsteAktion);

/// <summary>
/// Sperren, Warnungen and MehrstationsBelege are stored counts, not computed from Belege, so
/// whoever builds the record must keep them consistent with the list.
/// </summary>
public sealed record FunkbrueckeBetaVersuchslaufkarteFolgebelege(
    string Status,
    bool AlleBelegeVorhanden,
    int Sperren,
    int Warnungen,
    int MehrstationsBelege,
    string Kurzfassung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaVersuchslaufkarteFolgebeleg> Belege);
