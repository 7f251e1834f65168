/*
 * Immutable positional record that carries a status string, two flags, three integer counts of
 * measure points, three text fields and a read-only list of reasons.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

public sealed record FunkbrueckeBetaFolgebelegFb2Laborampel(
	string Status,
	bool IstVollstaendigeLaboranlage,
	bool DarfAlsBerichtanlageDienen,
	int VerwertbareMesspunkte,
	int OffeneMesspunkte,
	int BlockierteMesspunkte,
	string Laborlage,
	string Kurzfassung,
	string NaechsteAktion,
	IReadOnlyList<string> Gruende);
