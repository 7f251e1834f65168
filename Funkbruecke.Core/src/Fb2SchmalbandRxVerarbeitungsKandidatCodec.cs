/*
 * Turns a lab RX acceptance into a candidate for handover to the FB2 RX processing, and re-checks
 * such candidates. ErzeugeKandidat picks one of three outcomes from the acceptance and passes it
 * to the private overload. That overload attaches a CRC checksum over the acceptance and handover
 * checksums, the flags, the texts and the frame header. PruefeKandidat rebuilds the candidate from
 * its stored acceptance and compares every field.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandRxVerarbeitungsKandidatCodec
{
    /// <summary>
    /// Stored as ZielPfad in every candidate and hashed into its checksum, so changing it
    /// invalidates candidates built with the old value.
    /// </summary>
    private const string ZielPfad = "bestehende FB2-RX-Verarbeitung";

    /// <summary>
    /// An invalid acceptance gives an invalid, not-ready candidate whose message wraps the
    /// acceptance's own. A valid acceptance with a frame gives a valid, ready candidate whose
    /// source is suffixed "/RX-Laborannahme". Any other valid acceptance, including one flagged as
    /// a frame but holding none, gives a valid candidate that is not ready.
    /// </summary>
    public static Fb2SchmalbandRxVerarbeitungsKandidat ErzeugeKandidat(Fb2SchmalbandRxLaborAnnahme annahme)
    {
        ArgumentNullException.ThrowIfNull(annahme);

        if (!annahme.IstGueltig)
        {
            return ErzeugeKandidat(
                annahme,
                null,
                annahme.RahmenText,
                annahme.Quelle,
                false,
                false,
                $"FB2-RX-Verarbeitung gesperrt: {annahme.Meldung}");
        }

        if (annahme.IstFb2Rahmen && annahme.Rahmen is not null)
        {
            return ErzeugeKandidat(
                annahme,
                annahme.Rahmen,
                annahme.RahmenText,
                $"{annahme.Quelle}/RX-Laborannahme",
                true,
                true,
                $"FB2-RX-Kandidat bereit: {annahme.Rahmen.Kopf.Art} #{annahme.Rahmen.Kopf.Sequenznummer} für kontrollierte Übergabe.");
        }

        return ErzeugeKandidat(
            annahme,
            null,
            annahme.RahmenText,
            annahme.Quelle,
            true,
            false,
            "FB2-RX-Kandidat geprüft: Laborpayload enthält keinen FB2-Rahmen für die Übergabe.");
    }

    /// <summary>
    /// Returns false for a null candidate or source acceptance, or when any stored field differs
    /// from a rebuild from the stored acceptance. Argument, format and overflow exceptions during
    /// the rebuild count as failure.
    /// </summary>
    public static bool PruefeKandidat(Fb2SchmalbandRxVerarbeitungsKandidat kandidat)
    {
        if (kandidat is null || kandidat.QuellAnnahme is null)
        {
            return false;
        }

        try
        {
            var erwartet = ErzeugeKandidat(kandidat.QuellAnnahme);

            return kandidat.RahmenText == erwartet.RahmenText
                && kandidat.Quelle == erwartet.Quelle
                && kandidat.ZielPfad == erwartet.ZielPfad
                && kandidat.IstGueltig == erwartet.IstGueltig
                && kandidat.IstBereit == erwartet.IstBereit
                && kandidat.Meldung == erwartet.Meldung
                && kandidat.KandidatPruefsumme == erwartet.KandidatPruefsumme
                && RahmenSindGleich(kandidat.Rahmen, erwartet.Rahmen);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// All candidates are constructed here, so the checksum always covers exactly the values
    /// stored.
    /// </summary>
    private static Fb2SchmalbandRxVerarbeitungsKandidat ErzeugeKandidat(
        Fb2SchmalbandRxLaborAnnahme annahme,
        Fb2Rahmen? rahmen,
        string rahmenText,
        string quelle,
        bool istGueltig,
        bool istBereit,
        string meldung)
    {
        return new Fb2SchmalbandRxVerarbeitungsKandidat(
            annahme,
            rahmen,
            rahmenText,
            quelle,
            ZielPfad,
            istGueltig,
            istBereit,
            meldung,
            BerechneKandidatPruefsumme(annahme, rahmen, rahmenText, quelle, istGueltig, istBereit, meldung));
    }

    private static bool RahmenSindGleich(Fb2Rahmen? links, Fb2Rahmen? rechts)
    {
        if (links is null || rechts is null)
        {
            return links is null && rechts is null;
        }

        return links.Kopf == rechts.Kopf
            && links.RahmenText == rechts.RahmenText
            && links.Nutzdaten.SequenceEqual(rechts.Nutzdaten);
    }

    /// <summary>
    /// A frame contributes only its header fields, after a 0/1 presence marker; its payload bytes
    /// are not serialized here. The acceptance's own IstFb2Rahmen flag is hashed alongside the
    /// candidate's flags, and the nested acceptance and handover enter only through their
    /// checksums.
    /// </summary>
    private static ushort BerechneKandidatPruefsumme(
        Fb2SchmalbandRxLaborAnnahme annahme,
        Fb2Rahmen? rahmen,
        string rahmenText,
        string quelle,
        bool istGueltig,
        bool istBereit,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, annahme.AnnahmePruefsumme);
        SchreibeUInt16(daten, annahme.QuellUebergabe.UebergabePruefsumme);
        daten.Add(annahme.IstFb2Rahmen ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        daten.Add(istBereit ? (byte)1 : (byte)0);
        SchreibeText(daten, quelle);
        SchreibeText(daten, ZielPfad);
        SchreibeText(daten, rahmenText);
        SchreibeText(daten, meldung);

        if (rahmen is null)
        {
            daten.Add(0);
        }
        else
        {
            daten.Add(1);
            daten.Add((byte)rahmen.Kopf.Art);
            daten.Add((byte)rahmen.Kopf.Modus);
            SchreibeUInt16(daten, rahmen.Kopf.Sequenznummer);
            SchreibeInt32(daten, rahmen.Kopf.NutzdatenBytes);
            SchreibeUInt16(daten, rahmen.Kopf.NutzdatenPruefsumme);
            SchreibeUInt16(daten, rahmen.Kopf.KopfPruefsumme);
            SchreibeText(daten, rahmen.Kopf.Absender);
            SchreibeText(daten, rahmen.Kopf.Empfaenger);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes a 4-byte big-endian UTF-8 length before the bytes, with null treated as empty, so
    /// adjacent texts cannot run together.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Two bytes, high byte first.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Four bytes, most significant first, with negative values in two's complement.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
