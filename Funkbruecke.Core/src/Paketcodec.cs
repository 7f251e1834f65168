/*
 * Turns a packet record into a single-line text frame "FB1|<Base64>|<CRC hex>" and back again. On
 * encoding, the packet gets an id, is serialized to JSON, is compressed when that helps, is
 * check-summed with CRC-16 and is Base64-encoded. Decoding reverses these steps in strict order:
 * split the frame, Base64-decode, verify the CRC, unwrap the envelope, deserialize, then normalize
 * the id. The Try variants turn the expected parse failures into a false result plus a message.
 * ACK and NACK builders create reply packets addressed back to the original sender.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>Fachliche Paketstruktur der FunkBrücke.</summary>
public sealed record FunkbrueckePaket(
    byte Version,
    PaketTyp Typ,
    PaketPrioritaet Prioritaet,
    ushort Sequenznummer,
    string Absender,
    string Empfaenger,
    long ZeitstempelUnix,
    bool AckErforderlich,
    string Nutzlast,
    string PaketId = "");

/// <summary>
/// Encodierungsergebnis, getrennt nach Marker/JSON-Header und Base64-Nutzdaten.
/// So kann die UI die eigentliche Funkübertragung genauer messen.
/// </summary>
public sealed record KodiertesFunkbrueckePaket(
    FunkbrueckePaket Paket,
    ushort Pruefsumme,
    string RahmenText,
    NutzdatenKompressionsart Kompression = NutzdatenKompressionsart.Keine,
    int OriginalBytes = 0,
    int UebertrageneBytes = 0);

/// <summary>Dekodiertes Paket samt Kompressionsmetadaten.</summary>
public sealed record DekodiertesFunkbrueckePaket(
    FunkbrueckePaket Paket,
    NutzdatenKompressionsart Kompression = NutzdatenKompressionsart.Keine,
    int OriginalBytes = 0,
    int UebertrageneBytes = 0);

/// <summary>Encodiert Pakete in eine textbasierte Form mit Checksumme.</summary>
public static class FunkbrueckePaketCodec
{
    private const string StartMarker = "FB1";
    /// <summary>
    /// Web defaults mean camelCase property names and case-insensitive reading, and both directions
    /// must use this same instance.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web);

    public static KodiertesFunkbrueckePaket Kodiere(FunkbrueckePaket paket)
    {
        if (string.IsNullOrWhiteSpace(paket.Absender)) throw new ArgumentException("Ein Paket benötigt ein Absender-Rufzeichen.", nameof(paket));
        if (string.IsNullOrWhiteSpace(paket.Empfaenger)) throw new ArgumentException("Ein Paket benötigt einen Empfänger.", nameof(paket));

        // The id is fixed before serialization, so the frame and the returned record carry the
        // same id.
        var normiertesPaket = NormalisierePaketId(paket);
        var json = JsonSerializer.Serialize(normiertesPaket, JsonOptionen);
        var jsonBytes = Encoding.UTF8.GetBytes(json);

        // JSON-Header bleibt lesbar. Große Nutzdaten können als Umschlag kompakter
        // übertragen werden. Kleine Pakete bleiben unverändert, sobald Compression keinen Vorteil bringt.
        var nutzdatenBytes = NutzdatenKompression.VerpackeWennSinnvoll(jsonBytes, out var kompressionsErgebnis);
        // The CRC covers the bytes actually sent, which may be compressed, so a receiver can check
        // them before unwrapping.
        var pruefsumme = Crc16Ccitt(nutzdatenBytes);
        var nutzdatenBase64 = Convert.ToBase64String(nutzdatenBytes);
        // The checksum is always four uppercase hex digits, for example 0x1A2B becomes "1A2B". The
        // Base64 alphabet contains no '|', so a well-formed frame splits into exactly three parts.
        var rahmen = $"{StartMarker}|{nutzdatenBase64}|{pruefsumme:X4}";
        // OriginalBytes is the JSON length and UebertrageneBytes is the possibly compressed
        // length, both counted before Base64 expansion.
        return new KodiertesFunkbrueckePaket(normiertesPaket, pruefsumme, rahmen, kompressionsErgebnis.Art, jsonBytes.Length, nutzdatenBytes.Length);
    }

    public static FunkbrueckePaket Dekodiere(string rahmenText)
    {
        return DekodiereMitMetadaten(rahmenText).Paket;
    }

    public static DekodiertesFunkbrueckePaket DekodiereMitMetadaten(string rahmenText)
    {
        // Trim removes surrounding whitespace such as line endings, and any extra '|' changes the
        // part count and is rejected.
        var teile = rahmenText.Trim().Split('|');
        if (teile.Length != 3 || teile[0] != StartMarker) throw new FormatException("Der Paketrahmen ist kein gültiges FunkBrücke-Paket.");

        var nutzdatenBytes = Convert.FromBase64String(teile[1]);
        // The hex comparison is numeric, so "1a2b" matches "1A2B". Bad digits throw
        // FormatException and values above 0xFFFF throw OverflowException.
        var erwartet = Convert.ToUInt16(teile[2], 16);
        var tatsaechlich = Crc16Ccitt(nutzdatenBytes);
        if (erwartet != tatsaechlich) throw new FormatException("Die Paketprüfsumme ist ungültig.");

        // Ein Umschlag ist erst nach erfolgreicher CRC-Prüfung sichtbar.
        // Ungültige Komprimate werden abgelehnt; die JSON-Deserialisierung erfolgt erst danach.
        var geschuetzteJsonBytes = NutzdatenKompression.EntpackeUmschlagWennVorhanden(nutzdatenBytes, out var kompression, out var originalBytes, out var übertrageneBytes);
        var paket = JsonSerializer.Deserialize<FunkbrueckePaket>(geschuetzteJsonBytes, JsonOptionen) ?? throw new FormatException("Das Paket konnte nicht gelesen werden.");
        // A record does not force JSON to contain these properties, so missing sender or recipient
        // fields would otherwise come through as null.
        if (paket.Absender is null || paket.Empfaenger is null) throw new FormatException("Das Paket konnte nicht gelesen werden.");
        // A trimmed incoming id is kept; if the id is absent or blank, it is derived from the
        // content just as in NormalisierePaketId during encoding.
        return new DekodiertesFunkbrueckePaket(NormalisierePaketId(paket), kompression, originalBytes, übertrageneBytes);
    }

    public static bool VersucheDekodieren(string rahmenText, out FunkbrueckePaket? paket, out string fehler)
    {
        if (VersucheDekodierenMitMetadaten(rahmenText, out var dekodiert, out fehler) && dekodiert is not null)
        {
            paket = dekodiert.Paket;
            return true;
        }

        paket = null;
        return false;
    }

    public static bool VersucheDekodierenMitMetadaten(string rahmenText, out DekodiertesFunkbrueckePaket? dekodiert, out string fehler)
    {
        try
        {
            dekodiert = DekodiereMitMetadaten(rahmenText);
            fehler = string.Empty;
            return true;
        }
        catch (Exception ausnahme) when (ausnahme is FormatException or ArgumentException or JsonException or OverflowException or InvalidDataException)
        {
            dekodiert = null;
            fehler = ausnahme.Message;
            return false;
        }
    }

    /// <summary>
    /// The reply keeps the sequence number, reverses the direction, and sets no ACK requirement, so
    /// ACKs are never acknowledged themselves. PaketId stays empty and is derived later.
    /// </summary>
    public static FunkbrueckePaket ErzeugeAck(FunkbrueckePaket paket, string eigenesRufzeichen)
    {
        return new FunkbrueckePaket(
            Version: 1,
            Typ: PaketTyp.Ack,
            Prioritaet: PaketPrioritaet.Routine,
            Sequenznummer: paket.Sequenznummer,
            Absender: eigenesRufzeichen,
            Empfaenger: paket.Absender,
            ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            AckErforderlich: false,
            Nutzlast: $"ACK {paket.Sequenznummer}");
    }

    /// <summary>
    /// For example, sequence 7 with reason "CRC" produces the payload "NACK 7: CRC".
    /// </summary>
    public static FunkbrueckePaket ErzeugeNack(FunkbrueckePaket paket, string eigenesRufzeichen, string grund)
    {
        return new FunkbrueckePaket(
            Version: 1,
            Typ: PaketTyp.Nack,
            Prioritaet: PaketPrioritaet.Wichtig,
            Sequenznummer: paket.Sequenznummer,
            Absender: eigenesRufzeichen,
            Empfaenger: paket.Absender,
            ZeitstempelUnix: DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            AckErforderlich: false,
            Nutzlast: $"NACK {paket.Sequenznummer}: {grund}");
    }

    /// <summary>
    /// Returns a copy and leaves the passed record unchanged.
    /// </summary>
    public static FunkbrueckePaket NormalisierePaketId(FunkbrueckePaket paket)
    {
        return string.IsNullOrWhiteSpace(paket.PaketId)
            ? paket with { PaketId = ErzeugePaketId(paket) }
            : paket with { PaketId = paket.PaketId.Trim() };
    }

    /// <summary>
    /// Call signs are trimmed and upper-cased, so "dl1abc " and "DL1ABC" give the same id, while
    /// the payload is hashed as it stands. Enums join by name, and the id keeps the first 16 hex
    /// characters, which is 8 bytes of the SHA-256 hash.
    /// </summary>
    public static string ErzeugePaketId(FunkbrueckePaket paket)
    {
        var kanonischerInhalt = string.Join('|',
            paket.Version,
            paket.Typ,
            paket.Prioritaet,
            paket.Sequenznummer,
            paket.Absender.Trim().ToUpperInvariant(),
            paket.Empfaenger.Trim().ToUpperInvariant(),
            paket.ZeitstempelUnix,
            paket.AckErforderlich,
            paket.Nutzlast);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(kanonischerInhalt));
        return "FB1-" + Convert.ToHexString(hash)[..16];
    }

    /// <summary>
    /// This is CRC-16 with polynomial 0x1021, start value 0xFFFF, MSB-first and no final XOR, the
    /// CCITT-FALSE form whose check value for "123456789" is 0x29B1. Empty input yields 0xFFFF.
    /// </summary>
    public static ushort Crc16Ccitt(ReadOnlySpan<byte> daten)
    {
        ushort crc = 0xFFFF;
        foreach (var bytewert in daten)
        {
            // Each byte enters the high half, then eight shifts XOR in the polynomial whenever the
            // top bit was set, and the casts truncate to 16 bits.
            crc ^= (ushort)(bytewert << 8);
            for (var bitposition = 0; bitposition < 8; bitposition++)
            {
                crc = (crc & 0x8000) != 0
                    ? (ushort)((crc << 1) ^ 0x1021)
                    : (ushort)(crc << 1);
            }
        }

        return crc;
    }
}
