/*
 * Decides whether a manual ACK or NACK reply may be noted for later, while never allowing it to be
 * sent. Bewerte decodes the upstream control-frame preview once. It then runs six separate checks:
 * preview, control frame, operator release, channel watch, TX safety and send path. Each check
 * yields a numbered point with a status, a detail text and a next action. The counts of these
 * points, plus the OK status of particular ones, select one of three overall states, and the first
 * blocking or open point supplies the next action. Four small helpers at the end compare all
 * status strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// FB2-MVP manual ACK/NACK vormerkung review.
    ///
    /// This review prepares one manual ACK or NACK for a next decision, but does
    /// not start any transmission.
    /// </summary>
    public static class Fb2MvpManuelleAntwortPruefung
    {
        /// <summary>
        /// Reads voraussetzungen without a null check, while its Rueckmeldung may be null and every
        /// step handles that case. The result always reports DarfManuellSenden false and the
        /// automatic reply as locked, whatever the checks find. AntwortauftragVorgemerkt simply
        /// mirrors steuerrahmenOk.
        /// </summary>
        public static Fb2MvpManuelleAntwortErgebnis Bewerte(
            Fb2MvpManuelleAntwortVoraussetzungen voraussetzungen)
        {
            // Decoding happens once here, so point 02, the send-path text and the result fields
            // all use the same content. dekodierFehler only appears in a point when a frame exists
            // but does not decode.
            var inhalt = DekodiereVorschau(
                voraussetzungen.Rueckmeldung,
                out var dekodierFehler);

            // The list order is fixed and relied on below. Indices 0 to 5 match point ids 01 to
            // 06, and BestimmeNaechsteAktion picks the first matching point in this order.
            var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
            {
                BewerteVorschau(voraussetzungen.Rueckmeldung),
                BewerteSteuerrahmen(voraussetzungen.Rueckmeldung, inhalt, dekodierFehler),
                BewerteBedienfreigabe(voraussetzungen),
                BewerteKanalwache(voraussetzungen),
                BewerteTxSicherheit(voraussetzungen),
                BewerteSendeweg(inhalt)
            };

            // A point counts as a lock only if it is both blocking and in Sperre status. In the
            // checks here, every point with Sperre status is also marked blocking.
            var sperrungen = punkte.Count(punkt =>
                punkt.Blockierend &&
                IstSperre(punkt.Status));
            var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
            var offene = punkte.Count(punkt => IstOffen(punkt.Status));
            var oks = punkte.Count(punkt => IstOk(punkt.Status));

            // Index 2, the operator release, is not among the required points, so an inactive
            // Bedienfreigabe reported as Offen does not stop the reply from being noted. Example:
            // all other points OK and Bedienfreigabe Offen gives sperrungen 0, warnungen 0 and
            // steuerrahmenOk true.
            var steuerrahmenOk = inhalt is not null &&
                                 IstOk(punkte[0].Status) &&
                                 IstOk(punkte[1].Status) &&
                                 IstOk(punkte[3].Status) &&
                                 IstOk(punkte[4].Status) &&
                                 IstOk(punkte[5].Status) &&
                                 sperrungen == 0 &&
                                 warnungen == 0;

            // Locks take precedence over everything else. With PTT active, point 05 is a blocking
            // Sperre, so the status is gesperrt even if the frame checks pass. "vorgemerkt
            // gesperrt" means the reply is noted but still locked for sending.
            var status = sperrungen > 0
                ? "gesperrt"
                : steuerrahmenOk
                    ? "vorgemerkt gesperrt"
                    : "offen";

            // Without decoded content the reply kind is unknown, so the texts use the combined
            // label ACK/NACK.
            var antwortart = inhalt is null
                ? "ACK/NACK"
                : FormatiereRueckmeldung(inhalt.Art);

            // Example for the gesperrt text: PTT active and everything else OK gives 5/6 OK, 0
            // offen, 0 Warnung(en), 1 Sperre(n). The open-state text uses the fixed label ACK/NACK
            // instead of antwortart.
            var zusammenfassung = status switch
            {
                "vorgemerkt gesperrt" =>
                    $"FB2-MVP-manuelle {antwortart}-Antwort vorgemerkt: Steuerrahmen bleibt bereit; Sendeweg, Automatik, Warteschlange und Mesh bleiben gesperrt.",

                "gesperrt" =>
                    $"FB2-MVP-manuelle {antwortart}-Antwort gesperrt: {oks}/{punkte.Count} OK, {offene} offen, {warnungen} Warnung(en), {sperrungen} Sperre(n).",

                _ =>
                    $"FB2-MVP-manuelle ACK/NACK-Antwort offen: {oks}/{punkte.Count} OK, {offene} offen, {warnungen} Warnung(en), {sperrungen} Sperre(n).",
            };

            // RahmenText falls back to an empty string when there is no upstream result or preview
            // text. Punkte returns the same list that was used for counting.
            return new Fb2MvpManuelleAntwortErgebnis(
                Status: status,
                Kurzfassung: zusammenfassung,
                NaechsteAktion: BestimmeNaechsteAktion(
                    status,
                    punkte,
                    antwortart),
                AntwortauftragVorgemerkt: steuerrahmenOk,
                DarfManuellSenden: false,
                AutomatischeAntwortBleibtGesperrt: true,
                AntwortArt: inhalt?.Art,
                Sequenznummer: inhalt?.Sequenznummer,
                RahmenText: voraussetzungen.Rueckmeldung?.VorschauRahmenText ?? string.Empty,
                Punkte: punkte);
        }

        /// <summary>
        /// A missing upstream result and a missing preview frame both return null with one fixed
        /// message, so the out parameter is assigned on every path. Otherwise the RX-side decoder
        /// decides, and its content is returned only when it reports success.
        /// </summary>
        private static Fb2MvpRueckmeldungInhalt? DekodiereVorschau(
            Fb2MvpRueckmeldungErgebnis? rueckmeldung,
            out string fehler)
        {
            if (rueckmeldung?.VorschauRahmen is null)
            {
                fehler = "Keine ACK/NACK-Steuerrahmenvorschau vorhanden.";
                return null;
            }

            return Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(
                rueckmeldung.VorschauRahmen,
                out var inhalt,
                out fehler)
                ? inhalt
                : null;
        }

        /// <summary>
        /// Point 01 judges only the upstream rule check, not the frame content. Without an upstream
        /// result it is open and non-blocking.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteVorschau(Fb2MvpRueckmeldungErgebnis? rueckmeldung)
        {
            if (rueckmeldung is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Vorschau",
                    "Offen",
                    "Noch keine geprüfte ACK/NACK-Regel als Grundlage vorhanden.",
                    "Zuerst ACK- oder NACK-Regel prüfen.",
                    false);
            }

            // This covers an upstream check that may not note a reply, or that gave no frame. The
            // point becomes a blocking Sperre only if the upstream points themselves contain a
            // blocking Sperre; otherwise it stays Offen. In both cases the upstream next action is
            // passed through unchanged.
            if (!rueckmeldung.DarfRueckmeldungVormerken || rueckmeldung.VorschauRahmen is null)
            {
                var gesperrt = rueckmeldung.Punkte.Any(punkt =>
                    punkt.Blockierend &&
                    IstSperre(punkt.Status));

                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Vorschau",
                    gesperrt ? "Sperre" : "Offen",
                    gesperrt
                        ? "Die ACK/NACK-Regelprüfung ist gesperrt und liefert keinen sicheren Steuerrahmen."
                        : "ACK/NACK-Regelprüfung ist noch nicht bereit.",
                    rueckmeldung.NaechsteAktion,
                    gesperrt);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Vorschau",
                "OK",
                "Eine geprüfte ACK/NACK-Steuerrahmenvorschau liegt vor.",
                "Steuerrahmen für manuelle Vormerkung prüfen.",
                false);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. A missing frame is Offen. A
        /// wrong frame kind, undecodable content, or content that does not mark automation as
        /// locked are each blocking locks.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteSteuerrahmen(
            Fb2MvpRueckmeldungErgebnis? rueckmeldung,
            Fb2MvpRueckmeldungInhalt? inhalt,
            string dekodierFehler)
        {
            if (rueckmeldung?.VorschauRahmen is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Offen",
                    "Noch kein ACK/NACK-Steuerrahmen zum Vormerken vorhanden.",
                    "ACK- oder NACK-Regel prüfen.",
                    false);
            }

            // Testing the header kind before the decode result means a non-control frame is
            // reported by its kind rather than by the decoder's message.
            if (rueckmeldung.VorschauRahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    $"Vorschau ist {rueckmeldung.VorschauRahmen.Kopf.Art}, erwartet wird ein Steuerrahmen.",
                    "ACK/NACK-Vorschau neu erzeugen.",
                    true);
            }

            if (inhalt is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    dekodierFehler,
                    "ACK/NACK-Vorschau neu erzeugen.",
                    true);
            }

            if (!inhalt.AutomatikGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    "ACK/NACK-Nutzlast markiert die Automatik nicht als gesperrt.",
                    "Nur Steuerrahmen mit AUTOMATIK=GESPERRT vormerken.",
                    true);
            }

            // The OK detail names the decoded kind and sequence number, so the operator sees
            // exactly which reply would be noted.
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Steuerrahmen",
                "OK",
                $"{FormatiereRueckmeldung(inhalt.Art)}-Steuerrahmen, Sequenz {inhalt.Sequenznummer}, Automatik gesperrt.",
                "Manuelle Freigabe bleibt getrennt.",
                false);
        }

        /// <summary>
        /// Point 03 is never blocking. A missing release only leaves it open, and an active release
        /// still does not permit sending.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteBedienfreigabe(
            Fb2MvpManuelleAntwortVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.BedienfreigabeAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Bedienfreigabe",
                    "Offen",
                    "Noch keine eigene manuelle Bedienfreigabe für eine Antwortaussendung.",
                    "Antwort nur vormerken; spätere Aussendung braucht eine separate Freigabe.",
                    false);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Bedienfreigabe",
                "OK",
                "Eine manuelle Bedienfreigabe ist sichtbar gesetzt.",
                "Trotzdem noch nicht senden; zuerst Sendeauftrag gesondert prüfen.",
                false);
        }

        /// <summary>
        /// The channel check is tested before the FB1 listening window, so when both are off only
        /// the channel message appears. Either one being off is a blocking lock.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(
            Fb2MvpManuelleAntwortVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.KanalpruefungAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Kanalwache",
                    "Sperre",
                    "Frequenz-frei-Prüfung ist deaktiviert.",
                    "Kanalprüfung aktivieren, bevor ein manueller Antwortauftrag später sendbar wird.",
                    true);
            }

            if (!voraussetzungen.Fb1HorchfensterAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Kanalwache",
                    "Sperre",
                    "FB1-Horchfenster ist deaktiviert.",
                    "Vor jeder späteren Antwort auf gültige FB1-/FB2-Rahmen hören; RX-Pegel allein zählt nicht.",
                    true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Kanalwache",
                "OK",
                "Kanalprüfung und FB1-Horchfenster sind aktiv.",
                "Unmittelbar vor einer echten Aussendung erneut prüfen.",
                false);
        }

        /// <summary>
        /// Four conditions are tested in this order: PTT, CAT-PTT release, running transmitter,
        /// productive TX lock. Only the first failing one is reported, so a re-evaluation after
        /// fixing it may reveal the next one.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheit(
            Fb2MvpManuelleAntwortVoraussetzungen voraussetzungen)
        {
            if (voraussetzungen.PttAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "PTT ist aktiv.",
                    "PTT ausschalten und manuelle Antwort erneut bewerten.",
                    true);
            }

            if (voraussetzungen.EchteCatPttFreigegeben)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "Echte CAT-PTT ist freigegeben.",
                    "CAT-PTT für die Vormerkung gesperrt lassen.",
                    true);
            }

            if (voraussetzungen.SendemotorLaeuft)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "Ein Sendepfad läuft bereits.",
                    "Sendepfad beenden, bevor eine manuelle Antwort vorgemerkt wird.",
                    true);
            }

            if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "Produktiver FB2-TX ist nicht als gesperrt markiert.",
                    "Produktiven FB2-TX sperren.",
                    true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "TX-Sicherheit",
                "OK",
                "Keine PTT, keine CAT-PTT-Freigabe, kein Sendemotor und produktiver FB2-TX bleibt gesperrt.",
                "Antwortauftrag nur vormerken.",
                false);
        }

        /// <summary>
        /// Point 06 is always OK and non-blocking. Only the reply kind in its detail text depends
        /// on the decoded content.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteSendeweg(
            Fb2MvpRueckmeldungInhalt? inhalt)
        {
            var art = inhalt is null ? "ACK/NACK" : FormatiereRueckmeldung(inhalt.Art);

            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "Sendeweg",
                "OK",
                $"{art} wird nur als manueller Antwortauftrag vorgemerkt; es gibt keine PTT, keine Warteschlange, keine Wiederholung und keine Mesh-Weiterleitung.",
                "Nächster Entwicklungsstand prüft den manuellen Sendeauftrag separat.",
                false);
        }

        /// <summary>
        /// The priority is: first blocking lock in list order, then first open point, then a fixed
        /// text. Open points are ignored in the noted state because there only index 2 can be open,
        /// and steuerrahmenOk already tolerates it.
        /// </summary>
        private static string BestimmeNaechsteAktion(
            string status,
            IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte,
            string art)
        {
            var blockade = punkte.FirstOrDefault(punkt =>
                punkt.Blockierend &&
                IstSperre(punkt.Status));

            if (blockade is not null)
            {
                return blockade.NaechsteAktion;
            }

            var offen = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));

            if (offen is not null && status != "vorgemerkt gesperrt")
            {
                return offen.NaechsteAktion;
            }

            return status == "vorgemerkt gesperrt"
                ? $"Manuellen {art}-Sendeauftrag als nächsten Schritt separat prüfen; jetzt noch nicht senden."
                : "Manuelle FB2-Antwort erneut bewerten.";
        }

        /// <summary>
        /// Any kind other than Nack is formatted as ACK.
        /// </summary>
        private static string FormatiereRueckmeldung(Fb2MvpRueckmeldungArt art)
        {
            return art is Fb2MvpRueckmeldungArt.Nack
                ? "NACK"
                : "ACK";
        }

        /// <summary>
        /// Comparisons are ordinal and case-insensitive, so for example "ok" or "SPERRE" in
        /// upstream points also match.
        /// </summary>
        private static bool IstOk(string status)
        {
            return status.Equals("OK", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IstOffen(string status)
        {
            return status.Equals("Offen", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IstWarnung(string status)
        {
            return status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// BewerteVorschau also applies this to the upstream result's points, not only to the
        /// points built in this class.
        /// </summary>
        private static bool IstSperre(string status)
        {
            return status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
        }
    }
}
