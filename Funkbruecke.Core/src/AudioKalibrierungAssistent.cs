/*
 * Turns one snapshot of audio devices, input level, peak and FB1 receive quality into a
 * calibration verdict made of six rated checks. Bewerte runs the checks in a fixed order: devices,
 * input run, live RX, level, level reserve, then FB1-RX. Each check is a static helper that reads
 * only its arguments. It then reduces them to one overall status and takes the next action from
 * the first blocking check, or else from the first warning. No state is kept between calls.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Fasst den Audio-/RX-Istzustand zu einer kurzen Kalibiriervorschlagung zusammen.
/// </summary>
public sealed record AudioKalibrierungErgebnis(
    AudioKalibrierungStatus Gesamtstatus,
    string Meldung,
    string NaechsteAktion,
    IReadOnlyList<AudioKalibrierungEintrag> Eintraege)
{
    /// <summary>
    /// Only Sperre makes this false, so a result that carries only warnings still counts as ready
    /// for RX.
    /// </summary>
    public bool IstRxBetriebsbereit => Gesamtstatus != AudioKalibrierungStatus.Sperre;
}

/// <summary>
/// Tiefer Alltagsmodul für Audio-/RX-Bereitschaft ohne Oberflächenlogik.
/// </summary>
public static class AudioKalibrierungAssistent
{
    /// <summary>
    /// A null messwerte throws NullReferenceException on the first property read, because nothing
    /// checks it first.
    /// </summary>
    public static AudioKalibrierungErgebnis Bewerte(AudioKalibrierungMesswerte messwerte)
    {
        // The order of this list sets priority for the next action. If the output is missing and
        // the signal also clips, both entries are Sperre, and the device recommendation wins
        // because it comes first.
        var eintraege = new List<AudioKalibrierungEintrag>
        {
            BewerteAudioGeraete(messwerte.AudioEingangVorhanden, messwerte.AudioAusgangVorhanden),
            BewerteEingangslauf(messwerte.AudioEingangVorhanden, messwerte.AudioEingangAktiv),
            BewerteLiveRx(messwerte.AudioEingangAktiv, messwerte.LiveRxAktiv),
            BewertePegel(messwerte.AudioEingangAktiv, messwerte.AudioPegelProzent, messwerte.AudioSpitzenwertProzent),
            BewertePegelreserve(messwerte.AudioEingangAktiv, messwerte.AudioPegelProzent, messwerte.AudioSpitzenwertProzent),
            BewerteRxQualitaet(messwerte.RxQualitaetProzent, messwerte.LiveFb1RahmenGehoert)
        };

        var gesamtstatus = ErmittleGesamtstatus(eintraege);
        // Any blocking recommendation beats every warning, even one earlier in the list. The fixed
        // text is used only when no entry is Sperre or Warnung.
        var naechsteAktion = eintraege
                .FirstOrDefault(eintrag => eintrag.Status == AudioKalibrierungStatus.Sperre)?.Empfehlung
            ?? eintraege.FirstOrDefault(eintrag => eintrag.Status == AudioKalibrierungStatus.Warnung)?.Empfehlung
            ?? "Audio-/RX-Pfad ist kalibriert.";

        return new AudioKalibrierungErgebnis(
            gesamtstatus,
            ErzeugeMeldung(gesamtstatus),
            naechsteAktion,
            eintraege);
    }

    /// <summary>
    /// A missing output blocks whether or not the input exists, and the Wert text tells the two
    /// cases apart. A missing input alone is only a warning.
    /// </summary>
    private static AudioKalibrierungEintrag BewerteAudioGeraete(bool eingangVorhanden, bool ausgangVorhanden)
    {
        if (eingangVorhanden && ausgangVorhanden)
            return new AudioKalibrierungEintrag("Audio-Geräte", AudioKalibrierungStatus.Ok, "Ein- und Ausgang gewählt", "Gerätepfad ist vollständig.");

        if (!ausgangVorhanden)
            return new AudioKalibrierungEintrag("Audio-Geräte", AudioKalibrierungStatus.Sperre, eingangVorhanden ? "Ausgang fehlt" : "Ein- und Ausgang fehlen", "Audioausgang für 2-FSK-TX wählen.");

        return new AudioKalibrierungEintrag("Audio-Geräte", AudioKalibrierungStatus.Warnung, "Eingang fehlt", "Audioeingang für Live-RX und FB1-Horchfenster wählen.");
    }

    /// <summary>
    /// A missing input is reported here and again, as a warning, by the later level checks, so one
    /// cause can produce several entries.
    /// </summary>
    private static AudioKalibrierungEintrag BewerteEingangslauf(bool eingangVorhanden, bool eingangAktiv)
    {
        if (!eingangVorhanden)
            return new AudioKalibrierungEintrag("Audioeingang", AudioKalibrierungStatus.Warnung, "nicht gewählt", "Audioeingang auswählen.");

        if (!eingangAktiv)
            return new AudioKalibrierungEintrag("Audioeingang", AudioKalibrierungStatus.Warnung, "gestoppt", "Audioeingang starten.");

        return new AudioKalibrierungEintrag("Audioeingang", AudioKalibrierungStatus.Ok, "aktiv", "Eingang hört mit.");
    }

    private static AudioKalibrierungEintrag BewerteLiveRx(bool eingangAktiv, bool liveRxAktiv)
    {
        // When the input is not running, this reports "wartet" whatever liveRxAktiv says.
        if (!eingangAktiv)
            return new AudioKalibrierungEintrag("Live-RX", AudioKalibrierungStatus.Warnung, "wartet", "Zuerst Audioeingang starten.");

        if (!liveRxAktiv)
            return new AudioKalibrierungEintrag("Live-RX", AudioKalibrierungStatus.Warnung, "pausiert", "Live-2-FSK-RX aktivieren.");

        return new AudioKalibrierungEintrag("Live-RX", AudioKalibrierungStatus.Ok, "aktiv", "FB1-Suche läuft im RX-Puffer.");
    }

    private static AudioKalibrierungEintrag BewertePegel(bool eingangAktiv, int pegelProzent, int spitzenwertProzent)
    {
        if (!eingangAktiv)
            return new AudioKalibrierungEintrag("Pegel", AudioKalibrierungStatus.Warnung, "nicht messbar", "Audioeingang starten und Pegel beobachten.");

        // Clipping is tested first, so it blocks before any lower-level warning can match. With
        // level 50 and peak 97 the result is Sperre. The same peak also blocks in
        // BewertePegelreserve.
        if (spitzenwertProzent >= 96 || pegelProzent >= 96)
            return new AudioKalibrierungEintrag(
                "Pegel",
                AudioKalibrierungStatus.Sperre,
                $"{pegelProzent} %, Spitze {spitzenwertProzent} %",
                "Eingangspegel oder Gain senken, Clipping vermeiden.");

        // Level 0 or 1, or a negative value, points to a silent or wrong input. Levels 2 to 8 fall
        // through to the gentler "raise slightly" hint below.
        if (pegelProzent <= 1)
            return new AudioKalibrierungEintrag("Pegel", AudioKalibrierungStatus.Warnung, $"{pegelProzent} %, Spitze {spitzenwertProzent} %", "Stummen oder falschen Audioeingang prüfen.");

        if (pegelProzent < 9)
            return new AudioKalibrierungEintrag("Pegel", AudioKalibrierungStatus.Warnung, $"{pegelProzent} %, Spitze {spitzenwertProzent} %", "Eingangspegel oder NF-Ausgang leicht anheben.");

        // This catches level 82 to 95, or peak 90 to 95. For example, level 60 with peak 92 gives
        // a warning.
        if (pegelProzent >= 82 || spitzenwertProzent >= 90)
            return new AudioKalibrierungEintrag("Pegel", AudioKalibrierungStatus.Warnung, $"{pegelProzent} %, Spitze {spitzenwertProzent} %", "Pegel ist hoch, mehr Reserve einplanen.");

        // Ok means a level from 9 to 81 with a peak below 90.
        return new AudioKalibrierungEintrag("Pegel", AudioKalibrierungStatus.Ok, $"{pegelProzent} %, Spitze {spitzenwertProzent} %", "Pegel liegt im Kalibrierbereich.");
    }

    private static AudioKalibrierungEintrag BewertePegelreserve(bool eingangAktiv, int pegelProzent, int spitzenwertProzent)
    {
        if (!eingangAktiv)
            return new AudioKalibrierungEintrag("Pegelreserve", AudioKalibrierungStatus.Warnung, "nicht messbar", "Audioeingang starten, dann Reserve prüfen.");

        // The clamp keeps the reserve between 0 and 100 for peaks outside that range: peak 120
        // gives 0, and peak −5 gives 100.
        var reserve = Math.Clamp(100 - spitzenwertProzent, 0, 100);

        // This tests the raw peak, not the reserve. Peak 96 gives reserve 4 and is blocked here
        // instead of reaching the reserve-below-12 warning.
        if (spitzenwertProzent >= 96)
            return new AudioKalibrierungEintrag("Pegelreserve", AudioKalibrierungStatus.Sperre, $"{reserve} % Reserve", "Mehr Abstand zu Clipping schaffen.");

        // A reserve below 12 means a peak from 89 to 95. Peak 90 gives reserve 10 and a warning.
        if (reserve < 12)
            return new AudioKalibrierungEintrag("Pegelreserve", AudioKalibrierungStatus.Warnung, $"{reserve} % Reserve", "NF-Pegel oder Gain etwas senken.");

        // Both values must be low. Level 10 with peak 20 gives reserve 80 and a warning, while
        // level 10 with peak 30 passes as Ok.
        if (pegelProzent < 12 && spitzenwertProzent < 25)
            return new AudioKalibrierungEintrag("Pegelreserve", AudioKalibrierungStatus.Warnung, $"{reserve} % Reserve, Signal niedrig", "Mehr Nutzsignal an den Audioeingang bringen.");

        return new AudioKalibrierungEintrag("Pegelreserve", AudioKalibrierungStatus.Ok, $"{reserve} % Reserve", "Genug Reserve für kurze Spitzen vorhanden.");
    }

    private static AudioKalibrierungEintrag BewerteRxQualitaet(int? rxQualitaetProzent, bool liveFb1RahmenGehoert)
    {
        // A quality value that has never been measured only warns, so it cannot block calibration
        // on its own.
        if (!rxQualitaetProzent.HasValue)
            return new AudioKalibrierungEintrag("FB1-RX", AudioKalibrierungStatus.Warnung, "nicht geprüft", "Loopback oder Live-FB1-Rahmen prüfen.");

        // Quality of 75 or more is Ok only when a live FB1 frame was also heard. Loopback alone
        // drops to the warning below.
        if (rxQualitaetProzent >= 75 && liveFb1RahmenGehoert)
            return new AudioKalibrierungEintrag("FB1-RX", AudioKalibrierungStatus.Ok, $"{rxQualitaetProzent} %, Live-FB1 gehört", "Demodulator und Live-RX arbeiten.");

        if (rxQualitaetProzent >= 75)
            return new AudioKalibrierungEintrag("FB1-RX", AudioKalibrierungStatus.Warnung, $"{rxQualitaetProzent} %, nur Loopback", "Live-FB1-Rahmen von einer Gegenstation abhören.");

        if (rxQualitaetProzent >= 45)
            return new AudioKalibrierungEintrag("FB1-RX", AudioKalibrierungStatus.Warnung, $"{rxQualitaetProzent} %", "Mark/Space, Pegel und Suchbereich nachstellen.");

        // Quality below 45 blocks. For example, 44 gives Sperre, which makes IstRxBetriebsbereit
        // false.
        return new AudioKalibrierungEintrag("FB1-RX", AudioKalibrierungStatus.Sperre, $"{rxQualitaetProzent} %", "Demodulation ist zu schwach, Audioweg prüfen.");
    }

    /// <summary>
    /// Sperre beats Warnung, and Warnung beats Ok. An empty list would give Ok, but Bewerte always
    /// passes six entries.
    /// </summary>
    private static AudioKalibrierungStatus ErmittleGesamtstatus(IReadOnlyList<AudioKalibrierungEintrag> eintraege)
    {
        if (eintraege.Any(eintrag => eintrag.Status == AudioKalibrierungStatus.Sperre))
            return AudioKalibrierungStatus.Sperre;
        if (!eintraege.Any(eintrag => eintrag.Status == AudioKalibrierungStatus.Warnung))
            return AudioKalibrierungStatus.Ok;

        return AudioKalibrierungStatus.Warnung;
    }

    private static string ErzeugeMeldung(AudioKalibrierungStatus status)
    {
        // The default arm covers status values other than the three named ones.
        // ErmittleGesamtstatus returns only those three.
        return status switch
        {
            AudioKalibrierungStatus.Ok => "Audio-/RX-Kalibrierung bereit: Geräte, Pegel und FB1-RX passen.",
            AudioKalibrierungStatus.Warnung => "Audio-/RX-Kalibrierung nutzbar, aber mit Warnhinweisen.",
            AudioKalibrierungStatus.Sperre => "Audio-/RX-Kalibrierung gesperrt: ein Pflichtpunkt ist kritisch.",
            _ => "Audio-/RX-Kalibrierung muss geprüft werden."
        };
    }
}

/// <summary>
/// Speichert den Zustand der Soundkarte, des RX-Laufs und des bestehenden RX-Qualitaetswerts.
/// </summary>
public sealed record AudioKalibrierungMesswerte(
    bool AudioEingangVorhanden,
    bool AudioAusgangVorhanden,
    bool AudioEingangAktiv,
    bool LiveRxAktiv,
    int AudioPegelProzent,
    int AudioSpitzenwertProzent,
    int? RxQualitaetProzent,
    bool LiveFb1RahmenGehoert);

/// <summary>
/// Einzelner Bewertungspunkt für die spätere Kalibiersicht im Audiovorgang.
/// </summary>
public sealed record AudioKalibrierungEintrag(
    string Bereich,
    AudioKalibrierungStatus Status,
    string Wert,
    string Empfehlung);
