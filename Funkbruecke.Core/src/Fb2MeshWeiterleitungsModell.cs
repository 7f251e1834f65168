/*
 * Classifies one received FB2 frame for later mesh forwarding and packs the outcome into
 * Fb2MeshWeiterleitungsBewertung. Bewerte normalizes the own station, sender and recipient, then
 * checks in a fixed order. Non-packet frames, own echoes, packets for this station and broadcasts
 * are marked not responsible, while duplicates and exhausted hop counts are locked. A missing
 * route yields RouteFehlt, a route without productive release yields FreigabeErforderlich, and
 * only a released route yields WeiterleitungBereit. Only the last two outcomes carry a
 * NaechsterHop, which Fb2MeshFreigabePruefung and Fb2MeshFeldnachweisPruefung both require.
 */
using System;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt die Lage nach Auswertung eines echten FB2-Rahmens.
///
/// Diese Modelle aktivieren nichts und sendet niemals automatisch. Sie sind die
/// technische Vorstufe für einen späteren FB2-Mesh-Dispatcher: Erst wenn Route,
/// Empfangsquelle, Duplikatprüfung und Freigabe zusammenpassen, darf ein Paket
/// später in den bestehenden FB2-Ausgangskorb gelangen.
/// </summary>
public sealed record Fb2MeshWeiterleitungsBewertung(
    Fb2MeshWeiterleitungsEntscheid Entscheid,
    bool IstMeshKandidat,
    bool Freigegeben,
    string? NaechsterHop,
    string Status,
    string Detail,
    string NaechsteAktion);

/// <summary>
/// Bewertet FB2-Rahmen für eine spätere produktive Mesh-Weiterleitung.
///
/// Aktueller Standard: keine automatische Nutzdatenweiterleitung. Auch bei
/// erkannter Route wird `FreigabeErforderlich` gemeldet, solange die
/// Bedienfreigabe für produktiven Verkehr noch aus bleibt.
/// </summary>
public static class Fb2MeshWeiterleitungsPruefung
{
    /// <summary>
    /// The first matching check wins. A duplicate packet with zero rest hops is therefore reported
    /// as a duplicate, and RouteFehlt only appears for packets that are neither duplicates nor out
    /// of hops.
    /// </summary>
    public static Fb2MeshWeiterleitungsBewertung Bewerte(Fb2MeshWeiterleitungsLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Rahmen);

        string eigeneStation = NormalisiereRufzeichen(lage.EigeneStation);
        string absender = NormalisiereRufzeichen(lage.Rahmen.Kopf.Absender);
        string empfaenger = NormalisiereRufzeichen(lage.Rahmen.Kopf.Empfaenger);

        if (lage.Rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return NichtZustaendig(
                "FB2-Mesh: Steuerrahmen wird nicht weitergeleitet.",
                "Nur Nutzdatenpakete sind Mesh-Kandidaten.");
        }

