/*
 * Turns a checked audio RX training evaluation into a fixed plan of data symbol windows.
 * ErzeugePlan takes the windows of the evaluation's source snapshot whose short name is "DAT", in
 * block order, and pairs each with the pilot evaluation of the same block index.
 * ErzeugeSymbolfenster then shifts the window's start and attaches frequency, phase and quality
 * values. The per-window results are averaged into plan figures, a status message is chosen, and a
 * CRC over the figures, the message and each window checksum seals the plan. PruefePlan rebuilds
 * the plan from its source evaluation and compares every field; all methods are static and share
 * no state.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Legt aus einer Audio-RX-Trainingauswertung die Daten-Symbolfenster des SB-R fest.
/// </summary>
public static class Fb2SchmalbandAudioRxSymbolfensterPlaner
{
    /// <summary>Erzeugt den festen Symbolfensterplan aus einer Trainingauswertung.</summary>
    public static Fb2SchmalbandAudioRxSymbolfensterPlan ErzeugePlan(Fb2SchmalbandAudioRxTrainingAuswertung trainingAuswertung)
    {
        // A null evaluation throws ArgumentNullException. A missing source hit or snapshot throws
        // the ArgumentException below, which PruefePlan turns into false.
        ArgumentNullException.ThrowIfNull(trainingAuswertung);
        var snapshot = trainingAuswertung.QuellTreffer?.QuellSnapshot
            ?? throw new ArgumentException(
                "Die SB-R-Symbolfensterplanung benötigt eine Audio-RX-Trainingauswertung mit Snapshot.",
                nameof(trainingAuswertung));

        // The filter and the sort by block index fix the order of global symbol starts and of the
        // window checksums in the plan checksum. OrderBy is stable, so windows with equal block
        // index keep their snapshot order.
        var datenFenster = snapshot.Fenster
            .Where(fenster => fenster.Kurzname == "DAT")
            .OrderBy(fenster => fenster.BlockIndex)
            .ToArray();
        var symbolfenster = new List<Fb2SchmalbandAudioRxSymbolfenster>(datenFenster.Length);
        var globalerSymbolStart = 0;

        foreach (var daten in datenFenster)
        {
            // The pilot is matched by block index alone, and the first match wins. With no match,
            // pilot is null: the window takes evaluation-wide fallbacks, gets quality 0 and is
            // invalid.
            var pilot = trainingAuswertung.Fenster.FirstOrDefault(eintrag => eintrag.QuellFenster.BlockIndex == daten.BlockIndex);
            var eintrag = ErzeugeSymbolfenster(trainingAuswertung, daten, pilot, globalerSymbolStart);
            symbolfenster.Add(eintrag);
            // This is a running sum of symbol counts. With data windows of 40 and 24 symbols, the
            // first starts at global symbol 0 and the second at 40.
            globalerSymbolStart += daten.SymbolAnzahl;
        }

        var symbolAnzahl = symbolfenster.Sum(eintrag => eintrag.SymbolAnzahl);
        // Averages are rounded to six decimals so a rebuild in PruefePlan reproduces them within
        // its 0.000001 tolerance. With no windows each figure is 0, since Average throws on an
        // empty sequence.
        var mittlereStartKorrektur = symbolfenster.Count == 0 ? 0.0 : RundeWert(symbolfenster.Average(eintrag => eintrag.StartKorrekturSamples));
        // The rest deviation is averaged over absolute values, so +3 Hz and -5 Hz give 4 Hz, not
        // -1 Hz.
        var mittlereRestAbweichung = symbolfenster.Count == 0 ? 0.0 : RundeWert(symbolfenster.Average(eintrag => Math.Abs(eintrag.RestFrequenzAbweichungHz)));
        var mittlerePhasenKorrektur = symbolfenster.Count == 0 ? 0.0 : RundeWert(symbolfenster.Average(eintrag => eintrag.PhasenKorrekturGrad));
        // Math.Round's default rounds a midpoint to even, so an average quality of 62.5 becomes
        // 62.
        var qualitaetProzent = symbolfenster.Count == 0 ? 0 : (int)Math.Round(symbolfenster.Average(eintrag => eintrag.QualitaetProzent));
        // The plan is valid only with a valid training, at least one data window and every window
        // valid on its own.
        var istGueltig = trainingAuswertung.IstGueltig
            && datenFenster.Length > 0
            && symbolfenster.All(eintrag => eintrag.IstGueltig);
        // The message enters the plan checksum. Interpolation formats N0 and decimals with the
        // current culture, so the message text and the checksum depend on that culture.
        var meldung = istGueltig
            ? $"Symbolfenster geplant: {symbolfenster.Count:N0} Datenfenster, {symbolAnzahl:N0} Symbol(e), Startkorrektur {mittlereStartKorrektur:+0.0;-0.0;0.0} Sample(s), Rest {mittlereRestAbweichung:0.0} Hz."
            : ErzeugeSperrMeldung(trainingAuswertung, datenFenster.Length);
        // The checksum is computed before construction because the plan stores it. Window
        // checksums enter in list order.
        var pruefsumme = BerechnePlanPruefsumme(
            trainingAuswertung,
            symbolfenster,
            snapshot.SamplesProSymbol,
            symbolAnzahl,
            mittlereStartKorrektur,
            mittlereRestAbweichung,
            mittlerePhasenKorrektur,
            qualitaetProzent,
            istGueltig,
            meldung);

        return new Fb2SchmalbandAudioRxSymbolfensterPlan(
            trainingAuswertung,
            symbolfenster,
            snapshot.SamplesProSymbol,
            symbolAnzahl,
            mittlereStartKorrektur,
            mittlereRestAbweichung,
            mittlerePhasenKorrektur,
            qualitaetProzent,
            istGueltig,
            meldung,
            pruefsumme);
    }

    /// <summary>Prüft Fensterliste und Planprüfsumme neu gegen den festen Plan.</summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxSymbolfensterPlan? plan)
    {
        // A plan without source evaluation or window list cannot be rebuilt and is rejected
        // instead of throwing.
        if (plan is null || plan.QuellAuswertung is null || plan.Fenster is null)
        {
            return false;
        }

        try
        {
            // Rebuilds the plan deterministically. Any stored field that differs fails the check,
            // and the averages may differ by at most 0.000001. Fenster is compared element by
            // element with the element type's Equals.
            var erwartet = ErzeugePlan(plan.QuellAuswertung);
            return plan.SamplesProSymbol == erwartet.SamplesProSymbol
                && plan.SymbolAnzahl == erwartet.SymbolAnzahl
                && Math.Abs(plan.MittlereStartKorrekturSamples - erwartet.MittlereStartKorrekturSamples) <= 0.000001
                && Math.Abs(plan.MittlereRestFrequenzAbweichungHz - erwartet.MittlereRestFrequenzAbweichungHz) <= 0.000001
                && Math.Abs(plan.MittlerePhasenKorrekturGrad - erwartet.MittlerePhasenKorrekturGrad) <= 0.000001
                && plan.QualitaetProzent == erwartet.QualitaetProzent
                && plan.IstGueltig == erwartet.IstGueltig
                && plan.Meldung == erwartet.Meldung
                && plan.PlanPruefsumme == erwartet.PlanPruefsumme
                && plan.Fenster.SequenceEqual(erwartet.Fenster);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            // Only argument, format and overflow failures become false; other exceptions reach the
            // caller.
            return false;
        }
    }

    /// <summary>Erzeugt ein einzelnes Daten-Symbolfenster.</summary>
    private static Fb2SchmalbandAudioRxSymbolfenster ErzeugeSymbolfenster(
        Fb2SchmalbandAudioRxTrainingAuswertung trainingAuswertung,
        Fb2SchmalbandAudioRxFenster datenFenster,
        Fb2SchmalbandAudioRxTrainingFensterAuswertung? pilot,
        int globalerSymbolStart)
    {
        // The null-forgiving access relies on ErzeugePlan having already rejected a missing source
        // hit.
        var snapshot = trainingAuswertung.QuellTreffer!.QuellSnapshot;
        // Clamping to at least one sample keeps a zero or negative snapshot value from cancelling
        // the clock correction.
        var samplesProSymbol = Math.Max(1, snapshot.SamplesProSymbol);
        // The clock correction is in symbols. It comes from the matched pilot, or otherwise from
        // the evaluation's mean.
        var taktKorrektur = pilot?.TaktKorrekturSamples ?? trainingAuswertung.MittlereTaktKorrekturSamples;
        // Start correction is the hit's timing offset plus the clock correction in samples,
        // rounded away from zero. Example: offset 3, correction -0.25 symbols and 10 samples per
        // symbol give -2.5, which rounds to -3, so the total is 0.
        var startKorrektur = trainingAuswertung.QuellTreffer.TimingAbweichungSamples + (int)Math.Round(taktKorrektur * samplesProSymbol, MidpointRounding.AwayFromZero);
        var korrigierterStart = datenFenster.StartSample + startKorrektur;
        // Without a pilot, the fallback is the evaluation's maximum rest deviation, not a mean.
        var restAbweichung = pilot?.RestFrequenzAbweichungHz ?? trainingAuswertung.MaximaleRestFrequenzAbweichungHz;
        var phasenKorrektur = pilot?.PhasenKorrekturGrad ?? trainingAuswertung.MittlerePhasenKorrekturGrad;
        // The lower of overall and pilot quality is taken, e.g. 80 and 65 give 65.
        var qualitaet = pilot == null
            ? 0
            : Math.Min(trainingAuswertung.QualitaetProzent, pilot.QualitaetProzent);
        // The corrected window must lie wholly inside the expected frame. Start 100 with 160
        // samples fails a 250-sample frame, because 260 exceeds 250.
        var istFensterImRahmen = korrigierterStart >= 0
            && korrigierterStart + datenFenster.SampleAnzahl <= snapshot.ErwarteteRahmenSamples;
        // The quality threshold of 50 is the same one the training applies to each pilot. The
        // short name test repeats the filter in ErzeugePlan.
        var istGueltig = trainingAuswertung.IstGueltig
            && datenFenster.Kurzname == "DAT"
            && datenFenster.SymbolAnzahl > 0
            && (pilot?.IstGueltig ?? false)
            && istFensterImRahmen
            && qualitaet >= 50;
        // Covers the source window checksum and every computed field in a fixed order. Reordering
        // fields or changing the scaling changes every stored checksum.
        var pruefsumme = BerechneSymbolfensterPruefsumme(
            datenFenster,
            datenFenster.BlockIndex,
            datenFenster.StartSample,
            korrigierterStart,
            startKorrektur,
            datenFenster.SampleAnzahl,
            datenFenster.SymbolAnzahl,
            globalerSymbolStart,
            restAbweichung,
            phasenKorrektur,
            taktKorrektur,
            qualitaet,
            istGueltig);

        return new Fb2SchmalbandAudioRxSymbolfenster(
            datenFenster,
            datenFenster.BlockIndex,
            datenFenster.StartSample,
            korrigierterStart,
            startKorrektur,
            datenFenster.SampleAnzahl,
            datenFenster.SymbolAnzahl,
            globalerSymbolStart,
            restAbweichung,
            phasenKorrektur,
            taktKorrektur,
            qualitaet,
            istGueltig,
            pruefsumme);
    }

    /// <summary>
    /// Reasons are tested in priority order: invalid training, then no data window. Any other cause
    /// of invalidity returns the last message.
    /// </summary>
    private static string ErzeugeSperrMeldung(Fb2SchmalbandAudioRxTrainingAuswertung trainingAuswertung, int datenFenster)
    {
        if (!trainingAuswertung.IstGueltig)
        {
            return "Symbolfenster gesperrt: Audio-RX-Training ist nicht gültig.";
        }

        if (datenFenster == 0)
        {
            return "Symbolfenster gesperrt: kein Datenfenster im Audio-RX-Snapshot.";
        }

        return "Symbolfenster gesperrt: mindestens ein Datenfenster liegt außerhalb des korrigierten Rahmens.";
    }

    /// <summary>
    /// Writes the window fields big-endian into a byte list and passes it to
    /// FunkbrueckePaketCodec.Crc16Ccitt.
    /// </summary>
    private static ushort BerechneSymbolfensterPruefsumme(
        Fb2SchmalbandAudioRxFenster datenFenster,
        int blockIndex,
        int rohStartSample,
        int korrigierterStartSample,
        int startKorrekturSamples,
        int sampleAnzahl,
        int symbolAnzahl,
        int globalerSymbolStartIndex,
        double restFrequenzAbweichungHz,
        double phasenKorrekturGrad,
        double taktKorrekturSamples,
        int qualitaetProzent,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, datenFenster.FensterPruefsumme);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, rohStartSample);
        SchreibeInt32(daten, korrigierterStartSample);
        SchreibeInt32(daten, startKorrekturSamples);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeInt32(daten, globalerSymbolStartIndex);
        // Doubles enter as thousandths rounded away from zero, so 1.2341 and 1.2344 both become
        // 1234 and give the same checksum.
        SchreibeInt32(daten, Skaliere(restFrequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(phasenKorrekturGrad, 1000));
        SchreibeInt32(daten, Skaliere(taktKorrekturSamples, 1000));
        SchreibeInt32(daten, qualitaetProzent);
        // Validity is a single byte, 1 or 0.
        daten.Add(istGueltig ? (byte)1 : (byte)0);

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Chains the training checksum, plan figures, the length-prefixed message and each window
    /// checksum in order. Any change in the training or in one window changes the plan checksum.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxTrainingAuswertung trainingAuswertung,
        IReadOnlyList<Fb2SchmalbandAudioRxSymbolfenster> fenster,
        int samplesProSymbol,
        int symbolAnzahl,
        double mittlereStartKorrekturSamples,
        double mittlereRestFrequenzAbweichungHz,
        double mittlerePhasenKorrekturGrad,
        int qualitaetProzent,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, trainingAuswertung.AuswertungPruefsumme);
        SchreibeInt32(daten, samplesProSymbol);
        SchreibeInt32(daten, symbolAnzahl);
        SchreibeInt32(daten, Skaliere(mittlereStartKorrekturSamples, 1000));
        SchreibeInt32(daten, Skaliere(mittlereRestFrequenzAbweichungHz, 1000));
        SchreibeInt32(daten, Skaliere(mittlerePhasenKorrekturGrad, 1000));
        SchreibeInt32(daten, qualitaetProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        // The length prefix keeps the message bytes apart from the window checksums that follow.
        SchreibeText(daten, meldung);
        foreach (var eintrag in fenster)
        {
            SchreibeUInt16(daten, eintrag.SymbolfensterPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Six decimals with Math.Round's default midpoint-to-even rounding.
    /// </summary>
    private static double RundeWert(double wert) => Math.Round(wert, 6);

    /// <summary>
    /// Rounds the scaled value away from zero: a scaled 12.5 becomes 13 and -12.5 becomes -13.
    /// </summary>
    private static int Skaliere(double wert, int faktor) => (int)Math.Round(wert * faktor, MidpointRounding.AwayFromZero);

    private static void SchreibeText(List<byte> daten, string wert)
    {
        // Null becomes an empty string, written as length 0 with no bytes. The prefix counts UTF-8
        // bytes, so "ü" adds length 2.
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
        // Big-endian: 0x01020304 is written as 01 02 03 04, and -1 as FF FF FF FF in two's
        // complement.
        daten.Add((byte)((wert >> 24) & 0xff));
        daten.Add((byte)((wert >> 16) & 0xff));
        daten.Add((byte)((wert >> 8) & 0xff));
        daten.Add((byte)(wert & 0xff));
    }
}
