/*
 * Parses a line-based form payload into an EmpfangenesFormular. The first non-blank line must read
 * "FORMULAR <name>". Later "Key: Value" lines fill category, sender, recipient and time, and all
 * other keys go into a field dictionary. On failure the method returns false with a German error
 * text and a null form.
 */
namespace Funkbruecke.Core.Kern;

public sealed record EmpfangenesFormular(
    string Name,
    string Kategorie,
    string Absender,
    string Empfaenger,
    string ZeitText,
    IReadOnlyDictionary<string, string> Felder);

public static class FormularNutzlastParser
{
    public static bool VersucheParsen(string nutzlast, out EmpfangenesFormular? formular, out string fehler)
    {
        formular = null;
        fehler = "";
        // Splitting on both CR and LF handles all line endings, and trimming makes whitespace-only
        // lines empty, so they are dropped here.
        var zeilen = nutzlast
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(zeile => !string.IsNullOrWhiteSpace(zeile))
            .ToArray();
        if (zeilen.Length == 0)
        {
            fehler = "Formularnutzlast ist leer.";
            return false;
        }

        const string Praefix = "FORMULAR ";
        // After trimming, a bare "FORMULAR" line loses its trailing space and fails here, while
        // "formular Lage" passes.
        if (!zeilen[0].StartsWith(Praefix, StringComparison.OrdinalIgnoreCase))
        {
            fehler = "Formularnutzlast beginnt nicht mit FORMULAR.";
            return false;
        }

        var name = zeilen[0][Praefix.Length..].Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            fehler = "Formularname fehlt.";
            return false;
        }

        var kategorie = "Unbekannt";
        var absender = "";
        var empfaenger = "";
        var zeitText = "";
        var felder = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var zeile in zeilen.Skip(1))
        {
            var doppelpunkt = zeile.IndexOf(':');
            // Lines with no colon, or a colon in first place, are skipped silently. Only the first
            // colon splits, so "Zeit: 12:30" yields "12:30".
            if (doppelpunkt <= 0)
            {
                continue;
            }

            var feldName = zeile[..doppelpunkt].Trim();
            var feldWert = zeile[(doppelpunkt + 1)..].Trim();
            if (string.IsNullOrWhiteSpace(feldName))
            {
                continue;
            }

            // Repeated keys keep the last value. An empty Kategorie value leaves "Unbekannt" in
            // place.
            switch (feldName.ToLowerInvariant())
            {
                case "kategorie":
                    kategorie = string.IsNullOrWhiteSpace(feldWert) ? kategorie : feldWert;
                    break;
                case "von":
                    absender = feldWert;
                    break;
                case "an":
                    empfaenger = feldWert;
                    break;
                case "zeit":
                    zeitText = feldWert;
                    break;
                default:
                    // Keys compare case-insensitively, so "Ort" and "ORT" share one entry and the
                    // later line wins.
                    felder[feldName] = feldWert;
                    break;
            }
        }

        formular = new EmpfangenesFormular(name, kategorie, absender, empfaenger, zeitText, felder);
        return true;
    }
}
