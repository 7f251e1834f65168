/*
 * Turns a symbol sampling plan into a demapper plan: each sampling point is expanded into one
 * softbit per bit of its expected symbol value, and the softbits are bundled into groups per block
 * and modulation. ErzeugePlan sorts the points, builds the softbits in that order, groups them,
 * derives counts, an average reliability, a validity flag and a status message, and seals
 * everything with a chained CRC-16 checksum. PruefePlan checks a stored plan by rebuilding it from
 * its source plan and comparing every field. All helpers are pure, so the same sampling plan
 * always yields an identical plan.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandAudioRxDemapper
{
    /// <summary>
    /// Softbit indices are handed out in the sorted order, so the global softbit index of each
    /// softbit equals its position in the list.
    /// </summary>
    public static Fb2SchmalbandAudioRxDemapperPlan ErzeugePlan(Fb2SchmalbandAudioRxSymbolAbtastPlan abtastPlan)
    {
        ArgumentNullException.ThrowIfNull(abtastPlan);
        // An ArgumentException is thrown here instead of returning an invalid plan; PruefePlan
        // catches this type and reports false.
        if (abtastPlan.Punkte == null)
            throw new ArgumentException("Der SB-R-Demapper benötigt einen Abtastplan mit Abtastpunkten.", nameof(abtastPlan));

        // Sorting by block, then global symbol index, then window index fixes the bit order, so
        // plans built from equal points in a different input order come out identical.
        var punkte = abtastPlan.Punkte
            .OrderBy(punkt => punkt.BlockIndex)
            .ThenBy(punkt => punkt.GlobalerSymbolIndex)
            .ThenBy(punkt => punkt.SymbolIndexImFenster)
            .ToArray();

        // Math.Max guards the capacity, because a negative capacity makes the List constructor
        // throw.
        var softbits = new List<Fb2SchmalbandAudioRxSoftbit>(Math.Max(0, abtastPlan.SoftbitAnzahl));
        // A point with SoftbitAnzahl zero or less contributes no softbits at all.
        foreach (var punkt in punkte)
            for (var bitIndexImSymbol = 0; bitIndexImSymbol < punkt.SoftbitAnzahl; bitIndexImSymbol++)
                softbits.Add(ErzeugeSoftbit(abtastPlan, punkt, bitIndexImSymbol, softbits.Count));

        var gruppen = ErzeugeGruppen(softbits);
        var gueltigeSoftbits = softbits.Count(softbit => softbit.IstGueltig);
        // Average throws on an empty sequence, so an empty softbit list yields 0 %.
        var mittlereZuverlaessigkeit = softbits.Count == 0 ? 0 : (int)Math.Round(softbits.Average(softbit => softbit.ZuverlaessigkeitProzent));
        // The plan is valid only if the source plan is valid, the softbit count matches the count
        // the source plan announces, and every softbit and every group is valid; an empty plan is
        // never valid.
        var istGueltig = abtastPlan.IstGueltig
                         && softbits.Count == abtastPlan.SoftbitAnzahl
                         && softbits.Count > 0
                         && gruppen.Count > 0
                         && gueltigeSoftbits == softbits.Count
                         && gruppen.All(gruppe => gruppe.IstGueltig);
        // The success message contains the group count, softbit count and reliability, so it
        // changes with them and is part of the plan checksum.
        var meldung = istGueltig
            ? $"Demapper vorbereitet: {gruppen.Count:N0} Gruppe(n), {softbits.Count:N0} Softbit(s), Zuverlässigkeit {mittlereZuverlaessigkeit} %."
            : ErzeugeSperrMeldung(abtastPlan, softbits.Count, gueltigeSoftbits);

        return new Fb2SchmalbandAudioRxDemapperPlan(
            abtastPlan,
            softbits,
            gruppen,
            abtastPlan.SymbolAnzahl,
            softbits.Count,
            gueltigeSoftbits,
            mittlereZuverlaessigkeit,
            istGueltig,
            meldung,
            BerechnePlanPruefsumme(abtastPlan, softbits, gruppen, gueltigeSoftbits, mittlereZuverlaessigkeit, istGueltig, meldung));
    }

    /// <summary>
    /// Checks a stored plan by rebuilding it from QuellPlan and comparing field by field, so any
    /// altered softbit, group, message or checksum makes the result false.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxDemapperPlan plan)
    {
        // Missing parts give false instead of an exception.
        if (plan == null || plan.QuellPlan == null || plan.Softbits == null || plan.Gruppen == null)
            return false;

        // Failures of ErzeugePlan, such as missing sampling points, are reported as false rather
        // than passed to the caller.
        try
        {
            var erwartet = ErzeugePlan(plan.QuellPlan);
            return plan.SymbolAnzahl == erwartet.SymbolAnzahl
                   && plan.SoftbitAnzahl == erwartet.SoftbitAnzahl
                   && plan.GueltigeSoftbits == erwartet.GueltigeSoftbits
                   && plan.MittlereZuverlaessigkeitProzent == erwartet.MittlereZuverlaessigkeitProzent
                   && plan.IstGueltig == erwartet.IstGueltig
                   && plan.Meldung == erwartet.Meldung
                   && plan.PlanPruefsumme == erwartet.PlanPruefsumme
                   && plan.Softbits.SequenceEqual(erwartet.Softbits)
                   && GruppenSindGleich(plan.Gruppen, erwartet.Gruppen);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the softbit for one bit of a point, taking the bit from the expected symbol value
    /// with the most significant bit first.
    /// </summary>
    private static Fb2SchmalbandAudioRxSoftbit ErzeugeSoftbit(
        Fb2SchmalbandAudioRxSymbolAbtastPlan abtastPlan,
        Fb2SchmalbandAudioRxSymbolAbtastpunkt punkt,
        int bitIndexImSymbol,
        int globalerSoftbitIndex)
    {
        // Math.Max keeps the shift from going negative for odd counts, although the caller's loop
        // never runs for counts below one.
        var softbitAnzahl = Math.Max(1, punkt.SoftbitAnzahl);
        // Bit 0 reads the highest bit: with SoftbitAnzahl 2 and symbol value 2 (binary 10), bit 0
        // uses shift 1 and gives 1, and bit 1 uses shift 0 and gives 0.
        var shift = Math.Max(0, softbitAnzahl - bitIndexImSymbol - 1);
        var bitwert = (byte)((punkt.ErwarteterSymbolwert >> shift) & 0x01);
        // The point quality becomes the softbit reliability, clamped to 0 to 100.
        var zuverlaessigkeit = Math.Clamp(punkt.QualitaetProzent, 0, 100);
        // A softbit counts as valid only when both the plan and the point are valid and its
        // reliability is at least 50 %.
        var gueltig = abtastPlan.IstGueltig
                   && punkt.IstGueltig
                   && bitIndexImSymbol >= 0
                   && bitIndexImSymbol < punkt.SoftbitAnzahl
                   && bitwert <= 1
                   && zuverlaessigkeit >= 50;

        return new Fb2SchmalbandAudioRxSoftbit(
            punkt,
            punkt.BlockIndex,
            punkt.SymbolIndexImFenster,
            punkt.GlobalerSymbolIndex,
            bitIndexImSymbol,
            globalerSoftbitIndex,
            bitwert,
            zuverlaessigkeit,
            gueltig,
            BerechneSoftbitPruefsumme(
                punkt,
                punkt.BlockIndex,
                punkt.SymbolIndexImFenster,
                punkt.GlobalerSymbolIndex,
                bitIndexImSymbol,
                globalerSoftbitIndex,
                bitwert,
                zuverlaessigkeit,
                gueltig));
    }

    /// <summary>
    /// Softbits are grouped by block and modulation, and the groups are ordered by their first
    /// softbit, so they follow the stream order; softbits of the same block and modulation end up
    /// in one group even when other softbits lie between them.
    /// </summary>
    private static IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> ErzeugeGruppen(IReadOnlyList<Fb2SchmalbandAudioRxSoftbit> softbits)
        => softbits
            .GroupBy(softbit => new DemapperGruppenSchluessel(softbit.BlockIndex, softbit.QuellPunkt.ErwarteteModulation))
            .OrderBy(gruppe => gruppe.Min(softbit => softbit.GlobalerSoftbitIndex))
            .Select(ErzeugeGruppe)
            .ToArray();

    /// <summary>
    /// GroupBy never creates empty groups, so sortiert[0] and Average are always defined here.
    /// </summary>
    private static Fb2SchmalbandAudioRxSoftbitGruppe ErzeugeGruppe(IGrouping<DemapperGruppenSchluessel, Fb2SchmalbandAudioRxSoftbit> gruppe)
    {
        var sortiert = gruppe.OrderBy(softbit => softbit.GlobalerSoftbitIndex).ToArray();
        var erwarteteBits = sortiert.Select(softbit => softbit.ErwarteterBitwert).ToArray();
        var startSoftbitIndex = sortiert[0].GlobalerSoftbitIndex;
        // Several softbits share a symbol, so the symbol count is the number of distinct global
        // symbol indices, for example 8 softbits from 2-bit symbols give 4.
        var symbolAnzahl = sortiert.Select(softbit => softbit.GlobalerSymbolIndex).Distinct().Count();
        var mittlereZuverlaessigkeit = (int)Math.Round(sortiert.Average(softbit => softbit.ZuverlaessigkeitProzent));
        // One unreliable softbit makes the whole group invalid.
        var istGueltig = sortiert.Length > 0 && sortiert.All(softbit => softbit.IstGueltig);

        return new Fb2SchmalbandAudioRxSoftbitGruppe(
            gruppe.Key.BlockIndex,
            gruppe.Key.Modulation,
            startSoftbitIndex,
            sortiert.Length,
            symbolAnzahl,
            erwarteteBits,
            mittlereZuverlaessigkeit,
            istGueltig,
            BerechneGruppenPruefsumme(
                gruppe.Key.BlockIndex,
                gruppe.Key.Modulation,
                startSoftbitIndex,
                sortiert.Length,
                symbolAnzahl,
                erwarteteBits,
                mittlereZuverlaessigkeit,
                istGueltig,
                sortiert));
    }

    /// <summary>
    /// The checks run in a fixed priority, so only the first failing reason is reported: an invalid
    /// sampling plan, then no softbits, then a count mismatch, and otherwise the number of
    /// unreliable softbits.
    /// </summary>
    private static string ErzeugeSperrMeldung(Fb2SchmalbandAudioRxSymbolAbtastPlan abtastPlan, int softbits, int gueltigeSoftbits)
    {
        if (!abtastPlan.IstGueltig)
            return "Demapper gesperrt: Symbolabtastung ist nicht gültig.";
        if (softbits == 0)
            return "Demapper gesperrt: keine Softbits aus der Symbolabtastung verfügbar.";
        if (softbits != abtastPlan.SoftbitAnzahl)
            return "Demapper gesperrt: Softbitanzahl passt nicht zur Symbolabtastung.";

        return $"Demapper gesperrt: {softbits - gueltigeSoftbits:N0} Softbit(s) sind nicht zuverlässig genug.";
    }

    /// <summary>
    /// Compares two group lists position by position, including the content of the bit arrays.
    /// </summary>
    private static bool GruppenSindGleich(IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> links, IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> rechts)
    {
        if (links.Count != rechts.Count)
            return false;

        for (var index = 0; index < links.Count; index++)
        {
            var a = links[index];
            var b = rechts[index];
            if (a.BlockIndex != b.BlockIndex
                || a.Modulation != b.Modulation
                || a.StartSoftbitIndex != b.StartSoftbitIndex
                || a.SoftbitAnzahl != b.SoftbitAnzahl
                || a.SymbolAnzahl != b.SymbolAnzahl
                || a.MittlereZuverlaessigkeitProzent != b.MittlereZuverlaessigkeitProzent
                || a.IstGueltig != b.IstGueltig
                || a.GruppenPruefsumme != b.GruppenPruefsumme
                || !a.ErwarteteBits.SequenceEqual(b.ErwarteteBits))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The softbit checksum chains in the checksum of its sampling point, so a change to the point
    /// also changes the softbit checksum.
    /// </summary>
    private static ushort BerechneSoftbitPruefsumme(
        Fb2SchmalbandAudioRxSymbolAbtastpunkt punkt,
        int blockIndex,
        int symbolIndexImFenster,
        int globalerSymbolIndex,
        int bitIndexImSymbol,
        int globalerSoftbitIndex,
        byte erwarteterBitwert,
        int zuverlaessigkeitProzent,
        bool istGueltig)
    {
        // Fields are written in a fixed order and byte layout; changing either changes every
        // checksum built on top of it.
        var daten = new List<byte>();
        SchreibeUInt16(daten, punkt.AbtastpunktPruefsumme);
        SchreibeInt32(daten, blockIndex);
        SchreibeInt32(daten, symbolIndexImFenster);
        SchreibeInt32(daten, globalerSymbolIndex);
        SchreibeInt32(daten, bitIndexImSymbol);
        SchreibeInt32(daten, globalerSoftbitIndex);
        daten.Add(erwarteterBitwert);
        SchreibeInt32(daten, zuverlaessigkeitProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The group checksum also covers the checksums of all its softbits in ascending index order.
    /// </summary>
    private static ushort BerechneGruppenPruefsumme(
        int blockIndex,
        Fb2SchmalbandSymbolModulation modulation,
        int startSoftbitIndex,
        int softbitAnzahl,
        int symbolAnzahl,
        byte[] erwarteteBits,
        int mittlereZuverlaessigkeitProzent,
        bool istGueltig,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbit> softbits)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, blockIndex);
        daten.Add((byte)modulation);
        SchreibeInt32(daten, startSoftbitIndex);
        SchreibeInt32(daten, softbitAnzahl);
        SchreibeInt32(daten, symbolAnzahl);
        // The length prefix keeps the bit list from running into the next field, so different
        // splits of the same bytes give different input.
        SchreibeInt32(daten, erwarteteBits.Length);
        daten.AddRange(erwarteteBits);
        SchreibeInt32(daten, mittlereZuverlaessigkeitProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        foreach (var softbit in softbits)
            SchreibeUInt16(daten, softbit.SoftbitPruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The plan checksum sits at the top of the chain: it covers the source plan checksum, the
    /// counts, the message text and all softbit and group checksums.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
        Fb2SchmalbandAudioRxSymbolAbtastPlan abtastPlan,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbit> softbits,
        IReadOnlyList<Fb2SchmalbandAudioRxSoftbitGruppe> gruppen,
        int gueltigeSoftbits,
        int mittlereZuverlaessigkeitProzent,
        bool istGueltig,
        string meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, abtastPlan.PlanPruefsumme);
        SchreibeInt32(daten, softbits.Count);
        SchreibeInt32(daten, gruppen.Count);
        SchreibeInt32(daten, gueltigeSoftbits);
        SchreibeInt32(daten, mittlereZuverlaessigkeitProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, meldung);
        foreach (var softbit in softbits)
            SchreibeUInt16(daten, softbit.SoftbitPruefsumme);
        foreach (var gruppe in gruppen)
            SchreibeUInt16(daten, gruppe.GruppenPruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes text as UTF-8 with a 32-bit length prefix; null is written like an empty string, as
    /// length 0.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var text = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, text.Length);
        daten.AddRange(text);
    }

    /// <summary>
    /// Writes the high byte first, so 0x1234 becomes 0x12, 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Writes big-endian in two's complement, so -1 becomes FF FF FF FF and 1 becomes 00 00 00 01.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// As a record struct the key has value equality, so GroupBy collects all softbits with equal
    /// block and modulation into one group.
    /// </summary>
    private readonly record struct DemapperGruppenSchluessel(
        int BlockIndex,
        Fb2SchmalbandSymbolModulation Modulation);
}
