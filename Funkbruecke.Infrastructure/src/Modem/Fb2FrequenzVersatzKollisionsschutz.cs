/*
 * Chooses the audio frequency offset a transmitter may add for each transmission mode.
 * ErmittleRegel is the one place that fixes the candidate list: five offsets for 4-FSK and 8-FSK,
 * and none for every other mode. From that list it derives the bounds, spacing and status text.
 * The random TX pick and the receive candidate list both read that same list, so sender and
 * receiver work from identical offsets.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

public static class Fb2FrequenzVersatzKollisionsschutz
{
    public static double WaehleZufaelligenVersatzHz(Fb2UebertragungsModus modus)
    {
        var kandidaten = ErmittleRegel(modus).KandidatenHz;
        // With no candidates the offset is 0 Hz. Otherwise Next returns an index from 0 to
        // Count-1, so each candidate is equally likely; for example, 4-FSK yields one of -80, -40,
        // 0, 40 or 80.
        return kandidaten.Count == 0 ? 0 : kandidaten[Random.Shared.Next(kandidaten.Count)];
    }

    public static IReadOnlyList<double> ErmittleEmpfangsKandidaten(Fb2UebertragungsModus modus)
        => ErmittleRegel(modus).KandidatenHz;

    public static Fb2FrequenzVersatzRegel ErmittleRegel(Fb2UebertragungsModus modus)
    {
        IReadOnlyList<double> kandidaten = modus switch
        {
            Fb2UebertragungsModus.VierFsk => new[] { -80.0, -40, 0, 40, 80 },
            Fb2UebertragungsModus.AchtFsk => new[] { -40.0, -20, 0, 20, 40 },
            _ => Array.Empty<double>()
        };

        var status = kandidaten.Count == 0 ? "kein TX-Versatz" : "TX-Versatz erlaubt";
        var hinweis = modus switch
        {
            Fb2UebertragungsModus.VierFsk => "Schmaler FSK-Modus: Zufallsversatz ist zulässig, aber nicht als garantierter Mehrfachzugriff zu werten.",
            Fb2UebertragungsModus.AchtFsk => "8-FSK nutzt nur kleine Versätze, damit das SSB-Audiospektrum nicht unnötig belegt wird.",
            _ => "Breite MFSK-/OFDM-Modi erhalten keinen Zufallsversatz, weil sie das verfügbare Audiospektrum selbst benötigen."
        };

        var minimum = kandidaten.Count == 0 ? 0 : kandidaten.Min();
        var maximum = kandidaten.Count == 0 ? 0 : kandidaten.Max();
        // Spacing is the smallest absolute gap between neighbours in list order, e.g. 40 Hz for
        // 4-FSK and 20 Hz for 8-FSK. With fewer than two entries it is 0.
        var schrittweite = kandidaten.Count <= 1
            ? 0
            : kandidaten.Zip(kandidaten.Skip(1), (links, rechts) => Math.Abs(rechts - links)).Min();

        return new Fb2FrequenzVersatzRegel(
            modus,
            kandidaten,
            kandidaten.Count > 0,
            minimum,
            maximum,
            schrittweite,
            status,
            hinweis);
    }
}

public sealed record Fb2FrequenzVersatzRegel(
    Fb2UebertragungsModus Modus,
    IReadOnlyList<double> KandidatenHz,
    bool DarfZufaelligenTxVersatzNutzen,
    double MinimalerVersatzHz,
    double MaximalerVersatzHz,
    double SchrittweiteHz,
    string Status,
    string Hinweis);
