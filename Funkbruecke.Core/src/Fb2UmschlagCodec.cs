/*
 * Turns envelopes into the pipe-separated text "FB2|type|sequence|sender>path|data" and parses
 * them back, builds the specific envelope kinds, and prepares forwarding at an intermediate
 * station. Kodiere, every Erzeuge method and BereiteWeiterleitung go through Normalisiere first:
 * callsigns are upper-cased, filtered and cut to 12 characters, and the path is deduplicated and
 * held to six entries. VersucheDekodieren checks the type, the sequence and a non-empty sender and
 * path, but does not call Normalisiere. At each hop, forwarding marks the station's own path entry
 * with a trailing asterisk instead of removing it.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2UmschlagWeiterleitung(
	bool KannWeiterleiten,
	Fb2Umschlag? NaechsterUmschlag,
	string NaechsterHop,
	string ZielRufzeichen,
	int RestHops,
	string Status,
	string Detail);

public static class Fb2UmschlagCodec
{
	/// <summary>
	/// The decoder compares this ordinally, so a lower-case "fb2" prefix is rejected.
	/// </summary>
	public const string Kennung = "FB2";
	public const int MaximaleHops = 6;

	/// <summary>
	/// Example: type "d", sequence 7, sender "dl1abc" and path ["x1", "X1", "y2"] encode as
	/// "FB2|D|7|DL1ABC&gt;X1,Y2|" followed by the data.
	/// </summary>
	public static string Kodiere(Fb2Umschlag umschlag)
	{
		ArgumentNullException.ThrowIfNull(umschlag);
		var normalisiert = Normalisiere(umschlag);
		return string.Join('|',
			Kennung,
			normalisiert.Typ,
			normalisiert.Sequenznummer.ToString(System.Globalization.CultureInfo.InvariantCulture),
			normalisiert.AbsenderRufzeichen + ">" + string.Join(',', normalisiert.Pfad),
			normalisiert.Daten ?? string.Empty);
	}

	public static bool VersucheDekodieren(string text, out Fb2Umschlag? umschlag, out string fehler)
	{
		umschlag = null;
		fehler = "";
		if (string.IsNullOrWhiteSpace(text)) {
			fehler = "Der FB2-Umschlag ist leer.";
			return false;
		}
		// A limit of 5 keeps any '|' inside the data in the last part, so such data survives a
		// round trip; callsigns cannot contain '|' because normalisation strips it.
		var teile = text.Trim().Split('|', 5);
		if (teile.Length != 5 || !teile[0].Equals(Kennung, StringComparison.Ordinal)) {
			fehler = "Der Text ist kein FB2-Umschlag.";
			return false;
		}
		if (!Fb2UmschlagTyp.IstBekannt(teile[1])) {
			fehler = "Der FB2-Umschlagtyp " + teile[1] + " ist unbekannt.";
			return false;
		}
		if (!ushort.TryParse(teile[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var sequenz)) {
			fehler = "Die FB2-Umschlag-Sequenznummer ist ungültig.";
			return false;
		}
		// Only the first '>' splits sender from path; without one the text is rejected.
		var pfadTeile = teile[3].Split('>', 2);
		if (pfadTeile.Length != 2) {
			fehler = "Der FB2-Umschlag enthält keinen Pfad.";
			return false;
		}
		var absender = NormalisiereRufzeichen(pfadTeile[0]);
		// Trailing asterisk markers survive here, and the path is neither deduplicated nor checked
		// against MaximaleHops.
		var pfad = pfadTeile[1]
			.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(NormalisierePfadEintrag)
			.Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
			.ToArray();
		if (string.IsNullOrWhiteSpace(absender) || pfad.Length == 0) {
			fehler = "Der FB2-Umschlag enthält Absender oder Ziel nicht vollständig.";
			return false;
		}
		// Type and data are stored exactly as received.
		umschlag = new Fb2Umschlag(teile[1], sequenz, absender, pfad, teile[4]);
		return true;
	}

	public static Fb2Umschlag Normalisiere(Fb2Umschlag umschlag)
	{
		// A blank type defaults to data "D".
		var typ = string.IsNullOrWhiteSpace(umschlag.Typ) ? "D" : umschlag.Typ.Trim().ToUpperInvariant();
		// A null path becomes empty and is rejected below; "X1" and "X1*" count as different, so
		// both stay after Distinct.
		var pfad = (umschlag.Pfad ?? [])
			.Select(NormalisierePfadEintrag)
			.Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToArray();
		if (!Fb2UmschlagTyp.IstBekannt(typ))
			throw new ArgumentException("Der FB2-Umschlagtyp " + typ + " ist unbekannt.");
		if (pfad.Length == 0)
			throw new ArgumentException("Der FB2-Umschlag braucht mindestens einen Empfänger.");
		// Counted after deduplication, so seven entries with one duplicate pass.
		if (pfad.Length > MaximaleHops)
			throw new ArgumentException("Der FB2-Umschlag darf maximal " + MaximaleHops + " Hop(s) enthalten.");
		return umschlag with
		{
			Typ = typ,
			AbsenderRufzeichen = NormalisiereRufzeichen(umschlag.AbsenderRufzeichen),
			Pfad = pfad,
			Daten = umschlag.Daten ?? string.Empty
		};
	}

	public static Fb2Umschlag ErzeugeDirekt(string typ, ushort sequenznummer, string absender, string empfaenger, string daten)
	{
		return Normalisiere(new Fb2Umschlag(typ, sequenznummer, absender, [empfaenger], daten));
	}

	public static Fb2Umschlag ErzeugeMesh(string typ, ushort sequenznummer, string absender, IReadOnlyList<string> restPfad, string daten)
	{
		return Normalisiere(new Fb2Umschlag(typ, sequenznummer, absender, restPfad, daten));
	}

	/// <summary>
	/// Sent directly from the confirming station back to the previous hop, with the payload "H+"
	/// plus the trimmed packet id.
	/// </summary>
	public static Fb2Umschlag ErzeugeHopBestaetigung(ushort sequenznummer, string bestaetiger, string vorherigerHop, string zielRufzeichen, string paketId)
	{
		var nutzlast = string.IsNullOrWhiteSpace(paketId) ? "H+" : "H+" + paketId.Trim();
		return ErzeugeDirekt("H", sequenznummer, bestaetiger, vorherigerHop, nutzlast);
	}

	/// <summary>
	/// Travels over the given return path, with the target station as its sender.
	/// </summary>
	public static Fb2Umschlag ErzeugeEndeZuEndeBestaetigung(ushort sequenznummer, string zielStation, IReadOnlyList<string> rueckPfadZumUrsprung, string paketId)
	{
		var nutzlast = string.IsNullOrWhiteSpace(paketId) ? "A+" : "A+" + paketId.Trim();
		return ErzeugeMesh("A", sequenznummer, zielStation, rueckPfadZumUrsprung, nutzlast);
	}

	public static Fb2Umschlag ErzeugeModusBefehl(ushort sequenznummer, string absender, string empfaenger, Fb2ModusKurzBefehl befehl)
	{
		return ErzeugeDirekt("M", sequenznummer, absender, empfaenger, Fb2ModusKurzCodec.Kodiere(befehl));
	}

	/// <summary>
	/// Beacons are type "M" addressed to the pseudo-callsign "BAKE".
	/// </summary>
	public static Fb2Umschlag ErzeugeBake(ushort sequenznummer, string absender, Fb2BakeKurzNutzlast bake)
	{
		return ErzeugeDirekt("M", sequenznummer, absender, "BAKE", Fb2BakeKurzCodec.Kodiere(bake));
	}

	/// <summary>
	/// Checks run in order: beacon, not addressed to this station, final target, and only then
	/// forwarding; apart from Normalisiere throwing, every outcome is a status record.
	/// </summary>
	public static Fb2UmschlagWeiterleitung BereiteWeiterleitung(Fb2Umschlag umschlag, string eigeneStation)
	{
		ArgumentNullException.ThrowIfNull(umschlag);
		var normalisiert = Normalisiere(umschlag);
		if (normalisiert.IstBake)
			return new Fb2UmschlagWeiterleitung(false, null, "BAKE", "BAKE", 0,
				"FB2-Umschlag: technische Bake.",
				"BAKE wird lokal ausgewertet, nicht im Chat angezeigt und nicht weitergeleitet.");
		var eigene = NormalisiereRufzeichen(eigeneStation);
		if (!normalisiert.NaechsterHop.Equals(eigene, StringComparison.OrdinalIgnoreCase))
			return new Fb2UmschlagWeiterleitung(false, null, normalisiert.NaechsterHop, normalisiert.ZielRufzeichen, normalisiert.RestHops,
				"FB2-Umschlag: nicht eigener Hop.",
				"Nächster Hop ist " + normalisiert.NaechsterHop + ", eigene Station ist " + eigene + ".");
		if (normalisiert.IstDirekt)
			return new Fb2UmschlagWeiterleitung(false, null, normalisiert.NaechsterHop, normalisiert.ZielRufzeichen, 0,
				"FB2-Umschlag: Ziel erreicht.",
				eigene + " ist Endziel des Umschlags.");
		// The new envelope keeps everything but the path, in which this station's entry now
		// carries the marker.
		var pfad = MarkiereHopAlsDurchlaufen(normalisiert.Pfad, eigene);
		var reduziert = normalisiert with { Pfad = pfad };
		return new Fb2UmschlagWeiterleitung(true, reduziert, reduziert.NaechsterHop, reduziert.ZielRufzeichen, reduziert.RestHops,
			"FB2-Umschlag: Weiterleitung bereit.",
			eigene + " leitet an " + reduziert.NaechsterHop + " weiter; Endziel " + reduziert.ZielRufzeichen + ".");
	}

	public static string TypAusMeshNutzlastArt(string nutzlastArt)
	{
		// Unknown kinds fall back to "D"; MeshNutzlastArtAusTyp is the inverse and falls back to
		// "Text", including for "M".
		return nutzlastArt switch
		{
			"Text" => "D",
			"DateiChunk" => "F",
			"DateiNack" => "N",
			"HopBestaetigung" => "H",
			"Zustellbestaetigung" => "A",
			"Fehler" => "E",
			_ => "D"
		};
	}

	public static string MeshNutzlastArtAusTyp(string typ)
	{
		return typ switch
		{
			"D" => "Text",
			"F" => "DateiChunk",
			"N" => "DateiNack",
			"H" => "HopBestaetigung",
			"A" => "Zustellbestaetigung",
			"E" => "Fehler",
			_ => "Text"
		};
	}

	/// <summary>
	/// A hop counts as traversed when its trimmed text ends with '*'.
	/// </summary>
	public static bool IstHopMarkiert(string? hop) => (hop ?? string.Empty).Trim().EndsWith('*');

	public static string EntferneHopMarkierung(string? hop) => (hop ?? string.Empty).Trim().TrimEnd('*').Trim();

	/// <summary>
	/// Only the first unmarked entry equal to this station is marked; the captured flag works
	/// because ToArray walks the entries once in order. Example: ["A*", "B", "C"] with own station
	/// "b" gives ["A*", "B*", "C"].
	/// </summary>
	private static IReadOnlyList<string> MarkiereHopAlsDurchlaufen(IReadOnlyList<string> pfad, string eigeneStation)
	{
		var eigene = NormalisiereRufzeichen(eigeneStation);
		var bereitsMarkiert = false;
		return pfad.Select(eintrag =>
		{
			var nackt = NormalisiereRufzeichen(EntferneHopMarkierung(eintrag));
			if (!bereitsMarkiert && !IstHopMarkiert(eintrag) && nackt.Equals(eigene, StringComparison.OrdinalIgnoreCase))
			{
				bereitsMarkiert = true;
				return nackt + '*';
			}
			return NormalisierePfadEintrag(eintrag);
		}).ToArray();
	}

	private static string NormalisiereRufzeichen(string rufzeichen)
	{
		// Upper-cases, keeps only letters, digits, '-' and '/', and then takes the first 12
		// characters; " dl1abc/p " becomes "DL1ABC/P".
		var bereinigt = new string((rufzeichen ?? string.Empty)
			.Trim()
			.ToUpperInvariant()
			.Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '/')
			.Take(12)
			.ToArray());
		return string.IsNullOrWhiteSpace(bereinigt) ? string.Empty : bereinigt;
	}

	private static string NormalisierePfadEintrag(string rufzeichen)
	{
		// The marker is read before stripping and reattached after cleaning; an entry that cleans
		// to nothing returns empty so that callers can drop it.
		var markiert = IstHopMarkiert(rufzeichen);
		var nackt = NormalisiereRufzeichen(EntferneHopMarkierung(rufzeichen));
		if (string.IsNullOrWhiteSpace(nackt))
			return string.Empty;
		return markiert ? nackt + '*' : nackt;
	}
}
