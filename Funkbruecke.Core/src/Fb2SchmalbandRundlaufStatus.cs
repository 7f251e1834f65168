/*
 * Gathers 34 values computed elsewhere into one immutable record: a profile and sequence number,
 * one result object per audio RX, loopback and RX hand-over stage, the Stufen list with three
 * counters, the IstGueltig flag, the Kurzstatus text and a 16-bit RundlaufPruefsumme. The
 * constructor copies its arguments into init-only properties, and Deconstruct returns them in the
 * same order. Callers can therefore build a snapshot, change single fields with a with expression,
 * or unpack it positionally. Nothing here computes or cross-checks the values; the creating code
 * decides whether counters, flag, text and checksum agree.
 */
using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// As a record it gets compiler-generated value equality, ToString and with support over all 34
/// properties. Stufen is compared with the list's own Equals, so for List or arrays, equal stage
/// contents in different list instances make two snapshots unequal.
/// </summary>
public sealed record Fb2SchmalbandRundlaufStatus
{
    /// <summary>
    /// This is an explicit constructor instead of a positional header, so there is no parameterless
    /// constructor and every instance must supply all 34 values. No argument is checked: null
    /// references, negative counts or a null Kurzstatus are stored as given.
    /// </summary>
    public Fb2SchmalbandRundlaufStatus(
        Fb2SchmalbandProfilDefinition Profil,
        ushort Sequenznummer,
        Fb2SchmalbandSamplePlan SamplePlan,
        Fb2SchmalbandAudioRxSnapshot AudioRxSnapshot,
        Fb2SchmalbandAudioRxSyncTreffer AudioRxSyncTreffer,
        Fb2SchmalbandAudioRxTrainingAuswertung AudioRxTrainingAuswertung,
        Fb2SchmalbandAudioRxSymbolfensterPlan AudioRxSymbolfensterPlan,
        Fb2SchmalbandAudioRxSymbolAbtastPlan AudioRxSymbolAbtastPlan,
        Fb2SchmalbandAudioRxDemapperPlan AudioRxDemapperPlan,
        Fb2SchmalbandAudioRxDatenPlan AudioRxDatenPlan,
        Fb2SchmalbandAudioRxNutzdatenPlan AudioRxNutzdatenPlan,
        Fb2SchmalbandLoopbackPlan LoopbackPlan,
        Fb2SchmalbandLoopbackDatenPlan DatenPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan NutzdatenPlan,
        Fb2SchmalbandRxUebergabeAuswahl RxUebergabeAuswahl,
        Fb2SchmalbandRxUebergabe RxUebergabe,
        Fb2SchmalbandRxLaborAnnahme RxLaborAnnahme,
        Fb2SchmalbandAudioRxSchattenKette RxSchattenKette,
        Fb2SchmalbandAudioRxTestAuswertung RxTestAuswertung,
        Fb2SchmalbandAudioRxSampleEntscheidungsPlan RxSampleEntscheidungen,
        Fb2SchmalbandAudioRxSoftbitDiagnosePlan RxSoftbitDiagnose,
        Fb2SchmalbandAudioRxDemapperDiagnosePlan RxDemapperDiagnose,
        Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan RxDatenRuecklaufDiagnose,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan RxFecNutzdatenDiagnose,
        Fb2SchmalbandRxSchattenAnnahme RxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat RxVerarbeitungsKandidat,
        Fb2SchmalbandRxKettenEreignis RxKettenEreignis,
        IReadOnlyList<Fb2SchmalbandRundlaufStufe> Stufen,
        int StufenAnzahl,
        int GueltigeStufen,
        int FehlerhafteStufen,
        bool IstGueltig,
        string Kurzstatus,
        ushort RundlaufPruefsumme)
    {
        // Parameter names shadow the property names, which is why the left side needs this.
        // Without it each line would assign the parameter to itself and leave the property at its
        // default.
        this.Profil = Profil;
        this.Sequenznummer = Sequenznummer;
        this.SamplePlan = SamplePlan;
        this.AudioRxSnapshot = AudioRxSnapshot;
        this.AudioRxSyncTreffer = AudioRxSyncTreffer;
        this.AudioRxTrainingAuswertung = AudioRxTrainingAuswertung;
        this.AudioRxSymbolfensterPlan = AudioRxSymbolfensterPlan;
        this.AudioRxSymbolAbtastPlan = AudioRxSymbolAbtastPlan;
        this.AudioRxDemapperPlan = AudioRxDemapperPlan;
        this.AudioRxDatenPlan = AudioRxDatenPlan;
        this.AudioRxNutzdatenPlan = AudioRxNutzdatenPlan;
        this.LoopbackPlan = LoopbackPlan;
        this.DatenPlan = DatenPlan;
        this.NutzdatenPlan = NutzdatenPlan;
        this.RxUebergabeAuswahl = RxUebergabeAuswahl;
        this.RxUebergabe = RxUebergabe;
        this.RxLaborAnnahme = RxLaborAnnahme;
        this.RxSchattenKette = RxSchattenKette;
        this.RxTestAuswertung = RxTestAuswertung;
        this.RxSampleEntscheidungen = RxSampleEntscheidungen;
        this.RxSoftbitDiagnose = RxSoftbitDiagnose;
        this.RxDemapperDiagnose = RxDemapperDiagnose;
        this.RxDatenRuecklaufDiagnose = RxDatenRuecklaufDiagnose;
        this.RxFecNutzdatenDiagnose = RxFecNutzdatenDiagnose;
        this.RxSchattenAnnahme = RxSchattenAnnahme;
        this.RxVerarbeitungsKandidat = RxVerarbeitungsKandidat;
        this.RxKettenEreignis = RxKettenEreignis;
        // The constructor keeps the list reference it is given and takes no copy. If that list can
        // still be changed elsewhere, the change shows here while the counters stay fixed.
        this.Stufen = Stufen;
        // The three counters are separate inputs, not derived from Stufen. A caller may pass 5, 4
        // and 1 with five list entries, but 5, 5 and 5 would be accepted just as well.
        this.StufenAnzahl = StufenAnzahl;
        this.GueltigeStufen = GueltigeStufen;
        this.FehlerhafteStufen = FehlerhafteStufen;
        this.IstGueltig = IstGueltig;
        this.Kurzstatus = Kurzstatus;
        this.RundlaufPruefsumme = RundlaufPruefsumme;
    }

