/*
 * Rates a two-station FB2 MVP round trip as a traffic light, using flags reported by the caller.
 * Bewerte builds nine numbered points: a safety check, seven progress steps and a check that binds
 * the ACK/NACK reception to the stored test order. Each point is evaluated on its own, so a later
 * step can be OK while an earlier one is still open. Counts by status choose Rot, Grün or Gelb, a
 * summary and a next action, which are returned with the points; nothing persists between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet den zwei-stationigen FB2-MVP-Rundlauf als konservative Ampel. Grün
/// braucht vollständige TX-, Gegenstations-RX-, ACK/NACK- und RX-Belege; offene
/// Schritte bleiben gelb und harte Sicherheitsbrüche bleiben rot.
/// </summary>
public static class Fb2MvpRundlaufstatusPruefung
{
    public static Fb2MvpRundlaufstatusErgebnis Bewerte(
        Fb2MvpRundlaufstatusVoraussetzungen voraussetzungen)
    {
        // Only points 01 and 09 can produce a blocking Sperre. BewerteSchritt yields only Offen or
        // OK, and the reply single shot yields at most a non-blocking Warnung.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteSicherheitslage(voraussetzungen),
            BewerteSchritt(
                "02",
                "Test-TX",
                voraussetzungen.TestTxGesendet,
                "FB2-MVP-Test-TX wurde als Einzelschuss gesendet.",
                "Beaufsichtigten Test-TX senden."),
            BewerteSchritt(
                "03",
                "Gegenstations-RX",
                voraussetzungen.GegenstationsRxBestaetigt,
                "Gegenstation hat den Test-TX-Rahmen bestätigt.",
                "Auf Gegenstation Dauer-RX prüfen und Gegenstations-RX bewerten."),
            BewerteSchritt(
                "04",
                "ACK/NACK-Regel",
                voraussetzungen.AckNackVorschauBereit,
                "ACK/NACK-Steuerrahmenvorschau ist bereit.",
                "ACK- oder NACK-Regel prüfen."),
            BewerteSchritt(
                "05",
                "Manuelle Antwort",
                voraussetzungen.ManuelleAntwortVorgemerkt,
                "Manuelle ACK/NACK-Antwort ist vorgemerkt.",
                "Antwort vormerken."),
            BewerteSchritt(
                "06",
                "Antwortauftrag",
                voraussetzungen.AntwortSendeauftragPruefbar,
                "Manueller Antwort-Sendeauftrag ist prüfbar.",
                "Antwortauftrag prüfen."),
            BewerteAntwortEinzelschuss(voraussetzungen),
            BewerteSchritt(
                "08",
                "ACK/NACK-RX",
                voraussetzungen.AckNackRxZugeordnet,
                "ACK/NACK-RX wurde dem Testpaket zugeordnet.",
                "Auf der sendenden Station ACK/NACK-RX prüfen."),
            BewerteAckNackAuftragsbindung(voraussetzungen)
        };

        // A Sperre counts only when its point is blocking; Offen and Warnung never turn the light
        // red, they only keep it from being green.
        var sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
        var offene = punkte.Count(punkt => IstOffen(punkt.Status));
        var ok = punkte.Count(punkt => IstOk(punkt.Status));
        // Green requires all nine points to be OK: eight OK with point 08 still Offen gives Gelb
        // with 8/9 OK, 1 offen, 0 Warnung(en), 0 Sperre(n).
        var vollstaendigGruen = sperren == 0 && warnungen == 0 && offene == 0 && ok == punkte.Count;
        // Red takes precedence over everything: a single blocking lock makes the light Rot even
        // when every other point is OK.
        var ampel = sperren > 0 ? "Rot" : vollstaendigGruen ? "Grün" : "Gelb";
        // Rot and Gelb share the same count layout; only Grün uses a fixed sentence.
        var zusammenfassung = ampel switch
        {
            "Grün" => "FB2-MVP-Rundlauf grün: Test-TX, Gegenstations-RX, ACK/NACK-Antwort, ACK/NACK-RX und Auftragsbindung sind vollständig belegt.",
            "Rot" => $"FB2-MVP-Rundlauf rot: {ok}/{punkte.Count} OK, {offene} offen, {warnungen} Warnung(en), {sperren} Sperre(n).",
            _ => $"FB2-MVP-Rundlauf gelb: {ok}/{punkte.Count} OK, {offene} offen, {warnungen} Warnung(en), {sperren} Sperre(n).",
        };
        var naechsteAktion = BestimmeNaechsteAktion(ampel, punkte);

        // The fifth argument passes the productive-TX lock flag through unchanged.
        return new Fb2MvpRundlaufstatusErgebnis(
            ampel,
            zusammenfassung,
            naechsteAktion,
            vollstaendigGruen,
            voraussetzungen.ProduktiverTxBleibtGesperrt,
            punkte);
    }

    /// <summary>
    /// Checks run in order: PTT active, send path running, productive TX not locked. The first hit
    /// becomes the blocking reason, so while PTT is keyed the send-path state is not reported.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSicherheitslage(
        Fb2MvpRundlaufstatusVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "PTT ist aktiv.",
                "PTT ausschalten, bevor der Rundlauf bewertet oder fortgesetzt wird.",
                true);
        }

        if (voraussetzungen.SendepfadLaeuft)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "Ein Sendepfad läuft gerade.",
                "Laufenden Einzelschuss abwarten und danach erneut bewerten.",
                true);
        }

        if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Sicherheit",
                "Sperre",
                "Produktiver FB2-TX ist nicht als gesperrt markiert.",
                "Produktiven FB2-TX gesperrt lassen und nur beaufsichtigte Einzelschüsse verwenden.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Sicherheit",
            "OK",
            "Keine PTT aktiv, kein Sendepfad läuft und produktiver FB2-TX bleibt gesperrt.",
            "Nächsten offenen Rundlaufschritt prüfen.",
            false);
    }

    /// <summary>
    /// A confirmed binding is checked first, so when both the confirmed and the locked flag are set
    /// the point is OK and the lock is not reported. With neither flag set, the point stays Offen.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAckNackAuftragsbindung(
        Fb2MvpRundlaufstatusVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.AckNackAuftragsbindungBestaetigt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "09",
                "ACK/NACK-Auftrag",
                "OK",
                "ACK/NACK-RX ist gegen den gespeicherten Zwei-Stationen-Testauftrag bestätigt.",
                "Rundlauf dokumentieren und Timeout-/Fehlerlogik passiv prüfen.",
                false);
        }

        if (voraussetzungen.AckNackAuftragsbindungGesperrt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "09",
                "ACK/NACK-Auftrag",
                "Sperre",
                "ACK/NACK-RX passt nicht sicher zum gespeicherten Zwei-Stationen-Testauftrag.",
                "Falschen Steuerrahmen dokumentieren, keinen Nachversuch automatisch starten und Testauftrag neu prüfen.",
                true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "09",
            "ACK/NACK-Auftrag",
            "Offen",
            "ACK/NACK-RX ist noch nicht gegen den gespeicherten Zwei-Stationen-Testauftrag bestätigt.",
            "Auftragsbindung prüfen.",
            false);
    }

    /// <summary>
    /// Sent takes precedence over ready. Ready but not sent becomes a non-blocking Warnung, which
    /// keeps the light Gelb without making it Rot.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteAntwortEinzelschuss(
        Fb2MvpRundlaufstatusVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.AntwortEinzelschussGesendet)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "07",
                "Antwort-TX",
                "OK",
                "ACK/NACK-Einzelschuss wurde gesendet.",
                "ACK/NACK-RX auf der sendenden Station prüfen.",
                false);
        }

        if (voraussetzungen.AntwortEinzelschussBereit)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "07",
                "Antwort-TX",
                "Warnung",
                "ACK/NACK-Einzelschuss ist bereit, aber noch nicht gesendet.",
                "Wenn Kanal und Gerätefreigabe passen, Einzelschuss starten.",
                false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "07",
            "Antwort-TX",
            "Offen",
            "ACK/NACK-Einzelschuss ist noch nicht bereit.",
            "Einzelschuss prüfen und bei grünem Ergebnis bewusst starten.",
            false);
    }

    /// <summary>
    /// Shared helper for plain yes/no steps. A step not done is Offen and non-blocking, with a
    /// generic text built from the area name and the given action. A step done is OK and points
    /// onward with a fixed text.
    /// </summary>
    private static Fb2MvpBetriebsfreigabePunkt BewerteSchritt(
        string nummer,
        string bereich,
        bool erledigt,
        string okBewertung,
        string naechsteAktion)
    {
        if (!erledigt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                nummer,
                bereich,
                "Offen",
                $"{bereich} ist noch nicht belegt.",
                naechsteAktion,
                false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            nummer,
            bereich,
            "OK",
            okBewertung,
            "Nächsten Rundlaufschritt prüfen.",
            false);
    }

    /// <summary>
    /// Priority is lock, then open step, then warning, each taking the first match in list order.
    /// An open later step such as 08 is therefore named before a warning at 07.
    /// </summary>
    private static string BestimmeNaechsteAktion(
        string ampel,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        var sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        if (sperre is not null)
        {
            return sperre.NaechsteAktion;
        }

        var offen = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
        if (offen is not null)
        {
            return offen.NaechsteAktion;
        }

        var warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        if (warnung is not null)
        {
            return warnung.NaechsteAktion;
        }

        // The documentation instruction is returned only for Grün; any other light reaching this
        // line gets the generic re-rate text.
        return ampel == "Grün"
            ? "Rundlauf mit bestätigter ACK/NACK-Auftragsbindung dokumentieren; danach erst Timeout- und Fehlerlogik vorbereiten."
            : "FB2-MVP-Rundlauf erneut bewerten.";
    }

    /// <summary>
    /// Uses an ordinal, case-insensitive comparison to match the status words produced above.
    /// </summary>
    private static bool IstOk(string status) =>
        status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstOffen(string status) =>
        status.Equals("Offen", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) =>
        status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) =>
        status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
