namespace Funkbruecke.Core.Kern;

/// <summary>
/// Technische Gegenüberstellung der Modulationen.
///
/// Diese Klasse dient der Beschreibung und als Grundlage für Messungen.
/// </summary>
public sealed record Fb2ModusDefinition(
    Fb2UebertragungsModus Modus,
    string Kurzname,
    string AnzeigeName,
    int BitsProSymbol,
    int SymbolrateBaud,
    int TraegerAnzahl,
    int RobustheitProzent,
    bool IstOfdm)
{
    // Klassisches MFSK nutzt zulässige Einzeltöne mit 180 Hz Frequenzraster.
    // OFDM verwendet dagegen viele gleichzeitige Unterträger.
    private const int MehrFskTonAbstandHz = 180;

    /// <summary>
    /// Rohbitrate vor Schutzbits, Headern, Wiederholungen und Pausen.
    ///
    /// MFSK-Modi verwenden genau einen gerichteten Ton pro Symbolzeit.
    /// OFDM-Modi verwenden alle Unterträger gleichzeitig.
    /// </summary>
    public int RohbitrateBitProSekunde =>
        Math.Max(1, BitsProSymbol)
        * Math.Max(1, SymbolrateBaud)
        * Math.Max(1, TraegerAnzahl);

    /// <summary>
    /// Anzahl aktiver Signalelemente.
    ///
    /// MFSK: zulässige Töne in der Tonwabe. Für BitsProSymbol wird die Wabe
    /// mit max(1, x) und min(12, x) begrenzt, damit keine
    /// unmögliche 2^0-, negative oder 2^32-Tonzahl entsteht.
    /// OFDM: aktive Unterträger.
    /// </summary>
    public int TonOderTraegerAnzahl =>
        IstOfdm
            ? Math.Max(1, TraegerAnzahl)
            : 1 << Math.Clamp(BitsProSymbol, 1, 12);

    /// <summary>
    /// Estimated occupied spectrum: for OFDM, carriers times symbol rate; for MFSK, tone count
    /// times the 180 Hz raster. Example: BitsProSymbol 4 gives 16 tones, so 16 * 180 = 2880 Hz.
    /// </summary>
    public int GeschaetzteBandbreiteHz =>
        IstOfdm
            ? Math.Max(1, TraegerAnzahl) * Math.Max(1, SymbolrateBaud)
            : TonOderTraegerAnzahl * MehrFskTonAbstandHz;
}
