/*
 * Works out one adaptive step for the FB2 transfer mode from a snapshot of the link. Bewerte keeps
 * only the supported modes that the operating profile allows and picks a starting mode. It then
 * lowers reliability and raises loss for slow ACKs and for frequency offset, and asks
 * Fb2ModusLeistungsbewertung for the next mode. An SNR recommendation can then force a step down
 * or allow one careful step up. The result is limited by the profile again and packed by Erzeuge
 * with a direction and a fallback mode; mesh beacons skip all of this.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2AdaptiveModusKorrekturPruefung
{
    public static Fb2AdaptiveModusKorrektur Bewerte(Fb2AdaptiveModusKorrekturLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);

        // Mesh beacons skip the link evaluation, so before and after are the same beacon mode and
        // the result reports no change.
        if (lage.IstMeshBake)
        {
            return Erzeuge(
                true,
                Fb2NachbarModusAushandlung.BakeModus,
                Fb2NachbarModusAushandlung.BakeModus,
                "halten",
                "FB2-Moduskorrektur: Bake bleibt robust.",
                "Mesh-Baken bleiben in 2-FSK robust; Linkgeschwindigkeit wird erst danach in Kurzpaketen bestätigt.");
        }

        var profil = Fb2BetriebsprofilKatalog.Hole(lage.Betriebsprofil);
        // A null mode list counts as empty and duplicates are removed. The list is sorted by raw
        // bitrate, slowest first, which the helpers below rely on when they compare modes by
        // bitrate.
        var modi = (lage.TechnischUnterstuetzteModi ?? Array.Empty<Fb2UebertragungsModus>())
            .Distinct()
            .Where(profil.ErlaubteModi.Contains)
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();
        // This is the only path that reports failure; ZweiFskRobust stands in both slots.
        if (modi.Length == 0)
        {
            return Erzeuge(
                false,
                Fb2UebertragungsModus.ZweiFskRobust,
                Fb2UebertragungsModus.ZweiFskRobust,
                "Sperre",
                "FB2-Moduskorrektur: keine lauffähigen Modi.",
                "Technik- und Profilgrenze haben keine gemeinsame Modusstufe.");
        }

        // The current mode is kept if it is in the set. Otherwise the profile-limited mode is
        // tried, and if that is also outside the set, the fastest allowed mode is used.
        var vorher = modi.Contains(lage.AktuellerModus)
            ? lage.AktuellerModus
            : Fb2BetriebsprofilKatalog.BegrenzeModus(lage.Betriebsprofil, lage.AktuellerModus);
        if (!modi.Contains(vorher))
        {
            vorher = modi.OrderByDescending(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde).First();
        }
        // Example: an ACK of 1200 ms gives (1200 − 600) / 120 = 5 points; the cap of 24 is reached
        // from 3480 ms.
        var abzugAck = BerechneAckAbzug(lage.AckZeitMs);
        var abzugFrequenz = BerechneFrequenzAbzug(lage.FrequenzAbweichungHz);
        // Example: 90 % reliability, 4 % loss, ACK penalty 5 and frequency penalty 8 give 77 %
        // effective reliability. Effective loss is 4 + 2 + 4 = 10 %, because integer division
        // halves each penalty.
        var effektiveZuverlaessigkeit = Math.Clamp(lage.ZuverlaessigkeitProzent - abzugAck - abzugFrequenz, 0, 100);
        var effektiverPaketverlust = Math.Clamp(lage.PaketverlustProzent + (abzugAck / 2) + (abzugFrequenz / 2), 0, 100);
        // The payload is passed as at least 1 byte, so a zero or negative size never reaches the
        // performance rating.
        var vorschlag = Fb2ModusLeistungsbewertung.WaehleNaechstenAdaptivenModus(
            modi,
            vorher,
            Math.Max(1, lage.NutzdatenBytes),
            effektiveZuverlaessigkeit,
            effektiverPaketverlust);
        var snrEmpfehlung = Fb2SnrModusEmpfehlungPruefung.Empfehle(lage.SnrDb, modi, lage.Betriebsprofil);
        // The SNR check only acts when the recommendation names a mode; otherwise the
        // performance-based suggestion stands.
        if (snrEmpfehlung.Modus is { } snrModus)
        {
            vorschlag = WendeSnrTestmodusAn(
                modi,
                vorher,
                vorschlag,
                snrModus,
                effektiveZuverlaessigkeit,
                effektiverPaketverlust,
                lage.AckZeitMs,
                lage.FrequenzAbweichungHz);
        }
        // The SNR step can pick a mode outside what the profile allows, so the profile limit is
        // applied again. Any result outside the usable set falls back to the starting mode.
        vorschlag = Fb2BetriebsprofilKatalog.BegrenzeModus(lage.Betriebsprofil, vorschlag);
        if (!modi.Contains(vorschlag))
        {
            vorschlag = vorher;
        }
        var richtung = BestimmeRichtung(vorher, vorschlag);
        var statusbegruendung = richtung switch
        {
            "hoch" => "FB2-Moduskorrektur: eine Stufe schneller.",
            "runter" => "FB2-Moduskorrektur: eine Stufe robuster.",
            _ => "FB2-Moduskorrektur: Modus halten."
        };
        // The detail text shows the raw values, clamped to 0–100, next to the effective values, so
        // the size of the penalties is visible.
        var detailbegruendung =
            $"Linklage {Math.Clamp(lage.ZuverlaessigkeitProzent, 0, 100)} % Zuverlässigkeit, {Math.Clamp(lage.PaketverlustProzent, 0, 100)} % Verlust, ACK {FormatiereAck(lage.AckZeitMs)}, {snrEmpfehlung.Detail}, Frequenzabweichung {FormatiereFrequenzAbweichung(lage.FrequenzAbweichungHz)}, "
            + $"effektiv {effektiveZuverlaessigkeit} %/{effektiverPaketverlust} % Verlust, Profil {profil.AnzeigeName}. "
            + $"Von {Fb2ModusKatalog.Hole(vorher).AnzeigeName} nach {Fb2ModusKatalog.Hole(vorschlag).AnzeigeName}.";
        return Erzeuge(true, vorher, vorschlag, richtung, statusbegruendung, detailbegruendung);
    }

    private static int BerechneAckAbzug(int ackZeitMs)
    {
        // Zero or negative means no ACK time is known, and no penalty is applied.
        if (ackZeitMs <= 0) return 0;
        if (ackZeitMs <= 600) return 0;
        return Math.Clamp((ackZeitMs - 600) / 120, 0, 24);
    }

    /// <summary>
    /// The penalty grows in steps with the absolute offset: up to 10 Hz gives 0, then 3, 8, 14, and
    /// 22 above 100 Hz. A missing value gives no penalty.
    /// </summary>
    private static int BerechneFrequenzAbzug(double? frequenzAbweichungHz)
    {
        if (frequenzAbweichungHz is null) return 0;
        var absolut = Math.Abs(frequenzAbweichungHz.Value);
        if (absolut <= 10d) return 0;
        if (absolut <= 30d) return 3;
        if (absolut <= 60d) return 8;
        if (absolut <= 100d) return 14;
        return 22;
    }

    private static string FormatiereAck(int ackZeitMs)
        => ackZeitMs <= 0 ? "unbekannt" : $"{Math.Clamp(ackZeitMs, 1, 60000)} ms";

    /// <summary>
    /// The value is clamped to ±999 and rounded to whole hertz, with a plus sign on positive
    /// values.
    /// </summary>
    private static string FormatiereFrequenzAbweichung(double? frequenzAbweichungHz)
        => frequenzAbweichungHz is null ? "unbekannt" : $"{Math.Clamp(frequenzAbweichungHz.Value, -999d, 999d):+0;-0;0} Hz";

    /// <summary>
    /// If the SNR mode is slower than the current mode, the result is one step more robust than the
    /// current mode and never faster than the earlier suggestion. A step up needs at least 82 %
    /// reliability, at most 10 % loss, an ACK of at most 1800 ms and an offset of at most 60 Hz.
    /// Even then it is only one step above the current mode, capped at the SNR mode, and is used
    /// only if it beats the earlier suggestion.
    /// </summary>
    private static Fb2UebertragungsModus WendeSnrTestmodusAn(
        IReadOnlyList<Fb2UebertragungsModus> technisch,
        Fb2UebertragungsModus aktuellerModus,
        Fb2UebertragungsModus bisherigerVorschlag,
        Fb2UebertragungsModus snrModus,
        int effektiveZuverlaessigkeit,
        int effektiverPaketverlust,
        int ackZeitMs,
        double? frequenzAbweichungHz)
    {
        if (Fb2ModusKatalog.IstSchnellerAls(aktuellerModus, snrModus))
        {
            var robusterKandidat = Fb2ModusKatalog.NaechstRobuster(aktuellerModus, 1);
            return LangsamerOderGleich(technisch, bisherigerVorschlag, robusterKandidat);
        }

        var linkErlaubtTest =
            effektiveZuverlaessigkeit >= 82
            && effektiverPaketverlust <= 10
            && ackZeitMs <= 1800
            && Math.Abs(frequenzAbweichungHz ?? 0d) <= 60d;
        if (!linkErlaubtTest || !Fb2ModusKatalog.IstSchnellerAls(snrModus, aktuellerModus))
        {
            return bisherigerVorschlag;
        }

        var vorsichtigerSchritt = NaechstSchneller(technisch, aktuellerModus);
        var testmodus = LangsamerOderGleich(technisch, vorsichtigerSchritt, snrModus);
        if (!Fb2ModusKatalog.IstSchnellerAls(testmodus, bisherigerVorschlag))
        {
            return bisherigerVorschlag;
        }

        return testmodus;
    }

    /// <summary>
    /// The result is the slowest mode in the set whose bitrate is above the current one; if none
    /// exists, the current mode is returned.
    /// </summary>
    private static Fb2UebertragungsModus NaechstSchneller(IReadOnlyList<Fb2UebertragungsModus> modi, Fb2UebertragungsModus aktuellerModus)
    {
        var aktuelleBitrate = Fb2ModusKatalog.Hole(aktuellerModus).RohbitrateBitProSekunde;
        return modi
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .FirstOrDefault(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde > aktuelleBitrate, aktuellerModus);
    }

    /// <summary>
    /// The result is the fastest mode in the set whose bitrate is no higher than the slower of the
    /// two given modes; ZweiFskRobust is used if no mode qualifies.
    /// </summary>
    private static Fb2UebertragungsModus LangsamerOderGleich(IReadOnlyList<Fb2UebertragungsModus> modi, Fb2UebertragungsModus links, Fb2UebertragungsModus rechts)
    {
        var maximum = Math.Min(
            Fb2ModusKatalog.Hole(links).RohbitrateBitProSekunde,
            Fb2ModusKatalog.Hole(rechts).RohbitrateBitProSekunde);
        return modi
            .Where(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde <= maximum)
            .OrderByDescending(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .FirstOrDefault(Fb2UebertragungsModus.ZweiFskRobust);
    }

    private static Fb2AdaptiveModusKorrektur Erzeuge(
        bool erfolgreich,
        Fb2UebertragungsModus vorher,
        Fb2UebertragungsModus nachher,
        string richtung,
        string status,
        string detail)
    {
        // The fallback mode is one robustness step below the chosen mode. The changed flag is true
        // only when before and after differ.
        var rueckfall = Fb2ModusKatalog.NaechstRobuster(nachher, 1);
        var zusammenfassung = $"{Fb2ModusKatalog.Hole(nachher).AnzeigeName} ({richtung}, Rückfall: {Fb2ModusKatalog.Hole(rueckfall).AnzeigeName}). {detail}";
        return new Fb2AdaptiveModusKorrektur(erfolgreich, vorher != nachher, vorher, nachher, rueckfall, richtung, status, detail, zusammenfassung);
    }

    private static string BestimmeRichtung(Fb2UebertragungsModus vorher, Fb2UebertragungsModus nachher)
    {
        if (Fb2ModusKatalog.IstSchnellerAls(nachher, vorher)) return "hoch";
        if (Fb2ModusKatalog.IstSchnellerAls(vorher, nachher)) return "runter";
        return "halten";
    }
}
