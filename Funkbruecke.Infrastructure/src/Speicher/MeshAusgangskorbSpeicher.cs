/*
 * Keeps the mesh outbox as one JSON file under basisOrdner/mesh. The entries are wrapped in a
 * record that carries a schema version and the save time. Loading and saving apply the same
 * filter, so entries without PaketId, ZielRufzeichen or Weiterleitung are dropped in both
 * directions. Saving rewrites the whole file, and loading returns the entries newest first.
 */
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// This is the shape written to disk, and Speichere always writes SchemaVersion 1.
/// </summary>
public sealed record MeshAusgangskorbDaten(
    int SchemaVersion,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<MeshAusgangskorbEintrag> Eintraege);

public sealed class MeshAusgangskorbSpeicher
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _meshOrdner;
    private readonly string _dateiPfad;

    public MeshAusgangskorbSpeicher(string basisOrdner)
    {
        _meshOrdner = Path.Combine(basisOrdner, "mesh");
        _dateiPfad = Path.Combine(_meshOrdner, "mesh-ausgangskorb.json");
    }

    public string DateiPfad => _dateiPfad;

    public IReadOnlyList<MeshAusgangskorbEintrag> LadeAlle()
    {
        // A missing file counts as an empty outbox, not as an error.
        if (!File.Exists(_dateiPfad))
        {
            return Array.Empty<MeshAusgangskorbEintrag>();
        }

        var json = File.ReadAllText(_dateiPfad, Encoding.UTF8);
        var daten = JsonSerializer.Deserialize<MeshAusgangskorbDaten>(json, JsonOptionen);
        // If the file holds the JSON literal null, daten is null and the ?? turns the result into
        // an empty array.
        return daten?.Eintraege
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.PaketId) &&
                              !string.IsNullOrWhiteSpace(eintrag.ZielRufzeichen) &&
                              eintrag.Weiterleitung is not null)
            .OrderByDescending(eintrag => eintrag.AktualisiertAm)
            .ToArray()
            ?? Array.Empty<MeshAusgangskorbEintrag>();
    }

    public void Speichere(IReadOnlyList<MeshAusgangskorbEintrag> eintraege)
    {
        // WriteAllText does not create folders, so the mesh folder must exist before the write.
        Directory.CreateDirectory(_meshOrdner);
        var jetzt = DateTimeOffset.UtcNow;
        var bereinigt = eintraege
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.PaketId) &&
                              !string.IsNullOrWhiteSpace(eintrag.ZielRufzeichen) &&
                              eintrag.Weiterleitung is not null)
            .OrderBy(eintrag => eintrag.Status, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(eintrag => eintrag.AktualisiertAm)
            .ToArray();
        var daten = new MeshAusgangskorbDaten(1, jetzt, bereinigt);
        File.WriteAllText(_dateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
    }
}
