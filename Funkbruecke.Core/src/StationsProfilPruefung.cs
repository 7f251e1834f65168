/*
 * Checks a station profile. Bewerte normalizes the callsign and locator, adds a hint for each
 * missing or invalid field and returns a StationsProfilBewertung. Only the callsign and the
 * locator decide validity, and the other four fields only add hints. The normalizers are public
 * and can be called on their own, while locator validity comes from MaidenheadLocator.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Result of Bewerte; Hinweise is a read-only view over the list built there, and Meldung is a
/// one-line summary.
/// </summary>
public sealed record StationsProfilBewertung(
    bool IstGueltig,
    bool RufzeichenIstMeshAdresse,
    string NormalisiertesRufzeichen,
    string NormalisierterLocator,
    IReadOnlyList<string> Hinweise,
    string Meldung);

public static class StationsProfilPruefung
{
    public static StationsProfilBewertung Bewerte(StationsProfil profil)
    {
        var rufzeichen = NormalisiereRufzeichen(profil.Rufzeichen);
        var locator = NormalisiereLocator(profil.Locator);
        var hinweise = new List<string>();

        // The check runs on the normalized value, so input such as " -- " also counts as missing,
        // because no letter or digit survives normalization.
        if (string.IsNullOrWhiteSpace(rufzeichen))
        {
            hinweise.Add("Rufzeichen fehlt; ohne Rufzeichen gibt es keine Mesh-Adresse.");
        }

        if (!IstGueltigerLocator(locator))
        {
            hinweise.Add("Locator muss 6-, 8- oder 10-stellig sein, z. B. JO31MK oder JO31MK49BI.");
        }

        if (string.IsNullOrWhiteSpace(profil.OperatorName))
        {
            hinweise.Add("Operator-Name fehlt.");
        }

        if (string.IsNullOrWhiteSpace(profil.Standort))
        {
            hinweise.Add("Standort/QTH fehlt.");
        }

        if (string.IsNullOrWhiteSpace(profil.GeraeteProfil))
        {
            hinweise.Add("TRX-Angabe fehlt.");
        }

        if (string.IsNullOrWhiteSpace(profil.AntennenProfil))
        {
            hinweise.Add("Antennenangabe fehlt.");
        }

        // A profile with a callsign and a locator but no operator or antenna is still valid, and
        // in that case the message leaves those hints out.
        var istGueltig = !string.IsNullOrWhiteSpace(rufzeichen) && IstGueltigerLocator(locator);
        var meldung = istGueltig
            ? $"Stationsprofil OK: {rufzeichen} ist die Mesh-Adresse, Locator {locator}."
            : "Stationsprofil unvollständig: " + string.Join(" ", hinweise);

        return new StationsProfilBewertung(
            istGueltig,
            !string.IsNullOrWhiteSpace(rufzeichen),
            rufzeichen,
            locator,
            hinweise.AsReadOnly(),
            meldung);
    }

    public static string NormalisiereRufzeichen(string rufzeichen)
    {
        if (string.IsNullOrWhiteSpace(rufzeichen))
        {
            return string.Empty;
        }

        var builder = new System.Text.StringBuilder();
        // Example: " dl1abc/p " becomes "DL1ABC/P"; hyphens, spaces and other punctuation are
        // dropped and the slash is kept.
        var trimmed = rufzeichen.Trim().ToUpperInvariant();
        foreach (var c in trimmed)
        {
            if (char.IsLetterOrDigit(c) || c == '/')
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }

    public static string NormalisiereLocator(string locator)
    {
        if (string.IsNullOrWhiteSpace(locator))
        {
            return string.Empty;
        }

        var builder = new System.Text.StringBuilder();
        // Unlike callsigns, slashes are dropped as well, so "jo31 mk" becomes "JO31MK".
        var trimmed = locator.Trim().ToUpperInvariant();
        foreach (var c in trimmed)
        {
            if (char.IsLetterOrDigit(c))
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }

    public static bool IstGueltigerLocator(string locator) => MaidenheadLocator.IstGueltigerLocator(locator);
}
