/*
 * Runs a fixed set of nine checks over one set of station measurements and folds them into one
 * overall verdict. Bewerte turns each measurement into a StationsAbnahmeEintrag through its own
 * private rating method. ErmittleGesamtstatus then reduces the list by severity: Sperre outranks
 * Warnung and Unbekannt, which both outrank Ok. The result pairs that status and a fixed message
 * with the entries in check order. Nothing is stored between calls, so each Bewerte call stands
 * alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// One row of the result: the area checked, its rating, the value shown to the user and a short
/// reason text.
/// </summary>
public sealed record StationsAbnahmeEintrag(
    string Bereich,
    StationsAbnahmeStatus Status,
    string Wert,
    string Bewertung);

public sealed record StationsAbnahmeErgebnis(
    StationsAbnahmeStatus Gesamtstatus,
    string Meldung,
    IReadOnlyList<StationsAbnahmeEintrag> Eintraege)
{
    /// <summary>
    /// Bewerte never yields Unbekannt as overall status, so in practice this is false only when at
    /// least one entry is Sperre.
    /// </summary>
    public bool IstSendefreigabeTauglich => Gesamtstatus != StationsAbnahmeStatus.Sperre;
}

public static class StationsAbnahmePruefung
{
    /// <summary>
    /// The entries are built in a fixed order, which is also the display order of Eintraege; every
    /// field of messwerte is read exactly once.
    /// </summary>
    public static StationsAbnahmeErgebnis Bewerte(StationsAbnahmeMesswerte messwerte)
    {
        var eintraege = new List<StationsAbnahmeEintrag>
        {
            BewerteSicherheit(messwerte.SendesicherheitOk),
            BewerteCatPtt(messwerte.CatVerbunden, messwerte.EchtePttFreigegeben),
            BewerteAudioAusgang(messwerte.AudioAusgangVorhanden),
            BewerteAudioEingang(messwerte.AudioEingangVorhanden),
            BewerteLeistung(messwerte.SendeleistungWatt, messwerte.MaximaleProfilLeistungWatt),
            BewerteSwr(messwerte.Swr),
            BewerteAudioPegel(messwerte.AudioPegelProzent),
            BewerteRxQualitaet(messwerte.RxQualitaetProzent),
            BewerteSmeter(messwerte.Smeter)
        };

        var gesamtstatus = ErmittleGesamtstatus(eintraege);
        var meldung = gesamtstatus switch
        {
            StationsAbnahmeStatus.Ok => "Stations-Abnahme bestanden.",
            StationsAbnahmeStatus.Warnung => "Stations-Abnahme bestanden mit Warnungen.",
            StationsAbnahmeStatus.Sperre => "Stations-Abnahme gesperrt: mindestens ein kritischer Wert ist außerhalb der Grenze.",
            _ => "Stations-Abnahme enthält noch unbekannte Messwerte."
        };

        return new StationsAbnahmeErgebnis(gesamtstatus, meldung, eintraege);
    }

    private static StationsAbnahmeEintrag BewerteSicherheit(bool ok)
    {
        return ok
            ? new StationsAbnahmeEintrag(
                "Sicherheit",
                StationsAbnahmeStatus.Ok,
                "frei",
                "Profilregeln erlauben den Sendepfad.")
            : new StationsAbnahmeEintrag(
                "Sicherheit",
                StationsAbnahmeStatus.Sperre,
                "gesperrt",
                "PTT-Sperre oder Profilwarnung blockiert den Sendepfad.");
    }

    /// <summary>
    /// This check never blocks: without full CAT-PTT it only warns. If echte PTT is released but
    /// CAT is not connected, the "ohne CAT" case applies.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteCatPtt(bool catVerbunden, bool echtePttFreigegeben)
    {
        if (catVerbunden && echtePttFreigegeben)
        {
            return new StationsAbnahmeEintrag(
                "CAT/PTT",
                StationsAbnahmeStatus.Ok,
                "CAT-PTT",
                "FT-991A ist verbunden, echte PTT ist bewusst freigegeben.");
        }

        if (catVerbunden)
        {
            return new StationsAbnahmeEintrag(
                "CAT/PTT",
                StationsAbnahmeStatus.Warnung,
                "Simulation",
                "FT-991A ist verbunden, Sendemotor-PTT bleibt bewusst simuliert.");
        }

        return new StationsAbnahmeEintrag(
            "CAT/PTT",
            StationsAbnahmeStatus.Warnung,
            "ohne CAT",
            "Probelauf nutzt PTT-Simulation, CAT-Status kann nicht gelesen werden.");
    }

    private static StationsAbnahmeEintrag BewerteAudioAusgang(bool vorhanden)
    {
        return vorhanden
            ? new StationsAbnahmeEintrag(
                "Audio-Ausgang",
                StationsAbnahmeStatus.Ok,
                "gewählt",
                "2-FSK-Ausgabe ist möglich.")
            : new StationsAbnahmeEintrag(
                "Audio-Ausgang",
                StationsAbnahmeStatus.Sperre,
                "fehlt",
                "Ohne Audioausgang kann kein 2-FSK-Rahmen gesendet werden.");
    }

    private static StationsAbnahmeEintrag BewerteAudioEingang(bool vorhanden)
    {
        return vorhanden
            ? new StationsAbnahmeEintrag(
                "Audio-Eingang",
                StationsAbnahmeStatus.Ok,
                "gewählt",
                "Live-RX kann nach TX wieder bereitgestellt werden.")
            : new StationsAbnahmeEintrag(
                "Audio-Eingang",
                StationsAbnahmeStatus.Warnung,
                "fehlt",
                "Live-RX ist eingeschränkt, Loopback bleibt aber prüfbar.");
    }

    /// <summary>
    /// Zero or negative power counts as not yet read and only warns. The warning threshold is 85 %
    /// of the limit but never below 5 W. With a limit of 100, 86 W warns and 85 W is Ok. With a
    /// limit of 5, the threshold is 5, so 5 W is Ok. A limit of zero or less blocks any positive
    /// reading.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteLeistung(int watt, int maximumWatt)
    {
        if (watt <= 0)
        {
            return new StationsAbnahmeEintrag(
                "Leistung",
                StationsAbnahmeStatus.Warnung,
                "unbekannt",
                "CAT-Leistung wurde noch nicht gelesen.");
        }

        if (watt > maximumWatt)
        {
            return new StationsAbnahmeEintrag(
                "Leistung",
                StationsAbnahmeStatus.Sperre,
                $"{watt} W",
                $"Über Profilgrenze {maximumWatt} W.");
        }

        // Math.Max mixes int and double, so the comparison runs in double and 85 % of an odd limit
        // keeps its fraction, e.g. 8.5 for 10 W.
        if (watt > Math.Max(5, maximumWatt * 0.85))
        {
            return new StationsAbnahmeEintrag(
                "Leistung",
                StationsAbnahmeStatus.Warnung,
                $"{watt} W",
                $"Nahe an der Profilgrenze {maximumWatt} W.");
        }

        return new StationsAbnahmeEintrag(
            "Leistung",
            StationsAbnahmeStatus.Ok,
            $"{watt} W",
            $"Unter Profilgrenze {maximumWatt} W.");
    }

    /// <summary>
    /// Both bounds are inclusive: 1.8 is Ok, 2.5 still only warns and 2.6 blocks. The display uses
    /// one decimal, formatted with the current culture.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteSwr(double? swr)
    {
        if (swr is null)
        {
            return new StationsAbnahmeEintrag(
                "SWR",
                StationsAbnahmeStatus.Unbekannt,
                "unbekannt",
                "SWR konnte noch nicht per CAT gelesen werden.");
        }

        return swr.Value switch
        {
            <= 1.8 => new StationsAbnahmeEintrag("SWR", StationsAbnahmeStatus.Ok, swr.Value.ToString("0.0"), "Antennenanpassung ist gut."),
            <= 2.5 => new StationsAbnahmeEintrag("SWR", StationsAbnahmeStatus.Warnung, swr.Value.ToString("0.0"), "SWR ist nutzbar, aber sollte beobachtet werden."),
            _ => new StationsAbnahmeEintrag("SWR", StationsAbnahmeStatus.Sperre, swr.Value.ToString("0.0"), "SWR ist zu hoch für den Probelauf.")
        };
    }

    /// <summary>
    /// The checks run from the top down, so the high bands win first: 96 and above blocks, and 86
    /// to 95 warns. At 1 or below, negatives included, the entry warns as silent input. Only 2 to
    /// 85 is Ok.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteAudioPegel(int pegelProzent)
    {
        if (pegelProzent >= 96)
        {
            return new StationsAbnahmeEintrag(
                "Audiopegel",
                StationsAbnahmeStatus.Sperre,
                $"{pegelProzent} %",
                "Clipping-Gefahr im Eingang.");
        }

        if (pegelProzent >= 86)
        {
            return new StationsAbnahmeEintrag(
                "Audiopegel",
                StationsAbnahmeStatus.Warnung,
                $"{pegelProzent} %",
                "Pegel ist hoch, Reserve ist klein.");
        }

        if (pegelProzent <= 1)
        {
            return new StationsAbnahmeEintrag(
                "Audiopegel",
                StationsAbnahmeStatus.Warnung,
                $"{pegelProzent} %",
                "Eingang wirkt still oder noch nicht gestartet.");
        }

        return new StationsAbnahmeEintrag(
            "Audiopegel",
            StationsAbnahmeStatus.Ok,
            $"{pegelProzent} %",
            "Pegel liegt im Arbeitsbereich.");
    }

    /// <summary>
    /// A missing value is Unbekannt rather than a block. For a measured value, 75 and above is Ok
    /// and 45 to 74 warns. Anything lower, including 0 or negatives, blocks.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteRxQualitaet(int? qualitaetProzent)
    {
        if (qualitaetProzent is null)
        {
            return new StationsAbnahmeEintrag(
                "RX-Qualität",
                StationsAbnahmeStatus.Unbekannt,
                "nicht gemessen",
                "Loopback- oder Live-RX-Qualität steht noch aus.");
        }

        return qualitaetProzent.Value switch
        {
            >= 75 => new StationsAbnahmeEintrag(
                "RX-Qualität",
                StationsAbnahmeStatus.Ok,
                $"{qualitaetProzent} %",
                "Demodulation ist stabil."),
            >= 45 => new StationsAbnahmeEintrag(
                "RX-Qualität",
                StationsAbnahmeStatus.Warnung,
                $"{qualitaetProzent} %",
                "Demodulation ist möglich, aber knapp."),
            _ => new StationsAbnahmeEintrag(
                "RX-Qualität",
                StationsAbnahmeStatus.Sperre,
                $"{qualitaetProzent} %",
                "Demodulation ist zu schwach für die Abnahme.")
        };
    }

    /// <summary>
    /// Any value is rated Ok, because only the presence of a reading is checked and no range
    /// applies to it.
    /// </summary>
    private static StationsAbnahmeEintrag BewerteSmeter(int? smeter)
    {
        return smeter is null
            ? new StationsAbnahmeEintrag(
                "S-Meter",
                StationsAbnahmeStatus.Unbekannt,
                "unbekannt",
                "S-Meter wurde noch nicht gelesen.")
            : new StationsAbnahmeEintrag(
                "S-Meter",
                StationsAbnahmeStatus.Ok,
                smeter.Value.ToString(),
                "S-Meter-Wert wurde per CAT übernommen.");
    }

    /// <summary>
    /// Unbekannt entries are reported as Warnung, so the overall result is Ok only when all nine
    /// entries are Ok. For example, a missing SWR reading with everything else Ok yields Warnung.
    /// </summary>
    private static StationsAbnahmeStatus ErmittleGesamtstatus(IReadOnlyList<StationsAbnahmeEintrag> eintraege)
    {
        if (eintraege.Any(eintrag => eintrag.Status == StationsAbnahmeStatus.Sperre))
        {
            return StationsAbnahmeStatus.Sperre;
        }

        if (eintraege.Any(eintrag => eintrag.Status is StationsAbnahmeStatus.Warnung or StationsAbnahmeStatus.Unbekannt))
        {
            return StationsAbnahmeStatus.Warnung;
        }

        return StationsAbnahmeStatus.Ok;
    }
}
