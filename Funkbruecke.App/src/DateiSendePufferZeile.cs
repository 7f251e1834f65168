namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Darstellungszeile des sichtbaren Senderpuffers für eine Datei.
/// </summary>
public sealed record DateiSendePufferZeile(
    string DateiId,
    string Dateiname,
    string Chunks,
    string Groesse,
    string Ziel,
    string Status,
    string OffeneChunks,
    string Meldung);
