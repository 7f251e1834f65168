/*
 * Builds, normalizes, encodes and parses end-to-end ping requests and replies as one
 * pipe-separated ASCII line, and turns a received reply into a round-trip time. ErzeugeAnfrage and
 * ErzeugeAntwort create the records, Kodiere writes them, VersucheDekodieren reads them back, and
 * BerechneRtt compares the request time carried in the reply with the local receipt time. Every
 * public path sends the record through Normalisiere, so the ID, callsigns and timestamps are
 * cleaned the same way on both ends.
 */
using System.Globalization;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kompaktes Ende-zu-Ende-PING/PONG-Protokoll.
/// </summary>
public static class MeshPingCodec
{
    /// <summary>
    /// First field of every encoded line; decoding rejects any line whose first field is not
    /// exactly this value, compared case-sensitively.
    /// </summary>
    private const string KurzPraefix = "P1";

    /// <summary>
    /// Erstellt eine PING-Anfrage mit einer kurzen, eindeutigen ID.
    /// </summary>
    public static MeshPingNutzlast ErzeugeAnfrage(string ursprungRufzeichen, string zielRufzeichen, DateTimeOffset jetzt)
    {
        var ursprung = NormalisiereRufzeichen(ursprungRufzeichen);
        var ziel = NormalisiereRufzeichen(zielRufzeichen);
        var unixMs = jetzt.ToUnixTimeMilliseconds();
        // Random six-character suffix taken from the first hex digits of a fresh GUID, so two
        // requests from the same station in the same millisecond still get different IDs.
        var fortlaufend = Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        // The ID has the form P-<origin part>-<milliseconds in hex>-<suffix>. Its longest case is
        // 1+1+10+1+16+1+6 = 36 characters, so the 48-character cap in Normalisiere never trims it.
        // The request starts as a non-reply with no reply time or reply callsign.
        return Normalisiere(new MeshPingNutzlast($"P-{BereinigeIdTeil(ursprung)}-{unixMs:X}-{fortlaufend}", ursprung, ziel, unixMs, false, 0, ""));
    }

    /// <summary>
    /// Erstellt eine Antwort zur Anfrage mit der Antwortzeit des antwortenden Geräts.
    /// </summary>
    public static MeshPingNutzlast ErzeugeAntwort(MeshPingNutzlast anfrage, string antwortRufzeichen, DateTimeOffset jetzt)
    {
        ArgumentNullException.ThrowIfNull(anfrage);
        // The request is normalized first so the reply inherits a cleaned ID, callsigns and
        // request time. The reply fields are then set and the record is normalized again.
        var basis = Normalisiere(anfrage);
        return Normalisiere(basis with
        {
            IstAntwort = true,
            AntwortUnixMs = jetzt.ToUnixTimeMilliseconds(),
            AntwortRufzeichen = NormalisiereRufzeichen(antwortRufzeichen)
        });
    }

    /// <summary>
    /// Kodiert PING/PONG in einer einzigen kompakten ASCII-Zeile mit festen Schlüsseln:
    /// <c>P1|i=ID|u=Ursprung|z=Ziel|t=RequestUnixMs</c> und optional
    /// <c>|a=1|r=ZielImPong|m=ResponseUnixMs</c>.
    /// </summary>
    public static string Kodiere(MeshPingNutzlast nutzlast)
    {
        // Normalizing before writing keeps the ID free of '|' and '=' and clears the reply fields
        // on requests. A reply with an empty responder callsign still writes r= with nothing after
        // it.
        var wert = Normalisiere(nutzlast);
        var teile = new List<string>
        {
            KurzPraefix,
            "i=" + wert.PingId,
            "u=" + wert.UrsprungRufzeichen,
            "z=" + wert.ZielRufzeichen,
            "t=" + wert.AnfrageUnixMs.ToString(CultureInfo.InvariantCulture)
        };
        // Only replies carry the three extra fields, so a request line has exactly five fields.
        if (wert.IstAntwort)
        {
            teile.Add("a=1");
            teile.Add("r=" + wert.AntwortRufzeichen);
            teile.Add("m=" + wert.AntwortUnixMs.ToString(CultureInfo.InvariantCulture));
        }

        return string.Join('|', teile);
    }

    public static bool VersucheDekodieren(string text, out MeshPingNutzlast? nutzlast, out string fehler)
    {
        nutzlast = null;
        fehler = "";
        if (string.IsNullOrWhiteSpace(text))
        {
            fehler = "Leere Mesh-PING-Nutzlast.";
            return false;
        }

        // Empty segments and surrounding whitespace are dropped, so a trailing pipe or spaces
        // around fields are tolerated.
        var teile = text.Trim().Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (teile.Length == 0 || !teile[0].Equals(KurzPraefix, StringComparison.Ordinal))
        {
            fehler = "Kein Mesh-PING-Kurzformat.";
            return false;
        }

        var werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var teil in teile.Skip(1))
        {
            var trenner = teil.IndexOf('=', StringComparison.Ordinal);
            // Keys match case-insensitively. A segment without '=' or starting with '=' is
            // ignored, and a repeated key keeps its last value.
            if (trenner > 0) werte[teil[..trenner]] = teil[(trenner + 1)..];
        }

