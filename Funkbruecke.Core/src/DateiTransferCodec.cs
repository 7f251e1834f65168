/*
 * Splits a file into indexed, Base64-encoded chunk records for radio transfer, compressing the
 * bytes first when that helps, and converts chunks and requests for missing chunks to and from
 * compact JSON. ErzeugeChunks checks the name and size, clamps the chunk size and cuts the
 * transmitted bytes into slices. Every slice shares one random file ID, the original length and a
 * CRC-16 of the uncompressed data. The two decode methods are the receiving counterpart: they
 * parse with the same JSON options, reject inconsistent metadata, and return a message instead of
 * throwing for the caught exception types.
 */
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Each chunk repeats the file-level metadata, so any single chunk identifies its file. BytesGesamt
/// is the original length, while UebertrageneBytesGesamt is the length after optional compression;
/// Kompression stays empty when the data is sent as-is.
/// </summary>
public sealed record DateiChunkNutzlast(
    string DateiId,
    string Dateiname,
    int ChunkIndex,
    int ChunkAnzahl,
    int BytesGesamt,
    ushort DateiPruefsumme,
    string DatenBase64,
    string Kompression = "",
    int UebertrageneBytesGesamt = 0);

public sealed record DateiEmpfangsErgebnis(
    string DateiId,
    string Dateiname,
    int EmpfangeneChunks,
    int ChunkAnzahl,
    int FortschrittProzent,
    IReadOnlyList<int> FehlendeChunkIndizes,
    bool Vollstaendig,
    bool PruefsummeOk,
    byte[]? Daten,
    string Meldung);

/// <summary>
/// The decoder accepts a request only if it lists at least one index and none is negative.
/// </summary>
public sealed record DateiChunkAnforderung(
    string DateiId,
    string Dateiname,
    IReadOnlyList<int> FehlendeChunkIndizes);

