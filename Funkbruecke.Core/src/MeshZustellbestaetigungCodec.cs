/*
 * Serializes delivery confirmations to compact JSON and parses them back, reporting failure
 * through a bool and an error message rather than exceptions. Decoding accepts a record only when
 * the original packet ID, all three callsigns and a positive delivery time are present.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kodiert die kleine, menschenlesbare Zustellbestätigung als JSON-Nutzlast.
/// </summary>
public static class MeshZustellbestaetigungCodec
{
    /// <summary>
    /// Web defaults use camelCase names and read them case-insensitively, and relaxed escaping
    /// leaves non-ASCII text unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    /// <summary>
    /// Writes the record as given, without normalization or validation.
    /// </summary>
    public static string Kodiere(MeshZustellbestaetigungNutzlast nutzlast)
        => JsonSerializer.Serialize(nutzlast, JsonOptionen);

    public static bool VersucheDekodieren(string text, out MeshZustellbestaetigungNutzlast? nutzlast, out string fehler)
    {
        try
        {
            nutzlast = JsonSerializer.Deserialize<MeshZustellbestaetigungNutzlast>(text, JsonOptionen);
            if (nutzlast is null
                || string.IsNullOrWhiteSpace(nutzlast.OriginalPaketId)
                || string.IsNullOrWhiteSpace(nutzlast.UrsprungRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.ZielRufzeichen)
                || string.IsNullOrWhiteSpace(nutzlast.BestaetigerRufzeichen)
                || nutzlast.ZugestelltUnix <= 0)
            {
                fehler = "Die Mesh-Zustellbestätigung enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            fehler = "";
            return true;
        }
        catch (Exception ausnahme) when (ausnahme is JsonException or ArgumentException)
        {
            // Malformed JSON and null text, which raises ArgumentNullException and so derives from
            // ArgumentException, return false with the exception message.
            nutzlast = null;
            fehler = ausnahme.Message;
            return false;
        }
    }
}
