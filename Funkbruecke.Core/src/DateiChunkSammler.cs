/*
 * Reassembles files that arrive split into numbered Base64 chunks, grouping them
 * case-insensitively by file id. The first chunk seen for an id creates a per-file buffer. That
 * chunk fixes the chunk count, the sizes, the checksum and the compression for all later chunks. A
 * result is built after every chunk: progress and missing indices while the file is incomplete.
 * Once complete, the joined bytes are decompressed when Brotli was announced, then checked against
 * both lengths and a CRC-16-CCITT. Buffers are never removed from the dictionary, so a repeated
 * chunk re-reports the finished file.
 */
namespace Funkbruecke.Core.Kern;

public sealed class DateiChunkSammler
{
    private readonly Dictionary<string, EmpfangeneDatei> _dateien = new(StringComparer.OrdinalIgnoreCase);

    public DateiEmpfangsErgebnis Uebernehme(DateiChunkNutzlast chunk)
    {
        // Rejects bad headers before any buffer exists, so no buffer is stored for them. Indices
        // are zero-based, so index 5 with count 5 is refused, as is any count of 0.
        if (chunk.ChunkAnzahl <= 0 || chunk.ChunkIndex < 0 || chunk.ChunkIndex >= chunk.ChunkAnzahl)
        {
            return new DateiEmpfangsErgebnis(
                chunk.DateiId,
                chunk.Dateiname,
                0,
                0,
                0,
                Array.Empty<int>(),
                false,
                false,
                [],
                $"Datei {chunk.Dateiname}: ungültige Chunk-Angaben ({chunk.ChunkIndex}/{chunk.ChunkAnzahl}).");
        }

        // A later chunk with a different count is dropped inside EmpfangeneDatei.Uebernehme, but
        // it still produces a progress result.
        if (!_dateien.TryGetValue(chunk.DateiId, out var empfangen))
        {
            empfangen = new EmpfangeneDatei(chunk);
            _dateien[chunk.DateiId] = empfangen;
        }

        empfangen.Uebernehme(chunk);
        return empfangen.ErzeugeErgebnis();
    }

    private sealed class EmpfangeneDatei
    {
        /// <summary>
        /// One slot per chunk, where null means not yet received; a duplicate index overwrites its
        /// slot.
        /// </summary>
        private readonly byte[]?[] _chunks;
        private readonly int _originalBytesGesamt;
        private readonly int _uebertrageneBytesGesamt;
        private readonly ushort _dateiPruefsumme;
        private readonly NutzdatenKompressionsart _kompression;

        public EmpfangeneDatei(DateiChunkNutzlast ersterChunk)
        {
            DateiId = ersterChunk.DateiId;
            Dateiname = ersterChunk.Dateiname;
            _chunks = new byte[ersterChunk.ChunkAnzahl][];
            _originalBytesGesamt = ersterChunk.BytesGesamt;
            // A transfer size of 0 or less falls back to the original size, which is the
            // uncompressed case where both sizes are equal.
            _uebertrageneBytesGesamt = ersterChunk.UebertrageneBytesGesamt > 0
                ? ersterChunk.UebertrageneBytesGesamt
                : ersterChunk.BytesGesamt;
            _dateiPruefsumme = ersterChunk.DateiPruefsumme;
            _kompression = ParseKompression(ersterChunk.Kompression);
        }

        public string DateiId { get; }
        public string Dateiname { get; }

        public void Uebernehme(DateiChunkNutzlast chunk)
        {
            // This id comparison is ordinal and case-sensitive, unlike the dictionary lookup, so a
            // chunk whose id differs only in case from the first is ignored.
            if (chunk.DateiId != DateiId
                || chunk.ChunkAnzahl != _chunks.Length
                || chunk.ChunkIndex < 0
                || chunk.ChunkIndex >= _chunks.Length)
            {
                return;
            }

            // Invalid Base64 throws a FormatException, which is not caught here and leaves the
            // slot empty.
            _chunks[chunk.ChunkIndex] = Convert.FromBase64String(chunk.DatenBase64);
        }