    public Fb2SchmalbandProfilDefinition Profil { get; init; }
    /// <summary>
    /// ushort limits the value to 0..65535. An int computed elsewhere must be cast before it gets
    /// here, and an unchecked cast of 65536 stores 0.
    /// </summary>
    public ushort Sequenznummer { get; init; }
    public Fb2SchmalbandSamplePlan SamplePlan { get; init; }
    public Fb2SchmalbandAudioRxSnapshot AudioRxSnapshot { get; init; }
    public Fb2SchmalbandAudioRxSyncTreffer AudioRxSyncTreffer { get; init; }
    public Fb2SchmalbandAudioRxTrainingAuswertung AudioRxTrainingAuswertung { get; init; }
    public Fb2SchmalbandAudioRxSymbolfensterPlan AudioRxSymbolfensterPlan { get; init; }
    public Fb2SchmalbandAudioRxSymbolAbtastPlan AudioRxSymbolAbtastPlan { get; init; }
    public Fb2SchmalbandAudioRxDemapperPlan AudioRxDemapperPlan { get; init; }
    public Fb2SchmalbandAudioRxDatenPlan AudioRxDatenPlan { get; init; }
    public Fb2SchmalbandAudioRxNutzdatenPlan AudioRxNutzdatenPlan { get; init; }
    public Fb2SchmalbandLoopbackPlan LoopbackPlan { get; init; }
    public Fb2SchmalbandLoopbackDatenPlan DatenPlan { get; init; }
    public Fb2SchmalbandLoopbackNutzdatenPlan NutzdatenPlan { get; init; }
    public Fb2SchmalbandRxUebergabeAuswahl RxUebergabeAuswahl { get; init; }
    public Fb2SchmalbandRxUebergabe RxUebergabe { get; init; }
    public Fb2SchmalbandRxLaborAnnahme RxLaborAnnahme { get; init; }
    public Fb2SchmalbandAudioRxSchattenKette RxSchattenKette { get; init; }
    public Fb2SchmalbandAudioRxTestAuswertung RxTestAuswertung { get; init; }
    public Fb2SchmalbandAudioRxSampleEntscheidungsPlan RxSampleEntscheidungen { get; init; }
    public Fb2SchmalbandAudioRxSoftbitDiagnosePlan RxSoftbitDiagnose { get; init; }
    public Fb2SchmalbandAudioRxDemapperDiagnosePlan RxDemapperDiagnose { get; init; }
    public Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan RxDatenRuecklaufDiagnose { get; init; }
    public Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan RxFecNutzdatenDiagnose { get; init; }
    public Fb2SchmalbandRxSchattenAnnahme RxSchattenAnnahme { get; init; }
    public Fb2SchmalbandRxVerarbeitungsKandidat RxVerarbeitungsKandidat { get; init; }
    public Fb2SchmalbandRxKettenEreignis RxKettenEreignis { get; init; }
    /// <summary>
    /// Init-only means these can be set only during construction or in a with expression. A with
    /// that replaces Stufen leaves the counters and IstGueltig unchanged, so they can stop matching
    /// the list.
    /// </summary>
    public IReadOnlyList<Fb2SchmalbandRundlaufStufe> Stufen { get; init; }
    public int StufenAnzahl { get; init; }
    public int GueltigeStufen { get; init; }
    public int FehlerhafteStufen { get; init; }
    public bool IstGueltig { get; init; }
    public string Kurzstatus { get; init; }
    /// <summary>
    /// The checksum is stored as given and is never computed or verified here. A with expression
    /// that changes another field keeps the old checksum.
    /// </summary>
    public ushort RundlaufPruefsumme { get; init; }

