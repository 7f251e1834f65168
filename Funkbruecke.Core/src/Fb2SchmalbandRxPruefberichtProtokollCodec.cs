/*
 * Builds FB2 RX test report protocols from a chain event and later confirms that they still match
 * their checksums. ErzeugeProtokoll trims each text field or puts fallback text in place of empty
 * ones. It copies every measure with its own checksum, builds the field metadata with a separate
 * checksum, and derives the protocol ID from time, sequence and report checksum. It then computes
 * a CRC-16 over a fixed big-endian byte layout of every stored field. PruefeProtokoll recomputes
 * the checksums at all three levels from the stored values. VerknuepfeAudioAufnahme swaps the
 * audio fields on a protocol that passes that check and recomputes only the top-level checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Erstellt prüfbare FB2-RX-Prüfberichtprotokolle.
/// </summary>
public static class Fb2SchmalbandRxPruefberichtProtokollCodec
{
    /// <summary>
    /// Creates a complete protocol in one pass, and the values it stores are the exact values it
    /// hashes, so PruefeProtokoll accepts a freshly created protocol.
    /// </summary>
    public static Fb2SchmalbandRxPruefberichtProtokoll ErzeugeProtokoll(
        Fb2SchmalbandProfilDefinition profil,
        UInt16 sequenznummer,
        Fb2SchmalbandRxKettenEreignis ereignis,
        DateTimeOffset erstelltAm,
        string softwareVersion,
        string station,
        string? audioAufnahmeId = null,
        string? audioAufnahmePfad = null,
        string? gegenstation = null,
        string? testort = null,
        string? frequenz = null,
        string? betriebsart = null,
        string? feldserienKennung = null)
    {
        ArgumentNullException.ThrowIfNull(profil);
        ArgumentNullException.ThrowIfNull(ereignis);
        // The report and the measure list are read without further null checks below, so a missing
        // one fails here with ArgumentNullException rather than partway through.
        ArgumentNullException.ThrowIfNull(ereignis.Pruefbericht);
        ArgumentNullException.ThrowIfNull(ereignis.Massnahmen);

        Fb2SchmalbandRxPruefbericht bericht = ereignis.Pruefbericht;
        // Select keeps the order of the event's measures, and that order matters because the
        // protocol checksum hashes the measure checksums in sequence.
        Fb2SchmalbandRxPruefberichtMassnahmeProtokoll[] massnahmen =
            ereignis.Massnahmen
                .Select(ErzeugeMassnahmeProtokoll)
                .ToArray();

        // Whitespace-only input counts as missing, so "  " becomes "unbekannt" and " ST1 " becomes
        // "ST1"; this matches NormalisiereText with the same fallback.
        string normalisierteSoftwareVersion = string.IsNullOrWhiteSpace(softwareVersion)
            ? "unbekannt"
            : softwareVersion.Trim();
        string normalisierteStation = string.IsNullOrWhiteSpace(station)
            ? "unbekannt"
            : station.Trim();
        string normalisierteAudioAufnahmeId = string.IsNullOrWhiteSpace(audioAufnahmeId)
            ? "ohne"
            : audioAufnahmeId.Trim();
        string normalisierterAudioAufnahmePfad = string.IsNullOrWhiteSpace(audioAufnahmePfad)
            ? "noch nicht verknüpft"
            : audioAufnahmePfad.Trim();

        // The result is never null here, so protocols created by this method always include the
        // metadata block in their checksum.
        var feldmetadaten = ErzeugeFeldmetadaten(
            gegenstation,
            testort,
            frequenz,
            betriebsart,
            feldserienKennung);

        // The ID has to exist before the checksum because the checksum hashes the ID text as one
        // of its fields.
        string protokollId = ErzeugeProtokollId(erstelltAm, sequenznummer, bericht);

        // The last argument is computed from the same normalized locals and the same measure array
        // that go into the other parameters, so the stored fields and the checksum describe
        // identical data.
        return new Fb2SchmalbandRxPruefberichtProtokoll(
            protokollId,
            erstelltAm,
            normalisierteSoftwareVersion,
            normalisierteStation,
            profil.Kurzname,
            sequenznummer,
            ereignis.Status,
            ereignis.Meldung,
            ereignis.NaechsteAktion,
            ereignis.EreignisPruefsumme,
            bericht.BerichtId,
            bericht.Gesamtstatus,
            bericht.HauptStufe,
            bericht.HauptStatus,
            bericht.Sperren,
            bericht.Hinweise,
            bericht.BereiteUebergaben,
            bericht.OkStufen,
            bericht.NaechsteAktion,
            bericht.Kurzbericht,
            bericht.MassnahmenKurztext,
            bericht.BerichtPruefsumme,
            feldmetadaten,
            normalisierteAudioAufnahmeId,
            normalisierterAudioAufnahmePfad,
            massnahmen,
            BerechneProtokollPruefsumme(
                protokollId,
                erstelltAm,
                normalisierteSoftwareVersion,
                normalisierteStation,
                profil.Kurzname,
                sequenznummer,
                ereignis.Status,
                ereignis.Meldung,
                ereignis.NaechsteAktion,
                ereignis.EreignisPruefsumme,
                bericht.BerichtId,
                bericht.Gesamtstatus,
                bericht.HauptStufe,
                bericht.HauptStatus,
                bericht.Sperren,
                bericht.Hinweise,
                bericht.BereiteUebergaben,
                bericht.OkStufen,
                bericht.NaechsteAktion,
                bericht.Kurzbericht,
                bericht.MassnahmenKurztext,
                bericht.BerichtPruefsumme,
                feldmetadaten,
                normalisierteAudioAufnahmeId,
                normalisierterAudioAufnahmePfad,
                massnahmen));
    }


    /// <summary>
    /// Returns true only if every measure checksum, the metadata checksum (when metadata exists)
    /// and the protocol checksum all match values recomputed from the stored fields; anything else
    /// yields false rather than an exception.
    /// </summary>
    public static bool PruefeProtokoll(
        Fb2SchmalbandRxPruefberichtProtokoll? protokoll)
    {
        // A null protocol or a null measure list is reported as not verifiable instead of
        // throwing.
        if (protokoll is null || protokoll.Massnahmen is null)
        {
            return false;
        }

        try
        {
            // Any stops at the first measure whose stored checksum differs from the one recomputed
            // from its own fields.
            if (protokoll.Massnahmen.Any(
                massnahme =>
                    massnahme.MassnahmePruefsumme !=
                    BerechneMassnahmeProtokollPruefsumme(
                        massnahme.Kurzname,
                        massnahme.Status,
                        massnahme.Prioritaet,
                        massnahme.Meldung,
                        massnahme.NaechsteAktion,
                        massnahme.IstSperre,
                        massnahme.IstHinweis,
                        massnahme.IstBereit)))
            {
                return false;
            }

            // Null metadata passes this step; BerechneProtokollPruefsumme also leaves the metadata
            // bytes out in that case, so both sides stay consistent.
            if (protokoll.Feldmetadaten is not null &&
                protokoll.Feldmetadaten.MetadatenPruefsumme !=
                BerechneFeldmetadatenPruefsumme(
                    protokoll.Feldmetadaten.Gegenstation,
                    protokoll.Feldmetadaten.Testort,
                    protokoll.Feldmetadaten.Frequenz,
                    protokoll.Feldmetadaten.Betriebsart,
                    protokoll.Feldmetadaten.FeldserienKennung))
            {
                return false;
            }

        // The protocol ID is hashed as stored text and not rebuilt from time, sequence and report
        // checksum, so this step confirms only that the ID is unchanged since the checksum was
        // computed.
        return protokoll.ProtokollPruefsumme == BerechneProtokollPruefsumme(
            protokoll.ProtokollId,
            protokoll.ErstelltAm,
            protokoll.SoftwareVersion,
            protokoll.Station,
            protokoll.ProfilKurzname,
            protokoll.Sequenznummer,
            protokoll.EreignisStatus,
            protokoll.EreignisMeldung,
            protokoll.EreignisNaechsteAktion,
            protokoll.EreignisPruefsumme,
            protokoll.BerichtId,
            protokoll.Gesamtstatus,
            protokoll.HauptStufe,
            protokoll.HauptStatus,
            protokoll.Sperren,
            protokoll.Hinweise,
            protokoll.BereiteUebergaben,
            protokoll.OkStufen,
            protokoll.NaechsteAktion,
            protokoll.Kurzbericht,
            protokoll.MassnahmenKurztext,
            protokoll.BerichtPruefsumme,
            protokoll.Feldmetadaten,
            protokoll.AudioAufnahmeId,
            protokoll.AudioAufnahmePfad,
            protokoll.Massnahmen);
    }
    catch (Exception ausnahme) when (
        ausnahme is ArgumentException or
        FormatException or
        OverflowException)
    {
        // Only argument, format and overflow exceptions are turned into false; every other
        // exception type still reaches the caller.
        return false;
    }
}

    /// <summary>
    /// Returns a protocol that carries new audio fields and a recomputed top-level checksum; the
    /// measure and metadata checksums stay valid because none of their fields change.
    /// </summary>
    public static Fb2SchmalbandRxPruefberichtProtokoll VerknuepfeAudioAufnahme(
        Fb2SchmalbandRxPruefberichtProtokoll protokoll,
        string audioAufnahmeId,
        string audioAufnahmePfad)
    {
        ArgumentNullException.ThrowIfNull(protokoll);

        // Without this check, a protocol whose fields no longer match its checksum would leave
        // this method with a newly matching checksum over those fields.
        if (!PruefeProtokoll(protokoll))
        {
            throw new ArgumentException(
                "Das FB2-RX-Prüfberichtprotokoll ist nicht prüfbar.",
                nameof(protokoll));
        }

        // Uses the same fallback texts as ErzeugeProtokoll, so passing empty values here gives the
        // same audio fields as creating the protocol without audio.
        string normalisierteAudioAufnahmeId = NormalisiereText(
            audioAufnahmeId,
            ersatz: "ohne");
        string normalisierterAudioAufnahmePfad = NormalisiereText(
            audioAufnahmePfad,
            ersatz: "noch nicht verknüpft");

        // The with expression produces a new instance, and the passed protocol keeps its old audio
        // fields and checksum.
        return protokoll with
        {
            AudioAufnahmeId = normalisierteAudioAufnahmeId,
            AudioAufnahmePfad = normalisierterAudioAufnahmePfad,
            ProtokollPruefsumme = BerechneProtokollPruefsumme(
                protokoll.ProtokollId,
                protokoll.ErstelltAm,
                protokoll.SoftwareVersion,
                protokoll.Station,
                protokoll.ProfilKurzname,
                protokoll.Sequenznummer,
                protokoll.EreignisStatus,
                protokoll.EreignisMeldung,
                protokoll.EreignisNaechsteAktion,
                protokoll.EreignisPruefsumme,
                protokoll.BerichtId,
                protokoll.Gesamtstatus,
                protokoll.HauptStufe,
                protokoll.HauptStatus,
                protokoll.Sperren,
                protokoll.Hinweise,
                protokoll.BereiteUebergaben,
                protokoll.OkStufen,
                protokoll.NaechsteAktion,
                protokoll.Kurzbericht,
                protokoll.MassnahmenKurztext,
                protokoll.BerichtPruefsumme,
                protokoll.Feldmetadaten,
                normalisierteAudioAufnahmeId,
                normalisierterAudioAufnahmePfad,
                protokoll.Massnahmen)
        };
    }
    /// <summary>
    /// Copies the fields of one chain measure and seals them with a checksum that PruefeProtokoll
    /// recomputes from the same eight fields.
    /// </summary>
    private static Fb2SchmalbandRxPruefberichtMassnahmeProtokoll ErzeugeMassnahmeProtokoll(
        Fb2SchmalbandRxKettenMassnahme massnahme)
    {
        return new Fb2SchmalbandRxPruefberichtMassnahmeProtokoll(
            massnahme.Kurzname,
            massnahme.Status,
            massnahme.Prioritaet,
            massnahme.Meldung,
            massnahme.NaechsteAktion,
            massnahme.IstSperre,
            massnahme.IstHinweis,
            massnahme.IstBereit,
            BerechneMassnahmeProtokollPruefsumme(
                massnahme.Kurzname,
                massnahme.Status,
                massnahme.Prioritaet,
                massnahme.Meldung,
                massnahme.NaechsteAktion,
                massnahme.IstSperre,
                massnahme.IstHinweis,
                massnahme.IstBereit));
    }

    /// <summary>
    /// Example: sequence 7 and report checksum 0x00FF give an ID ending in "-seq7-crc00FF"; the
    /// sequence has no padding, while X4 always pads the checksum to four hex digits.
    /// </summary>
    private static string ErzeugeProtokollId(
        DateTimeOffset erstelltAm,
        UInt16 sequenznummer,
        Fb2SchmalbandRxPruefbericht bericht)
    {
        // Converting to UTC first means two timestamps for the same instant with different offsets
        // yield the same 14-digit stamp.
        string zeitstempel = erstelltAm
            .ToUniversalTime()
            .ToString("yyyyMMddHHmmss");

        return $"sbr-rx-{zeitstempel}-seq{sequenznummer}-crc{bericht.BerichtPruefsumme:X4}";
    }

    /// <summary>
    /// Each of the five values falls back to its own text when empty, and the checksum is computed
    /// over those normalized texts as they are stored.
    /// </summary>
    private static Fb2SchmalbandRxFeldmetadaten ErzeugeFeldmetadaten(
        string? gegenstation,
        string? testort,
        string? frequenz,
        string? betriebsart,
        string? feldserienKennung)
    {
        string normalisierteGegenstation = NormalisiereText(
            gegenstation,
            ersatz: "unbekannt");
        string normalisierterTestort = NormalisiereText(
            testort,
            ersatz: "nicht erfasst");
        string normalisierteFrequenz = NormalisiereText(
            frequenz,
            ersatz: "unbekannt");
        string normalisierteBetriebsart = NormalisiereText(
            betriebsart,
            ersatz: "unbekannt");
        string normalisierteFeldserienKennung = NormalisiereText(
            feldserienKennung,
            ersatz: "nicht gesetzt");

        return new Fb2SchmalbandRxFeldmetadaten(
            normalisierteGegenstation,
            normalisierterTestort,
            normalisierteFrequenz,
            normalisierteBetriebsart,
            normalisierteFeldserienKennung,
            BerechneFeldmetadatenPruefsumme(
                normalisierteGegenstation,
                normalisierterTestort,
                normalisierteFrequenz,
                normalisierteBetriebsart,
                normalisierteFeldserienKennung));
    }

    /// <summary>
    /// Null, empty and whitespace-only input all give ersatz; any other value loses only its
    /// leading and trailing whitespace.
    /// </summary>
    private static string NormalisiereText(
        string? wert,
        string ersatz)
    {
        return string.IsNullOrWhiteSpace(wert)
            ? ersatz
            : wert.Trim();
    }

    /// <summary>
    /// The byte order below defines the checksum: reordering these writes or changing any encoding
    /// changes every checksum, and protocols stored before the change would then fail
    /// PruefeProtokoll.
    /// </summary>
    private static UInt16 BerechneProtokollPruefsumme(
        string protokollId,
        DateTimeOffset erstelltAm,
        string softwareVersion,
        string station,
        string profilKurzname,
        UInt16 sequenznummer,
        string ereignisStatus,
        string ereignisMeldung,
        string ereignisNaechsteAktion,
        UInt16 ereignisPruefsumme,
        string berichtId,
        string gesamtstatus,
        string hauptStufe,
        string hauptStatus,
        int sperren,
        int hinweise,
        int bereiteUebergaben,
        int okStufen,
        string naechsteAktion,
        string kurzbericht,
        string massnahmenKurztext,
        UInt16 berichtPruefsumme,
        Fb2SchmalbandRxFeldmetadaten feldmetadaten,
        string audioAufnahmeId,
        string audioAufnahmePfad,
        IReadOnlyList<Fb2SchmalbandRxPruefberichtMassnahmeProtokoll> massnahmen)
    {
        var daten = new List<byte>();

        SchreibeText(daten, protokollId);
        // Milliseconds since the Unix epoch ignore the offset and any sub-millisecond ticks, so
        // only the instant at millisecond precision counts.
        SchreibeInt64(daten, erstelltAm.ToUniversalTime().ToUnixTimeMilliseconds());
        SchreibeText(daten, softwareVersion);
        SchreibeText(daten, station);
        SchreibeText(daten, profilKurzname);
        SchreibeUInt16(daten, sequenznummer);

        SchreibeText(daten, ereignisStatus);
        SchreibeText(daten, ereignisMeldung);
        SchreibeText(daten, ereignisNaechsteAktion);
        SchreibeUInt16(daten, ereignisPruefsumme);

        SchreibeText(daten, berichtId);
        SchreibeText(daten, gesamtstatus);
        SchreibeText(daten, hauptStufe);
        SchreibeText(daten, hauptStatus);
        SchreibeInt32(daten, sperren);
        SchreibeInt32(daten, hinweise);
        SchreibeInt32(daten, bereiteUebergaben);
        SchreibeInt32(daten, okStufen);
        SchreibeText(daten, naechsteAktion);
        SchreibeText(daten, kurzbericht);
        SchreibeText(daten, massnahmenKurztext);
        SchreibeUInt16(daten, berichtPruefsumme);

        // The metadata bytes, including their own checksum, are written only when metadata exists,
        // so a protocol without metadata hashes a shorter byte sequence.
        if (feldmetadaten is not null)
        {
            SchreibeText(daten, feldmetadaten.Gegenstation);
            SchreibeText(daten, feldmetadaten.Testort);
            SchreibeText(daten, feldmetadaten.Frequenz);
            SchreibeText(daten, feldmetadaten.Betriebsart);
            SchreibeText(daten, feldmetadaten.FeldserienKennung);
            SchreibeUInt16(daten, feldmetadaten.MetadatenPruefsumme);
        }

        SchreibeText(daten, audioAufnahmeId);
        SchreibeText(daten, audioAufnahmePfad);

        // The count comes before the entries, which keeps a shorter list from hashing the same
        // bytes as the start of a longer one.
        SchreibeInt32(daten, massnahmen.Count);

        // Only each measure's checksum is hashed here, so a change to a measure field is detected
        // by the measure-level check in PruefeProtokoll.
        foreach (Fb2SchmalbandRxPruefberichtMassnahmeProtokoll massnahme in massnahmen)
        {
            SchreibeUInt16(daten, massnahme.MassnahmePruefsumme);
        }

        // The CRC itself comes from FunkbrueckePaketCodec.Crc16Ccitt, applied to the full
        // assembled buffer.
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Covers only the five metadata texts in their stored order; the result is written into the
    /// metadata record and also into the protocol checksum.
    /// </summary>
    private static UInt16 BerechneFeldmetadatenPruefsumme(
        string gegenstation,
        string testort,
        string frequenz,
        string betriebsart,
        string feldserienKennung)
    {
        var daten = new List<byte>();

        SchreibeText(daten, gegenstation);
        SchreibeText(daten, testort);
        SchreibeText(daten, frequenz);
        SchreibeText(daten, betriebsart);
        SchreibeText(daten, feldserienKennung);

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The three flags come last as one byte each, 1 for true and 0 for false, so true, false, true
    /// adds the bytes 01 00 01.
    /// </summary>
    private static UInt16 BerechneMassnahmeProtokollPruefsumme(
        string kurzname,
        string status,
        int prioritaet,
        string meldung,
        string naechsteAktion,
        bool istSperre,
        bool istHinweis,
        bool istBereit)
    {
        var daten = new List<byte>();

        SchreibeText(daten, kurzname);
        SchreibeText(daten, status);
        SchreibeInt32(daten, prioritaet);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);

        daten.Add((byte)(istSperre ? 1 : 0));
        daten.Add((byte)(istHinweis ? 1 : 0));
        daten.Add((byte)(istBereit ? 1 : 0));

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Each text is written as a four-byte big-endian length followed by its UTF-8 bytes, so
    /// "ab"+"c" and "a"+"bc" give different byte sequences and different checksums.
    /// </summary>
    private static void SchreibeText(
        List<byte> daten,
        string wert)
    {
        // Null is written the same way as an empty string, as length 0 with no bytes, so the two
        // are indistinguishable in any checksum; the length counts bytes, not characters, so "ä"
        // gets length 2.
        byte[] textbytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);

        SchreibeInt32(daten, textbytes.Length);
        daten.AddRange(textbytes);
    }

    /// <summary>
    /// Big-endian, high byte first: 0x1234 becomes 12 34.
    /// </summary>
    private static void SchreibeUInt16(
        List<byte> daten,
        UInt16 wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Big-endian with masking after each shift, so negative values keep their two's-complement
    /// bytes, for example -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(
        List<byte> daten,
        int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Same big-endian pattern over eight bytes, used only for the creation time in milliseconds.
    /// </summary>
    private static void SchreibeInt64(
        List<byte> daten,
        long wert)
    {
        daten.Add((byte)((wert >> 56) & 0xff));
        daten.Add((byte)((wert >> 48) & 0xff));
        daten.Add((byte)((wert >> 40) & 0xff));
        daten.Add((byte)((wert >> 32) & 0xff));
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
