/*
 * Turns one mesh status payload into a flat list of directed MeshLink entries for map display, and
 * defines the record that carries a finished map view. Links come from three lists in the payload,
 * each capped in count, with callsigns normalised and values clamped into fixed ranges. Neighbour
 * and reachability links start at the reporting station; topology links carry their own endpoints.
 */
namespace Funkbruecke.Core.Kern;

public sealed record MeshKartenDaten(
    IReadOnlyList<MeshKartenStation> Stationen,
    IReadOnlyList<MeshKartenVerbindung> Verbindungen,
    IReadOnlyList<string> BesteRoute,
    string ZielRufzeichen,
    string Status);

/// <summary>Übernimmt nur aktuelle Nachbarschafts-, Erreichbarkeits- und Topologiemeldungen aus einer Statusmeldung.</summary>
public static class MeshStatusKartenKopplung
{
    public static IReadOnlyList<MeshLink> ErzeugeLinks(MeshStatusNutzlast status, DateTimeOffset gemeldetAm)
    {
        ArgumentNullException.ThrowIfNull(status);
        var quelle = StationsProfilPruefung.NormalisiereRufzeichen(status.Rufzeichen);
        if (string.IsNullOrWhiteSpace(quelle)) return Array.Empty<MeshLink>();
        var links = new List<MeshLink>();
        // Validity window of the whole status, from 1 second to one day; a neighbour or topology
        // entry older than it is skipped, e.g. validity 300 with age 400.
        var statusAlter = Math.Clamp(status.GueltigSekunden, 1, 86400);
        foreach (var n in (status.Nachbarn ?? Array.Empty<MeshStatusNachbar>()).Take(8))
        {
            var alter = Math.Clamp(n.AlterSekunden, 0, 86400);
            if (alter > statusAlter) continue;
            var ziel = StationsProfilPruefung.NormalisiereRufzeichen(n.Rufzeichen);
            // Self-loops are dropped, comparing callsigns case-insensitively.
            if (string.IsNullOrWhiteSpace(ziel) || ziel.Equals(quelle, StringComparison.OrdinalIgnoreCase)) continue;
            // The timestamp is backdated by the entry's age, so age 30 gives gemeldetAm minus 30
            // seconds; a blank mode becomes "2-FSK".
            links.Add(new MeshLink(quelle, ziel, Math.Clamp(n.QualitaetProzent, 0, 100), Math.Clamp(n.LatenzMs, 1, 30000), Math.Clamp(n.VerlustProzent, 0, 100), Math.Clamp(n.VertrauenProzent, 0, 100), gemeldetAm - TimeSpan.FromSeconds(alter), true, string.IsNullOrWhiteSpace(n.Modus) ? "2-FSK" : n.Modus.Trim()));
        }
        foreach (var e in (status.Erreichbarkeiten ?? Array.Empty<MeshStatusErreichbarkeitKurz>()).Take(8))
        {
            var ziel = StationsProfilPruefung.NormalisiereRufzeichen(e.ZielRufzeichen);
            if (string.IsNullOrWhiteSpace(ziel) || ziel.Equals(quelle, StringComparison.OrdinalIgnoreCase)) continue;
            // Reachability has no age and uses the report time; certainty fills quality and trust,
            // and loss is 100 minus certainty, capped at 70, so certainty 20 gives loss 70 and 120
            // gives 0.
            links.Add(new MeshLink(quelle, ziel,
                Math.Clamp(e.SicherheitProzent, 0, 100), Math.Clamp(e.LatenzMs, 1, 60000),
                Math.Clamp(100 - e.SicherheitProzent, 0, 70), Math.Clamp(e.SicherheitProzent, 0, 100),
                gemeldetAm, true, "Mesh-Route"));
        }
        foreach (var t in (status.TopologieLinks ?? Array.Empty<MeshStatusTopologieLink>()).Take(12))
        {
            var alter = Math.Clamp(t.AlterSekunden, 0, 86400);
            if (alter > statusAlter) continue;
            var von = StationsProfilPruefung.NormalisiereRufzeichen(t.VonRufzeichen);
            var nach = StationsProfilPruefung.NormalisiereRufzeichen(t.NachRufzeichen);
            if (string.IsNullOrWhiteSpace(von) || string.IsNullOrWhiteSpace(nach) || von.Equals(nach, StringComparison.OrdinalIgnoreCase)) continue;
            links.Add(new MeshLink(von, nach, Math.Clamp(t.QualitaetProzent, 0, 100), Math.Clamp(t.LatenzMs, 1, 30000), Math.Clamp(t.VerlustProzent, 0, 100), Math.Clamp(t.VertrauenProzent, 0, 100), gemeldetAm - TimeSpan.FromSeconds(alter), true, string.IsNullOrWhiteSpace(t.Modus) ? "2-FSK" : t.Modus.Trim()));
        }
        // Order is neighbours, reachability, topology; nothing is deduplicated, so a pair can
        // appear more than once.
        return links;
    }
}
