/*
 * Converts neighbour-mode probes and answers to and from a semicolon-separated text payload, and
 * checks a decoded payload against the frame that carries it. Kodiere writes the "MP?" or "MP!"
 * marker, then the B, P, A and M fields as short names from Fb2ModusKatalog, and adds V only when
 * a version is present. VersucheDekodieren reverses this: it splits the text, collects name=value
 * fields, resolves the short names and enforces consistency rules. PasstZumRahmen is a separate
 * step that checks the frame kind and frame mode against the decoded payload.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// The nullable members let a status exist before a direction is confirmed or a measurement such as
/// SNR or last-heard time is known.
/// </summary>
public sealed record Fb2NachbarModusStand(
    string Rufzeichen,
    Fb2UebertragungsModus? HinwegModus,
    DateTimeOffset? HinwegBestaetigtAm,
    Fb2UebertragungsModus? RueckwegModus,
    DateTimeOffset? RueckwegBestaetigtAm,
    Fb2UebertragungsModus? GemeldeterMaximalModus,
    Fb2UebertragungsModus? StabilerMaximalModus,
    Fb2UebertragungsModus? AktuellerEmpfangsModus,
    int ZuverlaessigkeitProzent,
    int PaketverlustProzent,
    int AckZeitMs,
    double? SnrDb,
    double? FrequenzAbweichungHz,
    DateTimeOffset? ZuletztGehoert,
    string SoftwareVersion,
    string Quelle);

public sealed record Fb2NachbarModusNutzdaten(
    Fb2NachbarModusNutzdatenArt Art,
    Fb2UebertragungsModus BakeModus,
    Fb2UebertragungsModus ProbeModus,
    Fb2UebertragungsModus AntwortModus,
    Fb2UebertragungsModus HoechsterGemeinsamerModus,
    string SoftwareVersion);

public static class Fb2NachbarModusNutzdatenCodec
{
    public static string Kodiere(
        Fb2NachbarModusNutzdatenArt art,
        Fb2UebertragungsModus bakeModus,
        Fb2UebertragungsModus probeModus,
        Fb2UebertragungsModus antwortModus,
        Fb2UebertragungsModus hoechsterGemeinsamerModus,
        string softwareVersion)
    {
        // Any kind other than Antwort is written as "MP?", which decodes back as Anfrage.
        var kennung = art == Fb2NachbarModusNutzdatenArt.Antwort ? "MP!" : "MP?";
        var version = BereinigeText(softwareVersion);
        var text = string.Join(';',
            kennung,
            $"B={Fb2ModusKatalog.Hole(bakeModus).Kurzname}",
            $"P={Fb2ModusKatalog.Hole(probeModus).Kurzname}",
            $"A={Fb2ModusKatalog.Hole(antwortModus).Kurzname}",
            $"M={Fb2ModusKatalog.Hole(hoechsterGemeinsamerModus).Kurzname}");
        // An empty or whitespace-only version omits the V field; for example "1.2   beta" becomes
        // ";V=1.2 beta".
        return version.Length == 0 ? text : $"{text};V={version}";
    }

    public static bool VersucheDekodieren(
        string text,
        out Fb2NachbarModusNutzdaten? nutzdaten,
        out string fehler)
    {
        nutzdaten = null;
        fehler = string.Empty;
        if (string.IsNullOrWhiteSpace(text))
        {
            fehler = "Nachbarmodus-Nutzdaten fehlen.";
            return false;
        }

        // Empty segments are dropped, so ";;" does not count as a field; four parts are the
        // minimum because the marker and the B, P and M fields are required, while A and V are
        // optional.
        var teile = text.Trim().Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (teile.Length < 4)
        {
            fehler = "Nachbarmodus-Nutzdaten sind unvollständig.";
            return false;
        }

        var art = teile[0] switch
        {
            "MP?" => Fb2NachbarModusNutzdatenArt.Anfrage,
            "MP!" => Fb2NachbarModusNutzdatenArt.Antwort,
            _ => (Fb2NachbarModusNutzdatenArt?)null
        };
        if (art is null)
        {
            fehler = "Nachbarmodus-Kennung ist unbekannt.";
            return false;
        }

        // The names are case-insensitive, so "b=..." and "B=..." count as a duplicate; field names
        // other than B, P, A, M and V are kept but never read.
        var felder = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 1; i < teile.Length; i++)
        {
            var trennung = teile[i].IndexOf('=');
            // Rejects a missing '=' (index -1), an empty name (index 0) and an empty value; "B="
            // has index 1 and length 2, so it fails.
            if (trennung <= 0 || trennung >= teile[i].Length - 1)
            {
                fehler = $"Nachbarmodus-Feld {teile[i]} ist ungültig.";
                return false;
            }

            var name = teile[i][..trennung].Trim();
            var wert = teile[i][(trennung + 1)..].Trim();
            if (!felder.TryAdd(name, wert))
            {
                fehler = $"Nachbarmodus-Feld {name} ist doppelt vorhanden.";
                return false;
            }
        }

        // The || chain stops at the first failure, so fehler holds the message from the call that
        // failed.
        if (!VersucheModus(felder, "B", out var bake, out fehler) ||
            !VersucheModus(felder, "P", out var probe, out fehler) ||
            !VersucheModus(felder, "M", out var maximum, out fehler))
        {
            return false;
        }
        // When the A field is absent, the answer mode defaults to the probe mode.
        var antwort = probe;
        if (felder.ContainsKey("A") && !VersucheModus(felder, "A", out antwort, out fehler))
        {
            return false;
        }

        // The beacon field must equal the fixed Fb2NachbarModusAushandlung.BakeModus; any other
        // value is rejected even when the short name is valid.
        if (bake != Fb2NachbarModusAushandlung.BakeModus)
        {
            fehler = $"Nachbarmodus-Bake muss {Fb2ModusKatalog.Hole(Fb2NachbarModusAushandlung.BakeModus).Kurzname} sein.";
            return false;
        }
        // A probe or answer mode that the catalog ranks above the reported common maximum is
        // rejected.
        if (Fb2ModusKatalog.IstSchnellerAls(probe, maximum))
        {
            fehler = "Nachbarmodus-Probe ist schneller als der gemeldete gemeinsame Maximalmodus.";
            return false;
        }
        if (Fb2ModusKatalog.IstSchnellerAls(antwort, maximum))
        {
            fehler = "Nachbarmodus-Antwort ist schneller als der gemeldete gemeinsame Maximalmodus.";
            return false;
        }

        var version = felder.TryGetValue("V", out var gelesen) ? BereinigeText(gelesen) : string.Empty;
        nutzdaten = new Fb2NachbarModusNutzdaten(art.Value, bake, probe, antwort, maximum, version);
        return true;
    }

    public static bool PasstZumRahmen(
        Fb2Rahmen rahmen,
        Fb2NachbarModusNutzdaten nutzdaten,
        out string fehler)
    {
        fehler = string.Empty;
        if (rahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
        {
            fehler = "Nachbarmodus darf nur in FB2-Steuerrahmen stehen.";
            return false;
        }

        // A request must arrive in its probe mode, and an answer in its answer mode.
        var erwarteterModus = nutzdaten.Art == Fb2NachbarModusNutzdatenArt.Antwort
            ? nutzdaten.AntwortModus
            : nutzdaten.ProbeModus;
        if (rahmen.Kopf.Modus != erwarteterModus)
        {
            fehler = $"Rahmenmodus {Fb2ModusKatalog.Hole(rahmen.Kopf.Modus).Kurzname} passt nicht zum erwarteten Nachbarmodus {Fb2ModusKatalog.Hole(erwarteterModus).Kurzname}.";
            return false;
        }

        return true;
    }

    private static bool VersucheModus(
        IReadOnlyDictionary<string, string> felder,
        string schluessel,
        out Fb2UebertragungsModus modus,
        out string fehler)
    {
        // The out parameter must be assigned on every path; callers read the value only when the
        // method returns true.
        modus = Fb2NachbarModusAushandlung.BakeModus;
        if (!felder.TryGetValue(schluessel, out var kurzname))
        {
            fehler = $"Nachbarmodus-Feld {schluessel} fehlt.";
            return false;
        }

        // Short names are compared without regard to case, so decoding accepts names in any letter
        // case, while Kodiere always writes the catalog spelling.
        var definition = Fb2ModusKatalog.Alle.FirstOrDefault(kandidat =>
            kandidat.Kurzname.Equals(kurzname.Trim(), StringComparison.OrdinalIgnoreCase));
        if (definition is null)
        {
            fehler = $"Nachbarmodus {kurzname} ist unbekannt.";
            return false;
        }
        fehler = string.Empty;
        modus = definition.Modus;
        return true;
    }

    private static string BereinigeText(string? text)
    {
        // Splitting with a null separator array splits on whitespace, so each run of spaces, tabs
        // or newlines collapses into one space.
        return string.IsNullOrWhiteSpace(text)
            ? string.Empty
            : string.Join(" ", text.Trim().Split(default(char[]), StringSplitOptions.RemoveEmptyEntries));
    }
}
