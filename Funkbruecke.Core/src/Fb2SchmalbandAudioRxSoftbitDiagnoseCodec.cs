/*
 * Builds a softbit diagnosis plan from a sample-decision plan. Each sample decision is expanded
 * into one entry per softbit, and its expected bit is compared with the decided bit. Counts, a
 * mean reliability, a message and a next action are then derived from those entries. Every softbit
 * and the whole plan carry a CRC-16-CCITT over a big-endian serialization of their fields, and
 * PruefePlan recomputes these to detect stored values that no longer match. ErzeugePlan always
 * sets IstFreigegeben to false.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxSoftbitDiagnoseCodec
{
    public static Fb2SchmalbandAudioRxSoftbitDiagnosePlan ErzeugePlan(
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan samplePlan)
    {
        ArgumentNullException.ThrowIfNull(samplePlan);

        // Softbits are expanded only when the source plan is evaluable; otherwise the empty array
        // makes every count and the mean zero.
        var softbits = samplePlan.IstAuswertbar
            ? ErzeugeSoftbits(samplePlan)
            : Array.Empty<Fb2SchmalbandAudioRxSoftbitEntscheidung>();
        var entscheidbareSoftbits = softbits.Count(softbit => softbit.IstEntscheidbar);
        var referenzTreffer = softbits.Count(softbit => softbit.IstReferenzTreffer);
        // IstReferenzTreffer requires IstEntscheidbar in ErzeugeSoftbit, so for softbits built
        // here this difference is never negative.
        var abweichungen = entscheidbareSoftbits - referenzTreffer;
        // The mean covers decidable softbits only, and the zero guard keeps Average from throwing
        // on an empty sequence. Math.Round rounds halves to even, so 72.5 becomes 72.
        var mittlereZuverlaessigkeit = entscheidbareSoftbits == 0
            ? 0
            : (int)Math.Round(softbits
                .Where(softbit => softbit.IstEntscheidbar)
                .Average(softbit => softbit.ZuverlaessigkeitProzent));
        var quellPlanGueltig = Fb2SchmalbandAudioRxSampleEntscheidungsCodec.PruefePlan(samplePlan);
        // A source plan can be evaluable and still give no decidable softbits, for example when no
        // decision has a positive SoftbitAnzahl; the diagnosis then counts as not evaluable.
        var istAuswertbar = samplePlan.IstAuswertbar && entscheidbareSoftbits > 0;
        const bool istFreigegeben = false;
        // All already returns true on an empty sequence, so the Length check only short-circuits.
        // This flag requires the source plan's own check and every softbit checksum to pass.
        var ok = quellPlanGueltig
            && (softbits.Length == 0 || softbits.All(PruefeSoftbit));
        var meldung = ErzeugeMeldung(
            samplePlan,
            istAuswertbar,
            entscheidbareSoftbits,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit);
        var naechsteAktion = ErzeugeNaechsteAktion(
            samplePlan,
            istAuswertbar,
            abweichungen);

        // The plan checksum is computed from exactly the values handed to the constructor, in the
        // field order PruefePlan later reads back.
        return new Fb2SchmalbandAudioRxSoftbitDiagnosePlan(
            samplePlan,
            softbits,
            softbits.Length,
            entscheidbareSoftbits,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istFreigegeben,
            ok,
            meldung,
            naechsteAktion,
            BerechnePlanPruefsumme(
                samplePlan,
                softbits,
                softbits.Length,
                entscheidbareSoftbits,
                referenzTreffer,
                abweichungen,
                mittlereZuverlaessigkeit,
                istAuswertbar,
                istFreigegeben,
                ok,
                meldung,
                naechsteAktion));
    }

    /// <summary>
    /// Recomputes the counters and the mean from the softbit list and the checksum from the stored
    /// fields. IstAuswertbar, IstGueltig, Meldung and NaechsteAktion are not re-derived and are
    /// covered only by the plan checksum. Null parts, any mismatch, and argument, format or
    /// overflow exceptions all yield false.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxSoftbitDiagnosePlan? plan)
    {
        if (plan is null || plan.QuellPlan is null || plan.Softbits is null)
        {
            return false;
        }

        try
        {
            var entscheidbareSoftbits = plan.Softbits.Count(softbit => softbit.IstEntscheidbar);
            var referenzTreffer = plan.Softbits.Count(softbit => softbit.IstReferenzTreffer);
            var mittlereZuverlaessigkeit = entscheidbareSoftbits == 0
                ? 0
                : (int)Math.Round(plan.Softbits
                    .Where(softbit => softbit.IstEntscheidbar)
                    .Average(softbit => softbit.ZuverlaessigkeitProzent));
            var pruefsumme = BerechnePlanPruefsumme(
                plan.QuellPlan,
                plan.Softbits,
                plan.SoftbitAnzahl,
                plan.EntscheidbareSoftbits,
                plan.ReferenzTreffer,
                plan.Abweichungen,
                plan.MittlereZuverlaessigkeitProzent,
                plan.IstAuswertbar,
                plan.IstFreigegeben,
                plan.IstGueltig,
                plan.Meldung,
                plan.NaechsteAktion);

            // Abweichungen is compared with the recomputed difference rather than with the stored
            // counters, so tampered counters cannot cancel each other out.
            return plan.SoftbitAnzahl == plan.Softbits.Count
                && plan.EntscheidbareSoftbits == entscheidbareSoftbits
                && plan.ReferenzTreffer == referenzTreffer
                && plan.Abweichungen == entscheidbareSoftbits - referenzTreffer
                && plan.MittlereZuverlaessigkeitProzent == mittlereZuverlaessigkeit
                && plan.PlanPruefsumme == pruefsumme
                && plan.Softbits.All(PruefeSoftbit)
                && Fb2SchmalbandAudioRxSampleEntscheidungsCodec.PruefePlan(plan.QuellPlan);
        }
        catch (Exception exception) when (exception is ArgumentException
            or FormatException
            or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// The stable sort by block, global symbol and symbol-in-window index makes global softbit
    /// numbering independent of the source order. Indices run contiguously from zero: decisions
    /// with 2 and 3 softbits get indices 0–1 and 2–4.
    /// </summary>
    private static Fb2SchmalbandAudioRxSoftbitEntscheidung[] ErzeugeSoftbits(
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan samplePlan)
    {
        var entscheidungen = samplePlan.Entscheidungen
            .OrderBy(entscheidung => entscheidung.QuellPunkt.BlockIndex)
            .ThenBy(entscheidung => entscheidung.QuellPunkt.GlobalerSymbolIndex)
            .ThenBy(entscheidung => entscheidung.QuellPunkt.SymbolIndexImFenster)
            .ToArray();
        var softbits = new List<Fb2SchmalbandAudioRxSoftbitEntscheidung>();

        foreach (var entscheidung in entscheidungen)
        {
            // A decision whose SoftbitAnzahl is zero or negative contributes no softbits.
            for (var bitIndex = 0; bitIndex < entscheidung.QuellPunkt.SoftbitAnzahl; bitIndex++)
            {
                softbits.Add(ErzeugeSoftbit(entscheidung, bitIndex, softbits.Count));
            }
        }

        return softbits.ToArray();
    }

    private static Fb2SchmalbandAudioRxSoftbitEntscheidung ErzeugeSoftbit(
        Fb2SchmalbandAudioRxSampleEntscheidung entscheidung,
        int bitIndexImSymbol,
        int globalerSoftbitIndex)
    {
        var punkt = entscheidung.QuellPunkt;
        // Bit index 0 is the most significant bit of the symbol. With SoftbitAnzahl 2 and an
        // expected value of 2 (binary 10), index 0 reads position 1 and gives 1, and index 1 reads
        // position 0 and gives 0. Indices at or beyond bitsProSymbol − 1 all read position 0.
        var bitsProSymbol = Math.Clamp(punkt.SoftbitAnzahl, 1, 4);
        var bitPosition = Math.Max(0, bitsProSymbol - bitIndexImSymbol - 1);
        var erwarteterBit = (byte)((entscheidung.ErwarteterSymbolwert >> bitPosition) & 0x01);
        // The decided bit of an undecidable decision is set to 0 and never counts as a reference
        // hit.
        var entschiedenerBit = entscheidung.IstEntscheidbar
            ? (byte)((entscheidung.EntschiedenerSymbolwert >> bitPosition) & 0x01)
            : (byte)0;
        // Reliability is the rounded mean of the level and the clamped quality, limited to 0–100.
        // A level of 80 and a quality of 65 give 72.5, which rounds to 72.
        var zuverlaessigkeit = Math.Clamp(
            (int)Math.Round(
                (entscheidung.PegelProzent
                    + Math.Clamp(punkt.QualitaetProzent, 0, 100)) / 2d),
            0,
            100);
        // When called from ErzeugeSoftbits the index bounds always hold, so this equals the
        // decision's IstEntscheidbar.
        var entscheidbar = entscheidung.IstEntscheidbar
            && bitIndexImSymbol >= 0
            && bitIndexImSymbol < punkt.SoftbitAnzahl;
        var referenzTreffer = entscheidbar && erwarteterBit == entschiedenerBit;
        var pruefsumme = BerechneSoftbitPruefsumme(
            entscheidung,
            punkt.BlockIndex,
            punkt.SymbolIndexImFenster,
            punkt.GlobalerSymbolIndex,
            bitIndexImSymbol,
            globalerSoftbitIndex,
            erwarteterBit,
            entschiedenerBit,
            zuverlaessigkeit,
            entscheidbar,
            referenzTreffer);

        return new Fb2SchmalbandAudioRxSoftbitEntscheidung(
            entscheidung,
            punkt.BlockIndex,
            punkt.SymbolIndexImFenster,
            punkt.GlobalerSymbolIndex,
            bitIndexImSymbol,
            globalerSoftbitIndex,
            erwarteterBit,
            entschiedenerBit,
            zuverlaessigkeit,
            entscheidbar,
            referenzTreffer,
            pruefsumme);
    }

    /// <summary>
    /// Only the stored fields are rehashed; the bit values are not re-derived from the source
    /// decision.
    /// </summary>
    private static bool PruefeSoftbit(Fb2SchmalbandAudioRxSoftbitEntscheidung softbit)
    {
        if (softbit.QuellEntscheidung is null)
        {
            return false;
        }

        return softbit.SoftbitPruefsumme == BerechneSoftbitPruefsumme(
            softbit.QuellEntscheidung,
            softbit.BlockIndex,
            softbit.SymbolIndexImFenster,
            softbit.GlobalerSymbolIndex,
            softbit.BitIndexImSymbol,
            softbit.GlobalerSoftbitIndex,
            softbit.ErwarteterBitwert,
            softbit.EntschiedenerBitwert,
            softbit.ZuverlaessigkeitProzent,
            softbit.IstEntscheidbar,
            softbit.IstReferenzTreffer);
    }

    /// <summary>
    /// Conditions are checked in order: invalid source, non-evaluable source, no decidable
    /// softbits, then the summary. N0 uses the current culture's group separator. The resulting
    /// text enters the plan checksum.
    /// </summary>
    private static string ErzeugeMeldung(
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan samplePlan,
        bool istAuswertbar,
        int entscheidbareSoftbits,
        int referenzTreffer,
        int abweichungen,
        int mittlereZuverlaessigkeit)
    {
        if (!samplePlan.IstGueltig)
        {
            return "Softbitdiagnose gesperrt: Sampleentscheidungen sind nicht prüfbar.";
        }

        if (!samplePlan.IstAuswertbar)
        {
            return "Softbitdiagnose wartet: kontrollierte Sampleentscheidungen sind noch nicht auswertbar.";
        }

        if (!istAuswertbar)
        {
            return "Softbitdiagnose wartet: keine entscheidbaren Softbits aus der Testaufnahme.";
        }

        return $"Softbitdiagnose geprüft: {referenzTreffer:N0}/"
            + $"{entscheidbareSoftbits:N0} Softbit(s) wie Laborreferenz, "
            + $"{abweichungen:N0} Abweichung(en), "
            + $"Zuverlässigkeit {mittlereZuverlaessigkeit:N0} %; keine produktive RX-Freigabe.";
    }

    /// <summary>
    /// A non-evaluable source passes its own next action through. Otherwise the text depends on
    /// whether any softbit was decidable and whether any deviated.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan samplePlan,
        bool istAuswertbar,
        int abweichungen)
    {
        if (!samplePlan.IstAuswertbar)
        {
            return samplePlan.NaechsteAktion;
        }

        if (!istAuswertbar)
        {
            return "Softbitfenster der Testaufnahme prüfen und Sampleentscheidungen neu bilden.";
        }

        if (abweichungen != 0)
        {
            return "Softbitabweichungen mit Symbolentscheidung, Timing und Pegel vergleichen; keine produktive Übergabe.";
        }

        return "Nächster Schritt: Softbitgruppen gegen Demapper-Referenz bündeln; produktive Übergabe bleibt gesperrt.";
    }

    /// <summary>
    /// Both ErzeugeSoftbit and PruefeSoftbit call this method, so the field order and encoding need
    /// to stay fixed here. The bytes are the decision's checksum, big-endian integers, raw bit
    /// bytes, and booleans as 0 or 1.
    /// </summary>
    private static ushort BerechneSoftbitPruefsumme(
        Fb2SchmalbandAudioRxSampleEntscheidung entscheidung,
        int blockIndex,
        int symbolIndexImFenster,
        int globalerSymbolIndex,
        int bitIndexImSymbol,
        int globalerSoftbitIndex,
        byte erwarteterBitwert,
        byte entschiedenerBitwert,
        int zuverlaessigkeitProzent,
        bool istEntscheidbar,
        bool istReferenzTreffer)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, entscheidung.EntscheidungsPruefsumme);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, symbolIndexImFenster);
        SchreibeInt32(daten, globalerSymbolIndex);
        SchreibeInt32(daten, bitIndexImSymbol);
        SchreibeInt32(daten, globalerSoftbitIndex);
        daten.Add(erwarteterBitwert);
        daten.Add(entschiedenerBitwert);
        SchreibeInt32(daten, zuverlaessigkeitProzent);
        daten.Add(istEntscheidbar ? (byte)1 : (byte)0);
        daten.Add(istReferenzTreffer ? (byte)1 : (byte)0);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serializes the source checksum, the counters, three flags and two length-prefixed texts.
    /// Each softbit's checksum follows in list order, so reordering softbits changes the result.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan samplePlan,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbitEntscheidung> softbits,
        int softbitAnzahl,
        int entscheidbareSoftbits,
        int referenzTreffer,
        int abweichungen,
        int mittlereZuverlaessigkeit,
        bool istAuswertbar,
        bool istFreigegeben,
        bool istGueltig,
        string meldung,
        string naechsteAktion)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, samplePlan.PlanPruefsumme);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, entscheidbareSoftbits);
        SchreibeInt32(daten, referenzTreffer);
        SchreibeInt32(daten, abweichungen);
        SchreibeInt32(daten, mittlereZuverlaessigkeit);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istFreigegeben ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);

        foreach (var softbit in softbits)
        {
            SchreibeUInt16(daten, softbit.SoftbitPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// A four-byte byte-count prefix keeps adjacent texts apart. A null text is written exactly
    /// like an empty one.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// The high byte is written first, so 0x1234 becomes 12 34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Two's-complement big-endian encoding: −1 becomes FF FF FF FF and 258 becomes 00 00 01 02.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
