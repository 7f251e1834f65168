/*
 * Copies one core FunkbrueckeBetaFunkspur into a flat, immutable row. As a record it compares by
 * value, so two rows with equal fields are equal.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record FeldtestBetaFunkspurZeile(
    string Nummer,
    string FallName,
    string Status,
    string Pflichtfelder,
    string PaketId,
    string Ack,
    string Route,
    string Gegenstation,
    string Codec,
    string Archivnachweis,
    string Befund,
    string NaechsteAktion)
{
    /// <summary>
    /// Nummer is FallNummer padded with zeros to two digits, so 3 becomes "03". Every other value
    /// passes through unchanged.
    /// </summary>
    public FeldtestBetaFunkspurZeile(Core.Kern.FunkbrueckeBetaFunkspur spur)
        : this(
            spur.FallNummer.ToString("00"),
            spur.FallName,
            spur.Status,
            spur.Pflichtfelder,
            spur.PaketId,
            spur.Ack,
            spur.Route,
            spur.Gegenstation,
            spur.Codec,
            spur.Archivnachweis,
            spur.Befund,
            spur.NaechsteAktion)
    {
    }
}