public static class DateiTransferCodec
{
    public const int MinimaleChunkGroesse = 40;
    public const int MaximaleChunkGroesse = 240;
    public const int StandardChunkGroesse = 120;
    /// <summary>
    /// 24 KiB, or 24576 bytes; the limit is checked against the uncompressed length.
    /// </summary>
    public const int MaximaleDateigroesseBytes = 24 * 1024;

    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading. Relaxed escaping
    /// leaves non-ASCII characters, such as umlauts in file names, unescaped, which keeps payloads
    /// shorter.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false
    };

    public static IReadOnlyList<DateiChunkNutzlast> ErzeugeChunks(
        string dateiname,
        byte[] daten,
        int chunkGroesse = StandardChunkGroesse)
    {
        if (string.IsNullOrWhiteSpace(dateiname))
        {
            throw new ArgumentException("Für die Dateiübertragung wird ein Dateiname benötigt.", nameof(dateiname));
        }

        if (daten.Length == 0)
        {
            throw new ArgumentException("Leere Dateien werden nicht als FB1-Chunks übertragen.", nameof(daten));
        }

        if (!IstDateigroesseErlaubt(daten.Length))
        {
            throw new ArgumentException(
                $"Datei ist zu groß für den aktuellen Funkbetrieb: {FormatiereDateigroesse(daten.Length)} von maximal {FormatiereDateigroesse(MaximaleDateigroesseBytes)}.",
                nameof(daten));
        }

        chunkGroesse = NormalisiereChunkGroesse(chunkGroesse);
        var kompression = NutzdatenKompression.KomprimiereAutomatisch(daten);
        // Compressed bytes are used only when the compression result reports IstKomprimiert;
        // otherwise the original array is chunked.
        var uebertragungsdaten = kompression.IstKomprimiert ? kompression.Daten : daten;
        var dateiId = Guid.NewGuid().ToString("N");
        // Example: 250 transmitted bytes at chunk size 120 give ceiling(2.08) = 3 chunks of 120,
        // 120 and 10 bytes.
        var chunkAnzahl = (int)Math.Ceiling(uebertragungsdaten.Length / (double)chunkGroesse);
        // The checksum covers the original bytes, not the compressed ones, so a receiver must
        // decompress before verifying it.
        var dateiPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(daten);
        var chunks = new List<DateiChunkNutzlast>(chunkAnzahl);

        for (var index = 0; index < chunkAnzahl; index++)
        {
            var offset = index * chunkGroesse;
            // Only the last chunk can be shorter, because it takes just the remaining bytes.
            var length = Math.Min(chunkGroesse, uebertragungsdaten.Length - offset);
            var segment = uebertragungsdaten.AsSpan(offset, length);
            chunks.Add(new DateiChunkNutzlast(
                dateiId,
                Path.GetFileName(dateiname),
                index,
                chunkAnzahl,
                daten.Length,
                dateiPruefsumme,
                Convert.ToBase64String(segment),
                kompression.IstKomprimiert ? NutzdatenKompression.Formatiere(kompression.Art) : "",
                uebertragungsdaten.Length));
        }

        return chunks;
    }

    public static int NormalisiereChunkGroesse(int chunkGroesse)
    {
        // Example: 10 becomes 40, 500 becomes 240, and 120 stays 120.
        return Math.Clamp(chunkGroesse, MinimaleChunkGroesse, MaximaleChunkGroesse);
    }

    public static bool IstDateigroesseErlaubt(long bytes)
    {
        // Zero is rejected as well as anything above the limit.
        return bytes > 0 && bytes <= MaximaleDateigroesseBytes;
    }

    public static string FormatiereDateigroesse(long bytes)
    {
        // Example: 1536 gives "1.5 KiB" with the current culture's decimal separator, while 900
        // gives "900 Byte".
        if (bytes >= 1024)
        {
            return $"{bytes / 1024d:0.#} KiB";
        }

        return $"{bytes} Byte";
    }

    public static string KodiereNutzlast(DateiChunkNutzlast chunk)
    {
        return JsonSerializer.Serialize(chunk, JsonOptionen);
    }

    public static string KodiereAnforderung(DateiChunkAnforderung anforderung)
    {
        return JsonSerializer.Serialize(anforderung, JsonOptionen);
    }

    public static bool VersucheDekodieren(
        string? nutzlast,
        out DateiChunkNutzlast? chunk,
        out string fehler)
    {
        try
        {
            // A null nutzlast makes Deserialize throw ArgumentNullException, which derives from
            // ArgumentException and is caught below.
            chunk = JsonSerializer.Deserialize<DateiChunkNutzlast>(nutzlast!, JsonOptionen);
            if (chunk is null)
            {
                fehler = "Datei-Chunk ist leer.";
                return false;
            }

            // The index must lie in the range from 0 to ChunkAnzahl minus 1. Kompression, the
            // checksum and UebertrageneBytesGesamt are not checked.
            if (string.IsNullOrWhiteSpace(chunk.DateiId) ||
                string.IsNullOrWhiteSpace(chunk.Dateiname) ||
                chunk.ChunkIndex < 0 ||
                chunk.ChunkAnzahl <= 0 ||
                chunk.ChunkIndex >= chunk.ChunkAnzahl ||
                chunk.BytesGesamt <= 0 ||
                string.IsNullOrWhiteSpace(chunk.DatenBase64))
            {
                fehler = "Datei-Chunk enthält unvollständige Metadaten.";
                chunk = null;
                return false;
            }

            // Decoding only checks that the Base64 is valid and then discards the bytes; malformed
            // text throws FormatException, which is caught below.
            _ = Convert.FromBase64String(chunk.DatenBase64);
            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is JsonException or FormatException or ArgumentException)
        {
            chunk = null;
            fehler = ex.Message;
            return false;
        }
    }

    public static bool VersucheAnforderungDekodieren(
        string? nutzlast,
        out DateiChunkAnforderung? anforderung,
        out string fehler)
    {
        try
        {
            anforderung = JsonSerializer.Deserialize<DateiChunkAnforderung>(nutzlast!, JsonOptionen);
            if (anforderung is null)
            {
                fehler = "Datei-Anforderung ist leer.";
                return false;
            }

            // Indices are checked only for being non-negative, not against a chunk count, because
            // the request carries none.
            if (string.IsNullOrWhiteSpace(anforderung.DateiId) ||
                string.IsNullOrWhiteSpace(anforderung.Dateiname) ||
                anforderung.FehlendeChunkIndizes is null ||
                anforderung.FehlendeChunkIndizes.Count == 0 ||
                anforderung.FehlendeChunkIndizes.Any(index => index < 0))
            {
                fehler = "Datei-Anforderung enthält keine gültigen Chunknummern.";
                anforderung = null;
                return false;
            }

            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException)
        {
            anforderung = null;
            fehler = ex.Message;
            return false;
        }
    }
}
