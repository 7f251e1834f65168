namespace Funkbruecke.Core.Kern;

/// <summary>
/// Nachversuchpunkt im Live-Feldlauf der Folgebelege.
/// </summary>
public sealed record FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchpunkt(
    int Nummer,
    string Ziel,
    string Status,
    string Grund,
    string Quelle,
    string Nachweisziel,
    string NaechsteAktion,
    string Prioritaet,
    bool Blockierend);
