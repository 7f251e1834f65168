using System.Text.Json.Serialization;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt eine einzelne Startvoraussetzung mit dem, was vor dem Start
/// erfuellt sein muss, und der naechsten Aktion.
/// </summary>
public sealed record FunkbrueckeBetaStartpaketEintrag(
    string Bereich,
    string Status,
    string Inhalt,
    string MussVorStart,
    string NaechsteAktion);
