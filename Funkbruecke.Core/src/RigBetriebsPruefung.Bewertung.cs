/*
 * Rates a radio's lab state before real transmission or a start packet by turning one measurement
 * record into six entries: CAT link, frequency, operating mode, power, PTT and rig readings.
 * Bewerte calls one private rule per aspect. Each rule maps a few flags and values to Ok, Warnung
 * or Sperre, with a display value and a recommendation. The overall status is the worst entry, the
 * message follows from that status, and the recommendation comes from the first blocking or
 * warning entry. The class holds no state, so calls are independent.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Bewertet einen FT-991A-Laborzustand, bevor echtes Senden oder Startpaket
/// vorbereitet wird. Die Regel trifft keine eigenmächtige Funkabschaltung.
/// </summary>
public static class RigBetriebsPruefung
{
    public static RigBetriebsPruefungErgebnis Bewerte(RigBetriebsPruefungMesswerte messwerte)
    {
        // The list order decides which recommendation wins below. With CAT disconnected (Warnung)
        // and PTT active (Sperre), the PTT advice is returned. Among several warnings the earlier
        // aspect, such as CAT before power, is chosen.
        var eintraege = new List<RigBetriebsPruefungEintrag>
        {
            BewerteCat(messwerte.CatVerbunden, messwerte.CatStatusGelesen, messwerte.CatSchnittstelle),
            BewerteFrequenz(
                messwerte.FrequenzHz,
                messwerte.FrequenzBeschreibung,
                messwerte.FrequenzImAmateurfunkbereich),
            BewerteBetriebsart(
                messwerte.CatVerbunden,
                messwerte.DataUsbAktiv,
                messwerte.Betriebsart),
            BewerteLeistung(
                messwerte.SendeleistungWatt,
                messwerte.MaximaleProfilLeistungWatt,
                messwerte.SendesicherheitOk),
            BewertePtt(messwerte.CatVerbunden, messwerte.EchtePttFreigegeben, messwerte.PttAktiv),
            BewerteMesswerte(
                messwerte.CatVerbunden,
                messwerte.Smeter,
                messwerte.Swr,
                messwerte.TunerStatus)
        };

        var gesamtstatus = ErmittleGesamtstatus(eintraege);
        // Any Sperre entry outranks every Warnung entry regardless of position, and the fixed
        // ready text appears only when all six entries are Ok.
        var empfehlung = eintraege.FirstOrDefault(
                eintrag => eintrag.Status == RigBetriebsStatus.Sperre)?.Empfehlung
            ?? eintraege.FirstOrDefault(
                eintrag => eintrag.Status == RigBetriebsStatus.Warnung)?.Empfehlung
            ?? "Rig ist für Startpaket und Probelauf bereit.";
        return new RigBetriebsPruefungErgebnis(
            gesamtstatus,
            ErzeugeMeldung(gesamtstatus),
            empfehlung,
            eintraege);
    }

    /// <summary>
    /// Only a connection whose status was also read counts as Ok, and a blank interface name is
    /// shown as connected. A missing connection yields Warnung, never Sperre.
    /// </summary>
    private static RigBetriebsPruefungEintrag BewerteCat(
        bool verbunden,
        bool statusGelesen,
        string schnittstelle)
    {
        if (verbunden && statusGelesen)
        {
            return new RigBetriebsPruefungEintrag(
                "CAT",
                RigBetriebsStatus.Ok,
                string.IsNullOrWhiteSpace(schnittstelle) ? "verbunden" : schnittstelle,
                "FT-991A-Status wurde gelesen.");
        }

        if (verbunden)
        {
            return new RigBetriebsPruefungEintrag(
                "CAT",
                RigBetriebsStatus.Warnung,
                string.IsNullOrWhiteSpace(schnittstelle) ? "verbunden" : schnittstelle,
                "CAT-Status lesen.");
        }

        return new RigBetriebsPruefungEintrag(
            "CAT",
            RigBetriebsStatus.Warnung,
            "nicht verbunden",
            "FT-991A verbinden oder bewusste PTT-Simulation nutzen.");
    }

    private static RigBetriebsPruefungEintrag BewerteFrequenz(
        long? frequenzHz,
        string beschreibung,
        bool imAmateurfunkbereich)
    {
        // A missing frequency blocks even when the range flag is set, because this check runs
        // first. The description is passed through unchanged in all three cases.
        if (!frequenzHz.HasValue)
        {
            return new RigBetriebsPruefungEintrag(
                "Frequenz",
                RigBetriebsStatus.Sperre,
                beschreibung,
                "Frequenz als Hz, kHz oder MHz korrigieren.");
        }

        if (!imAmateurfunkbereich)
        {
            return new RigBetriebsPruefungEintrag(
                "Frequenz",
                RigBetriebsStatus.Sperre,
                beschreibung,
                "Amateurfunkbereich oder Profilfrequenz korrigieren.");
        }

        return new RigBetriebsPruefungEintrag(
            "Frequenz",
            RigBetriebsStatus.Ok,
            beschreibung,
            "Frequenz ist im hinterlegten Amateurfunkbereich.");
    }

    private static RigBetriebsPruefungEintrag BewerteBetriebsart(
        bool catVerbunden,
        bool dataUsbAktiv,
        string betriebsart)
    {
        // An active DATA-USB flag gives Ok even without a CAT connection, and the display value is
        // then fixed rather than taken from betriebsart. Every other case is Warnung, and only the
        // advice differs by connection state.
        if (dataUsbAktiv)
        {
            return new RigBetriebsPruefungEintrag(
                "Betriebsart",
                RigBetriebsStatus.Ok,
                "DATA-USB",
                "Betriebsart passt zum 2-FSK-Audiopfad.");
        }

        if (!catVerbunden)
        {
            return new RigBetriebsPruefungEintrag(
                "Betriebsart",
                RigBetriebsStatus.Warnung,
                string.IsNullOrWhiteSpace(betriebsart) ? "unbekannt" : betriebsart,
                "DATA-USB prüfen, sobald CAT verbunden ist.");
        }

        return new RigBetriebsPruefungEintrag(
            "Betriebsart",
            RigBetriebsStatus.Warnung,
            string.IsNullOrWhiteSpace(betriebsart) ? "unbekannt" : betriebsart,
            "DATA-USB am FT-991A setzen.");
    }

    private static RigBetriebsPruefungEintrag BewerteLeistung(
        int watt,
        int maximumWatt,
        bool sendesicherheitOk)
    {
        // The block check runs before the zero check. With sendesicherheitOk false, or with 120 W
        // against a 100 W profile, the result is Sperre.
        if (!sendesicherheitOk || watt > maximumWatt)
        {
            return new RigBetriebsPruefungEintrag(
                "Leistung",
                RigBetriebsStatus.Sperre,
                $"{watt} W / Profil {maximumWatt} W",
                "Sendeleistung unter die Profilgrenze setzen.");
        }

        // Zero or negative power is read as unknown and is shown as such, not as a number.
        if (watt <= 0)
        {
            return new RigBetriebsPruefungEintrag(
                "Leistung",
                RigBetriebsStatus.Warnung,
                "unbekannt",
                "Leistung per CAT lesen.");
        }

        // The reserve threshold is 85 percent of the profile limit but at least 5 W. For a 100 W
        // profile, 90 W warns and 85 W passes. For a 5 W profile the threshold stays 5 W, so 5 W
        // is Ok.
        if (watt > Math.Max(5, maximumWatt * 0.85))
        {
            return new RigBetriebsPruefungEintrag(
                "Leistung",
                RigBetriebsStatus.Warnung,
                $"{watt} W / Profil {maximumWatt} W",
                "Leistung mit Reserve zur Profilgrenze wählen.");
        }

        return new RigBetriebsPruefungEintrag(
            "Leistung",
            RigBetriebsStatus.Ok,
            $"{watt} W / Profil {maximumWatt} W",
            "Sendeleistung passt zum Profil.");
    }

    private static RigBetriebsPruefungEintrag BewertePtt(
        bool catVerbunden,
        bool echtePttFreigegeben,
        bool pttAktiv)
    {
        // An active PTT blocks whatever the CAT state, because it is checked first. Only CAT
        // connected together with real PTT enabled gives Ok, and the remaining cases are
        // simulation warnings.
        if (pttAktiv)
        {
            return new RigBetriebsPruefungEintrag(
                "PTT",
                RigBetriebsStatus.Sperre,
                "aktiv",
                "PTT ausschalten, bevor Startpaket oder Probelauf beginnen.");
        }

        if (catVerbunden && echtePttFreigegeben)
        {
            return new RigBetriebsPruefungEintrag(
                "PTT",
                RigBetriebsStatus.Ok,
                "CAT-PTT freigegeben",
                "Echte PTT ist bewusst aktivierbar.");
        }

        if (catVerbunden)
        {
            return new RigBetriebsPruefungEintrag(
                "PTT",
                RigBetriebsStatus.Warnung,
                "Simulation",
                "Echte CAT-PTT erst nach Stationsprüfung freigeben.");
        }

        return new RigBetriebsPruefungEintrag(
            "PTT",
            RigBetriebsStatus.Warnung,
            "Simulation ohne CAT",
            "CAT verbinden oder Laborpfad bewusst simuliert lassen.");
    }

    private static RigBetriebsPruefungEintrag BewerteMesswerte(
        bool catVerbunden,
        int? smeter,
        double? swr,
        string tunerStatus)
    {
        // Without CAT the readings count as unreadable, and any SWR passed in is ignored.
        if (!catVerbunden)
        {
            return new RigBetriebsPruefungEintrag(
                "Rig-Messwerte",
                RigBetriebsStatus.Warnung,
                "nicht lesbar",
                "S-Meter, SWR und Tuner nach CAT-Verbindung lesen.");
        }

        // The relational patterns do not match a missing SWR, so null falls through to the
        // HasValue check. For example, 3.0 blocks, 2.0 warns, and exactly 1.8 is Ok.
        if (swr is > 2.5)
        {
            return new RigBetriebsPruefungEintrag(
                "Rig-Messwerte",
                RigBetriebsStatus.Sperre,
                $"SWR {swr.Value:0.0}, S-Meter {FormatiereOptional(smeter)}, Tuner {FormatiereText(tunerStatus)}",
                "SWR prüfen, Antenne oder Tuner abstimmen.");
        }

        if (swr is > 1.8)
        {
            return new RigBetriebsPruefungEintrag(
                "Rig-Messwerte",
                RigBetriebsStatus.Warnung,
                $"SWR {swr.Value:0.0}, S-Meter {FormatiereOptional(smeter)}, Tuner {FormatiereText(tunerStatus)}",
                "SWR beobachten und Antennenanpassung prüfen.");
        }
        // A missing SWR warns even when S-meter and tuner values are present. This branch
        // concatenates because there is no swr.Value to format.
        if (!swr.HasValue)
        {
            return new RigBetriebsPruefungEintrag(
                "Rig-Messwerte",
                RigBetriebsStatus.Warnung,
                "SWR unbekannt, S-Meter " + FormatiereOptional(smeter) + ", Tuner " + FormatiereText(tunerStatus),
                "Rig-Messwerte erneut per CAT lesen.");
        }

        return new RigBetriebsPruefungEintrag(
            "Rig-Messwerte",
            RigBetriebsStatus.Ok,
            $"SWR {swr.Value:0.0}, S-Meter {FormatiereOptional(smeter)}, Tuner {FormatiereText(tunerStatus)}",
            "Rig-Messwerte sind unauffällig.");
    }

    /// <summary>
    /// Priority is Sperre over Warnung over Ok; an empty list would give Ok.
    /// </summary>
    private static RigBetriebsStatus ErmittleGesamtstatus(
        IReadOnlyList<RigBetriebsPruefungEintrag> eintraege)
    {
        if (eintraege.Any(eintrag => eintrag.Status == RigBetriebsStatus.Sperre))
        {
            return RigBetriebsStatus.Sperre;
        }

        return eintraege.Any(eintrag => eintrag.Status == RigBetriebsStatus.Warnung)
            ? RigBetriebsStatus.Warnung
            : RigBetriebsStatus.Ok;
    }

    /// <summary>
    /// The discard arm covers enum values outside the three named states, which
    /// ErmittleGesamtstatus does not return.
    /// </summary>
    private static string ErzeugeMeldung(RigBetriebsStatus status) => status switch
    {
        RigBetriebsStatus.Ok =>
            "Rig-Prüfung bereit: FT-991A, Frequenz, Leistung, PTT und Messwerte passen.",
        RigBetriebsStatus.Warnung =>
            "Rig-Prüfung nutzbar, aber mit Warnhinweisen.",
        RigBetriebsStatus.Sperre =>
            "Rig-Prüfung gesperrt: ein sicherheitskritischer Punkt blockiert TX.",
        _ => "Rig-Prüfung muss wiederholt werden."
    };

    /// <summary>
    /// Null becomes "unbekannt", while zero is printed as 0, unlike the power rule, which treats 0
    /// W as unknown.
    /// </summary>
    private static string FormatiereOptional(int? wert)
    {
        return wert?.ToString() ?? "unbekannt";
    }

    private static string FormatiereText(string text)
    {
        return string.IsNullOrWhiteSpace(text) ? "unbekannt" : text;
    }
}
