/*
 * Builds a display row for a field-run capture point from its core object, keeping phase, status,
 * result choice, and note and evidence templates as they are.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFolgebelegFeldlaufErfassungspunktZeile(
    string Nummer,
    string Phase,
    string Erfassungsstatus,
    string ErgebnisAuswahl,
    string NotizVorlage,
    string NachweisVorlage,
    string Auswirkung,
    string NaechsteAktion)
{
    /// <summary>
    /// Only the number is reformatted: "00" pads single digits to two, so 5 becomes 05, and larger
    /// numbers keep all their digits.
    /// </summary>
    public FeldtestBetaFolgebelegFeldlaufErfassungspunktZeile(
        FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
        : this(
            punkt.Nummer.ToString("00"),
            punkt.Phase,
            punkt.Erfassungsstatus,
            punkt.ErgebnisAuswahl,
            punkt.NotizVorlage,
            punkt.NachweisVorlage,
            punkt.Auswirkung,
            punkt.NaechsteAktion)
    {
    }
}
