/*
 * Runs a fixed chain of gates over a Fb2MeshFreigabeLage and returns at the first one that fails,
 * so the order of the checks decides which single blockade is reported. The chain starts from the
 * forwarding pre-decision (candidate, route, lock state). It then checks the lage's flags for
 * field proof, operator release, channel check, FB1 listening window, transmit safety and an idle
 * transmitter. Every failing gate goes through Sperre, which sets both readiness flags to false.
 * The result only describes readiness and schedules nothing.
 */
using System;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kombiniert die bereits technisch geklärte Mesh-Weiterleitvorentscheidung mit
/// echten Feldnachweisen und aktiven Sicherheitsfreigaben.
///
/// Diese Klasse plant bewusst noch nichts ein und sendet nichts. Sie verhindert
/// aber, dass ein nur lokal entdecktes Ziel oder eine nur geladene Route als
/// produktiv freigegeben erscheint.
/// </summary>
public static class Fb2MeshFreigabePruefung
{
    /// <summary>
    /// A FreigabeErforderlich pre-decision with a next hop passes the first three gates here.
    /// Fb2MeshWeiterleitungsPruefung returns exactly that when productive forwarding is not yet
    /// released. Its Freigegeben flag is never read, so release in this chain depends only on the
    /// lage flags checked below.
    /// </summary>
    public static Fb2MeshFreigabeBewertung Bewerte(Fb2MeshFreigabeLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Vorentscheidung);

        Fb2MeshWeiterleitungsBewertung vorentscheidung = lage.Vorentscheidung;

        if (!vorentscheidung.IstMeshKandidat)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.NichtZustaendig,
                "FB2-Mesh-Freigabe: kein Weiterleitkandidat.",
                vorentscheidung.Detail,
                "Normalen FB2-QSO-Pfad weiter beobachten.");
        }

        // Every RouteFehlt candidate lands here. Any other decision without a usable next hop is
        // also treated as a missing route, because the ready status has to name the hop.
        if (vorentscheidung.Entscheid == Fb2MeshWeiterleitungsEntscheid.RouteFehlt ||
            string.IsNullOrWhiteSpace(vorentscheidung.NaechsterHop))
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.RouteFehlt,
                "FB2-Mesh-Freigabe: Route fehlt.",
                vorentscheidung.Detail,
                "Nachbar-Baken sammeln und Route neu berechnen.");
        }

        // Here the pre-decision's own NaechsteAktion is passed through instead of a fixed text.
        if (vorentscheidung.Entscheid == Fb2MeshWeiterleitungsEntscheid.Gesperrt)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.VorentscheidungGesperrt,
                "FB2-Mesh-Freigabe: Vorentscheidung gesperrt.",
                vorentscheidung.Detail,
                vorentscheidung.NaechsteAktion);
        }

        // From this gate on, only boolean flags of the lage are read. Each one must be true, or
        // false for the last gate, for the chain to continue.
        if (!lage.FeldnachweisVorhanden)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.FeldnachweisFehlt,
                "FB2-Mesh-Freigabe: Feldnachweis fehlt.",
                $"{vorentscheidung.Detail} Vor produktiver Weiterleitung muss ein echter Empfangs- und Rückmeldenachweis vorliegen.",
                "Feldnachweis erfassen und erst danach Freigabe erneut prüfen.");
        }

        if (!lage.BedienfreigabeAktiv)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.BedienfreigabeFehlt,
                "FB2-Mesh-Freigabe: Bedienfreigabe fehlt.",
                "Route und Feldnachweis passen, aber automatische Nutzdatenweiterleitung ist noch nicht ausdrücklich freigegeben.",
                "Produktive Mesh-Weiterleitung bewusst freigeben oder gesperrt lassen.");
        }

        if (!lage.KanalFreiPruefungAktiv)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.KanalpruefungFehlt,
                "FB2-Mesh-Freigabe: Kanalprüfung fehlt.",
                "Vor jeder automatischen Weiterleitung muss die Kanalprüfung/Frequenz-frei-Prüfung aktiv sein.",
                "Kanal-frei-Prüfung einschalten und erneut prüfen.");
        }

        if (!lage.Fb1HorchfensterAktiv)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.Fb1HorchfensterFehlt,
                "FB2-Mesh-Freigabe: FB1-Horchfenster fehlt.",
                "Vor TX muss auf bekannte FB1-/FB2-Signale gehört werden; RX-Pegel allein reicht nicht.",
                "FB1-Horchfenster aktivieren und gültige Rahmen auswerten.");
        }

        if (!lage.SendesicherheitOk)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.Sendesicherheit,
                "FB2-Mesh-Freigabe: Sendesicherheit offen.",
                "Frequenz, Leistung, Betriebsprofil oder Audiopegel erfüllen die Sicherheitsprüfung noch nicht.",
                "Sicherheitswarnungen beheben und Freigabe erneut prüfen.");
        }

        // Either an active PTT line or a running transmit engine blocks. Because this check comes
        // last, a busy transmitter is only reported once every other gate has passed.
        if (lage.PttAktiv || lage.SendemotorLaeuft)
        {
            return Sperre(
                Fb2MeshFreigabeBlockade.PttOderSendemotorAktiv,
                "FB2-Mesh-Freigabe: TX bereits belegt.",
                "PTT oder Sendemotor ist aktiv; ein Mesh-Auftrag darf nicht parallel eingeplant werden.",
                "Laufende Sendung beenden lassen und danach erneut prüfen.");
        }

        // Only this path sets both FreigabeketteBereit and DarfInAusgangskorb to true.
        return new Fb2MeshFreigabeBewertung(
            Blockade: Fb2MeshFreigabeBlockade.Keine,
            FreigabeketteBereit: true,
            DarfInAusgangskorb: true,
            Status: $"FB2-Mesh-Freigabekette bereit: via {vorentscheidung.NaechsterHop}.",
            Detail: $"{vorentscheidung.Detail} Feldnachweis, Bedienfreigabe, Kanalprüfung, Horchfenster und Sendesicherheit sind erfüllt.",
            NaechsteAktion: "Paket mit verringertem Hop-Zähler in den Mesh-Ausgangskorb einplanen.");
    }

    /// <summary>
    /// Shared builder for every blocked outcome: the blockade reason plus texts, with
    /// FreigabeketteBereit and DarfInAusgangskorb both false.
    /// </summary>
    private static Fb2MeshFreigabeBewertung Sperre(Fb2MeshFreigabeBlockade blockade, string status, string detail, string naechsteAktion)
        => new(blockade, FreigabeketteBereit: false, DarfInAusgangskorb: false, status, detail, naechsteAktion);
}