        // Blank calls normalize to UNBEKANNT, so a frame without a sender also counts as an own
        // echo when the own station is unset.
        if (absender.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase))
        {
            return NichtZustaendig(
                "FB2-Mesh: eigenes Echo.",
                "Eigene Aussendungen erzeugen keinen Weiterleitauftrag.");
        }

        if (empfaenger.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase))
        {
            return NichtZustaendig(
                "FB2-Mesh: Direktpaket für diese Station.",
                "Direkte Nutzdaten werden lokal beantwortet, nicht weitergeleitet.");
        }

        // The recipient is already upper-cased, so ALLE and CQ match in any letter case.
        if (empfaenger.Equals("ALLE", StringComparison.OrdinalIgnoreCase)
            || empfaenger.Equals("CQ", StringComparison.OrdinalIgnoreCase))
        {
            return NichtZustaendig(
                "FB2-Mesh: Rundruf beobachtet.",
                "Rundrufe werden nicht automatisch als gezielte Mesh-Pakete weitergeleitet.");
        }

        // From here on the frame is a foreign, targeted packet, so every remaining outcome sets
        // IstMeshKandidat to true.
        if (lage.DuplikatBekannt)
        {
            return new Fb2MeshWeiterleitungsBewertung(
                Entscheid: Fb2MeshWeiterleitungsEntscheid.Gesperrt,
                IstMeshKandidat: true,
                Freigegeben: false,
                NaechsterHop: null,
                Status: "FB2-Mesh: Duplikat gesperrt.",
                Detail: $"Paket Sequenz {lage.Rahmen.Kopf.Sequenznummer} für {empfaenger} ist bereits bekannt.",
                NaechsteAktion: "Duplikat nur protokollieren und nicht erneut in den Ausgangskorb legen.");
        }

        // Zero and negative counts both stop forwarding. A packet with RestHops 1 passes this
        // check and may still be forwarded.
        if (lage.RestHops <= 0)
        {
            return new Fb2MeshWeiterleitungsBewertung(
                Entscheid: Fb2MeshWeiterleitungsEntscheid.Gesperrt,
                IstMeshKandidat: true,
                Freigegeben: false,
                NaechsterHop: null,
                Status: "FB2-Mesh: Hop-Limit erreicht.",
                Detail: $"Paket von {absender} nach {empfaenger} hat keine Rest-Hops mehr.",
                NaechsteAktion: "Nicht weiterleiten; Fehler- oder Beobachtungsstatus protokollieren.");
        }

        if (lage.Route is null)
        {
            return new Fb2MeshWeiterleitungsBewertung(
                Entscheid: Fb2MeshWeiterleitungsEntscheid.RouteFehlt,
                IstMeshKandidat: true,
                Freigegeben: false,
                NaechsterHop: null,
                Status: $"FB2-Mesh: keine Route nach {empfaenger}.",
                Detail: $"Fremdes Ziel {empfaenger} wurde gehört, aber kein schneller und sicherer nächster Hop ist bekannt.",
                NaechsteAktion: "Nachbar-Baken sammeln und Route neu berechnen.");
        }

        // The route's next hop is already reported here, so later checks can match field proofs
        // against it, while Freigegeben stays false.
        if (!lage.ProduktiveWeiterleitungFreigegeben)
        {
            return new Fb2MeshWeiterleitungsBewertung(
                Entscheid: Fb2MeshWeiterleitungsEntscheid.FreigabeErforderlich,
                IstMeshKandidat: true,
                Freigegeben: false,
                NaechsterHop: lage.Route.NaechsterHop,
                Status: $"FB2-Mesh vorbereitet: {empfaenger} via {lage.Route.NaechsterHop}.",
                Detail: $"Route {lage.Route.HopAnzahl} Hop(s), Sicherheit {lage.Route.SicherheitProzent} %, Latenz {lage.Route.GesamtLatenzMs} ms. Produktive Weiterleitung bleibt gesperrt.",
                NaechsteAktion: "Feldnachweis und Freigabe für automatische Nutzdatenweiterleitung ergänzen.");
        }

        // Only this path sets Freigegeben to true.
        return new Fb2MeshWeiterleitungsBewertung(
            Entscheid: Fb2MeshWeiterleitungsEntscheid.WeiterleitungBereit,
            IstMeshKandidat: true,
            Freigegeben: true,
            NaechsterHop: lage.Route.NaechsterHop,
            Status: $"FB2-Mesh weiterleitbar: {empfaenger} via {lage.Route.NaechsterHop}.",
            Detail: $"Route {lage.Route.HopAnzahl} Hop(s), Sicherheit {lage.Route.SicherheitProzent} %, Latenz {lage.Route.GesamtLatenzMs} ms.",
            NaechsteAktion: "Paket mit verringertem Hop-Zähler in den Mesh-Ausgangskorb legen.");
    }

    /// <summary>
    /// Shared result for frames this station does not forward: no candidate, no hop, and the normal
    /// QSO path as the next action.
    /// </summary>
    private static Fb2MeshWeiterleitungsBewertung NichtZustaendig(string status, string detail)
        => new(
            Entscheid: Fb2MeshWeiterleitungsEntscheid.NichtZustaendig,
            IstMeshKandidat: false,
            Freigegeben: false,
            NaechsterHop: null,
            Status: status,
            Detail: detail,
            NaechsteAktion: "Normalen FB2-QSO-Pfad auswerten.");

    /// <summary>
    /// Uses the same normalization as Fb2MeshFeldnachweisPruefung: " x1 " becomes "X1", and null or
    /// whitespace becomes UNBEKANNT.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen)
    {
        string wert = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(wert) ? "UNBEKANNT" : wert;
    }
}
