using System.Text.Json.Serialization;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher
{
    /// <summary>
    /// Persistiert exakt einen bestätigten WAV-Wiederanalyseergebnisvektor.
    /// </summary>
    public sealed record Fb2RxWavWiederanalyseVergleichDaten(
        int SchemaVersion,
        DateTimeOffset GespeichertAm,
        IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> Eintraege);
}
