/*
 * Turns mesh forwarding records into a compact pipe-separated M2 line and reads that line back,
 * falling back to the older JSON form for input that does not start with M2|. Both encoders and
 * both decode paths pass the record through Normalisiere, which fills in the creation time,
 * lifetime, packet ID and payload kind and upper-cases the callsigns. Free text and unknown
 * payload kinds travel as URL-safe unpadded Base64, so they cannot clash with the '|' and ','
 * separators. IstAbgelaufen applies the same lifetime bounds as Normalisiere when it checks
 * expiry.
 */
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kodiert Mesh-Weiterleitungen als Nutzlast.
/// </summary>
public static class MeshWeiterleitungCodec
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. Relaxed escaping writes
    /// umlauts and other non-ASCII text unescaped, and null properties are omitted.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    private const string KurzPraefix = "M2";

    /// <summary>
    /// Kodiert die Weiterleitung im kompakten Kurzformat.
    /// </summary>
    public static string Kodiere(MeshWeiterleitungNutzlast nutzlast) => KodiereKurz(Normalisiere(nutzlast, DateTimeOffset.UtcNow));

    /// <summary>
    /// Dekodiert sowohl das kompakte Kurzformat als auch ältere JSON-Nutzlasten.
    /// </summary>
    public static bool VersucheDekodieren(string text, out MeshWeiterleitungNutzlast? nutzlast, out string fehler)
    {
        // The short form is tried first, and on success the JSON path is never reached.
        if (VersucheKurzDekodieren(text, out nutzlast, out fehler)) return true;
        // Input that starts with M2| but fails to parse is reported with the short-form error
        // instead of being retried as JSON.
        if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("M2|", StringComparison.Ordinal)) return false;

        try
        {
            nutzlast = JsonSerializer.Deserialize<MeshWeiterleitungNutzlast>(text, JsonOptionen);
            // Required fields are checked before Normalisiere, because it trims the callsigns and
            // enumerates the path and so needs them non-null. Negative hop counts are also
            // rejected here.
            if (nutzlast is null
                || string.IsNullOrWhiteSpace(nutzlast.EndzielRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.UrsprungRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.Nutzlast)
                || nutzlast.Pfad is null
                || nutzlast.RestHops < 0)
            {
                fehler = "Die Mesh-Weiterleitung enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            nutzlast = Normalisiere(nutzlast, DateTimeOffset.UtcNow);
            fehler = "";
            return true;
        }
        catch (Exception ausnahme) when (ausnahme is JsonException or ArgumentException)
        {
            // Malformed JSON and null text end here, with the exception message as the error; null
            // text works this way because ArgumentNullException derives from ArgumentException.
            nutzlast = null;
            fehler = ausnahme.Message;
            return false;
        }
    }

    /// <summary>
    /// Liefert die frühere JSON-Repräsentation.
    /// </summary>
    public static string KodiereJson(MeshWeiterleitungNutzlast nutzlast) => JsonSerializer.Serialize(Normalisiere(nutzlast, DateTimeOffset.UtcNow), JsonOptionen);

    /// <summary>
    /// Normalisiert Rufzeichen, Pfad und Laufzeit, damit Hash und Serialisierung deterministisch sind.
    /// </summary>
    public static MeshWeiterleitungNutzlast Normalisiere(MeshWeiterleitungNutzlast nutzlast, DateTimeOffset jetzt)
    {
        // A missing or non-positive creation time is replaced with the current time in seconds. A
        // positive one is kept, so normalizing an already normalized record leaves its time
        // unchanged.
        var erzeugtUnix = nutzlast.ErzeugtUnix > 0 ? nutzlast.ErzeugtUnix : jetzt.ToUnixTimeSeconds();
        // Lifetime defaults to 1800 s when it is not positive and is otherwise clamped to
        // 60..86400 s; for example, 30 becomes 60 and 100000 becomes 86400.
        var g = nutzlast.GueltigSekunden > 0 ? Math.Clamp(nutzlast.GueltigSekunden, 60, 86400) : 1800;
        // A missing packet ID is derived by MeshPaketKennung from the record and the creation time
        // just chosen, while a given ID is only trimmed.
        var id = string.IsNullOrWhiteSpace(nutzlast.PaketId) ? MeshPaketKennung.ErzeugeAusNutzlast(nutzlast, erzeugtUnix) : nutzlast.PaketId.Trim();
        // Callsigns are trimmed and upper-cased, and a blank payload kind becomes Text. RestHops
        // and the payload text pass through unchanged.
        return nutzlast with
        {
            EndzielRufzeichen = nutzlast.EndzielRufzeichen.Trim().ToUpperInvariant(),
            UrsprungRufzeichen = nutzlast.UrsprungRufzeichen.Trim().ToUpperInvariant(),
            Pfad = nutzlast.Pfad.Where(rufzeichen => !string.IsNullOrWhiteSpace(rufzeichen))
                .Select(rufzeichen => rufzeichen.Trim().ToUpperInvariant()).ToArray(),
            PaketId = id,
            ErzeugtUnix = erzeugtUnix,
            GueltigSekunden = g,
            NutzlastArt = string.IsNullOrWhiteSpace(nutzlast.NutzlastArt) ? "Text" : nutzlast.NutzlastArt.Trim()
        };
    }

    /// <summary>
    /// Prüft, ob das Paket abgelaufen ist.
    /// </summary>
    public static bool IstAbgelaufen(MeshWeiterleitungNutzlast nutzlast, DateTimeOffset jetzt)
    {
        // Records without a positive creation time never count as expired.
        if (nutzlast.ErzeugtUnix <= 0) return false;
        // Uses the same 60..86400 s bounds as Normalisiere with a strict comparison. For example,
        // a record created at 1000 with lifetime 30 expires only after 1060, not at 1060 itself.
        return DateTimeOffset.FromUnixTimeSeconds(nutzlast.ErzeugtUnix).AddSeconds(Math.Clamp(nutzlast.GueltigSekunden, 60, 86400)) < jetzt;
    }

    private static string KodiereKurz(MeshWeiterleitungNutzlast nutzlast)
    {
        // Fields are written in a fixed order with every field present. Only the payload text and
        // unknown kinds are Base64-encoded, so callsigns and the packet ID are written as they
        // are.
        return string.Join('|', KurzPraefix,
            "z=" + nutzlast.EndzielRufzeichen,
            "u=" + nutzlast.UrsprungRufzeichen,
            "p=" + string.Join(',', nutzlast.Pfad),
            "h=" + nutzlast.RestHops.ToString(CultureInfo.InvariantCulture),
            "i=" + nutzlast.PaketId,
            "t=" + nutzlast.ErzeugtUnix.ToString(CultureInfo.InvariantCulture),
            "g=" + nutzlast.GueltigSekunden.ToString(CultureInfo.InvariantCulture),
            "a=" + KodiereArt(nutzlast.NutzlastArt),
            "n=" + KodiereText(nutzlast.Nutzlast));
    }

    private static bool VersucheKurzDekodieren(string text, out MeshWeiterleitungNutzlast? nutzlast, out string fehler)
    {
        nutzlast = null;
        fehler = "";
        if (string.IsNullOrWhiteSpace(text))
        {
            fehler = "Leere Mesh-Nutzlast.";
            return false;
        }

        // Unlike the ping parser, this split keeps empty segments and does not trim them.
        var teile = text.Trim().Split('|');
        if (teile.Length == 0 || !teile[0].Equals(KurzPraefix, StringComparison.Ordinal))
        {
            fehler = "Kein Mesh-Kurzformat.";
            return false;
        }

        var werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var teil in teile.Skip(1))
        {
            var trenner = teil.IndexOf('=', StringComparison.Ordinal);
            if (trenner > 0) werte[teil[..trenner]] = teil[(trenner + 1)..];
        }

        try
        {
            var ziel = Hole(werte, "z");
            var ursprung = Hole(werte, "u");
            // n is Base64-decoded right away, and invalid Base64 throws FormatException, which
            // fails the decode.
            var nutzlastText = DekodiereText(Hole(werte, "n"));
            // p must be present but may be empty. An empty path is written as p= and splits to an
            // empty array, which is why this field bypasses Hole.
            var pfad = (werte.TryGetValue("p", out var pfadText) ? pfadText : throw new ArgumentException("Mesh-Kurzformat: Pflichtfeld p fehlt.")).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var hops = ParseInt(Hole(werte, "h"), "Rest-Hops");
            var erzeugt = ParseLong(Hole(werte, "t"), "Erzeugt-Zeit");
            var gueltig = ParseInt(Hole(werte, "g"), "Gültigkeit");
            var art = DekodiereArt(Hole(werte, "a"));
            var id = Hole(werte, "i");
            // Parsed values go through Normalisiere, so a lifetime outside 60..86400 or a
            // non-positive creation time is corrected rather than rejected.
            nutzlast = Normalisiere(new MeshWeiterleitungNutzlast(ziel, ursprung, pfad, hops, nutzlastText, id, erzeugt, gueltig, art), DateTimeOffset.UtcNow);
            fehler = "";
            return true;
        }
        catch (Exception ausnahme) when (ausnahme is ArgumentException or FormatException)
        {
            nutzlast = null;
            fehler = ausnahme.Message;
            return false;
        }
    }

    /// <summary>
    /// Missing or blank values throw ArgumentException, which VersucheKurzDekodieren turns into a
    /// false result.
    /// </summary>
    private static string Hole(Dictionary<string, string> werte, string kuerzel)
        => werte.TryGetValue(kuerzel, out var text) && !string.IsNullOrWhiteSpace(text)
            ? text
            : throw new ArgumentException($"Mesh-Kurzformat: Pflichtfeld {kuerzel} fehlt.");

    private static int ParseInt(string text, string feld)
        => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert) ? wert : throw new FormatException($"Mesh-Kurzformat: {feld} ist keine Zahl.");

    private static long ParseLong(string text, string feld)
        => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert) ? wert : throw new FormatException($"Mesh-Kurzformat: {feld} ist keine Zahl.");

    /// <summary>
    /// Encodes the UTF-8 bytes as Base64, strips the '=' padding and swaps '+' and '/' for '-' and
    /// '_', so the result never contains '|', ',' or '='.
    /// </summary>
    private static string KodiereText(string? text)
        => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string DekodiereText(string text)
    {
        var mitPadding = text.Replace('-', '+').Replace('_', '/');
        // Restores padding to a multiple of four: 6 characters get 2 '=' and 8 get none. A length
        // leaving remainder 1 cannot be valid Base64, and FromBase64String then throws
        // FormatException.
        mitPadding = mitPadding.PadRight(mitPadding.Length + (4 - mitPadding.Length % 4) % 4, '=');
        return Encoding.UTF8.GetString(Convert.FromBase64String(mitPadding));
    }

    /// <summary>
    /// Known kinds map to one letter, and any other non-empty kind is Base64-encoded. A non-empty
    /// string encodes to at least two characters, so it cannot be mistaken for a one-letter code.
    /// </summary>
    private static string KodiereArt(string art) => art switch
    {
        "Text" => "T",
        "DateiChunk" => "C",
        "DateiNack" => "N",
        "HopBestaetigung" => "H",
        "Zustellbestaetigung" => "A",
        "Fehler" => "E",
        "Ping" => "P",
        "Pong" => "O",
        _ => KodiereText(art)
    };

    /// <summary>
    /// Exact, case-sensitive reverse of KodiereArt; a lowercase t, for instance, is treated as
    /// Base64.
    /// </summary>
    private static string DekodiereArt(string art) => art switch
    {
        "T" => "Text",
        "C" => "DateiChunk",
        "N" => "DateiNack",
        "H" => "HopBestaetigung",
        "A" => "Zustellbestaetigung",
        "E" => "Fehler",
        "P" => "Ping",
        "O" => "Pong",
        _ => DekodiereText(art)
    };
}
