/*
 * Judges whether a transmission mode suits a link with a given reliability and packet loss, and
 * picks modes from that judgement. Bewerte compares the link figures with per-mode tables of
 * minimum reliability and maximum loss, and derives net throughput from the airtime estimate.
 * WaehleSchnellstenSauberenModus takes the fastest clean candidate by raw bitrate.
 * WaehleNaechstenAdaptivenModus uses that target to move the current mode at most one step up or
 * down a list sorted by rate.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet Übertragungsmodi nach tatsächlich nutzbarem Durchsatz statt nur nach Rohbitrate.
/// </summary>
public static class Fb2ModusLeistungsbewertung
{
    /// <summary>
    /// A mode is clean only if the clamped reliability reaches its required value and the clamped
    /// loss stays within its maximum. For example, ZweiFskRobust needs 55 % and allows 30 %, so 60
    /// % with 25 % loss is clean while 50 % is not. Throughput is estimated payload bytes divided
    /// by estimated seconds, or 0 when the estimate has no positive duration.
    /// </summary>
    public static Fb2ModusLeistungswert Bewerte(
        Fb2UebertragungsModus modus,
        int nutzdatenBytes,
        int zuverlaessigkeitProzent,
        int paketverlustProzent)
    {
        var definition = Fb2ModusKatalog.Hole(modus);
        var schaetzung = Fb2AirtimeSchaetzer.SchaetzeNutzdaten(
            nutzdatenBytes,
            modus,
            24,
            96);
        var erforderlich = ErmittleErforderlicheZuverlaessigkeit(definition);
        var maxVerlust = ErmittleMaximalenPaketverlust(definition);
        var zuverlaessigkeit = Math.Clamp(zuverlaessigkeitProzent, 0, 100);
        var verlust = Math.Clamp(paketverlustProzent, 0, 100);
        var sauber = zuverlaessigkeit >= erforderlich && verlust <= maxVerlust;
        var datendurchsatz = schaetzung.Sekunden <= 0
            ? 0
            : schaetzung.NutzdatenBytes / schaetzung.Sekunden;
        var grund = sauber
            ? $"{definition.AnzeigeName}: sauber genug, {datendurchsatz:0.0} Byte/s Nutzdurchsatz bei {schaetzung.Sekunden:0.00} s Airtime."
            : $"{definition.AnzeigeName}: Rückfall nötig, Link {zuverlaessigkeit} %/{verlust} % Verlust unterschreitet {erforderlich} % oder überschreitet {maxVerlust} %.";
        return new Fb2ModusLeistungswert(
            modus,
            definition.AnzeigeName,
            definition.GeschaetzteBandbreiteHz,
            definition.RohbitrateBitProSekunde,
            schaetzung.NutzdatenBytes,
            schaetzung.Sekunden,
            datendurchsatz,
            erforderlich,
            maxVerlust,
            sauber,
            grund);
    }

    /// <summary>
    /// Candidates are tried from the highest raw bitrate down, and the first clean one wins. If
    /// none is clean, the lowest-bitrate candidate is returned, and ZweiFskRobust is returned for
    /// an empty sequence.
    /// </summary>
    public static Fb2UebertragungsModus WaehleSchnellstenSauberenModus(
        IEnumerable<Fb2UebertragungsModus> kandidaten,
        int nutzdatenBytes,
        int zuverlaessigkeitProzent,
        int paketverlustProzent)
    {
        var bewertungen = kandidaten
            .Distinct()
            .Select(modus => Bewerte(modus, nutzdatenBytes, zuverlaessigkeitProzent, paketverlustProzent))
            .OrderByDescending(wert => wert.RohbitrateBitProSekunde)
            .ToArray();
        return bewertungen.FirstOrDefault(wert => wert.IstSauberGenug)?.Modus
            ?? bewertungen.OrderBy(wert => wert.RohbitrateBitProSekunde)
                .Select(wert => wert.Modus)
                .FirstOrDefault(Fb2UebertragungsModus.ZweiFskRobust);
    }

    /// <summary>
    /// Moves at most one position per call in the candidate list sorted by ascending raw bitrate,
    /// so changes stay gradual even when the target is further away. A current mode that is not in
    /// the list jumps straight to the target.
    /// </summary>
    public static Fb2UebertragungsModus WaehleNaechstenAdaptivenModus(
        IEnumerable<Fb2UebertragungsModus> kandidaten,
        Fb2UebertragungsModus aktuellerModus,
        int nutzdatenBytes,
        int zuverlaessigkeitProzent,
        int paketverlustProzent)
    {
        var kandidatenListe = kandidaten
            .Distinct()
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
        if (kandidatenListe.Length == 0)
        {
            return Fb2UebertragungsModus.ZweiFskRobust;
        }

        var zielModus = WaehleSchnellstenSauberenModus(
            kandidatenListe,
            nutzdatenBytes,
            zuverlaessigkeitProzent,
            paketverlustProzent);
        var zielIndex = Array.FindIndex(kandidatenListe, modus => modus == zielModus);
        var aktuellerIndex = Array.FindIndex(kandidatenListe, modus => modus == aktuellerModus);
        if (aktuellerIndex < 0)
        {
            return zielModus;
        }

        var aktuell = Bewerte(
            kandidatenListe[aktuellerIndex],
            nutzdatenBytes,
            zuverlaessigkeitProzent,
            paketverlustProzent);
        // An unclean current mode steps down one position regardless of the target, unless it is
        // already the slowest.
        if (!aktuell.IstSauberGenug && aktuellerIndex > 0)
        {
            return kandidatenListe[aktuellerIndex - 1];
        }

        // Stepping up needs a margin over the next mode's thresholds, checked against the
        // unclamped inputs. For example, for SechzehnMfsk (82 %, 7 %) the link must show at least
        // 86 % reliability and at most 5 % loss; otherwise the current mode stays. The next index
        // always exists because the target lies above the current position.
        if (zielIndex > aktuellerIndex && aktuell.IstSauberGenug)
        {
            var naechster = kandidatenListe[aktuellerIndex + 1];
            var naechsterBewertung = Bewerte(
                naechster,
                nutzdatenBytes,
                zuverlaessigkeitProzent,
                paketverlustProzent);
            var stabilMitMarge = zuverlaessigkeitProzent >= Math.Min(100, naechsterBewertung.ErforderlicheZuverlaessigkeitProzent + 4)
                && paketverlustProzent <= Math.Max(0, naechsterBewertung.MaximalerPaketverlustProzent - 2);
            return stabilMitMarge ? naechster : kandidatenListe[aktuellerIndex];
        }

        // A slower target with a clean current mode still steps down only one position.
        if (zielIndex < aktuellerIndex)
        {
            return kandidatenListe[aktuellerIndex - 1];
        }

        return kandidatenListe[aktuellerIndex];
    }

    /// <summary>
    /// Minimum reliability per mode in percent; any mode not listed needs 90.
    /// </summary>
    private static int ErmittleErforderlicheZuverlaessigkeit(Fb2ModusDefinition definition)
        => definition.Modus switch
        {
            Fb2UebertragungsModus.ZweiFskRobust => 55,
            Fb2UebertragungsModus.VierFsk => 65,
            Fb2UebertragungsModus.AchtFsk => 74,
            Fb2UebertragungsModus.SechzehnMfsk => 82,
            Fb2UebertragungsModus.ZweiunddreissigMfsk => 88,
            Fb2UebertragungsModus.VierundsechzigMfsk => 94,
            Fb2UebertragungsModus.OfdmRobust => 86,
            Fb2UebertragungsModus.OfdmNormal => 94,
            Fb2UebertragungsModus.OfdmSchnell => 98,
            _ => 90
        };

    /// <summary>
    /// Maximum packet loss per mode in percent; any mode not listed allows 5.
    /// </summary>
    private static int ErmittleMaximalenPaketverlust(Fb2ModusDefinition definition)
        => definition.Modus switch
        {
            Fb2UebertragungsModus.ZweiFskRobust => 30,
            Fb2UebertragungsModus.VierFsk => 20,
            Fb2UebertragungsModus.AchtFsk => 12,
            Fb2UebertragungsModus.SechzehnMfsk => 7,
            Fb2UebertragungsModus.ZweiunddreissigMfsk => 4,
            Fb2UebertragungsModus.VierundsechzigMfsk => 2,
            Fb2UebertragungsModus.OfdmRobust => 5,
            Fb2UebertragungsModus.OfdmNormal => 3,
            Fb2UebertragungsModus.OfdmSchnell => 1,
            _ => 5
        };
}
