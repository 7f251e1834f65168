/*
 * Two immutable positional records that carry data only. The first bundles status strings and
 * integer counts as an input; the second describes a single checkpoint in six strings.
 */
namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// The counts are plain ints with no range check, so negative or inconsistent values are stored
    /// unchanged.
    /// </summary>
    public sealed record FunkbrueckeFeldtestBetaEingang(
        string ProtokollStatus,
        string KanalStatus,
        string KurzstartStatus,
        string MehrstationsStatus,
        string BerichtStatus,
        string MeshNeustartStatus,
        int MehrstationsOk,
        int MehrstationsGesamt,
        int OffeneMeshZustellungen,
        int FaelligeMeshWiederholungen,
        int DoppeltePaketIds,
        string DateiWiederanlaufStatus,
        int WiederanlaufDateien,
        int ResumeBereit,
        int NackOffen,
        int FehlendeSendepuffer,
        int FehlendeLokaleChunks,
        int SimulationenBereit);

    /// <summary>
    /// Record value equality compares all six strings, so two checkpoints with identical texts are
    /// equal.
    /// </summary>
    public sealed record FunkbrueckeFeldtestBetaCheckpunkt(
        string Bereich,
        string Rolle,
        string Erwartung,
        string Nachweis,
        string Status,
        string NaechsteAktion);
}
