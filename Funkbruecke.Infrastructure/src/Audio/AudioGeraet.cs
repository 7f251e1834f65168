using NAudio.Wave;

namespace Funkbruecke.Infrastructure.Audio;

/// <summary>
/// Ein Windows-Audiogerät, das über NAudio eindeutig geöffnet werden kann.
/// </summary>
public sealed record AudioGeraet(int Nummer, string Name, string Richtung, int Kanaele)
{
    /// <summary>
    /// Appends the channel count with German plural, e.g. "Line (1 Kanal)" and "Line (2 Kanale)".
    /// </summary>
    public string AnzeigeName => $"{Name} ({Kanaele} Kanal{(Kanaele == 1 ? "" : "e")})";
}
