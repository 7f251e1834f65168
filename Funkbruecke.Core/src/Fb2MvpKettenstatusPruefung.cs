/*
 * Builds a five-point traffic-light status for the local FB2 MVP chain from a set of boolean
 * preconditions and a deviation count. Each Bewerte… helper turns one aspect into a point with the
 * status OK, Offen, Warnung or Sperre, plus a text and a next action. Bewerte counts the statuses,
 * derives Rot, Grün or Gelb and a summary, and asks BestimmeNaechsteAktion for the most urgent
 * action. The order of the point list decides which point's action wins. All helpers are pure and
 * read only the passed preconditions, so calls can happen in any order.
 */
namespace Funkbruecke.Core.Kern
{
    public static class Fb2MvpKettenstatusPruefung
    {
        public static Fb2MvpKettenstatusErgebnis Bewerte(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            // The list order is both the display order and the priority order:
            // BestimmeNaechsteAktion takes the first matching point, so the Betriebsfreigabe
            // action beats the TX-Sicherheit action when both are Sperre.
            List<Fb2MvpBetriebsfreigabePunkt> punkte =
            [
                BewerteBetriebsfreigabe(voraussetzungen),
                BewerteSendeauftrag(voraussetzungen),
                BewerteArtefakt(voraussetzungen),
                BewerteWavRx(voraussetzungen),
                BewerteTxSicherheit(voraussetzungen)
            ];

            // A Sperre counts only when its point is also Blockierend; every Sperre built in this
            // class sets Blockierend, and a non-blocking one would keep the chain Gelb instead of
            // Rot.
            int sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
            int offen = punkte.Count(punkt => IstOffen(punkt.Status));
            int ok = punkte.Count(punkt => IstOk(punkt.Status));
            // Grün needs all five points at OK, so a single Offen or Warnung leaves
            // lokalLauffaehig false.
            bool lokalLauffaehig = sperren == 0 && warnungen == 0 && offen == 0 && ok == punkte.Count;
            // Example: three OK and two Offen give sperren 0 and lokalLauffaehig false, so the
            // status is "Gelb"; any blocking Sperre gives "Rot" regardless of the other points.
            string status = sperren > 0 ? "Rot" : lokalLauffaehig ? "Grün" : "Gelb";
            // The two non-green texts share the same counters and differ only in their prefix; for
            // the example above they read "3/5 OK, 2 offen, 0 Warnung(en), 0 Sperre(n)".
            string zusammenfassung = lokalLauffaehig
                ? "FB2-MVP lokal lauffähig: Betriebsfreigabe, Trockenauftrag, Artefakt und WAV-RX passen; produktiver FB2-TX bleibt gesperrt."
                : sperren > 0
                    ? $"FB2-MVP-Kette gesperrt: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n)."
                    : $"FB2-MVP-Kette offen: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n).";

            // ProduktiverTxBleibtGesperrt is passed through unchanged; when it is false, the
            // TX-Sicherheit point has already made the status Rot.
            return new Fb2MvpKettenstatusErgebnis(
                status,
                lokalLauffaehig,
                voraussetzungen.ProduktiverTxBleibtGesperrt,
                zusammenfassung,
                BestimmeNaechsteAktion(lokalLauffaehig, punkte),
                punkte);
        }

