/*
 * Converts a FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt into a string-only row for
 * display, reformatting nothing but its number.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Kompakte UI-Zeile fuer eine read-only Beta-Nachversuch-Rueckwirkungsregel.
/// </summary>
public sealed record FeldtestBetaFolgebelegNachversuchRuecklaufPunktZeile(
    string Nummer,
    string Phase,
    string Rueckwirkungsstatus,
    string Ruecklaufstatus,
    string FolgebelegZiel,
    string Entscheidung,
    string Belegregel,
    string NaechsteAktion)
{
    /// <summary>
    /// Nummer is padded with the "00" format (9 becomes "09", while 123 stays "123"). Phase, both
    /// status fields, target, decision, rule and next action are copied unchanged.
    /// </summary>
    public FeldtestBetaFolgebelegNachversuchRuecklaufPunktZeile(FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Rueckwirkungsstatus,
            punkt.Ruecklaufstatus,
            punkt.FolgebelegZiel,
            punkt.Entscheidung,
            punkt.Belegregel,
            punkt.NaechsteAktion)
    {
    }
}
