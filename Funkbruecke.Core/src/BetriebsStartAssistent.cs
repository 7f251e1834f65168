/*
 * Decides whether operation may start by judging seven readiness areas from one prerequisites
 * object. Each area yields a step with status Ok, Warnung or Sperre, plus a description and a
 * recommendation. Bewerte collects the steps in a fixed order and ranks the worst status as the
 * overall result. It takes the next action from the first blocking step, or else from the first
 * warning. ErzeugeProbelaufFreigabe then turns such a result into a trial-run release: any block
 * refuses it, and warnings alone allow it with a count. No state is kept between calls.
 */
namespace Funkbruecke.Core.Kern;

public static class BetriebsStartAssistent
{
    public static BetriebsStartErgebnis Bewerte(BetriebsStartVoraussetzungen voraussetzungen)
    {
        // The list order matters because the first matching step supplies the next action.
        // Profile/frequency comes first, so a missing frequency outranks a missing audio output.
        var schritte = new List<BetriebsStartSchritt>
        {
            BewerteProfilUndFrequenz(voraussetzungen),
            BewerteSendesicherheit(voraussetzungen),
            BewerteCatUndPtt(voraussetzungen),
            BewerteAudioAusgang(voraussetzungen),
            BewerteAudioRx(voraussetzungen),
            BewerteKanalwaechter(voraussetzungen),
            BewerteSendeauftrag(voraussetzungen)
        };

        var status = ErmittleGesamtstatus(schritte);
        // Blocks win over warnings regardless of position. For example, if Audio-TX blocks and the
        // CAT step only warns, the Audio-TX recommendation is chosen even though the CAT step
        // comes earlier. With neither present, a fixed start hint is used.
        var naechsteAktion = schritte.FirstOrDefault(schritt => schritt.Status == BetriebsStartStatus.Sperre)?.Empfehlung
            ?? schritte.FirstOrDefault(schritt => schritt.Status == BetriebsStartStatus.Warnung)?.Empfehlung
            ?? "Betriebs-Probelauf starten.";

        return new BetriebsStartErgebnis(status, ErzeugeMeldung(status), naechsteAktion, schritte);
    }

    /// <summary>
    /// Recounts blocks and warnings from the steps instead of using the stored overall status. Both
    /// counts go into the returned record in every branch.
    /// </summary>
    public static BetriebsStartProbelaufFreigabe ErzeugeProbelaufFreigabe(BetriebsStartErgebnis ergebnis)
    {
        var sperren = ergebnis.Schritte.Count(schritt => schritt.Status == BetriebsStartStatus.Sperre);
        var warnungen = ergebnis.Schritte.Count(schritt => schritt.Status == BetriebsStartStatus.Warnung);

        // Any block refuses the trial run but still reports the warning count. For example, 1
        // block and 2 warnings give status Sperre, release false, warnings 2 and blocks 1.
        if (sperren > 0)
        {
            return new BetriebsStartProbelaufFreigabe(
                BetriebsStartStatus.Sperre,
                $"Probelauf gesperrt: {sperren} Sperre(n). Nächste Aktion: {ergebnis.NaechsteAktion}",
                false,
                warnungen,
                sperren);
        }

        // Warnings without blocks still grant the run; the message carries the count and the next
        // action.
        if (warnungen > 0)
        {
            return new BetriebsStartProbelaufFreigabe(
                BetriebsStartStatus.Warnung,
                $"Probelauf freigegeben mit {warnungen} Warnung(en). Nächste Aktion: {ergebnis.NaechsteAktion}",
                true,
                warnungen,
                sperren);
        }

        return new BetriebsStartProbelaufFreigabe(
            BetriebsStartStatus.Ok,
            "Probelauf freigegeben: Betriebsstart ist vollständig bereit.",
            true,
            warnungen,
            sperren);
    }

