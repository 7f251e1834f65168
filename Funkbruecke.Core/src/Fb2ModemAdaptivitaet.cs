/*
 * Decides which transmission mode the send path should use and recommends a test mode from a
 * measured SNR, without side effects. Entscheide walks four branches in a fixed priority: mesh
 * beacon, mode probe, confirmed neighbour mode, then profile/strategy selection. Each branch goes
 * through Erzeuge, which also works out a fallback mode and builds the display text. The SNR
 * recommendation first filters the supported modes by the operating profile and sorts them by raw
 * bitrate. It then picks the fastest mode that does not exceed the bitrate of a threshold-derived
 * target.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Rein berechnende Modusentscheidung für den Sendepfad. Seiteneffektfrei — nur ein abgeflachtes
/// <see cref="Fb2SendemodusEntscheidungsLage"/>-Dossier hinein, ein
/// <see cref="Fb2SendemodusEntscheidung"/> heraus.
/// </summary>
public static class Fb2SendemodusEntscheider
{
    /// <summary>
    /// Entscheidet die Übertragungsmodus-Empfehlung anhand des abgeflachten
    /// Lage-Records.
    /// </summary>
    public static Fb2SendemodusEntscheidung Entscheide(
        Fb2SendemodusEntscheidungsLage lage)
    {
        // A null situation record throws ArgumentNullException before any branch is evaluated.
        ArgumentNullException.ThrowIfNull(lage);

        // Zweig 1: Mesh-Bake (FB2L/Palaver) bleibt frequenzschonend in 2-FSK robust.
        if (lage.IstMeshBake)
        {
            // This branch comes first, so a beacon always gets the beacon mode even when a
            // negotiated outbound mode is present. Mode and fallback are the same here, and the
            // decision is marked as estimated, not negotiated.
            return Erzeuge(
                erfolgreich: true,
                modus: Fb2NachbarModusAushandlung.BakeModus,
                rueckfall: Fb2NachbarModusAushandlung.BakeModus,
                istAusgehandelt: false,
                quelle: "Mesh-Bake",
                begruendung: "FB2L-/Mesh-Baken bleiben frequenzschonend in 2-FSK robust; schnellere Modi werden erst danach bestätigt.");
        }

        // Zweig 2: aktiver Modusprobe-Hinweg.
        if (lage.IstModusProbe)
        {
            // A probe with no negotiated outbound mode tries VierFsk. The probe branch comes
            // before the confirmed branch, so a probe is never reported as negotiated even if a
            // mode is set.
            Fb2UebertragungsModus probeModus = lage.AusgehandelterHinwegModus ?? Fb2UebertragungsModus.VierFsk;
            // The profile limit is applied to the probed mode as well, so a probe never goes
            // beyond what the operating profile allows.
            Fb2UebertragungsModus begrenzt = Fb2BetriebsprofilKatalog.BegrenzeModus(
                lage.Betriebsprofil,
                probeModus);
            return Erzeuge(
                erfolgreich: true,
                modus: begrenzt,
                rueckfall: BerechneRueckfall(lage.Betriebsprofil, begrenzt),
                istAusgehandelt: false,
                quelle: "Modusprobe",
                begruendung: "Kompakte Nachbarprobe prüft den nächsten schnelleren Modus, bevor Nutzpakete ihn verwenden.");
        }

        // Zweig 3: bestätigter Hinweg.
        if (lage.AusgehandelterHinwegModus is { } bestaetigt)
        {
            // A negotiated mode is still capped by the profile. Only this branch sets
            // istAusgehandelt to true, so its display reads "ausgehandelt".
            Fb2UebertragungsModus begrenzt = Fb2BetriebsprofilKatalog.BegrenzeModus(
                lage.Betriebsprofil,
                bestaetigt);
            return Erzeuge(
                erfolgreich: true,
                modus: begrenzt,
                rueckfall: BerechneRueckfall(lage.Betriebsprofil, begrenzt),
                istAusgehandelt: true,
                quelle: "ausgehandelter Nachbarmodus",
                begruendung: "Bestätigter Hinweg zu "
                    + NormalisiereZiel(lage.Zielstation)
                    + " wird für Nutzpakete bevorzugt.");
        }

        // Zweig 4: Fallback über das Betriebsprofil.
        Fb2MvpModusAuswahlErgebnis auswahl = Fb2MvpModusAuswahl.Waehle(
            lage.Betriebsprofil,
            lage.Strategie,
            lage.TechnischUnterstuetzteModi);
        // A selection that reports success but has no definition is also treated as a failure.
        if (!auswahl.Erfolgreich || auswahl.Definition is null)
        {
            // Even on failure a usable mode, robust 2-FSK, is returned with Erfolgreich false. The
            // selection's message is passed on as the reason.
            return Erzeuge(
                erfolgreich: false,
                modus: Fb2UebertragungsModus.ZweiFskRobust,
                rueckfall: Fb2UebertragungsModus.ZweiFskRobust,
                istAusgehandelt: false,
                quelle: "keine Auswahl",
                begruendung: auswahl.Meldung);
        }

        Fb2UebertragungsModus modus = auswahl.Definition.Modus;
        return Erzeuge(
            erfolgreich: true,
            modus: modus,
            rueckfall: BerechneRueckfall(lage.Betriebsprofil, modus),
            istAusgehandelt: false,
            quelle: "Profil/Strategie",
            begruendung: auswahl.Meldung);
    }

    /// <summary>
    /// Baut das Entscheidungsergebnis samt Meldung.
    /// </summary>
    private static Fb2SendemodusEntscheidung Erzeuge(
        bool erfolgreich,
        Fb2UebertragungsModus modus,
        Fb2UebertragungsModus rueckfall,
        bool istAusgehandelt,
        string quelle,
        string begruendung)
    {
        // Both modes are looked up in the catalogue only to read their display names for the text.
        Fb2ModusDefinition gewaehlt = Fb2ModusKatalog.Hole(modus);
        Fb2ModusDefinition rueckfallDef = Fb2ModusKatalog.Hole(rueckfall);
        string herkunft = istAusgehandelt ? "ausgehandelt" : "geschätzt";
        // For example, a probe yields "<name> (geschätzt, Quelle: Modusprobe, Rückfall: <name>).
        // <reason>".
        string meldung =
            $"{gewaehlt.AnzeigeName} ({herkunft}, Quelle: {quelle}, Rückfall: {rueckfallDef.AnzeigeName}). {begruendung}";

        return new Fb2SendemodusEntscheidung(
            Erfolgreich: erfolgreich,
            Modus: modus,
            RueckfallModus: rueckfall,
            IstAusgehandelt: istAusgehandelt,
            Quelle: quelle,
            Begruendung: begruendung,
            Anzeige: meldung);
    }

    /// <summary>
    /// Ermittelt den nächst robusteren, vom Betriebsprofil erlaubten Rückfallmodus.
    /// </summary>
    private static Fb2UebertragungsModus BerechneRueckfall(
        Fb2Betriebsprofil profil,
        Fb2UebertragungsModus modus)
    {
        // Calls NaechstRobuster with 1 as the step argument, then caps the result by the profile.
        // A mode that is too fast for the profile is therefore pulled back into its allowed range.
        return Fb2BetriebsprofilKatalog.BegrenzeModus(
            profil,
            Fb2ModusKatalog.NaechstRobuster(
                modus,
                1));
    }

    /// <summary>
    /// Normalisiert das Ziel auf Großbuchstaben; leer wird zu "ZIEL".
    /// </summary>
    private static string NormalisiereZiel(string? ziel)
    {
        // Null or whitespace input becomes an empty string and then "ZIEL". For example, " ab1cd "
        // becomes "AB1CD".
        string normalisiert = (ziel ?? string.Empty).Trim().ToUpperInvariant();
        return normalisiert.Length > 0 ? normalisiert : "ZIEL";
    }
}

/// <summary>
/// Eingangslage für eine adaptive Modus-Korrektur.
/// </summary>
public sealed record Fb2AdaptiveModusKorrekturLage(
    Fb2Betriebsprofil Betriebsprofil,
    Fb2UebertragungsModus AktuellerModus,
    IEnumerable<Fb2UebertragungsModus> TechnischUnterstuetzteModi,
    int NutzdatenBytes,
    int ZuverlaessigkeitProzent,
    int PaketverlustProzent,
    int AckZeitMs = 0,
    double? SnrDb = null,
    double? FrequenzAbweichungHz = null,
    bool IstMeshBake = false);

/// <summary>
/// Ergebnisrecord der Adaptive-Übertragungsmodus-Pruefung.
/// </summary>
public sealed record Fb2AdaptiveModusKorrektur(
    bool Erfolgreich,
    bool HatGeaendert,
    Fb2UebertragungsModus Vorher,
    Fb2UebertragungsModus Nachher,
    Fb2UebertragungsModus Rueckfall,
    string Richtung,
    string Status,
    string Detail,
    string Anzeige);

/// <summary>
/// Reine SNR-basierte Empfehlung.
/// </summary>
public sealed record Fb2SnrModusEmpfehlung(Fb2UebertragungsModus? Modus, string Detail);

/// <summary>
/// Verkapselt die schwellenbasierte SNR-zu-Modus-Empfehlung inkl. Fallback
/// auf den langsamsten verfügbaren Modus.
/// </summary>
public static class Fb2SnrModusEmpfehlungPruefung
{
    public static Fb2SnrModusEmpfehlung Empfehle(
        double? snrDb,
        IEnumerable<Fb2UebertragungsModus> technischUnterstuetzteModi,
        Fb2Betriebsprofil betriebsprofil)
    {
        // A null mode list counts as empty. Duplicates are removed and modes not allowed by the
        // profile are dropped. The rest are sorted by ascending raw bitrate, so modi[0] is the
        // slowest allowed mode.
        Fb2UebertragungsModus[] modi = (technischUnterstuetzteModi ?? Array.Empty<Fb2UebertragungsModus>())
            .Distinct()
            .Where(modus => Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, modus))
            .OrderBy(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .ToArray();

        // This check comes before the SNR check, so an empty list yields no mode even when an SNR
        // is known.
        if (modi.Length == 0)
        {
            return new Fb2SnrModusEmpfehlung(null, "SNR unbekannt; kein lauffähiger Testmodus verfügbar");
        }

        if (!snrDb.HasValue)
        {
            // Without an SNR no mode is recommended, and the detail text leaves the choice to
            // ACK/NACK/timeout handling.
            return new Fb2SnrModusEmpfehlung(null, "SNR unbekannt; ACK/NACK/Timeout entscheiden");
        }

        Fb2UebertragungsModus gewuenscht = WaehleRohEmpfehlung(snrDb.Value);
        Fb2UebertragungsModus ziel = WaehleLangsamstenPassendenModus(modi, gewuenscht);
        // Clamping only affects the text. For example, 75 dB is shown as "60.0 dB", while the mode
        // choice used the unclamped value.
        double geklemmt = Math.Clamp(snrDb.Value, -40.0, 60.0);
        return new Fb2SnrModusEmpfehlung(
            ziel,
            $"SNR {geklemmt:0.0} dB -> Testmodus {Fb2ModusKatalog.Hole(ziel).AnzeigeName}");
    }

    /// <summary>
    /// Lower bounds are inclusive. For example, exactly -6.0 dB gives VierFsk, 7.5 dB gives
    /// SechzehnMfsk, and 26.0 dB or more gives OfdmSchnell.
    /// </summary>
    private static Fb2UebertragungsModus WaehleRohEmpfehlung(double snrDb)
    {
        if (snrDb < -6.0)
        {
            return Fb2UebertragungsModus.ZweiFskRobust;
        }

        if (snrDb < 0.0)
        {
            return Fb2UebertragungsModus.VierFsk;
        }

        if (snrDb < 6.0)
        {
            return Fb2UebertragungsModus.AchtFsk;
        }

        if (snrDb < 10.0)
        {
            return Fb2UebertragungsModus.SechzehnMfsk;
        }

        if (snrDb < 14.0)
        {
            return Fb2UebertragungsModus.ZweiunddreissigMfsk;
        }

        if (snrDb < 18.0)
        {
            return Fb2UebertragungsModus.VierundsechzigMfsk;
        }

        if (snrDb < 22.0)
        {
            return Fb2UebertragungsModus.OfdmRobust;
        }

        if (snrDb < 26.0)
        {
            return Fb2UebertragungsModus.OfdmNormal;
        }

        return Fb2UebertragungsModus.OfdmSchnell;
    }

    private static Fb2UebertragungsModus WaehleLangsamstenPassendenModus(
        IReadOnlyList<Fb2UebertragungsModus> modi,
        Fb2UebertragungsModus ziel)
    {
        // From the modes whose bitrate is at or below the target's, the one with the highest
        // bitrate wins. If every allowed mode is faster than the target, the slowest allowed mode,
        // modi[0], is used. The caller guarantees modi is not empty.
        int zielBitrate = Fb2ModusKatalog.Hole(ziel).RohbitrateBitProSekunde;
        return modi
            .Where(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde <= zielBitrate)
            .OrderByDescending(modus => Fb2ModusKatalog.Hole(modus).RohbitrateBitProSekunde)
            .FirstOrDefault(modi[0]);
    }
}
