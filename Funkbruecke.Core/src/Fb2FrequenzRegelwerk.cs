/*
 * Records for checking a transmit frequency against activity windows and blocked frequencies, plus
 * the shapes of a recommendation and a check result. Windows and blocks both treat a signal as
 * extending half its bandwidth, rounded up and at least 1 Hz, on each side of its centre
 * frequency.
 */
namespace Funkbruecke.Core.Kern;

public sealed record Fb2AktivitaetsFenster(
    string Name,
    string Band,
    long StartHz,
    long EndeHz,
    int MaximaleBandbreiteHz,
    IReadOnlyList<Fb2Betriebsprofil> Betriebsprofile,
    string Nutzung,
    string Quelle)
{
    /// <summary>
    /// Inclusive at both ends and ignores bandwidth; SignalPasst checks the whole signal instead.
    /// </summary>
    public bool EnthaeltMitte(long frequenzHz) => frequenzHz >= StartHz && frequenzHz <= EndeHz;

    public bool PasstZuProfil(Fb2Betriebsprofil profil) => Betriebsprofile.Contains(profil);

    public bool SignalPasst(long frequenzHz, int bandbreiteHz)
    {
        // Example: 2700 Hz gives 1350 each side, 3 Hz gives 2, and 0 gives 1, so even a zero-width
        // signal must sit strictly inside the window.
        var halbeBandbreite = (int)Math.Ceiling(Math.Max(1, bandbreiteHz) / 2.0);
        return bandbreiteHz <= MaximaleBandbreiteHz
            && frequenzHz - halbeBandbreite >= StartHz
            && frequenzHz + halbeBandbreite <= EndeHz;
    }
}

public sealed record Fb2FrequenzSperre(
    string Name,
    long FrequenzHz,
    int SchutzabstandHz,
    string Grund)
{
    public bool Beruehrt(long frequenzHz, int bandbreiteHz)
    {
        var halbeBandbreite = (int)Math.Ceiling(Math.Max(1, bandbreiteHz) / 2.0);
        // Example: a 500 Hz guard and a 2700 Hz signal are touched by any centre within 1850 Hz of
        // the block.
        return Math.Abs(frequenzHz - FrequenzHz) <= SchutzabstandHz + halbeBandbreite;
    }
}

public sealed record Fb2FrequenzEmpfehlung(
    string Name,
    string Band,
    long FrequenzHz,
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus StartModus,
    string Hinweis);

public sealed record Fb2FrequenzPruefung(
    Fb2FrequenzPruefStatus Status,
    long FrequenzHz,
    int BandbreiteHz,
    long UntereSignalkanteHz,
    long ObereSignalkanteHz,
    AmateurfunkFrequenzbereich? AmateurfunkBereich,
    Fb2AktivitaetsFenster? Fenster,
    Fb2FrequenzSperre? Sperre,
    string Meldung,
    string NaechsteAktion)
{
    /// <summary>
    /// Only the Ok status counts as cleared.
    /// </summary>
    public bool Freigegeben => Status == Fb2FrequenzPruefStatus.Ok;
}
