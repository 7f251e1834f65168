/*
 * Turns symbol blocks into differential phase sequences with I/Q points, and checks such blocks by
 * building them again. Phase carries on through every symbol: each group starts where the previous
 * group ended, and each block where the previous block ended, with the plan starting at 0 degrees.
 * Each symbol adds a fixed phase change chosen by its modulation and value, and the resulting
 * phases are normalised to 0..359. PruefePhasenblock rebuilds a block from its stored source block
 * and stored start phase, then compares every point and checksum.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Reiner Laborplan für Phasenwechsel aus FB2-SB-R-Symbolblöcken.
/// </summary>
public static class Fb2SchmalbandPhasenPlaner
{
    /// <summary>
    /// Erzeugt aus geprüften FB2-SB-R-Symbolblöcken einen deterministischen Phasen- und I/Q-Laborplan.
    /// </summary>
    public static Fb2SchmalbandPhasenPlan ErzeugePhasenplan(Fb2SchmalbandSymbolPlan symbolPlan)
    {
        ArgumentNullException.ThrowIfNull(symbolPlan);

        if (symbolPlan.Bloecke.Count == 0)
        {
            throw new ArgumentException("Der SB-R-Phasenplan benötigt mindestens einen Symbolblock.", nameof(symbolPlan));
        }

        var startphase = 0;
        var bloecke = new List<Fb2SchmalbandPhasenBlock>(symbolPlan.Bloecke.Count);

        // Passing each end phase into the next block keeps the phase continuous across block
        // boundaries. The plan's end phase is that of the last block.
        foreach (var block in symbolPlan.Bloecke)
        {
            var phase = ErzeugePhasenblock(symbolPlan.Profil, block, startphase);
            bloecke.Add(phase);
            startphase = phase.EndphaseGrad;
        }

        return new Fb2SchmalbandPhasenPlan(
            symbolPlan.Profil,
            symbolPlan.Sequenznummer,
            bloecke,
            bloecke.Sum(block => block.SymbolAnzahl),
            symbolPlan.SymbolrateBaud,
            0,
            startphase,
            bloecke.Sum(block => block.SendezeitSekunden));
    }

    /// <summary>
    /// Prüft einen SB-R-Phasenblock gegen den wiederholbaren DBPSK/QPSK-Phasenlaborplan.
    /// </summary>
    public static bool PruefePhasenblock(Fb2SchmalbandProfilDefinition profil, Fb2SchmalbandPhasenBlock block)
    {
        if (block is null ||
            block.Gruppen is null ||
            !Fb2SchmalbandSymbolPlaner.PruefeSymbolblock(profil, block.QuellBlock))
        {
            return false;
        }

        // The stored start phase is taken as given, so each block is checked on its own, and
        // continuity with the previous block is not tested here. Send time is compared with a
        // tolerance of 1e-6 because it is a double.
        var erwartet = ErzeugePhasenblock(profil, block.QuellBlock, block.StartphaseGrad);

        if (block.SymbolAnzahl != erwartet.SymbolAnzahl ||
            block.StartphaseGrad != erwartet.StartphaseGrad ||
            block.EndphaseGrad != erwartet.EndphaseGrad ||
            Math.Abs(block.SendezeitSekunden - erwartet.SendezeitSekunden) > 0.000001 ||
            block.Gruppen.Count != erwartet.Gruppen.Count)
        {
            return false;
        }

        for (var index = 0; index < block.Gruppen.Count; index++)
        {
            if (!PruefeGruppe(block.Gruppen[index], erwartet.Gruppen[index]))
            {
                return false;
            }
        }

        return true;
    }

    private static Fb2SchmalbandPhasenBlock ErzeugePhasenblock(
        Fb2SchmalbandProfilDefinition profil,
        Fb2SchmalbandSymbolBlock symbolBlock,
        int startphaseGrad)
    {
        if (!Fb2SchmalbandSymbolPlaner.PruefeSymbolblock(profil, symbolBlock))
        {
            throw new ArgumentException("Der SB-R-Phasenplan kann nur gültige Symbolblöcke planen.", nameof(symbolBlock));
        }

        var aktuellePhase = NormalisierePhase(startphaseGrad);
        var gruppen = new List<Fb2SchmalbandPhasengruppe>(symbolBlock.Gruppen.Count);

        foreach (var gruppe in symbolBlock.Gruppen)
        {
            var phase = ErzeugePhasengruppe(gruppe, aktuellePhase);
            gruppen.Add(phase);
            aktuellePhase = phase.EndphaseGrad;
        }

        return new Fb2SchmalbandPhasenBlock(
            symbolBlock,
            gruppen,
            gruppen.Sum(gruppe => gruppe.Punkte.Count),
            NormalisierePhase(startphaseGrad),
            aktuellePhase,
            symbolBlock.SendezeitSekunden);
    }

    private static Fb2SchmalbandPhasengruppe ErzeugePhasengruppe(Fb2SchmalbandSymbolgruppe symbolGruppe, int startphaseGrad)
    {
        var aktuellePhase = NormalisierePhase(startphaseGrad);
        var punkte = new List<Fb2SchmalbandPhasenpunkt>(symbolGruppe.SymbolAnzahl);

        // Each target is the current phase plus the change, normalised, and it becomes the current
        // phase of the next symbol. Example for QPSK starting at 0°: symbol 1 adds 135, giving I
        // -0.707107 and Q 0.707107. Symbol 2 then adds 315; the sum 450 normalises to 90, giving I
        // 0 and Q 1.
        for (var symbolIndex = 0; symbolIndex < symbolGruppe.Symbolwerte.Length; symbolIndex++)
        {
            var symbolwert = symbolGruppe.Symbolwerte[symbolIndex];
            var wechsel = ErmittlePhasenwechsel(symbolGruppe.Modulation, symbolwert);
            var zielphase = NormalisierePhase(aktuellePhase + wechsel);
            var winkel = zielphase * Math.PI / 180.0;
            var i = Math.Round(Math.Cos(winkel), 6);
            var q = Math.Round(Math.Sin(winkel), 6);

            punkte.Add(new Fb2SchmalbandPhasenpunkt(
                symbolGruppe.Modulation,
                symbolIndex,
                symbolwert,
                aktuellePhase,
                wechsel,
                zielphase,
                i,
                q));

            aktuellePhase = zielphase;
        }

        return new Fb2SchmalbandPhasengruppe(
            symbolGruppe,
            punkte,
            NormalisierePhase(startphaseGrad),
            aktuellePhase,
            FunkbrueckePaketCodec.Crc16Ccitt(ErzeugePruefBytes(punkte)));
    }

    /// <summary>
    /// DBPSK keeps the phase for 0 and turns it by 180 for any other value. For QPSK, the values 0,
    /// 1, 3, 2 map to 45, 135, 225, 315, so symbols on neighbouring phases differ in one bit.
    /// Values above 3 also map to 225, and other modulations add 0.
    /// </summary>
    private static int ErmittlePhasenwechsel(Fb2SchmalbandSymbolModulation modulation, byte symbolwert)
    {
        return modulation switch
        {
            Fb2SchmalbandSymbolModulation.Dbpsk => symbolwert == 0 ? 0 : 180,
            Fb2SchmalbandSymbolModulation.Qpsk => symbolwert switch
            {
                0 => 45,
                1 => 135,
                2 => 315,
                _ => 225
            },
            _ => 0
        };
    }

    /// <summary>
    /// The checksum is both recomputed from the stored points and compared with the expected one,
    /// so points edited without updating the checksum fail.
    /// </summary>
    private static bool PruefeGruppe(Fb2SchmalbandPhasengruppe links, Fb2SchmalbandPhasengruppe rechts)
    {
        return links.QuellGruppe == rechts.QuellGruppe &&
               links.StartphaseGrad == rechts.StartphaseGrad &&
               links.EndphaseGrad == rechts.EndphaseGrad &&
               links.PhasenPruefsumme == FunkbrueckePaketCodec.Crc16Ccitt(ErzeugePruefBytes(links.Punkte)) &&
               links.PhasenPruefsumme == rechts.PhasenPruefsumme &&
               links.Punkte.SequenceEqual(rechts.Punkte);
    }

    private static byte[] ErzeugePruefBytes(IEnumerable<Fb2SchmalbandPhasenpunkt> punkte)
    {
        var daten = new List<byte>();

        foreach (var punkt in punkte)
        {
            daten.Add((byte)punkt.Modulation);
            SchreibeUInt16(daten, (ushort)Math.Clamp(punkt.SymbolIndex, 0, ushort.MaxValue));
            daten.Add(punkt.Symbolwert);
            SchreibeUInt16(daten, (ushort)punkt.StartphaseGrad);
            SchreibeUInt16(daten, (ushort)punkt.PhasenwechselGrad);
            SchreibeUInt16(daten, (ushort)punkt.ZielphaseGrad);
        }

        return daten.ToArray();
    }

    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// The C# remainder keeps the sign of the dividend, so a negative result needs 360 added.
    /// Example: -90 gives 270, and 450 gives 90.
    /// </summary>
    private static int NormalisierePhase(int phaseGrad)
    {
        var normalisiert = phaseGrad % 360;

        return normalisiert >= 0 ? normalisiert : normalisiert + 360;
    }
}
