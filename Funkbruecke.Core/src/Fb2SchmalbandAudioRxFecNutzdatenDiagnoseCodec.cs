/*
 * Rebuilds FEC and payload diagnostics from a data-return diagnosis plan. For each evaluable
 * source block, in ascending block index order, the decided bytes are de-interleaved and split
 * into even-indexed systematic bytes and odd-indexed parity bytes. The systematic bytes are
 * decoded, and every stage is compared byte by byte with a reference block reached through the
 * source plan chain. Each block folds its counts, flags and CRC-16 values into a block checksum,
 * and the plan folds its aggregates plus every block checksum into a plan checksum. PruefePlan
 * recomputes all of these from a stored plan, so a field changed after ErzeugePlan makes the check
 * fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Baut aus gespeicherten RX-Daten RXD-Byte-Kandidaten neu auf und prüft Interleaver, FEC und Diagnose-Nutzdatenrahmen
/// kontrolliert im Schattenpfad. Das Ergebnis bleibt testuell bis die spätere, bewusst gemeinsame RX-Übergabe freigegeben ist.
/// </summary>
public static class Fb2SchmalbandAudioRxFecNutzdatenDiagnoseCodec
{
    /// <summary>
    /// Throws ArgumentNullException for a null source. The reference lookup runs before the
    /// evaluability check, so a source without the full reference chain, or with duplicate
    /// reference block indexes, throws ArgumentException even when no blocks would be built.
    /// </summary>
    public static Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan ErzeugePlan(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose)
    {
        ArgumentNullException.ThrowIfNull(datenRuecklaufDiagnose);

        var referenzBloecke = HoleReferenzBloecke(datenRuecklaufDiagnose);
        // A non-evaluable source yields no blocks, so every count and sum below is zero and the
        // plan is not evaluable.
        var bloecke = datenRuecklaufDiagnose.IstAuswertbar
            ? ErzeugeBloecke(datenRuecklaufDiagnose, referenzBloecke)
            : Array.Empty<Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock>();

        // LINQ integer Sum is checked, so an overflowing total throws OverflowException here
        // instead of wrapping.
        var auswertbareBloecke = bloecke.Count(block => block.IstAuswertbar);
        var gueltigeFecBloecke = bloecke.Count(block => block.FecEingangGueltig);
        var gueltigeNutzdatenBloecke = bloecke.Count(block => block.NutzdatenGueltig);
        var interleaverBytes = bloecke.Sum(block => block.InterleaverBytes);
        var fecEingangBytes = bloecke.Sum(block => block.FecEingangBytes);
        var nutzdatenBytes = bloecke.Sum(block => block.NutzdatenBytes);
        var interleaverByteAbweichungen = bloecke.Sum(block => block.InterleaverByteAbweichungen);
        var codierteByteAbweichungen = bloecke.Sum(block => block.CodierteByteAbweichungen);
        var fecEingangByteAbweichungen = bloecke.Sum(block => block.FecEingangByteAbweichungen);
        var paritaetsByteAbweichungen = bloecke.Sum(block => block.ParitaetsByteAbweichungen);
        var nutzdatenByteAbweichungen = bloecke.Sum(block => block.NutzdatenByteAbweichungen);
        var quellenGueltig = Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseCodec.PruefePlan(datenRuecklaufDiagnose);
        // Blocks built for a missing reference are never evaluable, so a plan whose blocks all
        // lack references stays non-evaluable even though the source is.
        var istAuswertbar = datenRuecklaufDiagnose.IstAuswertbar && auswertbareBloecke > 0;
        // The release flag is fixed to false here, and it is still hashed into the plan checksum.
        var istFreigegeben = false;
        // Validity means only that the source plan passes its own check and that each block's
        // stored checksum matches a recomputation. It does not require any block to decode or to
        // match its reference.
        var istGueltig = quellenGueltig && (bloecke.Length == 0 || bloecke.All(PruefeBlock));
        var meldung = ErzeugeMeldung(
                datenRuecklaufDiagnose,
                istAuswertbar,
                bloecke.Length,
                auswertbareBloecke,
                gueltigeFecBloecke,
                gueltigeNutzdatenBloecke,
                fecEingangBytes,
                nutzdatenBytes,
                fecEingangByteAbweichungen,
                nutzdatenByteAbweichungen);
        var naechsteAktion = ErzeugeNaechsteAktion(
                datenRuecklaufDiagnose,
                istAuswertbar,
                fecEingangByteAbweichungen,
                nutzdatenByteAbweichungen);
        // Computed last because it covers the message and next-action texts. The argument order
        // must stay identical to the call in PruefePlan, or every freshly built plan fails
        // verification.
        var planPruefsumme = BerechnePlanPruefsumme(
                datenRuecklaufDiagnose,
                bloecke,
                bloecke.Length,
                auswertbareBloecke,
                gueltigeFecBloecke,
                gueltigeNutzdatenBloecke,
                interleaverBytes,
                fecEingangBytes,
                nutzdatenBytes,
                interleaverByteAbweichungen,
                codierteByteAbweichungen,
                fecEingangByteAbweichungen,
                paritaetsByteAbweichungen,
                nutzdatenByteAbweichungen,
                istAuswertbar,
                istFreigegeben,
                istGueltig,
                meldung,
                naechsteAktion);

        return new Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan(
                datenRuecklaufDiagnose,
                bloecke,
                bloecke.Length,
                auswertbareBloecke,
                gueltigeFecBloecke,
                gueltigeNutzdatenBloecke,
                interleaverBytes,
                fecEingangBytes,
                nutzdatenBytes,
                interleaverByteAbweichungen,
                codierteByteAbweichungen,
                fecEingangByteAbweichungen,
                paritaetsByteAbweichungen,
                nutzdatenByteAbweichungen,
                istAuswertbar,
                istFreigegeben,
                istGueltig,
                meldung,
                naechsteAktion,
                planPruefsumme);
    }

    /// <summary>
    /// Returns false instead of throwing for a null plan, source or block list. Aggregates are
    /// rebuilt from the blocks and compared with the stored counts. The checksum is recomputed from
    /// the stored fields, so edited texts or flags are caught by the checksum and edited counts by
    /// both.
    /// </summary>
    public static bool PruefePlan(Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan plan)
    {
        if (plan is null || plan.QuellPlan is null || plan.Bloecke is null)
        {
            return false;
        }

        // Checked integer sums can overflow and malformed nested data can throw; these exception
        // kinds become a false result rather than escaping.
        try
        {
            var erwarteteAuswertbareBloecke = plan.Bloecke.Count(block => block.IstAuswertbar);
            var erwarteteGueltigeFecBloecke = plan.Bloecke.Count(block => block.FecEingangGueltig);
            var erwarteteGueltigeNutzdatenBloecke = plan.Bloecke.Count(block => block.NutzdatenGueltig);
            var erwarteteInterleaverBytes = plan.Bloecke.Sum(block => block.InterleaverBytes);
            var erwarteteFecEingangBytes = plan.Bloecke.Sum(block => block.FecEingangBytes);
            var erwarteteNutzdatenBytes = plan.Bloecke.Sum(block => block.NutzdatenBytes);
            var erwarteteInterleaverByteAbweichungen = plan.Bloecke.Sum(block => block.InterleaverByteAbweichungen);
            var erwarteteCodierteByteAbweichungen = plan.Bloecke.Sum(block => block.CodierteByteAbweichungen);
            var erwarteteFecEingangByteAbweichungen = plan.Bloecke.Sum(block => block.FecEingangByteAbweichungen);
            var erwarteteParitaetsByteAbweichungen = plan.Bloecke.Sum(block => block.ParitaetsByteAbweichungen);
            var erwarteteNutzdatenByteAbweichungen = plan.Bloecke.Sum(block => block.NutzdatenByteAbweichungen);
            var erwartetePruefsumme = BerechnePlanPruefsumme(
                plan.QuellPlan,
                plan.Bloecke,
                plan.BlockAnzahl,
                plan.AuswertbareBloecke,
                plan.GueltigeFecBloecke,
                plan.GueltigeNutzdatenBloecke,
                plan.InterleaverBytes,
                plan.FecEingangBytes,
                plan.NutzdatenBytes,
                plan.InterleaverByteAbweichungen,
                plan.CodierteByteAbweichungen,
                plan.FecEingangByteAbweichungen,
                plan.ParitaetsByteAbweichungen,
                plan.NutzdatenByteAbweichungen,
                plan.IstAuswertbar,
                plan.IstFreigegeben,
                plan.IstGueltig,
                plan.Meldung,
                plan.NaechsteAktion);

            // Short-circuit order puts the cheap field comparisons first; the per-block checksum
            // recomputation and the source plan check run only when all totals already agree.
            return plan.BlockAnzahl == plan.Bloecke.Count &&
                   plan.AuswertbareBloecke == erwarteteAuswertbareBloecke &&
                              plan.GueltigeFecBloecke == erwarteteGueltigeFecBloecke &&
                              plan.GueltigeNutzdatenBloecke == erwarteteGueltigeNutzdatenBloecke &&
                              plan.InterleaverBytes == erwarteteInterleaverBytes &&
                              plan.FecEingangBytes == erwarteteFecEingangBytes &&
                              plan.NutzdatenBytes == erwarteteNutzdatenBytes &&
                              plan.InterleaverByteAbweichungen == erwarteteInterleaverByteAbweichungen &&
                              plan.CodierteByteAbweichungen == erwarteteCodierteByteAbweichungen &&
                              plan.FecEingangByteAbweichungen == erwarteteFecEingangByteAbweichungen &&
                              plan.ParitaetsByteAbweichungen == erwarteteParitaetsByteAbweichungen &&
                              plan.NutzdatenByteAbweichungen == erwarteteNutzdatenByteAbweichungen &&
                              plan.PlanPruefsumme == erwartetePruefsumme &&
                              plan.Bloecke.All(PruefeBlock) &&
                              Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseCodec.PruefePlan(plan.QuellPlan);
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Keeps only evaluable source blocks and sorts them by BlockIndex, so the output order and
    /// therefore the plan checksum do not depend on the source list order. A block without a
    /// reference entry still appears, as an error block.
    /// </summary>
    private static Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock[] ErzeugeBloecke(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan diagnosePlan,
            IReadOnlyDictionary<int, Fb2SchmalbandAudioRxDatenBlock> referenzBloecke)
    {
        return diagnosePlan.Bloecke
                .Where(block => block.IstAuswertbar)
                .OrderBy(block => block.BlockIndex)
                .Select(block =>
                {
                    // On a miss TryGetValue leaves the reference as null, which ErzeugeBlock turns
                    // into an error block instead of throwing.
                    referenzBloecke.TryGetValue(block.BlockIndex, out var referenzBlock);
                    return ErzeugeBlock(block, referenzBlock);
                })
                .ToArray();
    }

    /// <summary>
    /// Runs the shadow decode for one block and scores every stage against the reference:
    /// interleaver input, de-interleaved coded bytes, systematic and parity halves, and decoded
    /// payload.
    /// </summary>
    private static Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock ErzeugeBlock(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock diagnoseBlock,
            Fb2SchmalbandAudioRxDatenBlock? referenzBlock)
    {
        if (referenzBlock is null)
        {
            return ErzeugeFehlerBlock(diagnoseBlock, "FEC-/Nutzdatendiagnose gesperrt: Referenzblock fehlt.");
        }

        // Two links down the reference chain is the FEC block that supplies the interleaver column
        // count; one link further is the block candidate holding the expected header, payload and
        // FEC input.
        var fecBlock = referenzBlock.QuellBlock.QuellBlock;
        var blockKandidat = fecBlock.QuellBlock;
        var entschachtelteBytes = diagnoseBlock.EntschiedeneBytes;
        // Uses the same column count as the reference FEC block; a mismatch in count scrambles
        // every later comparison.
        var codierteBytes = Fb2SchmalbandFecInterleaver.EntschachteleBytes(
                entschachtelteBytes,
                fecBlock.InterleaverSpalten);
        // Even positions are systematic and odd positions parity. For example, six coded bytes s0
        // p0 s1 p1 s2 p2 give systematic s0 s1 s2 and parity p0 p1 p2, and an odd length of five
        // gives three systematic bytes and two parity bytes.
        var systematischeBytes = codierteBytes.Where((_, index) => index % 2 == 0).ToArray();
        var paritaetsBytes = codierteBytes.Where((_, index) => index % 2 == 1).ToArray();
        // Only the systematic bytes go to the decoder; the parity bytes are compared with the
        // reference but not fed in.
        var dekodiertGueltig = Fb2SchmalbandBlockCodec.VersucheDekodierenFecEingang(
                systematischeBytes,
                out var dekodierterBlock,
                out var dekodierungsfehler);
        // The interleaver comparison uses the received bytes before de-interleaving, matched
        // against the reference block's interleaver bytes.
        var interleaverByteAbweichungen = ZaehleByteFehler(entschachtelteBytes, referenzBlock.InterleaverBytes);
        var codierteByteAbweichungen = ZaehleByteFehler(codierteBytes, referenzBlock.CodierteBytes);
        var fecEingangByteAbweichungen = ZaehleByteFehler(systematischeBytes, referenzBlock.SystematischeBytes);
        var paritaetsByteAbweichungen = ZaehleByteFehler(paritaetsBytes, referenzBlock.ParitaetsBytes);
        // When decoding yields no block the payload is empty, so every reference payload byte
        // counts as one deviation.
        var nutzdaten = dekodierterBlock?.Nutzdaten.ToArray() ?? Array.Empty<byte>();
        var nutzdatenByteAbweichungen = ZaehleByteFehler(nutzdaten, blockKandidat.Nutzdaten);
        // The header must match both as a parsed value and byte for byte.
        var kopfGueltig = dekodiertGueltig &&
                          dekodierterBlock is not null &&
                          dekodierterBlock.Kopf == blockKandidat.Kopf &&
                          dekodierterBlock.KopfBytes.SequenceEqual(blockKandidat.KopfBytes);
        // Payload validity needs a successful decode and zero payload deviations.
        var nutzdatenGueltig = dekodiertGueltig &&
                               dekodierterBlock is not null &&
                               nutzdatenByteAbweichungen == 0 &&
                               dekodierterBlock.Nutzdaten.SequenceEqual(blockKandidat.Nutzdaten);
        // FEC input validity needs the systematic bytes to match the reference exactly and the
        // decoder's FEC input to equal the candidate's.
        var fecEingangGueltig = dekodiertGueltig &&
                                dekodierterBlock is not null &&
                                fecEingangByteAbweichungen == 0 &&
                                dekodierterBlock.FecEingangBytes.SequenceEqual(blockKandidat.FecEingangBytes);
        // An empty input leaves the block non-evaluable even when its source block was evaluable.
        var istAuswertbar = diagnoseBlock.IstAuswertbar && entschachtelteBytes.Length > 0;
        // A structural check only. A single coded byte yields one systematic byte and no parity
        // bytes, so the block is invalid regardless of what it decodes to.
        var istGueltig = diagnoseBlock.IstGueltig &&
                         codierteBytes.Length > 0 &&
                         systematischeBytes.Length > 0 &&
                         paritaetsBytes.Length > 0;
        var codiertePruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(codierteBytes);
        var fecEingangPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(systematischeBytes);
        var nutzdatenPruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten);
        // On success the error text is the fixed marker OK; otherwise it is the decoder's own
        // message.
        var fehler = dekodiertGueltig ? "OK" : dekodierungsfehler;
        // The argument order must stay identical to the one in PruefeBlock so that a rebuilt
        // checksum matches this one.
        var blockPruefsumme = BerechneBlockPruefsumme(
                diagnoseBlock,
                diagnoseBlock.BlockIndex,
                codierteBytes,
                systematischeBytes,
                paritaetsBytes,
                nutzdaten,
                entschachtelteBytes.Length,
                codierteBytes.Length,
                systematischeBytes.Length,
                paritaetsBytes.Length,
                nutzdaten.Length,
                interleaverByteAbweichungen,
                codierteByteAbweichungen,
                fecEingangByteAbweichungen,
                paritaetsByteAbweichungen,
                nutzdatenByteAbweichungen,
                dekodiertGueltig,
                kopfGueltig,
                nutzdatenGueltig,
                fecEingangGueltig,
                istAuswertbar,
                istGueltig,
                fehler,
                codiertePruefsumme,
                fecEingangPruefsumme,
                nutzdatenPruefsumme);

        return new Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock(
                diagnoseBlock,
                diagnoseBlock.BlockIndex,
                codierteBytes,
                systematischeBytes,
                paritaetsBytes,
                nutzdaten,
                entschachtelteBytes.Length,
                codierteBytes.Length,
                systematischeBytes.Length,
                paritaetsBytes.Length,
                nutzdaten.Length,
                interleaverByteAbweichungen,
                codierteByteAbweichungen,
                fecEingangByteAbweichungen,
                paritaetsByteAbweichungen,
                nutzdatenByteAbweichungen,
                dekodiertGueltig,
                kopfGueltig,
                nutzdatenGueltig,
                fecEingangGueltig,
                istAuswertbar,
                istGueltig,
                fehler,
                codiertePruefsumme,
                fecEingangPruefsumme,
                nutzdatenPruefsumme,
                blockPruefsumme);
    }

    /// <summary>
    /// Stands in for a block that cannot be decoded. The source byte count and source deviations
    /// are carried as the interleaver figures, all other counts are zero and every flag is false.
    /// The CRCs of empty arrays are stored so that PruefeBlock recomputes the same checksum.
    /// </summary>
    private static Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock ErzeugeFehlerBlock(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock diagnoseBlock,
            string fehler)
    {
        var leereBytes = Array.Empty<byte>();
        var blockPruefsumme = BerechneBlockPruefsumme(
                diagnoseBlock,
                diagnoseBlock.BlockIndex,
                leereBytes,
                leereBytes,
                leereBytes,
                leereBytes,
                diagnoseBlock.ByteAnzahl,
                0,
                0,
                0,
                0,
                diagnoseBlock.ByteAbweichungen,
                0,
                0,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                false,
                fehler,
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes),
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes),
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes));

        return new Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock(
                diagnoseBlock,
                diagnoseBlock.BlockIndex,
                leereBytes,
                leereBytes,
                leereBytes,
                leereBytes,
                diagnoseBlock.ByteAnzahl,
                0,
                0,
                0,
                0,
                diagnoseBlock.ByteAbweichungen,
                0,
                0,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                false,
                fehler,
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes),
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes),
                FunkbrueckePaketCodec.Crc16Ccitt(leereBytes),
                blockPruefsumme);
    }

    /// <summary>
    /// Returns false when any reference field is null, otherwise recomputes the block checksum from
    /// the stored fields. The source block enters only through its own checksum and is not
    /// re-verified here.
    /// </summary>
    private static bool PruefeBlock(Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock block)
    {
        if (block.QuellBlock is null ||
                block.CodierteBytes is null ||
                block.SystematischeBytes is null ||
                block.ParitaetsBytes is null ||
                block.Nutzdaten is null ||
        block.Fehler is null)
        {
            return false;
        }

        var erwarteteBlockPruefsumme = BerechneBlockPruefsumme(
            block.QuellBlock,
            block.BlockIndex,
            block.CodierteBytes,
            block.SystematischeBytes,
            block.ParitaetsBytes,
            block.Nutzdaten,
            block.InterleaverBytes,
            block.CodierteBytesAnzahl,
            block.FecEingangBytes,
            block.ParitaetsBytesAnzahl,
            block.NutzdatenBytes,
            block.InterleaverByteAbweichungen,
            block.CodierteByteAbweichungen,
            block.FecEingangByteAbweichungen,
            block.ParitaetsByteAbweichungen,
            block.NutzdatenByteAbweichungen,
            block.FecDekodiert,
            block.KopfGueltig,
            block.NutzdatenGueltig,
            block.FecEingangGueltig,
            block.IstAuswertbar,
            block.IstGueltig,
            block.Fehler,
            block.CodiertePruefsumme,
            block.FecEingangPruefsumme,
            block.NutzdatenPruefsumme);

        return block.BlockPruefsumme == erwarteteBlockPruefsumme;
    }

    /// <summary>
    /// Compares two block lists position by position and fails on the first differing field or
    /// byte. The source blocks are compared only through their checksums, so lists of equal content
    /// in a different order count as unequal.
    /// </summary>
    private static bool BloeckeSindGleich(
            IReadOnlyList<Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock> links,
            IReadOnlyList<Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var i = 0; i < links.Count; i++)
        {
            var l = links[i];
            var r = rechts[i];
            if (l.QuellBlock.BlockPruefsumme != r.QuellBlock.BlockPruefsumme ||
                    l.BlockIndex != r.BlockIndex ||
                    l.InterleaverBytes != r.InterleaverBytes ||
                    l.CodierteBytesAnzahl != r.CodierteBytesAnzahl ||
                    l.FecEingangBytes != r.FecEingangBytes ||
                    l.ParitaetsBytesAnzahl != r.ParitaetsBytesAnzahl ||
                    l.NutzdatenBytes != r.NutzdatenBytes ||
                    l.InterleaverByteAbweichungen != r.InterleaverByteAbweichungen ||
                    l.CodierteByteAbweichungen != r.CodierteByteAbweichungen ||
                    l.FecEingangByteAbweichungen != r.FecEingangByteAbweichungen ||
                    l.ParitaetsByteAbweichungen != r.ParitaetsByteAbweichungen ||
                    l.NutzdatenByteAbweichungen != r.NutzdatenByteAbweichungen ||
                    l.FecDekodiert != r.FecDekodiert ||
                    l.KopfGueltig != r.KopfGueltig ||
                    l.NutzdatenGueltig != r.NutzdatenGueltig ||
                    l.FecEingangGueltig != r.FecEingangGueltig ||
                    l.IstAuswertbar != r.IstAuswertbar ||
                    l.IstGueltig != r.IstGueltig ||
                    l.Fehler != r.Fehler ||
                    l.CodiertePruefsumme != r.CodiertePruefsumme ||
                    l.FecEingangPruefsumme != r.FecEingangPruefsumme ||
                    l.NutzdatenPruefsumme != r.NutzdatenPruefsumme ||
                    l.BlockPruefsumme != r.BlockPruefsumme ||
                    !l.CodierteBytes.SequenceEqual(r.CodierteBytes) ||
                    !l.SystematischeBytes.SequenceEqual(r.SystematischeBytes) ||
                    !l.ParitaetsBytes.SequenceEqual(r.ParitaetsBytes) ||
                    !l.Nutzdaten.SequenceEqual(r.Nutzdaten))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Follows the nested source chain to the reference data plan; any null link raises
    /// ArgumentException. Keys are the header block index widened to int, and two reference blocks
    /// with the same index make ToDictionary throw ArgumentException.
    /// </summary>
    private static IReadOnlyDictionary<int, Fb2SchmalbandAudioRxDatenBlock> HoleReferenzBloecke(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose)
    {
        var datenPlan =
                datenRuecklaufDiagnose.QuellPlan?.QuellPlan?.QuellPlan?.QuellAuswertung?.SchattenKette?.QuellNutzdatenPlan?.QuellPlan;
        if (datenPlan is null)
        {
                throw new ArgumentException("Die FEC-/Nutzdatendiagnose benötigt einen Referenz-Datenrücklauf.", nameof(datenRuecklaufDiagnose));
        }

        return datenPlan.Bloecke.ToDictionary(block => (int)block.QuellBlock.QuellBlock.QuellBlock.Kopf.BlockIndex);
    }

    /// <summary>
    /// The branch order matters: an invalid source is reported before a non-evaluable one, and only
    /// a fully evaluable plan gets the summary with counts.
    /// </summary>
    private static string ErzeugeMeldung(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose,
            bool istAuswertbar,
            int blockAnzahl,
            int auswertbareBloecke,
            int gueltigeFecBloecke,
            int gueltigeNutzdatenBloecke,
            int fecEingangBytes,
            int nutzdatenBytes,
            int fecEingangByteAbweichungen,
            int nutzdatenByteAbweichungen)
    {
        if (!datenRuecklaufDiagnose.IstGueltig)
        {
            return "FEC-/Nutzdatendiagnose gesperrt: Datenrücklaufdiagnose ist nicht prüfbar.";
        }

        if (!datenRuecklaufDiagnose.IstAuswertbar)
        {
            return "FEC-/Nutzdatendiagnose wartet: kontrollierte Byte-Kandidaten sind noch nicht auswertbar.";
        }

        if (!istAuswertbar)
        {
            return "FEC-/Nutzdatendiagnose wartet: aus den Byte-Kandidaten konnten noch keine FEC-Diagnoseblöcke gebildet werden.";
        }

        // N0 formats with the current culture's group separator, for example 1234 as 1,234 under
        // en-US. The text is hashed into the plan checksum as stored, so PruefePlan still agrees
        // when the culture changes afterwards.
        return $"FEC-/Nutzdatendiagnose geprüft: {auswertbareBloecke:N0}/{blockAnzahl:N0} Block(e), {gueltigeFecBloecke:N0} FEC-Eingang gültig, {gueltigeNutzdatenBloecke:N0} Nutzdatenblock(e) gültig, {fecEingangBytes:N0} FEC-Byte(s), {nutzdatenBytes:N0} Nutzdatenbyte(s), {fecEingangByteAbweichungen:N0} FEC- und {nutzdatenByteAbweichungen:N0} Nutzdatenabweichung(en); keine produktive RX-Freigabe.";
    }

    /// <summary>
    /// Unlike the message, this ignores source validity: a non-evaluable source passes its own next
    /// action through unchanged, and any FEC or payload deviation selects the comparison advice
    /// over the next-step text.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose,
            bool istAuswertbar,
            int fecEingangByteAbweichungen,
            int nutzdatenByteAbweichungen)
    {
        if (!datenRuecklaufDiagnose.IstAuswertbar)
        {
            return datenRuecklaufDiagnose.NaechsteAktion;
        }

        if (!istAuswertbar)
        {
            return "RDD-Byte-Kandidaten prüfen und FEC-/Nutzdatendiagnose erneut bilden.";
        }

        if (fecEingangByteAbweichungen != 0 || nutzdatenByteAbweichungen != 0)
        {
            return "FEC- oder Nutzdatenabweichungen mit RDD-Bytes, RSD-Gruppen und Softbits vergleichen; keine produktive Übergabe.";
        }

        return "Nächster Schritt: Diagnose-Nutzdaten als Schattenkandidat gegen die RX-Pfadauswahl führen; produktive Übergabe bleibt gesperrt.";
    }

    /// <summary>
    /// Positions past the end of the shorter array count as errors. For example, 1 2 3 against 1 9
    /// gives 2: one differing byte at index 1 and one missing byte at index 2. An empty array
    /// against four bytes gives 4.
    /// </summary>
    private static int ZaehleByteFehler(byte[] links, byte[] rechts)
    {
        var maxLaenge = Math.Max(links.Length, rechts.Length);
        var fehler = 0;
        for (var i = 0; i < maxLaenge; i++)
        {
            var linkByte = i < links.Length ? links[i] : (byte)0;
            var rechtsByte = i < rechts.Length ? rechts[i] : (byte)0;
            // The length checks come first, so zero padding never hides a missing byte, even when
            // the longer array holds a zero at that position.
            if (i >= links.Length || i >= rechts.Length || linkByte != rechtsByte)
            {
                fehler++;
            }
        }

        return fehler;
    }

    /// <summary>
    /// Serializes the block's fields in a fixed order with fixed big-endian widths and takes
    /// CRC-16-CCITT over the result. Producer and checker share this method, so changing the layout
    /// invalidates every checksum already stored.
    /// </summary>
    private static ushort BerechneBlockPruefsumme(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnoseBlock diagnoseBlock,
            int blockIndex,
            byte[] codierteBytes,
            byte[] systematischeBytes,
            byte[] paritaetsBytes,
            byte[] nutzdaten,
            int interleaverBytes,
            int codierteBytesAnzahl,
            int fecEingangBytes,
            int paritaetsBytesAnzahl,
            int nutzdatenBytes,
            int interleaverByteAbweichungen,
            int codierteByteAbweichungen,
            int fecEingangByteAbweichungen,
            int paritaetsByteAbweichungen,
            int nutzdatenByteAbweichungen,
            bool fecDekodiert,
            bool kopfGueltig,
            bool nutzdatenGueltig,
            bool fecEingangGueltig,
            bool istAuswertbar,
            bool istGueltig,
            string fehler,
            ushort codiertePruefsumme,
            ushort fecEingangPruefsumme,
            ushort nutzdatenPruefsumme)
    {
        var inhalt = new List<byte>();
        // The source block's checksum comes first and ties the result to that exact source block.
        SchreibeUInt16(inhalt, diagnoseBlock.BlockPruefsumme);
        SchreibeInt32(inhalt, blockIndex);
        SchreibeInt32(inhalt, interleaverBytes);
        SchreibeInt32(inhalt, codierteBytesAnzahl);
        SchreibeInt32(inhalt, fecEingangBytes);
        SchreibeInt32(inhalt, paritaetsBytesAnzahl);
        SchreibeInt32(inhalt, nutzdatenBytes);
        // The array CRCs are recomputed from the current contents here, while the stored CRC
        // fields are hashed separately further down. A change to either the bytes or the stored
        // CRCs therefore alters the result.
        SchreibeUInt16(inhalt, FunkbrueckePaketCodec.Crc16Ccitt(codierteBytes));
        SchreibeUInt16(inhalt, FunkbrueckePaketCodec.Crc16Ccitt(systematischeBytes));
        SchreibeUInt16(inhalt, FunkbrueckePaketCodec.Crc16Ccitt(paritaetsBytes));
        SchreibeUInt16(inhalt, FunkbrueckePaketCodec.Crc16Ccitt(nutzdaten));
        SchreibeInt32(inhalt, interleaverByteAbweichungen);
        SchreibeInt32(inhalt, codierteByteAbweichungen);
        SchreibeInt32(inhalt, fecEingangByteAbweichungen);
        SchreibeInt32(inhalt, paritaetsByteAbweichungen);
        SchreibeInt32(inhalt, nutzdatenByteAbweichungen);
        // Each flag is one byte, 0 or 1, in a fixed sequence; swapping two flags changes the
        // checksum.
        inhalt.Add((byte)(fecDekodiert ? 1 : 0));
        inhalt.Add((byte)(kopfGueltig ? 1 : 0));
        inhalt.Add((byte)(nutzdatenGueltig ? 1 : 0));
        inhalt.Add((byte)(fecEingangGueltig ? 1 : 0));
        inhalt.Add((byte)(istAuswertbar ? 1 : 0));
        inhalt.Add((byte)(istGueltig ? 1 : 0));
        // The error text is length-prefixed, so it cannot merge with the CRC fields that follow.
        SchreibeText(inhalt, fehler);
        SchreibeUInt16(inhalt, codiertePruefsumme);
        SchreibeUInt16(inhalt, fecEingangPruefsumme);
        SchreibeUInt16(inhalt, nutzdatenPruefsumme);

        return FunkbrueckePaketCodec.Crc16Ccitt(inhalt.ToArray());
    }

    /// <summary>
    /// Hashes the source plan checksum, the aggregates, the flags and both texts, then each block
    /// checksum in list order. Reordering, adding or dropping a block therefore changes the result.
    /// </summary>
    private static ushort BerechnePlanPruefsumme(
            Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan datenRuecklaufDiagnose,
            IReadOnlyList<Fb2SchmalbandAudioRxFecNutzdatenDiagnoseBlock> bloecke,
            int blockAnzahl,
            int auswertbareBloecke,
            int gueltigeFecBloecke,
            int gueltigeNutzdatenBloecke,
            int interleaverBytes,
            int fecEingangBytes,
            int nutzdatenBytes,
            int interleaverByteAbweichungen,
            int codierteByteAbweichungen,
            int fecEingangByteAbweichungen,
            int paritaetsByteAbweichungen,
            int nutzdatenByteAbweichungen,
            bool istAuswertbar,
            bool istFreigegeben,
            bool istGueltig,
            string meldung,
            string naechsteAktion)
    {
        var inhalt = new List<byte>();
        SchreibeUInt16(inhalt, datenRuecklaufDiagnose.PlanPruefsumme);
        SchreibeInt32(inhalt, blockAnzahl);
        SchreibeInt32(inhalt, auswertbareBloecke);
        SchreibeInt32(inhalt, gueltigeFecBloecke);
        SchreibeInt32(inhalt, gueltigeNutzdatenBloecke);
        SchreibeInt32(inhalt, interleaverBytes);
        SchreibeInt32(inhalt, fecEingangBytes);
        SchreibeInt32(inhalt, nutzdatenBytes);
        SchreibeInt32(inhalt, interleaverByteAbweichungen);
        SchreibeInt32(inhalt, codierteByteAbweichungen);
        SchreibeInt32(inhalt, fecEingangByteAbweichungen);
        SchreibeInt32(inhalt, paritaetsByteAbweichungen);
        SchreibeInt32(inhalt, nutzdatenByteAbweichungen);
        inhalt.Add((byte)(istAuswertbar ? 1 : 0));
        inhalt.Add((byte)(istFreigegeben ? 1 : 0));
        inhalt.Add((byte)(istGueltig ? 1 : 0));
        SchreibeText(inhalt, meldung);
        SchreibeText(inhalt, naechsteAktion);

        // Only the block checksums enter here, so a block is covered only as far as its own
        // checksum covers it.
        foreach (var block in bloecke)
        {
            SchreibeUInt16(inhalt, block.BlockPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(inhalt.ToArray());
    }

    /// <summary>
    /// A null text is written like an empty one. A four-byte length prefix counts UTF-8 bytes, not
    /// characters; for example OK becomes 00 00 00 02 4F 4B.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Big-endian, high byte first: 0x1234 becomes 12 34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian over all four bytes. The masks keep each byte correct for negative values, so -1
    /// becomes FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
