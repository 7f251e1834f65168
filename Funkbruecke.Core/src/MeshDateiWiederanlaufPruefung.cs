/*
 * Holds six integer counts and three strings as one immutable value; it checks and computes
 * nothing, so whoever builds it must keep the counts and Status consistent.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// As a record, two instances are equal when all nine values match, and a with-expression copies
/// one with chosen fields changed.
/// </summary>
public sealed record MeshDateiWiederanlaufPruefung(int Dateien,
                                                   int ResumeBereit,
                                                   int NackOffen,
                                                   int OffeneZustellungen,
                                                   int FehlendeSendepuffer,
                                                   int FehlendeLokaleChunks,
                                                   string Status,
                                                   string NaechsteAktion,
                                                   string Meldung);
