/*
 * Compares a test recording against the reference snapshot reached through the SB-R shadow chain
 * and produces a sealed evaluation. The evaluation holds the expected frame length, tolerance,
 * sample and time deviation, four check flags, validity and evaluability, a message and a
 * next-step text. ErzeugeAuswertung derives all of these and always sets IstFreigegeben to false.
 * A CRC16 over these fields, with the recording and chain included only through their own
 * checksums, seals the result, and PruefeAuswertung recomputes that CRC from the stored fields.
 * Integers are written big-endian and texts as length-prefixed UTF-8, the same encoding the
 * recording codec uses.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxTestAuswertungCodec
{
    public static Fb2SchmalbandAudioRxTestAuswertung ErzeugeAuswertung(
        Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung,
        Fb2SchmalbandAudioRxSchattenKette schattenKette)
    {
        ArgumentNullException.ThrowIfNull(aufzeichnung);
        ArgumentNullException.ThrowIfNull(schattenKette);

        // The snapshot supplies the reference rate, samples per symbol and expected frame length
        // used below.
        var snapshot = HoleSnapshot(schattenKette);
        var erwarteteRahmenSamples = snapshot.ErwarteteRahmenSamples;
        // The tolerance is two symbols or a twentieth of a second, whichever is larger; e.g. 8000
        // Hz and 10 samples per symbol give max(20, 400) = 400.
        var toleranzSamples = Math.Max(snapshot.SamplesProSymbol * 2, snapshot.AbtastrateHz / 20);
        // Positive when the recording is longer than the expected frame.
        var sampleAbweichung = aufzeichnung.SampleAnzahl - erwarteteRahmenSamples;
        // Converted to milliseconds and rounded to 6 decimals; e.g. 80 extra samples at 8000 Hz
        // give 10 ms. A rate of 0 yields 0 instead of dividing by zero.
        var dauerAbweichungMillisekunden = snapshot.AbtastrateHz > 0
            ? RundeWert((sampleAbweichung * 1_000d) / snapshot.AbtastrateHz)
            : 0d;

        // The rate must match exactly.
        var abtastratePassend = aufzeichnung.AbtastrateHz == snapshot.AbtastrateHz;
        // The recording may not be shorter than the frame, but may exceed it by the larger of the
        // tolerance and one second of samples; e.g. a 4000-sample frame at 8000 Hz accepts 4000 to
        // 12000 samples.
        var laengePassend = aufzeichnung.SampleAnzahl >= erwarteteRahmenSamples &&
                            aufzeichnung.SampleAnzahl <= erwarteteRahmenSamples + Math.Max(toleranzSamples, snapshot.AbtastrateHz);
        // The peak may reach 1.1, and the RMS floor is the same 0.004 as MindestEffektivwert in
        // the recording codec.
        var pegelPlausibel = aufzeichnung.SignalVorhanden && aufzeichnung.Spitzenwert <= 1.1 && aufzeichnung.Effektivwert >= 0.004;
        var schattenKetteVollstaendig = schattenKette.NutzdatenRuecklaufBereit;
        // Validity only requires a nonzero checksum here; the recording's fields are not
        // re-verified.
        var aufzeichnungGueltig = aufzeichnung.AufzeichnungPruefsumme != 0;
        var schattenKetteGueltig = schattenKette.IstGueltig && schattenKette.KettenPruefsumme != 0;
        var istGueltig = aufzeichnungGueltig &&
                         schattenKetteGueltig &&
                         erwarteteRahmenSamples > 0 &&
                         snapshot.AbtastrateHz > 0;
        // Evaluability needs validity, recording readiness and all four checks.
        var istAuswertbar = istGueltig &&
                            aufzeichnung.IstBereit &&
                            abtastratePassend &&
                            laengePassend &&
                            pegelPlausibel &&
                            schattenKetteVollstaendig;
        // Release stays false in every case, but it is still part of the checksum.
        var istFreigegeben = false;
        // Message and next action test the conditions in the same order, so both texts refer to
        // the same first failing check.
        var meldung = ErzeugeMeldung(
            istGueltig,
            istAuswertbar,
            abtastratePassend,
            laengePassend,
            pegelPlausibel,
            schattenKetteVollstaendig,
            sampleAbweichung,
            aufzeichnung);
        var naechsteAktion = ErzeugeNaechsteAktion(
            istGueltig,
            istAuswertbar,
            abtastratePassend,
            laengePassend,
            pegelPlausibel,
            schattenKetteVollstaendig,
            aufzeichnung);
        var auswertungPruefsumme = BerechneAuswertungPruefsumme(
            aufzeichnung,
            schattenKette,
            erwarteteRahmenSamples,
            toleranzSamples,
            sampleAbweichung,
            dauerAbweichungMillisekunden,
            abtastratePassend,
            laengePassend,
            pegelPlausibel,
            schattenKetteVollstaendig,
            istAuswertbar,
            istFreigegeben,
            istGueltig,
            meldung,
            naechsteAktion);

        return new Fb2SchmalbandAudioRxTestAuswertung(
            aufzeichnung,
            schattenKette,
            erwarteteRahmenSamples,
            toleranzSamples,
            sampleAbweichung,
            dauerAbweichungMillisekunden,
            abtastratePassend,
            laengePassend,
            pegelPlausibel,
            schattenKetteVollstaendig,
            istAuswertbar,
            istFreigegeben,
            istGueltig,
            meldung,
            naechsteAktion,
            auswertungPruefsumme);
    }

    /// <summary>
    /// Recomputes the checksum from the stored fields only; flags, deviations and texts are not
    /// re-derived from the recording and chain. The result is true when the checksum matches, the
    /// expected frame is positive, the tolerance is non-negative and both embedded checksums are
    /// nonzero.
    /// </summary>
    public static bool PruefeAuswertung(Fb2SchmalbandAudioRxTestAuswertung auswertung)
    {
        // A missing evaluation, recording or chain yields false instead of throwing.
        if (auswertung?.Aufzeichnung is null || auswertung.SchattenKette is null)
        {
            return false;
        }

        // Argument, format and overflow exceptions raised during recomputation yield false; other
        // exception types still propagate.
        try
        {
        var erwartete = BerechneAuswertungPruefsumme(
            auswertung.Aufzeichnung,
            auswertung.SchattenKette,
            auswertung.ErwarteteRahmenSamples,
            auswertung.ToleranzSamples,
            auswertung.SampleAbweichung,
            auswertung.DauerAbweichungMillisekunden,
            auswertung.AbtastratePassend,
            auswertung.LaengePassend,
            auswertung.PegelPlausibel,
            auswertung.SchattenKetteVollstaendig,
            auswertung.IstAuswertbar,
            auswertung.IstFreigegeben,
            auswertung.IstGueltig,
            auswertung.Meldung,
            auswertung.NaechsteAktion);

            return auswertung.ErwarteteRahmenSamples > 0 &&
                auswertung.ToleranzSamples >= 0 &&
                auswertung.Aufzeichnung.AufzeichnungPruefsumme != 0 &&
                auswertung.SchattenKette.KettenPruefsumme != 0 &&
                auswertung.AuswertungPruefsumme == erwartete;
        }
        catch (Exception ausnahme) when (ausnahme is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Follows the chain back through its nested source plans, evaluation and hit to the reference
    /// snapshot.
    /// </summary>
    private static Fb2SchmalbandAudioRxSnapshot HoleSnapshot(Fb2SchmalbandAudioRxSchattenKette schattenKette)
    {
        return schattenKette
            .QuellNutzdatenPlan
            .QuellPlan
            .QuellPlan
            .QuellPlan
            .QuellPlan
            .QuellAuswertung
            .QuellTreffer
            .QuellSnapshot;
    }

    /// <summary>
    /// Builds the message: a blocked text when invalid, or a summary with count, signed deviation,
    /// peak and RMS when evaluable. Otherwise it gives the recording's own hint when the recording
    /// is not ready, or else the text of the first failing check.
    /// </summary>
    private static string ErzeugeMeldung(
        bool istGueltig,
        bool istAuswertbar,
        bool abtastratePassend,
        bool laengePassend,
        bool pegelPlausibel,
        bool schattenKetteVollstaendig,
        int sampleAbweichung,
        Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung)
    {
        if (!istGueltig)
        {
            return "SB-R-Testauswertung gesperrt: Aufzeichnung oder Schattenkette ist nicht prüfbar.";
        }

        if (istAuswertbar)
        {
            // "+#;-#;0" prints the deviation with its sign, e.g. +12, -5 or 0; N0 groups thousands
            // according to the current culture.
            return $"SB-R-Testaufzeichnung auswertbar: {aufzeichnung.SampleAnzahl:N0} echte Sample(s), Abweichung {sampleAbweichung:+#;-#;0} Sample(s), Peak {aufzeichnung.Spitzenwert:0.000}, RMS {aufzeichnung.Effektivwert:0.000}; keine produktive RX-Umschaltung.";
        }

        // Reuses the hint stored by the recording codec, either from ErzeugeHinweis or from the
        // metadata path.
        if (!aufzeichnung.IstBereit)
        {
            return aufzeichnung.Hinweis;
        }

        if (!abtastratePassend)
        {
            return "SB-R-Testauswertung wartet: Abtastrate der Aufzeichnung passt nicht zum SB-R-Referenzpfad.";
        }

        if (!laengePassend)
        {
            return $"SB-R-Testauswertung wartet: Aufzeichnungslänge passt noch nicht zum erwarteten Rahmen, Abweichung {sampleAbweichung:+#;-#;0} Sample(s).";
        }

        if (!pegelPlausibel)
        {
            return "SB-R-Testauswertung wartet: Pegel der Aufzeichnung ist für eine kontrollierte Auswertung nicht plausibel.";
        }

        if (!schattenKetteVollstaendig)
        {
            return "SB-R-Testauswertung wartet: Schattenkette deckt noch nicht alle RX-Stufen bis Nutzdaten ab.";
        }

        return "SB-R-Testauswertung wartet auf weitere kontrollierte Eingangsdaten.";
    }

    /// <summary>
    /// Chooses the next step for the same cases, in the same order, as ErzeugeMeldung.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
        bool istGueltig,
        bool istAuswertbar,
        bool abtastratePassend,
        bool laengePassend,
        bool pegelPlausibel,
        bool schattenKetteVollstaendig,
        Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung)
    {
        if (!istGueltig)
        {
            return "Aufzeichnung und Schattenkette erneut aus den aktuellen Eingangsdaten erzeugen.";
        }

        if (istAuswertbar)
        {
            return "Nächster Schritt: kontrollierte Sampleentscheidungen vorbereiten; produktive Übergabe bleibt gesperrt.";
        }

        if (!aufzeichnung.IstBereit)
        {
            return aufzeichnung.Hinweis;
        }

        if (!abtastratePassend)
        {
            return "Audioeingang auf die SB-R-Referenzabtastrate einstellen oder vor der Auswertung resamplen.";
        }

        if (!laengePassend)
        {
            return "Aufzeichnung auf einen vollständigen SB-R-Testrahmen begrenzen oder weiter Samples sammeln.";
        }

        if (!pegelPlausibel)
        {
            return "Audiopegel prüfen und einen sauberen FB2/SB-R-Testrahmen aufnehmen.";
        }

        if (!schattenKetteVollstaendig)
        {
            return "Eingangspuffer bis zur vollständigen Schattenkette füllen.";
        }

        return "Kontrollierte SB-R-Testaufnahme erneut auswerten.";
    }

    /// <summary>
    /// Seals the evaluation. The recording and chain enter only through their checksums, followed
    /// by frame, tolerance and deviation values, the time deviation in thousandths of a
    /// millisecond, seven flag bytes and both texts. Because the texts are included, rewording any
    /// message makes evaluations stored before the change fail PruefeAuswertung.
    /// </summary>
    private static ushort BerechneAuswertungPruefsumme(
        Fb2SchmalbandAudioRxTestAufzeichnung aufzeichnung,
        Fb2SchmalbandAudioRxSchattenKette schattenKette,
        int erwarteteRahmenSamples,
        int toleranzSamples,
        int sampleAbweichung,
        double dauerAbweichungMillisekunden,
        bool abtastratePassend,
        bool laengePassend,
        bool pegelPlausibel,
        bool schattenKetteVollstaendig,
        bool istAuswertbar,
        bool istFreigegeben,
        bool istGueltig,
        string meldung,
        string naechsteAktion)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, aufzeichnung.AufzeichnungPruefsumme);
        SchreibeUInt16(daten, schattenKette.KettenPruefsumme);
        SchreibeInt32(daten, erwarteteRahmenSamples);
        SchreibeInt32(daten, toleranzSamples);
        SchreibeInt32(daten, sampleAbweichung);
        SchreibeInt32(daten, Skaliere(dauerAbweichungMillisekunden, 1_000));
        daten.Add(abtastratePassend ? (byte)1 : (byte)0);
        daten.Add(laengePassend ? (byte)1 : (byte)0);
        daten.Add(pegelPlausibel ? (byte)1 : (byte)0);
        daten.Add(schattenKetteVollstaendig ? (byte)1 : (byte)0);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istFreigegeben ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Rounds to 6 decimals, so a millisecond value keeps nanosecond steps before Skaliere reduces
    /// it to microseconds.
    /// </summary>
    private static double RundeWert(double wert)
    {
        return Math.Round(wert, 6);
    }

    /// <summary>
    /// Converts to a fixed-point integer with halves rounded away from zero; the time deviation
    /// uses factor 1000, e.g. 12.5 ms becomes 12500.
    /// </summary>
    private static int Skaliere(double wert, int faktor)
    {
        return (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Writes a 4-byte byte count and then the UTF-8 bytes; null is written like an empty string.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// High byte first.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    /// <summary>
    /// Big-endian; e.g. 0x01020304 becomes 01 02 03 04.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
