/*
 * Immutable record of twenty-one preformatted strings for one row, with a short label built from
 * three of them that also serves as its text form.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxWavRxFeldserienBilanzZeile(
    string Feldserie,
    string Quelle,
    string Felddaten,
    string FelddatenWarnung,
    string BetroffenePruefberichte,
    string BetroffeneEntscheidungen,
    string FelddatenUrsachen,
    string BetroffenePruefberichteVollstaendig,
    string BetroffeneEntscheidungenVollstaendig,
    string FelddatenUrsachenVollstaendig,
    string ErstesBetroffenesProtokoll,
    string Gesamt,
    string Stabil,
    string Brauchbar,
    string Kritisch,
    string Offen,
    string Gesperrt,
    string Stabilitaet,
    string Status,
    string Empfehlung,
    string Crc)
{
    /// <summary>
    /// Joins three values with a middle dot, e.g. "A", "B", "C" gives "A · B · C"; a null value
    /// leaves its slot empty.
    /// </summary>
    public string Anzeige => $"{Feldserie} · {Quelle} · {FelddatenWarnung}";

    /// <summary>
    /// Replaces the record's generated listing of all fields, so anything calling ToString shows
    /// only this short label.
    /// </summary>
    public override string ToString() => Anzeige;
}
