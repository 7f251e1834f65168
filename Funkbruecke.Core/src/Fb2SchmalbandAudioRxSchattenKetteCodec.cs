/*
 * Measures how far the receive input buffer reaches along the chain of existing shadow-analysis
 * plans and reports which of six stages it already covers. ErzeugeKette walks from the payload
 * plan back through each QuellPlan link to the RX snapshot and computes the last sample each stage
 * needs. It then marks stages ready one after another, each depending on the previous one. The
 * result carries missing samples, progress percent, a next-step text and a checksum, and
 * PruefeKette checks that the stored flags, counts and checksum agree with one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Verbindet den Eingangspuffer mit den vorhandenen SB-R-RX-Schattenmetadaten.
///
/// Die Kettenübersicht beantwortet nur: bis zu welchem Sample reichen die
/// bereits vorhandenen Schattenmetadaten? Sie führt weder Demodulation noch
/// Decoding aus und setzt RX nicht produktiv.
/// </summary>
public static class Fb2SchmalbandAudioRxSchattenKetteCodec
{
    /// <summary>
    /// Stages counted: sync word, training, symbol windows, demapper, data return and payload
    /// return; progress and PruefeKette both depend on this value.
    /// </summary>
    private const int StufenAnzahl = 6;

    /// <summary>
    /// Throws ArgumentNullException when either argument is null; everything else is read from the
    /// plans nested inside nutzdatenPlan.
    /// </summary>
    public static Fb2SchmalbandAudioRxSchattenKette ErzeugeKette(
        Fb2SchmalbandAudioRxKandidatenQuelle audioRxKandidatenQuelle,
        Fb2SchmalbandAudioRxNutzdatenPlan nutzdatenPlan)
    {
        ArgumentNullException.ThrowIfNull(audioRxKandidatenQuelle);
        ArgumentNullException.ThrowIfNull(nutzdatenPlan);

        // Each plan references the one it was built from; this unwinds that chain down to the
        // snapshot so every stage can be inspected.
        var datenPlan = nutzdatenPlan.QuellPlan;
        var demapperPlan = datenPlan.QuellPlan;
        var abtastungsPlan = demapperPlan.QuellPlan;
        var symbolfensterPlan = abtastungsPlan.QuellPlan;
        var trainingAuswertung = symbolfensterPlan.QuellAuswertung;
        var synchronwortTreffer = trainingAuswertung.QuellTreffer;
        var rxSnapshot = synchronwortTreffer.QuellSnapshot;

        var eingangSamples = audioRxKandidatenQuelle.EingangSamples;
        // End of the sync-word search window, e.g. start 1000 plus 4800 samples gives 5800.
        var synchronwortBisSample = synchronwortTreffer.SuchfensterStartSample +
                                    synchronwortTreffer.SuchfensterSampleAnzahl;
        // Each later end takes the previous end as fallback and lower bound, so the four end
        // values never decrease along the chain, and an empty window list inherits the previous
        // end.
        var trainingBisSample = MaxFensterEnde(
            trainingAuswertung.Fenster.Select(fenster => fenster.QuellFenster),
            synchronwortBisSample);
        var symbolfensterBisSample = MaxSymbolfensterEnde(
            symbolfensterPlan.Fenster,
            trainingBisSample);
        var abtastungBisSample = MaxAbtastEnde(
            abtastungsPlan.Punkte,
            symbolfensterBisSample);

        // Recomputes the source instead of trusting its flags, so an inconsistent source blocks
        // every stage.
        var quelleBereit = Fb2SchmalbandAudioRxKandidatenQuelleCodec.PruefeQuelle(audioRxKandidatenQuelle);
        // A checksum of zero on any plan counts as unset and makes the whole chain invalid.
        var planPruefsummenGesetzt = rxSnapshot.SnapshotPruefsumme != 0 &&
                                     synchronwortTreffer.TrefferPruefsumme != 0 &&
                                     trainingAuswertung.AuswertungPruefsumme != 0 &&
                                     symbolfensterPlan.PlanPruefsumme != 0 &&
                                     abtastungsPlan.PlanPruefsumme != 0 &&
                                     demapperPlan.PlanPruefsumme != 0 &&
                                     datenPlan.PlanPruefsumme != 0 &&
                                     nutzdatenPlan.PlanPruefsumme != 0;

        // Each stage needs the previous stage, enough input samples to reach its end, and its own
        // validity flag, so the ready stages always form an unbroken prefix.
        var synchronwortBereit = quelleBereit &&
                                 audioRxKandidatenQuelle.IstBereit &&
                                 eingangSamples >= synchronwortBisSample &&
                                 synchronwortTreffer.IstGefunden;
        var trainingBereit = synchronwortBereit &&
                             eingangSamples >= trainingBisSample &&
                             trainingAuswertung.IstGueltig;
        var symbolfensterBereit = trainingBereit &&
                                  eingangSamples >= symbolfensterBisSample &&
                                  symbolfensterPlan.IstGueltig;
        var demapperBereit = symbolfensterBereit &&
                             eingangSamples >= abtastungBisSample &&
                             abtastungsPlan.IstGueltig &&
                             demapperPlan.IstGueltig;
        // The two return stages have no sample end of their own and only add the validity of the
        // data and payload plans.
        var datenRuecklaufBereit = demapperBereit && datenPlan.IstGueltig;
        var nutzdatenRuecklaufBereit = datenRuecklaufBereit && nutzdatenPlan.IstGueltig;
        // Because readiness is a prefix, this count also identifies the first unready stage.
        var bereiteStufen = ZaehleWahre(
            synchronwortBereit,
            trainingBereit,
            symbolfensterBereit,
            demapperBereit,
            datenRuecklaufBereit,
            nutzdatenRuecklaufBereit);
        // Only the first unready stage determines the shortfall.
        var fehlendeSamples = BerechneFehlendeSamples(
            eingangSamples,
            synchronwortBereit,
            synchronwortBisSample,
            trainingBereit,
            trainingBisSample,
            symbolfensterBereit,
            symbolfensterBisSample,
            demapperBereit,
            abtastungBisSample);
        // Example: 1 of 6 gives 16.67, rounded to 17; 5 of 6 gives 83.33, rounded to 83; all six
        // give 100.
        var fortschrittProzent = (int)Math.Round(
            bereiteStufen * 100.0 / StufenAnzahl,
            MidpointRounding.AwayFromZero);
        // Validity does not depend on how many stages are ready, so a chain with zero ready stages
        // is still valid when the source and the plan checksums check out.
        var istGueltig = quelleBereit && planPruefsummenGesetzt;
        var naechsteAktion = ErzeugeNaechsteAktion(
            audioRxKandidatenQuelle,
            synchronwortBereit,
            trainingBereit,
            symbolfensterBereit,
            demapperBereit,
            datenRuecklaufBereit,
            nutzdatenRuecklaufBereit,
            fehlendeSamples);
        // The message is hashed into the chain checksum, so changing its wording changes every
        // stored checksum.
        var meldung = istGueltig
            ? $"Audio-RX-Schattenkette geprüft: {bereiteStufen:N0}/{StufenAnzahl:N0} Stufe(n) vom Eingangspuffer abgedeckt, weiterhin ohne produktive Sampleentscheidung."
            : "Audio-RX-Schattenkette gesperrt: Quelle oder interne Referenzpläne sind nicht prüfbar.";

        return new Fb2SchmalbandAudioRxSchattenKette(
            audioRxKandidatenQuelle,
            nutzdatenPlan,
            synchronwortBisSample,
            trainingBisSample,
            symbolfensterBisSample,
            abtastungBisSample,
            synchronwortBereit,
            trainingBereit,
            symbolfensterBereit,
            demapperBereit,
            datenRuecklaufBereit,
            nutzdatenRuecklaufBereit,
            bereiteStufen,
            StufenAnzahl,
            fehlendeSamples,
            fortschrittProzent,
            naechsteAktion,
            istGueltig,
            meldung,
            BerechneKettenPruefsumme(
                audioRxKandidatenQuelle,
                nutzdatenPlan,
                synchronwortBisSample,
                trainingBisSample,
                symbolfensterBisSample,
                abtastungBisSample,
                synchronwortBereit,
                trainingBereit,
                symbolfensterBereit,
                demapperBereit,
                datenRuecklaufBereit,
                nutzdatenRuecklaufBereit,
                bereiteStufen,
                fehlendeSamples,
                fortschrittProzent,
                istGueltig,
                naechsteAktion,
                meldung));
    }

    /// <summary>
    /// Returns false for null or for missing source or plan references. Only internal consistency
    /// is checked: stage count, value ranges and the checksum over the stored fields. The sample
    /// ends are not derived again from the plans.
    /// </summary>
    public static bool PruefeKette(Fb2SchmalbandAudioRxSchattenKette? kette)
    {
        if (kette is null ||
            kette.AudioRxKandidatenQuelle is null ||
            kette.QuellNutzdatenPlan is null)
            return false;

        try
        {
            // The stored flags must add up to the stored BereiteStufen.
            var erwarteteStufen = ZaehleWahre(
                kette.SynchronwortBereit,
                kette.TrainingBereit,
                kette.SymbolfensterBereit,
                kette.DemapperBereit,
                kette.DatenRuecklaufBereit,
                kette.NutzdatenRuecklaufBereit);
            var pruefsumme = BerechneKettenPruefsumme(
                kette.AudioRxKandidatenQuelle,
                kette.QuellNutzdatenPlan,
                kette.SynchronwortBisSample,
                kette.TrainingBisSample,
                kette.SymbolfensterBisSample,
                kette.AbtastungBisSample,
                kette.SynchronwortBereit,
                kette.TrainingBereit,
                kette.SymbolfensterBereit,
                kette.DemapperBereit,
                kette.DatenRuecklaufBereit,
                kette.NutzdatenRuecklaufBereit,
                kette.BereiteStufen,
                kette.FehlendeSamples,
                kette.FortschrittProzent,
                kette.IstGueltig,
                kette.NaechsteAktion,
                kette.Meldung);

            return kette.StufenAnzahl == StufenAnzahl &&
                   kette.BereiteStufen == erwarteteStufen &&
                   kette.BereiteStufen >= 0 &&
                   kette.BereiteStufen <= StufenAnzahl &&
                   kette.FehlendeSamples >= 0 &&
                   kette.FortschrittProzent >= 0 &&
                   kette.FortschrittProzent <= 100 &&
                   kette.KettenPruefsumme == pruefsumme;
        }
        catch (Exception ex) when (
            ex is ArgumentException or
            FormatException or
            OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Materialised into an array so the empty case can be handled, because Enumerable.Max throws
    /// on an empty sequence.
    /// </summary>
    private static int MaxFensterEnde(IEnumerable<Fb2SchmalbandAudioRxFenster> fenster, int rueckfall)
    {
        var ende = fenster.Select(eintrag => eintrag.StartSample + eintrag.SampleAnzahl).ToArray();
        return ende.Length > 0 ? Math.Max(rueckfall, ende.Max()) : rueckfall;
    }

    /// <summary>
    /// Same rule as MaxFensterEnde, but it uses each symbol window's corrected start sample.
    /// </summary>
    private static int MaxSymbolfensterEnde(
        IEnumerable<Fb2SchmalbandAudioRxSymbolfenster> fenster,
        int rueckfall)
    {
        var ende = fenster.Select(eintrag => eintrag.KorrigierterStartSample + eintrag.SampleAnzahl).ToArray();
        return ende.Length > 0 ? Math.Max(rueckfall, ende.Max()) : rueckfall;
    }

    /// <summary>
    /// Uses each sampling point's stored end sample directly.
    /// </summary>
    private static int MaxAbtastEnde(
        IEnumerable<Fb2SchmalbandAudioRxSymbolAbtastpunkt> punkte,
        int rueckfall)
    {
        var ende = punkte.Select(punkt => punkt.AbtastEndeSample).ToArray();
        return ende.Length > 0 ? Math.Max(rueckfall, ende.Max()) : rueckfall;
    }

    private static int ZaehleWahre(params bool[] werte) => werte.Count(wert => wert);

    /// <summary>
    /// Returns the samples still needed for the first unready stage, clamped at zero. Example: a
    /// sync end of 30000 with 24000 input samples gives 6000. A stage blocked only by a validity
    /// flag gives 0, and once the demapper stage is ready the result is always 0.
    /// </summary>
    private static int BerechneFehlendeSamples(
        int eingangSamples,
        bool synchronwortBereit,
        int synchronwortBisSample,
        bool trainingBereit,
        int trainingBisSample,
        bool symbolfensterBereit,
        int symbolfensterBisSample,
        bool demapperBereit,
        int abtastungBisSample)
    {
        if (!synchronwortBereit)
            return Math.Max(0, synchronwortBisSample - eingangSamples);
        if (!trainingBereit)
            return Math.Max(0, trainingBisSample - eingangSamples);
        if (!symbolfensterBereit)
            return Math.Max(0, symbolfensterBisSample - eingangSamples);
        if (!demapperBereit)
            return Math.Max(0, abtastungBisSample - eingangSamples);
        return 0;
    }

    /// <summary>
    /// Checks run from the source outward and return at the first gap, so the text names the
    /// earliest blocked stage; an unready source passes on its own hint.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
        Fb2SchmalbandAudioRxKandidatenQuelle quelle,
        bool synchronwortBereit,
        bool trainingBereit,
        bool symbolfensterBereit,
        bool demapperBereit,
        bool datenRuecklaufBereit,
        bool nutzdatenRuecklaufBereit,
        int fehlendeSamples)
    {
        if (!quelle.IstBereit)
            return quelle.Hinweis;
        if (!synchronwortBereit)
            return $"Eingangspuffer bis zur Synchronwortsuche füllen oder prüfen; es fehlen {fehlendeSamples:N0} Sample(s).";
        if (!trainingBereit)
            return $"Pilot-/Trainingfenster aus dem Eingangspuffer als Schattenmetadaten prüfen; es fehlen {fehlendeSamples:N0} Sample(s).";
        if (!symbolfensterBereit)
            return $"Korrigierte Symbolfenster aus dem Eingangspuffer als Schattenmetadaten vorbereiten; es fehlen {fehlendeSamples:N0} Sample(s).";
        if (!demapperBereit)
            return $"Softentscheidungen und Demapper-Schattenmetadaten vorbereiten; es fehlen {fehlendeSamples:N0} Sample(s).";
        if (!datenRuecklaufBereit)
            return "FEC-/Interleaver-Rücklauf aus Schatten-Softbits prüfen; noch ohne produktive Nutzdatenübergabe.";
        if (!nutzdatenRuecklaufBereit)
            return "Nutzdatenrückgewinnung aus dem Schattenpfad prüfen; noch ohne produktive RX-Freigabe.";

        return "Schattenkette vollständig vorbereitet; nächste Stufe wäre kontrollierter SB-R-RX-Testbetrieb ohne automatische Umschaltung.";
    }

    /// <summary>
    /// Includes the source and the payload plan only through their stored checksums, followed by
    /// the chain's own fields in fixed big-endian order. The constant StufenAnzahl is also written,
    /// so the sum changes if the stage count changes.
    /// </summary>
    private static ushort BerechneKettenPruefsumme(
        Fb2SchmalbandAudioRxKandidatenQuelle quelle,
        Fb2SchmalbandAudioRxNutzdatenPlan nutzdatenPlan,
        int synchronwortBisSample,
        int trainingBisSample,
        int symbolfensterBisSample,
        int abtastungBisSample,
        bool synchronwortBereit,
        bool trainingBereit,
        bool symbolfensterBereit,
        bool demapperBereit,
        bool datenRuecklaufBereit,
        bool nutzdatenRuecklaufBereit,
        int bereiteStufen,
        int fehlendeSamples,
        int fortschrittProzent,
        bool istGueltig,
        string? naechsteAktion,
        string? meldung)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, quelle.QuellePruefsumme);
        SchreibeUInt16(daten, nutzdatenPlan.PlanPruefsumme);
        SchreibeInt32(daten, synchronwortBisSample);
        SchreibeInt32(daten, trainingBisSample);
        SchreibeInt32(daten, symbolfensterBisSample);
        SchreibeInt32(daten, abtastungBisSample);
        daten.Add(synchronwortBereit ? (byte)1 : (byte)0);
        daten.Add(trainingBereit ? (byte)1 : (byte)0);
        daten.Add(symbolfensterBereit ? (byte)1 : (byte)0);
        daten.Add(demapperBereit ? (byte)1 : (byte)0);
        daten.Add(datenRuecklaufBereit ? (byte)1 : (byte)0);
        daten.Add(nutzdatenRuecklaufBereit ? (byte)1 : (byte)0);
        SchreibeInt32(daten, bereiteStufen);
        SchreibeInt32(daten, StufenAnzahl);
        SchreibeInt32(daten, fehlendeSamples);
        SchreibeInt32(daten, fortschrittProzent);
        daten.Add(istGueltig ? (byte)1 : (byte)0);
        SchreibeText(daten, naechsteAktion);
        SchreibeText(daten, meldung);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Length-prefixed UTF-8; null and empty strings hash identically.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string? wert)
    {
        var roh = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, roh.Length);
        daten.AddRange(roh);
    }

    /// <summary>
    /// Big-endian, high byte first.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
