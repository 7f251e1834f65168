using System.Text.Json;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt einen aus vorhandenen Nachweisen abgeleiteten Eintrag der FB2-Laufbereitschaft.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFb2MvpLauffaehigkeitsampelpunkt(
    int Nummer,
    string Bereich,
    string Status,
    string Nachweis,
    string Bedeutung,
    string NaechsteAktion);