    /// <summary>
    /// The description is built first so that every outcome shows which profile and frequency were
    /// judged. A null, empty or whitespace name becomes a placeholder; any other name is trimmed.
    /// </summary>
    private static BetriebsStartSchritt BewerteProfilUndFrequenz(BetriebsStartVoraussetzungen voraussetzungen)
    {
        var beschreibung = (string.IsNullOrWhiteSpace(voraussetzungen.ProfilName)
            ? "Profil ohne Namen"
            : voraussetzungen.ProfilName.Trim())
            + ": "
            + voraussetzungen.FrequenzBeschreibung;

        // A missing frequency blocks before the band check, so the band flag is not consulted when
        // no value exists.
        if (voraussetzungen.FrequenzHz is null)
        {
            return new BetriebsStartSchritt(
                "Profil/Frequenz",
                BetriebsStartStatus.Sperre,
                beschreibung,
                "Frequenz als Hz, kHz oder MHz prüfen.");
        }

        if (!voraussetzungen.FrequenzImAmateurfunkbereich)
        {
            return new BetriebsStartSchritt(
                "Profil/Frequenz",
                BetriebsStartStatus.Sperre,
                beschreibung,
                "Amateurfunkbereich oder Profilfrequenz korrigieren.");
        }

        return new BetriebsStartSchritt("Profil/Frequenz", BetriebsStartStatus.Ok, beschreibung, "Profilfrequenz passt.");
    }

    /// <summary>
    /// Reads only one flag, and a false value blocks. The Ok outcome describes the step as free.
    /// </summary>
    private static BetriebsStartSchritt BewerteSendesicherheit(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.SendesicherheitOk)
        {
            return new BetriebsStartSchritt(
                "Sendesicherheit",
                BetriebsStartStatus.Sperre,
                "gesperrt",
                "Sicherheitswarnungen beheben, bevor gesendet wird.");
        }

