/*
 * Builds packet ids of the form M-<call sign>-…, either randomly or from content. Erzeuge joins
 * the cleaned call sign, the Unix seconds in hex, the sequence number as four hex digits and eight
 * characters of a new Guid. For example, seconds 255 and sequence 10 give "-FF-000A-".
 * ErzeugeAusNutzlast hashes origin, destination, time and payload, so equal inputs yield the same
 * id.
 */
using System.Security.Cryptography;
using System.Text;

namespace Funkbruecke.Core.Kern;

public static class MeshPaketKennung
{
    public static string Erzeuge(string ursprungRufzeichen, ushort sequenznummer, DateTimeOffset jetzt)
    {
        var rufzeichen = BereinigeRufzeichen(ursprungRufzeichen);
        var zufall = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();
        return $"M-{rufzeichen}-{jetzt.ToUnixTimeSeconds():X}-{sequenznummer:X4}-{zufall}";
    }

    public static string ErzeugeAusNutzlast(MeshWeiterleitungNutzlast nutzlast, long erzeugtUnix)
    {
        var roh = string.Join("|",
            nutzlast.UrsprungRufzeichen.Trim().ToUpperInvariant(),
            nutzlast.EndzielRufzeichen.Trim().ToUpperInvariant(),
            erzeugtUnix.ToString(),
            nutzlast.Nutzlast);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(roh));
        // This keeps the first 16 hex characters, which are 64 bits of the SHA-256 hash.
        return "M-" + BereinigeRufzeichen(nutzlast.UrsprungRufzeichen) + "-" + Convert.ToHexString(hash)[..16];
    }

    private static string BereinigeRufzeichen(string rufzeichen)
    {
        // Non-alphanumeric characters are dropped and at most ten are kept, so "dl1abc-5" becomes
        // "DL1ABC5". If nothing remains, UNBEKANNT is used.
        var text = new string(rufzeichen.Where(zeichen => char.IsLetterOrDigit(zeichen)).Take(10).ToArray());
        return string.IsNullOrWhiteSpace(text) ? "UNBEKANNT" : text.ToUpperInvariant();
    }
}
