/*
 * Carries a closing-protocol result as one immutable record with status flags, point counts, text
 * fields and the point list.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Value equality compares Punkte by reference, not element by element.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll(
    string Status,
    bool ProtokollBereit,
    bool FeldlaufGeschlossen,
    int Pruefpunkte,
    int OffenePunkte,
    int BlockierendePunkte,
    string ProtokollId,
    string Kurzfassung,
    string Schlussvermerk,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokollPunkt> Punkte);
