/*
 * Builds the display text for a preset frequency row. It falls back to "Profil offen" or "Modus
 * offen" when no FB2 profile or start mode is set, and labels any entry whose name or hint
 * contains "USB" as a USB suggestion.
 */
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Cat;

namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Anzeige-Zeile für eine vorbelegte Frequenz.
/// Beide Werte bleiben bis zur konkreten Antenne nur Vorschlag.
/// </summary>
public sealed record FrequenzVorlageZeile(
    string Name,
    string Band,
    long FrequenzHz,
    string Hinweis,
    Fb2Betriebsprofil? Fb2Betriebsprofil = null,
    Fb2UebertragungsModus? Fb2StartModus = null)
{
    public string ProfilAnzeige => Fb2Betriebsprofil is { } profil
        ? Fb2BetriebsprofilKatalog.Hole(profil).AnzeigeName
        : "Profil offen";

    public string StartModusAnzeige => Fb2StartModus is { } modus
        ? Fb2ModusKatalog.Hole(modus).AnzeigeName
        : "Modus offen";

    /// <summary>
    /// The match ignores case and finds "USB" anywhere in the text, so a hint such as "usb-Anruf"
    /// also counts.
    /// </summary>
    public bool IstUsbVorschlag =>
        Name.Contains("USB", StringComparison.OrdinalIgnoreCase) ||
        Hinweis.Contains("USB", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// USB entries replace Name with a fixed label, and every other part stays the same.
    /// </summary>
    public string Anzeige => IstUsbVorschlag
        ? $"{Band} · USB-Vorschlag · {CatFrequenzFormatierer.FormatiereHz(FrequenzHz)} · {StartModusAnzeige}"
        : $"{Band} · {Name} · {CatFrequenzFormatierer.FormatiereHz(FrequenzHz)} · {StartModusAnzeige}";

    /// <summary>
    /// Anything that renders the record through ToString shows the same text as Anzeige.
    /// </summary>
    public override string ToString() => Anzeige;
}
