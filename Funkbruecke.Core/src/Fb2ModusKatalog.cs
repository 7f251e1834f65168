namespace Funkbruecke.Core.Kern;

/// <summary>
/// Zentraler Katalog der bekannten Fb2-Übertragungsmodi.
/// </summary>
public static class Fb2ModusKatalog
{
    /// <summary>
    /// Array order matters: Hole falls back to the first entry for an unknown mode, so the first
    /// entry must stay the intended fallback. A stable sort in NaechstRobuster keeps this order
    /// among equal bitrates.
    /// </summary>
    private static readonly Fb2ModusDefinition[] Definitionen =
    [
        new(Fb2UebertragungsModus.ZweiFskRobust, "2F", "2-FSK robust", 1, 100, 1, 98, false),
        new(Fb2UebertragungsModus.VierFsk, "4F", "4-FSK", 2, 100, 1, 92, false),
        new(Fb2UebertragungsModus.AchtFsk, "8F", "8-FSK", 3, 200, 1, 84, false),
        new(Fb2UebertragungsModus.SechzehnMfsk, "16M", "16-MFSK", 4, 250, 1, 76, false),
        new(Fb2UebertragungsModus.ZweiunddreissigMfsk, "32M", "32-MFSK", 5, 300, 1, 68, false),
        new(Fb2UebertragungsModus.VierundsechzigMfsk, "64M", "64-MFSK", 6, 300, 1, 60, false),
        new(Fb2UebertragungsModus.OfdmRobust, "OFR", "OFDM robust", 2, 45, 48, 72, true),
        new(Fb2UebertragungsModus.OfdmNormal, "OFN", "OFDM normal", 4, 45, 64, 62, true),
        new(Fb2UebertragungsModus.OfdmSchnell, "OFS", "OFDM schnell", 6, 60, 72, 50, true)
    ];

    /// <summary>Alle bekannten Modusdefinitionen.</summary>
    public static IReadOnlyList<Fb2ModusDefinition> Alle => Definitionen;

    /// <summary>Holt die Definition eines Übertragungsmodus.</summary>
    /// <param name="modus">Gesuchter Modus.</param>
    /// <returns>Modusdefinition oder die langsamste bekannte Definition als sicherer Fallback.</returns>
    public static Fb2ModusDefinition Hole(Fb2UebertragungsModus modus)
    {
        // An unknown enum value does not throw. It resolves to the first array entry, so callers
        // always get a definition.
        return Definitionen.FirstOrDefault(definition => definition.Modus == modus)
               ?? Definitionen[0];
    }

    /// <summary>
    /// Berechnet den niedrigsten gemeinsamen Modus aus zwei Paartempi.
    /// </summary>
    /// <param name="links">Geschätztes Tempo des einen Paares.</param>
    /// <param name="rechts">Geschätztes Tempo des anderen Paares.</param>
    /// <returns>Niedrigerer Übertragungsmodus.</returns>
    public static Fb2UebertragungsModus SchnellsterGemeinsamerModus(
        Fb2UebertragungsModus links,
        Fb2UebertragungsModus rechts)
    {
        // Equal bitrates return links, so the result is deterministic for ties.
        return Hole(links).RohbitrateBitProSekunde <= Hole(rechts).RohbitrateBitProSekunde
            ? links
            : rechts;
    }

    /// <summary>
    /// Liefert den nächst robusteren Modus für Retransfer-Fallback.
    /// </summary>
    /// <param name="modus">Aktueller Modus.</param>
    /// <param name="stufen">Anzahl Stufen nach unten.</param>
    /// <returns>Langsamerer Modus oder robustester Fallback.</returns>
    public static Fb2UebertragungsModus NaechstRobuster(
        Fb2UebertragungsModus modus,
        int stufen = 1)
    {
        // The fallback ladder is built by bitrate, not by array order. OrderBy is stable, so modes
        // with equal bitrate keep their array order.
        Fb2ModusDefinition[] nachTempo = Definitionen
            .OrderBy(definition => definition.RohbitrateBitProSekunde)
            .ToArray();

        int index = Array.FindIndex(
            nachTempo,
            definition => definition.Modus == modus);

        // The mode has no definition in the array.
        if (index < 0)
        {
            // This is a fixed answer and does not depend on the sort above.
            return Fb2UebertragungsModus.ZweiFskRobust;
        }

        // Zero or negative stufen still step down one level, and the result is clamped at the
        // slowest entry. Example: index 3 with stufen 0 gives index 2; index 3 with stufen 10
        // gives index 0.
        return nachTempo[Math.Max(0, index - Math.Max(1, stufen))].Modus;
    }

    /// <summary>
    /// Prüft, ob ein Modus schneller als ein anderer ist.
    /// </summary>
    /// <param name="links">Zu prüfender Modus.</param>
    /// <param name="rechts">Vergleichsmodus.</param>
    /// <returns>True wenn links schneller ist.</returns>
    public static bool IstSchnellerAls(
        Fb2UebertragungsModus links,
        Fb2UebertragungsModus rechts)
    {
        // The comparison is strict, so equal bitrates give false in both directions.
        return Hole(links).RohbitrateBitProSekunde >
               Hole(rechts).RohbitrateBitProSekunde;
    }
}
