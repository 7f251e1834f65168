/*
 * Immutable value records, where a template bundles a name, a category and a read-only list of
 * fields.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FormularFeld(string Schluessel, string Bezeichnung, string FeldTyp, bool Pflichtfeld);
public sealed record FormularVorlage(string Name, string Kategorie, IReadOnlyList<FormularFeld> Felder);
