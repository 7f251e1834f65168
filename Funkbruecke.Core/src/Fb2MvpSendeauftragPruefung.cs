/*
 * Checks whether an FB2 MVP transmit job may be noted as a dry job, meaning it is prepared but not
 * sent. Five helpers rate mode, audio, channel watch, PTT and the job itself, and each returns a
 * point with the status OK, Warnung or blocking Sperre. Bewerte counts Sperren and warnings,
 * derives "gesperrt", "warnend bereit" or "bereit" with a summary, and BestimmeNaechsteAktion
 * picks the action of the first Sperre or warning in list order. The mode check reads the mode and
 * profile catalogs and the MVP mode set of Fb2MvpBetriebsfreigabePruefung. All other checks use
 * only the passed preconditions.
 */
namespace Funkbruecke.Core.Kern
{
    public static class Fb2MvpSendeauftragPruefung
    {
        public static Fb2MvpSendeauftragErgebnis Bewerte(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            // The order of the list sets the action priority: a mode Sperre beats an audio Sperre,
            // and so on.
            List<Fb2MvpBetriebsfreigabePunkt> punkte =
            [
                BewerteModus(voraussetzungen),
                BewerteAudio(voraussetzungen),
                BewerteKanalwache(voraussetzungen),
                BewertePtt(voraussetzungen),
                BewerteTrockenenAuftrag(voraussetzungen)
            ];

            // Only blocking Sperren are counted; every Sperre built here sets Blockierend.
            int sperren = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            int warnungen = punkte.Count(punkt => IstWarnung(punkt.Status));
            // Example: no Sperre and one Warnung give "warnend bereit"; any Sperre gives
            // "gesperrt" even if warnings also exist.
            string status = sperren > 0 ? "gesperrt" : warnungen > 0 ? "warnend bereit" : "bereit";
            // The OK count is derived as the total minus Sperren minus warnings. This works
            // because every point here is a blocking Sperre, a Warnung or OK. Example: one Sperre
            // and one Warnung give "3/5 OK".
            string zusammenfassung = $"FB2-MVP-Sendeauftrag {status}: {punkte.Count - sperren - warnungen}/{punkte.Count} OK, {warnungen} Warnung(en), {sperren} Sperre(n).";

            // The fourth argument is sperren == 0, so a job with only warnings still counts as not
            // blocked.
            return new Fb2MvpSendeauftragErgebnis(
                status,
                zusammenfassung,
                BestimmeNaechsteAktion(status, punkte),
                sperren == 0,
                true,
                punkte);
        }

        /// <summary>
        /// Both catalog lookups run before any check, so the display names are available for every
        /// message.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteModus(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            Fb2ModusDefinition modus = Fb2ModusKatalog.Hole(voraussetzungen.Modus);
            Fb2BetriebsprofilDefinition profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);

