/*
 * Immutable positional record that bundles a status string, two flags, four text fields and a
 * read-only list of check-point strings.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung(
	string Status,
	bool Fb1MeshFeldlaufErlaubt,
	bool Fb2LaborMitfuehren,
	string Entscheidung,
	string Feldlaufwirkung,
	string Kurzfassung,
	string NaechsteAktion,
	IReadOnlyList<string> Pruefpunkte);
