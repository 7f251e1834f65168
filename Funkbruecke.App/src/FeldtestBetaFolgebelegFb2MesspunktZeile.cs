/*
 * Maps a FunkbrueckeBetaFolgebelegFb2Messpunkt onto a row made only of strings, so the view gets
 * preformatted text. Text fields pass through unchanged, and only the number and the two
 * measurements are reformatted.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Kompakte UI-Zeile fuer einen read-only externen FB2-LoRa-Messpunkt.
/// </summary>
public sealed record FeldtestBetaFolgebelegFb2MesspunktZeile(
    string Nummer,
    string Phase,
    string Ruecklaufstatus,
    string Messziel,
    string Betriebsprofil,
    string EmpfohlenerModus,
    string SignalbreiteHz,
    string GeschaetzteAirtimeSekunden,
    string Messregel,
    string Sicherheitssperre,
    string NaechsteAktion)
{
    /// <summary>
    /// Nummer is padded by the "00" format (7 becomes "07"). The bandwidth gets current-culture
    /// group separators and no decimals (125000 becomes "125,000 Hz" under en-US). Airtime keeps
    /// one rounded decimal (1.26 becomes "1.3 s").
    /// </summary>
    public FeldtestBetaFolgebelegFb2MesspunktZeile(FunkbrueckeBetaFolgebelegFb2Messpunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Ruecklaufstatus,
            punkt.Messziel,
            punkt.Betriebsprofil,
            punkt.EmpfohlenerModus,
            $"{punkt.SignalbreiteHz:N0} Hz",
            $"{punkt.GeschaetzteAirtimeSekunden:0.0} s",
            punkt.Messregel,
            punkt.Sicherheitssperre,
            punkt.NaechsteAktion)
    {
    }
}
