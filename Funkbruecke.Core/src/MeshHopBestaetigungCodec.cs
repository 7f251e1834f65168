/*
 * Encodes hop acknowledgements in a pipe-separated short form or as JSON, and decodes either one.
 * The short form starts with H2 and is followed by key=value fields. Call signs are trimmed and
 * upper-cased, and the message is base64url-encoded so that it can hold any text. Decoding tries
 * the short form first. Text that begins with H2| but fails there is rejected and not retried as
 * JSON; any other text goes to the JSON reader. Both paths finish with the same completeness
 * check.
 */
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public static class MeshHopBestaetigungCodec
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    /// <summary>
    /// This must be the exact first pipe field. VersucheDekodieren also matches it as the literal
    /// "H2|", so the two must change together.
    /// </summary>
    private const string KurzPraefix = "H2";

    public static string Kodiere(MeshHopBestaetigungNutzlast nutzlast)
    {
        // Only the message is escaped; the other values are written raw between pipes. For
        // example, message "Hi" becomes "m=SGk", and " dl1abc " becomes "u=DL1ABC".
        return string.Join('|',
            KurzPraefix,
            "i=" + nutzlast.OriginalPaketId.Trim(),
            "u=" + nutzlast.UrsprungRufzeichen.Trim().ToUpperInvariant(),
            "z=" + nutzlast.ZielRufzeichen.Trim().ToUpperInvariant(),
            "v=" + nutzlast.VorherigerHopRufzeichen.Trim().ToUpperInvariant(),
            "b=" + nutzlast.BestaetigerRufzeichen.Trim().ToUpperInvariant(),
            "t=" + nutzlast.BestaetigtUnix.ToString(CultureInfo.InvariantCulture),
            "p=" + nutzlast.Pfad.Trim(),
            "m=" + KodiereText(nutzlast.Meldung));
    }

    /// <summary>
    /// This is the JSON alternative to the short form, which VersucheDekodieren reads as its
    /// fallback.
    /// </summary>
    public static string KodiereJson(MeshHopBestaetigungNutzlast nutzlast)
    {
        return JsonSerializer.Serialize(nutzlast, JsonOptionen);
    }

    public static bool VersucheDekodieren(string? text, out MeshHopBestaetigungNutzlast? nutzlast, out string fehler)
    {
        // When this fails, nutzlast is null and fehler holds the short-form message, which the H2|
        // branch below returns unchanged.
        if (VersucheKurzDekodieren(text, out nutzlast, out fehler))
        {
            return true;
        }

        if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("H2|", StringComparison.Ordinal))
        {
            return false;
        }

        try
        {
            // A null text reaches this point and makes Deserialize throw ArgumentNullException,
            // which the ArgumentException filter turns into false.
            nutzlast = JsonSerializer.Deserialize<MeshHopBestaetigungNutzlast>(text!, JsonOptionen);
            if (!IstVollstaendig(nutzlast))
            {
                fehler = "Die Mesh-Hop-Bestätigung enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException)
        {
            nutzlast = null;
            fehler = ex.Message;
            return false;
        }
    }

    private static bool VersucheKurzDekodieren(string? text, out MeshHopBestaetigungNutzlast? nutzlast, out string fehler)
    {
        nutzlast = null;
        fehler = "";
        if (string.IsNullOrWhiteSpace(text))
        {
            fehler = "Leere Mesh-Hop-Bestätigung.";
            return false;
        }

        var teile = text.Trim().Split('|');
        if (teile.Length == 0 || !teile[0].Equals(KurzPraefix, StringComparison.Ordinal))
        {
            fehler = "Kein Mesh-Hop-Kurzformat.";
            return false;
        }

        // Keys match case-insensitively, and a repeated key keeps its last value. Parts with no
        // '=' or a leading '=' are ignored. Only the first '=' splits a part, so a value may
        // contain further '=' characters.
        var werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var teil in teile.Skip(1))
        {
            var index = teil.IndexOf('=', StringComparison.Ordinal);
            if (index > 0)
            {
                werte[teil[..index]] = teil[(index + 1)..];
            }
        }

        try
        {
            // Hole throws for a missing or blank field, and ParseLong throws for a non-numeric
            // time. FromBase64String throws FormatException for a malformed m value. The catch
            // below handles all of these.
            nutzlast = new MeshHopBestaetigungNutzlast(
                Hole(werte, "i"),
                Hole(werte, "u"),
                Hole(werte, "z"),
                Hole(werte, "v"),
                Hole(werte, "b"),
                ParseLong(Hole(werte, "t"), "Bestätigt-Zeit"),
                HoleVorhanden(werte, "p"),
                DekodiereText(HoleVorhanden(werte, "m")));
            // The time must be greater than zero. Hole has already rejected blank fields; path
            // and message only need to be present, so an empty message can be decoded.
            if (!IstVollstaendig(nutzlast))
            {
                fehler = "Die Mesh-Hop-Bestätigung enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException)
        {
            nutzlast = null;
            fehler = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Both decoders share this check. Path and message are not checked, so either may be empty.
    /// </summary>
    private static bool IstVollstaendig(MeshHopBestaetigungNutzlast? nutzlast)
    {
        return nutzlast is not null
            && !string.IsNullOrWhiteSpace(nutzlast.OriginalPaketId)
            && !string.IsNullOrWhiteSpace(nutzlast.UrsprungRufzeichen)
            && !string.IsNullOrWhiteSpace(nutzlast.ZielRufzeichen)
            && !string.IsNullOrWhiteSpace(nutzlast.VorherigerHopRufzeichen)
            && !string.IsNullOrWhiteSpace(nutzlast.BestaetigerRufzeichen)
            && nutzlast.BestaetigtUnix > 0;
    }

    private static string Hole(Dictionary<string, string> werte, string kuerzel)
    {
        if (!werte.TryGetValue(kuerzel, out var wert) || string.IsNullOrWhiteSpace(wert))
        {
            throw new ArgumentException($"Mesh-Hop-Kurzformat: Pflichtfeld {kuerzel} fehlt.");
        }

        return wert;
    }

    /// <summary>
    /// Unlike Hole, this accepts an empty value, so "p=" decodes to an empty path. The key itself
    /// must still be present.
    /// </summary>
    private static string HoleVorhanden(Dictionary<string, string> werte, string kuerzel)
    {
        if (!werte.TryGetValue(kuerzel, out var wert))
        {
            throw new ArgumentException($"Mesh-Hop-Kurzformat: Pflichtfeld {kuerzel} fehlt.");
        }

        return wert;
    }

    /// <summary>
    /// NumberStyles.Integer allows surrounding whitespace and a leading sign. A negative time
    /// parses here and is then rejected by IstVollstaendig.
    /// </summary>
    private static long ParseLong(string text, string feld)
    {
        if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert))
        {
            throw new FormatException($"Mesh-Hop-Kurzformat: {feld} ist keine Zahl.");
        }

        return wert;
    }

    private static string KodiereText(string? text)
    {
        // This is unpadded base64url: "Hi" gives "SGk=", which is stored as "SGk". A null message
        // encodes as empty and decodes back as an empty string, not null.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty))
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    private static string DekodiereText(string text)
    {
        var normal = text.Replace('-', '+').Replace('_', '/');
        // This restores '=' padding to a multiple of four: length 3 gets one, length 2 gets two,
        // and length 0 gets none. The outer % 4 stops an aligned length from gaining four.
        normal = normal.PadRight(normal.Length + ((4 - (normal.Length % 4)) % 4), '=');
        return Encoding.UTF8.GetString(Convert.FromBase64String(normal));
    }
}
