/*
 * Keeps pending file send jobs in one JSON file in a "dateien" subfolder of the base folder.
 * Speichere replaces the whole file with the given chunk lists, and each list becomes one entry
 * stamped with the same save time. LadeAlle reads the file back and drops incomplete entries. Only
 * the file path is shared between the two methods; nothing is held in memory between calls.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

/// <summary>
/// Persistiert offene Datei-Sendejobs als Self-Contained(=vollständige)-Paketsätze.
/// </summary>
public sealed class DateiSendePufferSpeicher
{
  /// <summary>
  /// Web defaults write camelCase names and read names case-insensitively. Relaxed escaping writes
  /// non-ASCII characters such as umlauts in file names unescaped.
  /// </summary>
  private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
  {
    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    WriteIndented = true,
  };

  private readonly string _dateiOrdner;
  private readonly string _dateiPfad;

  public DateiSendePufferSpeicher(string basisOrdner)
  {
    _dateiOrdner = Path.Combine(basisOrdner, "dateien");
    _dateiPfad = Path.Combine(_dateiOrdner, "datei-sendepuffer.json");
  }

  public string DateiPfad => _dateiPfad;

  public IReadOnlyList<DateiSendePufferEintrag> LadeAlle()
  {
    if (!File.Exists(_dateiPfad))
    {
      return Array.Empty<DateiSendePufferEintrag>();
    }

    var json = File.ReadAllText(_dateiPfad, Encoding.UTF8);
    var daten = JsonSerializer.Deserialize<DateiSendePufferDaten>(json, JsonOptionen);
    // Entries without an id, a name or chunks are skipped. OrderByDescending is stable, so entries
    // from one Speichere call, which share a timestamp, keep their name order.
    return daten?.Eintraege
        .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.DateiId)
            && !string.IsNullOrWhiteSpace(eintrag.Dateiname)
            && eintrag.Chunks.Count > 0)
        .OrderByDescending(eintrag => eintrag.GespeichertAm)
        .ToArray()
        ?? Array.Empty<DateiSendePufferEintrag>();
  }

  public void Speichere(IEnumerable<IReadOnlyList<DateiChunkNutzlast>> dateien)
  {
    Directory.CreateDirectory(_dateiOrdner);
    var jetzt = DateTimeOffset.UtcNow;
    // A list is dropped if it is empty or if its first chunk lacks an id or a name. The first
    // chunk alone decides the file's identity. When ids repeat, compared case-insensitively, only
    // the first list is kept, and its chunks are sorted by ChunkIndex.
    var eintraege = dateien
        .Where(chunks => chunks.Count > 0
            && !string.IsNullOrWhiteSpace(chunks[0].DateiId)
            && !string.IsNullOrWhiteSpace(chunks[0].Dateiname))
        .GroupBy(chunks => chunks[0].DateiId, StringComparer.OrdinalIgnoreCase)
        .Select(gruppe => gruppe.First())
        .Select(chunks => new DateiSendePufferEintrag(
            chunks[0].DateiId,
            chunks[0].Dateiname,
            jetzt,
            chunks.OrderBy(chunk => chunk.ChunkIndex).ToArray()))
        .OrderBy(eintrag => eintrag.Dateiname, StringComparer.OrdinalIgnoreCase)
        .ToArray();

    var daten = new DateiSendePufferDaten(1, jetzt, eintraege);
    File.WriteAllText(_dateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
  }
}
