using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>
/// Acceptance of the automatic audio real path (queue, audio output, continuous RX, decoder, chat,
/// monitor, auto OK, RX after TX), with the run it was judged on and its check points.
/// </summary>
public sealed record Fb2AudioRealpfadAbnahme(
    bool IstBestanden,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2DirektAutomatikAudioQsoErgebnis Lauf,
    IReadOnlyList<Fb2AudioRealpfadPunkt> Punkte);
