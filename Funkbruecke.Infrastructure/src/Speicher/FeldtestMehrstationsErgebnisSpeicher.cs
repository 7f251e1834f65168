/*
 * Keeps multi-station field-test results as one indented JSON file, "mehrstations-ergebnisse.json"
 * in a "feldtest-berichte" subfolder. Loading and saving both pass through BereinigeErgebnisse, so
 * callers and the file itself hold at most one result per positive case number, in ascending
 * order, with trimmed text. Speichere replaces the whole file each time, Loesche removes it, and a
 * missing file loads as an empty list.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed class FeldtestMehrstationsErgebnisSpeicher
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; the relaxed encoder
    /// keeps umlauts unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _ordner;

    public FeldtestMehrstationsErgebnisSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "feldtest-berichte");
    }

    public string DateiPfad => Path.Combine(_ordner, "mehrstations-ergebnisse.json");

    public IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> LadeAlle()
    {
        if (!File.Exists(DateiPfad))
        {
            return [];
        }

        var daten = JsonSerializer.Deserialize<FeldtestMehrstationsErgebnisDaten>(File.ReadAllText(DateiPfad, Encoding.UTF8), JsonOptionen);
        // A file containing JSON null, or one without a result list, loads as an empty list.
        return BereinigeErgebnisse(daten?.Ergebnisse ?? []);
    }

    public void Speichere(IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> ergebnisse)
    {
        Directory.CreateDirectory(_ordner);
        // Stamps schema version 1 and the current local time; results are cleaned before writing,
        // so the file never contains duplicates or case numbers of zero or below.
        var daten = new FeldtestMehrstationsErgebnisDaten(
            SchemaVersion: 1,
            GespeichertAm: DateTimeOffset.Now,
            Ergebnisse: BereinigeErgebnisse(ergebnisse));

        File.WriteAllText(DateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
    }

    public void Loesche()
    {
        if (File.Exists(DateiPfad))
        {
            File.Delete(DateiPfad);
        }
    }

    private static IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> BereinigeErgebnisse(
        IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> ergebnisse)
    {
        // For case numbers 3, 0, 1, 3 in that input order, 0 is dropped, the later entry for 3
        // wins because Last keeps input order within a group, and the result is 1, 3.
        return ergebnisse
            .Where(ergebnis => ergebnis.FallNummer > 0)
            .GroupBy(ergebnis => ergebnis.FallNummer)
            .Select(gruppe => gruppe.Last())
            .OrderBy(ergebnis => ergebnis.FallNummer)
            .Select(ergebnis => ergebnis with
            {
                Beobachtung = BereinigeText(ergebnis.Beobachtung),
                Nachweis = BereinigeText(ergebnis.Nachweis),
                Abweichung = BereinigeText(ergebnis.Abweichung)
            })
            .ToArray();
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes "", anything else is trimmed.
    /// </summary>
    private static string BereinigeText(string text)
        => string.IsNullOrWhiteSpace(text) ? "" : text.Trim();
}

/// <summary>
/// Shape of the stored JSON document: schema version, save time and the cleaned results.
/// </summary>
public sealed record FeldtestMehrstationsErgebnisDaten(
    int SchemaVersion,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<FunkbrueckeMehrstationsFeldtestErgebnis> Ergebnisse);