            // The checks run in order: MVP mode set, then profile permission, then implementation.
            // The first failure returns, so an unimplemented mode that the profile forbids is
            // reported as a profile Sperre.
            if (!Fb2MvpBetriebsfreigabePruefung.MvpModi.Contains(voraussetzungen.Modus))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Modus",
                    "Sperre",
                    $"{modus.AnzeigeName} ist kein MVP-Sendemodus.",
                    "2-FSK bis OFDM schnell passend zum Profil wählen.",
                    Blockierend: true);
            }

            if (!Fb2BetriebsprofilKatalog.IstModusErlaubt(voraussetzungen.Betriebsprofil, voraussetzungen.Modus))
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Modus",
                    "Sperre",
                    $"{modus.AnzeigeName} ist im Profil {profil.AnzeigeName} gesperrt.",
                    "Profil oder Modus passend wählen.",
                    Blockierend: true);
            }

            if (!voraussetzungen.ModemImplementiert)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "01",
                    "Modus",
                    "Sperre",
                    $"{modus.AnzeigeName} ist noch nicht als Audio-Modem implementiert.",
                    "Implementierten MVP-Modus wählen.",
                    Blockierend: true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Modus",
                "OK",
                $"{modus.AnzeigeName} ist im Profil {profil.AnzeigeName} als MVP-Sendeauftrag vormerkbar.",
                "Sicherheitslage prüfen.");
        }

        /// <summary>
        /// A missing output device is checked before the sample data, so it takes precedence in the
        /// message.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteAudio(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.AudioAusgangGewaehlt)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Audio-TX",
                    "Sperre",
                    "Kein Audioausgang gewählt.",
                    "Windows-Audioausgang des FT-991A wählen.",
                    Blockierend: true);
            }

            // Either a zero or negative sample count or a zero or negative duration is enough for
            // the Sperre; both must be positive for OK.
            if (voraussetzungen.SampleAnzahl <= 0 || voraussetzungen.DauerSekunden <= 0)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "02",
                    "Audio-TX",
                    "Sperre",
                    "Für den FB2-Auftrag wurden keine Audio-Samples erzeugt.",
                    "Rahmen und Samples neu vorbereiten.",
                    Blockierend: true);
            }

            // N0 formats the count with the culture's digit grouping, and 0.0 rounds the duration
            // to one decimal place.
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio-TX",
                "OK",
                $"{voraussetzungen.SampleAnzahl:N0} Sample(s), {voraussetzungen.DauerSekunden:0.0} s vorbereitet.",
                "Noch keine Wiedergabe starten.");
        }

        /// <summary>
        /// Both the free-frequency check and the FB1 listening window must be active; the channel
        /// check is tested first.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            if (!voraussetzungen.KanalpruefungAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Kanalwache",
                    "Sperre",
                    "Frequenz-frei-Prüfung ist deaktiviert.",
                    "Kanalprüfung aktivieren.",
                    Blockierend: true);
            }

            if (!voraussetzungen.Fb1HorchfensterAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "03",
                    "Kanalwache",
                    "Sperre",
                    "FB1-Horchfenster ist deaktiviert.",
                    "Vor TX auf gültige FB1-/FB2-Rahmen hören; RX-Pegel allein zählt nicht.",
                    Blockierend: true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Kanalwache",
                "OK",
                "Kanalprüfung und FB1-Horchfenster sind aktiv.",
                "Vor echter Aussendung erneut horchen.");
        }

        /// <summary>
        /// Active PTT is reported before a released CAT-PTT, so only one reason appears when both
        /// hold.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewertePtt(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            if (voraussetzungen.PttAktiv)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "PTT",
                    "Sperre",
                    "PTT ist aktiv.",
                    "PTT ausschalten und Auftrag erneut prüfen.",
                    Blockierend: true);
            }

            if (voraussetzungen.EchteCatPttFreigegeben)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "04",
                    "PTT",
                    "Sperre",
                    "Echte CAT-PTT ist freigegeben.",
                    "Für den trockenen FB2-MVP-Auftrag echte CAT-PTT sperren.",
                    Blockierend: true);
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "PTT",
                "OK",
                "PTT ist aus und echte CAT-PTT bleibt gesperrt.",
                "Auftrag darf nur vorgemerkt werden.");
        }

        /// <summary>
        /// A released test audio blocks the job because it must stay dry, while an empty payload is
        /// only a Warnung. This check makes the first two outcomes possible.
        /// </summary>
        private static Fb2MvpBetriebsfreigabePunkt BewerteTrockenenAuftrag(Fb2MvpSendeauftragVoraussetzungen voraussetzungen)
        {
            if (voraussetzungen.TestaudioFreigegeben)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "Auftrag",
                    "Sperre",
                    "FB2-Testaudio ist freigegeben; der Auftrag soll aber nur trocken vorgemerkt werden.",
                    "Testaudio-Freigabe zurücknehmen und erneut prüfen.",
                    Blockierend: true);
            }

            // This is the only Warnung that this class can produce, so "warnend bereit" always
            // means an empty payload.
            if (voraussetzungen.NutzdatenBytes <= 0)
            {
                return new Fb2MvpBetriebsfreigabePunkt(
                    "05",
                    "Auftrag",
                    "Warnung",
                    "Der FB2-Auftrag enthält keine Nutzdaten.",
                    "Kurzen Testtext eintragen.");
            }

            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "Auftrag",
                "OK",
                $"{voraussetzungen.NutzdatenBytes} Nutzdatenbyte(s) als trockener FB2-Auftrag vorbereitet.",
                "Nicht in den produktiven Sendemotor übernehmen.");
        }

        /// <summary>
        /// The priority is the first blocking Sperre, then the first Warnung, then a text chosen by
        /// status.
        /// </summary>
        private static string BestimmeNaechsteAktion(string status, IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
        {
            Fb2MvpBetriebsfreigabePunkt? sperre = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status));
            if (sperre is not null)
            {
                return sperre.NaechsteAktion;
            }

            Fb2MvpBetriebsfreigabePunkt? warnung = punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
            if (warnung is not null)
            {
                return warnung.NaechsteAktion;
            }

            // When no Sperre and no Warnung exist, Bewerte has set status to "bereit", so the
            // first text is returned.
            return status == "bereit"
                ? "FB2-MVP-Auftrag ist trocken vormerkbar; produktiver TX bleibt gesperrt."
                : "FB2-MVP-Auftrag prüfen.";
        }

        /// <summary>
        /// The comparison ignores case and matches the fixed "Warnung" literal used by the helpers.
        /// </summary>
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
