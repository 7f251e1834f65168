/*
 * Immutable record of text fields plus an IstGueltig flag, from which its summary and label
 * properties are derived.
 */
namespace Funkbruecke.App.ViewModels;

public sealed record Fb2RxPruefberichtZeile(
    string ProtokollId,
    string Zeit,
    string Status,
    string Profil,
    string Sequenz,
    string Haupt,
    string Feldserie,
    string Audio,
    string AudioPruefung,
    string Crc,
    string JsonPfad,
    string HtmlPfad,
    bool IstGueltig)
{
    /// <summary>
    /// Profil and Sequenz are joined as "Profil #Sequenz", with middle dots between the four parts.
    /// </summary>
    public string Anzeige => $"{Zeit} · {Status} · {Profil} #{Sequenz} · {Feldserie}";

    public string Gueltigkeit => IstGueltig ? "CRC OK" : "CRC prüfen";

    /// <summary>
    /// Replaces the record's generated member listing, so string conversion yields Anzeige.
    /// </summary>
    public override string ToString() => Anzeige;
}
