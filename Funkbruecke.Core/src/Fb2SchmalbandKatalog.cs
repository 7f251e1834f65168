/*
 * Holds a fixed table of narrowband SSB candidate modes and derives several views from it. These
 * views are a lookup by short name, the SSB-eligible subset in robustness order, three named
 * recommendation tiers, the fastest eligible candidate, and a list ordered by rates. Every view is
 * a computed property, so each access filters and sorts the table again and returns a new
 * collection.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bekannte FB2-Schmalbandkandidaten für den bestehenden SSB-Transceiver, bewusst ohne Decoder.
/// </summary>
public static class Fb2SchmalbandKatalog
{
    /// <summary>Harte Obergrenze für SSB-fähige FB2-Kandidaten.</summary>
    public const int MaximaleSsbBandbreiteHz = 2400;

    /// <summary>Alle katalogisierten Kandidaten in stabiler Entwicklungsreihenfolge.</summary>
    public static IReadOnlyList<Fb2SchmalbandKandidat> Alle => Kandidaten;

    /// <summary>Liefert einen Kandidaten ohne Groß-/Kleinschreibung. Unbekannte Namen liefern SC-PSK.</summary>
    public static Fb2SchmalbandKandidat Hole(string kurzname)
    {
        // Matching ignores case; a null or unknown name returns the first table entry, so the
        // order of Kandidaten decides the fallback.
        return Kandidaten.FirstOrDefault(kandidat =>
                   kandidat.Kurzname.Equals(kurzname, StringComparison.OrdinalIgnoreCase))
               ?? Kandidaten[0];
    }

    /// <summary>Liefert nur SSB-geeignete Kandidaten, robuste bzw. schnelle Stufe aus einer gemeinsamen Reihenfolge.</summary>
    public static IReadOnlyList<Fb2SchmalbandKandidat> SsbGeeigneteKandidaten => Kandidaten
        .Where(kandidat => kandidat.SsbTauglich && kandidat.BandbreiteHz <= MaximaleSsbBandbreiteHz)
        .OrderByDescending(kandidat => kandidat.RobustheitProzent)
        .ThenBy(kandidat => kandidat.BandbreiteHz)
        .ToArray();

    /// <summary>Drei stabile UI-/Messstufen. Eine spätere schnellere Stufe ersetzt nur deren Kandidat.</summary>
    public static IReadOnlyList<Fb2SchmalbandEmpfehlung> EmpfohleneSsbStufen =>
    [
        new Fb2SchmalbandEmpfehlung("Robust", Hole("ARDOP-A"),
            "Für schwierige SSB-Kanäle mit kurzen ARQ-Blöcken und sicherer Rückschaltung."),
        new Fb2SchmalbandEmpfehlung("Normal", Hole("SC-PSK"),
            "Hauptkandidat für gute SSB-Strecken mit Equalizer, Interleaver und FEC."),
        new Fb2SchmalbandEmpfehlung("Schnell", Hole("SC-QAM"),
            "Schnelle Stufe für sehr saubere, lineare SSB-Kanäle mit automatischem Fallback.")
    ];

    /// <summary>Bester technischer Kandidat für einen späteren schnellen Modus.</summary>
    public static Fb2SchmalbandKandidat SchnellsterSsbKandidat =>
        SsbGeeigneteKandidaten.OrderByDescending(kandidat => kandidat.SchnelleNutzrateBitProSekunde).First();

    /// <summary>Ungewichtete Übersicht für Testläufe; keine feste UI-Reihenfolge.</summary>
    public static IReadOnlyList<Fb2SchmalbandKandidat> EmpfohleneSsbLeiter => SsbGeeigneteKandidaten
        .OrderBy(kandidat => kandidat.RobusteNutzrateBitProSekunde)
        .ThenBy(kandidat => kandidat.SchnelleNutzrateBitProSekunde)
        .ToArray();

    /// <summary>
    /// Table order matters: index 0 is the fallback for Hole, and the table order settles any ties
    /// left by the stable sorts above.
    /// </summary>
    private static readonly Fb2SchmalbandKandidat[] Kandidaten =
    [
        new("SC-PSK", "Single-Carrier PSK adaptiv", 2200, 600, 3200, 88, true, true,
            "Robuster Hauptkandidat für SSB mit Equalizer, Interleaver, FEC und ARQ."),
        new("SC-QAM", "Single-Carrier QAM adaptiv", 2400, 1200, 6000, 76, true, true,
            "Schneller Kandidat für sehr gute SSB-Kanäle, braucht saubere Linearität und gute Pegelführung."),
        new("COFDM-S", "Schmalband-COFDM", 2200, 800, 4200, 84, true, true,
            "Mehrträgerkandidat für Fading und Mehrwege, muss PAPR und SSB-Aussteuerung streng begrenzen."),
        new("ARDOP-A", "ARDOP-ähnlicher Paketmodus", 2000, 200, 2400, 90, true, true,
            "Offenes Vorbild für adaptive Bandbreiten, kurze ARQ-Blöcke und robuste Notfunkstrecken."),
        new("MT63-D", "MT63-/DQPSK-artiger Robustmodus", 2000, 100, 1000, 94, true, false,
            "Langsamer, sehr robuster Fallback für schwierige Kanäle, Baken und kleine Notfunktexte."),
        new("PACTOR-B", "PACTOR-artiger Benchmark", 2400, 1000, 5200, 86, true, true,
            "Nur als technischer Vergleich für adaptive ARQ-Modems, nicht als direkt zu kopierende Implementierung.")
    ];
}
