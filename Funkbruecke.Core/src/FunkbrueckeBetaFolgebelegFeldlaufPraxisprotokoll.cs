/*
 * Describes a practice protocol and its steps as two immutable positional records; the protocol
 * holds counts, texts and the step list.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// The counts are stored as given; nothing here derives them from SchritteListe.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll(
    string Status,
    bool Praxisbereit,
    int Schritte,
    int OffeneSchritte,
    int KritischeSchritte,
    string PaketId,
    string ZielMehrstationsfall,
    string Kurzfassung,
    string AktuellerHandgriff,
    string Bedienfolge,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokollSchritt> SchritteListe);

/// <summary>
/// Nummer is supplied by the caller, not assigned here.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokollSchritt(
    int Nummer,
    string Phase,
    string Status,
    string Bedienziel,
    string Handgriff,
    string Pflichtnachweis,
    string Fehlerreaktion,
    bool Kritisch);
