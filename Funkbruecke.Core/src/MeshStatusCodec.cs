/*
 * Serializes station status messages to JSON and reads them back. Both directions apply the same
 * normalization. Decoding rejects a blank call sign, a non-positive creation time or validity, and
 * missing neighbour or reachability lists. It then normalizes the call sign through
 * StationsProfilPruefung and reconciles the software version between the message and its profile.
 */
using System.Text.Json;
using System.Text.Encodings.Web;

namespace Funkbruecke.Core.Kern;

public static class MeshStatusCodec
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    public static string Kodiere(MeshStatusNutzlast nutzlast)
    {
        return JsonSerializer.Serialize(Normalisiere(nutzlast), JsonOptionen);
    }

    public static bool VersucheDekodieren(string text, out MeshStatusNutzlast? nutzlast, out string fehler)
    {
        try
        {
            nutzlast = JsonSerializer.Deserialize<MeshStatusNutzlast>(text, JsonOptionen);
            if (nutzlast is null
                || string.IsNullOrWhiteSpace(nutzlast.Rufzeichen)
                || nutzlast.ErzeugtUnix <= 0
                || nutzlast.GueltigSekunden <= 0
                || nutzlast.Nachbarn is null
                || nutzlast.Erreichbarkeiten is null)
            {
                fehler = "Die Mesh-Statusmeldung enthält unvollständige Daten.";
                nutzlast = null;
                return false;
            }

            // Normalization runs only after validation, so the checks above see the raw call sign.
            nutzlast = Normalisiere(nutzlast);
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

    private static MeshStatusNutzlast Normalisiere(MeshStatusNutzlast nutzlast)
    {
        // The top-level version wins when it is not blank; otherwise the profile's trimmed version
        // is used. For example, top-level " 1.2 " with a blank profile version gives "1.2" in both
        // places.
        var version = string.IsNullOrWhiteSpace(nutzlast.SoftwareVersion)
            ? nutzlast.Profil?.SoftwareVersion?.Trim() ?? ""
            : nutzlast.SoftwareVersion.Trim();
        // A blank version becomes null rather than an empty string.
        if (string.IsNullOrWhiteSpace(version))
        {
            version = null;
        }

        var profil = nutzlast.Profil;
        // The profile gets a version only when it has none. An existing profile version is left as
        // it is, even if it differs from the top-level one.
        if (profil is not null && string.IsNullOrWhiteSpace(profil.SoftwareVersion) && !string.IsNullOrWhiteSpace(version))
        {
            profil = profil with { SoftwareVersion = version };
        }

        // `with` returns a new instance, so the caller's input is not modified.
        return nutzlast with
        {
            Rufzeichen = StationsProfilPruefung.NormalisiereRufzeichen(nutzlast.Rufzeichen),
            SoftwareVersion = version,
            Profil = profil
        };
    }
}
