/*
 * Turns a receive handover into a lab acceptance record by decoding its payload bytes as UTF-8.
 * The text then yields either an accepted FB2 frame, a rejected frame attempt or a plain lab
 * payload. Every record is built through one private overload that also computes its checksum.
 * PruefeAnnahme replays the whole decision from the referenced handover and compares the results
 * field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Eigener Laborpfad für eine prüfbare SB-R-RX-Übergabe.
///
/// Dieser Codec nimmt vorhandene SB-R-Demodulator-Snapshots entgegen. Er öffnet
/// weder Audioausgabe noch sockets und ist noch nicht in den RX-Hauptpfad
/// eingebunden.
/// </summary>
public static class Fb2SchmalbandRxLaborAnnahmeCodec
{
    private const string StandardQuelle = "SB-R-Laborübergabe";

    /// <summary>
    /// Erzeugt aus einer RX-Übergabe eine Laborannahme. Enthält der Payload einen
    /// gültigen FB2-Rahmen, wird dieser übernommen. Andernfalls bleibt die gesamte
    /// UTF-8-Nutzlast als Labor-Payload sichtbar.
    /// </summary>
    public static Fb2SchmalbandRxLaborAnnahme ErzeugeAnnahme(
        Fb2SchmalbandRxUebergabe uebergabe,
        string quelle = StandardQuelle)
    {
        ArgumentNullException.ThrowIfNull(uebergabe);
        // Trimmed here, so PruefeAnnahme can pass the stored name back in and get the same value.
        quelle = string.IsNullOrWhiteSpace(quelle) ? StandardQuelle : quelle.Trim();

        // A handover that is not ready gives an invalid record with empty text, and its payload is
        // never decoded.
        if (!uebergabe.IstBereit)
            return ErzeugeAnnahme(
                uebergabe,
                null,
                string.Empty,
                quelle,
                false,
                false,
                "SB-R-RX-Übergabe ist nicht bereit.");

        var rahmenText = Encoding.UTF8.GetString(uebergabe.Nutzdaten);
        // On success the text returned by the finder is kept as the frame text, not the whole
        // decoded payload.
        var hatRahmen = Fb2RahmenCodec.VersucheFindenRahmen(rahmenText, out var rohText, out var rahmen, out var meldung);
        if (hatRahmen && rahmen is not null)
            return ErzeugeAnnahme(
                uebergabe,
                rahmen,
                rohText,
                quelle,
                true,
                true,
                $"SB-R-RX-Laborannahme: FB2-Rahmen {rahmen.Kopf.Art} #{rahmen.Kopf.Sequenznummer} von {rahmen.Kopf.Absender} nach {rahmen.Kopf.Empfaenger} übernommen.");

        // "FB2|" anywhere in the text marks the payload as a frame attempt, which is kept as
        // invalid with the finder's message; only text without that marker is accepted as a valid
        // lab payload.
        var starteMitFb2Kopf = rahmenText.Contains("FB2|", StringComparison.Ordinal);
        var istLaborpayload = !starteMitFb2Kopf;
        var laborMeldung = starteMitFb2Kopf
            ? $"SB-R-RX-Laborannahme: FB2-Rahmen verworfen ({meldung})."
            : "SB-R-RX-Laborannahme: Nutzlast ohne FB2-Rahmenkopf als Laborpayload angenommen.";

        return ErzeugeAnnahme(
            uebergabe,
            null,
            rahmenText,
            quelle,
            false,
            istLaborpayload,
            laborMeldung);
    }

    /// <summary>
    /// Prüft die Laborannahme erneut anhand des referenzierten RX-Snapshots. Der
    /// Vergleich ist bewusst hart, damit ein weiterer eigener RX-Laborpfad denselben
    /// synthetischen Kurzsnapshot reproduzieren kann.
    /// </summary>
    public static bool PruefeAnnahme(Fb2SchmalbandRxLaborAnnahme? annahme)
    {
        if (annahme is null || annahme.QuellUebergabe is null)
            return false;

        try
        {
            // Rebuilds from the stored handover and name; the handover itself is compared only
            // through its checksums inside AnnahmePruefsumme.
            var erwartet = ErzeugeAnnahme(annahme.QuellUebergabe, annahme.Quelle);
            return annahme.RahmenText == erwartet.RahmenText &&
                   annahme.Quelle == erwartet.Quelle &&
                   annahme.IstFb2Rahmen == erwartet.IstFb2Rahmen &&
                   annahme.IstGueltig == erwartet.IstGueltig &&
                   annahme.Meldung == erwartet.Meldung &&
                   annahme.AnnahmePruefsumme == erwartet.AnnahmePruefsumme &&
                   RahmenSindGleich(annahme.Rahmen, erwartet.Rahmen);
        }
        catch (Exception ex) when (
            ex is ArgumentException or
            FormatException or
            OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Central constructor, so the stored checksum is always computed over exactly the values the
    /// record holds.
    /// </summary>
    private static Fb2SchmalbandRxLaborAnnahme ErzeugeAnnahme(
        Fb2SchmalbandRxUebergabe uebergabe,
        Fb2Rahmen? rahmen,
        string rahmenText,
        string quelle,
        bool istFb2Rahmen,
        bool istGueltig,
        string meldung)
    {
        return new Fb2SchmalbandRxLaborAnnahme(
            uebergabe,
            rahmen,
            rahmenText,
            quelle,
            istFb2Rahmen,
            istGueltig,
            meldung,
            BerechneAnnahmePruefsumme(uebergabe, rahmen, rahmenText, quelle, istFb2Rahmen, istGueltig, meldung));
    }

    /// <summary>
    /// Two absent frames count as equal; one absent and one present do not.
    /// </summary>
    private static bool RahmenSindGleich(Fb2Rahmen? links, Fb2Rahmen? rechts)
    {
        if (links is null || rechts is null)
            return links is null && rechts is null;

        // The header is compared with its type's == operator and the payload bytes element by
        // element.
        return links.Kopf == rechts.Kopf &&
               links.RahmenText == rechts.RahmenText &&
               links.Nutzdaten.SequenceEqual(rechts.Nutzdaten);
    }

    /// <summary>
    /// Serializes handover checksums, flags, strings and frame header in fixed big-endian order and
    /// hashes them with FunkbrueckePaketCodec.Crc16Ccitt.
    /// </summary>
    private static ushort BerechneAnnahmePruefsumme(
        Fb2SchmalbandRxUebergabe uebergabe,
        Fb2Rahmen? rahmen,
        string rahmenText,
        string quelle,
        bool istFb2Rahmen,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, uebergabe.UebergabePruefsumme);
        SchreibeUInt16(daten, uebergabe.NutzdatenPruefsumme);
        SchreibeInt32(daten, uebergabe.NutzdatenBytes);
        daten.Add(uebergabe.IstBereit ? (byte)1 : (byte)0);
        daten.Add(istFb2Rahmen ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, quelle);
        SchreibeText(daten, rahmenText);
        SchreibeText(daten, meldung);

        // A presence byte marks whether frame header fields follow, so a record without a frame
        // hashes differently from one with a frame.
        if (rahmen is null)
        {
            daten.Add(0);
        }
        else
        {
            daten.Add(1);
            // Art and Modus are each written as a single byte.
            daten.Add((byte)rahmen.Kopf.Art);
            daten.Add((byte)rahmen.Kopf.Modus);
            SchreibeUInt16(daten, rahmen.Kopf.Sequenznummer);
            SchreibeInt32(daten, rahmen.Kopf.NutzdatenBytes);
            SchreibeUInt16(daten, rahmen.Kopf.NutzdatenPruefsumme);
            SchreibeUInt16(daten, rahmen.Kopf.KopfPruefsumme);
            SchreibeText(daten, rahmen.Kopf.Absender);
            SchreibeText(daten, rahmen.Kopf.Empfaenger);
        }

        var roh = daten.ToArray();
        return FunkbrueckePaketCodec.Crc16Ccitt(roh);
    }

    /// <summary>
    /// Length-prefixed UTF-8; null and empty hash identically.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string? wert)
    {
        var roh = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, roh.Length);
        daten.AddRange(roh);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