        /// <summary>
        /// Maps one flag to point 01; a missing release is a blocking Sperre rather than Offen.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteBetriebsfreigabe(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.BetriebsfreigabeOhneSperre)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Betriebsfreigabe",
                    "Sperre",
                    "Die FB2-MVP-Betriebsfreigabe enthält noch eine blockierende Sperre.",
                    "MVP prüfen und blockierende Punkte beheben.",
                    Blockierend: true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Betriebsfreigabe",
                "OK",
                "Profil, Modus, Audio, Kanalwache und PTT-Sperre sind ohne blockierende Sperre bewertet.",
                "Trockenauftrag und Artefakt prüfen.");
        }

        /// <summary>
        /// A missing dry job yields Offen, not Sperre, so the chain stays Gelb and this point's
        /// action can be suggested.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteSendeauftrag(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.SendeauftragBereit)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Trockenauftrag",
                    "Offen",
                    "Noch kein bereiter trockener FB2-MVP-Sendeauftrag vorhanden.",
                    "`FB2-Auftrag prüfen` ausführen.");
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Trockenauftrag",
                "OK",
                "Ein FB2-MVP-Sendeauftrag ist trocken vormerkbar.",
                "JSON/WAV-Artefakt speichern und prüfen.");
        }

        /// <summary>
        /// Like the job check, a missing artefact is only Offen; the check does not look at whether
        /// the job point is OK.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteArtefakt(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.ArtefaktGespeichert)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Artefakt",
                    "Offen",
                    "Noch kein lokales JSON/WAV-Artefakt gespeichert.",
                    "Bereiten Trockenauftrag erneut prüfen und speichern lassen.");
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Artefakt",
                "OK",
                "JSON und PCM-WAV wurden lokal gespeichert.",
                "WAV-RX-Rückprüfung starten.");
        }

        /// <summary>
        /// Three outcomes: not checked gives Offen, checked with a frame mismatch or deviations
        /// gives Warnung, and otherwise OK.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteWavRx(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.WavRxGeprueft)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "WAV-RX",
                    "Offen",
                    "Die gespeicherte WAV wurde noch nicht durch die FB2-RX-Erkennung geprüft.",
                    "`Artefakt prüfen` ausführen.");
            }

            // Math.Max keeps the count at least 1 in the text: a mismatched frame with
            // WavRxAbweichungen 0 is reported as "1 Abweichung(en)", while 3 deviations are shown
            // as 3.
            if (!voraussetzungen.WavRxRahmenPasst || voraussetzungen.WavRxAbweichungen > 0)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "WAV-RX",
                    "Warnung",
                    $"WAV-RX ist geprüft, aber mit {Math.Max(1, voraussetzungen.WavRxAbweichungen)} Abweichung(en).",
                    "Artefakt neu erzeugen oder Modus/WAV-RX prüfen.");
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "WAV-RX",
                "OK",
                "Die gespeicherte WAV demoduliert wieder zum erwarteten FB2-Rahmen.",
                "Kette bewerten und weitere echte RX-Nachweise vorbereiten.");
        }

        /// <summary>
        /// Checked in order PTT, CAT-PTT, then the TX lock; the first hit returns, so only one
        /// reason is reported even if several hold at once.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteTxSicherheit(Fb2MvpKettenstatusVoraussetzungen voraussetzungen)
        {
            if (voraussetzungen.PttAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "PTT ist aktiv.",
                    "PTT ausschalten, bevor FB2-MVP weiter geprüft wird.",
                    Blockierend: true);
            }

            if (voraussetzungen.EchteCatPttFreigegeben)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "Echte CAT-PTT ist freigegeben.",
                    "Für den FB2-MVP-Kettenstatus echte CAT-PTT sperren.",
                    Blockierend: true);
            }

            if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "TX-Sicherheit",
                    "Sperre",
                    "Produktiver FB2-TX ist nicht als gesperrt markiert.",
                    "FB2-TX-Sperre wieder aktivieren.",
                    Blockierend: true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "TX-Sicherheit",
                "OK",
                "Keine Wiedergabe, keine PTT und kein produktiver FB2-TX.",
                "FB2 bleibt lokal lauffähig, aber nicht für echten TX freigegeben.");
        }

        /// <summary>
        /// Priority is: chain runnable, then the first blocking Sperre, then the first Offen, then
        /// the first Warnung, then a generic re-check text.
        /// </summary>
        private static string BestimmeNaechsteAktion(bool lokalLauffaehig, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
        {
            if (lokalLauffaehig)
            {
                return "Nächster Schritt: echten RX-Nachweis mit Audioeingang und Gegenstation vorbereiten; produktiver FB2-TX bleibt gesperrt.";
            }

            // FirstOrDefault follows the list order built in Bewerte, so the lowest-numbered
            // matching point supplies the action.
            Fb2MvpBetriebsfreigabePunkt? sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            if (sperre is not null)
            {
                return sperre.NaechsteAktion;
            }

            Fb2MvpBetriebsfreigabePunkt? offen = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
            if (offen is not null)
            {
                return offen.NaechsteAktion;
            }

            Fb2MvpBetriebsfreigabePunkt? warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
            // The fallback text is used only when the chain is not runnable but no point matches
            // Sperre, Offen or Warnung.
            return warnung?.NaechsteAktion ?? "FB2-MVP-Kette erneut bewerten.";
        }

        /// <summary>
        /// The comparison ignores case, although every status in this class is created from the
        /// same fixed literals.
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

        private static bool IstSperre(string status)
        {
            return status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
        }
    }
}
