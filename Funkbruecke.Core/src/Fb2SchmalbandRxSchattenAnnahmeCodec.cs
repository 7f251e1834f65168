/*
 * Builds and re-checks a shadow acceptance that sets the audio RX candidate's payload against the
 * active loopback lab acceptance. The public ErzeugeAnnahme decodes the audio RX plan payload as
 * UTF-8, looks for an FB2 frame in it, compares the raw bytes with the loopback plan and the
 * decoded result with the active acceptance, then picks a message. It hands all of these values to
 * the private overload, which stores them with a CRC-based checksum over the same values.
 * PruefeAnnahme rebuilds the acceptance from its stored inputs and requires field-by-field
 * equality, so a stored value that no longer matches a fresh build makes it fail.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandRxSchattenAnnahmeCodec
{
    /// <summary>
    /// Stored as AudioRxQuelle in every acceptance built here and hashed into its checksum, so
    /// changing it changes every checksum and acceptances built with the old value no longer pass
    /// PruefeAnnahme.
    /// </summary>
    private const string SchattenQuelle = "SB-R-Audio-RX-Schatten";

    /// <summary>
    /// Throws for a null selection or active acceptance, and substitutes the lab source for a null
    /// candidate source. The result is valid only when all of these pass: the selection, the active
    /// acceptance (both its flag and a re-check by its codec), the decoded payload, the byte
    /// comparison with the loopback plan, and the comparison with the active acceptance.
    /// </summary>
    public static Fb2SchmalbandRxSchattenAnnahme ErzeugeAnnahme(
        Fb2SchmalbandRxUebergabeAuswahl auswahl,
        Fb2SchmalbandRxLaborAnnahme aktiveAnnahme,
        Fb2SchmalbandAudioRxKandidatenQuelle? audioRxKandidatenQuelle = null)
    {
        ArgumentNullException.ThrowIfNull(auswahl);
        ArgumentNullException.ThrowIfNull(aktiveAnnahme);

        audioRxKandidatenQuelle ??= Fb2SchmalbandAudioRxKandidatenQuelleCodec.ErzeugeLaborQuelle();
        // The chain is built before the readiness check, so even a blocked acceptance carries a
        // non-null chain and its checksum, which PruefeAnnahme requires.
        var audioRxSchattenKette = Fb2SchmalbandAudioRxSchattenKetteCodec.ErzeugeKette(
            audioRxKandidatenQuelle,
            auswahl.AudioRxPlan);
        var eingangspufferQuelleBereit = audioRxKandidatenQuelle.IstBereit;

        // A candidate that is not technically ready gives an acceptance with empty text, zero
        // bytes, no frame and every flag false, and its payload is never read.
        if (!auswahl.AudioRxKandidat.IstTechnischBereit)
        {
            return ErzeugeAnnahme(
                auswahl,
                aktiveAnnahme,
                audioRxKandidatenQuelle,
                audioRxSchattenKette,
                eingangspufferQuelleBereit,
                null,
                string.Empty,
                SchattenQuelle,
                0,
                false,
                false,
                false,
                false,
                false,
                "Schattenannahme gesperrt: Audio-RX-Kandidat ist nicht bereit.");
        }

        var rohdaten = auswahl.AudioRxPlan.Nutzdaten.ToArray();
        // The whole decoded text is the default stored text; if a frame is found, the text
        // reported by the frame search replaces it.
        var audioRxRahmenText = Encoding.UTF8.GetString(rohdaten);
        var geleseneQuelle = audioRxRahmenText;
        Fb2Rahmen? geleseneAnnahme = null;
        var istFb2Rahmen = false;
        // Starts as valid, so a payload with neither a frame nor the "FB2|" marker counts as a
        // valid plain lab payload without a frame.
        var istGueltig = true;
        var meldung = eingangspufferQuelleBereit
            ? "Schattenannahme geprüft: Audio-RX-Laborpayload dekodiert, Eingangspufferquelle vorbereitet."
            : "Schattenannahme geprüft: Audio-RX-Laborpayload dekodiert.";

        if (Fb2RahmenCodec.VersucheFindenRahmen(
                audioRxRahmenText,
                out var gefundeneQuelle,
                out var gelesenerRahmen,
                out var fehler)
            && gelesenerRahmen is not null)
        {
            geleseneAnnahme = gelesenerRahmen;
            geleseneQuelle = gefundeneQuelle;
            istFb2Rahmen = true;
            meldung = eingangspufferQuelleBereit
                ? $"Schattenannahme geprüft: Audio-RX-FB2-Rahmen {gelesenerRahmen.Kopf.Art} #{gelesenerRahmen.Kopf.Sequenznummer} dekodiert, Eingangspufferquelle vorbereitet."
                : $"Schattenannahme geprüft: Audio-RX-FB2-Rahmen {gelesenerRahmen.Kopf.Art} #{gelesenerRahmen.Kopf.Sequenznummer} dekodiert.";
        }
        else if (audioRxRahmenText.Contains("FB2|", StringComparison.Ordinal))
        {
            // Text that contains the "FB2|" marker but yields no frame is treated as a damaged
            // frame. The payload is marked invalid and the parser's error text goes into the
            // message.
            istGueltig = false;
            meldung = $"Schattenannahme gesperrt: Audio-RX-FB2-Rahmen verworfen ({fehler}).";
        }

        // Needs a ready loopback candidate: an unready one makes this false even when the bytes
        // are identical.
        var nutzdatenGleich = auswahl.LoopbackKandidat.IstTechnischBereit &&
            rohdaten.SequenceEqual(auswahl.LoopbackPlan.Nutzdaten);
        var annahmeGleich = AnnahmeStimmtUeberein(
            aktiveAnnahme,
            geleseneAnnahme,
            geleseneQuelle,
            istFb2Rahmen,
            istGueltig);
        // Re-runs the active acceptance's own verification as well as reading its flag, so an
        // active acceptance whose stored values no longer agree blocks this one.
        var aktiveAnnahmeIstGueltig = aktiveAnnahme.IstGueltig &&
            Fb2SchmalbandRxLaborAnnahmeCodec.PruefeAnnahme(aktiveAnnahme);

        var annahmeIstGueltig = auswahl.IstGueltig &&
            aktiveAnnahmeIstGueltig &&
            istGueltig &&
            nutzdatenGleich &&
            annahmeGleich;

        // Messages follow a priority: success, invalid selection, invalid active acceptance,
        // differing bytes, differing acceptance. The last two apply only while the payload is
        // valid, so a rejected FB2 frame keeps its rejection message unless the selection or the
        // active acceptance is invalid.
        if (annahmeIstGueltig)
        {
            meldung = eingangspufferQuelleBereit
                ? "Schattenannahme geprüft: Audio-RX-Kandidat stimmt mit aktiver Loopback-Laborannahme überein; Eingangspufferquelle vorbereitet."
                : "Schattenannahme geprüft: Audio-RX-Kandidat stimmt mit aktiver Loopback-Laborannahme überein.";
        }
        else if (!auswahl.IstGueltig)
        {
            meldung = "Schattenannahme gesperrt: RX-Pfadauswahl ist nicht gültig.";
        }
        else if (!aktiveAnnahmeIstGueltig)
        {
            meldung = "Schattenannahme gesperrt: aktive Loopback-Laborannahme ist nicht gültig.";
        }
        else if (istGueltig && !nutzdatenGleich)
        {
            meldung = "Schattenannahme gesperrt: Audio-RX-Nutzdaten weichen vom aktiven Loopback-Laborpfad ab.";
        }
        else if (istGueltig && !annahmeGleich)
        {
            meldung = "Schattenannahme gesperrt: Audio-RX-Annahme weicht von der aktiven Loopback-Laborannahme ab.";
        }

        return ErzeugeAnnahme(
            auswahl,
            aktiveAnnahme,
            audioRxKandidatenQuelle,
            audioRxSchattenKette,
            eingangspufferQuelleBereit,
            geleseneAnnahme,
            geleseneQuelle,
            SchattenQuelle,
            rohdaten.Length,
            istFb2Rahmen,
            istGueltig,
            nutzdatenGleich,
            annahmeGleich,
            annahmeIstGueltig,
            meldung);
    }

    /// <summary>
    /// Returns false for missing references, or when any stored value differs from a fresh build
    /// from the stored selection, active acceptance and candidate source. The stored chain must
    /// pass its codec's check and match the rebuilt chain's checksum. Argument, format and overflow
    /// exceptions during the rebuild count as failure; any other exception propagates.
    /// </summary>
    public static bool PruefeAnnahme(Fb2SchmalbandRxSchattenAnnahme annahme)
    {
        if (annahme is null
            || annahme.QuellAuswahl is null
            || annahme.AktiveAnnahme is null
            || annahme.AudioRxKandidatenQuelle is null
            || annahme.AudioRxSchattenKette is null)
        {
            return false;
        }

        try
        {
            var erwartet = ErzeugeAnnahme(
                annahme.QuellAuswahl,
                annahme.AktiveAnnahme,
                annahme.AudioRxKandidatenQuelle);

            return annahme.AudioRxRahmenText == erwartet.AudioRxRahmenText
                && Fb2SchmalbandAudioRxKandidatenQuelleCodec.PruefeQuelle(annahme.AudioRxKandidatenQuelle)
                && Fb2SchmalbandAudioRxSchattenKetteCodec.PruefeKette(annahme.AudioRxSchattenKette)
                && annahme.AudioRxSchattenKette.KettenPruefsumme == erwartet.AudioRxSchattenKette.KettenPruefsumme
                && annahme.EingangspufferQuelleBereit == erwartet.EingangspufferQuelleBereit
                && annahme.AudioRxQuelle == erwartet.AudioRxQuelle
                && annahme.AudioRxNutzdatenBytes == erwartet.AudioRxNutzdatenBytes
                && annahme.AudioRxIstFb2Rahmen == erwartet.AudioRxIstFb2Rahmen
                && annahme.AudioRxIstGueltig == erwartet.AudioRxIstGueltig
                && annahme.NutzdatenGleich == erwartet.NutzdatenGleich
                && annahme.AnnahmeGleich == erwartet.AnnahmeGleich
                && annahme.IstGueltig == erwartet.IstGueltig
                && annahme.Meldung == erwartet.Meldung
                && annahme.SchattenPruefsumme == erwartet.SchattenPruefsumme
                && RahmenSindGleich(annahme.AudioRxRahmen, erwartet.AudioRxRahmen);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Every acceptance is constructed here, so its checksum is computed from exactly the values it
    /// stores, and a fresh build is always self-consistent.
    /// </summary>
    private static Fb2SchmalbandRxSchattenAnnahme ErzeugeAnnahme(
        Fb2SchmalbandRxUebergabeAuswahl auswahl,
        Fb2SchmalbandRxLaborAnnahme aktiveAnnahme,
        Fb2SchmalbandAudioRxKandidatenQuelle audioRxKandidatenQuelle,
        Fb2SchmalbandAudioRxSchattenKette audioRxSchattenKette,
        bool eingangspufferQuelleBereit,
        Fb2Rahmen? audioRxRahmen,
        string audioRxRahmenText,
        string audioRxQuelle,
        int audioRxNutzdatenBytes,
        bool audioRxIstFb2Rahmen,
        bool audioRxIstGueltig,
        bool nutzdatenGleich,
        bool annahmeGleich,
        bool istGueltig,
        string meldung)
    {
        return new Fb2SchmalbandRxSchattenAnnahme(
            auswahl,
            aktiveAnnahme,
            audioRxKandidatenQuelle,
            audioRxSchattenKette,
            eingangspufferQuelleBereit,
            audioRxRahmen,
            audioRxRahmenText,
            audioRxQuelle,
            audioRxNutzdatenBytes,
            audioRxIstFb2Rahmen,
            audioRxIstGueltig,
            nutzdatenGleich,
            annahmeGleich,
            istGueltig,
            meldung,
            BerechneSchattenPruefsumme(
                auswahl,
                aktiveAnnahme,
                audioRxKandidatenQuelle,
                audioRxSchattenKette,
                eingangspufferQuelleBereit,
                audioRxRahmen,
                audioRxRahmenText,
                audioRxQuelle,
                audioRxNutzdatenBytes,
                audioRxIstFb2Rahmen,
                audioRxIstGueltig,
                nutzdatenGleich,
                annahmeGleich,
                istGueltig,
                meldung));
    }

    /// <summary>
    /// Matches only when both sides are valid, agree on whether a frame was found, hold the same
    /// text and carry equal frames. A plain payload without a frame matches an active acceptance
    /// that has none either.
    /// </summary>
    private static bool AnnahmeStimmtUeberein(
        Fb2SchmalbandRxLaborAnnahme aktiveAnnahme,
        Fb2Rahmen? audioRxRahmen,
        string audioRxRahmenText,
        bool audioRxIstFb2Rahmen,
        bool audioRxIstGueltig)
    {
        return aktiveAnnahme.IstGueltig
            && audioRxIstGueltig
            && aktiveAnnahme.IstFb2Rahmen == audioRxIstFb2Rahmen
            && aktiveAnnahme.RahmenText == audioRxRahmenText
            && RahmenSindGleich(aktiveAnnahme.Rahmen, audioRxRahmen);
    }

    /// <summary>
    /// Two null frames count as equal and a single null as unequal. Otherwise the header, the frame
    /// text and the payload bytes must all agree.
    /// </summary>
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
    /// Serializes fixed-width values, flag bytes and length-prefixed texts in a fixed order, then
    /// takes the Crc16Ccitt of the buffer. Reordering any write changes every checksum. Nested
    /// objects enter only through their own checksums, and the frame payload only through its CRC.
    /// </summary>
    private static ushort BerechneSchattenPruefsumme(
        Fb2SchmalbandRxUebergabeAuswahl auswahl,
        Fb2SchmalbandRxLaborAnnahme aktiveAnnahme,
        Fb2SchmalbandAudioRxKandidatenQuelle audioRxKandidatenQuelle,
        Fb2SchmalbandAudioRxSchattenKette audioRxSchattenKette,
        bool eingangspufferQuelleBereit,
        Fb2Rahmen? audioRxRahmen,
        string audioRxRahmenText,
        string audioRxQuelle,
        int audioRxNutzdatenBytes,
        bool audioRxIstFb2Rahmen,
        bool audioRxIstGueltig,
        bool nutzdatenGleich,
        bool annahmeGleich,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, auswahl.AuswahlPruefsumme);
        SchreibeUInt16(daten, auswahl.AudioRxKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, auswahl.AudioRxSchattenKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, auswahl.LoopbackKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, auswahl.KandidatenVergleich.VergleichPruefsumme);
        SchreibeUInt16(daten, aktiveAnnahme.AnnahmePruefsumme);
        SchreibeUInt16(daten, audioRxKandidatenQuelle.QuellePruefsumme);
        SchreibeUInt16(daten, audioRxSchattenKette.KettenPruefsumme);
        SchreibeInt32(daten, audioRxNutzdatenBytes);
        daten.Add(eingangspufferQuelleBereit ? (byte)1 : (byte)0);
        daten.Add(audioRxIstFb2Rahmen ? (byte)1 : (byte)0);
        daten.Add(audioRxIstGueltig ? (byte)1 : (byte)0);
        daten.Add(nutzdatenGleich ? (byte)1 : (byte)0);
        daten.Add(annahmeGleich ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, audioRxQuelle);
        SchreibeText(daten, audioRxRahmenText);
        SchreibeText(daten, meldung);

        // The 0/1 marker records whether a frame is present before any header fields are written.
        if (audioRxRahmen is null)
        {
            daten.Add(0);
        }
        else
        {
            daten.Add(1);
            // Kind and mode are each cast to a single byte.
            daten.Add((byte)audioRxRahmen.Kopf.Art);
            daten.Add((byte)audioRxRahmen.Kopf.Modus);
            SchreibeUInt16(daten, audioRxRahmen.Kopf.Sequenznummer);
            SchreibeInt32(daten, audioRxRahmen.Kopf.NutzdatenBytes);
            SchreibeUInt16(daten, audioRxRahmen.Kopf.NutzdatenPruefsumme);
            SchreibeUInt16(daten, audioRxRahmen.Kopf.KopfPruefsumme);
            SchreibeUInt16(daten, FunkbrueckePaketCodec.Crc16Ccitt(audioRxRahmen.Nutzdaten));
            SchreibeText(daten, audioRxRahmen.Kopf.Absender);
            SchreibeText(daten, audioRxRahmen.Kopf.Empfaenger);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes a 4-byte big-endian UTF-8 byte count, then the bytes, with null treated as empty. The
    /// prefix keeps neighbouring texts apart: "ab" then "c" gives 00 00 00 02 61 62 00 00 00 01 63,
    /// which differs from "a" then "bc".
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Big-endian, so 0x1234 is written as 0x12 then 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Big-endian, most significant byte first: 300 becomes 00 00 01 2C. Negative values come out
    /// in two's complement, so -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