        try
        {
            // Only the exact value 1 marks a reply; any other value, or a missing a, reads as a
            // request.
            var antwort = werte.TryGetValue("a", out var antwortText) && antwortText == "1";
            // An m field is parsed whenever it is present, so a malformed m fails the whole decode
            // even for a request. For non-replies Normalisiere later zeroes the parsed value.
            var antwortUnix = werte.TryGetValue("m", out var antwortUnixText) ? ParseLong(antwortUnixText, "Antwortzeit") : 0;
            // i, u, z and t are required. A missing or blank one makes Hole throw
            // ArgumentException, and a non-numeric t makes ParseLong throw FormatException; both
            // are caught below.
            nutzlast = Normalisiere(new MeshPingNutzlast(
                Hole(werte, "i"),
                Hole(werte, "u"),
                Hole(werte, "z"),
                ParseLong(Hole(werte, "t"), "Anfragezeit"),
                antwort,
                antwortUnix,
                werte.TryGetValue("r", out var antwortZiel) ? antwortZiel : string.Empty));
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
    /// Berechnet die gemessene Rundreisezeit aus Empfangszeit und Anfragezeit. Negative Zeitdifferenzen
    /// werden auf null begrenzt.
    /// </summary>
    public static MeshPingRttErgebnis? BerechneRtt(MeshPingNutzlast antwort, DateTimeOffset empfangenAm)
    {
        var wert = Normalisiere(antwort);
        // Returns null for requests and for replies without a positive request time, since there
        // is nothing to measure.
        if (!wert.IstAntwort || wert.AnfrageUnixMs <= 0) return null;
        // Only the request time carried back in the reply and the local receipt time are used; the
        // responder's AntwortUnixMs does not enter. Example: sent at 1000 and received at 1250
        // gives 250 ms, received at 900 gives 0, and anything above 3,600,000 ms is capped there,
        // which keeps the int cast in range.
        var rttMs = (int)Math.Clamp(empfangenAm.ToUnixTimeMilliseconds() - wert.AnfrageUnixMs, 0, 3_600_000);
        return new MeshPingRttErgebnis(wert.PingId, wert.ZielRufzeichen, rttMs, $"PING {wert.ZielRufzeichen}: RTT {rttMs} ms.");
    }

    /// <summary>
    /// Brings any record into the canonical form shared by creation, encoding and decoding.
    /// </summary>
    private static MeshPingNutzlast Normalisiere(MeshPingNutzlast nutzlast)
    {
        var ursprung = NormalisiereRufzeichen(nutzlast.UrsprungRufzeichen);
        var ziel = NormalisiereRufzeichen(nutzlast.ZielRufzeichen);
        var antwortZiel = NormalisiereRufzeichen(nutzlast.AntwortRufzeichen);
        // The ID is trimmed, upper-cased, reduced to letters, digits, '-' and '_', and cut to 48
        // characters, so it can never contain the '|' or '=' separators.
        var id = new string((nutzlast.PingId ?? string.Empty).Trim().ToUpperInvariant().Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen == '-' || zeichen == '_').Take(48).ToArray());
        // An ID that is empty after cleaning is rebuilt from the origin and the request time,
        // without a random suffix; for example, origin part ABC and time 255 ms give P-ABC-FF.
        if (id.Length == 0) id = $"P-{BereinigeIdTeil(ursprung)}-{Math.Max(nutzlast.AnfrageUnixMs, 0):X}";
        return nutzlast with
        {
            PingId = id,
            UrsprungRufzeichen = ursprung,
            ZielRufzeichen = ziel,
            AnfrageUnixMs = Math.Max(nutzlast.AnfrageUnixMs, 0),
            AntwortUnixMs = nutzlast.IstAntwort ? Math.Max(nutzlast.AntwortUnixMs, 0) : 0,
            AntwortRufzeichen = nutzlast.IstAntwort ? antwortZiel : string.Empty
        };
    }

    private static string Hole(Dictionary<string, string> werte, string kuerzel)
        => werte.TryGetValue(kuerzel, out var text) && !string.IsNullOrWhiteSpace(text)
            ? text
            : throw new ArgumentException($"Mesh-PING-Kurzformat: Pflichtfeld {kuerzel} fehlt.");

    private static long ParseLong(string text, string feld)
        => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert)
            ? wert
            : throw new FormatException($"Mesh-PING-Kurzformat: {feld} ist keine Zahl.");

    /// <summary>
    /// Delegates to the shared station-profile callsign normalization.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen) => StationsProfilPruefung.NormalisiereRufzeichen(rufzeichen);

    private static string BereinigeIdTeil(string? rufzeichen)
    {
        // Keeps at most the first ten letters or digits of the callsign. Null, empty or a callsign
        // with none of them yields UNBEKANNT.
        var wert = new string((rufzeichen ?? string.Empty).Where(char.IsLetterOrDigit).Take(10).ToArray());
        return string.IsNullOrWhiteSpace(wert) ? "UNBEKANNT" : wert.ToUpperInvariant();
    }
}
