/*
 * Decides whether a timed-out FB2 mesh packet may switch from the primary next hop to the
 * alternate hop in its route plan. Bewerte runs its gates in a fixed order: timeout due, operator
 * approval, minimum failed attempts, alternate present, alternate independent of the failed hop.
 * It returns at the first gate that blocks. Only the final path sets SollErsatzNutzen. The chosen
 * hop is the primary while waiting or below the failure threshold, and null when the other gates
 * block.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MeshErsatzroutePruefung
{
    public static Fb2MeshErsatzrouteBewertung Bewerte(
        Fb2MeshErsatzrouteLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        // A null plan throws even when the timeout is not yet due, because this check runs before
        // every gate.
        ArgumentNullException.ThrowIfNull(lage.Plan);

        // Before the deadline the primary hop stays, whatever the approval or failure count, so
        // callers never switch early.
        if (!lage.TimeoutFaellig)
        {
            return new Fb2MeshErsatzrouteBewertung(
                SollErsatzNutzen: false,
                GewaehlterHop: lage.Plan.Primaer,
                Status: "FB2-Mesh-Ersatzroute: Timeout noch nicht fällig.",
                Detail: "Der primäre Hop darf nicht vorzeitig gewechselt werden.",
                NaechsteAktion: "Weiter auf ACK oder Fehlerantwort warten.");
        }

        // Without approval no hop is returned at all (GewaehlterHop null), not even the primary.
        if (!lage.BedienfreigabeAktiv)
        {
            return new Fb2MeshErsatzrouteBewertung(
                SollErsatzNutzen: false,
                GewaehlterHop: null,
                Status: "FB2-Mesh-Ersatzroute: Bedienfreigabe fehlt.",
                Detail: "Automatischer Routenwechsel ist ohne ausdrückliche Freigabe gesperrt.",
                NaechsteAktion: "Bedienfreigabe prüfen oder Auftrag manuell zurückstellen.");
        }

        // Negative failure counts become 0 and the threshold is at least 1, so a switch needs at
        // least one recorded failure. For example, MindestFehlversuche 0 and Fehlversuche 0 gives
        // 0 < 1, and the primary hop stays.
        var fehlversuche = Math.Max(0, lage.Fehlversuche);
        var mindestFehlversuche = Math.Max(1, lage.MindestFehlversuche);
        if (fehlversuche < mindestFehlversuche)
        {
            return new Fb2MeshErsatzrouteBewertung(
                SollErsatzNutzen: false,
                GewaehlterHop: lage.Plan.Primaer,
                Status: "FB2-Mesh-Ersatzroute: primäre Route bleibt aktiv.",
                Detail: $"{fehlversuche}/{mindestFehlversuche} Fehlversuch(e) erreicht.",
                NaechsteAktion: "Primäre Route erneut senden und danach Timeout neu bewerten.");
        }

        if (lage.Plan.Ersatz is null)
        {
            return new Fb2MeshErsatzrouteBewertung(
                SollErsatzNutzen: false,
                GewaehlterHop: null,
                Status: "FB2-Mesh-Ersatzroute: keine Ersatzroute vorhanden.",
                Detail: "Der Routenplan enthält keinen unabhängigen nächsten Hop.",
                NaechsteAktion: "Mesh-Erreichbarkeiten aktualisieren oder Fehlerstatus zurückmelden.");
        }

        // Both hops are compared after Normalisiere, so case and surrounding spaces are ignored. A
        // blank alternate hop and a blank failed hop both become UNBEKANNT and therefore count as
        // the same hop, which blocks the switch.
        if (Normalisiere(lage.Plan.Ersatz.NaechsterHop)
            .Equals(
                Normalisiere(lage.FehlgeschlagenerNaechsterHop),
                StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2MeshErsatzrouteBewertung(
                SollErsatzNutzen: false,
                GewaehlterHop: null,
                Status: "FB2-Mesh-Ersatzroute: Ersatz nutzt denselben Hop.",
                Detail: "Der verfügbare Ersatzweg ist nicht unabhängig vom fehlgeschlagenen Hop.",
                NaechsteAktion: "Nicht umschalten; Fehlerstatus zurückmelden oder neue Nachbarbaken abwarten.");
        }

        // The status text shows the alternate hop exactly as stored, not in its normalised form.
        return new Fb2MeshErsatzrouteBewertung(
            SollErsatzNutzen: true,
            GewaehlterHop: lage.Plan.Ersatz,
            Status: "FB2-Mesh-Ersatzroute bereit: "
                + $"{lage.Plan.Ersatz.NaechsterHop}.",
            Detail: $"Nach {fehlversuche} Fehlversuch(en) wird der unabhängige Ersatzweg mit "
                + $"{lage.Plan.Ersatz.ModusName} genutzt.",
            NaechsteAktion: "Neuen FB2-Mesh-Auftrag über Ersatzroute einreihen und ACK neu überwachen.");
    }

    /// <summary>
    /// Trims and upper-cases with the invariant culture; null, empty or whitespace-only input
    /// yields UNBEKANNT. For example, " nord " becomes "NORD".
    /// </summary>
    private static string Normalisiere(string rufzeichen)
    {
        var normalisiert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }
}