        return new BetriebsStartSchritt("Sendesicherheit", BetriebsStartStatus.Ok, "frei", "PTT-Pfad bleibt überwacht.");
    }

    /// <summary>
    /// Only a connected CAT link together with released real PTT gives Ok. Every other combination
    /// warns but never blocks, so operation with simulated PTT stays possible.
    /// </summary>
    private static BetriebsStartSchritt BewerteCatUndPtt(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.CatVerbunden && voraussetzungen.EchtePttFreigegeben)
        {
            return new BetriebsStartSchritt(
                "FT-991A/CAT",
                BetriebsStartStatus.Ok,
                "CAT verbunden, echte PTT freigegeben",
                "FT-991A-Status vor Probelauf lesen.");
        }

        if (voraussetzungen.CatVerbunden)
        {
            return new BetriebsStartSchritt(
                "FT-991A/CAT",
                BetriebsStartStatus.Warnung,
                "CAT verbunden, PTT-Simulation",
                "Echte CAT-PTT erst nach Stationsprüfung freigeben.");
        }

        return new BetriebsStartSchritt(
            "FT-991A/CAT",
            BetriebsStartStatus.Warnung,
            "CAT nicht verbunden, PTT-Simulation",
            "FT-991A verbinden oder bewusste Simulation beibehalten.");
    }

    /// <summary>
    /// A missing output blocks, whereas a missing input on the receive side below only warns.
    /// </summary>
    private static BetriebsStartSchritt BewerteAudioAusgang(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.AudioAusgangVorhanden)
        {
            return new BetriebsStartSchritt(
                "Audio-TX",
                BetriebsStartStatus.Sperre,
                "kein Audioausgang",
                "Windows-Audioausgang wählen oder Gerät anschließen.");
        }

        return new BetriebsStartSchritt("Audio-TX", BetriebsStartStatus.Ok, "Audioausgang gewählt", "2-FSK-Ausgang ist sendebereit.");
    }

    /// <summary>
    /// All three flags must hold for Ok. After that, checks run from presence to activity, so the
    /// first missing link picks the recommendation: no input, then stopped input, then paused live
    /// RX. Every non-Ok outcome here is a warning.
    /// </summary>
    private static BetriebsStartSchritt BewerteAudioRx(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.AudioEingangVorhanden && voraussetzungen.AudioEingangAktiv && voraussetzungen.LiveRxAktiv)
        {
            return new BetriebsStartSchritt("Audio-RX", BetriebsStartStatus.Ok, "Eingang aktiv, Live-RX läuft", "RX-Puffer hört auf FB1-Rahmen.");
        }

        if (!voraussetzungen.AudioEingangVorhanden)
        {
            return new BetriebsStartSchritt(
                "Audio-RX",
                BetriebsStartStatus.Warnung,
                "kein Audioeingang",
                "Audioeingang wählen, damit FB1-Horchfenster und Live-RX arbeiten.");
        }

        if (!voraussetzungen.AudioEingangAktiv)
        {
            return new BetriebsStartSchritt("Audio-RX", BetriebsStartStatus.Warnung, "Audioeingang vorhanden, aber gestoppt", "Audioeingang starten.");
        }

        return new BetriebsStartSchritt("Audio-RX", BetriebsStartStatus.Warnung, "Audioeingang aktiv, Live-RX pausiert", "Live-2-FSK-RX aktivieren.");
    }

    /// <summary>
    /// Ok needs both the channel check and the listening window. When the channel check is off, the
    /// window flag is not looked at, and the last branch answers.
    /// </summary>
    private static BetriebsStartSchritt BewerteKanalwaechter(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (voraussetzungen.KanalPruefungAktiv && voraussetzungen.HorchfensterAktiv)
        {
            return new BetriebsStartSchritt("Kanalwächter", BetriebsStartStatus.Ok, "FB1-Horchfenster aktiv", "Vor TX wird auf gültige FB1-Rahmen gehört.");
        }

        if (voraussetzungen.KanalPruefungAktiv)
        {
            return new BetriebsStartSchritt("Kanalwächter", BetriebsStartStatus.Warnung, "Kanalprüfung ohne Horchfenster", "FB1-Horchfenster aktivieren.");
        }

        return new BetriebsStartSchritt("Kanalwächter", BetriebsStartStatus.Warnung, "Kanalprüfung deaktiviert", "Kanalprüfung und FB1-Horchfenster aktivieren.");
    }

    /// <summary>
    /// A missing transmittable frame only warns, so it never blocks the start on its own.
    /// </summary>
    private static BetriebsStartSchritt BewerteSendeauftrag(BetriebsStartVoraussetzungen voraussetzungen)
    {
        if (!voraussetzungen.SendeauftragVorhanden)
        {
            return new BetriebsStartSchritt("Erstes FB1-Paket", BetriebsStartStatus.Warnung, "kein sendefähiger Rahmen", "Betriebsstart-Paket vorbereiten.");
        }

        return new BetriebsStartSchritt("Erstes FB1-Paket", BetriebsStartStatus.Ok, "sendefähiger Rahmen vorhanden", "Probelauf oder Sendemotor kann übernehmen.");
    }

    /// <summary>
    /// Ranks Sperre above Warnung above Ok. An empty list would yield Ok.
    /// </summary>
    private static BetriebsStartStatus ErmittleGesamtstatus(IReadOnlyList<BetriebsStartSchritt> schritte)
    {
        if (schritte.Any(schritt => schritt.Status == BetriebsStartStatus.Sperre))
        {
            return BetriebsStartStatus.Sperre;
        }

        if (schritte.Any(schritt => schritt.Status == BetriebsStartStatus.Warnung))
        {
            return BetriebsStartStatus.Warnung;
        }

        return BetriebsStartStatus.Ok;
    }

    /// <summary>
    /// The discard branch covers enum values outside the three named states, such as a value cast
    /// from an integer.
    /// </summary>
    private static string ErzeugeMeldung(BetriebsStartStatus status)
    {
        return status switch
        {
            BetriebsStartStatus.Ok => "Betriebsstart bereit: Profil, FT-991A, Audio, Kanalwächter und FB1-Paket passen.",
            BetriebsStartStatus.Warnung => "Betriebsstart möglich, aber mit Warnhinweisen.",
            BetriebsStartStatus.Sperre => "Betriebsstart gesperrt: mindestens ein Pflichtpunkt ist nicht erfüllt.",
            _ => "Betriebsstart muss geprüft werden."
        };
    }
}