    /// <summary>
    /// The out parameters follow exactly the constructor's order, so a positional pattern or var
    /// (...) = status must name all 34 positions. Reordering one side alone silently swaps values
    /// wherever neighbouring types match.
    /// </summary>
    public void Deconstruct(
        out Fb2SchmalbandProfilDefinition Profil,
        out ushort Sequenznummer,
        out Fb2SchmalbandSamplePlan SamplePlan,
        out Fb2SchmalbandAudioRxSnapshot AudioRxSnapshot,
        out Fb2SchmalbandAudioRxSyncTreffer AudioRxSyncTreffer,
        out Fb2SchmalbandAudioRxTrainingAuswertung AudioRxTrainingAuswertung,
        out Fb2SchmalbandAudioRxSymbolfensterPlan AudioRxSymbolfensterPlan,
        out Fb2SchmalbandAudioRxSymbolAbtastPlan AudioRxSymbolAbtastPlan,
        out Fb2SchmalbandAudioRxDemapperPlan AudioRxDemapperPlan,
        out Fb2SchmalbandAudioRxDatenPlan AudioRxDatenPlan,
        out Fb2SchmalbandAudioRxNutzdatenPlan AudioRxNutzdatenPlan,
        out Fb2SchmalbandLoopbackPlan LoopbackPlan,
        out Fb2SchmalbandLoopbackDatenPlan DatenPlan,
        out Fb2SchmalbandLoopbackNutzdatenPlan NutzdatenPlan,
        out Fb2SchmalbandRxUebergabeAuswahl RxUebergabeAuswahl,
        out Fb2SchmalbandRxUebergabe RxUebergabe,
        out Fb2SchmalbandRxLaborAnnahme RxLaborAnnahme,
        out Fb2SchmalbandAudioRxSchattenKette RxSchattenKette,
        out Fb2SchmalbandAudioRxTestAuswertung RxTestAuswertung,
        out Fb2SchmalbandAudioRxSampleEntscheidungsPlan RxSampleEntscheidungen,
        out Fb2SchmalbandAudioRxSoftbitDiagnosePlan RxSoftbitDiagnose,
        out Fb2SchmalbandAudioRxDemapperDiagnosePlan RxDemapperDiagnose,
        out Fb2SchmalbandAudioRxDatenRuecklaufDiagnosePlan RxDatenRuecklaufDiagnose,
        out Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan RxFecNutzdatenDiagnose,
        out Fb2SchmalbandRxSchattenAnnahme RxSchattenAnnahme,
        out Fb2SchmalbandRxVerarbeitungsKandidat RxVerarbeitungsKandidat,
        out Fb2SchmalbandRxKettenEreignis RxKettenEreignis,
        out IReadOnlyList<Fb2SchmalbandRundlaufStufe> Stufen,
        out int StufenAnzahl,
        out int GueltigeStufen,
        out int FehlerhafteStufen,
        out bool IstGueltig,
        out string Kurzstatus,
        out ushort RundlaufPruefsumme)
    {
        // Each out parameter receives the current property value. For Stufen and the stage
        // objects, the caller gets the same instances, not copies.
        Profil = this.Profil;
        Sequenznummer = this.Sequenznummer;
        SamplePlan = this.SamplePlan;
        AudioRxSnapshot = this.AudioRxSnapshot;
        AudioRxSyncTreffer = this.AudioRxSyncTreffer;
        AudioRxTrainingAuswertung = this.AudioRxTrainingAuswertung;
        AudioRxSymbolfensterPlan = this.AudioRxSymbolfensterPlan;
        AudioRxSymbolAbtastPlan = this.AudioRxSymbolAbtastPlan;
        AudioRxDemapperPlan = this.AudioRxDemapperPlan;
        AudioRxDatenPlan = this.AudioRxDatenPlan;
        AudioRxNutzdatenPlan = this.AudioRxNutzdatenPlan;
        LoopbackPlan = this.LoopbackPlan;
        DatenPlan = this.DatenPlan;
        NutzdatenPlan = this.NutzdatenPlan;
        RxUebergabeAuswahl = this.RxUebergabeAuswahl;
        RxUebergabe = this.RxUebergabe;
        RxLaborAnnahme = this.RxLaborAnnahme;
        RxSchattenKette = this.RxSchattenKette;
        RxTestAuswertung = this.RxTestAuswertung;
        RxSampleEntscheidungen = this.RxSampleEntscheidungen;
        RxSoftbitDiagnose = this.RxSoftbitDiagnose;
        RxDemapperDiagnose = this.RxDemapperDiagnose;
        RxDatenRuecklaufDiagnose = this.RxDatenRuecklaufDiagnose;
        RxFecNutzdatenDiagnose = this.RxFecNutzdatenDiagnose;
        RxSchattenAnnahme = this.RxSchattenAnnahme;
        RxVerarbeitungsKandidat = this.RxVerarbeitungsKandidat;
        RxKettenEreignis = this.RxKettenEreignis;
        Stufen = this.Stufen;
        StufenAnzahl = this.StufenAnzahl;
        GueltigeStufen = this.GueltigeStufen;
        FehlerhafteStufen = this.FehlerhafteStufen;
        IstGueltig = this.IstGueltig;
        Kurzstatus = this.Kurzstatus;
        // C# requires every out parameter to be assigned before return. A property added to the
        // record therefore also needs a line here and a matching parameter above.
        RundlaufPruefsumme = this.RundlaufPruefsumme;
    }
}
