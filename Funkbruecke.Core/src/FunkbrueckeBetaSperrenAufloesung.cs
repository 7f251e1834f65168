/*
 * Declares an immutable record of status texts, three counts and a read-only list of entries.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaSperrenAufloesung(string Status, string Kurzfassung, string NaechsteAktion, int OffeneSperren, int FunkspurLoesbar, int BleibtManuell, IReadOnlyList<FunkbrueckeBetaSperrenAufloesungEintrag> Eintraege);
