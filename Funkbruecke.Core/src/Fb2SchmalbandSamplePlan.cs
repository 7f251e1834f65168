using System.Collections.Generic;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Einzelner I/Q-Sample-Datensatz eines Schmalbandkanals.
/// </summary>
/// <param name="SampleIndex">Sample-Index.</param>
/// <param name="ZeitSekunden">Zeitbezug in Sekunden.</param>
/// <param name="I">Inphase-Komponente.</param>
/// <param name="Q">Quadratur-Komponente.</param>
/// <param name="Amplitude">Betrag der Amplitude.</param>
public sealed record Fb2SchmalbandIqSample(
    int SampleIndex,
    double ZeitSekunden,
    double I,
    double Q,
    double Amplitude);

/// <summary>
/// Zusammenfassung eines Sample-Segments.
/// </summary>
/// <param name="QuellSegment">Quellsegment aus dem Basisbandplan.</param>
/// <param name="Samples">Erzeugte I/Q-Samples.</param>
/// <param name="Spitzenwert">Spitzenwert des Segments.</param>
/// <param name="Effektivwert">Effektivwert des Segments.</param>
/// <param name="SamplePruefsumme">Prüfsumme ueber die Sample-Werte.</param>
public sealed record Fb2SchmalbandSampleSegment(
    Fb2SchmalbandBasisbandSegment QuellSegment,
    IReadOnlyList<Fb2SchmalbandIqSample> Samples,
    double Spitzenwert,
    double Effektivwert,
    ushort SamplePruefsumme);

/// <summary>
/// Sample-Block mit mehreren Segmenten.
/// </summary>
/// <param name="QuellBlock">Quellblock aus dem Basisband.</param>
/// <param name="Segmente">Enthaltene Sample-Segmente.</param>
/// <param name="StartSample">Erster Sample-Index.</param>
/// <param name="SampleAnzahl">Anzahl Samples.</param>
/// <param name="Spitzenwert">Spitzenwert des Blocks.</param>
/// <param name="Effektivwert">Effektivwert des Blocks.</param>
/// <param name="BlockPruefsumme">Prüfsumme des Blocks.</param>
public sealed record Fb2SchmalbandSampleBlock(
    Fb2SchmalbandBasisbandBlock QuellBlock,
    IReadOnlyList<Fb2SchmalbandSampleSegment> Segmente,
    int StartSample,
    int SampleAnzahl,
    double Spitzenwert,
    double Effektivwert,
    ushort BlockPruefsumme);

/// <summary>
/// Gesamter Sample-Plan fuer Schmalbandkanäle.
/// </summary>
/// <param name="Profil">Verwendetes Profil.</param>
/// <param name="Sequenznummer">Sequenznummer.</param>
/// <param name="Bloecke">Alle Blöcke.</param>
/// <param name="AbtastrateHz">Abtastrate in Hertz.</param>
/// <param name="GesamtSamples">Gesamtzahl Samples.</param>
/// <param name="DauerSekunden">Gesamtdauer in Sekunden.</param>
/// <param name="Spitzenwert">Spitzenwert des Plans.</param>
/// <param name="Effektivwert">Effektivwert des Plans.</param>
/// <param name="PlanPruefsumme">Prüfsumme des Plans.</param>
public sealed record Fb2SchmalbandSamplePlan(
    Fb2SchmalbandProfilDefinition Profil,
    ushort Sequenznummer,
    IReadOnlyList<Fb2SchmalbandSampleBlock> Bloecke,
    int AbtastrateHz,
    int GesamtSamples,
    double DauerSekunden,
    double Spitzenwert,
    double Effektivwert,
    ushort PlanPruefsumme);