        public DateiEmpfangsErgebnis ErzeugeErgebnis()
        {
            var empfangen = _chunks.Count(chunk => chunk is not null);
            var fehlendeChunks = Enumerable.Range(0, _chunks.Length).Where(index => _chunks[index] is null).ToArray();
            // Example: 3 of 8 chunks gives 37.5, which Math.Round rounds to the even value 38.
            var fortschrittProzent = (int)Math.Round(empfangen / (double)_chunks.Length * 100);

            if (empfangen < _chunks.Length)
            {
                return new DateiEmpfangsErgebnis(
                    DateiId,
                    Dateiname,
                    empfangen,
                    _chunks.Length,
                    fortschrittProzent,
                    fehlendeChunks,
                    false,
                    false,
                    [],
                    $"Datei {Dateiname}: {empfangen}/{_chunks.Length} Chunk(s) empfangen, fehlend {FormatiereFehlendeChunks(fehlendeChunks)}.");
            }

            // This point is reached only when every slot is filled, so the null-forgiving writes
            // in FuegeZusammen never see null.
            var transporttext = FuegeZusammen();
            byte[] inhalt;
            try
            {
                inhalt = _kompression == NutzdatenKompressionsart.Keine
                    ? transporttext
                    : NutzdatenKompression.Dekomprimiere(transporttext, _kompression, _originalBytesGesamt);
            }
            catch (Exception ex) when (ex is FormatException or InvalidDataException)
            {
                // A decompression failure is reported as complete but not CRC-valid and carries no
                // content; other exception types propagate.
                return new DateiEmpfangsErgebnis(
                    DateiId,
                    Dateiname,
                    empfangen,
                    _chunks.Length,
                    fortschrittProzent,
                    Array.Empty<int>(),
                    true,
                    false,
                    [],
                    $"Datei {Dateiname}: vollständig, Kompression fehlerhaft ({ex.Message}).");
            }

            // All three checks must pass: the joined transport length, the decompressed length and
            // the CRC over the decompressed content. For an uncompressed 1000-byte file, both
            // lengths must be 1000.
            var crcOk = transporttext.Length == _uebertrageneBytesGesamt
                && inhalt.Length == _originalBytesGesamt
                && FunkbrueckePaketCodec.Crc16Ccitt(inhalt) == _dateiPruefsumme;
            return new DateiEmpfangsErgebnis(
                DateiId,
                Dateiname,
                empfangen,
                _chunks.Length,
                fortschrittProzent,
                Array.Empty<int>(),
                true,
                crcOk,
                inhalt,
                crcOk ? $"Datei {Dateiname}: vollständig, CRC OK{FormatiereKompressionshinweis()}." : $"Datei {Dateiname}: vollständig, CRC fehlerhaft.");
        }

        private byte[] FuegeZusammen()
        {
            using var speicher = new MemoryStream();
            foreach (var chunk in _chunks)
            {
                speicher.Write(chunk!);
            }

            return speicher.ToArray();
        }

        private static string FormatiereFehlendeChunks(IReadOnlyList<int> fehlendeChunks)
        {
            // Indices are shown one-based, so missing slots 0 and 2 appear as "1, 3".
            return fehlendeChunks.Count == 0
                ? "keine"
                : string.Join(", ", fehlendeChunks.Select(index => (index + 1).ToString()));
        }

        private string FormatiereKompressionshinweis()
        {
            return _kompression == NutzdatenKompressionsart.Keine
                ? string.Empty
                : $", {NutzdatenKompression.Formatiere(_kompression)} {_originalBytesGesamt:N0}->{_uebertrageneBytesGesamt:N0} Byte";
        }

        /// <summary>
        /// Only "Brotli", trimmed and in any case, selects compression; null, blank or any other
        /// value means no compression.
        /// </summary>
        private static NutzdatenKompressionsart ParseKompression(string? wert)
        {
            return !string.IsNullOrWhiteSpace(wert)
                && wert.Trim().Equals("Brotli", StringComparison.OrdinalIgnoreCase)
                ? NutzdatenKompressionsart.Brotli
                : NutzdatenKompressionsart.Keine;
        }
    }
}
