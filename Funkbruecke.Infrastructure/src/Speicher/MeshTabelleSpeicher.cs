/*
 * Reads and writes the table of learned mesh links as one indented JSON file in a "mesh" subfolder
 * under the base folder given to the constructor. Loading and saving both keep a link only if it
 * is active, both call signs are non-blank, and it was last heard no longer ago than the given
 * maximum age. Loading returns the newest-heard links first, while saving orders them by from and
 * then to call sign, ignoring case. A missing file or a JSON null yields an empty list.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Speichert gelernte Mesh-Links getrennt vom aktiven Profil.
/// </summary>
public sealed class MeshTabelleSpeicher
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; the relaxed encoder
    /// writes umlauts and other non-ASCII characters unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _meshOrdner;
    private readonly string _dateiPfad;

    public MeshTabelleSpeicher(string basisOrdner)
    {
        _meshOrdner = Path.Combine(basisOrdner, "mesh");
        _dateiPfad = Path.Combine(_meshOrdner, "mesh-tabelle.json");
    }

    public string DateiPfad => _dateiPfad;

    public IReadOnlyList<MeshLink> LadeGueltigeLinks(DateTimeOffset jetzt, TimeSpan maximaleAlterung)
    {
        if (!File.Exists(_dateiPfad))
        {
            return [];
        }

        var text = File.ReadAllText(_dateiPfad, Encoding.UTF8);
        var daten = JsonSerializer.Deserialize<MeshTabelleDaten>(text, JsonOptionen);
        if (daten is null)
        {
            return [];
        }

        // Age check example: with jetzt at 12:00 and maximaleAlterung of 24 hours, a link last
        // heard at 11:00 the previous day is 25 hours old and is dropped; a link whose time lies
        // after jetzt gives a negative difference and is kept.
        return daten.GelernteLinks
            .Where(link => link.Aktiv
                           && !string.IsNullOrWhiteSpace(link.VonRufzeichen)
                           && !string.IsNullOrWhiteSpace(link.NachRufzeichen)
                           && jetzt - link.ZuletztGehoert <= maximaleAlterung)
            .OrderByDescending(link => link.ZuletztGehoert)
            .ToArray();
    }

    public void Speichere(
        IReadOnlyList<MeshLink> gelernteLinks,
        DateTimeOffset jetzt,
        TimeSpan maximaleAlterung)
    {
        // CreateDirectory does nothing if the folder exists, but without it the first write throws
        // because the mesh folder is missing.
        Directory.CreateDirectory(_meshOrdner);

        // The same filter as loading runs again, so stale or inactive links are removed from the
        // file on every save; duplicates are not merged.
        var bereinigt = gelernteLinks
            .Where(link => link.Aktiv
                           && !string.IsNullOrWhiteSpace(link.VonRufzeichen)
                           && !string.IsNullOrWhiteSpace(link.NachRufzeichen)
                           && jetzt - link.ZuletztGehoert <= maximaleAlterung)
            .OrderBy(link => link.VonRufzeichen, StringComparer.OrdinalIgnoreCase)
            .ThenBy(link => link.NachRufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // The stored record carries the value 1, the save time and the filtered links.
        var daten = new MeshTabelleDaten(1, jetzt, bereinigt);
        var json = JsonSerializer.Serialize(daten, JsonOptionen);
        // The whole file is replaced, so links not in gelernteLinks are gone after this call.
        File.WriteAllText(_dateiPfad, json, Encoding.UTF8);
    }
}
