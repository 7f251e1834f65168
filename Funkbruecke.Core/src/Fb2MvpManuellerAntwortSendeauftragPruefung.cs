/*
 * Decides whether a manually reserved FB2 ACK/NACK reply frame may move on to a supervised single
 * transmission, without sending anything. Bewerte decodes the reply frame once and hands the
 * decoded content to seven check methods in a fixed order: reservation, control frame,
 * mode/sequence, direction, channel watch, CAT/PTT and operator release. Each check returns one
 * numbered point with status "OK", "Offen" or "Sperre". Bewerte counts these statuses to derive an
 * overall status, a summary text and a next action, and returns them in one result record together
 * with the point list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern
{
    /// <summary>
    /// v0.9.157: Pure, nicht sendende Pruefung fuer einen manuellen FB2-ACK/NACK-Sendeauftrag.
    /// Keine Aussendung, kein PTT, kein CAT-TX, keine Datei- oder ZIP-Schreibvorgaenge.
    /// </summary>
    public static class Fb2MvpManuellerAntwortSendeauftragPruefung
    {
        /// <summary>
        /// The overall status is "gesperrt" if any blocking point is a "Sperre". It is "prüfbar
        /// gesperrt" only if the frame decoded and all seven points are "OK". Anything else is
        /// "offen". Even the best outcome is still not a send permission, because the result always
        /// passes false as its fifth argument.
        /// </summary>
        public static Fb2MvpManuellerAntwortSendeauftragErgebnis Bewerte(Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen)
        {
            // Decodes the frame once so that every check sees the same content. On failure the
            // content is null and the decoder's error text is kept, so the control-frame check can
            // report it.
            var inhalt = Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(voraussetzungen.AntwortRahmen, out var aufgedeckterInhalt, out var dekodierFehler)
                ? aufgedeckterInhalt
                : null;

            // The list order matters. BestimmeNaechsteAktion reports the first blocking point in
            // this order, so reordering the list changes which next action the operator sees.
            var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
            {
                BewerteVormerkung(voraussetzungen),
                BewerteSteuerrahmen(voraussetzungen, inhalt, dekodierFehler),
                BewerteModusUndSequenz(voraussetzungen, inhalt),
                BewerteRichtung(voraussetzungen, inhalt),
                BewerteKanalwache(voraussetzungen),
                BewerteCatPtt(voraussetzungen),
                BewerteFreigabe(voraussetzungen)
            };

            // Only a point that is both blocking and "Sperre" counts as a lock. Every "Sperre"
            // built in this class is blocking, but a case-insensitive status match is used for all
            // four counts.
            var sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            var warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
            var offen = punkte.Count(punkt => IstOffen(punkt.Status));
            var ok = punkte.Count(punkt => IstOk(punkt.Status));
            // The check on inhalt is repeated here because a missing or undecodable frame must
            // never reach the checkable state. The equality ok == punkte.Count already implies
            // that the other three counts are zero.
            var darfPruefung = inhalt is not null && sperren == 0 && warnungen == 0 && offen == 0 && ok == punkte.Count;
            // A lock wins over everything else. For example, points 01 OK, 02 Sperre and 03/04
            // Offen (a frame that did not decode) give "gesperrt", not "offen".
            var status = sperren > 0 ? "gesperrt" : darfPruefung ? "prüfbar gesperrt" : "offen";
            // The reply type shown in the texts comes from the decoded frame first, then from the
            // reservation, and falls back to the neutral "ACK/NACK" when neither is known.
            var antwortArt = inhalt is not null
                ? FormatiereRueckmeldung(inhalt.Art)
                : voraussetzungen.Vormerkung?.AntwortArt is { } vorgemerkteArt
                    ? FormatiereRueckmeldung(vorgemerkteArt)
                    : "ACK/NACK";
            // Computed after the status so that the fallback text can depend on it. The points
            // themselves take priority over that fallback.
            var naechsteAktion = BestimmeNaechsteAktion(status, punkte, antwortArt);
            var zusammenfassung = status switch
            {
                "prüfbar gesperrt" => $"FB2-MVP-manueller {antwortArt}-Sendeauftrag prüfbar: Vormerkung, Steuerrahmen, Richtung, Kanal, CAT/PTT und Bedienfreigabe passen; Einzelschuss bleibt in v0.9.157 gesperrt.",
                "gesperrt" => $"FB2-MVP-manueller {antwortArt}-Sendeauftrag gesperrt: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n).",
                _ => $"FB2-MVP-manueller ACK/NACK-Sendeauftrag offen: {ok}/{punkte.Count} OK, {offen} offen, {warnungen} Warnung(en), {sperren} Sperre(n)."
            };

            // The sixth argument is built from only three flags: CAT connected, CAT-PTT released
            // and PTT off. It does not consider the running send path or the other points. Type
            // and sequence prefer the decoded frame over the reservation. The frame text becomes
            // empty when no frame exists.
            return new Fb2MvpManuellerAntwortSendeauftragErgebnis(
                status,
                zusammenfassung,
                naechsteAktion,
                darfPruefung,
                false,
                voraussetzungen.CatVerbunden && voraussetzungen.EchteCatPttFreigegeben && !voraussetzungen.PttAktiv,
                (inhalt?.Art) ?? voraussetzungen.Vormerkung?.AntwortArt,
                (inhalt?.Sequenznummer) ?? voraussetzungen.Vormerkung?.Sequenznummer,
                voraussetzungen.AntwortRahmen?.RahmenText ?? string.Empty,
                punkte);
        }

        /// <summary>
        /// Point 01 checks that a reservation exists, is marked as ready, does not already claim a
        /// send permission, and keeps the automatic reply locked. The checks run in that order and
        /// the first failing check decides the point.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteVormerkung(Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen)
        {
            var vormerkung = voraussetzungen.Vormerkung;
            if (vormerkung is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Vormerkung",
                    "Offen",
                    "Noch keine manuell vorgemerkte FB2-ACK/NACK-Antwort vorhanden.",
                    "Zuerst ACK/NACK-Regel prüfen und Antwort vormerken.",
                    false);
            }

            // A reservation that is not yet ready inherits severity from its own points. If any of
            // them is a blocking "Sperre", this becomes a blocking "Sperre", otherwise a
            // non-blocking "Offen". In both cases the reservation's own next action is passed
            // through.
            if (!vormerkung.AntwortauftragVorgemerkt)
            {
                var hatSperre = vormerkung.Punkte.Any(punkt => punkt.Blockierend && IstSperre(punkt.Status));
                return hatSperre
                    ? new Fb2MvpBetriebsfreigabePunkt("01", "Vormerkung", "Sperre", "Die manuelle Antwortvormerkung ist gesperrt.", vormerkung.NaechsteAktion, true)
                    : new Fb2MvpBetriebsfreigabePunkt("01", "Vormerkung", "Offen", "Die manuelle Antwortvormerkung ist noch nicht bereit.", vormerkung.NaechsteAktion, false);
            }

            // A reservation that already reports it may send manually counts as inconsistent with
            // this stage and locks the point, even though everything else about it is ready.
            if (vormerkung.DarfManuellSenden)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Vormerkung",
                    "Sperre",
                    "Die Vormerkung meldet bereits eine Sendefreigabe; das passt nicht zur MVP-Sicherheitsstufe.",
                    "Antwortvormerkung neu bewerten und Sendeweg getrennt prüfen.",
                    true);
            }

            // The reservation must explicitly confirm that automatic replies stay locked. A
            // missing confirmation is treated like a violation, not as an open item.
            if (!vormerkung.AutomatischeAntwortBleibtGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Vormerkung",
                    "Sperre",
                    "Die automatische Antwort ist nicht als gesperrt markiert.",
                    "Automatische Antwortlogik sperren und Vormerkung neu erzeugen.",
                    true);
            }

            var antwortart = vormerkung.AntwortArt is { } art ? FormatiereRueckmeldung(art) : "ACK/NACK";
            // The sequence is formatted with the invariant culture so the text does not depend on
            // the machine's locale. A missing sequence prints as "-".
            var sequenz = vormerkung.Sequenznummer?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "-";
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Vormerkung",
                "OK",
                $"{antwortart}-Vormerkung für Sequenz {sequenz} liegt vor; Automatik bleibt gesperrt.",
                "Steuerrahmen und Sendeauftrag prüfen.",
                false);
        }

        /// <summary>
        /// Point 02 checks the reply frame itself. A missing frame is only "Offen". A frame of the
        /// wrong kind, one that does not decode, one whose type contradicts the reservation, or one
        /// that does not lock automation becomes a blocking "Sperre".
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteSteuerrahmen(
            Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen,
            Fb2MvpRueckmeldungInhalt? inhalt,
            string? dekodierFehler)
        {
            if (voraussetzungen.AntwortRahmen is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Offen",
                    "Noch kein FB2-ACK/NACK-Steuerrahmen für den manuellen Sendeauftrag vorhanden.",
                    "ACK/NACK-Regel erneut prüfen und Antwort vormerken.",
                    false);
            }

            if (voraussetzungen.AntwortRahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    $"Antwortauftrag enthält {voraussetzungen.AntwortRahmen.Kopf.Art}, erwartet wird Steuerung.",
                    "Nur ACK/NACK-Steuerrahmen als Antwortauftrag zulassen.",
                    true);
            }

            // This is reached only when a control frame exists but did not decode. The decoder's
            // error text becomes the point's message.
            if (inhalt is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    dekodierFehler,
                    "ACK/NACK-Steuerrahmen neu erzeugen.",
                    true);
            }

            // The type is compared only if the reservation names one. A reservation without a type
            // accepts either ACK or NACK here.
            if (voraussetzungen.Vormerkung?.AntwortArt is { } erwarteterArt && inhalt.Art != erwarteterArt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    $"Steuerrahmen enthält {FormatiereRueckmeldung(inhalt.Art)}, Vormerkung erwartet {FormatiereRueckmeldung(erwarteterArt)}.",
                    "ACK/NACK-Vormerkung und Steuerrahmen neu synchronisieren.",
                    true);
            }

            // The decoded payload must itself carry the automation-locked marker. The same flag on
            // the reservation, checked in point 01, is not enough on its own.
            if (!inhalt.AutomatikGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Steuerrahmen",
                    "Sperre",
                    "ACK/NACK-Nutzlast markiert die Automatik nicht als gesperrt.",
                    "Nur Steuerrahmen mit AUTOMATIK=GESPERRT zulassen.",
                    true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Steuerrahmen",
                "OK",
                $"{FormatiereRueckmeldung(inhalt.Art)}-Steuerrahmen ist dekodierbar und als manuelle Antwort markiert.",
                "Modus und Sequenz prüfen.",
                false);
        }

        /// <summary>
        /// Point 03 cross-checks the frame header mode against the allowed MVP modes and the
        /// operating profile. It then compares payload mode and sequence with the header, and the
        /// sequence with the reservation.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteModusUndSequenz(
            Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen,
            Fb2MvpRueckmeldungInhalt? inhalt)
        {
            if (voraussetzungen.AntwortRahmen is null || inhalt is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt("03", "Modus/Sequenz", "Offen", "Noch kein Modus- und Sequenzbezug auswertbar.", "Gültigen ACK/NACK-Steuerrahmen vormerken.", false);
            }

            // Both catalog lookups run before the mode check because the lock message needs the
            // display names of the mode and the profile.
            var modus = voraussetzungen.AntwortRahmen.Kopf.Modus;
            var definition = Fb2ModusKatalog.Hole(modus);
            var profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);

            // The mode must pass both filters: it must be one of the MVP modes and be allowed in
            // the chosen profile. Failing either one locks the point.
            if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(modus) || !Fb2BetriebsprofilKatalog.IstModusErlaubt(voraussetzungen.Betriebsprofil, modus))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Modus/Sequenz",
                    "Sperre",
                    $"{definition.AnzeigeName} ist im Profil {profil.AnzeigeName} für manuelle ACK/NACK-Antworten nicht zulässig.",
                    "Profil oder Antwortmodus passend wählen.",
                    true);
            }

            // A blank payload mode name is not compared at all. Otherwise it must equal the
            // catalog short name of the header mode, ignoring case.
            if (!string.IsNullOrWhiteSpace(inhalt.ModusKurzname) && !inhalt.ModusKurzname.Equals(definition.Kurzname, StringComparison.OrdinalIgnoreCase))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Modus/Sequenz",
                    "Sperre",
                    $"Payload-Modus {inhalt.ModusKurzname} passt nicht zum Rahmenmodus {definition.Kurzname}.",
                    "ACK/NACK-Steuerrahmen neu erzeugen.",
                    true);
            }

            // The payload sequence must equal the header sequence. For example, header 7 with
            // payload 8 locks the point before the reservation is consulted.
            if (inhalt.Sequenznummer != voraussetzungen.AntwortRahmen.Kopf.Sequenznummer)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Modus/Sequenz",
                    "Sperre",
                    $"Payload-Sequenz {inhalt.Sequenznummer} passt nicht zur Rahmen-Sequenz {voraussetzungen.AntwortRahmen.Kopf.Sequenznummer}.",
                    "ACK/NACK-Steuerrahmen verwerfen und neu erzeugen.",
                    true);
            }

            // The sequence is checked against the reservation only if the reservation has one. For
            // example, header and payload 7 with reservation 8 give "ACK/NACK-Sequenz 7 passt
            // nicht zur Vormerkung 8".
            if (voraussetzungen.Vormerkung?.Sequenznummer is { } vormerkungsSequenz && inhalt.Sequenznummer != vormerkungsSequenz)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Modus/Sequenz",
                    "Sperre",
                    $"ACK/NACK-Sequenz {inhalt.Sequenznummer} passt nicht zur Vormerkung {vormerkungsSequenz}.",
                    "Vormerkung und Steuerrahmen neu aufbauen.",
                    true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Modus/Sequenz",
                "OK",
                $"{definition.AnzeigeName}, Sequenz {inhalt.Sequenznummer} und Profil {profil.AnzeigeName} passen.",
                "Richtung prüfen.",
                false);
        }

        /// <summary>
        /// Point 04 verifies that the reply travels back the way the original frame came. The
        /// checks run in order: plausible callsigns, sender differs from receiver, configured own
        /// station and counter station, and finally the reversed original direction.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteRichtung(
            Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen,
            Fb2MvpRueckmeldungInhalt? inhalt)
        {
            if (voraussetzungen.AntwortRahmen is null || inhalt is null)
            {
                return new Fb2MvpBetriebsfreigabePunkt("04", "Richtung", "Offen", "Noch keine ACK/NACK-Richtung auswertbar.", "Gültigen Steuerrahmen vormerken.", false);
            }

            var kopf = voraussetzungen.AntwortRahmen.Kopf;
            // The plausibility check runs first, so the later comparisons never operate on empty
            // or "UNBEKANNT" header callsigns.
            if (!IstRufzeichenPlausibel(kopf.Absender) || !IstRufzeichenPlausibel(kopf.Empfaenger))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Richtung",
                    "Sperre",
                    $"Unplausible ACK/NACK-Richtung: {kopf.Absender} → {kopf.Empfaenger}.",
                    "Rufzeichenkonfiguration prüfen.",
                    true);
            }

            // Comparison uses trimmed, upper-cased callsigns, so " abc" and "ABC" count as
            // identical here.
            if (IstGleichesRufzeichen(kopf.Absender, kopf.Empfaenger))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Richtung",
                    "Sperre",
                    "Absender und Empfänger des ACK/NACK-Steuerrahmens sind identisch.",
                    "Gegenstation und eigenes Rufzeichen korrigieren.",
                    true);
            }

            // The own station is compared only when it is configured. A blank configuration skips
            // this check instead of locking the point.
            if (!string.IsNullOrWhiteSpace(voraussetzungen.EigeneStation) && !IstGleichesRufzeichen(kopf.Absender, voraussetzungen.EigeneStation))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Richtung",
                    "Sperre",
                    $"ACK/NACK-Absender {kopf.Absender} passt nicht zur eigenen Station {NormalisiereRufzeichen(voraussetzungen.EigeneStation)}.",
                    "Eigenes Rufzeichen prüfen.",
                    true);
            }

            if (!string.IsNullOrWhiteSpace(voraussetzungen.Gegenstation) && !IstGleichesRufzeichen(kopf.Empfaenger, voraussetzungen.Gegenstation))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Richtung",
                    "Sperre",
                    $"ACK/NACK-Empfänger {kopf.Empfaenger} passt nicht zur Gegenstation {NormalisiereRufzeichen(voraussetzungen.Gegenstation)}.",
                    "Gegenstation prüfen.",
                    true);
            }

            // The reply must reverse the original frame. If the counter station B sent to us as A
            // (ORIG B → A), the reply header must read A → B. A header of A → C fails even when C
            // passed the optional counter-station check.
            if (!IstGleichesRufzeichen(inhalt.OriginalAbsender, kopf.Empfaenger) || !IstGleichesRufzeichen(inhalt.OriginalEmpfaenger, kopf.Absender))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "Richtung",
                    "Sperre",
                    $"ORIG {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger} passt nicht zum Rückweg {kopf.Absender} → {kopf.Empfaenger}.",
                    "ACK/NACK nur als Antwort auf den letzten Gegenstationsrahmen verwenden.",
                    true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Richtung",
                "OK",
                $"Rückweg {kopf.Absender} → {kopf.Empfaenger} passt zu ORIG {inhalt.OriginalAbsender} → {inhalt.OriginalEmpfaenger}.",
                "Kanalwache prüfen.",
                false);
        }

        /// <summary>
        /// Point 05 needs three flags: channel check enabled, FB1 listening window enabled, and
        /// channel currently free. The first missing flag decides the message, and every failure is
        /// a blocking "Sperre".
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.KanalpruefungAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt("05", "Kanalwache", "Sperre", "Frequenz-frei-Prüfung ist deaktiviert.", "Kanalprüfung aktivieren; vor jeder Aussendung auf FB1-/FB2-Rahmen hören.", true);
            }

            if (!voraussetzungen.Fb1HorchfensterAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt("05", "Kanalwache", "Sperre", "FB1-Horchfenster ist deaktiviert.", "FB1-Horchfenster aktivieren; RX-Pegel allein genügt nicht.", true);
            }

            if (!voraussetzungen.KanalAktuellFrei)
            {
                return new Fb2MvpBetriebsfreigabePunkt("05", "Kanalwache", "Sperre", "Der Kanal gilt aktuell nicht als frei oder es läuft noch eine Wartezeit.", "Warten, bis Kanalwächter und Horchfenster frei melden.", true);
            }

            return new Fb2MvpBetriebsfreigabePunkt("05", "Kanalwache", "OK", "Kanalprüfung, FB1-Horchfenster und aktuelle Frei-Meldung passen.", "CAT/PTT-Bereitschaft prüfen.", false);
        }

        /// <summary>
        /// Point 06 locks on the first problem found: active PTT, CAT not connected, CAT-PTT not
        /// released, or another send path running.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteCatPtt(Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen)
        {
            // An active PTT is checked first, so it is reported even when CAT is also
            // disconnected.
            if (voraussetzungen.PttAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt("06", "CAT/PTT", "Sperre", "PTT ist bereits aktiv.", "PTT ausschalten und Antwortauftrag neu prüfen.", true);
            }

            if (!voraussetzungen.CatVerbunden)
            {
                return new Fb2MvpBetriebsfreigabePunkt("06", "CAT/PTT", "Sperre", "CAT ist nicht verbunden.", "FT-991A per CAT verbinden, bevor ein manueller Antwortauftrag sendbar werden kann.", true);
            }

            if (!voraussetzungen.EchteCatPttFreigegeben)
            {
                return new Fb2MvpBetriebsfreigabePunkt("06", "CAT/PTT", "Sperre", "Echte CAT-PTT ist noch nicht bewusst freigegeben.", "CAT-PTT für den beaufsichtigten Antwortauftrag bewusst freigeben.", true);
            }

            if (voraussetzungen.SendemotorLaeuft)
            {
                return new Fb2MvpBetriebsfreigabePunkt("06", "CAT/PTT", "Sperre", "Ein anderer Sendepfad läuft bereits.", "Laufenden Sendepfad beenden und Antwortauftrag erneut prüfen.", true);
            }

            return new Fb2MvpBetriebsfreigabePunkt("06", "CAT/PTT", "OK", "CAT ist verbunden, PTT ist aus, CAT-PTT ist bewusst freigegeben und kein anderer Sendepfad läuft.", "Letzte Bedienfreigabe prüfen.", false);
        }

        /// <summary>
        /// Point 07 needs the operator's reply-TX release to be set, and productive FB2
        /// transmission to stay explicitly locked.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteFreigabe(Fb2MvpManuellerAntwortSendeauftragVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.BedienfreigabeAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt("07", "Bedienfreigabe", "Sperre", "Die manuelle Antwort-TX-Freigabe ist nicht gesetzt.", "Antwort-TX-Freigabe bewusst setzen und erneut prüfen.", true);
            }

            // A set operator release is not enough on its own. This flag must also confirm that
            // productive transmission stays locked, otherwise the point is a "Sperre".
            if (!voraussetzungen.ProduktiverTxBleibtGesperrt)
            {
                return new Fb2MvpBetriebsfreigabePunkt("07", "Bedienfreigabe", "Sperre", "Produktiver FB2-TX ist nicht als gesperrt markiert.", "Produktiven TX gesperrt lassen; nur beaufsichtigten MVP-Pfad prüfen.", true);
            }

            return new Fb2MvpBetriebsfreigabePunkt("07", "Bedienfreigabe", "OK", "Manuelle Bedienfreigabe ist gesetzt; produktiver TX bleibt gesperrt.", "Nächster Schritt bereitet den beaufsichtigten ACK/NACK-Einzelschuss vor.", false);
        }

        /// <summary>
        /// Picks the next action in priority order: the first blocking lock in list order, then the
        /// first open point, then a status-based text. For example, if 02 is "Offen" and 05 is
        /// "Sperre", the channel-watch action wins.
        /// </summary>
        private static string BestimmeNaechsteAktion(string status, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte, string art)
        {
            // Only blocking locks are considered here, matching how Bewerte counts locks.
            var sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            if (sperre is not null)
            {
                return sperre.NaechsteAktion;
            }

            // Open points are considered only when no lock exists, so an earlier open point never
            // hides a later lock.
            var offener = punkte.FirstOrDefault(punkt => IstOffen(punkt.Status));
            if (offener is not null)
            {
                return offener.NaechsteAktion;
            }

            // In the checkable state the text still says not to send yet. Any other status falls
            // back to asking for a new check.
            return status switch
            {
                "prüfbar gesperrt" => $"Manuellen {art}-Sendeauftrag als nächstes in einen beaufsichtigten Einzelschuss überführen; jetzt noch nicht senden.",
                _ => "Manuellen FB2-ACK/NACK-Sendeauftrag erneut prüfen."
            };
        }

        /// <summary>
        /// Every value other than Nack is shown as "ACK", so any further enum member would display
        /// as ACK.
        /// </summary>
        private static string FormatiereRueckmeldung(Fb2MvpRueckmeldungArt art)
            => art == Fb2MvpRueckmeldungArt.Nack ? "NACK" : "ACK";

        /// <summary>
        /// For example, " ab " normalizes to "AB" (length 2) and fails. "ABC" passes, and
        /// "unbekannt" fails in any casing.
        /// </summary>
        private static bool IstRufzeichenPlausibel(string? rufzeichen)
        {
            var normalisiert = NormalisiereRufzeichen(rufzeichen);
            return normalisiert.Length >= 3 && !normalisiert.Equals("UNBEKANNT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both sides are normalized first, so two null or blank callsigns compare as equal. The
        /// plausibility check above keeps that from passing for header callsigns.
        /// </summary>
        private static bool IstGleichesRufzeichen(string? links, string? rechts)
            => NormalisiereRufzeichen(links).Equals(NormalisiereRufzeichen(rechts), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null becomes an empty string, so callers can use Length and Equals without null checks.
        /// </summary>
        private static string NormalisiereRufzeichen(string? rufzeichen)
            => (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();

        /// <summary>
        /// All four helpers ignore case, so "ok" or "SPERRE" from another producer of points is
        /// counted the same way.
        /// </summary>
        private static bool IstOk(string status) => status.Equals("OK", StringComparison.OrdinalIgnoreCase);
        private static bool IstOffen(string status) => status.Equals("Offen", StringComparison.OrdinalIgnoreCase);
        private static bool IstWarnung(string status) => status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);
        private static bool IstSperre(string status) => status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
    }
}
