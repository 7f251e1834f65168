/*
 * Decides, from the state of a sent FB2 mesh packet, whether to keep waiting for its
 * acknowledgement, resend it (possibly over an alternate route) or mark it failed. Bewerte first
 * normalises the inputs. It then checks four cases in a fixed order: acknowledgement arrived,
 * deadline not reached, attempts left, attempts exhausted. The first matching case returns.
 * Nothing is kept between calls, and the current time comes in as lage.Jetzt, so the decision
 * depends only on the passed-in state.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fachliche FB2-Mesh-ACK-Timeout-Prüfung.
/// Entscheidet, ob gewartet, erneut gesendet oder als endgültig fehlgeschlagen markiert wird.
/// </summary>
public static class Fb2MeshAckTimeoutPruefung
{
    /// <summary>
    /// Bewertet die aktuelle Timeout-Lage eines gesendeten FB2-Mesh-Pakets.
    /// </summary>
    public static Fb2MeshAckTimeoutBewertung Bewerte(Fb2MeshAckTimeoutLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // A zero or negative timeout is replaced by two minutes rather than making the packet due
        // at once. For example, AntwortTimeout of -5 s gives a deadline two minutes after
        // GesendetAm.
        var timeout = lage.AntwortTimeout <= TimeSpan.Zero
            ?
                TimeSpan.FromMinutes(2)
            :
                lage.AntwortTimeout;
        // At least one attempt is always allowed, and negative used counts read as zero. With
        // MaximaleSendeversuche 0 and Sendeversuche -1 the packet is still resent once, because 0
        // < 1.
        var maximaleVersuche = Math.Max(1, lage.MaximaleSendeversuche);
        var verbrauchtVersuche = Math.Max(0, lage.Sendeversuche);
        // The fallback id appears only in the message texts and does not change which case is
        // chosen.
        var paketId = string.IsNullOrWhiteSpace(lage.PaketId)
            ?
                "unbekannt"
            :
                lage.PaketId.Trim();

        // Fall 1: ACK ist bereits eingetroffen — kein Timeout aktiv
        if (lage.RueckmeldungEingetroffen)
        {
            // This is checked before the deadline, so an acknowledgement that arrives late still
            // closes the job instead of triggering a resend.
            return new Fb2MeshAckTimeoutBewertung(
                TimeoutFaellig: false,
                SollWiederholen: false,
                SollErsatzrouteVersuchen: false,
                SollFehlerantwortErzeugen: false,
                Status: $"FB2-Mesh-ACK: Paket {paketId} bestätigt.",
                Detail: "Die Ende-zu-Ende-Zustellbestätigung ist eingetroffen; kein Timeout aktiv.",
                NaechsteAktion: "Auftrag abschließen und nicht erneut senden.");
        }

        // The deadline uses the effective timeout, so the two-minute fallback also applies here.
        var timeoutFaelligAm = lage.GesendetAm + timeout;

        // Fall 2: Timeout läuft noch — weiter warten
        if (lage.Jetzt < timeoutFaelligAm)
        {
            // The comparison is strict, so at exactly the deadline the timeout already counts as
            // due. The detail prints the deadline in round-trip ("O") format.
            return new Fb2MeshAckTimeoutBewertung(
                TimeoutFaellig: false,
                SollWiederholen: false,
                SollErsatzrouteVersuchen: false,
                SollFehlerantwortErzeugen: false,
                Status: $"FB2-Mesh-ACK: Paket {paketId} wartet.",
                Detail: $"Timeout läuft bis {timeoutFaelligAm:O}; bisher {verbrauchtVersuche} Versuch(e).",
                NaechsteAktion: "Weiter auf ACK oder Fehlerantwort warten.");
        }

        // Fall 3: Timeout abgelaufen, aber noch Versuche übrig — nächster Send-Versuch
        if (verbrauchtVersuche < maximaleVersuche)
        {
            // Fall 3a: Ersatzroute verfügbar und mehr als ein Versuch verbraucht — Routenwechsel
            var routeWechseln = lage.ErsatzrouteVorhanden && verbrauchtVersuche > 1;

            // The route switch is flagged only when more than one attempt was used. With 1 of 3
            // used the primary route is retried. With 2 of 3 used and ErsatzrouteVorhanden set,
            // SollErsatzrouteVersuchen is true.
            return new Fb2MeshAckTimeoutBewertung(
                TimeoutFaellig: true,
                SollWiederholen: true,
                SollErsatzrouteVersuchen: routeWechseln,
                SollFehlerantwortErzeugen: false,
                Status: routeWechseln
                    ?
                        $"FB2-Mesh-ACK: Paket {paketId} per Ersatzroute wiederholen."
                    :
                        $"FB2-Mesh-ACK: Paket {paketId} wiederholen.",
                Detail: $"ACK-Timeout nach {timeout.TotalSeconds:0} s; "
                    + $"{verbrauchtVersuche}/{maximaleVersuche} Versuch(e) verbraucht.",
                NaechsteAktion: routeWechseln
                    ?
                        "Ersatzroute prüfen und erneuten FB2-Mesh-Auftrag einplanen."
                    :
                        "Primärroute erneut einplanen und danach wieder auf ACK warten.");
        }

        // Fall 4: Timeout abgelaufen und alle Versuche verbraucht — endgültig fehlgeschlagen
        return new Fb2MeshAckTimeoutBewertung(
            TimeoutFaellig: true,
            SollWiederholen: false,
            SollErsatzrouteVersuchen: false,
            SollFehlerantwortErzeugen: true,
            Status: $"FB2-Mesh-ACK: Paket {paketId} endgültig fehlgeschlagen.",
            Detail: $"ACK-Timeout nach {timeout.TotalSeconds:0} s; maximale Versuche {maximaleVersuche} erreicht.",
            NaechsteAktion: "Auftrag als fehlgeschlagen markieren und FB2-Mesh-Fehlerantwort vorbereiten.");
    }
}
