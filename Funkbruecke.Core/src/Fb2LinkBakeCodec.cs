/*
 * Turns a link beacon record into a text frame of the form "FB2L|payload|checksum" and back again.
 * Kodiere first normalizes the record. It then writes a big-endian binary payload of fixed fields,
 * length-prefixed ASCII strings and up to two neighbor records, encodes it as unpadded Base64url
 * and appends the CRC-16 of the raw bytes as four hex digits. Dekodiere checks the marker,
 * checksum and version, reads the fields in the same order, rejects trailing bytes and normalizes
 * the result again, so both directions yield records that obey the same rules. VersucheDekodieren
 * and VersucheFindenUndDekodieren wrap this in a boolean result; the second also locates a frame
 * inside surrounding text.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kodiert und dekodiert kompakte Link-Baken mit Modusangaben, Softwarestand
/// und höchstens zwei Nachbarn als prüfsummengesicherten Textrahmen.
/// </summary>
public static class Fb2LinkBakeCodec
{
    /// <summary>
    /// The marker is the first of the three '|'-separated parts of every frame, and it is also the
    /// string VersucheFindenUndDekodieren searches for.
    /// </summary>
    public const string RahmenMarker = "FB2L";
    /// <summary>
    /// Normalisiere keeps at most this many neighbors and Dekodiere reads at most this many, so the
    /// neighbor count byte written by Kodiere never exceeds it.
    /// </summary>
    public const int MaxNachbarnProBake = 2;
    // Version 1 bleibt lesbar, schreibt aber nicht mehr; Version 2 ist die Bake-Format-Version,
    // nicht die Firmware-Versionsnummer. Der Softwarestand wird als eigenes ASCII-Feld geführt
    // und bewusst nicht in die Modusfelder gemischt.
    private const byte MindestVersion = 1;
    private const byte VersionMitSoftwarestand = 2;

    /// <summary>
    /// The payload carries no field tags, so the write order here must match the read order in
    /// Dekodiere exactly. Reliability and error rates are clamped to 0..100 and ACK times to
    /// 1..65535 so that each value fits its single byte or 16-bit slot.
    /// </summary>
    public static string Kodiere(Fb2LinkBake bake)
    {
        // Because the record is normalized first, the callsigns, modes and neighbor list that get
        // written are the same ones a decoder gets back after its own normalization.
        var normalisiert = Normalisiere(bake);
        var daten = new List<byte>(96);
        daten.Add(VersionMitSoftwarestand);
        SchreibeUInt16(daten, normalisiert.Sequenznummer);
        // BegrenzeUnix clamps the timestamp so it fits the 32-bit slot instead of wrapping around.
        SchreibeUInt32(daten, BegrenzeUnix(normalisiert.ErzeugtUnix));
        SchreibeUInt16(daten, (ushort)normalisiert.GueltigSekunden);
        SchreibeRufzeichen(daten, normalisiert.Rufzeichen);
        daten.Add((byte)normalisiert.ProfilMaximalModus);
        daten.Add((byte)normalisiert.StabilerMaximalModus);
        daten.Add((byte)normalisiert.AktuellerModus);
        daten.Add((byte)normalisiert.RueckfallModus);
        daten.Add((byte)Math.Clamp(normalisiert.FehlerrateProzent, 0, 100));
        SchreibeUInt16(daten, (ushort)Math.Clamp(normalisiert.AckZeitMs, 1, ushort.MaxValue));
        SchreibeKurzenAsciiText(daten, normalisiert.SoftwareVersion);
        daten.Add((byte)normalisiert.Nachbarn.Count);
        foreach (var nachbar in normalisiert.Nachbarn)
        {
            SchreibeRufzeichen(daten, nachbar.Rufzeichen);
            daten.Add((byte)nachbar.MaximalModus);
            daten.Add((byte)nachbar.StabilerModus);
            daten.Add((byte)Math.Clamp(nachbar.ZuverlaessigkeitProzent, 0, 100));
            SchreibeUInt16(daten, (ushort)Math.Clamp(nachbar.AckZeitMs, 1, ushort.MaxValue));
            SchreibeUInt16(daten, (ushort)Math.Clamp(nachbar.AlterSekunden, 0, ushort.MaxValue));
        }

        var nutzdaten = daten.ToArray();
        // The checksum covers the raw payload bytes, not the Base64url text. X4 always yields
        // exactly four uppercase hex digits, and the frame search relies on that fixed width.
        var pruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        return $"{RahmenMarker}|{ZuBase64Url(nutzdaten)}|{pruefsumme:X4}";
    }

    /// <summary>
    /// Only FormatException, ArgumentException and OverflowException turn into a false result, with
    /// the exception message in fehler; any other exception propagates. On failure, bake is null
    /// despite its non-nullable type.
    /// </summary>
    public static bool VersucheDekodieren(string rahmenText, out Fb2LinkBake bake, out string fehler)
    {
        try
        {
            bake = Dekodiere(rahmenText);
            fehler = string.Empty;
            return true;
        }
        catch (Exception ausnahme) when (
            ausnahme is FormatException
            or ArgumentException
            or OverflowException)
        {
            bake = null!;
            fehler = ausnahme.Message;
            return false;
        }
    }

    /// <summary>
    /// Tries each occurrence of "FB2L|" from left to right and returns the first candidate that
    /// decodes. A candidate runs from the marker to four characters past the next '|'. For example,
    /// in "ab FB2L|AAEC|1A2B cd" the marker is at 3, the payload starts at 8, the separator is at
    /// 12 and the candidate ends at 17, giving "FB2L|AAEC|1A2B". On failure, fehler holds the
    /// message of the last failed step.
    /// </summary>
    public static bool VersucheFindenUndDekodieren(
        string text,
        out string rahmenText,
        out Fb2LinkBake bake,
        out string fehler)
    {
        rahmenText = string.Empty;
        bake = null!;
        fehler = "FB2L-Startmarker nicht gefunden.";
        var marker = RahmenMarker + "|";
        for (var markerPosition = text.IndexOf(marker, StringComparison.Ordinal);
             markerPosition >= 0;
             markerPosition = text.IndexOf(marker, markerPosition + 1, StringComparison.Ordinal))
        {
            var nutzdatenStart = markerPosition + RahmenMarker.Length + 1;
            var trennerPosition = text.IndexOf('|', nutzdatenStart);
            // If no '|' follows this marker, none can follow any later marker either, so the
            // search stops here instead of continuing.
            if (trennerPosition < 0)
            {
                fehler = "FB2L-Nutzdatentrenner nicht gefunden.";
                return false;
            }

            // The four characters are the fixed-width hex checksum that Kodiere writes.
            var rahmenAnkerEnde = trennerPosition + 1 + 4;
            if (rahmenAnkerEnde > text.Length)
            {
                // There is too little text after the separator for a full checksum, but later
                // markers are still tried.
                continue;
            }

            var kandidat = text[markerPosition..rahmenAnkerEnde];
            // The hex check drops candidates whose last four characters cannot be a checksum
            // before a full decode is attempted.
            if (HatHexPruefsumme(kandidat) && VersucheDekodieren(kandidat, out bake, out fehler))
            {
                rahmenText = kandidat;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Throws FormatException for a wrong structure, a checksum mismatch, an unsupported version,
    /// or a truncated or over-long payload. The Base64 and hex conversions may throw their own
    /// exceptions, which VersucheDekodieren also catches.
    /// </summary>
    public static Fb2LinkBake Dekodiere(string rahmenText)
    {
        // Trim allows surrounding whitespace. Exactly three parts are required, so an extra '|'
        // anywhere makes the frame invalid.
        var teile = rahmenText.Trim().Split('|');
        if (teile.Length != 3 || teile[0] != RahmenMarker)
        {
            throw new FormatException("Der Rahmen ist keine gültige FB2-Link-Bake.");
        }

        var nutzdaten = VonBase64Url(teile[1]);
        // The checksum is verified before any field is read, so a payload that fails it never
        // reaches field parsing.
        var empfangeneSumme = Convert.ToUInt16(teile[2], 16);
        var berechneteSumme = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        if (empfangeneSumme != berechneteSumme)
        {
            throw new FormatException("Die FB2-Link-Bake hat eine ungültige Prüfsumme.");
        }

        var position = 0;
        var version = LeseByte(nutzdaten, ref position);
        // Versions 1 and 2 are accepted. Version 1 payloads have no software version field and
        // decode with an empty string.
        if (version is < MindestVersion or > VersionMitSoftwarestand)
        {
            throw new FormatException($"Die FB2-Link-Bake-Version {version} wird nicht unterstützt.");
        }

        var sequenznummer = LeseUInt16(nutzdaten, ref position);
        var erzeugtUnix = LeseUInt32(nutzdaten, ref position);
        var gueltigSekunden = LeseUInt16(nutzdaten, ref position);
        var rufzeichen = LeseRufzeichen(nutzdaten, ref position);
        var profil = LeseModus(nutzdaten, ref position);
        var stabil = LeseModus(nutzdaten, ref position);
        var aktuell = LeseModus(nutzdaten, ref position);
        var rueckfall = LeseModus(nutzdaten, ref position);
        var fehlerrate = LeseByte(nutzdaten, ref position);
        var ackZeitMs = LeseUInt16(nutzdaten, ref position);
        var softwareVersion = version >= VersionMitSoftwarestand
            ? LeseKurzenAsciiText(nutzdaten, ref position)
            : string.Empty;
        // At most MaxNachbarnProBake records are read; any further records left in the payload
        // trip the surplus-data check below.
        var anzahlNachbarn = Math.Min(
            MaxNachbarnProBake,
            (int)LeseByte(nutzdaten, ref position));
        var nachbarn = new List<Fb2LinkBakeNachbar>(anzahlNachbarn);
        for (var index = 0; index < anzahlNachbarn; index++)
        {
            nachbarn.Add(new Fb2LinkBakeNachbar(
                LeseRufzeichen(nutzdaten, ref position),
                LeseModus(nutzdaten, ref position),
                LeseModus(nutzdaten, ref position),
                LeseByte(nutzdaten, ref position),
                LeseUInt16(nutzdaten, ref position),
                LeseUInt16(nutzdaten, ref position)));
        }

        // The payload must be consumed exactly, so a frame with extra bytes is rejected even when
        // its checksum matches.
        if (position != nutzdaten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake enthält überzählige Daten.");
        }

        var bake = new Fb2LinkBake(
            rufzeichen,
            sequenznummer,
            erzeugtUnix,
            gueltigSekunden,
            profil,
            stabil,
            aktuell,
            rueckfall,
            fehlerrate,
            ackZeitMs,
            nachbarn,
            softwareVersion);
        // Normalizing again re-applies the mode chain and the neighbor ordering to whatever the
        // frame carried, so decoded records obey the same rules as encoded ones.
        return Normalisiere(bake);
    }

    /// <summary>
    /// Unknown mode values first become ZweiFskRobust. The modes are then resolved as a chain
    /// through Fb2ModusKatalog.SchnellsterGemeinsamerModus: stable with profile, current with the
    /// resulting stable mode, and fallback with the resulting current mode. Each step uses the
    /// result of the previous one, so the order must be kept.
    /// </summary>
    public static Fb2LinkBake Normalisiere(Fb2LinkBake bake)
    {
        var profil = NormalisiereModus(bake.ProfilMaximalModus);
        var stabil = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            NormalisiereModus(bake.StabilerMaximalModus),
            profil);
        var aktuell = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            NormalisiereModus(bake.AktuellerModus),
            stabil);
        var rueckfall = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            NormalisiereModus(bake.RueckfallModus),
            aktuell);
        // A non-positive ACK time becomes 1000 ms before clamping. Neighbors with blank callsigns
        // are dropped, and the rest are sorted by reliability descending, then ACK time ascending,
        // using the same clamping as NormalisiereNachbar; only the best two are kept. A callsign
        // made only of disallowed characters passes the blank filter and becomes UNBEKANNT.
        return bake with
        {
            Rufzeichen = BereinigeRufzeichen(bake.Rufzeichen),
            GueltigSekunden = Fb2MeshZeitregeln.BegrenzeLinkBakeTtl(bake.GueltigSekunden),
            ProfilMaximalModus = profil,
            StabilerMaximalModus = stabil,
            AktuellerModus = aktuell,
            RueckfallModus = rueckfall,
            FehlerrateProzent = Math.Clamp(bake.FehlerrateProzent, 0, 100),
            AckZeitMs = Math.Clamp(bake.AckZeitMs <= 0 ? 1000 : bake.AckZeitMs, 1, ushort.MaxValue),
            SoftwareVersion = BereinigeSoftwareVersion(bake.SoftwareVersion),
            Nachbarn = bake.Nachbarn
                .Where(nachbar => !string.IsNullOrWhiteSpace(nachbar.Rufzeichen))
                .OrderByDescending(nachbar => Math.Clamp(nachbar.ZuverlaessigkeitProzent, 0, 100))
                .ThenBy(nachbar => Math.Clamp(nachbar.AckZeitMs <= 0 ? 1000 : nachbar.AckZeitMs, 1, ushort.MaxValue))
                .Take(MaxNachbarnProBake)
                .Select(NormalisiereNachbar)
                .ToArray()
        };
    }

    /// <summary>
    /// Applies the same two-step mode chain and the same clamping rules as Normalisiere to one
    /// neighbor, so that AlterSekunden also fits its 16-bit field.
    /// </summary>
    private static Fb2LinkBakeNachbar NormalisiereNachbar(Fb2LinkBakeNachbar nachbar)
    {
        var profil = NormalisiereModus(nachbar.MaximalModus);
        var stabil = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            NormalisiereModus(nachbar.StabilerModus),
            profil);
        return nachbar with
        {
            Rufzeichen = BereinigeRufzeichen(nachbar.Rufzeichen),
            MaximalModus = profil,
            StabilerModus = stabil,
            ZuverlaessigkeitProzent = Math.Clamp(nachbar.ZuverlaessigkeitProzent, 0, 100),
            AckZeitMs = Math.Clamp(nachbar.AckZeitMs <= 0 ? 1000 : nachbar.AckZeitMs, 1, ushort.MaxValue),
            AlterSekunden = Math.Clamp(nachbar.AlterSekunden, 0, ushort.MaxValue)
        };
    }

    /// <summary>
    /// Any value not defined in the mode catalog maps to ZweiFskRobust instead of failing, so
    /// decoding tolerates unknown mode bytes.
    /// </summary>
    private static Fb2UebertragungsModus NormalisiereModus(Fb2UebertragungsModus modus)
        => Fb2ModusKatalog.Alle.Any(definition => definition.Modus == modus)
            ? modus
            : Fb2UebertragungsModus.ZweiFskRobust;

    /// <summary>
    /// A cleaned callsign has at most 12 characters, so its length always fits the single prefix
    /// byte.
    /// </summary>
    private static void SchreibeRufzeichen(List<byte> daten, string rufzeichen)
    {
        var bereinigt = BereinigeRufzeichen(rufzeichen);
        var bytes = Encoding.ASCII.GetBytes(bereinigt);
        daten.Add((byte)bytes.Length);
        daten.AddRange(bytes);
    }

    private static string LeseRufzeichen(byte[] daten, ref int position)
    {
        var laenge = LeseByte(daten, ref position);
        // A zero length is rejected because BereinigeRufzeichen never produces an empty callsign.
        if (laenge == 0 || position + laenge > daten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake enthält ein ungültiges Rufzeichen.");
        }

        var text = Encoding.ASCII.GetString(daten, position, laenge);
        position += laenge;
        return BereinigeRufzeichen(text);
    }

    /// <summary>
    /// Trims, upper-cases, keeps only letters, digits, '-' and '/', and cuts the result to 12
    /// characters; for example, " ab-12 x" becomes "AB-12X". An empty result turns into
    /// "UNBEKANNT".
    /// </summary>
    private static string BereinigeRufzeichen(string rufzeichen)
    {
        var bereinigt = new string((rufzeichen ?? string.Empty)
            .Trim()
            .ToUpperInvariant()
            .Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '/')
            .Take(12)
            .ToArray());
        return string.IsNullOrWhiteSpace(bereinigt) ? "UNBEKANNT" : bereinigt;
    }

    private static void SchreibeKurzenAsciiText(List<byte> daten, string text)
    {
        var bereinigt = BereinigeSoftwareVersion(text);
        var bytes = Encoding.ASCII.GetBytes(bereinigt);
        daten.Add((byte)bytes.Length);
        daten.AddRange(bytes);
    }

    private static string LeseKurzenAsciiText(byte[] daten, ref int position)
    {
        var laenge = LeseByte(daten, ref position);
        // Unlike a callsign, a zero length is valid here and yields an empty version.
        if (position + laenge > daten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake enthält eine ungültige Softwareversion.");
        }

        var text = Encoding.ASCII.GetString(daten, position, laenge);
        position += laenge;
        return BereinigeSoftwareVersion(text);
    }

    /// <summary>
    /// Keeps letters, digits and '.', '-', '_', '+' up to 24 characters, so the result may be empty
    /// and its length always fits the prefix byte.
    /// </summary>
    private static string BereinigeSoftwareVersion(string text)
        => new string((text ?? string.Empty)
            .Trim()
            .Where(zeichen => char.IsLetterOrDigit(zeichen)
                || zeichen is '.' or '-' or '_' or '+')
            .Take(24)
            .ToArray());

    /// <summary>
    /// Writes the high byte first; for example, 0x1234 becomes 0x12 followed by 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeUInt32(List<byte> daten, uint wert)
    {
        daten.Add((byte)(wert >> 24));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }

    private static byte LeseByte(byte[] daten, ref int position)
    {
        if (position >= daten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake endet unerwartet.");
        }

        return daten[position++];
    }

    private static ushort LeseUInt16(byte[] daten, ref int position)
    {
        if (position + 2 > daten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake endet unerwartet.");
        }

        var wert = (ushort)((daten[position] << 8) | daten[position + 1]);
        position += 2;
        return wert;
    }

    private static uint LeseUInt32(byte[] daten, ref int position)
    {
        if (position + 4 > daten.Length)
        {
            throw new FormatException("Die FB2-Link-Bake endet unerwartet.");
        }

        // The shifts happen in int, so a top byte of 0x80 or more gives a negative intermediate
        // value; the unchecked cast restores the unsigned bit pattern.
        var wert = (daten[position] << 24)
            | (daten[position + 1] << 16)
            | (daten[position + 2] << 8)
            | daten[position + 3];
        position += 4;
        return unchecked((uint)wert);
    }

    /// <summary>
    /// Negative values become 0 and values above uint.MaxValue become uint.MaxValue; for example,
    /// -5 gives 0 and 5000000000 gives 4294967295.
    /// </summary>
    private static uint BegrenzeUnix(long unix)
        => (ulong)Math.Max(0L, unix) > uint.MaxValue ? uint.MaxValue : (uint)Math.Max(0L, unix);

    private static Fb2UebertragungsModus LeseModus(byte[] daten, ref int position)
        => NormalisiereModus((Fb2UebertragungsModus)LeseByte(daten, ref position));

    /// <summary>
    /// Checks only the last four characters, which is where a candidate built by
    /// VersucheFindenUndDekodieren holds its checksum.
    /// </summary>
    private static bool HatHexPruefsumme(string rahmen)
        => rahmen.Length >= 4 && rahmen[^4..].All(Uri.IsHexDigit);

    /// <summary>
    /// Standard Base64 with the padding removed and '+' and '/' replaced, so the payload text never
    /// contains '|' or '='.
    /// </summary>
    private static string ZuBase64Url(byte[] daten)
        => Convert.ToBase64String(daten)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');

    private static byte[] VonBase64Url(string text)
    {
        var normal = text.Replace('-', '+').Replace('_', '/');
        // Restores the padding removed by ZuBase64Url; for example, a length of 6 gets two '=' and
        // a length of 8 gets none. A length that leaves a remainder of 1 stays invalid and fails
        // in FromBase64String.
        normal = normal.PadRight(normal.Length + ((4 - normal.Length % 4) % 4), '=');
        return Convert.FromBase64String(normal);
    }
}
