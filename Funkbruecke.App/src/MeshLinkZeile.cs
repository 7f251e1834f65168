namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Sichtbare Darstellung eines beobachteten Mesh-Links.
/// </summary>
public sealed record MeshLinkZeile(
    string Von,
    string Nach,
    string Qualitaet,
    string Latenz,
    string Verlust,
    string Vertrauen,
    string Alter);
