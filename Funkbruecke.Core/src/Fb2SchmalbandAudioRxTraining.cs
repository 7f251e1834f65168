/*
 * Evaluates the pilot windows of a sync hit's audio RX snapshot. ErzeugeAuswertung takes each
 * window whose short name is "PIL" and lets ErzeugeFensterAuswertung derive frequency deviation,
 * residual, phase and clock corrections and a quality. These come from the hit's timing offset,
 * found flag and quality, and from the window's block index and duration. They are then aggregated
 * into means, a maximum residual, a validity flag and a message. A CRC over the aggregates, the
 * message and each pilot checksum in snapshot order seals the result. PruefeAuswertung reruns the
 * evaluation with the stored range and target and compares every field; the two constants are only
 * parameter defaults.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Prüft Pilotfenster gegen den ausgerichteten Audio-RX-Snapshot des SB-R.
/// </summary>
public static class Fb2SchmalbandAudioRxTraining
{
    /// <summary>Standard-Trägersuchbereich für den SB-R in Hz.</summary>
    public const int StandardFrequenzSuchbereichHz = 100;

    /// <summary>Standardziel für die verbleibende Trägerabweichung des SB-R in Hz.</summary>
    public const int StandardZielRestabweichungHz = 20;

    /// <summary>Erzeugt die Trainingauswertung aus einem Synchronworttreffer.</summary>
    public static Fb2SchmalbandAudioRxTrainingAuswertung ErzeugeAuswertung(
        Fb2SchmalbandAudioRxSyncTreffer syncTreffer,
        int frequenzSuchbereichHz = StandardFrequenzSuchbereichHz,
        int zielRestabweichungHz = StandardZielRestabweichungHz)
    {
        ArgumentNullException.ThrowIfNull(syncTreffer);

        // Both limits must be positive. The search range bounds the deviation clamp, and the
        // target caps the residual and scales the quality penalty.
        if (frequenzSuchbereichHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(frequenzSuchbereichHz), "Der Frequenzsuchbereich muss größer als null sein.");
        }

        if (zielRestabweichungHz <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(zielRestabweichungHz), "Das Restabweichungsziel muss größer als null sein.");
        }

        // Pilots stay in snapshot order without sorting. That order decides the checksum chain and
        // the sequence comparison in PruefeAuswertung.
        var pilotFenster = syncTreffer.QuellSnapshot.Fenster
            .Where(fenster => fenster.Kurzname == "PIL")
            .ToArray()
            .Select(fenster => ErzeugeFensterAuswertung(syncTreffer, fenster, frequenzSuchbereichHz, zielRestabweichungHz))
            .ToArray();

        // Rounding to six decimals keeps aggregates reproducible on a rerun. An empty pilot list
        // yields zeros, since Average and Max throw on empty sequences.
        var mittlereFrequenzAbweichung = pilotFenster.Length == 0 ? 0.0 : RundeWert(pilotFenster.Average(fenster => fenster.FrequenzAbweichungHz));
        // The worst absolute residual, not a mean, is what is checked against the target.
        var maximaleRestAbweichung = pilotFenster.Length == 0 ? 0.0 : RundeWert(pilotFenster.Max(fenster => Math.Abs(fenster.RestFrequenzAbweichungHz)));
        var mittlerePhasenKorrektur = pilotFenster.Length == 0 ? 0.0 : RundeWert(pilotFenster.Average(fenster => fenster.PhasenKorrekturGrad));
        var mittlereTaktKorrektur = pilotFenster.Length == 0 ? 0.0 : RundeWert(pilotFenster.Average(fenster => fenster.TaktKorrekturSamples));
        // Default midpoint-to-even rounding: an average of 72.5 gives 72.
        var qualitaetProzent = pilotFenster.Length == 0 ? 0 : (int)Math.Round(pilotFenster.Average(fenster => fenster.QualitaetProzent));
        // Valid only with a found sync word, at least one pilot, every pilot valid and the worst
        // residual within target.
        var istGueltig = syncTreffer.IstGefunden
            && pilotFenster.Length > 0
            && pilotFenster.All(fenster => fenster.IstGueltig)
            && maximaleRestAbweichung <= zielRestabweichungHz;
        // The message becomes part of the checksum, and its numbers are formatted with the current
        // culture.
        var meldung = istGueltig
            ? $"Training geprüft: {pilotFenster.Length:N0} Pilotfenster, Frequenz {mittlereFrequenzAbweichung:+0.0;-0.0;0.0} Hz, Rest {maximaleRestAbweichung:0.0} Hz, Qualität {qualitaetProzent} %."
            : ErzeugeSperrMeldung(syncTreffer, pilotFenster.Length, maximaleRestAbweichung, zielRestabweichungHz);
        var pruefsumme = BerechneAuswertungPruefsumme(
            syncTreffer,
            pilotFenster,
            frequenzSuchbereichHz,
            zielRestabweichungHz,
            mittlereFrequenzAbweichung,
            maximaleRestAbweichung,
            mittlerePhasenKorrektur,
            mittlereTaktKorrektur,
            qualitaetProzent,
            istGueltig,
            meldung);

        return new Fb2SchmalbandAudioRxTrainingAuswertung(
            syncTreffer,
            pilotFenster,
            frequenzSuchbereichHz,
            zielRestabweichungHz,
            mittlereFrequenzAbweichung,
            maximaleRestAbweichung,
            mittlerePhasenKorrektur,
            mittlereTaktKorrektur,
            qualitaetProzent,
            istGueltig,
            meldung,
            pruefsumme);
    }

    /// <summary>Prüft die interne Pilot- und Auswertesumme gegen eine erneute feste Berechnung.</summary>
    public static bool PruefeAuswertung(Fb2SchmalbandAudioRxTrainingAuswertung auswertung)
    {
        // Null input or missing parts return false instead of throwing, although the parameter is
        // not declared nullable.
        if (auswertung is null || auswertung.QuellTreffer is null || auswertung.Fenster is null)
        {
            return false;
        }

        try
        {
            // A rerun with the stored parameters. A non-positive stored limit throws
            // ArgumentOutOfRangeException, which derives from ArgumentException and so ends as
            // false.
            var erwartet = ErzeugeAuswertung(
                auswertung.QuellTreffer,
                auswertung.FrequenzSuchbereichHz,
                auswertung.ZielRestabweichungHz);

            return auswertung.FrequenzSuchbereichHz == erwartet.FrequenzSuchbereichHz
                && auswertung.ZielRestabweichungHz == erwartet.ZielRestabweichungHz
                && Math.Abs(auswertung.MittlereFrequenzAbweichungHz - erwartet.MittlereFrequenzAbweichungHz) <= 0.000001
                && Math.Abs(auswertung.MaximaleRestFrequenzAbweichungHz - erwartet.MaximaleRestFrequenzAbweichungHz) <= 0.000001
                && Math.Abs(auswertung.MittlerePhasenKorrekturGrad - erwartet.MittlerePhasenKorrekturGrad) <= 0.000001
                && Math.Abs(auswertung.MittlereTaktKorrekturSamples - erwartet.MittlereTaktKorrekturSamples) <= 0.000001
                && auswertung.QualitaetProzent == erwartet.QualitaetProzent
                && auswertung.IstGueltig == erwartet.IstGueltig
                && auswertung.Meldung == erwartet.Meldung
                && auswertung.AuswertungPruefsumme == erwartet.AuswertungPruefsumme
                && auswertung.Fenster.SequenceEqual(erwartet.Fenster);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            // Only argument, format and overflow failures become false; other exceptions reach the
            // caller.
            return false;
        }
    }

    /// <summary>Wertet ein einzelnes Pilotfenster aus.</summary>
    private static Fb2SchmalbandAudioRxTrainingFensterAuswertung ErzeugeFensterAuswertung(
        Fb2SchmalbandAudioRxSyncTreffer syncTreffer,
        Fb2SchmalbandAudioRxFenster fenster,
        int frequenzSuchbereichHz,
        int zielRestabweichungHz)
    {
        // Timing offset in symbols: 4 samples at 16 samples per symbol give 0.25. The divisor is
        // at least 1.
        var symbolfehler = (double)syncTreffer.TimingAbweichungSamples / Math.Max(1, syncTreffer.QuellSnapshot.SamplesProSymbol);
        // Each block index adds a quarter hertz, so block 2 adds 0.5 Hz.
        var fensterAnteil = fenster.BlockIndex * 0.25;
        // Half the search range per symbol of timing error, plus the block share, clamped to
        // ±range. With 0.25 symbols, range 100 and block 2: 0.25 × 100 / 2 + 0.5 = 13 Hz.
        var frequenzAbweichung = RundeWert(Math.Clamp(symbolfehler * frequenzSuchbereichHz / 2.0 + fensterAnteil, -frequenzSuchbereichHz, frequenzSuchbereichHz));
        // With a found sync word the residual is a tenth of the deviation, capped at the target,
        // so 13 Hz leaves 1.3 Hz. Without one the full deviation remains.
        var restAbweichung = syncTreffer.IstGefunden
            ? RundeWert(Math.Min(Math.Abs(frequenzAbweichung) * 0.1, zielRestabweichungHz))
            : RundeWert(Math.Abs(frequenzAbweichung));
        // Opposes the deviation, scaled by window duration (at least 0.001 s) and by 36. Thus 13
        // Hz over 0.02 s gives -9.36 degrees.
        var phasenKorrektur = RundeWert(-frequenzAbweichung * Math.Max(0.001, fenster.DauerSekunden) * 36.0);
        // Cancels the timing offset in symbols: 4 samples at 16 per symbol give -0.25. The plan
        // turns this back into samples for the data windows.
        var taktKorrektur = RundeWert(-syncTreffer.TimingAbweichungSamples / (double)Math.Max(1, syncTreffer.QuellSnapshot.SamplesProSymbol));
        // Each 1 % of the target residual costs one quality point, e.g. 2 Hz with a 20 Hz target
        // costs 10 points. The result is a percentage between 0 and 100.
        var qualitaet = syncTreffer.IstGefunden
            ? Math.Clamp(syncTreffer.QualitaetProzent - (int)Math.Round(restAbweichung * 100.0 / Math.Max(1, zielRestabweichungHz)), 0, 100)
            : 0;
        // A pilot passes only with a found sync word, deviation within range, residual within
        // target and quality of at least 50.
        var istGueltig = syncTreffer.IstGefunden
            && Math.Abs(frequenzAbweichung) <= frequenzSuchbereichHz
            && restAbweichung <= zielRestabweichungHz
            && qualitaet >= 50;
        // Computed before construction because each pilot evaluation stores its own checksum,
        // which the aggregate checksum chains.
        var pruefsumme = BerechneFensterAuswertungPruefsumme(
            fenster,
            frequenzAbweichung,
            restAbweichung,
            phasenKorrektur,
            taktKorrektur,
            qualitaet,
            istGueltig);

        return new Fb2SchmalbandAudioRxTrainingFensterAuswertung(
            fenster,
            frequenzAbweichung,
            restAbweichung,
            phasenKorrektur,
            taktKorrektur,
            qualitaet,
            istGueltig,
            pruefsumme);
    }

    /// <summary>
    /// Tested in priority order: missing sync word, then no pilot. Any other cause of invalidity
    /// returns the residual message.
    /// </summary>
    private static string ErzeugeSperrMeldung(
        Fb2SchmalbandAudioRxSyncTreffer syncTreffer,
        int pilotFenster,
        double maximaleRestAbweichung,
        int zielRestabweichungHz)
    {
        if (!syncTreffer.IstGefunden)
        {
            return "Training gesperrt: kein gültiger Synchronworttreffer.";
        }

        if (pilotFenster == 0)
        {
            return "Training gesperrt: kein Pilotfenster im Audio-RX-Snapshot.";
        }

        return $"Training unsicher: Restabweichung {maximaleRestAbweichung:0.0} Hz über Ziel {zielRestabweichungHz} Hz.";
    }

    /// <summary>
    /// Writes the pilot window checksum, block index, scaled doubles, quality and validity byte
    /// big-endian and passes them to FunkbrueckePaketCodec.Crc16Ccitt.
    /// </summary>
    private static ushort BerechneFensterAuswertungPruefsumme(
        Fb2SchmalbandAudioRxFenster fenster,
        double frequenzAbweichungHz,
        double restFrequenzAbweichungHz,
        double phasenKorrekturGrad,
        double taktKorrekturSamples,
        int qualitaetProzent,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, fenster.FensterPruefsumme);
        SchreibeInt32(daten, fenster.BlockIndex);
        // Scaled by 1000 and rounded away from zero, so 13 Hz enters as 13000 and -9.36 degrees as
        // -9360.
        SchreibeInt32(daten, Skaliere(frequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(restFrequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(phasenKorrekturGrad, 1000));
        SchreibeInt32(daten, Skaliere(taktKorrekturSamples, 1000));
        SchreibeInt32(daten, qualitaetProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Chains the sync hit checksum, both parameters, the aggregates, the length-prefixed message
    /// and each pilot checksum in order. A change in the hit or in any pilot changes the result.
    /// </summary>
    private static ushort BerechneAuswertungPruefsumme(
        Fb2SchmalbandAudioRxSyncTreffer syncTreffer,
        IReadOnlyList<Fb2SchmalbandAudioRxTrainingFensterAuswertung> fenster,
        int frequenzSuchbereichHz,
        int zielRestabweichungHz,
        double mittlereFrequenzAbweichungHz,
        double maximaleRestFrequenzAbweichungHz,
        double mittlerePhasenKorrekturGrad,
        double mittlereTaktKorrekturSamples,
        int qualitaetProzent,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, syncTreffer.TrefferPruefsumme);
        SchreibeInt32(daten, frequenzSuchbereichHz);
        SchreibeInt32(daten, zielRestabweichungHz);
        SchreibeInt32(daten, Skaliere(mittlereFrequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(maximaleRestFrequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(mittlerePhasenKorrekturGrad, 1000));
        SchreibeInt32(daten, Skaliere(mittlereTaktKorrekturSamples, 1000));
        SchreibeInt32(daten, qualitaetProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        // The length prefix separates the message bytes from the pilot checksums that follow.
        SchreibeText(daten, meldung);
        foreach (var eintrag in fenster)
        {
            SchreibeUInt16(daten, eintrag.FensterAuswertungPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Six decimals with Math.Round's default midpoint-to-even rounding.
    /// </summary>
    private static double RundeWert(double wert) => Math.Round(wert, 6);

    /// <summary>
    /// Rounds the scaled value away from zero: a scaled 2.5 becomes 3 and -2.5 becomes -3.
    /// </summary>
    private static int Skaliere(double wert, int faktor) => (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);

    private static void SchreibeText(List<byte> daten, string wert)
    {
        // Null becomes an empty string. The length prefix counts UTF-8 bytes, not characters.
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        // The high byte goes first.
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xff));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        // Big-endian in two's complement: -1 is written as FF FF FF FF.
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
