/*
 * Checks that mesh-capable field records exist for both the outbound and the return leg between
 * FB2 stations. Bewerte keeps only the records that Fb2FeldnachweisPruefung.Bewerte marks
 * IstMeshTauglich. FindeNachweis then looks up one record per leg, and the chain counts as
 * complete only when both legs are found. Otherwise each missing leg is named as "from -> to", and
 * any record that was found is still returned.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MeshFeldnachweisPaarPruefung
{
    public static Fb2MeshFeldnachweisPaarBewertung Bewerte(
        Fb2MeshFeldnachweisPaarLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Nachweise);

        // The filter runs once, before both lookups, and is materialised with ToArray. A record
        // that fails the mesh check can therefore satisfy neither leg, and Bewerte runs only once
        // per record.
        var nachweise = lage.Nachweise
            .Where(nachweis => Fb2FeldnachweisPruefung.Bewerte(nachweis).IstMeshTauglich)
            .ToArray();
        var hinweg = FindeNachweis(
            nachweise,
            lage.HinwegVonStation,
            lage.HinwegNachStation);
        var rueckweg = FindeNachweis(
            nachweise,
            lage.RueckwegVonStation,
            lage.RueckwegNachStation);

        if (hinweg is not null && rueckweg is not null)
        {
            return new Fb2MeshFeldnachweisPaarBewertung(
                FreigabeketteVollstaendig: true,
                HinwegNachweisVorhanden: true,
                RueckwegNachweisVorhanden: true,
                HinwegNachweis: hinweg,
                RueckwegNachweis: rueckweg,
                Status: "FB2-Mesh-Feldnachweise für Hin- und Rückweg vollständig.",
                Detail: $"{lage.HinwegVonStation} -> {lage.HinwegNachStation} und "
                    + $"{lage.RueckwegVonStation} -> {lage.RueckwegNachStation} sind belegt.",
                NaechsteAktion: "Automatische Mesh-Weiterleitung darf die übrige Freigabekette prüfen.");
        }

        // Missing legs are listed outbound first, then return, and joined with ", " in the detail
        // text.
        var fehlWege = new List<string>();
        if (hinweg is null)
        {
            fehlWege.Add($"{lage.HinwegVonStation} -> {lage.HinwegNachStation}");
        }

        if (rueckweg is null)
        {
            fehlWege.Add($"{lage.RueckwegVonStation} -> {lage.RueckwegNachStation}");
        }

        return new Fb2MeshFeldnachweisPaarBewertung(
            FreigabeketteVollstaendig: false,
            HinwegNachweisVorhanden: hinweg is not null,
            RueckwegNachweisVorhanden: rueckweg is not null,
            HinwegNachweis: hinweg,
            RueckwegNachweis: rueckweg,
            Status: "FB2-Mesh-Feldnachweise unvollständig.",
            Detail: "Es fehlt ein mesh-tauglicher Feldnachweis für "
                + string.Join(", ", fehlWege) + ".",
            NaechsteAktion: "Erst echte FB2-QSO-Nachweise für beide Richtungen erfassen.");
    }

    /// <summary>
    /// Returns the first record, in input order, whose stations match the leg in either direction.
    /// A record with stations B/A satisfies the leg A -&gt; B, so one record can cover both legs
    /// when the return leg is the reverse pair.
    /// </summary>
    private static Fb2Feldnachweis? FindeNachweis(
        IEnumerable<Fb2Feldnachweis> nachweise,
        string eigeneStation,
        string gegenstation)
    {
        // Leg ends and record stations are normalised the same way. A blank station becomes
        // UNBEKANNT on both sides, so it matches a record whose station is also blank.
        var eigene = Normalisiere(eigeneStation);
        var gegen = Normalisiere(gegenstation);

        return nachweise.FirstOrDefault(nachweis =>
        {
            var eigenAnkieferung = Normalisiere(nachweis.EigeneStation);
            var gegenAnkieferung = Normalisiere(nachweis.Gegenstation);

            return (eigenAnkieferung.Equals(eigene, StringComparison.OrdinalIgnoreCase)
                    && gegenAnkieferung.Equals(gegen, StringComparison.OrdinalIgnoreCase))
                || (eigenAnkieferung.Equals(gegen, StringComparison.OrdinalIgnoreCase)
                    && gegenAnkieferung.Equals(eigene, StringComparison.OrdinalIgnoreCase));
        });
    }

    private static string Normalisiere(string rufzeichen)
    {
        var normalisiert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }
}
