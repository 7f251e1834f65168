/*
 * Builds a per-group demapper diagnosis from a softbit diagnosis plan, and later checks such
 * diagnoses. ErzeugePlan groups the source softbits by block and expected modulation. It reduces
 * each group to counts, bit arrays and a mean reliability, then sums the groups into plan totals,
 * a status message and a next step. Each group and the plan carry a CRC-16 over a fixed big-endian
 * byte layout of their fields. PruefePlan recomputes the totals and both levels of checksum, and
 * the plan checksum folds in the group checksums, so groups must be finished before the plan
 * checksum is computed.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxDemapperDiagnoseCodec
{
    public static Fb2SchmalbandAudioRxDemapperDiagnosePlan ErzeugePlan(Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitPlan)
    {
        ArgumentNullException.ThrowIfNull(softbitPlan);

        // When the source plan is not evaluable, no groups are formed, so every total below
        // becomes 0 and the plan reports itself as not evaluable.
        var gruppen = softbitPlan.IstAuswertbar ? ErzeugeGruppen(softbitPlan) : Array.Empty<Fb2SchmalbandAudioRxDemapperGruppenDiagnose>();
        var auswertbareGruppen = gruppen.Count(gruppe => gruppe.IstAuswertbar);
        var softbitAnzahl = gruppen.Sum(gruppe => gruppe.EntscheidbareSoftbits);
        var referenzTreffer = gruppen.Sum(gruppe => gruppe.ReferenzTreffer);
        var abweichungen = gruppen.Sum(gruppe => gruppe.Abweichungen);
        // The mean is taken over the group means of evaluable groups only, unweighted by softbit
        // count, and Math.Round rounds halves to even: group means 70 and 75 give 72.5, which
        // becomes 72.
        var mittlereZuverlaessigkeit = auswertbareGruppen == 0
            ? 0
            : (int)Math.Round(gruppen.Where(gruppe => gruppe.IstAuswertbar).Average(gruppe => gruppe.MittlereZuverlaessigkeitProzent));
        // The source plan's own check only affects IstGueltig; a source that fails it still gets
        // groups built if it reports itself as evaluable.
        var quellplanGueltig = Fb2SchmalbandAudioRxSoftbitDiagnoseCodec.PruefePlan(softbitPlan);
        // Both conditions are needed: the source must be evaluable and at least one group must
        // contain a decidable softbit.
        var istAuswertbar = softbitPlan.IstAuswertbar && auswertbareGruppen > 0;
        // A plan built here is never marked as released, but the flag is still stored and hashed.
        var istFreigegeben = false;
        // Validity rests only on the source check and each group's checksum, not on reference
        // matches, so a plan with deviations can still be valid.
        var istGueltig = quellplanGueltig
            && (gruppen.Length == 0 || gruppen.All(PruefeGruppe));
        // Both texts are built before the checksum because they are hashed into it; any change to
        // their wording changes the checksum of every affected plan.
        var meldung = ErzeugeMeldung(softbitPlan, istAuswertbar, gruppen.Length, auswertbareGruppen, softbitAnzahl, referenzTreffer, abweichungen, mittlereZuverlaessigkeit);
        var naechsteAktion = ErzeugeNaechsteAktion(softbitPlan, istAuswertbar, abweichungen);
        // PruefePlan recomputes this value from the stored plan fields in the same order, so a new
        // field that should be protected has to be added to both calls.
        var planPruefsumme = BerechnePlanPruefsumme(
            softbitPlan,
            gruppen,
            gruppen.Length,
            auswertbareGruppen,
            softbitAnzahl,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istFreigegeben,
            istGueltig,
            meldung,
            naechsteAktion);

        return new Fb2SchmalbandAudioRxDemapperDiagnosePlan(
            softbitPlan,
            gruppen,
            gruppen.Length,
            auswertbareGruppen,
            softbitAnzahl,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istFreigegeben,
            istGueltig,
            meldung,
            naechsteAktion,
            planPruefsumme);
    }

    /// <summary>
    /// Returns false for a null plan, source or group list, and for any mismatch. Totals are
    /// recomputed from the groups, while the checksum is recomputed from the stored fields, so both
    /// a stale total and an edited text or flag are caught.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxDemapperDiagnosePlan plan)
    {
        if (plan is null || plan.QuellPlan is null || plan.Gruppen is null)
        {
            return false;
        }

        try
        {
            var auswertbareGruppen = plan.Gruppen.Count(gruppe => gruppe.IstAuswertbar);
            var softbitAnzahl = plan.Gruppen.Sum(gruppe => gruppe.EntscheidbareSoftbits);
            var referenzTreffer = plan.Gruppen.Sum(gruppe => gruppe.ReferenzTreffer);
            var abweichungen = plan.Gruppen.Sum(gruppe => gruppe.Abweichungen);
            var mittlereZuverlaessigkeit = auswertbareGruppen == 0
                ? 0
                : (int)Math.Round(plan.Gruppen.Where(gruppe => gruppe.IstAuswertbar).Average(gruppe => gruppe.MittlereZuverlaessigkeitProzent));
            // Uses the stored totals, flags and texts rather than recomputed ones, so this
            // compares the stored checksum against the stored content.
            var erwartet = BerechnePlanPruefsumme(
                plan.QuellPlan,
                plan.Gruppen,
                plan.GruppenAnzahl,
                plan.AuswertbareGruppen,
                plan.SoftbitAnzahl,
                plan.ReferenzTreffer,
                plan.Abweichungen,
                plan.MittlereZuverlaessigkeitProzent,
                plan.IstAuswertbar,
                plan.IstFreigegeben,
                plan.IstGueltig,
                plan.Meldung,
                plan.NaechsteAktion);

            // All conditions must hold, including each group's own checksum and the source plan's
            // check in its codec.
            return plan.GruppenAnzahl == plan.Gruppen.Count
                   && plan.AuswertbareGruppen == auswertbareGruppen
                   && plan.SoftbitAnzahl == softbitAnzahl
                   && plan.ReferenzTreffer == referenzTreffer
                   && plan.Abweichungen == abweichungen
                   && plan.MittlereZuverlaessigkeitProzent == mittlereZuverlaessigkeit
                   && plan.PlanPruefsumme == erwartet
                   && plan.Gruppen.All(PruefeGruppe)
                   && Fb2SchmalbandAudioRxSoftbitDiagnoseCodec.PruefePlan(plan.QuellPlan);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            // Argument, format and overflow exceptions raised during recomputation count as an
            // invalid plan; any other exception type propagates to the caller.
            return false;
        }
    }

    private static Fb2SchmalbandAudioRxDemapperGruppenDiagnose[] ErzeugeGruppen(Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitPlan)
    {
        // Softbits without a source decision or source point are dropped, because their expected
        // modulation is unknown. Groups are then ordered by their smallest global softbit index,
        // so a group starting at softbit 8 follows one starting at 0 whatever their block indices
        // are.
        return softbitPlan.Softbits
            .Where(softbit => softbit.QuellEntscheidung?.QuellPunkt is not null)
            .GroupBy(softbit => new GruppenSchluessel(softbit.BlockIndex, softbit.QuellEntscheidung!.QuellPunkt!.ErwarteteModulation))
            .OrderBy(gruppe => gruppe.Min(softbit => softbit.GlobalerSoftbitIndex))
            .Select(ErzeugeGruppe)
            .ToArray();
    }

    private static Fb2SchmalbandAudioRxDemapperGruppenDiagnose ErzeugeGruppe(IGrouping<GruppenSchluessel, Fb2SchmalbandAudioRxSoftbitEntscheidung> gruppe)
    {
        // Sorting by global index fixes the order of the bit arrays and the start index, both of
        // which enter the group checksum.
        var softbits = gruppe.OrderBy(softbit => softbit.GlobalerSoftbitIndex).ToArray();
        var erwarteteBits = softbits.Select(softbit => softbit.ErwarteterBitwert).ToArray();
        var entschiedeneBits = softbits.Select(softbit => softbit.EntschiedenerBitwert).ToArray();
        var startSoftbitIndex = softbits[0].GlobalerSoftbitIndex;
        // Counts distinct symbols, so softbits of the same symbol count once: symbol indices 3, 3,
        // 4, 4 give 2.
        var symbolAnzahl = softbits.Select(softbit => softbit.GlobalerSymbolIndex).Distinct().Count();
        var entscheidbareSoftbits = softbits.Count(softbit => softbit.IstEntscheidbar);
        var referenzTreffer = softbits.Count(softbit => softbit.IstReferenzTreffer);
        // Deviations are decidable softbits that miss the reference: 6 softbits, 5 of them
        // decidable, with 4 hits give 1. The validity check below requires hits not to exceed
        // decidable softbits, which keeps this non-negative in valid groups.
        var abweichungen = entscheidbareSoftbits - referenzTreffer;
        // Reliability is averaged over decidable softbits only; it is 0 when there are none, and
        // such a group is also not evaluable.
        var mittlereZuverlaessigkeit = entscheidbareSoftbits == 0
            ? 0
            : (int)Math.Round(softbits.Where(softbit => softbit.IstEntscheidbar).Average(softbit => softbit.ZuverlaessigkeitProzent));
        var istAuswertbar = entscheidbareSoftbits > 0;
        // Only structural consistency is checked here; a group with deviations stays valid.
        var istGueltig = softbits.Length > 0
                         && softbits.All(softbit => softbit.QuellEntscheidung is not null)
                         && entscheidbareSoftbits <= softbits.Length
                         && referenzTreffer <= entscheidbareSoftbits
                         && erwarteteBits.Length == softbits.Length
                         && entschiedeneBits.Length == softbits.Length;
        var pruefsumme = BerechneGruppenPruefsumme(
            gruppe.Key.BlockIndex,
            gruppe.Key.Modulation,
            startSoftbitIndex,
            softbits.Length,
            symbolAnzahl,
            erwarteteBits,
            entschiedeneBits,
            entscheidbareSoftbits,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istGueltig);

        return new Fb2SchmalbandAudioRxDemapperGruppenDiagnose(
            gruppe.Key.BlockIndex,
            gruppe.Key.Modulation,
            startSoftbitIndex,
            softbits.Length,
            symbolAnzahl,
            erwarteteBits,
            entschiedeneBits,
            entscheidbareSoftbits,
            referenzTreffer,
            abweichungen,
            mittlereZuverlaessigkeit,
            istAuswertbar,
            istGueltig,
            pruefsumme);
    }

    /// <summary>
    /// Recomputes the checksum from the group's stored fields. Null bit arrays return false first,
    /// because hashing them would throw a NullReferenceException, which PruefePlan does not catch.
    /// </summary>
    private static bool PruefeGruppe(Fb2SchmalbandAudioRxDemapperGruppenDiagnose gruppe)
    {
        if (gruppe.ErwarteteBits is null || gruppe.EntschiedeneBits is null)
        {
            return false;
        }

        return gruppe.GruppenPruefsumme == BerechneGruppenPruefsumme(
            gruppe.BlockIndex,
            gruppe.Modulation,
            gruppe.StartSoftbitIndex,
            gruppe.SoftbitAnzahl,
            gruppe.SymbolAnzahl,
            gruppe.ErwarteteBits,
            gruppe.EntschiedeneBits,
            gruppe.EntscheidbareSoftbits,
            gruppe.ReferenzTreffer,
            gruppe.Abweichungen,
            gruppe.MittlereZuverlaessigkeitProzent,
            gruppe.IstAuswertbar,
            gruppe.IstGueltig);
    }

    private static bool GruppenSindGleich(
        IReadOnlyList<Fb2SchmalbandAudioRxDemapperGruppenDiagnose> links,
        IReadOnlyList<Fb2SchmalbandAudioRxDemapperGruppenDiagnose> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var index = 0; index < links.Count; index++)
        {
            var linkeGruppe = links[index];
            var rechteGruppe = rechts[index];
            if (linkeGruppe.BlockIndex != rechteGruppe.BlockIndex ||
                linkeGruppe.Modulation != rechteGruppe.Modulation ||
                linkeGruppe.StartSoftbitIndex != rechteGruppe.StartSoftbitIndex ||
                linkeGruppe.SoftbitAnzahl != rechteGruppe.SoftbitAnzahl ||
                linkeGruppe.SymbolAnzahl != rechteGruppe.SymbolAnzahl ||
                linkeGruppe.EntscheidbareSoftbits != rechteGruppe.EntscheidbareSoftbits ||
                linkeGruppe.ReferenzTreffer != rechteGruppe.ReferenzTreffer ||
                linkeGruppe.Abweichungen != rechteGruppe.Abweichungen ||
                linkeGruppe.MittlereZuverlaessigkeitProzent != rechteGruppe.MittlereZuverlaessigkeitProzent ||
                linkeGruppe.IstAuswertbar != rechteGruppe.IstAuswertbar ||
                linkeGruppe.IstGueltig != rechteGruppe.IstGueltig ||
                linkeGruppe.GruppenPruefsumme != rechteGruppe.GruppenPruefsumme ||
                !linkeGruppe.ErwarteteBits.SequenceEqual(rechteGruppe.ErwarteteBits) ||
                !linkeGruppe.EntschiedeneBits.SequenceEqual(rechteGruppe.EntschiedeneBits))
            {
                return false;
            }
        }

        return true;
    }

    private static string ErzeugeMeldung(
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitPlan,
        bool istAuswertbar,
        int gruppenAnzahl,
        int auswertbareGruppen,
        int softbitAnzahl,
        int referenzTreffer,
        int abweichungen,
        int mittlereZuverlaessigkeit)
    {
        // The checks run from the most basic failure outward, so an invalid source plan is
        // reported even when it is also not evaluable.
        if (!softbitPlan.IstGueltig)
        {
            return "Demapperdiagnose gesperrt: Softbitdiagnose ist nicht prüfbar.";
        }

        if (!softbitPlan.IstAuswertbar)
        {
            return "Demapperdiagnose wartet: kontrollierte Softbits sind noch nicht auswertbar.";
        }

        if (!istAuswertbar)
        {
            return "Demapperdiagnose wartet: keine auswertbaren Softbitgruppen in der Testaufnahme.";
        }

        // N0 formatting follows the current culture, so 1234 appears as 1,234 or as 1.234. Because
        // the message is hashed, the plan checksum depends on that culture too.
        return $"Demapperdiagnose geprüft: {auswertbareGruppen:N0}/{gruppenAnzahl:N0} Gruppe(n), {referenzTreffer:N0}/{softbitAnzahl:N0} Softbit(s) wie Laborreferenz, {abweichungen:N0} Abweichung(en), Zuverlässigkeit {mittlereZuverlaessigkeit:N0} %; keine produktive RX-Freigabe.";
    }

    private static string ErzeugeNaechsteAktion(
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitPlan,
        bool istAuswertbar,
        int abweichungen)
    {
        // When the source is not evaluable, its own next step is passed through unchanged.
        if (!softbitPlan.IstAuswertbar)
        {
            return softbitPlan.NaechsteAktion;
        }

        if (!istAuswertbar)
        {
            return "Softbitgruppen der Testaufnahme prüfen und Demapperdiagnose neu bilden.";
        }

        // Any deviation takes priority; only an evaluable diagnosis without deviations reaches the
        // final text.
        if (abweichungen != 0)
        {
            return "Gruppenabweichungen mit Softbits, Symbolentscheidung, Timing und Pegel vergleichen; keine produktive Übergabe.";
        }

        return "Nächster Schritt: gruppierte Softbits kontrolliert in den Datenrücklauf spiegeln; produktive Übergabe bleibt gesperrt.";
    }

    /// <summary>
    /// Serializes the fields in a fixed order and hashes the buffer with CRC-16-CCITT. Ints take
    /// four big-endian bytes, the modulation one byte, each bit array a length prefix, and each
    /// flag 0 or 1. Reordering or adding fields changes every stored group checksum.
    /// </summary>
    private static ushort BerechneGruppenPruefsumme(
        int blockIndex,
        Fb2SchmalbandSymbolModulation modulation,
        int startSoftbitIndex,
        int softbitAnzahl,
        int symbolAnzahl,
        byte[] erwarteteBits,
        byte[] entschiedeneBits,
        int entscheidbareSoftbits,
        int referenzTreffer,
        int abweichungen,
        int mittlereZuverlaessigkeit,
        bool istAuswertbar,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, blockIndex);
        // The cast keeps only the low byte of the enum value.
        daten.Add((byte)modulation);
        SchreibeInt32(daten, startSoftbitIndex);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, symbolAnzahl);
        // Length prefixes keep array boundaries unambiguous: without them, bits [1] then [0,1]
        // would hash the same as [1,0] then [1].
        SchreibeInt32(daten, erwarteteBits.Length);
        daten.AddRange(erwarteteBits);
        SchreibeInt32(daten, entschiedeneBits.Length);
        daten.AddRange(entschiedeneBits);
        SchreibeInt32(daten, entscheidbareSoftbits);
        SchreibeInt32(daten, referenzTreffer);
        SchreibeInt32(daten, abweichungen);
        SchreibeInt32(daten, mittlereZuverlaessigkeit);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The source plan enters only through its own checksum, and each group only through its group
    /// checksum in list order, so swapping two groups changes the result.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan softbitPlan,
        IReadOnlyList<Fb2SchmalbandAudioRxDemapperGruppenDiagnose> gruppen,
        int gruppenAnzahl,
        int auswertbareGruppen,
        int softbitAnzahl,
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
        SchreibeUInt16(daten, softbitPlan.PlanPruefsumme);
        SchreibeInt32(daten, gruppenAnzahl);
        SchreibeInt32(daten, auswertbareGruppen);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, referenzTreffer);
        SchreibeInt32(daten, abweichungen);
        SchreibeInt32(daten, mittlereZuverlaessigkeit);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istFreigegeben ? (byte)1 : (byte)0);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);
        foreach (var gruppe in gruppen)
        {
            SchreibeUInt16(daten, gruppe.GruppenPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    private static void SchreibeText(List<byte> daten, string wert)
    {
        // A null string is written like an empty one, as a zero length prefix with no bytes.
        // Lengths count UTF-8 bytes, so "ü" has length 2.
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Writes the high byte first: 0x1234 becomes 0x12, 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian two's complement: 258 becomes 00 00 01 02 and -1 becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// The value equality of the record struct lets GroupBy put softbits with equal block index and
    /// modulation into one group.
    /// </summary>
    private readonly record struct GruppenSchluessel(int BlockIndex, Fb2SchmalbandSymbolModulation Modulation);
}
