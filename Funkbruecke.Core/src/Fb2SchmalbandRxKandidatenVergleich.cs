/*
 * Holds the result of comparing three receive candidates in pairs: audio RX with loopback, RDF
 * with loopback, and audio RX with RDF. Each pair has a comparable flag, an equal flag and a count
 * of differing bytes, plus an overall match flag, a block reason and a 16-bit checksum.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Each pair repeats the same three positional fields in the same order, so a swapped argument in a
/// constructor call mixes up pairs silently.
/// </summary>
public sealed record Fb2SchmalbandRxKandidatenVergleich(bool AudioRxMitLoopbackVergleichbar,
                                                           bool AudioRxMitLoopbackGleich,
                                                           int AudioRxMitLoopbackByteAbweichungen,
                                                           bool RdfMitLoopbackVergleichbar,
                                                           bool RdfMitLoopbackGleich,
                                                           int RdfMitLoopbackByteAbweichungen,
                                                           bool AudioRxMitRdfVergleichbar,
                                                           bool AudioRxMitRdfGleich,
                                                           int AudioRxMitRdfByteAbweichungen,
                                                           bool IstVollstaendigDeckungsgleich,
                                                           string Sperrgrund,
                                                           ushort VergleichPruefsumme);
