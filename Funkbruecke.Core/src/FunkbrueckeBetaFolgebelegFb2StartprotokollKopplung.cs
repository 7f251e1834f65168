/*
 * Immutable positional record that holds a status string, two flags, five text fields and a
 * read-only list of check-point strings.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung(
	string Status,
	bool StartprotokollErgaenzungBereit,
	bool BlockiertFb1MeshStart,
	string Vorlesezeile,
	string StartprotokollZusatz,
	string FeldlaufAnsage,
	string Kurzfassung,
	string NaechsteAktion,
	IReadOnlyList<string> Pruefpunkte);
