/*
 * Converts a mesh error reply to compact JSON and back. It uses web defaults, which give camelCase
 * names and case-insensitive reading, and relaxed escaping, which keeps non-ASCII text literal.
 * Decoding reports failure through its return value and a message rather than by throwing. It
 * fails on malformed JSON, on a blank id or call sign or error code, and on a time that is not
 * positive.
 */
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Funkbruecke.Core.Kern;

public static class MeshFehlerCodec
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    public static string Kodiere(MeshFehlerNutzlast nutzlast)
    {
        return JsonSerializer.Serialize(nutzlast, JsonOptionen);
    }

    public static bool VersucheDekodieren(string text, out MeshFehlerNutzlast? nutzlast, out string fehler)
    {
        try
        {
            nutzlast = JsonSerializer.Deserialize<MeshFehlerNutzlast>(text, JsonOptionen);
            // A JSON literal null deserializes to null, so it is rejected here the same way as an
            // incomplete reply.
            if (nutzlast is null
                || string.IsNullOrWhiteSpace(nutzlast.OriginalPaketId)
                || string.IsNullOrWhiteSpace(nutzlast.UrsprungRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.ZielRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.MelderRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.FehlerCode)
                || nutzlast.FehlerUnix <= 0)
            {
                fehler = "Die Mesh-Fehlerantwort enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException)
        {
            // A null text makes Deserialize throw ArgumentNullException, which is an
            // ArgumentException, so it also ends up here.
            nutzlast = null;
            fehler = ex.Message;
            return false;
        }
    }
}
