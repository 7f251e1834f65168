/*
 * Rates whether the first FB2-MVP operation may start, working only from a snapshot of settings
 * and device states passed in. Bewerte runs six checks in a fixed order: mode, audio input, audio
 * output, channel watch, PTT and RX evidence. Each check returns a numbered
 * Fb2MvpBetriebsfreigabePunkt with the status text "OK", "Warnung" or "Sperre", a message and a
 * next action. The counts of locks and warnings give the overall status, the summary and the next
 * action, while the two readiness flags are derived directly from the inputs.
 * Fb2MvpGegenstationsRxPruefung also reads MvpModi to accept received modes.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>FB2-MVP-Betriebsfreigabe: FSK/OFDM-RX, protokollierter Loopback und erster Rahmen-RX.</summary>
public static class Fb2MvpBetriebsfreigabePruefung
{
    /// <summary>
    /// The modes admitted for MVP operation. BewerteModus rejects every other mode with a blocking
    /// Sperre, and the counter-station check reuses this list for received frames.
    /// </summary>
    public static IReadOnlyList<Fb2UebertragungsModus> MvpModi { get; } =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
        Fb2UebertragungsModus.VierundsechzigMfsk,
        Fb2UebertragungsModus.OfdmRobust,
        Fb2UebertragungsModus.OfdmNormal,
        Fb2UebertragungsModus.OfdmSchnell,
    ];

    public static Fb2MvpBetriebsfreigabeErgebnis Bewerte(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        // The order matters: Bewerte reads punkte[0] as the mode result, and
        // BestimmeNaechsteAktion takes the first matching point, so earlier checks win when
        // several fail.
        var punkte = new List<Fb2MvpBetriebsfreigabePunkt>
        {
            BewerteModus(voraussetzungen),
            BewerteAudioRx(voraussetzungen),
            BewerteAudioTx(voraussetzungen),
            BewerteKanalwache(voraussetzungen),
            BewertePtt(voraussetzungen),
            BewerteRxNachweis(voraussetzungen),
        };

        // A point counts as a lock only when it is both blocking and has the status Sperre.
        var sperrungenAnzahl = punkte.Count(punkt => punkt.Blockierend && IstSperre(punkt.Status));
        var warnungenAnzahl = punkte.Count(punkt => IstWarnung(punkt.Status));
        // Any lock gives "gesperrt"; otherwise any warning gives "warnend bereit", so warnings
        // never lock. Example: a full buffer and a matching RX comparison, but with CAT-PTT
        // released, yield one PTT warning and the status "warnend bereit".
        var status = sperrungenAnzahl > 0
            ? "gesperrt"
            : warnungenAnzahl > 0
                ? "warnend bereit"
                : "bereit";
        // Relies on the mode point being first in punkte.
        var modusOk = IstOk(punkte[0].Status);
        // Feeds BereitFuerDauerRx, which needs only an allowed mode, a chosen and active audio
        // input and PTT off. A missing audio output or a disabled channel watch does not clear
        // this flag, even though either makes the overall status "gesperrt".
        var kontrolliertesAudioTestMoeglich = modusOk
                                             && voraussetzungen.AudioEingangGewaehlt
                                             && voraussetzungen.AudioEingangAktiv
                                             && !voraussetzungen.PttAktiv;
        // Feeds BereitFuerKontrolliertesTestaudio and is stricter than the PTT point: a released
        // real CAT-PTT is only a warning there, but it rules out test audio here.
        var kontrollierterRahmenTestMoeglich = modusOk
                                              && voraussetzungen.AudioAusgangGewaehlt
                                              && voraussetzungen.KanalpruefungAktiv
                                              && voraussetzungen.Fb1HorchfensterAktiv
                                              && !voraussetzungen.PttAktiv
                                              && !voraussetzungen.EchteCatPttFreigegeben;
        var naechsteAktion = BestimmeNaechsteAktion(status, punkte);
        // The OK count is derived as total minus locks minus warnings. Example: 6 points, 0 locks
        // and 2 warnings give "warnend bereit: 4/6 OK, 2 Warnung(en), 0 Sperre(n)."
        var zusammenfassung = $"FB2-MVP-Betriebsfreigabe {status}: {punkte.Count - sperrungenAnzahl - warnungenAnzahl}/{punkte.Count} OK, {warnungenAnzahl} Warnung(en), {sperrungenAnzahl} Sperre(n).";

        // ProduktiverTxBleibtGesperrt is true whatever the inputs are, and test audio readiness
        // also requires that no point locks.
        return new Fb2MvpBetriebsfreigabeErgebnis(
            Status: status,
            Kurzfassung: zusammenfassung,
            NaechsteAktion: naechsteAktion,
            BereitFuerDauerRx: kontrolliertesAudioTestMoeglich,
            BereitFuerKontrolliertesTestaudio: kontrollierterRahmenTestMoeglich && sperrungenAnzahl == 0,
            ProduktiverTxBleibtGesperrt: true,
            Punkte: punkte);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteModus(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        // Both catalogue entries are fetched before the checks because every message, including
        // the rejection texts, uses their display names.
        var modus = Fb2ModusKatalog.Hole(voraussetzungen.Modus);
        var profil = Fb2BetriebsprofilKatalog.Hole(voraussetzungen.Betriebsprofil);

        // MVP membership is checked before the profile, so a non-MVP mode is reported as outside
        // MVP even when the profile would permit it.
        if (!MvpModi.Contains(voraussetzungen.Modus))
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "01",
                "Modus",
                "Sperre",
                $"{modus.AnzeigeName} bleibt außerhalb des ersten FB2-MVP-Betriebs.",
                "Für den ersten lauffähigen FB2-Betrieb 2-FSK bis OFDM schnell passend zum Profil wählen.",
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

        return new Fb2MvpBetriebsfreigabePunkt(
            "01",
            "Modus",
            "OK",
            $"{modus.AnzeigeName} ist als FB2-MVP-Modus im Profil {profil.AnzeigeName} erlaubt.",
            "Dauer-RX oder kontrolliertes Testaudio passend zum Profil vorbereiten.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAudioRx(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AudioEingangGewaehlt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio-RX",
                "Sperre",
                "Kein Audioeingang gewählt.",
                "Windows-Audioeingang des FT-991A wählen.",
                Blockierend: true);
        }

        if (!voraussetzungen.AudioEingangAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio-RX",
                "Sperre",
                "Audioeingang ist gewählt, aber nicht aktiv.",
                "Audioeingang starten und RX-Puffer füllen.",
                Blockierend: true);
        }

        // Below 24,000 buffered samples the input only warns, and exactly 24,000 already counts as
        // OK. The OK text formats the count with group separators via N0.
        if (voraussetzungen.AudioPufferSamples < 24_000)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "02",
                "Audio-RX",
                "Warnung",
                "Audioeingang läuft, aber der FB2-RX-Puffer ist noch kurz.",
                "Kurz weiter empfangen lassen, dann FB2-RX erneut prüfen.",
                Blockierend: false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "02",
            "Audio-RX",
            "OK",
            $"Audioeingang aktiv, {voraussetzungen.AudioPufferSamples:N0} Sample(s) im Puffer.",
            "FB2-Dauer-RX kann als nächster Schritt angeschlossen werden.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteAudioTx(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        // Only whether an output is chosen is checked; nothing here asks whether it is active.
        if (!voraussetzungen.AudioAusgangGewaehlt)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "03",
                "Audio-TX",
                "Sperre",
                "Kein Audioausgang gewählt.",
                "Windows-Audioausgang des FT-991A wählen.",
                Blockierend: true);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "03",
            "Audio-TX",
            "OK",
            "Audioausgang ist gewählt.",
            "Kontrolliertes FB2-Testaudio bleibt ohne PTT möglich.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteKanalwache(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.KanalpruefungAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Kanalwache",
                "Sperre",
                "Frequenz-frei-Prüfung ist deaktiviert.",
                "Kanalprüfung aktivieren.",
                Blockierend: true);
        }

        // Channel check and FB1 listening window are both required. The channel check is tested
        // first, so when both are off only its message appears.
        if (!voraussetzungen.Fb1HorchfensterAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "04",
                "Kanalwache",
                "Sperre",
                "FB1-Horchfenster ist deaktiviert.",
                "Vor TX auf gültige FB1-/FB2-Rahmen hören; RX-Pegel allein zählt nicht.",
                Blockierend: true);
        }

        // The window length is clamped to 1..15 seconds for the message only, and the input value
        // stays unchanged. Example: 0 is shown as 1 s and 30 as 15 s.
        var fenster = Math.Clamp(voraussetzungen.Fb1HorchfensterSekunden, 1, 15);
        return new Fb2MvpBetriebsfreigabePunkt(
            "04",
            "Kanalwache",
            "OK",
            $"Vor TX ist ein {fenster}-s-Horchfenster aktiv; RX-Pegel ist nur Anzeige.",
            "Für FB2 als nächsten Schritt zusätzlich gültige FB2-Rahmen in die Kanalwache aufnehmen.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewertePtt(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        // Active PTT locks before the CAT-PTT release is even looked at. A released CAT-PTT on its
        // own is only a non-blocking warning here, unlike in the counter-station check.
        if (voraussetzungen.PttAktiv)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "PTT",
                "Sperre",
                "PTT ist aktiv.",
                "PTT auslösen und erst danach FB2 prüfen.",
                Blockierend: true);
        }

        if (voraussetzungen.EchteCatPttFreigegeben)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "05",
                "PTT",
                "Warnung",
                "Echte CAT-PTT ist freigegeben; Dauer-RX darf trotzdem laufen.",
                "Für Testaudio oder TX weiter die separate Sendesicherheitsprüfung verwenden.",
                Blockierend: false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "05",
            "PTT",
            "OK",
            "PTT ist aus und echte CAT-PTT bleibt gesperrt.",
            "FB2 kann kontrolliert ohne automatische Aussendung geprüft werden.",
            Blockierend: false);
    }

    private static Fb2MvpBetriebsfreigabePunkt BewerteRxNachweis(Fb2MvpBetriebsfreigabeVoraussetzungen voraussetzungen)
    {
        // A confirmed comparison wins over the expected-frame flag. This point never locks, and
        // without a matching comparison it always warns, so the overall status can then reach at
        // most "warnend bereit".
        if (voraussetzungen.LetzterRxVergleichPasst)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "RX-Nachweis",
                "OK",
                "Letzter FB2-RX-Vergleich passt zur Erwartung.",
                "Diesen Stand als Startpunkt für Dauer-RX verwenden.",
                Blockierend: false);
        }

        if (voraussetzungen.ErwarteterRxRahmenVorhanden)
        {
            return new Fb2MvpBetriebsfreigabePunkt(
                "06",
                "RX-Nachweis",
                "Warnung",
                "Ein erwarteter FB2-Rahmen ist vorhanden, aber noch nicht bestätigt.",
                "Audio-RX-Suche ausführen und Vergleich abwarten.",
                Blockierend: false);
        }

        return new Fb2MvpBetriebsfreigabePunkt(
            "06",
            "RX-Nachweis",
            "Warnung",
            "Noch kein bestätigter FB2-Testaudio-/RX-Rundlauf.",
            "Loopback, Testaudio und RX-Suche einmal geschlossen prüfen.",
            Blockierend: false);
    }

    private static string BestimmeNaechsteAktion(
        string status,
        IReadOnlyList<Fb2MvpBetriebsfreigabePunkt> punkte)
    {
        // Picks the first locking point in check order, or failing that the first warning, and
        // returns that point's own next action. Only when neither exists does the status choose
        // between the two fixed texts.
        var erste = punkte.FirstOrDefault(punkt => punkt.Blockierend && IstSperre(punkt.Status))
                    ?? punkte.FirstOrDefault(punkt => IstWarnung(punkt.Status));
        return erste is null
            ? status == "bereit"
                ? "Nächster Einzelschritt: FB2-Dauer-RX aus dem Audioeingang einschalten."
                : "FB2-MVP-Prüfpunkte nacharbeiten."
            : erste.NaechsteAktion;
    }

    /// <summary>
    /// Status comparisons ignore case, so "ok" or "SPERRE" are classified like the exact spellings.
    /// </summary>
    private static bool IstOk(string status) =>
        status.Equals("OK", StringComparison.OrdinalIgnoreCase);

    private static bool IstWarnung(string status) =>
        status.Equals("Warnung", StringComparison.OrdinalIgnoreCase);

    private static bool IstSperre(string status) =>
        status.Equals("Sperre", StringComparison.OrdinalIgnoreCase);
}
